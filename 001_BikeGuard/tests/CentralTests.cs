/*
 * Tests the jobs that use the central bike registry's web API. They cover sending marked bikes
 * with photos according to the SyncPhoto setting, refusal and logging when the API key is wrong,
 * listing central bikes and restoring missing ones, and the restore permission. The registry
 * service runs with the site, so these tests belong to the "site" collection, and xUnit runs tests
 * in one collection one after another. The service keeps what earlier sends stored, and ServerData
 * reads it back even after the local database is recreated.
 */
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Core.Mivirix;
using BikeGuard.Models.Admin;
using BikeGuard.Models.Bikes;
using Xunit;

namespace BikeGuard.Tests
{
    /// <summary>
    /// The central registry jobs through the stand-in that the site's start script runs on 127.0.0.1:8090
    /// (organisation bikeguard, registry@localhost, central-api-key, restore allowed)
    /// </summary>
    [Collection("site")]
    public class CentralTests
    {
        private static void UseCentral(string apiKey = "central-api-key", string code = "bikeguard")
        {
            // Saves a copy of the current settings with the API turned on. The defaults are the
            // values the service accepts, and any other arguments make it refuse.
            new Settings(Helper.Settings) { CentralUseApi = true, CentralEmail = "registry@localhost", CentralApiKey = apiKey, CentralCode = code }.Save();
        }

        private static int[] NewBikes(int count)
        {
            // Creates bikes with frames "C1", "C2" and so on, with a 64x48 photo on the first bike
            // only, and returns their IDs.
            return Enumerable.Range(1, count).Select(i => BikeTests.NewBike("C" + i, "Owner" + i, "OPC" + i, i == 1 ? BikeTests.Picture(64, 48) : null).ID.Value).ToArray();
        }

        [Fact]
        public void SendToWebAPI_SendsMarkedBikesWithPhotosAsSyncPhotoSays()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            UseCentral();
            var ids = NewBikes(2);
            var manager = Helper.Container.Resolve<IImageManager>();
            var bike = Bikes.BikeDetail.GetByID(ids[0]);
            bike.ImgManager = manager;
            var cache = new ImageUploadCache();
            bike.Save(cache["g"]);
            using (var db = Helper.GetModel())
            {
                // Adds a second photo at index "1" directly in the database, next to the one
                // NewBike stored at index "0".
                db.Photos.Add(new Core.Database.Photos { IDBike = ids[0], Index = "1", ContentType = "image/jpg", Data = BikeTests.Picture(32, 32) });
                db.SaveChanges();
            }

            // With First, only bike 1's first photo is sent, and bike 2 has none to send.
            Helper.Settings.SyncPhoto = Setting.SyncPhotoType.First;
            // An empty result means no bike failed, and both bikes are then marked SyncOk.
            Assert.Empty(new SendToCentral { MarksID = ids }.SendToWebAPI(manager));
            Assert.All(ids, id => Assert.Equal(Bikes.StateCentralTypes.SyncOk, Bikes.GetByID(id).StateCentral));
            var sent = ServerData.GetDetail(1);
            // The name sent to the registry joins the manufacturer name and the bike type name.
            Assert.Equal("Author Mountain bike", sent.Name);
            Assert.Equal("MC-C1", sent.CodeMicro);
            Assert.Single(sent.Photos);
            Assert.Empty(ServerData.GetDetail(2).Photos);

            Helper.Settings.SyncPhoto = Setting.SyncPhotoType.All;
            new SendToCentral { MarksID = new[] { ids[0] } }.SendToWebAPI(manager);
            // With All, both photos arrive with indexes 0 and 1, and the bytes at index 1 match
            // what was stored.
            Assert.Equal(new[] { 0, 1 }, ServerData.GetDetail(1).Photos.Select(p => p.Index));
            Assert.Equal(BikeTests.Picture(32, 32), ServerData.GetPhoto(1, 1));

            Helper.Settings.SyncPhoto = Setting.SyncPhotoType.None;
            new SendToCentral { MarksID = new[] { ids[0] } }.SendToWebAPI(manager);
            // With None, a resend leaves the central copy of the bike without photos.
            Assert.Empty(ServerData.GetDetail(1).Photos);
        }

        [Fact]
        public void SendToWebAPI_WithWrongApiKeyIsRefusedAndLogged()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            UseCentral("wrong-key");
            var ids = NewBikes(1);

            var result = new SendToCentral { MarksID = ids }.SendToWebAPI(Helper.Container.Resolve<IImageManager>());

            // Failures are returned keyed by bike ID with the sync error text, and the bike is
            // marked SyncRemoteFail.
            Assert.Equal(ViewRes.Texts.err_sync_item, result[ids[0]]);
            Assert.Equal(Bikes.StateCentralTypes.SyncRemoteFail, Bikes.GetByID(ids[0]).StateCentral);
            // The "Sync" log entry holds the refusal message in Msg and the bike's XML in Data.
            var log = Helper.GetModel().Logs.Single(p => p.Event == "Sync");
            Assert.Contains("Authorize fail", log.Msg);
            Assert.Contains("<RegNumber>1</RegNumber>", log.Data);
            // A direct Connector call with the same wrong key throws ExceptionSyncHttp.
            Assert.Throws<ExceptionSyncHttp>(() => new Connector().LoadBikes());
        }

        [Fact]
        public void ServerData_ListsCentralBikesAndRestoresMissingOnesThreeAtATime()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            UseCentral();
            Helper.Settings.SyncPhoto = Setting.SyncPhotoType.All;
            new SendToCentral { MarksID = NewBikes(4) }.SendToWebAPI(Helper.Container.Resolve<IImageManager>());

            // Starts a fresh local database. The central service still holds the four bikes sent
            // above.
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            UseCentral();
            // The only local bike takes registration number 1, so central bike 1 counts as
            // existing while 2 to 4 do not.
            var owner = Bikes.BikeDetail.GetByID(BikeTests.NewBike("LOCAL", "Keeper", "OPK").ID.Value);
            var data = new ServerData();
            Assert.Equal(new[] { 1, 2, 3, 4 }, data.Data.Select(p => p.RegNumber.Value).OrderBy(p => p));
            Assert.True(data.Data.Single(p => p.RegNumber == 1).Exists);
            Assert.Equal("Author Mountain bike", data.Data.Single(p => p.RegNumber == 1).Name);
            Assert.False(data.Data.Single(p => p.RegNumber == 2).Exists);

            // Restores the three missing bikes under the local owner. A second run finds nothing
            // left to restore.
            Assert.Equal(3, data.StartRestore(owner.IDOwner.Value));
            Assert.Equal(0, new ServerData().StartRestore(owner.IDOwner.Value));
            // The restored bike keeps its central frame number but belongs to the local owner
            // passed to StartRestore.
            var restored = Bikes.BikeDetail.GetByID(new Bikes { Length = 10 }.Data.Single(p => p.RegNumber == 2).ID.Value);
            Assert.Equal("C2", restored.FrameNumber);
            Assert.Equal("Keeper", restored.OwnerBike.Surname);
            Assert.All(new ServerData().Data, p => Assert.True(p.Exists));
        }

        [Fact]
        public void Settings_AllowRestoreFromCentralAsTheOrganisationSays()
        {
            TestDatabase.Create();
            UseCentral();
            // Restore is allowed for the organisation code the service permits and refused for any
            // other code.
            Assert.True(new Settings(Helper.Settings).IsAllowRestoreFromCentral);

            UseCentral(code: "otherorganisation");
            Assert.False(new Settings(Helper.Settings).IsAllowRestoreFromCentral);
        }
    }
}
