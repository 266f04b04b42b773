/*
 * Installs or removes a toolbox tab through a new automation instance of the development
 * environment. InstallTab deletes any tab with the same name, adds a fresh one, adds the product's
 * component from installPath and assemblyName, and selects its items; UninstallTab only deletes
 * the tab. Both quit the instance and release it afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;

namespace Veltario.Util.Installer.VS05
{
	/// <summary>
	/// <p>VS2003 installer. Installs new controls tab.</p>
	/// 
	/// @version 1.1.0 
	/// @since 1.0 
	/// @see IInstaller 
	/// </summary>
	public class VS2003 : VS, IInstaller
	{
		/// @param tabName 
		/// @param installPath 
		/// @param productName 
		/// @param assemblyName 
		public VS2003( string tabName, string installPath, string productName,
			string assemblyName ) : base( tabName, installPath, productName, assemblyName )
		{
		}

		/// @see IInstaller#installTab
		public void InstallTab()
		{
			DTE dte = GetDTE();

			EnvDTE.Window w = dte.Windows.Item( "{B1E99781-AB81-11D0-B683-00AA00A3EE26}" );
			// The cast fails if the window found by that identifier does not host a ToolBox.
			ToolBox tb = ( ToolBox ) w.Object;
			ToolBoxTabs tbts = tb.ToolBoxTabs;

			//Remove tab if already exists
			foreach ( ToolBoxTab tab in tbts )
			{
				if ( tab.Name.Equals( tabName ) )
				{
					tab.Delete();
				}
			}

			ToolBoxTab tbt = tbts.Add( tabName );

			//open the properties window
			//necessary to make new tab work!
			dte.ExecuteCommand( "View.PropertiesWindow", string.Empty );

			tbt.Activate();

			//Reset Toolbox tab window
			tbt.ToolBoxItems.Item( 1 ).Select();
			string file = Path.Combine( installPath, assemblyName );

			//Add controls to tab
			ToolBoxItem tbi = tbt.ToolBoxItems.Add( productName, file,
				( vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent ) );
			foreach ( ToolBoxItem item in tbt.ToolBoxItems )
			{
				item.Select();
			}
			dte.Quit();
			// Releasing the COM object and then forcing a collection with pending finalizers drops
			// the references still held through the window, toolbox and tab wrappers.
			Marshal.ReleaseComObject( dte );
			dte = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// @see IInstaller#uninstallTab
		public void UninstallTab()
		{
			DTE dte = GetDTE();

			EnvDTE.Window w = dte.Windows.Item( "{B1E99781-AB81-11D0-B683-00AA00A3EE26}" );
			ToolBox tb = ( ToolBox ) w.Object;
			ToolBoxTabs tbts = tb.ToolBoxTabs;

			//Remove tab if already exists
			foreach ( ToolBoxTab tab in tbts )
			{
				if ( tab.Name.Equals( tabName ) )
				{
					tab.Delete();
				}
			}
			dte.Quit();
			Marshal.ReleaseComObject( dte );
			dte = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		private DTE GetDTE()
		{
			Type t = Type.GetTypeFromProgID( "VisualStudio.DTE.7.1" );
			// If the ProgID is not registered, GetTypeFromProgID returns null and CreateInstance
			// throws; the true argument allows a non-public default constructor.
			return ( DTE ) System.Activator.CreateInstance( t, true );
		}
	}
}
