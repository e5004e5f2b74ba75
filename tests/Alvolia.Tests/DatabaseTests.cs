// The daily cleaning counters in the SQLite file under the local app data folder.
using System;
using System.IO;
using Util;
using Xunit;

namespace Alvolia.Tests
{
    public class DatabaseTests
    {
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
            Database.InsertIntoTracking("past", 2, day);
            Database.InsertIntoTracking("past", 5, day.AddHours(5));
            Database.InsertIntoTracking("other", 1, day);

            Assert.Equal(7, Database.StaticDataShow["today"]);
            Assert.False(Database.StaticDataShow.ContainsKey("past"));
            Assert.Equal(8, Database.AllTimesCounters[day]);
        }

        [Fact]
        public void AFileThatIsNotSqliteIsReplacedByAFreshDatabase()
        {
            File.WriteAllText(Database.DatabaseName, "not a database");
            Assert.Empty(Database.AllTimesCounters);
            Assert.True(Database.IsSqLiteDatabase(Database.DatabaseName));
        }
    }
}
