/*
 * The scanners' event signatures. A found callback answers false to stop the listing.
 */
using Util.Browser;

namespace Alvolia
{
    public delegate bool ScannerItemCollectedDelegate(Scanner scanner, int count);
    public delegate void ScannerCompletedDelegate(Scanner scanner);
    public delegate void ScanStartedDelegate(Scanner scanner);
    /// <summary>
    /// The count is how many items the clean removed.
    /// </summary>
    public delegate void ItemCleanedDelegate(Scanner scanner, int count);
    public delegate bool ScannerCookieFoundDelegate(Scanner scanner, CookieInfo cookie);
    public delegate bool ScannerUrlDelegate(Scanner scanner, URL url);
    public delegate bool ScannerLoginFoundDelegate(Scanner scanner, Login login);
    /// <summary>
    /// Each found delegate takes the same item type as the matching Browser.SetEvent callback, with
    /// the scanner passed first.
    /// </summary>
    public delegate bool ScannerProfileFoundDelegate(Scanner scanner, BrowserProfile profile);
}
