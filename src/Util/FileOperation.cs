/*
 * File helpers whose errors are swallowed.
 */
using System.IO;

namespace Util
{
    public static class FileOperation
    {
        /// <summary>
        /// Does nothing when the file is missing, and ignores any exception File.Delete throws,
        /// such as for a file in use.
        /// </summary>
        public static void SilentDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
                // ignored
            }
        }
    }
}
