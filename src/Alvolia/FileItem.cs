/*
 * Serializable record of one file or folder found on disk: its path, type and attribute text,
 * size, timestamps and whether it is a folder. Each constructor fills only some fields, so readers
 * must allow for the defaults left in the rest.
 */
using System;

namespace Alvolia
{
    [Serializable]
    public class FileItem
    {
        public string Path;
        public string Type;
        public string Attribute;
        public long Size;
        public DateTime Stamp;
        public DateTime LastAccess;
        public bool IsFolder; 

        public FileItem()
        {
        }

        public FileItem(string filePath, string type, string attribute, long size, DateTime stamp, bool isFolder)
        {
            Path = filePath;
            Type = type;
            Attribute = attribute;
            Size = size;
            Stamp = stamp;
            IsFolder = isFolder;
        }

        /// <summary>
        /// Gives empty strings rather than null for the text fields, and DateTime.MinValue as the
        /// stamp.
        /// </summary>
        public FileItem(string filePath, long size, bool isFolder)
        {
            Path = filePath;
            Type = "";
            Attribute = "";
            Size = size;
            Stamp = DateTime.MinValue;
            IsFolder = isFolder;
        }

        public FileItem(string filePath, DateTime lastAccess)
        {
            Path = filePath;
            LastAccess = lastAccess;
        }
    }
}
