/*
 * Builds a paged, sorted and filtered list of log records for an admin view, and loads a single
 * record by ID. The Data property runs one query that joins each log to its user's name, applies
 * Order, OrderDir, SpeedFiltr and LogLevel, stores the filtered total in CountData, and keeps one
 * page chosen by Start and Length. The result is cached, so set every filter and paging property
 * before the first read of Data.
 */
using BikeGuard.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BikeGuard.Models.Admin
{
    public class Logs
    {
        /// <summary>
        /// Stays null until the first read of Data; after that the same list is returned and later
        /// property changes have no effect.
        /// </summary>
        List<Item> m_data;
        /// <summary>
        /// Compared with the stored byte level; null turns the filter off, but the constructor
        /// presets ERROR, so callers must clear it to see all levels.
        /// </summary>
        public ELogLevel? LogLevel { get; set; }

        public DateTime DateLog { get; set; }

        public DateTime Date { get; set; }
        public int Length { get; set; }
        public int CountData { get; internal set; }
        public int Start { get; set; }

        public string SpeedFiltr { get; set; }

        public string Order { get; set; }

        private bool IsSortAsc {
            get { return OrderDir == OrderDirs.asc; }
        }
        public OrderDirs OrderDir { get; set; }

        /// <summary>
        /// By default the view shows only errors.
        /// </summary>
        public Logs()
        {
            Date = DateTime.Now.Date;
            LogLevel = ELogLevel.ERROR;
        }

        public List<Item> Data {
            get {
                if (m_data == null) {
                    m_data = new List<Item>();
                    using (var db = Helper.GetModel()) {

                        // FullUserName is the surname, a space and the name, so filtering and
                        // sorting can use the combined value.
                        var data = db.Logs.Select(p => new {p.IDLog, p.IDUser, p.DateCreate, p.LogLevel, p.Event, p.Msg, p.Data,
                            FullUserName = p.Users.SurnameUser + " " + p.Users.NameUser
                                });

                        // Order must match one of these names exactly; any other value, including
                        // null, sorts newest first and ignores OrderDir.
                        switch (Order) {
                            case "DateCreate":
                                data = IsSortAsc ? data.OrderBy(p => p.DateCreate) : data.OrderByDescending(p => p.DateCreate);
                                break;
                            case "LogLevel":
                                data = IsSortAsc ? data.OrderBy(p => p.LogLevel) : data.OrderByDescending(p => p.LogLevel);
                                break;
                            case "Event":
                                data = IsSortAsc ? data.OrderBy(p => p.Event) : data.OrderByDescending(p => p.Event);
                                break;
                            case "FullUserName":
                                data = IsSortAsc ? data.OrderBy(p => p.FullUserName) : data.OrderByDescending(p => p.FullUserName);
                                break;
                            default:
                                data = data.OrderByDescending(p => p.DateCreate);
                                break;
                        }

                        // A row matches when either its message or its combined user name contains
                        // the text.
                        if (!string.IsNullOrEmpty(SpeedFiltr)) {
                            data = data.Where(p => p.Msg.Contains(SpeedFiltr) || p.FullUserName.Contains(SpeedFiltr));
                        }

                        if (LogLevel != null) {
                            data = data.Where(p => p.LogLevel == (byte)LogLevel);
                        }

                        // Counted after filtering but before paging. Example: 57 matching rows
                        // with Start 20 and Length 10 give CountData 57 and rows 21 to 30.
                        CountData = data.Count();
                        data = data.Skip(Start).Take(Length);

                        // The query runs here, while the context is still open; each row's byte
                        // level is cast back to ELogLevel.
                        foreach (var p in data) {
                            var i = new Item {
                                ID = p.IDLog,
                                DateCreate = p.DateCreate,
                                LogLevel = (ELogLevel)p.LogLevel,
                                Event = p.Event,
                                Msg = p.Msg,
                                Data = p.Data,
                                IDUser = p.IDUser,
                                FullUserName = p.FullUserName
                            };

                            m_data.Add(i);
                        }
                    }
                }

                return m_data;
            }
        }

        /// <summary>
        /// Returns null when no log has this ID.
        /// </summary>
        internal static Item GetByID(int id)
        {
            Item data = null;
            using (var db = Helper.GetModel()) {
                var m = db.Logs.SingleOrDefault(p => p.IDLog == id);
                if (m != null) {
                    // A log with no IDUser gets an empty FullUserName and its user is not read.
                    data = new Item() { 
                        ID = m.IDLog,
                        DateCreate= m.DateCreate,
                        LogLevel = (ELogLevel)m.LogLevel,
                        Event = m.Event,
                        Msg = m.Msg,
                        Data = m.Data,
                        IDUser = m.IDUser,
                        FullUserName = m.IDUser == null ? "": m.Users.SurnameUser + " " +m.Users.NameUser
                    };
                }
            }

            return data;
        }

        public class Item
        {
            public int ID { get; set; }
            public DateTime DateCreate { get; set; }
            public ELogLevel LogLevel { get; set; }
            public string Event { get; set; }
            public string Msg { get; set; }
            public string Data { get; set; }
            public int? IDUser { get; set; }
            public string FullUserName { get; set; }
        }
    }
}
