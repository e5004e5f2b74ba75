/*
 * Finds and deletes one browser's cookies through a Browser object. The constructor hands the
 * browser two callbacks, so each found cookie raises CookieFound and each removal batch raises
 * CookieCleaned. The CookieFound handler's return value goes back to the browser, and with no
 * subscriber the answer is true. Analyse fills Cookies and mirrors each cookie into a record
 * holding the browser name and host. Delete removes either every cookie or only the listed ones,
 * then empties both lists, so Analyse must run again before the next Delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Util.Browser;

namespace Alvolia
{
    public abstract class BrowserCookieScanner : Scanner
    {
        public event ScannerCookieFoundDelegate CookieFound;
        public event ItemCleanedDelegate CookieCleaned;

        public List<CookieInfo> Cookies = new List<CookieInfo>();
        protected Browser Browser { get; set; }
        private readonly List<Util.LocalRecords> _records = new List<Util.LocalRecords>();
        private CancellationTokenSource _internalTokenSource;
        private CancellationToken _internalToken;

        protected BrowserCookieScanner(Browser browser)
        {
            EventOnEvery = 20;
            Browser = browser;
            Browser.SetEvent(OnCookieFound);
            Browser.SetEventCookieCleaned(OnCookieCleaned);
        }

        protected virtual void OnCookieCleaned(int count)
        {
            CookieCleaned?.Invoke(this, count);
        }

        protected virtual bool OnCookieFound(CookieInfo cookie)
        {
            return CookieFound == null || CookieFound(this, cookie);
        }

        /// <summary>
        /// Clears the previous records and scans. If an exception occurs, it is logged and result
        /// keeps its starting value.
        /// </summary>
        public override bool Analyse(CancellationTokenSource cts)
        {
            _records?.Clear();
            base.Analyse(cts);
            bool result = true;
            try
            {
                _internalTokenSource = new CancellationTokenSource();
                _internalToken = _internalTokenSource.Token;
                // Links the caller's token with an internal one, so either the caller's
                // cancellation or StopAnalyze stops the browser scan.
                using CancellationTokenSource source = CancellationTokenSource.CreateLinkedTokenSource(_internalToken, cts.Token);
                result = Browser.GetCookies(ref Cookies, source);

                foreach (var cookieInfo in Cookies)
                {
                    Util.LocalRecords record = new Util.LocalRecords
                    {
                        Title = Browser.ToString(),
                        Value = cookieInfo.Host
                    };
                    _records?.Add(record);
                }
            }
            catch (Exception exc)
            {
                Util.Logger.Write("a101|a106|a110", exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Cancels only the internal source created by the latest Analyse. Before the first Analyse
        /// it does nothing.
        /// </summary>
        public override bool StopAnalyze()
        {
            _internalTokenSource?.Cancel();
            return true;
        }

        /// <summary>
        /// In the remove-everything path, the return value is the list size counted before
        /// clearing. In the selected path, it is whatever the browser reports. If an exception's
        /// message is numeric, for example "7", TryParse makes Delete return 7 and logs the inner
        /// exception's message instead. Any other message makes it return 0.
        /// </summary>
        public override int Delete(CancellationTokenSource ctsClean)
        {
            int retVal;
            try
            {
                if (AllHasToBeDeleted)
                {
                    Browser.RemoveAllCookies(ctsClean);
                    retVal = Cookies.Count;
                    Cookies.Clear();
                }
                else
                {
                    retVal = Browser.RemoveCookies(Cookies);
                }
            }
            catch (Exception exc)
            {
                Util.Logger.Write("a101|a106|a110", int.TryParse(exc.Message, out retVal) ? exc.InnerException.Message : exc.Message);
            }

            // Runs even after a failure, so the lists are empty whatever Delete achieved.
            _records?.Clear();
            Clear();

            return retVal;
        }


        public override int Count => Cookies.Count;

        /// <summary>
        /// Returns 0 when the browser throws, so a failed count looks the same as an empty store.
        /// </summary>
        public override int GetCountBeforeScan()
        {
            try
            {
                return Browser.GetCookiesCount();
            }
            catch (Exception exc)
            {
                Util.Logger.Write($"Failed to get cookies for {Browser}", exc.Message);
                return 0;
            }
        }

        public override void Clear()
        {
            base.Clear();
            Cookies.Clear();
        }

        public override List<Util.LocalRecords> Rezultati => _records;
    }
}
