/*
 * Scans configured content folders for SCORM packages and caches one SCORMSCO per package folder,
 * listing each organization item joined to the resource it launches. BuildCache reads each
 * immediate subfolder's imsmanifest.xml into a DataSet and joins its organization, item and
 * resource tables with LINQ; the Get methods then index into the cached SCOS list.
 * ContentLocations must be set before building, and a built cache is kept unless a forced refresh
 * is requested. Manifest problems end up in lastError or in a failed SCORMSCO instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Linq;


namespace selreZa.fiddler.SCORMTestSuite
{
    public class SCORMSCOCache
    {
        public SCORMSCOS SCOS = new SCORMSCOS();
        public Exception lastError;
        /// <summary>
        /// Each entry pairs a local folder with the URI folder it is served under; both are used to
        /// rewrite package folder paths.
        /// </summary>
        public List<contentMapItem> ContentLocations = new List<contentMapItem>();


        public void BuildCache()
        {
            BuildCache(false);

        }

        public string GetSCOTitle(int SCOindex, int ItemIndex)
        {
            // Both indices are list positions and out-of-range values throw. Example: SCO title
            // "Course" and item title "Intro" give "Course : Intro".
            return SCOS[SCOindex].title + " : " + SCOS[SCOindex].items[ItemIndex].title;

        }

        public string GetSCOPath(int SCOindex, int ItemIndex)
        {
            // Example: folder "scorm/course1" and target "index.html" give
            // "scorm/course1/index.html".
            return SCOS[SCOindex].folder + "/" + SCOS[SCOindex].items[ItemIndex].target;

        }

        public string GetSCODataPath(int SCOindex)
        {
            return SCOS[SCOindex].folder + "/sco.dat";

        }

        public void BuildCache(bool forceRefresh)
        {
            if (SCOS.Count() > 0 && !forceRefresh)
                return;
            // The old cache is cleared before scanning, so an exception from EnumerateDirectories,
            // such as for a missing LocalFolder, leaves SCOS empty or partly filled.
            SCOS.Clear();
            foreach(contentMapItem root in ContentLocations)
            {
                IEnumerable<string> scoList = Directory.EnumerateDirectories(root.LocalFolder, "*.*");
                // Reset at the start of each content location, so after the build lastError holds
                // only errors from the last location scanned.
                lastError = null;
                foreach (string folder in scoList)
                {

                    string SCORMmanifest = folder + @"\imsmanifest.xml";

                    if (File.Exists(SCORMmanifest))
                    {

                        try
                        {
                            XmlReader reader = XmlReader.Create(SCORMmanifest);
                            DataSet imsmanifest = new DataSet();

                            // ReadXml infers tables from element names and links nested elements
                            // through generated "<parent>_Id" columns, which the organization_Id
                            // join below relies on.
                            using (reader) imsmanifest.ReadXml(reader);

                            int schemaIndex = imsmanifest.Tables.IndexOf("metadata");
                            string schemaVersion = "";
                            if (schemaIndex > -1)
                            {
                                try
                                {
                                    // Missing metadata rows or column leave schemaVersion as "".
                                    schemaVersion = imsmanifest.Tables[schemaIndex].Rows[0].Field<string>("schemaversion");
                                }
                                catch { }
                            }

                            try
                            {
                                System.Data.DataTable organization = imsmanifest.Tables["organization"];
                                System.Data.DataTable oitem = imsmanifest.Tables["item"];
                                System.Data.DataTable resource = imsmanifest.Tables["resource"];

                                // Building the query already throws if the organization, item or
                                // resource table is absent; that lands in the outer catch and the
                                // folder gets no SCO.
                                var scoPackage = from organizations in organization.AsEnumerable()
                                                 join oitems in oitem.AsEnumerable() on
                                                 organizations.Field<int>("organization_Id") equals oitems.Field<int>("organization_Id")
                                                 select new { organizations, oitems };

                                // Items are matched to resources by identifierref equals
                                // identifier; an item with no matching resource yields no row.
                                var scoPackageList = from e in scoPackage
                                                     join resources in resource.AsEnumerable() on
                                                        e.oitems.Field<string>("identifierref") equals resources.Field<string>("identifier")
                                                     select new
                                                     {
                                                         Title = e.organizations.Field<string>("Title"),
                                                         identifierref = e.oitems.Field<string>("identifierref"),
                                                         itemtitle = e.oitems.Field<string>("title"),
                                                         type = resources.Field<string>("type"),
                                                         scormtype = resources.Field<string>("scormtype"),
                                                         href = resources.Field<string>("href")

                                                     };

                                SCORMSCO sco = new SCORMSCO();
                                try
                                {
                                    // Rows are produced lazily here, so Field conversion failures
                                    // surface inside this loop. folder, schema and title are
                                    // reassigned on every row, so with several organizations the
                                    // last row's title wins.
                                    foreach (var item in scoPackageList)
                                    {

                                        // Example: LocalFolder "C:\content", URIFolder "scorm" and
                                        // folder "C:\content\course1" give "scorm/course1".
                                        sco.folder = folder.Replace(root.LocalFolder + Path.DirectorySeparatorChar, root.URIFolder + "/");
                                        sco.schema = schemaVersion;
                                        sco.title = item.Title;
                                        sco.source = root;

                                        SCORMItem scoItem = new SCORMItem();
                                        scoItem.id = item.identifierref;
                                        scoItem.title = item.itemtitle;
                                        scoItem.scormtype = item.scormtype;
                                        scoItem.target = item.href;
                                        scoItem.type = item.type;
                                        scoItem.source = root;
                                        sco.items.Add(scoItem);

                                    }



                                }
                                catch (Exception ex)
                                {
                                    // Items added before the failure stay, and a "Show Error" item
                                    // is appended so the failed package still appears with its
                                    // error text.
                                    sco.folder = folder.Replace(root.LocalFolder + Path.DirectorySeparatorChar, root.URIFolder + "/");
                                    sco.schema = "??";
                                    sco.title = "Error Reading Manifest";
                                    sco.failed = true;
                                    sco.error = ex.ToString();
                                    sco.source= root;

                                    SCORMItem scoItem = new SCORMItem();
                                    scoItem.id = "";
                                    scoItem.title = "Show Error";
                                    scoItem.scormtype = "??";
                                    scoItem.target = "";
                                    scoItem.type = "";
                                    scoItem.source = root;
                                    sco.items.Add(scoItem);
                                }

                                // Added even when the joins yield no rows, then with its default
                                // empty folder and title and no items.
                                SCOS.Add(sco);
 
                            }


                            catch (Exception ex)
                            {
                                lastError = ex;
                            }
                        }
                        catch (Exception ex)
                        {
                            lastError = ex;
                        }
                    }
                }
            }
        }
    }
}
