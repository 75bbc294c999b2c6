/*
 * Tests the log list: level and text filters, sorting, paging, the user name shown with each
 * entry, and loading one entry with its data.
 */
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Models.Admin;
using Xunit;

namespace BikeGuard.Tests
{
    public class LogTests
    {
        [Fact]
        public void Logs_AreFilteredByLevelAndTextSortedAndPaged()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            Log.LogToDb(ELogLevel.ERROR, "first failure", Log.EventTypes.Sync);
            Log.LogToDb(ELogLevel.ERROR, "second failure", Log.EventTypes.Bikes, "data");
            Log.LogToDb(ELogLevel.INFO, "information", Log.EventTypes.System);

            // With no level given, only the two ERROR entries come back. Sorting by Event puts
            // "Bikes" before "Sync", so the second failure is listed first.
            var errors = new Logs { Order = "Event", OrderDir = OrderDirs.asc, Length = 10 };
            Assert.Equal(new[] { "second failure", "first failure" }, errors.Data.Select(p => p.Msg));
            // Each entry shows the full name of the user who was logged on when it was written.
            Assert.Equal("BikeGuard Admin", errors.Data[0].FullUserName);

            // A null LogLevel removes the level filter. Two entries match "failure", and the
            // second row by newest date is the first failure.
            var page = new Logs { LogLevel = null, SpeedFiltr = "failure", Order = "DateCreate", OrderDir = OrderDirs.desc, Start = 1, Length = 1 };
            Assert.Equal("first failure", page.Data.Single().Msg);
            Assert.Equal(2, page.CountData);
            // The text filter also matches the user name, so all three entries match "Admin".
            Assert.Equal(3, new Logs { LogLevel = null, SpeedFiltr = "Admin", Length = 10 }.Data.Count);

            var item = Logs.GetByID(errors.Data[0].ID);
            Assert.Equal("data", item.Data);
            Assert.Equal(ELogLevel.ERROR, item.LogLevel);
        }
    }
}
