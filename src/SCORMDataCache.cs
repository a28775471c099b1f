/*
 * Keeps the most recent parsed SCORM exchanges in one process-wide list, and parses each posted
 * form body into session id, sequence number, command and response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace selreZa.fiddler.SCORMTestSuite
{
    public static class SCORMDataCache
    {
        /// <summary>
        /// Shared by all callers; Items hands out this same list, not a copy.
        /// </summary>
        static List<SCORMDataCacheItem> SCORMPosts = new List<SCORMDataCacheItem>();

        public static List<SCORMDataCacheItem> Items
        {
            get { return SCORMPosts; }
        }

        public static void Add(SCORMDataCacheItem entry)
        {
            SCORMPosts.Add(entry);
            // Bounded at 250: adding the 251st entry drops the oldest one at index 0.
            if (SCORMPosts.Count > 250)
                SCORMPosts.RemoveAt(0);
        }
    }


    public class SCORMDataCacheItem
    {
        public string sessionId;
        public int sequence = -1;
        public string command;
        public string response;
        public DateTime when;

        public SCORMDataCacheItem() { }

        public SCORMDataCacheItem(string responseData)
        {
            this.when = DateTime.Now;

            // Split before decoding, so an encoded & or = inside a value stays part of it.
            string[] parts = responseData.Split('&');
            // A part without exactly one "=" stops parsing and keeps fields already set. Example:
            // "session=s1&action=Get%3A%3A%3Acmi.x&sequence=3" gives command "Get", response
            // "cmi.x", sequence 3; a non-numeric sequence throws from Convert.ToInt32.
            foreach (string part in parts)
            {
                string[] elements = part.Split('=');
                if (elements.Count() != 2)
                    return;
                elements[1] = WebUtility.UrlDecode(elements[1]);
                switch (elements[0].ToLower())
                {
                    case "session":
                        this.sessionId = elements[1];
                        break;
                    case "action":
                        {
                            int idx = elements[1].IndexOf(":::");
                            // Needs a non-empty command and at least one character after ":::";
                            // "A:::" is rejected and ends parsing.
                            if (idx < 1 || idx > (elements[1].Length - 4))
                            {
                                return;
                            }
                            this.command = elements[1].Substring(0, idx);
                            this.response = elements[1].Substring(idx + 3);
                            break;
                        }
                    case "sequence":
                        this.sequence = Convert.ToInt32(elements[1]);
                        break;
                }
            }
            return;
        }
    }

}
