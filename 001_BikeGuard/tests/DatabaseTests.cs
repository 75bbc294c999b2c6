/*
 * Checks that start-up creates the database and the update scripts bring it to version 4 with its
 * seed rows. Also checks that a changed setting survives dropping the settings cache and is
 * logged.
 */
using System.Linq;
using System.Web;
using BikeGuard.Core;
using BikeGuard.Core.Database;
using Xunit;

namespace BikeGuard.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void Start_CreatesDatabaseAndUpdatesItToVersion4()
        {
            TestDatabase.Create();

            using (var db = Helper.GetModel())
            {
                // The version is stored as text under DB_VERSION, and VersionDb reads it back as a
                // number.
                Assert.Equal("4", db.Settings.Single(p => p.Key == Setting.Keys.DB_VERSION).Value);
                Assert.Equal(5, db.BikeStates.Count());
                Assert.True(db.Users.Single(p => p.UserName == "admin").IsAdmin);
            }
            Assert.Equal(4, Helper.Settings.VersionDb);
        }

        [Fact]
        public void Setting_ValueIsReadBackByNewInstanceAndLogged()
        {
            TestDatabase.Create();

            Helper.Settings.OrganisationName = "Test organisation";

            // Dropping the cached settings forces a new read, which proves the value was written
            // to the database.
            HttpRuntime.Cache.Remove("settings");
            Assert.Equal("Test organisation", Helper.Settings.OrganisationName);
            using (var db = Helper.GetModel())
            {
                var log = db.Logs.Single();
                Assert.Contains("Test organisation", log.Msg);
                // The change is logged once at INFO level with the new value in the message.
                Assert.Equal((byte)ELogLevel.INFO, log.LogLevel);
            }
        }
    }
}
