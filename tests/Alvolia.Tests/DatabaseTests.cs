// The daily cleaning counters in the SQLite file under the local app data folder.
using System;
using System.IO;
using Util;
using Xunit;

namespace Alvolia.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Creates the database file's folder, as Program.Main does before it tracks anything.
        /// </summary>
        public DatabaseTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Database.DatabaseName));
        }

        [Fact]
        public void InsertIntoTrackingAddsToTheRowOfThatNameAndDay()
        {
            Database.InsertIntoTracking("today", 3);
            Database.InsertIntoTracking("today", 4);
            var day = DateTime.Today.AddDays(-3);
            Database.InsertIntoTracking("today", 1, day);
            Database.InsertIntoTracking("today", 2);
            Database.InsertIntoTracking("today", 6);
            Database.InsertIntoTracking("past", 2, day);
            Database.InsertIntoTracking("past", 5, day.AddHours(5));
            Database.InsertIntoTracking("other", 1, day);

            // Only today's rows count: 3 + 4 + 2 + 6 = 15. The entry dated three days back is kept
            // separate.
            Assert.Equal(15, Database.StaticDataShow["today"]);
            Assert.False(Database.StaticDataShow.ContainsKey("past"));
            // Every name on that date is summed: 1 + 2 + 5 + 1 = 9. The entry five hours later
            // still falls on the same date.
            Assert.Equal(9, Database.AllTimesCounters[day]);
        }

        [Fact]
        public void AFileThatIsNotSqliteIsReplacedByAFreshDatabaseButALockedOneIsKept()
        {
            Database.InsertIntoTracking("kept", 2);
            // While an exclusive stream holds the file, the count written before is still read
            // back.
            using (new FileStream(Database.DatabaseName, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Equal(2, Database.StaticDataShow["kept"]);

            File.WriteAllText(Database.DatabaseName, "not a database");
            // Once overwritten with plain text, the file yields no counters and is replaced, after
            // which it checks as a SQLite database.
            Assert.Empty(Database.AllTimesCounters);
            Assert.True(Database.IsSqLiteDatabase(Database.DatabaseName));
        }
    }
}
