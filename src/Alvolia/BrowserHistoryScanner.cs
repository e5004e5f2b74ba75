/*
 * Two scanners built on a Browser object, one for history URLs and one for saved logins. Each
 * registers its callbacks with the browser in its constructor and relays them as events. With no
 * subscriber, a callback returns true. Analyse fills the list through a token linked to the
 * caller's token and to StopAnalyze. Delete removes either everything or the entries in the list.
 * CheckAll marks every entry as checked, and CountSelected counts the checked ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Util.Browser;

namespace Alvolia
{
    public abstract class BrowserHistoryScanner : Scanner
    {
        public event ScannerUrlDelegate UrlFound;
        public event ScannerUrlDelegate UrlReplace;
        public event ScannerCompletedDelegate ReplaceDone;
        public event ItemCleanedDelegate UrlCleaned;

        public List<URL> URLs = new List<URL>();
        protected Browser Browser { get; set; }
        private List<URL> _urlsToReplace = new List<URL>();
        private readonly List<Util.LocalRecords> _records = new List<Util.LocalRecords>();
        private CancellationTokenSource _internalTokenSource;
        private CancellationToken _internalToken;
        private int _replacedCount;

        protected BrowserHistoryScanner(Browser browser)
        {
            EventOnEvery = 179;
            Browser = browser;
            // The two registrations pass the same kind of callback and differ only by the flag, so
            // that flag is what tells the found and replace callbacks apart.
            Browser.SetEvent(OnUrlFound, false);
            Browser.SetEvent(OnUrlReplace, true);
            Browser.SetEventUrlCleaned(OnUrlCleaned);
        }

        protected virtual bool OnUrlFound(URL url)
        {
            return UrlFound == null || UrlFound(this, url);
        }

        protected virtual bool OnUrlReplace(URL url)
        {
            return UrlReplace == null || UrlReplace(this, url);
        }

        protected virtual void OnUrlCleaned(int count)
        {
            UrlCleaned?.Invoke(this, count);
        }

        /// <summary>
        /// Clears the old records, fetches the history into URLs, and records one entry per URL
        /// using the browser's name and the URL's text. An exception is logged and does not change
        /// result.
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
                using CancellationTokenSource source = CancellationTokenSource.CreateLinkedTokenSource(_internalToken, cts.Token);
                result = Browser.GetHistory(ref URLs, source);

                foreach (var url in URLs)
                {
                    Util.LocalRecords record = new Util.LocalRecords
                    {
                        Title = Browser.ToString(),
                        Value = url.ToString()
                    };
                    _records?.Add(record);
                }
            }
            catch (Exception exc)
            {
                Util.Logger.Write("a102|a107|a111|a121", exc.Message);
            }
            return result;
        }

        public override bool StopAnalyze()
        {
            _internalTokenSource?.Cancel();
            return true;
        }

        /// <summary>
        /// Captures the count before Clear empties URLs, so the remove-everything path returns how
        /// many were listed. The token is passed to both removal calls. A numeric exception message
        /// becomes the return value, as in the cookie scanner.
        /// </summary>
        public override int Delete(CancellationTokenSource ctsClean)
        {
            int retVal;
            try
            {
                if (AllHasToBeDeleted)
                {
                    Browser.ClearAllHistory(ctsClean);
                    retVal = URLs.Count;
                }
                else
                {
                    retVal = Browser.ClearHistory(URLs, ctsClean);
                }
            }
            catch (Exception exc)
            {
                Util.Logger.Write("a102|a107|a111|a121", int.TryParse(exc.Message, out retVal) ? exc.InnerException.Message : exc.Message);
            }

            _records?.Clear();
            Clear();

            return retVal;
        }

        /// <summary>
        /// Logs and returns 0 on failure, whereas GetCountBeforeScan lets the exception reach the
        /// caller.
        /// </summary>
        public int CountBeforeScan()
        {
            try
            {
                return Browser.GetHistoryCount();
            }
            catch (Exception exc)
            {
                Util.Logger.Write("a102|a107|a111|121", exc.Message);
                return 0;
            }
        }


        public override int Count => URLs.Count;
        public int CountReplaced => _replacedCount;
        public int CountUrlsToReplace => _urlsToReplace.Count;

        public override int CountSelected()
        {
            return URLs.Count(url => url.Checked);
        }

        /// <summary>
        /// Only appends to a separate list, which CountUrlsToReplace reports. The list is not
        /// emptied by Clear.
        /// </summary>
        public void AddUrlToReplace(URL url)
        {
            _urlsToReplace.Add(url);
        }

        private void OnReplaceDone()
        {
            ReplaceDone?.Invoke(this);
        }

        public override int GetCountBeforeScan()
        {
            return Browser.GetHistoryCount();
        }

        public override void Clear()
        {
            base.Clear();
            URLs.Clear();
        }

        /// <summary>
        /// Marks every listed URL, which affects CountSelected and which entries the selected path
        /// of Delete works on.
        /// </summary>
        public override void CheckAll()
        {
            foreach (var url in URLs)
            {
                url.Checked = true;
            }
        }

        public override List<Util.LocalRecords> Rezultati => _records;
    }

    /// <summary>
    /// Same pattern for saved logins. Records is not filled by Analyse, so Rezultati returns
    /// whatever callers put into it.
    /// </summary>
    public abstract class BrowserLoginScanner : Scanner
    {
        public event ScannerLoginFoundDelegate LoginFound;
        public event ItemCleanedDelegate LoginCleaned;

        public List<Login> Logins = new List<Login>();
        public List<Util.LocalRecords> Records = new List<Util.LocalRecords>();
        protected Browser Browser { get; set; }
        private CancellationTokenSource _internalTokenSource;
        private CancellationToken _internalToken;

        protected BrowserLoginScanner(Browser browser)
        {
            Browser = browser;
            Browser.SetEvent(OnLoginFound);
            Browser.SetEventLoginCleaned(OnLoginCleaned);
            EventOnEvery = 1;
            SleepTime = 30;
        }

        protected virtual void OnLoginCleaned(int count)
        {
            LoginCleaned?.Invoke(this, count);
        }

        private bool OnLoginFound(Login login)
        {
            return LoginFound == null || LoginFound(this, login);
        }

        public override bool Analyse(CancellationTokenSource cts)
        {
            base.Analyse(cts);
            bool result = true;
            try
            {
                _internalTokenSource = new CancellationTokenSource();
                _internalToken = _internalTokenSource.Token;
                using CancellationTokenSource source = CancellationTokenSource.CreateLinkedTokenSource(_internalToken, cts.Token);
                // The out argument replaces the Logins list itself, so a reference someone kept to
                // the previous list is not updated.
                result = Browser.GetLogins(out Logins, source);
            }
            catch (Exception exc)
            {
                Util.Logger.Write($"a108|a112|a103-{Browser}", exc.Message);
            }
            return result;
        }

        public override bool StopAnalyze()
        {
            _internalTokenSource?.Cancel();
            return true;
        }


        public override int Count => Logins.Count;

        public override int CountSelected()
        {
            return Logins.Count(login => login.Checked);
        }

        /// <summary>
        /// Only the remove-everything path calls Clear, after capturing the count. The selected
        /// path leaves Logins as it is and returns the browser's count. A numeric exception message
        /// becomes the return value.
        /// </summary>
        public override int Delete(CancellationTokenSource ctsClean)
        {
            int retVal;
            try
            {
                if (AllHasToBeDeleted)
                {
                    Browser.RemoveAllLogins(ctsClean);
                    retVal = Logins.Count;
                    Clear();
                }
                else
                {
                    retVal = Browser.RemoveLogins(Logins, ctsClean);
                }
            }
            catch (Exception exc)
            {
                Util.Logger.Write("a108|a112|a103", int.TryParse(exc.Message, out retVal) ? exc.InnerException.Message : exc.Message);
            }

            return retVal;
        }

        public override void CheckAll()
        {
            foreach (var login in Logins)
            {
                login.Checked = true;
            }
        }

        /// <summary>
        /// Unmarks every login, so CountSelected drops to 0.
        /// </summary>
        public void UncheckAll()
        {
            foreach (var login in Logins)
            {
                login.Checked = false;
            }
        }

        /// <summary>
        /// Unlike CountBeforeScan in the history scanner, there is no catch here, so a failing
        /// browser call throws to the caller.
        /// </summary>
        public override int GetCountBeforeScan()
        {
            return Browser.GetLoginCount();
        }

        public override void Clear()
        {
            base.Clear();
            Logins.Clear();
        }

        public override List<Util.LocalRecords> Rezultati => Records;
    }
}
