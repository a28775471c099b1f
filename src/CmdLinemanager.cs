using System;
using System.Windows.Forms;
using Fiddler;

using System.Diagnostics;

namespace selreZa.fiddler.SCORMTestSuite
{
    /// Implements a command handler for SCORM related commands
    public class CmdLinemanager : IHandleExecAction, IFiddlerExtension
    {
        #region UI
        System.Windows.Forms.MenuItem miParent = new System.Windows.Forms.MenuItem();
        System.Windows.Forms.MenuItem miConfig = new System.Windows.Forms.MenuItem();
        System.Windows.Forms.MenuItem miSep = new System.Windows.Forms.MenuItem();
        System.Windows.Forms.MenuItem miLaunch = new System.Windows.Forms.MenuItem();
        System.Windows.Forms.MenuItem miAbout = new System.Windows.Forms.MenuItem();
        #endregion

        /// Constructor
        public CmdLinemanager() { }

        /// Launch event for FiddlerExtension
        public void OnLoad()
        {
            miParent.Text = "SCORM";
            miConfig.Text = "Configure...";
            miConfig.Click += new System.EventHandler(this.miConfig_Click);
            miParent.MenuItems.Add(miConfig);
            // In WinForms menus, an item whose text is "-" is drawn as a separator line.
            miSep.Text = "-";
            miParent.MenuItems.Add(miSep);
            miLaunch.Text = "Browse SCORM Content...";
            miLaunch.Click += new System.EventHandler(this.miLaunch_Click);
            miParent.MenuItems.Add(miLaunch);
            miAbout.Text = "About";
            miAbout.Click += new System.EventHandler(this.miAbout_Click);
            miParent.MenuItems.Add(miAbout);
            
            // The SCORM menu is added to the main menu last, after all its children exist.
            // OnBeforeUnload does not remove it.
            FiddlerApplication.UI.mnuMain.MenuItems.Add(miParent);
        }

        /// Unload event for FiddlerExtension
        public void OnBeforeUnload() { }

 
        /// Handles the SCORM console request
        private void miLaunch_Click(object sender, System.EventArgs e)
        {
            // load the URI in the browser
            System.Diagnostics.Process.Start("http://" + global.settings.baseDomain + "/");
        }

        /// <summary>
        /// Process.Start passes the URL to the shell, which opens the default browser. The host is
        /// the same baseDomain that SCORMServer answers for.
        /// </summary>
        private void miAbout_Click(object sender, System.EventArgs e)
        {
            // load the URI in the browser
            System.Diagnostics.Process.Start("http://" + global.settings.baseDomain + "/about.html");        }

        private void miConfig_Click(object sender, EventArgs e)
        {
            // The form receives the same Config instance that global.settings holds, not a copy.
            // ShowDialog blocks until the form closes.
            new frmConfig { cfg = global.settings }.ShowDialog();
        }

        #region IHandleExecAction
        /// Allows SCORM integration with the FiddlerCore/Fiddler2 command line.
        /// Command name
        /// Is this a valid, handled command?
        public bool OnExecAction(string sCommand)
        {
            // Every command, including an empty one, is reported as handled.
            Utilities.Parameterize(sCommand);
            return true;
        }
        #endregion
    }


}
