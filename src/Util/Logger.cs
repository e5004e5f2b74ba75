/*
 * Appends one dated line per call to log.txt in the documents folder. A failure to log is
 * swallowed, so logging never breaks the caller.
 */
using System;
using System.IO;
using Setup;

namespace Util
{
    public static class Logger
    {
        public static void Write(params string[] messages)
        {
            try
            {
                File.AppendAllText(Path.Combine(Helper.DocumentsFolder, "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {string.Join(" ", messages)}{Environment.NewLine}");
            }
            catch
            {
                // ignored
            }
        }

        public static void Write(Exception ex)
        {
            Write(ex.ToString());
        }
    }
}
