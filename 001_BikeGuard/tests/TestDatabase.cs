using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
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

        static TestDatabase()
        {
            AppDomain.CurrentDomain.SetData(".appPath", SiteDir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bikeguard-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
            NewRequest();
            HttpRuntime.Cache.Remove("settings");
            MvcApplication.UpdateDatabase(Path.Combine(SiteDir, "App_Data/Sql"));
            return dir;
        }

        public static void NewRequest()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", SiteDir, "", null, TextWriter.Null));
        }
    }
}
