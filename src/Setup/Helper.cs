/*
 * The program's folder in the user's documents folder, and the Unix time stamps the exclusion list
 * stores.
 */
using System;
using System.IO;

namespace Setup
{
    public static class Helper
    {
        /// <summary>
        /// The documents folder, then LabelNameNoSpace; both are created when they are missing.
        /// </summary>
        public static string DocumentsFolder
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), LabelSetup.LabelNameNoSpace);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC.
        /// </summary>
        public static long DateTimeToUnixTimestampLong(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }
}
