/*
 * The items a browser scan lists: history URLs, exclusion list entries, cookies, saved logins and
 * profiles. Each has a public parameterless constructor, because scanner state is written with
 * XmlSerializer.
 */
using System;

namespace Util.Browser
{
    public class URL
    {
        public string Url { get; set; }
        public bool Checked { get; set; }

        public override string ToString()
        {
            return Url;
        }
    }

    [Serializable]
    public class UrlExt
    {
        public string Url { get; set; }
        public bool Removed { get; set; }
        public int WhiteListType { get; set; }
        public long Timestamp { get; set; }
    }

    public class CookieInfo
    {
        public string Host { get; set; }
        public string Name { get; set; }
    }

    public class Login
    {
        public string Url { get; set; }
        public string UserName { get; set; }
        public bool Checked { get; set; }
    }

    public class BrowserProfile
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
