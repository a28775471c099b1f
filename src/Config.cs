/*
 * Holds the settings that the form edits and the request handler reads: a base domain and a list
 * of folder mappings, each tying a name and URL folder to a local folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace selreZa.fiddler.SCORMTestSuite
{
    [Serializable]
    public class Config
    {
        public List<contentMapItem> contentMap = new List<contentMapItem>();
        public string baseDomain = "scorm.local";
    }

    [Serializable]
    public class contentMapItem
    {
        //persisted properties..
        private string pFolder = "";


        /// <summary>
        /// Defaults for a new mapping: a placeholder name and URL folder, and the user's documents
        /// folder.
        /// </summary>
        public contentMapItem()
        {
            this.name = "New SCORM Folder";
            this.URIFolder = "samplescorm";
            this.LocalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        //JSON friendly property accessors
        public string name { get; set; }
        public string URIFolder { get; set; }
        public string LocalFolder
        {
            get
            {
                return this.pFolder;
            }
            set
            {
                // Drops one trailing backslash, so "C:\Content\" is kept as "C:\Content"; null and
                // empty values pass through.
                if (!string.IsNullOrEmpty(value) && value.Last() == '\\')
                {
                    value = value.Substring(0, value.Length - 1);
                }
                this.pFolder = value;
            }
        
        }


    }
}
