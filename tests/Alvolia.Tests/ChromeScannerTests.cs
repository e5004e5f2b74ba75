// The Chrome scanners the program creates, on a user data folder built by TestEnvironment, and the
// program's start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using Util;
using Util.CryptoTools;
using Xunit;

namespace Alvolia.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the constructor rebuilds the Chrome folder
    /// before every test.
    /// </summary>
    public class ChromeScannerTests
    {
        /// <summary>
        /// Shared by all tests and never cancelled, so every scan and delete runs to the end.
        /// </summary>
        private static readonly CancellationTokenSource Cts = new CancellationTokenSource();

        public ChromeScannerTests()
        {
            TestEnvironment.BuildChrome();
        }

        /// <summary>
        /// Adds up a table's rows across the two profiles TestEnvironment builds.
        /// </summary>
        private static long Rows(string file, string table) => TestEnvironment.Rows("Default", file, table) + TestEnvironment.Rows("Profile 1", file, table);

        [Fact]
        public void HistoryScanListsEveryProfileAndDeleteAllEmptiesUrlsAndVisits()
        {
            var scanner = new ChromeHistoryScanner();
            var found = new List<string>();
            scanner.UrlFound += (s, url) => { found.Add(url.Url); return true; };

            Assert.True(scanner.Scan(Cts));
            // Default comes before Profile 1 because profile folders are sorted ordinally; within
            // each file, a comes before b.
            Assert.Equal(new[] { "https://a.example/Default", "https://b.example/Default", "https://a.example/Profile 1", "https://b.example/Profile 1" }, found);
            Assert.Equal(found, scanner.URLs.Select(u => u.Url));
            // Each record's title is the browser name Chrome and its value the URL.
            Assert.Equal(found.Select(u => "Chrome " + u), scanner.Rezultati.Select(r => r.Title + " " + r.Value));

            scanner.CheckAll();
            // Four urls rows are counted; the visits removed with them add nothing to the count.
            Assert.Equal(4, scanner.Delete(Cts));
            Assert.Equal(0, Rows("History", "urls") + Rows("History", "visits"));
        }

        [Fact]
        public void HistoryFoundAnsweringFalseStopsTheScan()
        {
            var scanner = new ChromeHistoryScanner();
            scanner.UrlFound += (s, url) => false;
            Assert.False(scanner.Scan(Cts));
            // The URL that stopped the scan is still added, so exactly one remains.
            Assert.Single(scanner.URLs);
        }

        [Fact]
        public void HistoryDeleteWithSomeCheckedRemovesThoseAlone()
        {
            var scanner = new ChromeHistoryScanner();
            scanner.Scan(Cts);
            scanner.URLs[0].Checked = true;
            scanner.URLs[3].Checked = true;

            // URLs[0] is a.example in Default and URLs[3] is b.example in Profile 1. Each exists
            // in only one History file, giving 2.
            Assert.Equal(2, scanner.Delete(Cts));
            Assert.Equal((1, 1), (TestEnvironment.Rows("Default", "History", "urls"), TestEnvironment.Rows("Default", "History", "visits")));
            Assert.Equal((1, 2), (TestEnvironment.Rows("Profile 1", "History", "urls"), TestEnvironment.Rows("Profile 1", "History", "visits")));
        }

        [Fact]
        public void CookieScanListsThemFromBothPlacesAndDeleteRemovesThem()
        {
            var scanner = new ChromeCookieScanner();
            scanner.Scan(Cts);
            // Default keeps its cookies under Network and Profile 1 at the top level, so both file
            // layouts are read.
            Assert.Equal(new[] { ".a.example sid", ".b.example Default", ".a.example sid", ".b.example Profile 1" }, scanner.Cookies.Select(c => c.Host + " " + c.Name));

            Assert.Equal(4, scanner.Delete(Cts));
            Assert.Equal(0, TestEnvironment.Rows("Default", "Network/Cookies", "cookies") + TestEnvironment.Rows("Profile 1", "Cookies", "cookies"));
        }

        [Fact]
        public void LoginDeleteRemovesAllOrOnlyTheChecked()
        {
            var scanner = new ChromeLoginScanner();
            scanner.Scan(Cts);
            Assert.Equal(new[] { "ann Default", "bob Default", "ann Profile 1", "bob Profile 1" }, scanner.Logins.Select(l => l.UserName));
            // Logins[1] is bob in Default, the only login removed.
            scanner.Logins[1].Checked = true;
            Assert.Equal(1, scanner.Delete(Cts));
            Assert.Equal(3, Rows("Login Data", "logins"));

            // Rescanning rebuilds Logins from the files, so the removed login no longer appears
            // before CheckAll.
            scanner.Scan(Cts);
            scanner.CheckAll();
            Assert.Equal(3, scanner.Delete(Cts));
            Assert.Equal(0, Rows("Login Data", "logins"));
        }

        [Fact]
        public void ProfileScanListsProfilesAndDeleteRemovesTheirFolders()
        {
            var scanner = new ChromeProfileScanner();
            scanner.Scan(Cts);
            Assert.Equal(new[] { "Default", "Profile 1" }, scanner.Profiles.Select(p => p.Name));

            scanner.DeleteProfile(scanner.Profiles[1]);
            Assert.False(Directory.Exists(Path.Combine(TestEnvironment.ChromeUserData, "Profile 1")));
            // Only Default is left to delete, since Profile 1's folder is already gone.
            Assert.Equal(1, scanner.Delete(Cts));
            // Other survives because its name does not match the profile pattern.
            Assert.Equal(new[] { "Other" }, Directory.GetDirectories(TestEnvironment.ChromeUserData).Select(Path.GetFileName));
        }

        [Fact]
        public void SerializeWritesEncryptedXmlThatReadsBack()
        {
            var scanner = new ChromeHistoryScanner();
            scanner.Scan(Cts);
            scanner.Serialize();

            // Reads the file back with the same fixed DES key and IV through a decrypting stream,
            // then XmlSerializer.
            var des = Crypto.DesCryptoServiceProvider;
            ChromeHistoryScanner read;
            using (var file = File.OpenRead(scanner.SerializeFileName))
            using (var crypto = new CryptoStream(file, des.CreateDecryptor(des.Key, des.IV), CryptoStreamMode.Read))
                read = (ChromeHistoryScanner)new XmlSerializer(typeof(ChromeHistoryScanner)).Deserialize(crypto);
            Assert.True(read.Scanned);
            Assert.Equal(scanner.URLs.Select(u => u.Url), read.URLs.Select(u => u.Url));

            scanner.DeleteSerializedFile();
            Assert.False(File.Exists(scanner.SerializeFileName));
        }

        [Fact]
        public void MainPrintsTheRecordsAndWithCleanEmptiesTheTablesAndCountsThem()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Program.Main(new string[0]));
                Assert.Contains("  Chrome: https://b.example/Profile 1", output.ToString());
                // 14 is the 4 urls, 4 cookies, 4 logins and 2 profiles that the other tests find
                // in this folder.
                Assert.Equal("14", new ScanReport().TotalSum);

                // The clean run scans again, then deletes profiles last, so history and cookies
                // are counted before their folders go.
                Assert.Equal(0, Program.Main(new[] { "clean" }));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.False(Directory.Exists(Path.Combine(TestEnvironment.ChromeUserData, "Default")));
            // The tracking rows are keyed by the scanner's type name.
            Assert.Equal(4, Database.StaticDataShow["ChromeHistoryScanner"]);
            Assert.Equal(2, Database.StaticDataShow["ChromeProfileScanner"]);
        }
    }
}
