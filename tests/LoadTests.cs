/*
 * Tests how the extension stores and loads data. A POST to sco.dat is expected to record one SCORM
 * API call in SCORMDataCache. Settings saved when SCORMServer is built are expected to be read
 * back from ConfigFile. OnLoad is expected to add a SCORM menu to the host's main window. The
 * configuration dialog is expected to save on Apply and to restore on Cancel.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fiddler;
using selreZa.fiddler.SCORMTestSuite;
using Xunit;

namespace SCORMTestSuite.Tests
{
    public class LoadTests : HostTest
    {
        [Fact]
        public void DataPostIsStoredAndABodyWithoutSessionIsRefused()
        {
            SCORMServer server = new SCORMServer();
            // The form has a session id, an action of the shape "<call>:::<result>" with each ':'
            // encoded as %3A, and a sequence number. It is expected to be stored split into
            // command "LMSInitialize()", response "true" and sequence 1.
            Session ok = Request(server, "scorm.local/scos/samplescorm/sco.dat", "session=load1&action=LMSInitialize()%3A%3A%3Atrue&sequence=1");
            Assert.Equal(200, ok.responseCode);
            Assert.Contains("Session Data Received.", Text(ok));
            Assert.Contains(SCORMDataCache.Items, i => i.sessionId == "load1" && i.command == "LMSInitialize()" && i.response == "true" && i.sequence == 1);

            // %22, %2C, %3D and %26 decode to a quote, a comma, '=' and '&'. The encoded '&'
            // inside the value must not split the form, so the command keeps a=1&b=2 whole.
            Request(server, "scorm.local/scos/samplescorm/sco.dat", "session=load1&action=LMSSetValue(%22cmi.suspend_data%22%2C%22a%3D1%26b%3D2%22)%3A%3A%3Atrue&sequence=2");
            Assert.Contains(SCORMDataCache.Items, i => i.command == "LMSSetValue(\"cmi.suspend_data\",\"a=1&b=2\")" && i.sequence == 2);

            // This body has no session field, which is expected to be refused with 500.
            Session bad = Request(server, "scorm.local/scos/samplescorm/sco.dat", "action=LMSInitialize():::true&sequence=1");
            Assert.Equal(500, bad.responseCode);
            Assert.Contains("not understood", Text(bad));
        }

        [Fact]
        public void SettingsSavedByTheServerAreReadBack()
        {
            // The base constructor deleted ConfigFile, so this load is expected to give the
            // default map of one entry, samplescorm.
            global.LoadSettings();
            Assert.Equal("samplescorm", global.settings.contentMap.Single().URIFolder);

            // Building the server is expected to save the settings to ConfigFile.
            new SCORMServer();
            global.settings.baseDomain = "changed.local";
            // The in-memory change was never saved, so reloading is expected to bring back
            // scorm.local.
            global.LoadSettings();
            Assert.Equal("scorm.local", global.settings.baseDomain);
            Assert.Equal("samplescorm", global.settings.contentMap.Single().URIFolder);
            Assert.True(File.Exists(ConfigFile));
        }

        [Fact]
        public void OnLoadAddsTheScormMenu()
        {
            // OnLoad adds its menu to FiddlerApplication.UI, so a window has to exist first;
            // without the host's Main, the test sets one.
            FiddlerApplication.UI = new MainWindow();
            new CmdLinemanager().OnLoad();
            MenuItem menu = FiddlerApplication.UI.mnuMain.MenuItems.Cast<MenuItem>().Single(m => m.Text == "SCORM");
            Assert.Equal(new[] { "Configure...", "-", "Browse SCORM Content...", "About" }, menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
        }

        [Fact]
        public void ConfigDialogAppliesAndCancels()
        {
            new SCORMServer();
            // cfg is the same object as global.settings, so edits in the form show there at once,
            // and Cancel has to put the earlier value back.
            using (frmConfig form = new frmConfig { cfg = global.settings })
            {
                form.Show();
                TextBox domain = (TextBox)form.Controls.Find("txtDomain", true)[0];
                Assert.Equal("scorm.local", domain.Text);
                // A click on the "..." column's header, as the grid reports it on Windows.
                typeof(frmConfig).GetMethod("dgFolders_CellClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, new DataGridViewCellEventArgs(3, -1) });
                domain.Text = "applied.local";
                ((Button)form.Controls.Find("cmdApply", true)[0]).PerformClick();
                // Apply is expected to write the settings to ConfigFile as JSON with the new
                // domain quoted.
                Assert.Contains("\"applied.local\"", File.ReadAllText(ConfigFile));

                domain.Text = "cancelled.local";
                Assert.Equal("cancelled.local", global.settings.baseDomain);
                ((Button)form.Controls.Find("cmdCancel", true)[0]).PerformClick();
                // Cancel is expected to restore the value last applied, not the one shown when the
                // dialog opened: applied.local, not scorm.local.
                Assert.Equal("applied.local", global.settings.baseDomain);
            }
        }
    }
}
