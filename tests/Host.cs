/*
 * Base class that runs the extension's code the way the host would, but against a private
 * configuration folder. Each test's constructor points XDG_CONFIG_HOME at that folder, deletes any
 * saved config and empties the static SCO cache, so a test never sees settings or packages left by
 * another. Helpers build a content folder holding one package, write a SCORM 1.2 manifest, and
 * pass a request straight to SCORMServer.AutoTamperRequestBefore, then read status, headers and
 * body back from the Session. Parallel test runs are turned off for the assembly because the tests
 * share static state: global.settings, the SCO cache and this environment variable.
 */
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
        /// <summary>
        /// Static, so it is created once per test process and shared by all test classes; the GUID
        /// keeps concurrent runs apart.
        /// </summary>
        static readonly string configHome = Path.Combine(Path.GetTempPath(), "scormtests-" + Guid.NewGuid());

        protected HostTest()
        {
            // ConfigFile below expects the extension to place its config under this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            // Without this, settings saved by an earlier test would be loaded instead of the
            // defaults that LoadTests expects.
            if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
            // SCOS is static and outlives a test; leftover entries would shift the indexes
            // PageTests look up.
            ApplicationResponseBuilder.SCOCache.SCOS.Clear();
        }

        protected static string ConfigFile
        {
            get { return Path.Combine(configHome, "selreza", "fiddler", "scorm", "config.json"); }
        }

        /// A server whose only content folder is a new local folder holding the package pkg1 (two
        /// items, one.html and pic.png), served under uriFolder.
        protected static SCORMServer ServeContent(string uriFolder, out string localFolder)
        {
            localFolder = Path.Combine(Path.GetTempPath(), "scormcontent-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(localFolder, "pkg1"));
            File.WriteAllText(Path.Combine(localFolder, "pkg1", "imsmanifest.xml"), Manifest("adlcp:scormtype=\"sco\""));
            File.WriteAllText(Path.Combine(localFolder, "pkg1", "one.html"), "<p>one</p>");
            File.WriteAllBytes(Path.Combine(localFolder, "pkg1", "pic.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x00, 0xFF });
            // The map is replaced after the server is built and only in memory; nothing here
            // writes it to ConfigFile.
            SCORMServer server = new SCORMServer();
            global.settings.contentMap.Clear();
            global.settings.contentMap.Add(new contentMapItem { name = "Test Folder", URIFolder = uriFolder, LocalFolder = localFolder });
            return server;
        }

        protected static string Manifest(string scormtype)
        {
            // Organization o holds items i1 and i2, linked to resources r1 (one.html) and r2
            // (two.html). The argument is inserted raw as an attribute on both resources, so
            // Manifest("") leaves them without adlcp:scormtype.
            return "<?xml version=\"1.0\"?><manifest identifier=\"m\" xmlns=\"http://www.imsproject.org/xsd/imscp_rootv1p1p2\" xmlns:adlcp=\"http://www.adlnet.org/xsd/adlcp_rootv1p2\">"
                + "<metadata><schema>ADL SCORM</schema><schemaversion>1.2</schemaversion></metadata>"
                + "<organizations default=\"o\"><organization identifier=\"o\"><title>Test Course</title>"
                + "<item identifier=\"i1\" identifierref=\"r1\"><title>Lesson One</title></item>"
                + "<item identifier=\"i2\" identifierref=\"r2\"><title>Lesson Two</title></item></organization></organizations>"
                + "<resources><resource identifier=\"r1\" type=\"webcontent\" " + scormtype + " href=\"one.html\"/>"
                + "<resource identifier=\"r2\" type=\"webcontent\" " + scormtype + " href=\"two.html\"/></resources></manifest>";
        }

        protected static string Header(Session oSession, string name)
        {
            // List.Find returns a default pair when no header matches, so a header that was never
            // set gives null. Names match exactly, case included, and the first match wins.
            return oSession.oResponse.headers.Find(h => h.Key == name).Value;
        }

        /// Hands one request to SCORMServer as the host's proxy does.
        protected static Session Request(SCORMServer server, string url, string body = null)
        {
            // A null body becomes an empty array in Session; any other text is sent as UTF-8
            // exactly as given, encoded or not.
            Session oSession = new Session(url, body == null ? null : Encoding.UTF8.GetBytes(body));
            // Only the request hook runs. Unlike the host's proxy, there is no 502 fallback: if
            // nothing answers, the session keeps its default 200 and empty body.
            server.AutoTamperRequestBefore(oSession);
            return oSession;
        }

        protected static string Text(Session oSession)
        {
            return Encoding.UTF8.GetString(oSession.ResponseBody);
        }
    }
}
