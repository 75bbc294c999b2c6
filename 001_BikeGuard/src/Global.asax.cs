using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Web;
using BikeGuard.Core.Database;

namespace BikeGuard
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            UpdateDatabase(Server.MapPath("~/App_Data/Sql"));
        }

        /// <summary>
        /// Zalozi databazi (jen tabulka Settings), pokud neexistuje, a aktualizuje ji skripty z adresare dirSql
        /// </summary>
        public static void UpdateDatabase(string dirSql)
        {
            var connString = new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings["bikesEntity"].ConnectionString).ProviderConnectionString;
            var dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connString }["Data Source"];
            var file = dataSource.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/");
            if (!File.Exists(file))
            {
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

            using (var updater = new Updater(connString, dirSql))
            {
                if (updater.IsNeedUpdate)
                    updater.Update();
            }
        }
    }
}
