/*
 * Installs and removes a control assembly by copying it into a per-user Controls folder named
 * after the tab. After each copy or delete it starts a fresh automation instance of the
 * development environment and runs its community-controls install command. Both the folder and the
 * target file paths are computed once in the constructor from the base class's tabName and
 * assemblyName.
 */
using System;
using System.IO;

using EnvDTE;
using EnvDTE80;

namespace Veltario.Util.Installer.VS05
{
	/// <summary>
	/// <p>Visual Studio 2005 installer. Installs new controls tab.</p>
	/// 
	/// @version 1.1.0
	/// @since 1.0
	/// @see IInstaller
	/// </summary>
	public class VS2005 : VS, IInstaller
	{
		private DirectoryInfo installationDir = null;

		private FileInfo destinationFile = null;

		/// @param tabName 
		/// @param installPath 
		/// @param productName 
		/// @param assemblyName 
		/// @see #IInstaller
		public VS2005( string tabName, string installPath, string productName,
			string assemblyName ) :
			base( tabName, installPath, productName, assemblyName )
		{
			this.installationDir = new DirectoryInfo(
				Path.Combine( Environment.GetFolderPath(
				Environment.SpecialFolder.Personal ),
				"Visual Studio 2005\\Controls\\" + this.tabName ) );
			this.destinationFile = new FileInfo( Path.Combine(
				this.installationDir.FullName,
				Path.GetFileName( this.assemblyName ) ) );
		}

		/// @see IInstaller#installTab
		public void InstallTab()
		{
			if ( !installationDir.Exists )
			{
				installationDir.Create();
			}
			// File.Copy without overwrite throws if the assembly is already in the folder, so a
			// second InstallTab needs an UninstallTab first.
			System.IO.File.Copy( Path.Combine( installPath,
				assemblyName ),
				destinationFile.FullName );
			this.ExecuteCommand();
		}

		/// @see IInstaller#uninstallTab
		public void UninstallTab()
		{
			if ( destinationFile.Exists )
			{
				destinationFile.Delete();
			}
			this.ExecuteCommand();
		}

		private void ExecuteCommand()
		{
			// Each call starts its own automation instance and quits it once the command has run.
			DTE2 dte = ( DTE2 ) System.Activator.CreateInstance( Type
				.GetTypeFromProgID( "VisualStudio.DTE.8.0" ) );
			dte.ExecuteCommand( "Tools.InstallCommunityControls", "" );
			dte.Quit();
		}
	}
}
