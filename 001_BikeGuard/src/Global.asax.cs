/*
 * Prepares the web application when it starts. It creates the SQL CE database file if it is
 * missing and runs update scripts, registers routes, builds the Windsor container and installs a
 * controller factory that resolves controllers from it. When settings keep photos on disk, it then
 * moves any photos still held in the database to the storage path. The database update comes first
 * because settings are read from the database, and the photo transfer comes last because it
 * resolves services from the container.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using BikeGuard.Core;
using BikeGuard.Core.Database;
using BikeGuard.Installers;
using Castle.Windsor;

namespace BikeGuard
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // Must finish before anything reads Helper.Settings or opens a context.
            UpdateDatabase(Server.MapPath("~/App_Data/Sql"));

            // Requests for .axd handlers skip MVC routing.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // "/" maps to Home/Index, and a URL like "/Bikes/Detail/5" passes 5 as id.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            // Stored in Helper so that static code can resolve services too.
            Helper.Container = new WindsorContainer().Install(new WebInstaller());
            ControllerBuilder.Current.SetControllerFactory(new CastleControllerFactory(Helper.Container));

            if (!Helper.Settings.IsPhotosInDatabase)
            {
                // Run only when database photos exist, and the transferer is disposed afterwards.
                using (var transferer = new PhotoDiscTransferer(Helper.Settings.PhotoStroragePath, Helper.Container.Resolve<IImageHasher>(), Helper.Container.Resolve<IImageFileService>()))
                {
                    if (transferer.IsExistsDatabasePhotos())
                        transferer.Run();
                }
            }
        }

        protected void Session_Start()
        {
            // ASP.NET measures Session.Timeout in minutes.
            Session.Timeout = Helper.Settings.SessionTimeout;
        }

        /// <summary>
        /// Zalozi databazi (jen tabulka Settings), pokud neexistuje, a aktualizuje ji skripty z adresare dirSql
        /// </summary>
        public static void UpdateDatabase(string dirSql)
        {
            // The Entity Framework connection string wraps the provider string. The inner SQL CE
            // string is what SqlCeEngine and the Updater need.
            var connString = new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["bikesEntity"].ConnectionString).ProviderConnectionString;
            var dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connString }["Data Source"];
            // Turns the |DataDirectory| token into a real path. For example,
            // "|DataDirectory|x.sdf" becomes "<data directory>/x.sdf", so File.Exists can check
            // for it.
            var file = dataSource.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/");
            if (!File.Exists(file))
            {
                // A new file gets only the Settings table. The scripts then bring it up to date in
                // the step below.
                new SqlCeEngine(connString).CreateDatabase();
                using (var conn = new SqlCeConnection(connString))
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE Settings ([Key] nvarchar(100) NOT NULL PRIMARY KEY, Value ntext)";
                        command.ExecuteNonQuery();
                    }
                }
            }

            // Runs on every start, including for an existing file. The Updater decides whether any
            // scripts are pending.
            using (var updater = new Updater(connString, dirSql))
            {
                if (updater.IsNeedUpdate)
                    updater.Update();
            }
        }
    }
}
