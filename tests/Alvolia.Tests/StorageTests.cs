// The files the program keeps in the documents folder: the scan report, the URL list, the
// exclusion white list and the cached view records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Setup;
using Util;
using Util.Browser;
using Util.CryptoTools;
using Xunit;
using static Alvolia.ViewRecords;

namespace Alvolia.Tests
{
    /// <summary>
    /// The tests share the fixed files under Helper.DocumentsFolder, such as list.xml and the view
    /// record files. They stay apart only because the test assembly runs one test at a time.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void ScanReportSavesTheEngineSumsAndReadsThemBack()
        {
            // BuildChrome wipes and rebuilds the Chrome user data, so the sums below start from a
            // known state: two real profiles, each with two URLs and two cookies.
            TestEnvironment.BuildChrome();
            var engine = new PrivacyEngine();
            engine.BrowserHistoryScanners[0].Scan(new CancellationTokenSource());
            engine.CookieScanners[0].Scan(new CancellationTokenSource());
            var path = Path.Combine(Helper.DocumentsFolder, "report-test.txt");

            Assert.True(new ScanReport(path).Save(engine));
            var report = new ScanReport(path);

            // Two profiles with two URLs each give 4 browser items, not the 6 visits. Two cookies
            // each give 4 cookies. The user/pass and profile sums stay "0" because only the first
            // history and cookie scanners ran.
            Assert.Equal(("4", "4", "0", "0"), (report.SumBrowser, report.SumCookies, report.SumUserPass, report.SumProfile));
            // TotalSum is 4 + 4 + 0 + 0 = 8, returned as a string like the other sums.
            Assert.Equal("8", report.TotalSum);
            Assert.False(report.NothingScanned);
            // Save stamps the report with the current time, so the reloaded date must fall within
            // the last minute.
            Assert.InRange(report.LastScanDate, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.False(report.NothingFound);

            // Rescanning with the same engine after the Chrome data is deleted finds nothing. The
            // saved report then reads back as NothingFound.
            Directory.Delete(TestEnvironment.ChromeUserData, true);
            engine.BrowserHistoryScanners[0].Scan(new CancellationTokenSource());
            engine.CookieScanners[0].Scan(new CancellationTokenSource());
            new ScanReport(path).Save(engine);
            Assert.True(new ScanReport(path).NothingFound);
        }

        [Fact]
        public void ScanReportKeepsDefaultsForMissingOrUnreadableFile()
        {
            var path = Path.Combine(Helper.DocumentsFolder, "report-broken.txt");
            // File.Delete does not throw on a missing file, so this reliably sets up the no-file
            // case.
            File.Delete(path);
            Assert.True(new ScanReport(path).NothingScanned);

            // Text that is not in the saved encrypted form must be ignored. The report keeps its
            // defaults: nothing scanned, "0" and DateTime.MinValue.
            File.WriteAllText(path, "not encrypted");
            var report = new ScanReport(path);
            Assert.True(report.NothingScanned);
            Assert.Equal("0", report.TotalSum);
            Assert.Equal(DateTime.MinValue, report.LastScanDate);
        }

        [Fact]
        public void UrlManagerLoadsLowerCasedUrlsFirstOfEachWithCheckedFlags()
        {
            // The first two URLs differ only in case. Load lower-cases them, keeps one, and keeps
            // the first one's Checked value of true.
            UrlManager.Save(new List<URL>
            {
                new URL { Url = "https://A.example/", Checked = true },
                new URL { Url = "https://a.example/", Checked = false },
                new URL { Url = "https://b.example/", Checked = false },
            });
            var loaded = UrlManager.Load();
            Assert.Equal(new[] { "https://a.example/", "https://b.example/" }, loaded.Select(u => u.Url));
            Assert.Equal(new[] { true, false }, loaded.Select(u => u.Checked));

            // An empty list is written as an empty list.xml, which loads back as no URLs.
            UrlManager.Save(new List<URL>());
            Assert.Equal("", File.ReadAllText(Path.Combine(Helper.DocumentsFolder, "list.xml")));
            Assert.Empty(UrlManager.Load());
        }

        [Fact]
        public async Task WhiteListLoadsTheBinaryFormAndFallsBackToTheTextForm()
        {
            var urls = new List<UrlExt>
            {
                new UrlExt { Url = "https://A.example/", Removed = true, WhiteListType = 2, Timestamp = 100 },
                new UrlExt { Url = "https://a.example/", Removed = false, WhiteListType = 1, Timestamp = 200 },
            };

            UrlExclusionsWhiteList.Save(urls);
            // The binary form keeps both entries with their original case and fields.
            Assert.Equal(new[] { "https://A.example/|True|2|100", "https://a.example/|False|1|200" }, UrlExclusionsWhiteList.Load().Select(Text));

            await UrlExclusionsWhiteList.SaveAsync(urls);
            // The text form lower-cases URLs and keeps only the first of the duplicates, with its
            // fields.
            Assert.Equal(new[] { "https://a.example/|True|2|100" }, UrlExclusionsWhiteList.Load().Select(Text));
        }

        /// <summary>
        /// Joining all four fields lets a whole entry be compared as one string.
        /// </summary>
        private static string Text(UrlExt url) => $"{url.Url}|{url.Removed}|{url.WhiteListType}|{url.Timestamp}";

        [Fact]
        public void ViewRecordsLoadsTheEncryptedRecordList()
        {
            // Written with the same DES and BinaryFormatter layers that LoadFromFile reads back.
            WriteViewRecords(ScannerType.RecycleScanner, new List<LocalRecords> { new LocalRecords("Bin", "a.txt"), new LocalRecords("Bin", "b.txt") });
            LoadFromFile(ScannerType.RecycleScanner);
            Assert.Equal(new[] { "Bin a.txt", "Bin b.txt" }, RecycleScannerList.Select(r => r.Title + " " + r.Value));
        }

        [Fact]
        public void ViewRecordsRefusesAFileHoldingAnotherType()
        {
            // A Chat list is stored where clipboard records are expected. The load must refuse it,
            // leave the list empty and record the SerializationException.
            WriteViewRecords(ScannerType.ClipboardScanner, new List<Chat> { new Chat("a", "b", DateTime.Now, "hi") });
            LoadFromFile(ScannerType.ClipboardScanner);
            Assert.Empty(ClipboardScannerList);
            Assert.IsType<SerializationException>(LastError);
        }

        /// <summary>
        /// The using declarations dispose in reverse order. The CryptoStream closes first and
        /// writes its final block before the file closes.
        /// </summary>
        private static void WriteViewRecords(ScannerType type, object list)
        {
            var des = Crypto.DesCryptoServiceProvider;
            using var file = File.Create(GetFileName(type));
            using var crypto = new CryptoStream(file, des.CreateEncryptor(des.Key, des.IV), CryptoStreamMode.Write);
            new BinaryFormatter().Serialize(crypto, list);
        }
    }
}
