/*
 * Tests the admin settings model on a fresh database. The first test reads the seeded defaults
 * through Helper.Settings, changes several values, saves them, drops the cached settings and reads
 * them back. The second checks that turning on the central API with an empty key fails validation
 * and leaves the stored flag off.
 */
using BikeGuard.Core;
using BikeGuard.Core.Security;
using BikeGuard.Models.ListCodes.Countries;
using System.Linq;
using System.Web;
using Xunit;

namespace BikeGuard.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AdminSettings_ReadsDefaultsAndSavesThemBack()
        {
            TestDatabase.Create();

            var settings = new Models.Admin.Settings(Helper.Settings);
            Assert.Equal("Home/Index", settings.FirstPage);
            Assert.Equal("800x600", settings.ImageSize);
            Assert.Equal(PasswordScore.Medium, settings.PasswordStrenght);
            Assert.Equal(Setting.SyncPhotoType.First, settings.SyncPhoto);
            // The default timeout equals the current request's session timeout, which
            // TestDatabase.NewRequest sets to 20.
            Assert.Equal(HttpContext.Current.Session.Timeout, settings.SessionTimeout);
            Assert.True(settings.IsLoginOnHomePage);
            Assert.True(settings.IsPhotosInDatabase);
            Assert.Equal("CZ", Country.GetByID(settings.IDCountry).Code);
            Assert.False(settings.IsAllowRestoreFromCentral);

            settings.OrganisationName = "Mestska policie";
            settings.ImageSize = "1024x768";
            settings.SyncPhoto = Setting.SyncPhotoType.All;
            settings.SessionTimeout = 45;
            // ID is nullable, so Value is read after finding the single country coded SK.
            settings.IDCountry = Helper.Countries.Data.Single(p => p.Code == "SK").ID.Value;
            settings.Save();

            // Dropping the "settings" cache entry makes the next read reflect what Save stored
            // rather than the copy already held.
            HttpRuntime.Cache.Remove("settings");
            var read = new Models.Admin.Settings(Helper.Settings);
            Assert.Equal("Mestska policie", read.OrganisationName);
            // ImgWidth is taken from ImageSize: "1024x768" gives 1024.
            Assert.Equal(1024, Helper.Settings.ImgWidth);
            Assert.Equal(Setting.SyncPhotoType.All, read.SyncPhoto);
            Assert.Equal(45, read.SessionTimeout);
            Assert.Equal("SK", Helper.Settings.CountryDefault.Code);
        }

        [Fact]
        public void AdminSettings_CentralApiWithoutKeyIsRefused()
        {
            TestDatabase.Create();
            var settings = new Models.Admin.Settings(Helper.Settings) { CentralUseApi = true, CentralApiKey = "" };

            Assert.Throws<ExceptionValidate>(() => settings.Save());
            // The refused save leaves CentralUseApi false in the settings the application reads.
            Assert.False(Helper.Settings.CentralUseApi);
        }
    }
}
