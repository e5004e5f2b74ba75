/*
 * One result line of a scan: a title, such as the browser's name, and its value, such as a URL.
 */
using System;

namespace Util
{
    [Serializable]
    public class LocalRecords
    {
        public string Title { get; set; }
        public string Value { get; set; }

        public LocalRecords()
        {
        }

        public LocalRecords(string title, string value)
        {
            Title = title;
            Value = value;
        }
    }
}
