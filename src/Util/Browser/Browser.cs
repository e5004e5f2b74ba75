/*
 * One Chromium-family browser, read and cleaned through the SQLite files it keeps in each profile
 * of its user data folder: History (urls and their visits), Network/Cookies or Cookies, and Login
 * Data. Profiles are the subfolders named Default or "Profile N". A missing folder or file means
 * nothing is there. Found callbacks are called once for each item listed and stop the listing by
 * answering false; cleaned callbacks get how many items a removal took away. A removal that fails
 * partway throws an exception whose message is the number removed before it failed, with the cause
 * as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Util.Browser
{
    /// <summary>
    /// Set callbacks through SetEvent before listing or removing. Every call lists the profile
    /// folders afresh, so folders added between calls are seen.
    /// </summary>
    public class Browser
    {
        private const string HistorySelect = "select url from urls";
        private const string CookiesSelect = "select host_key, name from cookies";
        private const string LoginsSelect = "select origin_url, username_value from logins";
        /// <summary>
        /// Visits point to urls by id, so they must go before their urls row; run after UrlsDelete,
        /// the subquery would find no id and the visits would stay.
        /// </summary>
        private const string VisitsDelete = "delete from visits where url in (select id from urls where url = @url)";
        private const string UrlsDelete = "delete from urls where url = @url";

        private readonly string _name;
        private readonly string _userDataFolder;

        /// <summary>
        /// Each callback is null until set and is checked before each use: a null found callback
        /// lets the listing run to the end, and a null cleaned callback is skipped.
        /// </summary>
        private Func<URL, bool> _urlFound;
        private Func<URL, bool> _urlReplace;
        private Func<CookieInfo, bool> _cookieFound;
        private Func<Login, bool> _loginFound;
        private Func<BrowserProfile, bool> _profileFound;
        private Action<int> _urlCleaned;
        private Action<int> _cookieCleaned;
        private Action<int> _loginCleaned;
        private Action<int> _profileCleaned;

        public Browser(string name, string userDataFolder)
        {
            _name = name;
            _userDataFolder = userDataFolder;
        }

        public override string ToString()
        {
            return _name;
        }

        #region events

        /// <summary>
        /// The flag tells the replace callback from the found one; the replace callback is only
        /// kept.
        /// </summary>
        public void SetEvent(Func<URL, bool> callback, bool replace)
        {
            if (replace)
                _urlReplace = callback;
            else
                _urlFound = callback;
        }

        public void SetEvent(Func<CookieInfo, bool> callback) => _cookieFound = callback;
        public void SetEvent(Func<Login, bool> callback) => _loginFound = callback;
        public void SetEvent(Func<BrowserProfile, bool> callback) => _profileFound = callback;
        public void SetEventUrlCleaned(Action<int> callback) => _urlCleaned = callback;
        public void SetEventCookieCleaned(Action<int> callback) => _cookieCleaned = callback;
        public void SetEventLoginCleaned(Action<int> callback) => _loginCleaned = callback;
        public void SetEventProfileCleaned(Action<int> callback) => _profileCleaned = callback;

        #endregion

        #region history

        public bool GetHistory(ref List<URL> urls, CancellationTokenSource cts)
        {
            return List(urls, HistoryFiles(), HistorySelect, r => new URL { Url = r.GetString(0) }, _urlFound, cts);
        }

        /// <summary>
        /// Sums the urls rows over every profile's History file, with no callbacks and no
        /// cancellation.
        /// </summary>
        public int GetHistoryCount() => CountRows(HistoryFiles(), "urls");

        public void ClearAllHistory(CancellationTokenSource cts)
        {
            // The single null item makes Remove run each statement once per file with nothing
            // bound, so every History file loses all its visits and urls. Only urls rows are
            // counted: two profiles with two urls each report 4.
            Remove(HistoryFiles(), new URL[] { null }, (c, u) => { }, _urlCleaned, cts, "delete from visits", "delete from urls");
        }

        /// <summary>
        /// Removes the checked URLs, with their visits, from every profile; returns how many rows
        /// of urls went.
        /// </summary>
        public int ClearHistory(List<URL> urls, CancellationTokenSource cts)
        {
            // Each checked URL is tried in every History file and counts only where it exists.
            // Checking a URL seen only in Default and one seen only in Profile 1 reports 2.
            return Remove(HistoryFiles(), urls.Where(u => u.Checked).ToList(), (c, u) => c.Parameters.AddWithValue("@url", u.Url), _urlCleaned, cts, VisitsDelete, UrlsDelete);
        }

        #endregion

        #region cookies

        public bool GetCookies(ref List<CookieInfo> cookies, CancellationTokenSource cts)
        {
            return List(cookies, CookieFiles(), CookiesSelect, r => new CookieInfo { Host = r.GetString(0), Name = r.GetString(1) }, _cookieFound, cts);
        }

        public int GetCookiesCount() => CountRows(CookieFiles(), "cookies");

        public void RemoveAllCookies(CancellationTokenSource cts)
        {
            // As in ClearAllHistory, the one null item runs the unbound delete once per cookie
            // file.
            Remove(CookieFiles(), new CookieInfo[] { null }, (c, i) => { }, _cookieCleaned, cts, "delete from cookies");
        }

        /// <summary>
        /// Takes every given cookie, checked or not, and passes no token, so Remove never stops it
        /// early.
        /// </summary>
        public int RemoveCookies(List<CookieInfo> cookies)
        {
            return Remove(CookieFiles(), cookies, (c, i) =>
            {
                c.Parameters.AddWithValue("@host", i.Host);
                c.Parameters.AddWithValue("@name", i.Name);
            }, _cookieCleaned, null, "delete from cookies where host_key = @host and name = @name");
        }

        #endregion

        #region logins

        /// <summary>
        /// Always starts from a new list, while the ref overloads clear and refill the caller's
        /// list.
        /// </summary>
        public bool GetLogins(out List<Login> logins, CancellationTokenSource cts)
        {
            logins = new List<Login>();
            return List(logins, LoginFiles(), LoginsSelect, r => new Login { Url = r.GetString(0), UserName = r.GetString(1) }, _loginFound, cts);
        }

        public int GetLoginCount() => CountRows(LoginFiles(), "logins");

        public void RemoveAllLogins(CancellationTokenSource cts)
        {
            Remove(LoginFiles(), new Login[] { null }, (c, l) => { }, _loginCleaned, cts, "delete from logins");
        }

        public int RemoveLogins(List<Login> logins, CancellationTokenSource cts)
        {
            // Only checked logins are removed. A login is matched on both its origin URL and its
            // user name.
            return Remove(LoginFiles(), logins.Where(l => l.Checked).ToList(), (c, l) =>
            {
                c.Parameters.AddWithValue("@url", l.Url);
                c.Parameters.AddWithValue("@user", l.UserName);
            }, _loginCleaned, cts, "delete from logins where origin_url = @url and username_value = @user");
        }

        #endregion

        #region profiles

        /// <summary>
        /// Opens no file. Each profile's Name is its folder name, such as Default or Profile 1. The
        /// token must not be null here.
        /// </summary>
        public bool GetProfiles(ref List<BrowserProfile> profiles, CancellationTokenSource cts)
        {
            profiles.Clear();
            foreach (var folder in ProfileFolders())
            {
                if (cts.IsCancellationRequested)
                    return false;
                var profile = new BrowserProfile { Name = Path.GetFileName(folder), Path = folder };
                profiles.Add(profile);
                if (_profileFound != null && !_profileFound(profile))
                    return false;
            }
            return true;
        }

        public int GetProfileCount() => ProfileFolders().Count();

        /// <summary>
        /// Cancellation is checked between folders, and the count deleted so far is still reported.
        /// If Directory.Delete throws, the exception carries that count and the cleaned callback is
        /// not called.
        /// </summary>
        public void DeleteAllProfiles(CancellationTokenSource cts)
        {
            var deleted = 0;
            foreach (var folder in ProfileFolders())
            {
                if (cts.IsCancellationRequested)
                    break;
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (Exception ex)
                {
                    throw new Exception(deleted.ToString(), ex);
                }
                deleted++;
            }
            _profileCleaned?.Invoke(deleted);
        }

        /// <summary>
        /// Reports 1 to the cleaned callback only after the recursive delete returns. If the delete
        /// throws, nothing is reported.
        /// </summary>
        public void DeleteProfile(BrowserProfile profile)
        {
            Directory.Delete(profile.Path, true);
            _profileCleaned?.Invoke(1);
        }

        #endregion

        #region files

        /// <summary>
        /// Only folders named exactly Default or "Profile" plus digits count, so a folder named
        /// Other is ignored. Ordinal order puts Default before Profile 1, and Profile 10 before
        /// Profile 2. ToList gives each caller a fixed snapshot.
        /// </summary>
        private IEnumerable<string> ProfileFolders()
        {
            if (!Directory.Exists(_userDataFolder))
                return Enumerable.Empty<string>();
            return Directory.GetDirectories(_userDataFolder)
                .Where(d => Regex.IsMatch(Path.GetFileName(d), @"^(Default|Profile \d+)$"))
                .OrderBy(d => d, StringComparer.Ordinal)
                .ToList();
        }

        private IEnumerable<string> HistoryFiles() => ProfileFiles("History");

        private IEnumerable<string> LoginFiles() => ProfileFiles("Login Data");

        /// <summary>
        /// Each profile gives the newer Network\Cookies file if it exists, otherwise the top-level
        /// Cookies file. Profiles with neither give nothing.
        /// </summary>
        private IEnumerable<string> CookieFiles()
        {
            return ProfileFolders()
                .Select(p => File.Exists(Path.Combine(p, "Network", "Cookies")) ? Path.Combine(p, "Network", "Cookies") : Path.Combine(p, "Cookies"))
                .Where(File.Exists)
                .ToList();
        }

        /// <summary>
        /// Profiles without the named file are left out, so Open is only called on files that
        /// exist.
        /// </summary>
        private IEnumerable<string> ProfileFiles(string name)
        {
            return ProfileFolders().Select(p => Path.Combine(p, name)).Where(File.Exists).ToList();
        }

        /// <summary>
        /// The caller owns the open connection and disposes it.
        /// </summary>
        private static SQLiteConnection Open(string file)
        {
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file }.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Empties the list and fills it from every file; false when the token is cancelled or the
        /// found callback answers false.
        /// </summary>
        private static bool List<T>(List<T> list, IEnumerable<string> files, string select, Func<IDataRecord, T> read, Func<T, bool> found, CancellationTokenSource cts)
        {
            list.Clear();
            // Items from all files go into one list in profile order, so Default's rows come
            // before Profile 1's.
            foreach (var file in files)
            {
                using (var connection = Open(file))
                using (var command = new SQLiteCommand(select, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Cancellation is checked once per row, before the row is read.
                        if (cts.IsCancellationRequested)
                            return false;
                        var item = read(reader);
                        list.Add(item);
                        // The item is added before the callback is asked, so a callback that stops
                        // at the first row still leaves one item in the list.
                        if (found != null && !found(item))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The table name is joined into the SQL text. Callers pass only fixed names, and a missing
        /// table makes ExecuteScalar throw.
        /// </summary>
        private static int CountRows(IEnumerable<string> files, string table)
        {
            var count = 0;
            foreach (var file in files)
            {
                using (var connection = Open(file))
                using (var command = new SQLiteCommand("select count(*) from " + table, connection))
                {
                    count += Convert.ToInt32(command.ExecuteScalar());
                }
            }
            return count;
        }

        /// <summary>
        /// Runs the statements, bound to each item, in every file, one transaction a file, until
        /// the token is cancelled. Only the last statement's rows are counted.
        /// </summary>
        private static int Remove<T>(IEnumerable<string> files, IList<T> items, Action<SQLiteCommand, T> bind, Action<int> cleaned, CancellationTokenSource cts, params string[] statements)
        {
            // Counts only files whose transaction has committed.
            var removed = 0;
            try
            {
                foreach (var file in files)
                {
                    using (var connection = Open(file))
                    using (var transaction = connection.BeginTransaction())
                    {
                        var removedInFile = 0;
                        foreach (var item in items)
                        {
                            // A null token never cancels. After cancellation, the current file
                            // commits what already ran; each later file is opened, breaks at once
                            // and commits nothing.
                            if (cts != null && cts.IsCancellationRequested)
                                break;
                            for (var i = 0; i < statements.Length; i++)
                            {
                                using (var command = new SQLiteCommand(statements[i], connection, transaction))
                                {
                                    bind(command, item);
                                    var rows = command.ExecuteNonQuery();
                                    // With two statements, as in ClearHistory, only the second
                                    // one's rows are counted.
                                    if (i == statements.Length - 1)
                                        removedInFile += rows;
                                }
                            }
                        }
                        // Commits file by file, so a failure in a later file leaves earlier files
                        // already changed.
                        transaction.Commit();
                        removed += removedInFile;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message carries the count from committed files. The failing file's
                // transaction is disposed without Commit, so its changes roll back.
                throw new Exception(removed.ToString(), ex);
            }
            // Called only when no exception occurred, including after cancellation.
            cleaned?.Invoke(removed);
            return removed;
        }

        #endregion
    }
}
