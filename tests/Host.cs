using System;
using System.IO;
using System.Text;
using Fiddler;
using selreZa.fiddler.SCORMTestSuite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SCORMTestSuite.Tests
{
    /// Joins the extension as the host does, with the settings in a temporary folder.
    public abstract class HostTest
    {
        static readonly string configHome = Path.Combine(Path.GetTempPath(), "scormtests-" + Guid.NewGuid());

        protected HostTest()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
        }

        protected static string ConfigFile
        {
            get { return Path.Combine(configHome, "selreza", "fiddler", "scorm", "config.json"); }
        }

        /// Hands one request to SCORMServer as the host's proxy does.
        protected static Session Request(SCORMServer server, string url, string body = null)
        {
            Session oSession = new Session(url, body == null ? null : Encoding.UTF8.GetBytes(body));
            server.AutoTamperRequestBefore(oSession);
            return oSession;
        }

        protected static string Text(Session oSession)
        {
            return Encoding.UTF8.GetString(oSession.ResponseBody);
        }
    }
}
