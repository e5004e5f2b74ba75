/*
 * Scanner for one browser's profiles: during Analyse it asks the given Browser to list them into
 * Profiles, and in Delete it asks the browser to remove them all, relaying the browser's found and
 * cleaned callbacks as its own events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Util;
using Util.Browser;

namespace Alvolia
{
    public abstract class BrowserProfileScanner : Scanner
    {
        public List<BrowserProfile> Profiles = new List<BrowserProfile>();

        public event ScannerProfileFoundDelegate ProfileFound;

        protected Browser Browser { get; set; }
        public List<LocalRecords> Records = new List<LocalRecords>();

        protected BrowserProfileScanner(Browser browser)
        {
            // With EventOnEvery at 1, ShouldSkipEvent never skips, because every count divides by
            // 1.
            EventOnEvery = 1;
            Browser = browser;
            // Hooked up here so the browser's reports reach ProfileFound and ProfileCleaned from
            // the first scan on.
            Browser.SetEvent(OnProfileFound);
            Browser.SetEventProfileCleaned(OnProfileCleaned);
        }

        #region eventy

        public event ItemCleanedDelegate ProfileCleaned;

        protected virtual void OnProfileCleaned(int count)
        {
            ProfileCleaned?.Invoke(this, count);
        }

        #endregion

        public override bool Analyse(CancellationTokenSource cts)
        {
            base.Analyse(cts);

            bool res = true;

            try
            {
                // The browser fills Profiles through the reference; if it throws, the error is
                // logged and the scan still returns true, with Scanned already set by the base
                // call.
                res = Browser.GetProfiles(ref Profiles, cts);
            }
            catch (Exception ex)
            {
                Logger.Write(nameof(BrowserProfileScanner) + ": ", ex.Message, ex.StackTrace);
            }

            return res;
        }

        public override int Delete(CancellationTokenSource ctsClean)
        {
            int cnt;
            try
            {
                Browser.DeleteAllProfiles(ctsClean);
                // Read before Clear empties the list, so the caller gets how many profiles were
                // listed; a failed delete reports 0, and Clear runs either way.
                cnt = Profiles.Count;
            }
            catch (Exception e)
            {
                Logger.Write("a201|a202|a203", e.ToString());
                cnt = 0;
            }
            Clear();
            return cnt;
        }

        public void DeleteProfile(BrowserProfile profile)
        {
            Browser.DeleteProfile(profile);
            Profiles.Remove(profile);
        }

        protected virtual bool OnProfileFound(BrowserProfile profile)
        {
            // With no subscriber the profile is accepted; otherwise the handler's answer goes back
            // to the browser.
            return ProfileFound == null || ProfileFound(this, profile);
        }

        #region getters

        public override int Count
        {
            get { return Profiles.Count; }
        }

        public override int GetCountBeforeScan()
        {
            return Browser.GetProfileCount();
        }

        public override void Clear()
        {
            base.Clear();
            Profiles.Clear();
        }

        public override List<LocalRecords> Rezultati
        {
            get { return Records; }
        }

        #endregion
    }
}
