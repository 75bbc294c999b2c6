/*
 * Writes application log messages through a log4net logger that is configured from XML on first
 * use, and can also store entries in a database Logs table. Error logging flattens an exception
 * and its inner-exception chain into indented text, sends it at ERROR level, then tries a database
 * write and ignores any failure there. Whether a database entry is written depends on
 * Helper.Settings.VersionDb and on the current session user.
 */
using System;
using System.Text;
using System.Web;
using BikeGuard.Core.Database;
using log4net;
using log4net.Config;
using BikeGuard.Core;

namespace BikeGuard
{
    public static class Log
    {
        #region Variables

        public const string CR = "\r\n";
        /// <summary>
        /// Set once in the static constructor, before any member of Log runs.
        /// </summary>
        private static readonly ILog Logger;

        public enum EventTypes
        {
            Unknown = 0,   // нет информации о том, каким событием вызван лог
            Account = 1,   // работа с аккаунтом/авторизация
            Sync = 2,   // синхронизация
            Bikes = 3,   // добавление/удаление/редактирование велосипедов
            System = 4,   // системные события
        }

        #endregion

        # region Methods

        static Log()
        {
            Logger = LogManager.GetLogger(typeof (Log));
            // Loads log4net settings from the application configuration; this runs once per
            // AppDomain.
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Each inner exception is indented four more spaces than its parent, so an outer exception
        /// with one inner one gives the inner lines a four-space prefix. Unlike WriteError, this
        /// adds the type's full name. A null err returns an empty string.
        /// </summary>
        public static string ConvertExceptionToText(Exception err)
        {
            var builder = new StringBuilder();
            var currentException = err;
            var tab = "";

            while (currentException != null)
            {
                builder.Append(tab);
                builder.Append(currentException.Message);
                builder.Append(CR);
                builder.Append("Type: " + currentException.GetType().FullName);
                builder.Append(CR);
                builder.Append(tab + "STACK:\r\n");
                // StackTrace is null for an exception that was never thrown, which gives one empty
                // row. Trim removes the '\r' left over from splitting on '\n'.
                foreach (string stackRow in (currentException.StackTrace ?? "").Split('\n'))
                    builder.Append(tab + stackRow.Trim() + CR);

                currentException = currentException.InnerException;
                tab += "    ";
            }

            return builder.ToString();
        }

        public static void LogToDb(ELogLevel level, string msg, EventTypes eventName, string dataEx = null)
        {
            #region Проверки

            // With a database version below 2, nothing is written to the database.
            if (Helper.Settings.VersionDb < 2)
                return;

            var idUser = (int?) null;
            // Needs an active HTTP request, because HttpContext.Current is dereferenced here.
            if (HttpContext.Current.Session != null)
                idUser = Helper.User.ID;

            // Versions 2 and 3 only log when there is a session user.
            if (Helper.Settings.VersionDb < 4 && idUser == null)
                return;

            #endregion Проверки

            using (var model = Helper.GetModel())
            {
                var log = new Logs
                    {
                        IDUser = idUser > 0 ? idUser : null,
                        LogLevel = (byte) level,
                        Msg = msg,
                        DateCreate = DateTime.Now,
                        Event = eventName.ToString(),
                        Data = dataEx
                    };

                model.Logs.Add(log);
                model.SaveChanges();
            }
        }

        public static void WriteDebug(string text)
        {
            WriteLog(ELogLevel.DEBUG, text);
        }

        public static void WriteError(Exception err)
        {
            WriteError(err, null);
        }

        public static void WriteError(Exception err, string text)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(text))
                builder.Append(text + CR);

            var currentException = err;
            var tab = "";
            while (currentException != null)
            {
                builder.Append(tab);
                builder.Append(currentException.Message);
                builder.Append(CR);
                builder.Append(tab + "STACK:\r\n");
                foreach (string stackRow in (currentException.StackTrace ?? "").Split('\n'))
                    builder.Append(tab + stackRow.Trim() + CR);

                currentException = currentException.InnerException;
                tab += "    ";
            }

            WriteLog(ELogLevel.ERROR, builder.ToString());

            try
            {
                // When called through WriteError(err), text is null, so Msg is stored as null.
                // Errors are swallowed so that a database failure cannot break the caller's error
                // handling.
                LogToDb(ELogLevel.ERROR, text, EventTypes.Unknown, builder.ToString());
            }
            catch
            {
                // ignored
            }
        }

        public static void WriteInfo(string text)
        {
            WriteLog(ELogLevel.INFO, text);
        }

        public static void WriteLog(ELogLevel logLevel, string text)
        {
            // Any level not matched here is silently dropped.
            if (logLevel.Equals(ELogLevel.DEBUG))
                Logger.Debug(text);
            else if (logLevel.Equals(ELogLevel.ERROR))
                Logger.Error(text);
            else if (logLevel.Equals(ELogLevel.FATAL))
                Logger.Fatal(text);
            else if (logLevel.Equals(ELogLevel.INFO))
                Logger.Info(text);
            else if (logLevel.Equals(ELogLevel.WARN))
                Logger.Warn(text);
        }

        #endregion Functions
    }
}
