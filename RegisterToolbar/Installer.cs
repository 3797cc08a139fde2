/*
 * Registers a COM-visible DLL that sits beside this installer's assembly during setup, and
 * unregisters it on removal, through the base installer's Install and Uninstall hooks. The
 * constructor fixes the DLL path and creates one RegistrationServices instance, which both the
 * register and unregister steps reuse. Install registers and then commits, or rolls back and
 * rethrows if either step fails.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RegisterToolbar
{
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
        private string toolbarFilename;
        private RegistrationServices regService;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Installer()
		{
			InitializeComponent();
            // The DLL is looked up in the folder of the executing assembly, not the process's
            // current directory.
            toolbarFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BookmarkToolbar.dll");
            regService = new System.Runtime.InteropServices.RegistrationServices();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
		#endregion

        private void RegisterToolbar()
        {
            Assembly toolbarAssembly = Assembly.Load(AssemblyName.GetAssemblyName(toolbarFilename));
            // SetCodeBase records the DLL's file location in the registration, so COM clients can
            // load it from that folder.
            regService.RegisterAssembly(toolbarAssembly,
                AssemblyRegistrationFlags.SetCodeBase);
        }
        private void UnregisterToolbar()
        {
            Assembly toolbarAssembly = Assembly.Load(AssemblyName.GetAssemblyName(toolbarFilename));
            regService.UnregisterAssembly(toolbarAssembly);
        }
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            try
            {
                this.RegisterToolbar();
                // Commit runs only after registration succeeds.
                Commit(stateSaver);
            }
            catch (Exception ex)
            {
                // For any exception, undo everything and rethrow the exception.
                Rollback(stateSaver);
                // The exception is rethrown so the install fails.
                throw ex;
            }
        }
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            try
            {
                // Any failure here is ignored, so uninstall continues even if the DLL is missing
                // or cannot be unregistered.
                UnregisterToolbar();
            }
            catch (Exception)
            {
                // Eat the exception
            }
        }
    }
}
