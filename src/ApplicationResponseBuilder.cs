/*
 * Fills placeholders of the form <?crs Name(arg)?> in HTML pages. ProcessPage collects each
 * distinct placeholder and calls the public method of the same name by reflection. It passes an
 * ApplicationResponseBuilderParams carrying the Fiddler session, the text between the parentheses
 * and the Config, then swaps every copy of the placeholder for the returned string. The content
 * methods draw on the static SCOCache of SCO packages, on SCORMDataCache's logged LMS calls and on
 * HTML templates embedded in the assembly. ShowSCOList emits /scos/{folder}_{item}_inline.crs and
 * _popup.crs links, which requestManager splits back into those two indexes.
 */
using selreZa.fiddler.SCORMTestSuite;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Reflection;
using System.IO;

namespace selreZa.fiddler.SCORMTestSuite
{
    /// <summary>
    /// Instances hold no state of their own; each placeholder method reads only its parameter
    /// object and the static caches.
    /// </summary>
    public class ApplicationResponseBuilder
    {
        /// <summary>
        /// Static, so one cache serves every builder and is also read by requestManager when it
        /// serves a .crs page.
        /// </summary>
        public static SCORMSCOCache SCOCache = new SCORMSCOCache();
        public string ProcessPage(string page ,  Fiddler.Session oSession, Config cfg)
        {
            // Each entry is a distinct "Name(args)" string without the <?crs and ?> markers, in
            // order of first appearance.
            List<string> cmds = GetCommands(page);

            if (cmds.Count() > 0)
            {
                foreach (string cmd in cmds)
                {
                    string output = "";

                    // Worked example: "GetNavBar(index)" gives paramStart 9 and paramEnd 15, so
                    // cmdName is "GetNavBar" and cmdParams is the 5 characters "index".
                    // "GetFooter()" gives 9 and 10, so the test below fails and cmdParams stays
                    // empty. The first ")" ends the arguments.
                    int paramStart = cmd.IndexOf("(");
                    int paramEnd = cmd.IndexOf(")");

                    string cmdName = cmd.Substring(0, paramStart);
                    string cmdParams = "";

                    if((paramStart+1 )< paramEnd)
                    { 
                        cmdParams = cmd.Substring(paramStart + 1, paramEnd - (paramStart + 1));
                    }
                    
                    try
                    { 
                        // GetMethod looks the name up among this class's public methods; each
                        // target takes one ApplicationResponseBuilderParams and returns a string.
                        // An unknown name makes GetMethod return null, so Invoke throws, and the
                        // catch below handles it like an error raised inside the target.
                        output = (string)(typeof(ApplicationResponseBuilder).GetMethod(cmdName).Invoke(this,new [] { new ApplicationResponseBuilderParams() { session = oSession, param = cmdParams ,cfg = cfg} }));
                    }
                    catch (Exception ex)
                    {
                        // The error text takes the placeholder's place, so one failing call stops
                        // neither the other placeholders nor the page.
                        output = "<p>! funcion call to " + cmdName + "!Failed - " + ex.ToString() + "</p>";
                    }

                    // Rebuilds the exact placeholder with a single space after "crs"; Replace
                    // swaps every copy, which is why GetCommands drops duplicates.
                    page = page.Replace("<?crs " + cmdName + "(" + cmdParams + ")?>", output);
                }
            }

            return page;
        }

        /// <summary>
        /// Output the URL where SCORM sessions should POST data
        /// <?crs GetDataPostURL()?>
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetDataPostURL(ApplicationResponseBuilderParams data)
        {
            // Keeps the session URL up to its last "/" and appends the data file name, e.g.
            // "scorm.local/about.html" becomes "scorm.local/scorm12.dat".
            return data.session.url.Substring(0, data.session.url.LastIndexOf("/")) + "/scorm12.dat";
        }


        /// <summary>
        /// Get the HTML output for the output the footer
        /// <?crs GetFooter()?>
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetFooter(ApplicationResponseBuilderParams data)
        {
            // Returns the embedded footer template unchanged; the param text is ignored.
            return getTemplate("/footer.html");
        }

        /// <summary>
        /// <?crs scoCommandList ()?>
        /// </summary>
        public string scoCommandList(ApplicationResponseBuilderParams data)
        {
            // Everything after the first "?id=" to the end of the full URL is the session id, so
            // "...?id=abc" gives "abc". Without "?id=", res[0] throws and ProcessPage shows its
            // error paragraph instead.
            Regex r = new Regex(@"\?id\=(.*)");
            MatchCollection res = r.Matches(data.session.fullUrl);

            string sessionID = res[0].Groups[1].Value;
            var sessionData = SCORMDataCache.Items.Where(entry => entry.sessionId == sessionID).OrderBy(entry => entry.sequence);
            string output = "";
            foreach (var row in sessionData)
            {
                string rowstyle = "";
                string icon = "minus";
                // The checks run in turn and a later match overwrites an earlier one; a command
                // matching none keeps the plain minus icon and no colour.
                if (row.command.ToLower().Contains("lmscommit()"))
                {
                    rowstyle = "color:firebrick;";
                    icon = "floppy-disk";
                }
                if (row.command.ToLower().Contains("lmsinitialize()"))
                {
                    rowstyle = "color:dodgerblue;";
                    icon = "log-in";
                }
                if (row.command.ToLower().Contains("lmsfinish()"))
                {
                    rowstyle = "color:dodgerblue;";
                    icon = "log-out";
                }
                if (row.command.ToLower().Contains("lmsgetvalue("))
                {
                    rowstyle = "color:forestgreen;";
                    icon = "sunglasses";
                }
                if (row.command.ToLower().Contains("lmssetvalue("))
                {
                    rowstyle = "color:orange;";
                    icon = "map-marker";
                }

                output = output + "<tr" + " style=\"" + rowstyle + "\"" + ">";
                output = output + "<td style=\"" + rowstyle + "\"" + ">" + row.sequence.ToString() + "</td>";
                // Command and response are XML-escaped, so logged text shows as text rather than
                // markup; the icon name picks a Bootstrap glyphicon class.
                output = output + "<td style=\"" + rowstyle + "\"" + "><span class=\"glyphicon glyphicon-" + icon + "\" aria-hidden=\"true\"></span>&nbsp;&nbsp;" + System.Security.SecurityElement.Escape(row.command) + "</td>";
                output = output + "<td style=\"" + rowstyle + "\"" + ">" + System.Security.SecurityElement.Escape(row.response ) + "</td>";
                output = output + "</tr>";

            }

            // Returns bare <tr> rows with no enclosing table element.
            return output;
        }

        /// <summary>
        /// Builds a JavaScript "new Date(...)" expression from the local fields of when. The month
        /// is passed counted from 0, as JavaScript's Date counts it.
        /// </summary>
        private string jsDateFuncFromDateTime(DateTime when)
        {
            return "new Date(" + when.Year + "," + (when.Month - 1) + "," + when.Day + "," + when.Hour + "," + when.Minute + "," + when.Second + "," + when.Millisecond + ")";            
        }



        /// <summary>
        /// <?crs scoCommandTimeline ()?>
        /// </summary>
        public string scoCommandTimeline(ApplicationResponseBuilderParams data)
        {
            Regex r = new Regex(@"\?id\=(.*)");
            MatchCollection res = r.Matches(data.session.fullUrl);

            string sessionID = res[0].Groups[1].Value;
            var sessionData = SCORMDataCache.Items.Where(entry => entry.sessionId == sessionID).OrderBy(entry => entry.sequence);
            string output = "";
            foreach (var row in sessionData)
            {

                // Unlike scoCommandList, rows matching no known call are left out of the timeline.
                string SCORMCall = "";

                if (row.command.ToLower().Contains("lmscommit()"))
                {
                    SCORMCall = "LMSCommit()";
                }
                if (row.command.ToLower().Contains("lmsinitialize()"))
                {
                    SCORMCall = "LMSInitialize()";
                }
                if (row.command.ToLower().Contains("lmsfinish()"))
                {
                    SCORMCall = "LMSFinish()";
                }
                if (row.command.ToLower().Contains("lmsgetvalue("))
                {
                    SCORMCall = "LMSGetValue()";
                }
                if (row.command.ToLower().Contains("lmssetvalue("))
                {
                    SCORMCall = "LMSSetValue()";
                }

                if (SCORMCall != "")
                {
                    // A comma goes before every entry but the first, so the result is the body of
                    // a JavaScript array without its brackets.
                    if (output != "") output += ",";

                    // Each entry is ['Name()', start, end], with the end fixed 500 ms after the
                    // logged time; e.g. a commit logged at 10:00:00.000 spans to 10:00:00.500.
                    output = output + "\r\n[" + "'" + SCORMCall + "'" + ",";                    
                    output = output + jsDateFuncFromDateTime(row.when) + ",";
                    output = output + jsDateFuncFromDateTime(row.when.AddMilliseconds(500));
                    output = output + "]";
                }
            }

            return output;
        }
        /// <summary>
        /// The param chooses which of the $index$ and $about$ markers in the navbar template
        /// becomes class="active" and clears the other; any other value clears both. E.g. &lt;?crs
        /// GetNavBar(about)?&gt; marks the about link.
        /// </summary>
        public string GetNavBar(ApplicationResponseBuilderParams data)
        {
            string t = getTemplate("/navbar.html");
            switch (data.param)
            { 
                case "index":
                    t = t.Replace("$index$", "class=\"active\"");
                    t = t.Replace("$about$", "");
                    break;
                case "about":
                    t = t.Replace("$about$", "class=\"active\"");
                    t = t.Replace("$index$", "");
                    break;
                default:
                    t = t.Replace("$index$", "");
                    t = t.Replace("$about$", "");
                    break;
            }


            return t;
        }
        /// <summary>
        /// Emits a row of folder buttons, then one panel per content folder, holding a sub-panel
        /// per SCO with one link line per item.
        /// </summary>
        public string ShowSCOList(ApplicationResponseBuilderParams data)
        {            
            string content = "";

            
            string TOC = "<div class=\"btn-group\" style=\"margin-bottom:10px\">";

            // "refresh=true" anywhere after the URL's first character forces BuildCache(true);
            // otherwise BuildCache() runs without it.
            if (data.session.url.ToLower().IndexOf("refresh=true") > 0) SCOCache.BuildCache(true);
            else SCOCache.BuildCache();
            
            string currentFolder = "";
            for (int i = 0; i < SCOCache.SCOS.Count(); i++)
            {
                // A folder panel opens whenever the source folder differs from the previous SCO's,
                // so SCOs of one folder share a panel only if they sit next to each other in SCOS.
                if (currentFolder != SCOCache.SCOS[i].source.URIFolder)
                {
                    // Closes the previous folder's panel before the next one opens; nothing is
                    // open yet at the first SCO.
                    if (currentFolder != "")
                    {
                        content += " </div></div>";
                    }
                    content += "<div id=\"block" + i + "\"" + "class=\"panel panel-info\"><div class=\"panel-heading\"><h3 class=\"panel-title\">";
                    content += SCOCache.SCOS[i].source.name + "</h3></div><div class=\"panel-body\">";
                    currentFolder = SCOCache.SCOS[i].source.URIFolder;
                    // The button links to the #block{i} anchor of the panel opened above, i being
                    // the index of that folder's first SCO.
                    TOC += "<a class=\"btn btn-xs btn-warning\" href = \"#block" + i + "\" ><span class=\"glyphicon glyphicon-folder-close\" aria-hidden=\"true\"></span>&nbsp;" + SCOCache.SCOS[i].source.name + "</a>";
                }
                
                // Failed SCOs get a red panel and only an inline link, which leads to the error
                // page; the others get both inline and own-window links.
                if (SCOCache.SCOS[i].failed)
                {
                    content += "<div class=\"panel panel-danger\"><div class=\"panel-heading\"><h4 class=\"panel-title\">";
                }
                else { 
                    content += "<div class=\"panel panel-success\"><div class=\"panel-heading\"><h4 class=\"panel-title\">";
                }
                content += SCOCache.SCOS[i].folder + " -- " + SCOCache.SCOS[i].title + "--" + SCOCache.SCOS[i].schema + "</h4></div><div class=\"panel-body\">";
                for (int j = 0; j < SCOCache.SCOS[i].items.Count(); j++)
                {
                    if (SCOCache.SCOS[i].failed)
                    {
                        // The link name "{i}_{j}_inline.crs" carries SCO index i and item index j,
                        // which requestManager splits on "_" to look the SCO up.
                        content += "<p><span class=\"pull-right\"><a style=\"color:red\" href='/scos/" + i + "_" + j + "_inline.crs'><span class='glyphicon glyphicon-exclamation-sign' aria-hidden='true'></span>&nbsp;" + SCOCache.SCOS[i].items[j].title + "</a></span></p>";
                    }
                    else { 
                        content += "<p><span class='glyphicon glyphicon-stop' aria-hidden='true'></span>&nbsp;" + SCOCache.SCOS[i].items[j].title;
                        content += "&nbsp;&nbsp;<span class=\"pull-right\"><a  href='/scos/" + i + "_" + j + "_inline.crs'>[Inline]</a>&nbsp;<a href='/scos/" + i + "_" + j + "_popup.crs'>[Own Window]</a></span></p>";
                    }
                }
                // Closes this SCO's panel; the folder panel stays open for the next SCO.
                content += " </div></div>";
            }
            // Closes the last folder panel, if one was opened.
            if (currentFolder != "") content += " </div></div>";

            TOC += "</div>";

            content = TOC + content;

            return content;
        }


        /// <summary>
        /// <?crs aboutServer()?>
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string aboutServer(ApplicationResponseBuilderParams data)
        {
            // Reports machine name, OS, assembly path and version, then one row per contentMap
            // entry.
            string output = "";

            output +=  "<h4>Basic Configuration</h4>";
            output += "<table class=\"table table-striped table-hover\"><tbody>";
            output += "<tr><td>Server Name</td><td>" + Environment.MachineName + "</td></tr>";
            output += "<tr><td>OS Version</td><td>" + Environment.OSVersion + "</td></tr>";
            output += "<tr><td>Executable</td><td>" + Assembly.GetExecutingAssembly().Location + "</td></tr>";
            output += "<tr><td>Version</td><td>" + Assembly.GetExecutingAssembly().GetName().Version + "</td></tr>";
            output += "</tbody></table>";
            output += "<h4>Content Locations</h4>";
            output += "<table class=\"table table-striped table-hover\">";
            output += "<thead><tr><th>Name</th><th>URL Folder</th><th>Local folder</th></tr></thead>";
            output += "<tbody>";

            foreach (contentMapItem m in data.cfg.contentMap)
            {
                output += "<tr><td>" + m.name + "</td>";
                output += "<td>" + m.URIFolder + "</td>";
                output += "<td>" + m.LocalFolder + "</td></tr>";
            }

            output += "</tbody></table>";

            return output;
        }
   

        /// <summary>
        /// Maps "/footer.html" to resource
        /// "selreZa.fiddler.SCORMTestSuite.site.templates.footer.html". A missing resource gives a
        /// null stream, and the reader throws, so an error paragraph is returned instead.
        /// </summary>
        public static string getTemplate(String location)
        {
            var assembly = Assembly.GetExecutingAssembly();
            String output = "";
            string embeddedlocation = location.Replace("/", ".");
            embeddedlocation = "selreZa.fiddler.SCORMTestSuite.site.templates" + embeddedlocation;

            Stream stream = assembly.GetManifestResourceStream(embeddedlocation);
            try
            {
                using (StreamReader reader = new StreamReader(stream)) output = reader.ReadToEnd();
            }
            catch
            {
                output = "<p> Could not find template '" + embeddedlocation + "'!</p>";
            }
            return output;
        }

        private List<string> GetCommands(string sourcestring)
        {

            List<string> output = new List<string>();

            // Matches "<?crs", exactly one whitespace character, then the shortest "name(...)"
            // ending in a ")" that is followed by "?>"; group 1 is the name and argument text.
            Regex r = new Regex("<\\?crs\\s(.*?\\(.*?\\))\\?>");

            MatchCollection res = r.Matches(sourcestring);
            foreach (Match m in res)
            {
                string cmd = m.Groups[1].Value;
                


                // A linear scan drops repeats and keeps first-seen order, so each distinct
                // placeholder gets a single call, since ProcessPage replaces all its copies at
                // once.
                foreach (string o in output)
                {
                    if (o == cmd)
                    {
                        cmd = "";
                        break;
                    }
                }
                if (cmd != "") output.Add(cmd);

            }

            return output;
        }


    }
}
