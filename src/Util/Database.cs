/*
 * Stores per-name counters in a SQLite file, one row per name per day, and reads them back as
 * today's totals by name or as totals by date. Every public member first checks that the file
 * exists and starts with the SQLite header. If either check fails, it deletes whatever is at the
 * path, creates a fresh file with an empty tracking table, and then carries on, so the old
 * contents of that file are lost. Writes add to an existing row for the same name and day, or
 * insert a new row if there is none. Dates are stored as yyyy-MM-dd text, and each operation opens
 * and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using Setup;

namespace Util
{
    public class Database
    {
        /// <summary>
        /// The path is LocalAppData, then a folder named LabelNameNoSpace, then LabelNameNoSpace
        /// plus ".dll". Despite that extension, the file is a SQLite database. Because this is a
        /// property, the path is recomputed on every access.
        /// </summary>
        public static string DatabaseName => Path.Combine(LocalAppData, LabelSetup.LabelNameNoSpace, LabelSetup.LabelNameNoSpace + ".dll");
        /// <summary>
        /// Rebuilt on each access and sets only the SQLite version and the data source, so every
        /// connection targets whatever DatabaseName resolves to at that moment.
        /// </summary>
        public static string SqliteConnectionString
        {
            get
            {
                SQLiteConnectionStringBuilder cs = new SQLiteConnectionStringBuilder();
                cs.Version = 3;
                cs.DataSource = DatabaseName;
                return cs.ConnectionString;
            }
        }

        /// <summary>
        /// Totals per date across all names. When the file is missing or is not SQLite, it is
        /// recreated first, so the caller gets an empty dictionary instead of an error.
        /// </summary>
        public static Dictionary<DateTime, int> AllTimesCounters
        {
            get
            {
                if (File.Exists(DatabaseName) && IsSqLiteDatabase(DatabaseName))
                {
                    return ReadTrackingCounters();
                }
                CreateDatabase();
                return ReadTrackingCounters();
            }
        }

        /// <summary>
        /// Today's totals keyed by name, with the same recreate-on-invalid behaviour as
        /// AllTimesCounters.
        /// </summary>
        public static Dictionary<string, int> StaticDataShow
        {
            get
            {
                if (File.Exists(DatabaseName) && IsSqLiteDatabase(DatabaseName))
                {
                    return ReadTrackingData();
                }
                CreateDatabase();
                return ReadTrackingData();
            }
        }

        /// <summary>
        /// Adds counter to today's row for name, creating the database first if the file is absent
        /// or is not SQLite.
        /// </summary>
        public static void InsertIntoTracking(string name, int counter)
        {
            if (File.Exists(DatabaseName) && IsSqLiteDatabase(DatabaseName))
            {
                InsertTracking(name, counter);
                return;
            }
            CreateDatabase();
            InsertTracking(name, counter);
        }

        /// <summary>
        /// Adds counter to the row for name on the calendar day of date. Only the yyyy-MM-dd part
        /// of date is used, so the time of day is ignored.
        /// </summary>
        public static void InsertIntoTracking(string name, int counter, DateTime date)
        {
            if (File.Exists(DatabaseName) && IsSqLiteDatabase(DatabaseName))
            {
                InsertTracking(name, counter, date);
                return;
            }

            CreateDatabase();
            InsertTracking(name, counter, date);
        }

        /// <summary>
        /// Deletes the existing file before creating a new one, so it must only run once the header
        /// check has failed. The table has no key, which allows duplicate name and date rows; both
        /// readers sum such duplicates.
        /// </summary>
        private static void CreateDatabase()
        {
            FileOperation.SilentDelete(DatabaseName);

            SQLiteConnection.CreateFile(DatabaseName);

            SQLiteConnection m_dbConnection = new SQLiteConnection(SqliteConnectionString);
            m_dbConnection.Open();
            new SQLiteCommand("create table tracking (name varchar(30), counter int, date datetime)", m_dbConnection).ExecuteNonQuery();
            m_dbConnection.Close();
        }

        /// <summary>
        /// Shared by every write and by today's read. If this pattern changed, new rows would stop
        /// matching the date text already stored in older rows.
        /// </summary>
        private static string format = "yyyy-MM-dd";
        
        /// <summary>
        /// Reads every row for name regardless of date, and the latest dated row decides what
        /// happens. If that row is dated today it is updated, otherwise a new row dated today is
        /// inserted. For example, if today's row holds 5 and counter is 3, the row becomes 8.
        /// </summary>
        private static void InsertTracking(string name, int counter)
        {
            using SQLiteConnection m_dbConnection = new SQLiteConnection(SqliteConnectionString);
            m_dbConnection.Open();

            string dbName = String.Empty;
            int dbCounter = 0;
            // Starts at DateTime.MinValue. It is only compared after a row was read, which dbName
            // being non-empty signals.
            DateTime dbDate = new DateTime();

            DateTime date = DateTime.Now;

            using SQLiteCommand selectCommand = new SQLiteCommand("select name, counter, date from tracking where name = @name", m_dbConnection);
            // A null name is stored and looked up as an empty string.
            selectCommand.Parameters.AddWithValue("@name", name ?? String.Empty);
            using (var dbReader = selectCommand.ExecuteReader())
            {

                while (dbReader.Read())
                {
                    // A row dated before the one kept, such as one added for a past day after
                    // today's row, is passed over.
                    if (dbReader.GetDateTime(2) < dbDate)
                        continue;
                    dbName = dbReader.GetString(0);
                    dbCounter = dbReader.GetInt32(1);
                    dbDate = dbReader.GetDateTime(2);
                }
            }

            // Comparing both the day of the year and the year is equivalent to comparing calendar
            // days.
            if (dbName != String.Empty && dbDate.DayOfYear == DateTime.Now.DayOfYear && dbDate.Year == DateTime.Now.Year)
            {
                int countToInsert = dbCounter + counter;

                // Matches the row by name and by date text formatted from the row just read. Every
                // row with that name and day is set to the same new sum.
                using SQLiteCommand updateCommand = new SQLiteCommand("UPDATE tracking SET counter = @counter WHERE name = @name AND date = @date", m_dbConnection);
                updateCommand.Parameters.AddWithValue("@counter", countToInsert);
                updateCommand.Parameters.AddWithValue("@name", name ?? String.Empty);
                updateCommand.Parameters.AddWithValue("@date", dbDate.ToString(format));
                updateCommand.ExecuteNonQuery();
            }
            else
            {
                using SQLiteCommand insertCommand = new SQLiteCommand("insert into tracking(name, counter, date) VALUES (@name, @counter, @date)", m_dbConnection);
                insertCommand.Parameters.AddWithValue("@name", name ?? String.Empty);
                insertCommand.Parameters.AddWithValue("@counter", counter);
                // Uses the time captured at the start of the method, so the new row is dated the
                // day the call began.
                insertCommand.Parameters.AddWithValue("@date", date.ToString(format));
                insertCommand.ExecuteNonQuery();
            }

            m_dbConnection.Close();
        }

        /// <summary>
        /// Unlike the other overload, this one selects only the row for that exact name and day. It
        /// therefore merges into the row for that day and never into the most recent row. For
        /// example, an existing 10 plus a counter of 4 gives 14.
        /// </summary>
        private static void InsertTracking(string name, int counter, DateTime date)
        {
            using SQLiteConnection m_dbConnection = new SQLiteConnection(SqliteConnectionString);
            m_dbConnection.Open();

            string dbName = String.Empty;
            int dbCounter = 0;
            string date_db = date.ToString(format);

            using SQLiteCommand selectCommand = new SQLiteCommand("select name, counter, date from tracking where name = @name AND date = @date", m_dbConnection);
            selectCommand.Parameters.AddWithValue("@name", name ?? String.Empty);
            selectCommand.Parameters.AddWithValue("@date", date_db);
            using (var dbReader = selectCommand.ExecuteReader())
            {

                while (dbReader.Read())
                {
                    dbName = dbReader.GetString(0);
                    dbCounter = dbReader.GetInt32(1);
                }
            }

            // An empty dbName means no row matched, so a new row is inserted with counter as its
            // starting value.
            if (dbName != String.Empty)
            {
                int countToInsert = dbCounter + counter;

                using SQLiteCommand updateCommand = new SQLiteCommand("UPDATE tracking SET counter = @counter WHERE name = @name AND date = @date", m_dbConnection);
                updateCommand.Parameters.AddWithValue("@counter", countToInsert);
                updateCommand.Parameters.AddWithValue("@name", name ?? String.Empty);
                updateCommand.Parameters.AddWithValue("@date", date_db);
                updateCommand.ExecuteNonQuery();
            }
            else
            {
                using SQLiteCommand insertCommand = new SQLiteCommand("insert into tracking(name, counter, date) VALUES (@name, @counter, @date)", m_dbConnection);
                insertCommand.Parameters.AddWithValue("@name", name ?? String.Empty);
                insertCommand.Parameters.AddWithValue("@counter", counter);
                insertCommand.Parameters.AddWithValue("@date", date_db);
                insertCommand.ExecuteNonQuery();
            }

            m_dbConnection.Close();
        }

        /// <summary>
        /// Captured once when the class is initialised and reused by DatabaseName on every access.
        /// </summary>
        public static readonly string LocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        
        /// <summary>
        /// Reads the first 16 bytes and looks for the text "SQLite format 3", which is the standard
        /// SQLite file header. In a shorter file, ReadByte returns -1, which becomes 255, so the
        /// text is not found. A read error, such as a file locked by another process, is logged and
        /// yields true, so the callers keep the file rather than recreate it.
        /// </summary>
        public static bool IsSqLiteDatabase(string pathToFile)
        {
            bool result = false;
            if (File.Exists(pathToFile))
            {
                try
                {
                    using (FileStream fs = new FileStream(pathToFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] header = new byte[16];
                        for (int n = 0; n < header.Length; n++)
                        {
                            header[n] = (byte) fs.ReadByte();
                        }
                        result = Encoding.UTF8.GetString(header).Contains("SQLite format 3");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message, ex.StackTrace);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Selects today's rows and sums the counters by name. For example, rows (a,3) and (a,2)
        /// give {a:5}. The date text is built inline from the fixed format, not passed as a
        /// parameter.
        /// </summary>
        private static Dictionary<string, int> ReadTrackingData()
        {
            Dictionary<string, int> dictTrackingData = new Dictionary<string, int>();

            SQLiteConnection m_dbConnection = new SQLiteConnection(SqliteConnectionString);

            try
            {
                m_dbConnection.Open();

                DateTime dateOfInsert = DateTime.Now;
                SQLiteCommand selectCommand = new SQLiteCommand(String.Format("select name, counter, date from tracking where date = '{0}'", dateOfInsert.ToString(format)), m_dbConnection);

                dictTrackingData.Clear();
                using (var reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string trashName = reader.GetString(0);
                        int trashCounter = reader.GetInt32(1);

                        if (dictTrackingData.ContainsKey(trashName))
                        {
                            dictTrackingData[trashName] += trashCounter;
                        }
                        else
                        {
                            try
                            {
                                dictTrackingData.Add(trashName, trashCounter);
                                
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }

                return dictTrackingData;
                
            }
            catch
            {
                // Any failure returns whatever was collected so far, without logging. The finally
                // block still closes the connection.
                return dictTrackingData;
            }
            finally
            {
                m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Sums counters across all names by the date stored on each row. For example, rows (a,3,D)
        /// and (b,2,D) give {D:5}. The stored text is parsed back by GetDateTime, so each key is a
        /// midnight value.
        /// </summary>
        private static Dictionary<DateTime, int> ReadTrackingCounters()
        {
            Dictionary<DateTime, int> dictTrackingData = new Dictionary<DateTime, int>();

            SQLiteConnection m_dbConnection = new SQLiteConnection(SqliteConnectionString);

            try
            {
                m_dbConnection.Open();
                SQLiteCommand selectCommand = new SQLiteCommand("select date, counter from tracking", m_dbConnection);

                dictTrackingData.Clear();
                using (var reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DateTime dateOf = reader.GetDateTime(0);
                        int trackValue = reader.GetInt32(1);

                        if (dictTrackingData.ContainsKey(dateOf))
                        {
                            dictTrackingData[dateOf] += trackValue;
                        }
                        else
                        {
                            try
                            {
                                dictTrackingData.Add(dateOf, trackValue);

                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }

                return dictTrackingData;
                
            }
            catch (Exception exc)
            {
                // Logs the error and returns the totals read before the failure.
                Logger.Write(exc.Message, exc.StackTrace);
                return dictTrackingData;
            }
            finally
            {
                m_dbConnection.Close();
            }
        }
    }
}
