/*
 * Tests how SCORMServer serves files from a mapped content folder under scorm.local/scos/<URI
 * folder>/<package>/. Text and binary files are expected back unchanged with a matching
 * Content-Type. A path that climbs out of the folder is expected to give 500 without the outside
 * file's contents, and a file that does not exist gives 404. URI folder names are expected to
 * match regardless of case and to allow signs such as parentheses and plus. The SCO cache is
 * expected to record a package's folder as URI folder and package joined by a slash.
 */
using System.IO;
using System.Linq;
using Fiddler;
using selreZa.fiddler.SCORMTestSuite;
using Xunit;

namespace SCORMTestSuite.Tests
{
    public class ContentTests : HostTest
    {
        [Fact]
        public void TextAndBinaryFilesComeBackWithTheirTypes()
        {
            string local;
            SCORMServer server = ServeContent("f", out local);

            Session text = Request(server, "scorm.local/scos/f/pkg1/one.html");
            Assert.Equal(200, text.responseCode);
            Assert.Equal("<p>one</p>", Text(text));
            Assert.Equal("text/html", Header(text, "Content-Type"));

            Session binary = Request(server, "scorm.local/scos/f/pkg1/pic.png");
            Assert.Equal(200, binary.responseCode);
            // The body is compared byte for byte with the file on disk, so any text decoding of a
            // binary file on the way would fail this.
            Assert.Equal(File.ReadAllBytes(Path.Combine(local, "pkg1", "pic.png")), binary.ResponseBody);
            Assert.Equal("image/png", Header(binary, "Content-Type"));
        }

        [Fact]
        public void PathOutsideTheFolderAnswers500AndMissingFile404()
        {
            string local;
            SCORMServer server = ServeContent("f", out local);
            // The file sits beside the content folder and is named after it, so from
            // /tmp/scormcontent-X/pkg1 the path ../../scormcontent-X-secret.html climbs two levels
            // to /tmp and reaches it.
            File.WriteAllText(local + "-secret.html", "secret");

            Session outside = Request(server, "scorm.local/scos/f/pkg1/../../" + Path.GetFileName(local) + "-secret.html");
            Assert.Equal(500, outside.responseCode);
            Assert.DoesNotContain("secret</", Text(outside));

            Assert.Equal(404, Request(server, "scorm.local/scos/f/pkg1/missing.html").responseCode);
        }

        [Fact]
        public void UrlFolderWithACapitalOrSignsServesItsFile()
        {
            string local;
            SCORMServer server = ServeContent("Courses", out local);
            Session oSession = Request(server, "scorm.local/scos/Courses/pkg1/one.html");
            Assert.Equal(200, oSession.responseCode);
            Assert.Equal("<p>one</p>", Text(oSession));
            // Same package with the folder name in lower case: the mapping "Courses" is expected
            // to match it.
            Assert.Equal("<p>one</p>", Text(Request(server, "scorm.local/scos/courses/pkg1/one.html")));

            // The map is changed in place after the server was built, and the next request is
            // expected to use the new name, so the mapping is read from global.settings per
            // request.
            global.settings.contentMap[0].URIFolder = "c(1)+";
            Assert.Equal("<p>one</p>", Text(Request(server, "scorm.local/scos/c(1)+/pkg1/one.html")));
        }

        [Fact]
        public void PackageFolderIsUrlFolderAndPackage()
        {
            string local;
            SCORMServer server = ServeContent("f", out local);
            // Requesting a launch page builds the SCO cache; the folder is expected as "f" plus
            // "/" plus "pkg1".
            Request(server, "scorm.local/scos/0_0_inline.crs");
            Assert.Equal("f/pkg1", ApplicationResponseBuilder.SCOCache.SCOS.Single().folder);
        }
    }
}
