/*
 * The scanners the program creates for Chrome, one for each kind of browser scanner. Each works on
 * Chrome's user data folder under LocalApplicationData and keeps its state in its own file in the
 * documents folder.
 */
using System;
using System.IO;
using Setup;
using Util.Browser;

namespace Alvolia
{
    /// <summary>
    /// Each scanner calls CreateBrowser in its own constructor, so each gets a separate Browser
    /// whose callback fields it alone sets, all over the same user data folder.
    /// </summary>
    internal static class Chrome
    {
        public static Browser CreateBrowser()
        {
            // On Windows this is the Google\Chrome\User Data folder under the user's local
            // application data folder; the Browser lists the Default and "Profile N" folders
            // inside it.
            return new Browser("Chrome", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data"));
        }
    }

    public class ChromeHistoryScanner : BrowserHistoryScanner
    {
        private readonly string _serializeFileName;

        public ChromeHistoryScanner() : base(Chrome.CreateBrowser())
        {
            // The name is worked out once here, and reading Helper.DocumentsFolder creates the
            // program's documents folder when it is missing.
            _serializeFileName = SerializeName(Helper.DocumentsFolder, "ChromeHistory.xml");
        }

        /// <summary>
        /// The override gives each Chrome scanner its own file name, so the four scanners' states
        /// never share a file.
        /// </summary>
        public override string SerializeFileName => _serializeFileName;
    }

    public class ChromeCookieScanner : BrowserCookieScanner
    {
        private readonly string _serializeFileName;

        public ChromeCookieScanner() : base(Chrome.CreateBrowser())
        {
            // Built as in ChromeHistoryScanner, with the cookie scanner's own file name.
            _serializeFileName = SerializeName(Helper.DocumentsFolder, "ChromeCookies.xml");
        }

        public override string SerializeFileName => _serializeFileName;
    }

    public class ChromeLoginScanner : BrowserLoginScanner
    {
        private readonly string _serializeFileName;

        public ChromeLoginScanner() : base(Chrome.CreateBrowser())
        {
            // Built as in ChromeHistoryScanner, with the login scanner's own file name.
            _serializeFileName = SerializeName(Helper.DocumentsFolder, "ChromeLogins.xml");
        }

        public override string SerializeFileName => _serializeFileName;
    }

    public class ChromeProfileScanner : BrowserProfileScanner
    {
        private readonly string _serializeFileName;

        public ChromeProfileScanner() : base(Chrome.CreateBrowser())
        {
            // Built as in ChromeHistoryScanner, with the profile scanner's own file name.
            _serializeFileName = SerializeName(Helper.DocumentsFolder, "ChromeProfiles.xml");
        }

        public override string SerializeFileName => _serializeFileName;
    }
}
