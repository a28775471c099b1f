/*
 * Builds Fiddler responses that bypass the real server, so requests the extension handles are
 * answered locally from embedded assembly resources, files on disk or raw byte buffers. Every send
 * method first creates the response on the session, then sets status, Content-Type, the shared
 * no-cache headers from StandardHeaders and finally the body. Failures inside a send method become
 * HTML error pages from Send404Error or Send500Error on the same session, so callers get no
 * exception back for missing or unreadable content.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Net;
using Fiddler;


namespace selreZa.fiddler.SCORMTestSuite
{
    /// <summary>
    /// Holds no state; every method writes straight onto the Fiddler session it is given.
    /// </summary>
    static class ResponseBuilder
    {
        #region Error Responses
        ///  Implements the standard 500 error
        public static void Send500Error(Session oSession, String message)
        {
            // The message goes into the HTML unencoded; the callers here HTML-encode paths and
            // exception text before passing them in.
            string htmlString = "<HTML><BODY> Server Error : " + message + "</BODY></HTML>";
            oSession.utilCreateResponseAndBypassServer();
            oSession.responseCode = 500;
            oSession.oResponse.headers.Add("Content-Type", "text/html");
            StandardHeaders(oSession);
            oSession.ResponseBody = Encoding.UTF8.GetBytes(htmlString);
        }

        /// Implements the standard 404 error message
        public static void Send404Error(Fiddler.Session oSession, String message)
        {
            string htmlString = "<HTML><BODY>Not Found : " + message + "</BODY></HTML>";
            oSession.utilCreateResponseAndBypassServer();
            oSession.responseCode = 404;
            oSession.oResponse.headers.Add("Content-Type", "text/html");
            StandardHeaders(oSession);
            oSession.ResponseBody = Encoding.UTF8.GetBytes(htmlString);
        }

        /// Allows sending of any user defined error code along with a message
        public static void SendCustomError(Fiddler.Session oSession, String message, int error)
        {
            // Example: error 403 with message "denied" gives status 403 and the body text "HTTP
            // Error 403 : denied".
            string htmlString = "<HTML><BODY>HTTP Error " + error + " : " + message + "</BODY></HTML>";
            oSession.utilCreateResponseAndBypassServer();
            oSession.responseCode = error;
            oSession.oResponse.headers.Add("Content-Type", "text/html");
            StandardHeaders(oSession);
            oSession.ResponseBody = Encoding.UTF8.GetBytes(htmlString);
        }
        #endregion

        /// Generic send response with byte based contents
        public static void SendByteTextResource(Session oSession, byte[] buffer, string ContentType)
        {
            try
            {
                oSession.utilCreateResponseAndBypassServer();
                oSession.oResponse.headers.Add("Content-Type", ContentType);
                StandardHeaders(oSession);
                oSession.ResponseBody = buffer;
            }
            catch (Exception ex)
            {
                // The exception text and stack trace are HTML-encoded so they show as plain text
                // inside the error page.
                Send500Error(oSession, "Could not render byte based text resource!<br/>" + WebUtility.HtmlEncode(ex.ToString() + "::" + ex.StackTrace));
            }
        }

        /// Generic send resource for embedded text based contents
        public static void SendEmbeddedTextResource(Session oSession, string location, string ContentType, Config cfg)
        {
            // Resources are looked up in this extension's own assembly, so location must be a full
            // manifest resource name.
            Assembly myassembly = Assembly.GetExecutingAssembly();
            String myresource = "";

            try
            {
                Stream myresourcefile = myassembly.GetManifestResourceStream(location);
                // A missing resource gives a null stream, and the reader throws into the 404 below.
                StreamReader mystreamreader = new StreamReader(myresourcefile);
                try
                {
                    // StreamReader decodes the bytes as UTF-8 unless a byte order mark says
                    // otherwise, and the text is re-encoded as UTF-8 below.
                    myresource = mystreamreader.ReadToEnd();
                    mystreamreader.Close();

                    // Only HTML and JavaScript pass through ApplicationResponseBuilder.ProcessPage
                    // with the session and configuration; the text it returns is what gets sent,
                    // and any exception it throws ends in the 500 page below.
                    if (ContentType == "text/html" || ContentType == "application/javascript")
                        myresource = new ApplicationResponseBuilder().ProcessPage(
                                                myresource,
                                                oSession,
                                                cfg);

                    byte[] buffer = Encoding.UTF8.GetBytes(myresource);
                    oSession.utilCreateResponseAndBypassServer();
                    oSession.responseCode = 200;
                    oSession.oResponse.headers.Add("Content-Type", ContentType);
                    StandardHeaders(oSession);
                    oSession.ResponseBody = buffer;
                }
                catch (Exception ex)
                {
                    // Errors after the stream opened, including those from ProcessPage, give a 500
                    // naming the resource and carrying the encoded exception.
                    Send500Error(oSession, "Could not open resource '" + WebUtility.HtmlEncode(location) + "'!<br/>" + WebUtility.HtmlEncode(ex.ToString() + "::" + ex.StackTrace));
                }
            }
            catch
            {
                Send404Error(oSession, "Could not locate resource '" + WebUtility.HtmlEncode(location) + "'!");
            }
        }

        /// Generic send resource for file based text contents
        public static void SendFileTextResource(Session oSession, string location, string ContentType)
        {
            string filecontents = "";
            // Only %20 is turned back into a space; other percent escapes stay in the path.
            // Example: "C:/My%20Course/a.html" becomes "C:/My Course/a.html".
            location = location.Replace("%20", " ");
            if (File.Exists(location))
            {
                try
                {
                    // ReadAllText detects the file's encoding and the text is then re-encoded as
                    // UTF-8, so the sent bytes can differ from the bytes on disk.
                    filecontents = File.ReadAllText(location);
                    byte[] buffer = Encoding.UTF8.GetBytes(filecontents);
                    oSession.utilCreateResponseAndBypassServer();
                    oSession.responseCode = 200;
                    oSession.oResponse.headers.Add("Content-Type", ContentType);
                    StandardHeaders(oSession);
                    oSession.ResponseBody = buffer;
                }
                catch
                {
                    // Backslashes in a Windows path are written as the HTML entity &#92; inside
                    // the error page.
                    String err_location = WebUtility.HtmlEncode(location).Replace("\\", "&#92;");
                    Send500Error(oSession, "Could not open file '" + err_location + "'!");
                }
            }
            else
            {
                String err_location = WebUtility.HtmlEncode(location).Replace("\\", "&#92;");
                Send404Error(oSession, "Could not locate file '" + err_location + "'!");
            }
        }

        /// Generic send resource for embedded binary based contents
        public static void SendEmbeddedBinaryResource(Session oSession, string location, string ContentType)
        {
            Assembly myassembly = Assembly.GetExecutingAssembly();

            try
            {
                Stream myresourcefile = myassembly.GetManifestResourceStream(location);

                try
                {
                    // A missing resource gives a null stream, so this Length access throws inside
                    // the inner try and the case is reported as 500, not 404.
                    byte[] buffer = new byte[myresourcefile.Length];
                    myresourcefile.Read(buffer, 0, buffer.Length);

                    myresourcefile.Close();
                    oSession.utilCreateResponseAndBypassServer();
                    oSession.responseCode = 200;
                    oSession.oResponse.headers.Add("Content-Type", ContentType);
                    StandardHeaders(oSession);
                    oSession.ResponseBody = buffer;
                }
                catch
                {
                    Send500Error(oSession, "Could not process resource '" + WebUtility.HtmlEncode(location) + "'!");
                }
            }

            catch
            {
                Send404Error(oSession, "Could not locate resource '" + WebUtility.HtmlEncode(location) + "'!");
            }
        }

        /// Generic send resource for file based binary contents
        public static void SendFileBinaryResource(Session oSession, string location, string ContentType)
        {
            // The error text is built before the %20 decoding, so messages show the path as it was
            // requested.
            String err_location = WebUtility.HtmlEncode(location).Replace("\\", "&#92;");
            location = location.Replace("%20", " ");
            if (File.Exists(location))
            {

                try
                {
                    // The whole file goes into one buffer sized from the stream length, and the
                    // stream is closed before the response is built.
                    FileStream fs = File.Open(location, FileMode.Open, FileAccess.Read);
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);
                    fs.Close();

                    oSession.utilCreateResponseAndBypassServer();
                    oSession.responseCode = 200;
                    oSession.oResponse.headers.Add("Content-Type", ContentType);
                    StandardHeaders(oSession);
                    oSession.ResponseBody = buffer;
                }
                catch
                {
                    Send500Error(oSession, "Could not process file '" + err_location + "'!");
                }
            }
            else
            {
                Send404Error(oSession, "Could not locate file '" + err_location + "'!");
            }
        }



        /// Generic server header information
        private static void StandardHeaders(Session oSession)
        {
            oSession.oResponse.headers.Add("Server", "SCORM Test/");
            oSession.oResponse.headers.Add("Cache-Control", "no-cache, no-store, must-revalidate");
            oSession.oResponse.headers.Add("Pragma", "no-cache");
            oSession.oResponse.headers.Add("Expires", "0");
        }


    }
}
