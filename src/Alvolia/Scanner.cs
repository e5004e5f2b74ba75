/*
 * Abstract base for every scanner, plus a static store of cached result lists. A caller runs Scan,
 * which raises a start event, calls the subclass's Analyse and then raises a completion event.
 * Subclasses report progress through OnItemCollected, throttled by ShouldSkipEvent, and remove
 * items in Delete. Scanner state can be written to SerializeFileName as XML, either DES-encrypted
 * or plain. ViewRecords keeps one list of LocalRecords per scanner kind, read back from encrypted
 * binary files in the documents folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using Util;
using Util.Browser;
using Util.CryptoTools;

namespace Alvolia
{
    [Serializable]
    public abstract class Scanner
    {
        public event ScannerItemCollectedDelegate ItemCollected;
        public event ScannerCompletedDelegate ScanCompleted;
        public event ScanStartedDelegate ScanStartedInScanner;

        /// <summary>
        /// Set true by the base Analyse and false by the base Clear, so overrides must call those
        /// to keep it accurate; CountString and AllHasToBeDeleted depend on it.
        /// </summary>
        public bool Scanned { get; set; }
        public bool Checked { get; set; }

        public bool ScannedAndChecked => Scanned && Checked;

        public bool DefaultBrowser { get; set; }
        public bool Trial { get; set; }
        public virtual int TrialCountDeleted { get; set; }

        public virtual List<Login> Logins { get; set; }
        public virtual List<BrowserProfile> Profiles { get; set; }
        public virtual int TrialLimit { get; set; }

        /// <summary>
        /// A progress event is raised on every Nth item. It defaults to 20 here and must not be 0,
        /// because ShouldSkipEvent takes the count modulo this value.
        /// </summary>
        public long EventOnEvery { get; set; }
        /// <summary>
        /// Milliseconds that Sleep pauses for; defaults to 40.
        /// </summary>
        public int SleepTime { get; set; }
        /// <summary>
        /// Running counter advanced by each ShouldSkipEvent read; nothing in this class resets it,
        /// so it carries over between scans.
        /// </summary>
        protected long EventCount { get; set; }
        private CancellationTokenSource _cts;//sluzi, da se lahko pritisne cancel
        public abstract int Count { get; }

        public abstract int Delete(CancellationTokenSource ctsClean);

        public abstract List<LocalRecords> Rezultati { get; }

        /// <summary>
        /// True once scanned with every item selected. Because the base CountSelected returns
        /// Count, it is true after any scan unless a subclass overrides the selection count.
        /// </summary>
        protected bool AllHasToBeDeleted => Scanned && Count == CountSelected();

        /// <summary>
        /// The base step only marks the scanner as scanned; BrowserProfileScanner calls it before
        /// asking its browser for profiles.
        /// </summary>
        public virtual bool Analyse(CancellationTokenSource cts)
        {
            Scanned = true;
            return true;
        }

        public virtual void Clear()
        {
            Scanned = false;
        }

        protected List<string> ExcludedList = new List<string>();

        protected Scanner()
        {
            EventOnEvery = 20;
            SleepTime = 40;
        }

        /// <summary>
        /// Returns true when no one is subscribed; otherwise it returns the handler's result, which
        /// with several handlers is the last one's.
        /// </summary>
        protected bool OnItemCollected(int count)
        {
            return ItemCollected == null || ItemCollected(this, count);
        }

        /// <summary>
        /// _cts is replaced on each call. The start event fires before Analyse and the completion
        /// event after it returns, even when it returns false, but not if it throws.
        /// </summary>
        public bool Scan(CancellationTokenSource cts)
        {
            _cts = cts;

            ScanStartedInScanner?.Invoke(this);

            var res = Analyse(_cts);

            ScanCompleted?.Invoke(this);

            return res;
        }

        /// <summary>
        /// Delegates to StopAnalyze, which in the base does nothing and reports success.
        /// </summary>
        public bool CancelScan()
        {
            return StopAnalyze();
        }

        public virtual bool StopAnalyze()
        {
            return true;
        }

        #region getters

        public bool ShouldSkipEvent
        {
            // Each read counts one event and skips all but every EventOnEvery-th: with 20, reads 1
            // to 19 return true and read 20 returns false, so the caller fires on the 20th, 40th
            // and so on.
            get
            {
                EventCount++;
                return EventCount % EventOnEvery != 0;
            }
        }

        public abstract string SerializeFileName { get; }

        protected static string SerializeName(string folder, string filename)//not abstract or virtual due to being invoked in constructor
        {
            return Path.Combine(folder, filename);
        }

        /// <summary>
        /// A missing file is not an error for File.Delete; other failures, such as a locked file,
        /// are logged rather than thrown.
        /// </summary>
        public void DeleteSerializedFile()
        {
            try
            {
                File.Delete(SerializeFileName);
            }
            catch (Exception ex)
            {
                Logger.Write(nameof(Scanner) + "." + nameof(DeleteSerializedFile) + ": ", ex.Message);
            }
        }

        /// <summary>
        /// Logins are unchecked first so the stored state carries no selection. The XML passes
        /// through a DES encryptor keyed from Crypto, and the crypto stream is disposed inside the
        /// file stream's block, which writes the last padded block before the file closes.
        /// FileMode.Create replaces any earlier file. Errors are only logged, so a caller cannot
        /// tell whether saving failed.
        /// </summary>
        public void Serialize()
        {
            PerformCleanup(this);

            try
            {
                DESCryptoServiceProvider cryptic = Crypto.DesCryptoServiceProvider;
                using (FileStream f = new FileStream(SerializeFileName, FileMode.Create))
                {
                    using (CryptoStream cstream = new CryptoStream(f, cryptic.CreateEncryptor(cryptic.Key, cryptic.IV), CryptoStreamMode.Write))
                    {
                        // The runtime type is used so that a subclass's own public members are
                        // written, not just the base ones.
                        XmlSerializer serializer = new XmlSerializer(GetType());
                        serializer.Serialize(cstream, this);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Works on the scanner passed in, not on this. Anything other than a BrowserLoginScanner
        /// is left alone, and any exception, such as from a null Logins list, is swallowed.
        /// </summary>
        public void PerformCleanup(Scanner scanner)
        {
            try
            {
                var loginsScanner = scanner as BrowserLoginScanner;
                if (loginsScanner == null)
                    return;

                foreach (Login login in loginsScanner.Logins)
                {
                    login.Checked = false;//clear out for analises of scanner
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the same XML as Serialize, but unencrypted and without the login cleanup, to the
        /// same file name, so the two outputs overwrite each other.
        /// </summary>
        public void SerializeNonCrypted()
        {
            try
            {
                using (FileStream f = new FileStream(SerializeFileName, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    serializer.Serialize(f, this);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex);
            }
        }

        public virtual int CountSelected()//on re-scan, must recount for Cleaner checked items
        {
            return Count;
        }

        /// <summary>
        /// The base returns 0; BrowserProfileScanner overrides it with the browser's profile count.
        /// </summary>
        public virtual int GetCountBeforeScan()
        {
            return 0;
        }

        /// <summary>
        /// Shows a dash instead of a number until Scanned is set.
        /// </summary>
        public string CountString
        {
            get { return Scanned ? Convert.ToString(Count) : "―"; }
        }

        /// <summary>
        /// Blocks the calling thread for SleepTime, 40 ms by default.
        /// </summary>
        public void Sleep()
        {
            Thread.Sleep(SleepTime);
        }

        public long GetEventOnEvery()
        {
            return EventOnEvery;
        }

        public virtual void CheckAll()
        {
        }

        #endregion
    }

    #region view records

    /// <summary>
    /// Static cache of result lists, one per ScannerType, each loaded from its own encrypted binary
    /// file by LoadFromFile; the lists stay null until loaded.
    /// </summary>
    public static class ViewRecords
    {
        #region Records

        public static List<LocalRecords> RecycleScannerList;
        public static List<LocalRecords> WindowsMediaScannerList;
        public static List<LocalRecords> WindowsTempScannerList;
        public static List<LocalRecords> WordpadRecentScannerList;
        public static List<LocalRecords> BrokenShortsScannerList;
        public static List<LocalRecords> ClipboardScannerList;
        public static List<LocalRecords> RunHistScannerList;
        public static List<LocalRecords> RecentDocsScannerList;
        public static List<LocalRecords> FileHistoryScannerList;
        public static List<LocalRecords> PaintRecentScannerList;

        #endregion

        /// <summary>
        /// Read once when the class is first used; if it is null, every file name lookup returns
        /// null and nothing is loaded.
        /// </summary>
        private static readonly string ReportFilePath = Setup.Helper.DocumentsFolder;
        /// <summary>
        /// Last exception from loading, exposed as LastError; a later success does not clear it.
        /// </summary>
        private static Exception _ex;

        #region load and save

        public static bool Save(PrivacyEngine engine)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _ex = ex;
                return false;
            }
        }

        public static Exception LastError => _ex;

        public static void LoadFromFile(ScannerType type)
        {
            try
            {
                // Unknown, or a missing documents folder, gives no path, and the method returns
                // leaving the lists as they were.
                var path = GetFileName(type);
                if (path == null)
                    return;

                DESCryptoServiceProvider cryptic = Crypto.DesCryptoServiceProvider;

                // The matching list is replaced by an empty one before reading, so a missing file
                // leaves an empty list rather than null or stale records.
                switch (type)
                {
                    case ScannerType.RecycleScanner:
                        RecycleScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.WindowsMediaScanner:
                        WindowsMediaScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.WindowsTempScanner:
                        WindowsTempScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.WordpadRecentScanner:
                        WordpadRecentScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.BrokenShortsScanner:
                        BrokenShortsScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.ClipboardScanner:
                        ClipboardScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.RunHistScanner:
                        RunHistScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.RecentDocsScanner:
                        RecentDocsScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.FileHistoryScanner:
                        FileHistoryScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.PaintRecentScanner:
                        PaintRecentScannerList = new List<LocalRecords>();
                        break;

                    case ScannerType.Unknown:
                        break;

                    default:
                        break;
                }

                if (File.Exists(path))
                {
                    using (Stream fStream = File.OpenRead(path))
                    {
                        using (CryptoStream readStream = new CryptoStream(fStream, cryptic.CreateDecryptor(cryptic.Key, cryptic.IV), CryptoStreamMode.Read))
                        {
                            BinaryFormatter formatter = new BinaryFormatter();
                            // Only the record list, records and record arrays may appear in the
                            // stream; anything else makes Deserialize throw, which lands in the
                            // catch below.
                            formatter.Binder = new AllowedTypesBinder(typeof(List<LocalRecords>), typeof(LocalRecords), typeof(LocalRecords[]));
                            fStream.Position = 0;
                            foreach (LocalRecords record in (List<LocalRecords>)formatter.Deserialize(readStream))
                            {
                                // Each record is rebuilt from its title and value alone, so only
                                // those two fields reach the cached list.
                                LocalRecords rec = new LocalRecords(record.Title, record.Value);

                                switch (type)
                                {
                                    case ScannerType.RecycleScanner:
                                        RecycleScannerList.Add(rec);
                                        break;

                                    case ScannerType.WindowsMediaScanner:
                                        WindowsMediaScannerList.Add(rec);
                                        break;

                                    case ScannerType.WindowsTempScanner:
                                        WindowsTempScannerList.Add(rec);
                                        break;

                                    case ScannerType.WordpadRecentScanner:
                                        WordpadRecentScannerList.Add(rec);
                                        break;

                                    case ScannerType.BrokenShortsScanner:
                                        BrokenShortsScannerList.Add(rec);
                                        break;

                                    case ScannerType.ClipboardScanner:
                                        ClipboardScannerList.Add(rec);
                                        break;

                                    case ScannerType.RunHistScanner:
                                        RunHistScannerList.Add(rec);
                                        break;

                                    case ScannerType.RecentDocsScanner:
                                        RecentDocsScannerList.Add(rec);
                                        break;

                                    case ScannerType.FileHistoryScanner:
                                        FileHistoryScannerList.Add(rec);
                                        break;

                                    case ScannerType.PaintRecentScanner:
                                        PaintRecentScannerList.Add(rec);
                                        break;

                                    case ScannerType.Unknown:
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves the records added so far in the list; the error
                // is kept for LastError and logged.
                _ex = ex;
                Logger.Write("ViewRecords.LoadFromFile: ", ex.StackTrace);
            }
        }

        private static void SaveToFile(ScannerType type, List<LocalRecords> records)
        {
            try
            {
                var path = GetFileName(type);
                if (path == null)
                    return;

                if (File.Exists(path))
                    DeleteSerializedFile(path);

                DESCryptoServiceProvider cryptic = Crypto.DesCryptoServiceProvider;

                using (Stream fStream = File.Open(path, FileMode.Create))
                {
                    using (CryptoStream writeStream = new CryptoStream(fStream, cryptic.CreateEncryptor(cryptic.Key, cryptic.IV), CryptoStreamMode.Write))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(writeStream, records);
                    }
                }
            }
            catch (Exception ex)
            {
                _ex = ex;
                Logger.Write("ViewRecords.SaveToFile: ", ex.StackTrace);
            }
        }

        /// <summary>
        /// Null is ignored; delete failures are logged, not thrown.
        /// </summary>
        public static void DeleteSerializedFile(string fileName)
        {
            if (fileName == null)
                return;

            try
            {
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                Logger.Write("ViewRecords.DeleteSerializedFile: ", ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps each scanner kind to a fixed file in the documents folder, for example
        /// RecycleScanner to vr11.bin and PaintRecentScanner to vr20.bin; Unknown and any other
        /// value give null. Changing a name means files saved earlier are no longer found.
        /// </summary>
        public static string GetFileName(ScannerType scannerType)
        {
            if (ReportFilePath == null)
                return null;

            try
            {
                switch (scannerType)
                {
                    case ScannerType.RecycleScanner:
                        return Path.Combine(ReportFilePath, "vr11.bin");

                    case ScannerType.WindowsMediaScanner:
                        return Path.Combine(ReportFilePath, "vr12.bin");

                    case ScannerType.WindowsTempScanner:
                        return Path.Combine(ReportFilePath, "vr13.bin");

                    case ScannerType.WordpadRecentScanner:
                        return Path.Combine(ReportFilePath, "vr14.bin");

                    case ScannerType.BrokenShortsScanner:
                        return Path.Combine(ReportFilePath, "vr15.bin");

                    case ScannerType.ClipboardScanner:
                        return Path.Combine(ReportFilePath, "vr16.bin");

                    case ScannerType.RunHistScanner:
                        return Path.Combine(ReportFilePath, "vr17.bin");

                    case ScannerType.RecentDocsScanner:
                        return Path.Combine(ReportFilePath, "vr18.bin");

                    case ScannerType.FileHistoryScanner:
                        return Path.Combine(ReportFilePath, "vr19.bin");

                    case ScannerType.PaintRecentScanner:
                        return Path.Combine(ReportFilePath, "vr20.bin");

                    case ScannerType.Unknown:
                        break;

                    default:
                        return null;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// The order matches GetFileName's numbering, vr11 for the first through vr20 for
        /// PaintRecentScanner; Unknown has no file.
        /// </summary>
        public enum ScannerType
        {
            RecycleScanner,
            WindowsMediaScanner,
            WindowsTempScanner,
            WordpadRecentScanner,
            BrokenShortsScanner,
            ClipboardScanner,
            RunHistScanner,
            RecentDocsScanner,
            FileHistoryScanner,
            PaintRecentScanner,
            Unknown
        }

        #endregion load and save
    }

    #endregion view records
}
