/*
 * xUnit tests for bikes. Most tests build a fresh database and log on the administrator, then save
 * bikes through NewBike the way the bike form does. They check saving with owner and photo,
 * editing, refusal of duplicates, filtering, sorting and paging, photo storage in the database or
 * on disk, and scaling. Picture makes solid-colour PNGs of a given size so dimension checks are
 * exact, and PostedFile wraps bytes as an uploaded file. NewBike and Picture are public static
 * because other test classes reuse them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using BikeGuard.Core;
using BikeGuard.Models.Bikes;
using Xunit;

namespace BikeGuard.Tests
{
    public class BikeTests
    {
        /// <summary>
        /// Overrides only the stream and content type the upload cache reads. The type is fixed to
        /// PNG to match what Picture produces.
        /// </summary>
        private class PostedFile : HttpPostedFileBase
        {
            private readonly Stream m_stream;
            public PostedFile(byte[] data) { m_stream = new MemoryStream(data); }
            public override Stream InputStream { get { return m_stream; } }
            public override string ContentType { get { return "image/png"; } }
        }

        public static byte[] Picture(int width, int height)
        {
            // PNG is lossless, so decoding the bytes gives back exactly the requested width and
            // height.
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.SteelBlue);
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A new bike of a new owner, saved as the bike form saves it
        /// </summary>
        public static Bikes.BikeDetail NewBike(string frame, string ownerSurname, string identityCard, byte[] photo = null, string regPlace = "Praha")
        {
            // CodeMicro is derived from the frame, so frame "F1" gives "MC-F1", which
            // CodeTypeTests relies on. ImgManager is resolved from Helper.Container, so the
            // container must be set first.
            var bike = new Bikes.BikeDetail
            {
                CodeMicro = "MC-" + frame, IDState = (byte)Bikes.BikeStates.Register, IDType = 1, FrameNumber = frame, IDManufacturer = 1,
                KindCode = Bikes.KindCodes.bike, CodeType = "DataDot", Color = "red", RegPlace = regPlace, Price = 1000, Vendor = "Velo Sport",
                ImgManager = Helper.Container.Resolve<IImageManager>(),
            };
            bike.OwnerBike.Name = "Petr";
            bike.OwnerBike.Surname = ownerSurname;
            bike.OwnerBike.IdentityCard = identityCard;
            ImageUploadCache.ItemImages images = null;
            if (photo != null)
            {
                // The photo passes through ImageUploadCache under group "g" and index "0", as an
                // upload would. Without a photo, Save gets null images.
                var cache = new ImageUploadCache();
                cache.SetImage("g", "0", new PostedFile(photo));
                images = cache["g"];
            }
            bike.StateProperties.Reported = null;
            // Save throws on a duplicate, and the duplicate assertions below depend on that.
            bike.Save(images);
            return bike;
        }

        [Fact]
        public void BikeDetail_SavesNewBikeWithOwnerVendorAndResizedPhoto()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();

            var saved = NewBike("F1", "Svoboda", "OP1", Picture(1600, 1200));

            var bike = Bikes.BikeDetail.GetByID(saved.ID.Value);
            // The first bike in a fresh database gets registration number 1.
            Assert.Equal(1, bike.RegNumber);
            Assert.Equal("Svoboda", bike.OwnerBike.Surname);
            Assert.Equal("Velo Sport", bike.Vendor);
            // Registroval carries the full name of the user who was logged on when the bike was
            // saved.
            Assert.Equal("BikeGuard Admin", bike.Registroval);
            // A loaded detail has no ImgManager, so one must be set before LoadPhotos.
            bike.ImgManager = Helper.Container.Resolve<IImageManager>();
            var photo = bike.LoadPhotos().Single();
            using (var image = Helper.byteArrayToImage(photo.Data))
                Assert.Equal(new Size(800, 600), image.Size);
            // photos added to a bike that has some take the next indexes
            bike.Save(new List<byte[]> { Picture(40, 30) });
            Assert.Equal(new[] { "0", "1" }, bike.GetPhotoIndexesDict().Keys.OrderBy(p => p));

            // The print model reports the manufacturer name and state text for the same bike.
            var print = Bikes.BikeDetailPrint.GetByID(saved.ID.Value);
            Assert.Equal("Author", print.ManufacturerName);
            Assert.Equal("Register", print.StateText);
        }

        [Fact]
        public void BikeDetail_EditSetsNoSyncAndDuplicatesAreRefused()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            var saved = NewBike("F1", "Svoboda", "OP1");
            // Marks the bike as synced first, so the edit below can show the state being reset.
            Bikes.ChangeStateCentral(new[] { saved.ID.Value }, Bikes.StateCentralTypes.SyncOk);
            Assert.Equal(Bikes.StateCentralTypes.SyncOk, Bikes.GetByID(saved.ID.Value).StateCentral);

            var bike = Bikes.BikeDetail.GetByID(saved.ID.Value);
            bike.Color = "blue";
            // With IsFirm set, Majitel shows the firm name in both the detail and the print model.
            bike.OwnerBike.IsFirm = true;
            bike.OwnerBike.FirmName = "Velo Firma";
            bike.ImgManager = Helper.Container.Resolve<IImageManager>();
            bike.Save();
            var edited = Bikes.GetByID(saved.ID.Value);
            Assert.Equal("blue", edited.Color);
            Assert.Equal("Velo Firma", Bikes.BikeDetail.GetByID(saved.ID.Value).Majitel);
            Assert.Equal("Velo Firma", Bikes.BikeDetailPrint.GetByID(saved.ID.Value).Majitel);
            // An edit returns StateCentral to NoSync, so the bike will be sent again.
            Assert.Equal(Bikes.StateCentralTypes.NoSync, edited.StateCentral);

            // A repeated frame number raises ApplicationException and a repeated identity card
            // raises ExceptionValidate. The count of 1 shows that neither refused save left a row.
            Assert.Throws<ApplicationException>(() => NewBike("F1", "Novak", "OP2"));
            Assert.Throws<ExceptionValidate>(() => NewBike("F2", "Novak", "OP1"));
            Assert.Equal(1, Helper.GetModel().Bikes.Count());
        }

        [Fact]
        public void Bikes_DataFiltersSortsPagesAndHidesDeletedFromNonAdmin()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            NewBike("F1", "Svoboda", "OP1", regPlace: "Praha 1");
            NewBike("F2", "Novak", "OP2", regPlace: "Brno");
            var third = NewBike("F3", "Dvorak", "OP3", regPlace: "Praha 2");
            // Delete keeps the row with the Deleted state, as the state filter below shows;
            // DeleteFull removes it.
            Bikes.BikeDetail.Delete(third.ID.Value);

            // Start 1 with Length 1 is the second row by ascending registration number, which is
            // F2. CountData still counts all three bikes for the administrator.
            var page = new Bikes { Order = "RegNumber", OrderDir = OrderDirs.asc, Start = 1, Length = 1 };
            Assert.Equal("F2", page.Data.Single().FrameNumber);
            Assert.Equal(3, page.CountData);
            // The quick filter matches the owner surname regardless of case.
            Assert.Equal(new[] { "F2" }, new Bikes { SpeedFiltr = "novak", Length = 10 }.Data.Select(p => p.FrameNumber));
            Assert.Equal(new[] { "F3" }, new Bikes { State = (byte)Bikes.BikeStates.Deleted, Length = 10 }.Data.Select(p => p.FrameNumber));
            // Sorting by Majitel puts F3's owner before F1's. F2 is left out before comparing.
            Assert.Equal(new[] { "F3", "F1" }, new Bikes { Order = "Majitel", OrderDir = OrderDirs.asc, RegDateFrom = DateTime.Today, KindCode = "bike", Length = 10 }
                .Data.Where(p => p.FrameNumber != "F2").Select(p => p.FrameNumber));

            // Returns the two registration places that match the text, in order.
            Assert.Equal(new[] { "Praha 1", "Praha 2" }, Bikes.RegPlacesLoad("Praha"));
            // The next number is 4 even though one of the three bikes is deleted.
            Assert.Equal(4, Bikes.GetNewRegNumber());
            Assert.Equal(4, Bikes.LoadKindCodes().Count);

            // A new request with an ordinary user: that user sees only the two bikes that are not
            // deleted.
            TestDatabase.NewRequest();
            var user = UserTests.NewUser("jan", "jan@example.cz");
            Assert.True(new Core.Security.User { UserName = "jan", Password = "Strong#Pass1" }.LogOn());
            Assert.Equal(2, new Bikes { Length = 10 }.Data.Count);

            // After DeleteFull the row is gone, so GetByID returns null.
            Bikes.BikeDetail.DeleteFull(third.ID.Value);
            Assert.Null(Bikes.GetByID(third.ID.Value));
        }

        [Fact]
        public void Photos_AreServedFromDatabaseOrMovedToDisk()
        {
            TestDatabase.Create();
            TestDatabase.LogOnAdmin();
            var bike = NewBike("F1", "Svoboda", "OP1", Picture(400, 300));
            var id = bike.ID.Value;

            byte[] buff;
            string contentType;
            Assert.True(Bikes.GetFirstImage(id, out buff, out contentType));
            // Index "0" holds the photo, and no photo exists at index "1".
            Assert.True(Bikes.GetImage(id, "0", out buff, out contentType));
            Assert.False(Bikes.GetImage(id, "1", out buff, out contentType));
            var manager = Helper.Container.Resolve<IImageManager>();
            using (var thumb = Helper.byteArrayToImage(manager.GetSmallImageForTable(id, out contentType)))
                Assert.Equal(new Size(106, 80), thumb.Size);

            // Switches settings to disk storage and returns the directory used.
            var photoDir = TestDatabase.UsePhotoStorage();
            using (var transferer = new PhotoDiscTransferer(Helper.Settings.PhotoStroragePath, new ImageHasher(), Helper.Container.Resolve<IImageFileService>()))
            {
                Assert.True(transferer.IsExistsDatabasePhotos());
                transferer.Run();
                // After Run, no photo data remains in the database.
                Assert.False(transferer.IsExistsDatabasePhotos());
            }
            var stored = Helper.GetModel().Photos.Single();
            // The moved row keeps an empty Data array plus the file name and a hash of the file's
            // bytes.
            Assert.Empty(stored.Data);
            var file = Path.Combine(photoDir, stored.FileNameImage);
            Assert.Equal(new ImageHasher().GetHash(File.ReadAllBytes(file)), stored.HashImage);
            // GetFullImage now serves the bytes from the file on disk.
            Assert.Equal(File.ReadAllBytes(file), manager.GetFullImage(id, "0", out contentType));

            var second = NewBike("F2", "Novak", "OP2", Picture(200, 100));
            var photo = Helper.GetModel().Photos.Single(p => p.IDBike == second.ID.Value);
            // Photos saved after the switch go straight to disk.
            Assert.True(File.Exists(Path.Combine(photoDir, photo.FileNameImage)));
            // Switches storage back to the database so that later tests see the default.
            TestDatabase.UsePhotoStorage(null);
        }

        [Fact]
        public void Photo_ResizeKeepsAspectRatio()
        {
            var photo = new Photo { Data = Picture(1000, 500) };
            // A ratio of min(200/1000, 200/500) = 0.2 turns 1000x500 into 200x100.
            photo.Resize(200, 200);
            using (var image = Helper.byteArrayToImage(photo.Data))
                Assert.Equal(new Size(200, 100), image.Size);
            // a smaller photo is not enlarged
            photo = new Photo { Data = Picture(40, 30) };
            photo.Resize(200, 200);
            using (var image = Helper.byteArrayToImage(photo.Data))
                Assert.Equal(new Size(40, 30), image.Size);
        }
    }
}
