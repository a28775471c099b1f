using Fiddler;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace selreZa.fiddler.SCORMTestSuite
{
    /// <summary>
    /// Answers requests for the local domain. Mapped content files come from disk, other pages from
    /// embedded resources, and .crs pages and data posts are built here.
    /// </summary>
    class requestManager
    {
        static string Supportedutf8FileTypes = "htm;html;css;js;json";
        static ResponseMap SupportedTypes = new ResponseMap();

        /// <summary>
        /// Calculates the Manifest Resource name for any given local URL relative path
        /// </summary>

        public static string GetEmbeddedResourceName(string url)
        {
            // "/index.html" becomes "selreZa.fiddler.SCORMTestSuite.site.pages.index.html". The
            // prefix makes any "?" sit past position 0.
            string newfileName = url.Replace("/", ".");
            newfileName = "selreZa.fiddler.SCORMTestSuite.site.pages" + newfileName;

            if (newfileName.IndexOf("?") > 0)
            {
                newfileName = newfileName.Substring(0, newfileName.IndexOf("?"));
            }
            return newfileName;
        }

        public static void ProcessRequest(Session oSession, Config cfg)
        {

            string localFolder = "";
            string URIFolder = "";
            bool contentFoldersMatched = false;
            foreach (contentMapItem cnt in cfg.contentMap)
            {
                // Both sides are lower-cased, so baseDomain and URIFolder match whatever their
                // case. The first matching entry wins.
                if (oSession.url.ToLower().StartsWith((cfg.baseDomain + "/scos/" + cnt.URIFolder + "/").ToLower()))
                {
                    localFolder = cnt.LocalFolder;
                    URIFolder = cnt.URIFolder;
                    contentFoldersMatched = true;
                    break;
                }
            }
           

            //Normalize URL for use locally
            string shortURL = oSession.url;
            // Removes every occurrence of the domain, e.g. "scorm.local/scos/f/a.html" becomes
            // "/scos/f/a.html".
            shortURL = shortURL.Replace(cfg.baseDomain, "");

            //remove query strings if required
            if (shortURL.IndexOf("?") > 0)
            {
                shortURL = shortURL.Substring(0, shortURL.IndexOf("?"));
            }

            //remove http fragments..
            if (shortURL.IndexOf("#") > 0)
            {
                shortURL = shortURL.Substring(0, shortURL.IndexOf("#"));
            }

            //Check if Defuault Document
            if (shortURL.Substring(shortURL.Length - 1, 1) == "/")
            {
                // Runs after the query is cut, so "/" and "/?x=1" both become "/index.html".
                shortURL = shortURL + "index.html";
            }

            //Generate local and remote path information 
            string embeddedfileName = GetEmbeddedResourceName(shortURL);

            // The file name alone decides whether the request is text, binary, application-built
            // or unsupported.
            ResponseMapItem RespMap = SupportedTypes.GetResponseforFile(shortURL);

            //we convert / into \ globally.  If we don't re-convert this could create a problem when using the special requests (default aspx file..) 
           
            // URIFolder is escaped, so signs such as "(" or "+" in a folder name match as written,
            // and case is ignored as in the folder match above.
            Regex rgx = new Regex("\\/scos\\/" + Regex.Escape(URIFolder) + "\\/", RegexOptions.IgnoreCase);
            // With URIFolder "f" and LocalFolder "C:\Content", "/scos/f/a/b.html" becomes
            // "C:\Content\\a\b.html". GetFullPath in IsInsideFolder collapses the doubled
            // separator.
            string localfileName = localFolder + rgx.Replace(shortURL, "\\/", 1).Replace("/", "\\");


            if (RespMap.method == ResponseContentType.UTF8)
            {
                if (contentFoldersMatched)
                {
                    // Paths that resolve outside the mapped folder, for instance through "..", get
                    // a 500 instead of the file.
                    if (!IsInsideFolder(localFolder, localfileName))
                    {
                        ResponseBuilder.Send500Error(oSession, "Could not process '" + shortURL + "'!");
                        return;
                    }
                    ResponseBuilder.SendFileTextResource(oSession, localfileName, RespMap.contentType);
                }
                else
                {
                    ResponseBuilder.SendEmbeddedTextResource(oSession, embeddedfileName, RespMap.contentType, cfg);
                }
            }
            else if (RespMap.method == ResponseContentType.Application)
            {
                //where Applciation-only files are to be provided - this is a switch based on the file name
                // Stays as the answer, with code 500, when no branch below sets output, e.g. a
                // .crs name without three parts.
                string output = "<HTML><BODY> Error: Could not process '" + shortURL + "'!</BODY></HTML>";
                oSession.responseCode = 500;


                //distribute based on file category
                //handle data posts
                if(RespMap.category ==ResponseContentCat.dataPost)
                {

                    SCORMDataCacheItem cacheItem = new SCORMDataCacheItem(Encoding.UTF8.GetString(oSession.RequestBody));
                   

                    // Rejected when the body lacks a session id, command or response, or has a
                    // sequence below 1.
                    if (cacheItem.sessionId == null || cacheItem.sequence < 1 || cacheItem.command == null || cacheItem.response == null)
                    {
                        output = "<HTML><BODY> Session Data Received but not understood</BODY></HTML>";
                        oSession.responseCode = 500;
                    }
                    else
                    {   
                        SCORMDataCache.Add(cacheItem);

                        output = "<HTML><BODY> Session Data Received.</BODY></HTML>";
                        oSession.responseCode = 200;
                    }
                }

                //handle page requests..
                else if (Path.GetExtension(shortURL).ToUpper() == ".CRS")
                {
                    // A name like "0_2_popup" gives folder 0, item 2 and window type popup. Only
                    // the file name part of the path is used.
                    string[] sParts = Path.GetFileNameWithoutExtension(localfileName).Split('_');
                    if (sParts.Count() == 3)
                    {
                        try
                        {
                            
                            // The indexes must refer to the same SCOS order that ShowSCOList used
                            // to build the links. A bad number or out-of-range index throws and
                            // ends in the 500 below.
                            ApplicationResponseBuilder.SCOCache.BuildCache();

                            int folderIdx = Convert.ToInt32(sParts[0]);
                            int scoIdx = Convert.ToInt32(sParts[1]);
                            string windowType = sParts[2];

                            string title = ApplicationResponseBuilder.SCOCache.GetSCOTitle(folderIdx, scoIdx);
                            string target = ApplicationResponseBuilder.SCOCache.GetSCOPath(folderIdx, scoIdx);
                            string apiPath = ApplicationResponseBuilder.SCOCache.GetSCODataPath(folderIdx);

                            if (ApplicationResponseBuilder.SCOCache.SCOS[folderIdx].failed)
                            {
                                output = ApplicationResponseBuilder.getTemplate("/scoerror.html");
                                output = output.Replace("$scotitle$", title);
                                // Escaped, with line breaks turned into <br/> for display.
                                output = output.Replace("$error$", System.Security.SecurityElement.Escape(ApplicationResponseBuilder.SCOCache.SCOS[folderIdx].error).Replace("\n", "<br/>"));
                                oSession.responseCode = 200;
                            }
                            else { 
                                // Any window type other than "popup" uses the inline template.
                                if(windowType == "popup" ) output = ApplicationResponseBuilder.getTemplate("/scopop.html");
                                else output = ApplicationResponseBuilder.getTemplate("/sco.html");
                                output = output.Replace("$scotitle$", title);
                                output = output.Replace("$target$", target);
                                output = output.Replace("$datapath$", apiPath);
                                // Each page load gets a new GUID as its session value.
                                output = output.Replace("$session$", Guid.NewGuid().ToString());
                                
                                oSession.responseCode = 200;
                            }
                        }
                        catch
                        {
                            output = "<HTML><BODY> Error: Could not understand request!'" + shortURL + "'!</BODY></HTML>";
                            oSession.responseCode = 500;
                        }
                    }

                }

                // Every application-built answer goes out as UTF-8 text/html, including the data
                // post reply.
                byte[] outBuf = Encoding.UTF8.GetBytes(output);
                ResponseBuilder.SendByteTextResource(oSession, outBuf, "text/html");
                return;
            }
            else if (RespMap.method == ResponseContentType.Binary)
            {

                if (contentFoldersMatched)
                {
                    if (!IsInsideFolder(localFolder, localfileName))
                    {
                        ResponseBuilder.Send500Error(oSession, "Could not process '" + shortURL + "'!");
                        return;
                    }
                    ResponseBuilder.SendFileBinaryResource(oSession, localfileName, RespMap.contentType);
                }
                else
                {
                    ResponseBuilder.SendEmbeddedBinaryResource(oSession, embeddedfileName, RespMap.contentType);
                }
            }
            else if (RespMap.method == ResponseContentType.None)
            {
                ResponseBuilder.Send500Error(oSession, "MIME Type for  '" + shortURL + "' not supported!");
            }
        
        }

        /// <summary>
        /// Trailing separator is added, so "C:\Content" does not admit "C:\Content2\x". Comparison
        /// ignores case. An empty folder resolves to the root of the current drive, and any path
        /// error returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string file)
        {
            try
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "\\" : folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(file).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

    }
}
