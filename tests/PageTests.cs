/*
 * Tests the HTML pages SCORMServer builds: the package list at the root, launch pages for .crs
 * URLs, the about page, the session log, and the handling of template markers. Each test starts
 * with content folder "f" holding pkg1, whose resources are SCOs, and pkg2, whose manifest leaves
 * out scormtype. The tests expect pkg2 to be listed as a failed package. Launch URLs carry a
 * package's position in the static SCO cache, so tests look the index up with PackageIndex instead
 * of assuming it.
 */
using System.IO;
using System.Linq;
using Fiddler;
using selreZa.fiddler.SCORMTestSuite;
using Xunit;

namespace SCORMTestSuite.Tests
{
    public class PageTests : HostTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and server
        /// from the constructor.
        /// </summary>
        string local;
        SCORMServer server;

        public PageTests()
        {
            server = ServeContent("f", out local);
            AddPackage("pkg2", Manifest(""));
        }

        void AddPackage(string folder, string manifest)
        {
            Directory.CreateDirectory(Path.Combine(local, folder));
            File.WriteAllText(Path.Combine(local, folder, "imsmanifest.xml"), manifest);
        }

        static int PackageIndex(string folder)
        {
            // Gives -1 when the folder is not in the cache; folders are stored as URI folder and
            // package dir, such as "f/pkg1".
            return ApplicationResponseBuilder.SCOCache.SCOS.FindIndex(s => s.folder == folder);
        }

        [Fact]
        public void PackageListShowsItemsAndFailedPackagesAndRefreshes()
        {
            // The first request to the root is expected to build the SCO cache from the content
            // map.
            string page = Text(Request(server, "scorm.local/"));
            Assert.Contains("Test Folder", page);
            Assert.Contains("f/pkg1 -- Test Course--1.2", page);
            int i = PackageIndex("f/pkg1");
            // Launch URLs have the form /scos/<package index>_<item index>_<inline|popup>.crs.
            // Items count in manifest order, so with i = 0, Lesson One is 0_0 and Lesson Two is
            // 0_1.
            Assert.Contains("Lesson One&nbsp;&nbsp;<span class=\"pull-right\"><a  href='/scos/" + i + "_0_inline.crs'>[Inline]</a>&nbsp;<a href='/scos/" + i + "_0_popup.crs'>[Own Window]</a>", page);
            Assert.Contains("/scos/" + i + "_1_popup.crs'>[Own Window]", page);
            Assert.Contains("<a style=\"color:red\" href='/scos/" + PackageIndex("f/pkg2") + "_0_inline.crs'>", page);
            Assert.Contains("Show Error", page);

            AddPackage("pkg3", Manifest("adlcp:scormtype=\"sco\""));
            // pkg3 was added after the list was built; the cache is kept between requests, so it
            // is expected to appear only after refresh=true.
            Assert.DoesNotContain("f/pkg3", Text(Request(server, "scorm.local/")));
            Session refreshed = Request(server, "scorm.local/?refresh=true");
            Assert.Equal(200, refreshed.responseCode);
            Assert.Contains("f/pkg3 -- Test Course", Text(refreshed));
        }

        [Fact]
        public void LaunchPagesCarryTheLessonAndFailedPackagesTheError()
        {
            // Builds the cache directly so that PackageIndex has entries before any request.
            ApplicationResponseBuilder.SCOCache.ContentLocations = global.settings.contentMap;
            ApplicationResponseBuilder.SCOCache.BuildCache();
            int i = PackageIndex("f/pkg1");

            Session inline = Request(server, "scorm.local/scos/" + i + "_1_inline.crs");
            Assert.Equal(200, inline.responseCode);
            string page = Text(inline);
            Assert.Contains("<title>Test Course : Lesson Two</title>", page);
            // The frame and the data path are relative to the package folder: its resource href
            // and its sco.dat, the URL whose POSTs LoadTests show being stored.
            Assert.Contains("<iframe src=\"f/pkg1/two.html\"", page);
            Assert.Contains("scormDataPath = \"f/pkg1/sco.dat\"", page);
            // The session id is expected in the 36-character hyphenated GUID form.
            Assert.Matches("scormSession = \"[0-9a-f-]{36}\"", page);
            Assert.Contains("<script src=\"/scorm12api.js\">", page);

            string popup = Text(Request(server, "scorm.local/scos/" + i + "_0_popup.crs"));
            Assert.Contains("window.open('f/pkg1/one.html'", popup);
            Assert.DoesNotContain("<iframe", popup);

            Session failed = Request(server, "scorm.local/scos/" + PackageIndex("f/pkg2") + "_0_inline.crs");
            Assert.Equal(200, failed.responseCode);
            Assert.Contains("<title>Error Reading Manifest : Show Error</title>", Text(failed));
            Assert.Contains("scormtype", Text(failed));

            // Only two parts instead of index_item_mode, which is expected to give 500.
            Assert.Equal(500, Request(server, "scorm.local/scos/0_inline.crs").responseCode);

            // The SCORM 1.2 runtime script is served at the root, is expected to define
            // window.API, and carries a JavaScript content type.
            Session api = Request(server, "scorm.local/scorm12api.js");
            Assert.Equal("application/javascript", Header(api, "Content-Type"));
            Assert.Contains("window.API", Text(api));
        }

        [Fact]
        public void AboutListsTheContentFolders()
        {
            string page = Text(Request(server, "scorm.local/about.html"));
            // Expected row order: name, URI folder, local folder.
            Assert.Contains("<tr><td>Test Folder</td><td>f</td><td>" + local + "</td></tr>", page);
            Assert.Contains("class=\"active\">About", page);
        }

        [Fact]
        public void SessionLogListsOnlyThatSessionInSequenceOrder()
        {
            // Posted out of order, with sequence 2 first, so the log has to sort by sequence and
            // not by arrival. Session Y is there to be left out.
            Request(server, "scorm.local/scos/f/pkg1/sco.dat", "session=X&action=LMSSetValue(\"cmi.core.lesson_status\",\"passed\"):::true&sequence=2");
            Request(server, "scorm.local/scos/f/pkg1/sco.dat", "session=X&action=LMSInitialize():::true&sequence=1");
            Request(server, "scorm.local/scos/f/pkg1/sco.dat", "session=Y&action=LMSFinish():::true&sequence=1");
            SCORMDataCacheItem posted = SCORMDataCache.Items.Last(e => e.sessionId == "X");

            string page = Text(Request(server, "scorm.local/session.html?id=X"));
            int initialize = page.IndexOf("LMSInitialize()</td>");
            Assert.True(initialize > 0);
            // Quotes in the command are expected HTML-escaped as &quot; in the table.
            Assert.True(page.IndexOf("LMSSetValue(&quot;cmi.core.lesson_status&quot;,&quot;passed&quot;)</td>") > initialize);
            Assert.DoesNotContain("LMSFinish()", page);
            // JavaScript Date months count from 0, so a call recorded in March (Month 3) is
            // expected as new Date(year,2,day,...).
            Assert.Contains("['LMSInitialize()',new Date(" + posted.when.Year + "," + (posted.when.Month - 1) + "," + posted.when.Day + ",", page);
        }

        [Fact]
        public void UnknownMarkerGivesTheErrorParagraph()
        {
            // ProcessPage replaces "<?crs Name()?>" markers in a template. An unknown name is
            // expected to leave an error paragraph in its place, with the surrounding text kept.
            string page = new ApplicationResponseBuilder().ProcessPage("<b><?crs NoSuchCommand()?></b>", new Session("scorm.local/x.html", null), global.settings);
            Assert.StartsWith("<b><p>! funcion call to NoSuchCommand!Failed", page);
        }
    }
}
