// Points the documents and local app data folders at a new temporary folder before any class of
// the program reads them, and builds Chrome user data folders there. The tests share those
// folders, so they run one at a time.
using System;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alvolia.Tests
{
    internal static class TestEnvironment
    {
        [ModuleInitializer]
        internal static void PointFoldersAtTemp()
        {
            var home = Directory.CreateTempSubdirectory("alvolia-tests").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, "share")).FullName);
        }

        public static string ChromeUserData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data");

        /// <summary>
        /// Default (cookies in Network/Cookies) and Profile 1 (cookies in Cookies) each hold two
        /// URLs with three visits, two cookies and two logins; Other is no profile.
        /// </summary>
        public static void BuildChrome()
        {
            if (Directory.Exists(ChromeUserData))
                Directory.Delete(ChromeUserData, true);
            foreach (var profile in new[] { "Default", "Profile 1", "Other" })
            {
                var folder = Directory.CreateDirectory(Path.Combine(ChromeUserData, profile, "Network")).Parent.FullName;
                Execute(profile, Path.Combine(folder, "History"),
                    "create table urls (id integer primary key, url text)",
                    "create table visits (id integer primary key, url integer)",
                    "insert into urls values (1, 'https://a.example/' || @profile), (2, 'https://b.example/' || @profile)",
                    "insert into visits (url) values (1), (1), (2)");
                Execute(profile, Path.Combine(folder, profile == "Default" ? "Network" : "", "Cookies"),
                    "create table cookies (host_key text, name text)",
                    "insert into cookies values ('.a.example', 'sid'), ('.b.example', @profile)");
                Execute(profile, Path.Combine(folder, "Login Data"),
                    "create table logins (origin_url text, username_value text)",
                    "insert into logins values ('https://a.example/', 'ann ' || @profile), ('https://b.example/', 'bob ' || @profile)");
            }
        }

        public static long Rows(string profile, string file, string table)
        {
            using var connection = new SQLiteConnection("Data Source=" + Path.Combine(ChromeUserData, profile, file));
            connection.Open();
            return (long)new SQLiteCommand("select count(*) from " + table, connection).ExecuteScalar();
        }

        private static void Execute(string profile, string file, params string[] statements)
        {
            using var connection = new SQLiteConnection("Data Source=" + file);
            connection.Open();
            foreach (var statement in statements)
            {
                var command = new SQLiteCommand(statement, connection);
                command.Parameters.AddWithValue("@profile", profile);
                command.ExecuteNonQuery();
            }
        }
    }
}
