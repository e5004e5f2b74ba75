/*
 * Summary of the last scan: five category counts and the scan time, loaded from an AES-encrypted
 * text file when the object is built and rewritten by Save from a PrivacyEngine. -1 is the
 * starting value and the fallback for any missing or unreadable field. The string properties and
 * TotalSum show such counts as zero, NothingScanned is true only when all five are -1, and
 * NothingFound only when some group was scanned and TotalSum is zero.
 */
using System;
using System.IO;
using Setup;
using Util;
using Util.Browser;
using Util.CryptoTools;

namespace Alvolia
{
    public class ScanReport
    {
        private int _sumUserPass;
        private int _sumProfile;
        private int _sumBrowser;
        private int _sumCookies;
        private int _sumLocalDocuments;
        /// <summary>
        /// Kept as DateTime.ToBinary output so it round-trips through the file as one long.
        /// </summary>
        private long _lastScanDate;
        private string _reportFilePath;
        private Exception _ex;

        public string SumUserPass => _sumUserPass <= -1 ? "0" : Convert.ToString(_sumUserPass);
        public string SumProfile => _sumProfile <= -1 ? "0" : Convert.ToString(_sumProfile);
        public string SumBrowser => _sumBrowser <= -1 ? "0" : Convert.ToString(_sumBrowser);
        public string SumCookies => _sumCookies <= -1 ? "0" : Convert.ToString(_sumCookies);
        public string SumLocalDocuments => _sumLocalDocuments <= -1 ? "0" : Convert.ToString(_sumLocalDocuments);
        
        public DateTime LastScanDate => DateTime.FromBinary(_lastScanDate);

        public string TotalSum
        {
            get
            {
                // Negative counts are left out of the sum: with 3, -1, 5, -1, -1 the result is
                // "8".
                if (NothingScanned)
                    return "0";
                else
                {

                    var sumUserPass = 0;
                    var sumBrowser = 0;
                    var sumProfile = 0;
                    var sumCookies = 0;
                    var sumLocalDocuments = 0;



                    if (_sumUserPass > 0)
                        sumUserPass = _sumUserPass;

                    if (_sumBrowser > 0)
                        sumBrowser = _sumBrowser;

                    if (_sumProfile > 0)
                        sumProfile = _sumProfile;

                    if (_sumCookies > 0)
                        sumCookies = _sumCookies;

                    if (_sumLocalDocuments > 0)
                        sumLocalDocuments = _sumLocalDocuments;

                    return Convert.ToString(sumUserPass + sumBrowser + sumProfile + sumCookies + sumLocalDocuments);
                }
            }
        }

        public bool NothingScanned => _sumUserPass == -1 && _sumBrowser == -1 && _sumProfile == -1 && _sumCookies == -1 && _sumLocalDocuments == -1;
        public bool NothingFound => !NothingScanned && TotalSum == "0";

        public ScanReport() : this(Path.Combine(Helper.DocumentsFolder, "report.txt"))
        {
        }

        /// <summary>
        /// Fields start at -1 and MinValue so that any part of the file that is missing or
        /// unreadable keeps these defaults.
        /// </summary>
        public ScanReport(string path)
        {
            _sumUserPass = -1;
            _sumProfile = -1;
            _sumBrowser = -1;
            _sumCookies = -1;
            _sumLocalDocuments = -1;
            _lastScanDate = DateTime.MinValue.ToBinary();

            _reportFilePath = path;


            LoadFromFile(path);
        }

        public bool Save(PrivacyEngine engine)
        {
            try
            {
                // Stores whatever the engine returns for each group, without clamping; the
                // in-memory values change even if the write below fails.
                _sumUserPass = engine.GetTotalItemCountIfScanned(engine.UserPassScanners);
                _sumBrowser = engine.GetTotalItemCountIfScanned(engine.BrowserHistoryScanners);
                _sumProfile = engine.GetTotalItemCountIfScanned(engine.ProfileScanners);
                _sumCookies = engine.GetTotalItemCountIfScanned(engine.CookieScanners);
                _sumLocalDocuments = engine.GetTotalItemCountIfScanned(engine.LocalDocumentsScanners);
                _lastScanDate = DateTime.Now.ToBinary();

                // A write failure is caught below, stored for LastError, and makes the result
                // false.
                SaveToFile(_reportFilePath);
                return true;
            }
            catch (Exception ex)
            {
                _ex = ex;
                return false;
            }
        }

        public Exception LastError => _ex;

        private void LoadFromFile(string path)
        {
            try
            {
                // A missing file throws here and is logged, leaving all defaults. The text is six
                // fields joined by ';' in SaveToFile's order. TryParse zeroes any field it cannot
                // parse, so the check resets that field to -1. For example, "3;4" gives 3 and 4
                // for the first two fields and defaults for the rest.
                var line = Crypto.DecryptStringAes(File.ReadAllText(path));
                var arr = line.Split(';');
                if (arr.Length < 1 || !int.TryParse(arr[0], out _sumUserPass))
                    _sumUserPass = -1;
                if (arr.Length < 2 || !int.TryParse(arr[1], out _sumBrowser))
                    _sumBrowser = -1;
                if (arr.Length < 3 || !int.TryParse(arr[2], out _sumProfile))
                    _sumProfile = -1;
                if (arr.Length < 4 || !int.TryParse(arr[3], out _sumCookies))
                    _sumCookies = -1;
                if (arr.Length < 5 || !int.TryParse(arr[4], out _sumLocalDocuments))
                    _sumLocalDocuments = -1;
                if (arr.Length < 6 || !long.TryParse(arr[5], out _lastScanDate))
                    _lastScanDate = DateTime.MinValue.ToBinary();

            }
            catch (Exception ex)
            {
                Logger.Write(ex.Message, "Failed to load scan report from file. Default values will be used.");
            }
        }

        private void SaveToFile(string path)
        {
            // The field order must match the indices LoadFromFile reads: user/pass, browser,
            // profile, cookies, local documents, then the date.
            var encrypted = Crypto.EncryptStringAes($"{_sumUserPass};{_sumBrowser};{_sumProfile};{_sumCookies};{_sumLocalDocuments};{_lastScanDate}");
            File.WriteAllText(path, encrypted);
        }
    }
}
