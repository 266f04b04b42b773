/*
 * Setup-time installer that launches the executable named by FILE_NAME once per entry in the Data
 * parameter, on install and again on uninstall with the same arguments. Every failure is
 * swallowed, so this step can never fail or roll back the surrounding setup. On install it runs
 * only when the Help parameter is exactly "1"; on uninstall it always runs.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace HelpInstaller
{
	/// <summary>
	/// RunInstaller(true) lets the install tools find this class in the assembly and call it.
	/// </summary>
	[RunInstaller( true )]
	public class HelpInstaller : System.Configuration.Install.Installer
	{
		#region Fields
		/// <summary>
		/// Name of the registry file.
		/// </summary>
		private const String FILE_NAME = "H2Reg.exe";
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor.
		/// </summary>
		public HelpInstaller()
		{
			/* This call is required by the Designer */
			InitializeComponent();
		}
		#endregion
		
		#region Protected Methods
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Performs the installation and registers the help files.
		/// </summary>
		/// <param name="stateSaver">
		/// An IDictionary used to save information needed to perform a
		/// commit, rollback, or uninstall.
		/// </param>
		public override void Install( System.Collections.IDictionary stateSaver )
		{
			// If base.Install throws, RunProcess is skipped and the exception is discarded.
			try
			{
				/* Install */
				base.Install(stateSaver);
				/* Run process */
				RunProcess(true);
			}
			catch
			{
				/* Just ignore */
			}
		}

		/// <summary>
		/// Removes the installation and unregisters the help files.
		/// </summary>
		/// <param name="savedState">
		/// An IDictionary used to save information needed to perform a
		/// commit, rollback, or uninstall.
		/// </param>
		public override void Uninstall( System.Collections.IDictionary savedState )
		{
			try
			{
				/* Uninstall */
				base.Uninstall(savedState);
				/* Run process */
				RunProcess(false);
			}
			catch
			{
				/* Just ignore */
			}
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Internal method to launch the registry application.
		/// </summary>
		/// <param name="install">
		/// Boolean indicating if this is an 'install' or 'uninstall'.
		/// </param>
		private void RunProcess(Boolean install)
		{
			try
			{
				// The check applies to install only: with install false the guard is skipped and
				// the process runs whatever Help holds.
				if (!ValidateInstall() && install)
				{
					return;
				}
				/* Peak data */
				String[] files = Context.Parameters["Data"].Split(';');
				/* Validate every file */
				foreach (String file in files)
				{
					// Each launch has its own catch, so one failing entry does not stop the rest;
					// Process.Start does not wait for the process to finish.
					try
					{
						/* Create info */
						ProcessStartInfo psi = new ProcessStartInfo(FILE_NAME, file);
						/* Peak install path */
						DirectoryInfo installDir = new DirectoryInfo(
							Context.Parameters["InstallPath"]);
						/* Peak working dir */
						psi.WorkingDirectory = Path.Combine(installDir.FullName,
							@"docs\h2reg");
						/* Hide window */
						psi.WindowStyle = ProcessWindowStyle.Hidden;
						/* Launch registry process */
						Process.Start(psi);
					}
					catch
					{
						/* Just ignore */
					}
				}
			}
			catch
			{
				/* Just ignore */
			}
		}

		/// <summary>
		/// Internal method to make required checkings before launching the registry process.
		/// </summary>
		private bool ValidateInstall()
		{
			try
			{
				if (Context.Parameters["Help"] == null)
				{
					return false;
				}
				// Any value other than exactly "1", such as "true" or "0", turns registration off.
				if (Context.Parameters["Help"] != "1")
				{
					return false;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void InitializeComponent()
		{
			/* Cannot be null */
			this.components = new System.ComponentModel.Container();
		}
		#endregion Private Methods
	}
}
