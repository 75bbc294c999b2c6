using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using BikeGuard.Core;
using BikeGuard.Core.Security;
using BikeGuard.Installers;
using Castle.Windsor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BikeGuard.Tests
{
    /// <summary>
    /// The site folder as the application root (System.Web reads its Web.config), a request context,
    /// and a new database made by the application's start code in a folder of its own
    /// </summary>
    public static class TestDatabase
    {
        public static readonly string SiteDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../src")) + "/";

        /// <summary>
        /// Runs before any member of this class is used, so System.Web sees the application path
        /// before the first HttpContext is built.
        /// </summary>
        static TestDatabase()
        {
            AppDomain.CurrentDomain.SetData(".appPath", SiteDir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        /// <summary>
        /// Each call makes a fresh uniquely named folder under the temp path and leaves it there.
        /// Use must come first so that DataDirectory points at the new folder before the start code
        /// creates the database in it.
        /// </summary>
        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bikeguard-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Use(dir);
            MvcApplication.UpdateDatabase(Path.Combine(SiteDir, "App_Data/Sql"));
            return dir;
        }

        /// <summary>
        /// Works on the database in the given folder (the site's own: SiteDir + "App_Data")
        /// </summary>
        public static void Use(string dir)
        {
            // Connection strings that name |DataDirectory| resolve to this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            NewRequest();
            // Otherwise settings cached from the previous database would still be used.
            HttpRuntime.Cache.Remove("settings");
            // Built once per process and reused for every database created later.
            if (Helper.Container == null)
                Helper.Container = new WindsorContainer().Install(new WebInstaller());
        }

        /// <summary>
        /// A new request with a session of its own
        /// </summary>
        public static void NewRequest()
        {
            // A new context also brings empty Items, so components scoped per web request get new
            // instances.
            HttpContext.Current = new HttpContext(new WorkerRequest());
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        }

        /// <summary>
        /// Sets or clears appSettings PhotoStorage (photos on disk) for the tests that follow; returns the folder
        /// </summary>
        public static string UsePhotoStorage(string dir = "")
        {
            // "" means a "photos" folder inside the current database folder; null clears the
            // setting instead.
            if (dir == "")
                dir = Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "photos");
            SetAppSetting("PhotoStorage", dir);
            HttpRuntime.Cache.Remove("settings");
            return dir;
        }

        /// <summary>
        /// Sets an appSettings value of the site's Web.config for this process (null removes it); returns the value it had
        /// </summary>
        public static string SetAppSetting(string key, string value)
        {
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            var kept = settings[key];
            // AppSettings is read-only; clearing its non-public IsReadOnly flag allows changes in
            // memory only. Web.config on disk is untouched, and the collection stays writable
            // afterwards.
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
            if (value == null)
                settings.Remove(key);
            return kept;
        }

        public static User LogOnAdmin()
        {
            var user = new User { UserName = "admin", Password = "BikeGuard1!" };
            Assert.True(user.LogOn());
            return user;
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            public WorkerRequest()
                : base("/", SiteDir, "", null, TextWriter.Null)
            {
            }

            /// <summary>
            /// For example "/App_Data/Sql" maps to SiteDir + "App_Data/Sql". The leading slash is
            /// trimmed because Path.Combine would drop SiteDir if the second part were rooted.
            /// </summary>
            public override string MapPath(string virtualPath)
            {
                return Path.Combine(SiteDir, virtualPath.TrimStart('/'));
            }
        }
    }
}
