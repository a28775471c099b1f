// Stand-in for Fiddler, the web-debugging proxy that loads the extension: one proxied request and
// the response an extension builds for it.
using System;
using System.Collections.Generic;

namespace Fiddler
{
    public class Session
    {
        Dictionary<string, string> flags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// url is host, path and query without the scheme, e.g. "scorm.local/scos/a/p.crs".
        public Session(string url, byte[] requestBody)
        {
            this.url = url;
            RequestBody = requestBody ?? new byte[0];
        }

        public string url;
        public byte[] RequestBody;
        public byte[] ResponseBody = new byte[0];
        public int responseCode = 200;
        public Response oResponse = new Response();
        /// Set once an extension has answered the request itself.
        public bool answered;

        public string fullUrl
        {
            get { return "http://" + url; }
        }

        public string this[string flag]
        {
            get { string value; return flags.TryGetValue(flag, out value) ? value : null; }
            set { flags[flag] = value; }
        }

        /// Compares the host of url, without its port, ignoring case.
        public bool HostnameIs(string host)
        {
            string authority = url.Split('/', '?')[0];
            int colon = authority.LastIndexOf(':');
            if (colon > -1) authority = authority.Substring(0, colon);
            return string.Equals(authority, host, StringComparison.OrdinalIgnoreCase);
        }

        public void utilCreateResponseAndBypassServer()
        {
            oResponse = new Response();
            ResponseBody = new byte[0];
            answered = true;
        }
    }

    public class Response
    {
        public ResponseHeaders headers = new ResponseHeaders();
    }

    public class ResponseHeaders : List<KeyValuePair<string, string>>
    {
        public void Add(string name, string value)
        {
            Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
