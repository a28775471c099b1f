/*
 * Process-wide settings and message log shared by the extension classes, with settings kept as
 * JSON in config.json under the user's application-data folder. LoadSettings falls back to a fresh
 * Config with one default contentMapItem when the folder or file is missing or loading throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fiddler;
using Newtonsoft.Json;

namespace selreZa.fiddler.SCORMTestSuite
{
    public static class global
    {
        /// <summary>
        /// Entries carry &lt;br/&gt; markup, so they read correctly only when shown as HTML.
        /// </summary>
        public static List<string> log = new List<string>();
        public static Config settings = new Config();

        public static void SaveSettings()
        {
            string config_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\selreza\fiddler\scorm\";
            try
            {
                if (!Directory.Exists(config_folder))
                    Directory.CreateDirectory(config_folder);
                // The old file is deleted and rewritten whole; a failure anywhere is logged rather
                // than thrown, and by then the previous file may already be gone.
                if (File.Exists(config_folder + @"config.json"))
                    File.Delete(config_folder + @"config.json");
                StreamWriter sw = File.CreateText(config_folder + @"config.json");
                sw.Write(JsonConvert.SerializeObject(
                    settings));
                sw.Close();
                log.Add("Saved settings to [" + config_folder + @"config.json].");
            }
            catch (Exception ex)
            {
                // Carriage returns in the exception text become <br/> so its line breaks survive
                // in HTML output.
                log.Add("Failed to save settings to [" + config_folder + @"config.json].<br/>" + ex.ToString().Replace("\r", "<br/>"));
            }

        }

        public static void LoadSettings()
        {
            try
            {
                string config_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\selreza\fiddler\scorm\";
                if (!Directory.Exists(config_folder))
                {
                    settings = new Config();
                    // The single default entry gives BuildCache one content location to scan
                    // before any configuration exists.
                    settings.contentMap.Add(new contentMapItem());
                    return;
                }
                if (!File.Exists(config_folder + @"config.json"))
                {
                    settings = new Config();
                    settings.contentMap.Add(new contentMapItem());
                    return;
                }
                settings = JsonConvert.DeserializeObject<Config>(File.ReadAllText(config_folder + @"config.json"));
                log.Add("Loaded settings from [" + config_folder + @"config.json].");
            }
            catch (Exception)
            {
                settings = new Config();
                settings.contentMap.Add(new contentMapItem());
            }
        }
    }
}
