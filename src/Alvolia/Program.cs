/*
 * The start: scans every scanner of the engine, prints what each found and saves the scan report.
 * With "clean" it then deletes everything found, counts it in the tracking database and prints
 * today's totals and the totals by date. Profiles come last, as deleting them takes the other
 * files with them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Util;

namespace Alvolia
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var engine = new PrivacyEngine();
            var scanners = new[] { engine.BrowserHistoryScanners, engine.CookieScanners, engine.UserPassScanners, engine.LocalDocumentsScanners, engine.ProfileScanners }.SelectMany(s => s).ToList();
            var cts = new CancellationTokenSource();

            foreach (var scanner in scanners)
            {
                scanner.Scan(cts);
                Console.WriteLine($"{scanner.GetType().Name}: {scanner.CountString}");
                foreach (var record in scanner.Rezultati)
                    Console.WriteLine($"  {record.Title}: {record.Value}");
            }

            var report = new ScanReport();
            report.Save(engine);
            Console.WriteLine($"Report: logins {report.SumUserPass}, history {report.SumBrowser}, profiles {report.SumProfile}, cookies {report.SumCookies}, local documents {report.SumLocalDocuments}, total {report.TotalSum}");

            if (args.FirstOrDefault() != "clean")
                return 0;

            Directory.CreateDirectory(Path.GetDirectoryName(Database.DatabaseName));
            foreach (var scanner in scanners)
            {
                scanner.CheckAll();
                var deleted = scanner.Delete(cts);
                Database.InsertIntoTracking(scanner.GetType().Name, deleted);
                Console.WriteLine($"{scanner.GetType().Name}: {deleted} deleted");
            }

            Console.WriteLine("Today:");
            foreach (var pair in Database.StaticDataShow)
                Console.WriteLine($"  {pair.Key}: {pair.Value}");
            Console.WriteLine("By date:");
            foreach (var pair in Database.AllTimesCounters)
                Console.WriteLine($"  {pair.Key:yyyy-MM-dd}: {pair.Value}");
            return 0;
        }
    }
}
