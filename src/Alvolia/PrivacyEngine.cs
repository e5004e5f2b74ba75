/*
 * The scanners of the program in the groups the scan report sums: saved logins, browser history,
 * profiles, cookies and local documents. The local-document scanners are not part of these
 * sources, so that group stays empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvolia
{
    public class PrivacyEngine
    {
        public List<Scanner> UserPassScanners = new List<Scanner> { new ChromeLoginScanner() };
        public List<Scanner> BrowserHistoryScanners = new List<Scanner> { new ChromeHistoryScanner() };
        public List<Scanner> ProfileScanners = new List<Scanner> { new ChromeProfileScanner() };
        public List<Scanner> CookieScanners = new List<Scanner> { new ChromeCookieScanner() };
        public List<Scanner> LocalDocumentsScanners = new List<Scanner>();

        /// <summary>
        /// -1, which the scan report reads as not scanned, when no scanner of the list has been
        /// scanned; else the sum of Count over the scanned ones.
        /// </summary>
        public int GetTotalItemCountIfScanned(List<Scanner> scanners)
        {
            if (!scanners.Any(s => s.Scanned))
                return -1;
            return scanners.Where(s => s.Scanned).Sum(s => s.Count);
        }
    }
}
