/*
 * Keeps application-wide settings as string key/value rows in the database, with a single Setting
 * object held in the ASP.NET cache. Reads go through GetSetting, which remembers every value it
 * looks up in an in-memory dictionary, including null for absent keys. Writes go through
 * SetSetting, which updates or adds the row, refreshes that dictionary and logs the change. Typed
 * properties wrap these two calls, parse the text into numbers, enums, flags, a date or a Country,
 * and supply defaults when the value is empty. A few properties read web.config or return fixed
 * values instead, and most paths need a current HttpContext.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BikeGuard.Core.Database;
using BikeGuard.Core.Security;
using System.Configuration;
using System.Web.Mvc;
using BikeGuard.Models.ListCodes.Countries;

namespace BikeGuard.Core
{
    /// <summary>
    /// Provede pristup k nastaveni
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Klice jednotlivych pozadavku
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Each constant is both the Key stored in the database settings table and the key in
            /// the in-memory dictionary, so renaming one leaves any stored value unreachable.
            /// </summary>
            public const string ORGANISATION = "organisation";
            public const string FIRST_PAGE = "first_page";
            public const string IMAGE_SIZE = "image_size";
            public const string DB_VERSION = "db_version";
            public const string CENTRAL_EMAIL = "central_email";
            public const string CENTRAL_URL = "central_url";
            public const string CENTRAL_CODE = "central_code";
            public const string CENTRAL_KEY = "central_key";
            public const string SYNC_PHOTO = "sync_photo";
            public const string SYNC_DATA = "sync_data";
            public const string PASSWORD_SCORE = "password_score";
            public const string SESSION_TIMEOUT = "session_timeout";
            public const string CENTRAL_USE_API = "central_use_api";
            public const string CENTRAL_API_KEY = "central_api_key";
            public const string LAST_BACKUP_DATE = "last_backup_date";
            public const string BACKUP_INTERVAL = "backup_interval";
            public const string LOGIN_ONHOME = "login_onhome";
            public const string DEF_REGPLACE = "def_regplace";
            public const string DEF_CODETYPE = "def_codetype";
            public const string USE_LIST_MICROCODE = "use_microcode";
            public const string COUNTRY_DEFAULT = "country_default";
        }

        /// <summary>
        /// Typ synchronizace dat
        /// </summary>
        public enum SyncDataType
        {
            /// <summary>
            /// The numbers are what gets persisted as text, so changing them changes how existing
            /// stored rows are read back.
            /// </summary>
            Simple = 0,
            Full = 10
        }

        /// <summary>
        /// typ synchronizace fotek
        /// </summary>
        public enum SyncPhotoType
        {
            /// <summary>
            /// All is 99, so the stored values do not form a dense range, and reading casts
            /// whatever integer is stored without checking that it is defined.
            /// </summary>
            None = 0,
            First = 1,
            All = 99
        }

        /// <summary>
        /// Jedina instance tridy
        /// </summary>
        public static Setting Instance
        {
            get
            {
                // The static lock makes the check-and-create step atomic, so concurrent first
                // requests put one instance into the cache. The entry is rebuilt, with an empty
                // dictionary, whenever the cache no longer holds it.
                lock (instanceLock)
                {
                    if (HttpContext.Current.Cache["settings"] == null)
                        HttpContext.Current.Cache["settings"] = new Setting();
                }
                return HttpContext.Current.Cache["settings"] as Setting;
            }
        }

        /// <summary>
        /// odkazy na domovskou stranu
        /// </summary>
        public static List<SelectListItem> FirstPages
        {
            get 
            {
                // Values use the Controller/Action form that FirstPage stores and falls back to.
                return new List<SelectListItem>() { 
                    new SelectListItem(){ Value="Home/Index", Text = ViewRes.Texts.HomePage},
                    new SelectListItem(){ Value="Bikes/Index", Text = ViewRes.Texts.PageBikes},
                    new SelectListItem(){ Value="Owners/Index", Text = ViewRes.Texts.OwnersPage},
                }; 
            }
        }

        /// <summary>
        /// Nastaveni rozliseni fotek
        /// </summary>
        public static  List<SelectListItem> ImageSizes
        {
            get
            {
                // Values use the WIDTHxHEIGHT form that ImgWidth and ImgHeight split on 'x'.
                return new List<SelectListItem>() {
                    new SelectListItem(){ Value = "800x600", Text= "800x600"},
                    new SelectListItem(){ Value = "1024x768", Text= "1024x768"},
                };
            }
        }
        
        /// <summary>
        /// Serializes writes to the database and to m_data; plain reads of m_data go through the
        /// concurrent dictionary without taking it.
        /// </summary>
        private object lockObject = new object();
        /// <summary>
        /// It is static, unlike lockObject, because it guards creation of the instance itself.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Metoda provede zmenu hodnoty v nastaveni
        /// </summary>
        /// <param name="key">klic</param>
        /// <param name="value">nova hodnota</param>
        public void SetSetting(string key, string value)
        {
            //zjisti puvodni hodnotu
            var currentValue = GetSetting(key);
            // An equal value, including null against null, skips both the database write and the
            // log entry.
            if (currentValue != value)
            {
                // The message is formatted before the write, so it records the old value read
                // above.
                var logMessage = string.Format(ViewRes.Texts.ChangeSettingLogInfo, key, currentValue, value);
                lock (lockObject)
                {
                    using (var db = Helper.GetModel())
                    {
                        // SingleOrDefault throws if more than one row has this key, so keys must
                        // be unique in the table.
                        var settings = db.Settings.SingleOrDefault(p => p.Key == key);
                        if (settings != null)
                        {
                            settings.Value = value;
                            m_data[key] = value;
                        }
                        else
                        {
                            settings = new Settings();
                            settings.Key = key;
                            settings.Value = value;
                            db.Settings.Add(settings);
                            // GetSetting above has usually cached this key already, possibly as
                            // null. Add through IDictionary throws on a duplicate, hence the
                            // check.
                            if (!m_data.ContainsKey(key))
                                m_data.Add(key, value);
                            else
                                m_data[key] = value;
                        }
                        // m_data is updated before SaveChanges runs, so if saving throws, the
                        // dictionary already holds the new value.
                        db.SaveChanges();
                    }
                }
                // Logging runs after the lock is released, and only when the value actually
                // changed.
                Log.LogToDb(ELogLevel.INFO, logMessage, Log.EventTypes.System);
            }
        }

        /// <summary>
        /// Holds every key read or written on this instance. A null value records that the database
        /// had no row, so later reads return null without querying.
        /// </summary>
        private IDictionary<string, string> m_data = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Vrati hodnotu nastaveni, pokud je false, neni hodnota neplatna (null pokud neni takovy parametr)
        /// </summary>
        /// <param name="key">klic</param>
        /// <returns>hodnota nastaveni</returns>
        public string GetSetting(string key)
        {
            // Once a key is cached, changes made to the table by anything other than SetSetting on
            // this instance are not seen.
            if (m_data.ContainsKey(key))
                return m_data[key];

            string result = null;
            // The query runs outside the lock, so two threads may both hit the database for a new
            // key; only the first one to take the lock stores its result.
            using (var db = Helper.GetModel())
            {
                var settings = db.Settings.SingleOrDefault(p => p.Key == key);
                if (settings != null)
                    result = settings.Value;
            }

            lock (lockObject)
            {
                if (!m_data.ContainsKey(key))
                    m_data.Add(key, result);
            }
            return result;
        }

        /// <summary>
        /// Uroven narocnosti hesla pro uzivatele
        /// </summary>
        public PasswordScore PasswordStrength
        {
            get
            {
                var result = GetSetting(Keys.PASSWORD_SCORE);
                if (string.IsNullOrEmpty(result))
                    return PasswordScore.Medium;
                // The stored text is the numeric enum value written by the setter, e.g. a stored
                // "2" is cast to the PasswordScore whose value is 2.
                return (PasswordScore)short.Parse(result);
            }
            set
            {
                SetSetting(Keys.PASSWORD_SCORE, ((short)value).ToString());
            }
        }
        /// <summary>
        /// nastaveni session_timeout
        /// </summary>
        public int SessionTimeout
        {
            get
            {
                var result = GetSetting(Keys.SESSION_TIMEOUT);
                // With no stored value, the current session's timeout is returned, which needs an
                // active session.
                if (string.IsNullOrEmpty(result))
                    return HttpContext.Current.Session.Timeout;

                return int.Parse(result);
            }
            set
            {
                SetSetting(Keys.SESSION_TIMEOUT, value.ToString());
            }
        }

        public int VersionDb
        {
            get
            {
                var result = GetSetting(Keys.DB_VERSION);
                if (!string.IsNullOrEmpty(result))
                    return int.Parse(result);

                return 0;
            }
            set
            {
                SetSetting(Keys.DB_VERSION, value.ToString());
            }
        }

        public string OrganisationName
        {
            get
            {
                var result = GetSetting(Keys.ORGANISATION);
                if (!string.IsNullOrEmpty(result))
                    return result;

                // An empty or unset name falls back to the localized unknown-organisation text.
                return ViewRes.Texts.UnknownOrg;
            }
            set
            {
                SetSetting(Keys.ORGANISATION, value);
            }
        }

        public string DefaultRegPlace
        {
            get
            {
                var result = GetSetting(Keys.DEF_REGPLACE);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "";
            }
            set
            {
                SetSetting(Keys.DEF_REGPLACE, value);
            }
        }

        public string DefaultCodeType
        {
            get
            {
                var result = GetSetting(Keys.DEF_CODETYPE);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "";
            }
            set
            {
                SetSetting(Keys.DEF_CODETYPE, value);
            }
        }

        public string FirstPage
        {
            get
            {
                var result = GetSetting(Keys.FIRST_PAGE);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "Home/Index";
            }
            set
            {
                SetSetting(Keys.FIRST_PAGE, value);
            }
        }

        public string ImageSize
        {
            get
            {
                var result = GetSetting(Keys.IMAGE_SIZE);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "800x600";
            }
            set
            {
                SetSetting(Keys.IMAGE_SIZE, value);
            }
        }
        public int ImgWidth
        {
            get
            {
                // ImageSize "1024x768" splits into "1024" and "768", giving width 1024. A value
                // without 'x' makes ImgHeight's index fail, and a non-number makes int.Parse
                // throw.
                return int.Parse(ImageSize.Split('x')[0]);
            }
        }

        public int ImgHeight
        {
            get
            {
                return int.Parse(ImageSize.Split('x')[1]);
            }
        }

        public string AppName
        {
            get { return ViewRes.Texts.AppName; }
        }

        public bool CentralUseApi
        {
            get
            {
                var result = GetSetting(Keys.CENTRAL_USE_API);
                // Only the exact lowercase text "true" counts. The setter writes "true" or
                // "false", and anything else, including "True", reads as false.
                return !string.IsNullOrEmpty(result) && result == "true";
            }
            set
            {
                SetSetting(Keys.CENTRAL_USE_API, value ? "true" : "false");
            }
        }

        public bool UseListMicroCode
        {
            get
            {
                var result = GetSetting(Keys.USE_LIST_MICROCODE);
                return !string.IsNullOrEmpty(result) && result == "true";
            }
            set
            {
                SetSetting(Keys.USE_LIST_MICROCODE, value ? "true" : "false");
            }
        }

        public string CentralApiKey
        {
            get
            {
                var result = GetSetting(Keys.CENTRAL_API_KEY);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "";
            }
            set
            {
                SetSetting(Keys.CENTRAL_API_KEY, value);
            }
        }

        public string CentralEmail
        {
            get
            {
                var result = GetSetting(Keys.CENTRAL_EMAIL);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "";
            }
            set
            {
                SetSetting(Keys.CENTRAL_EMAIL, value);
            }
        }


        /// <summary>
        /// Ulozeni fotek v databazi. True pokud je nastavena v databazi, False pokud se pouziva disk
        /// </summary>
        public bool IsPhotosInDatabase
        {
            get
            {
                // Photos are kept in the database only when the PhotoStorage app setting is
                // absent; its content is not checked here.
                return ConfigurationManager.AppSettings["PhotoStorage"] == null;
            }
        }

        public string PhotoStroragePath
        {
            get
            {
                // The result is cached in m_data under a key none of the Keys constants use, so it
                // is resolved once per instance.
                if (!m_data.ContainsKey("PhotoStroragePath"))
                    if (!IsPhotosInDatabase)
                    {
                        // The configured folder is combined with the physical path of App_Data,
                        // e.g. "Photos" becomes App_Data\Photos; Path.Combine returns the second
                        // part alone when it is rooted.
                        var path = System.IO.Path.Combine(
                            HttpContext.Current.Server.MapPath("~/App_Data"),
                            ConfigurationManager.AppSettings["PhotoStorage"]
                            );
                        lock (lockObject)
                        {
                            m_data["PhotoStroragePath"] = path;
                        }
                    }
                    else
                        m_data["PhotoStroragePath"] = "Database";

                return m_data["PhotoStroragePath"];
            }
        }


        public string CentralUrl
        {
            get
            {
                // The value is read from web.config on every call and not from the settings table,
                // so SetSetting cannot change it; a built-in address is used when the key is
                // absent.
                if (ConfigurationManager.AppSettings["CentralUrl"] != null)
                    return ConfigurationManager.AppSettings["CentralUrl"];

                return "https://www.central-registry.example";
            }
        }

        public string Language
        {
            get
            {
                if (ConfigurationManager.AppSettings["Language"] != null)
                    return ConfigurationManager.AppSettings["Language"];

                // Czech is the default language when web.config has no Language entry.
                return "cs";
            }
        }

        #region settings ktere jsou ale pouzity jenom pro kopii databaze v centralnim sofware

        public string CentralCode
        {
            get
            {
                var result = GetSetting(Keys.CENTRAL_CODE);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "";
            }
            set
            {
                SetSetting(Keys.CENTRAL_CODE, value);
            }
        }

        public string CentralKey
        {
            get
            {
                var result = GetSetting(Keys.CENTRAL_KEY);
                if (!string.IsNullOrEmpty(result))
                    return result;

                return "";
            }
            set
            {
                SetSetting(Keys.CENTRAL_KEY, value);
            }
        }

        public SyncPhotoType SyncPhoto
        {
            get
            {
                var result = GetSetting(Keys.SYNC_PHOTO);
                if (!string.IsNullOrEmpty(result))
                    return (SyncPhotoType)int.Parse(result);

                // An unset value defaults to First. int.Parse accepts any integer, so undefined
                // numbers come back as unnamed enum values.
                return SyncPhotoType.First;
            }
            set
            {
                SetSetting(Keys.SYNC_PHOTO, ((int)value).ToString());
            }
        }

        public SyncDataType SyncData
        {
            get
            {
                var result = GetSetting(Keys.SYNC_DATA);
                if (!string.IsNullOrEmpty(result))
                    return (SyncDataType)int.Parse(result);

                // Defaults to Simple (0) when nothing is stored.
                return SyncDataType.Simple;
            }
            set
            {
                SetSetting(Keys.SYNC_DATA, ((int)value).ToString());
            }
        }


        #endregion

        public int MaxSizeEmailAttachment
        {
            get
            {
                // This is a fixed value, not read from the settings table or web.config.
                return 9;
            }
        }

        public DateTime? LastBackupDate
        {
            get
            {
                var result = GetSetting(Keys.LAST_BACKUP_DATE);
                if (!string.IsNullOrEmpty(result))
                    return DateTime.ParseExact(result, "dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                return null;
            }
            set
            {
                // Assigning null throws because value.Value is read, so this setter cannot clear
                // the date.
                SetSetting(Keys.LAST_BACKUP_DATE, value.Value.ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public int BackupInterval
        {
            get
            {
                var result = GetSetting(Keys.BACKUP_INTERVAL);
                if (!string.IsNullOrEmpty(result))
                    return int.Parse(result);

                return 5;
            }
            set
            {
                SetSetting(Keys.BACKUP_INTERVAL, value.ToString());
            }
        }

        /// <summary>
        /// True pokud je na uvodni strane login
        /// </summary>
        public bool IsLoginOnHomePage
        {
            get
            {
                var result = GetSetting(Keys.LOGIN_ONHOME);
                // Unlike CentralUseApi and UseListMicroCode, an unset value here means true; a
                // stored "false", or any text other than "true", turns it off.
                return string.IsNullOrEmpty(result) || result == "true";
            }
            set
            {
                SetSetting(Keys.LOGIN_ONHOME, value ? "true" : "false");
            }
        }

        public Country CountryDefault
        {
            get
            {
                var result = GetSetting(Keys.COUNTRY_DEFAULT);
                if (string.IsNullOrEmpty(result))
                    result = "CZ"; //ceska republika

                // Single throws unless exactly one entry in Helper.Countries.Data has the code, so
                // a stored code missing from that list makes the getter fail.
                return Helper.Countries.Data.Single(p => p.Code == result);
            }
            set
            {
                // Only the country's Code is stored, and reading looks the country up again by
                // that code.
                SetSetting(Keys.COUNTRY_DEFAULT, value.Code);
            }
        }
    }
}
