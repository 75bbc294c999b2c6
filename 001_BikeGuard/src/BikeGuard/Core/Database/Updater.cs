using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace BikeGuard.Core.Database
{
    //Управляет версиями базы
    public class Updater : IDisposable, IUpdater
    {
        /// <summary>
        /// Guards Dispose so a second call does nothing.
        /// </summary>
        private bool _disposed = false;
        private SqlCeConnection m_connect = null;
        private string m_dirSql = null;
        private int[] versions = null;
        /// <summary>
        /// The constructor never opens the connection; the first command opens it here.
        /// </summary>
        protected SqlCeConnection Conn
        {
            get
            {
                if (this.m_connect.State == System.Data.ConnectionState.Closed)
                    this.m_connect.Open();
                return this.m_connect;
            }
        }

        /// <summary>
        /// -1 means not yet read from the database; SaveVersion keeps it current afterwards.
        /// </summary>
        private int m_version = -1;

        #region Service functions
        //Выполняет sql команду и возвращает одно значение
        protected object ExecScalar(string sql, Dictionary<string, object> prm = null)
        {
            object obj = null;
            using (var command = Conn.CreateCommand())
            {
                command.CommandText = sql;
                
                if (prm != null && prm.Count > 0)
                {
                    foreach (var p in prm)
                    {
                        // Callers pass keys without the @ prefix, so key "id" binds to @id in the
                        // SQL.
                        command.Parameters.AddWithValue("@" + p.Key, p.Value);
                    }
                }
                
                obj = command.ExecuteScalar();
            }
            return obj;
        }

        //Выполняет sql команду без возвращения значения
        protected void ExecSql(string sql, Dictionary<string, object> prm = null)
        {
            using (var command = Conn.CreateCommand())
            {
                command.CommandText = sql;

                if (prm != null && prm.Count > 0)
                {
                    foreach (var p in prm)
                    {
                        command.Parameters.AddWithValue("@" + p.Key, p.Value);
                    }
                }

                command.ExecuteNonQuery();
            }
        }
        #endregion

        #region Conctructors and Desctructors
        //Конструктор и деструктор
        public Updater(string connString, string dirSql)
        {
            this.m_connect = new SqlCeConnection(connString);
            this.m_dirSql  = dirSql;

            // EndsWith is case-sensitive, so only files ending in lowercase .sql count as
            // versions.
            var pathFiles = Directory.EnumerateFiles(dirSql).Where(p => p.EndsWith(".sql"));
            this.versions = new int[pathFiles.Count()];
            int i = 0;
            foreach (var pf in pathFiles)
            {
                // "12.sql" gives 12; a name that is not a number makes int.Parse throw and the
                // constructor fails.
                this.versions[i++] = int.Parse(Path.GetFileName(pf).Replace(".sql",""));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // The connection is closed only from Dispose, not from the finalizer.
                if (disposing)
                {
                    this.m_connect.Close();
                    this.m_connect.Dispose();
                }

                this._disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Updater()
        {
            this.Dispose(false);
        }
        #endregion

        #region  Property
        //Текущая версия
        public int Version
        {
            get
            {
                if (this.m_version < 0)
                {
                    object obj = this.ExecScalar(String.Format("SELECT value FROM Settings WHERE [Key] = '{0}' ", Setting.Keys.DB_VERSION));
                    // A missing row yields 0, so with scripts 1, 2 and 3 and no stored version,
                    // all three run.
                    this.m_version = (obj == null) ? 0 : Convert.ToInt32(obj);
                }
                return this.m_version;
            }
        }

        //Новая версия бд
        public int NewVersion
        {
            get
            {
                // With no scripts, NewVersion is 0 and IsNeedUpdate is false, since Version is
                // never below 0.
                if (versions.Length == 0)
                    return 0;
                return versions.Max();
            }
        }

        public bool IsNeedUpdate
        {
            get
            {
                return NewVersion > Version;
            }
        }
        #endregion

        public void Update()
        {
            // OrderBy buffers the filtered list before the first script runs, so the filter uses
            // the starting version; with scripts {3,1,2} and version 1, scripts 2 then 3 run.
            foreach (var ver in this.versions.Where(p => p > this.Version).OrderBy(p => p))
            {
                using (TextReader reader = File.OpenText(Path.Combine(m_dirSql, ver+".sql")))
                {
                    Log.WriteInfo(String.Format("Execute SQL update: {0}.sql", ver));
                    UpdateFromSql(reader.ReadToEnd());

                    // Saving after each script means a failure in script 3 leaves version 2
                    // stored, and the next Update starts again at 3.
                    SaveVersion(ver);

                    Log.WriteInfo("Update database to version: " + ver);
                }
            }
        }

        //Запись в таблицу настоек параметра версии базы
        private void SaveVersion(int ver)
        {
            // Version is 0 only before any row has been read or written; after the first save
            // m_version is set, so later saves update instead of inserting.
            if (this.Version == 0) // Если версия в БД не записана, то вставляем
                ExecSql(String.Format("INSERT INTO Settings([Key],Value) VALUES('{0}',{1})", Setting.Keys.DB_VERSION, ver));
            else // иначе обновляем
                ExecSql(String.Format("UPDATE Settings SET Value = {0} WHERE [Key] = '{1}'", ver, Setting.Keys.DB_VERSION));
            this.m_version = ver;
            // Also pushes the new number into the application settings object.
            Helper.Settings.VersionDb = ver;
        }

        //Обновляет БД из sql скрипта
        private void UpdateFromSql(string sqlCommands)
        {
            string[] arrSql = sqlCommands.Split(new string[] { "/*GO*/" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string sql in arrSql)
            {
                try
                {
                    ExecScalar(sql);
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, sql);
                    // The exception stops Update before SaveVersion, so the failing script's
                    // number is not recorded.
                    throw new ApplicationException("Error update SQL:\r\n " + sql, ex);
                }
            }
        }
    }
}
