/*
 * Code lists for dropdowns and editing. ListCodeBase loads its rows lazily on the first Data
 * access, caches them for the instance, and builds SelectListItems and lookups from that cache;
 * subclasses supply Load, CreateNew and Delete. Each item saves itself in its own context. Delete
 * refuses rows still referenced by a bike by throwing ExceptionValidate. Countries use the same
 * lazy caching without the base class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using BikeGuard.Core;
using BikeGuard.Models.ListCodes.Interfaces;

namespace BikeGuard.Models.ListCodes
{
    public static class ListCodeFactory
    {
        public static IListCode GetBikeTypes()
        {
            return new BikeTypes();
        }
    }

    /// <summary>
    /// Spolecny zaklad ciselniku
    /// </summary>
    public abstract class ListCodeBase<T> : IListCode where T : class, IListCodeItem
    {
        private List<T> m_data;

        public List<T> Data
        {
            // Loaded once per instance; items saved or deleted later are not reflected until a new
            // list is created.
            get { return m_data ?? (m_data = Load()); }
        }

        IEnumerable<IListCodeItem> IListCode.Data
        {
            get { return Data; }
        }

        protected abstract List<T> Load();

        public abstract void Delete(int id);

        public abstract IListCodeItem CreateNew();

        public IEnumerable<SelectListItem> GetDrowpDownList(bool withEmpty)
        {
            var list = new List<SelectListItem>();
            if (withEmpty)
                list.Add(new SelectListItem { Value = "", Text = "" });
            // ID is int?, so a null ID would give an empty string Value.
            list.AddRange(Data.Select(p => new SelectListItem { Value = p.ID.ToString(), Text = p.Name }));
            return list;
        }

        public IListCodeItem GetByID(int id)
        {
            return Data.FirstOrDefault(p => p.ID == id);
        }

        public IListCodeItem GetByName(string name)
        {
            // Exact, case-sensitive match; among duplicate names the first in name order wins.
            return Data.FirstOrDefault(p => p.Name == name);
        }
    }

    public class Manufacturers : ListCodeBase<Manufacturers.Manufacturer>
    {
        public class Manufacturer : IListCodeItem
        {
            public int? ID { get; set; }
            public string Name { get; set; }

            public void Save()
            {
                using (var db = Helper.GetModel())
                {
                    // A null ID means a new row; otherwise Single throws if the ID no longer
                    // exists.
                    var data = ID == null ? db.Manufacturers.Add(new Core.Database.Manufacturers()) : db.Manufacturers.Single(p => p.IDManufacturer == ID.Value);
                    data.Name = Name;
                    db.SaveChanges();
                    // The generated key is copied back after SaveChanges, so a second Save updates
                    // instead of inserting again.
                    ID = data.IDManufacturer;
                }
            }
        }

        protected override List<Manufacturer> Load()
        {
            using (var db = Helper.GetModel())
            {
                // ToList ends the database query before projecting into the model type.
                return db.Manufacturers.OrderBy(p => p.Name).ToList()
                    .Select(p => new Manufacturer { ID = p.IDManufacturer, Name = p.Name }).ToList();
            }
        }

        public override IListCodeItem CreateNew()
        {
            return new Manufacturer();
        }

        public override void Delete(int id)
        {
            using (var db = Helper.GetModel())
            {
                // A manufacturer still used by a bike is refused; an unknown ID is silently
                // ignored.
                if (db.Bikes.Any(p => p.IDManufacturer == id))
                    throw new ExceptionValidate(ViewRes.Texts.err_foreign_key);
                var data = db.Manufacturers.SingleOrDefault(p => p.IDManufacturer == id);
                if (data == null)
                    return;
                // The kind links are removed first, so that no ManufacturerKinds row still points
                // to the manufacturer.
                db.ManufacturerKinds.RemoveRange(data.ManufacturerKinds.ToList());
                db.Manufacturers.Remove(data);
                db.SaveChanges();
            }
        }
    }

    public class BikeTypes : ListCodeBase<BikeTypes.BikeType>
    {
        public class BikeType : IListCodeItem
        {
            public int? ID { get; set; }
            public string Name { get; set; }
            public string KindCode { get; set; }

            public void Save()
            {
                using (var db = Helper.GetModel())
                {
                    var data = ID == null ? db.BikeTypes.Add(new Core.Database.BikeTypes()) : db.BikeTypes.Single(p => p.IDBikeType == ID.Value);
                    data.NameType = Name;
                    data.KindCode = KindCode;
                    db.SaveChanges();
                    ID = data.IDBikeType;
                }
            }
        }

        protected override List<BikeType> Load()
        {
            using (var db = Helper.GetModel())
            {
                return db.BikeTypes.OrderBy(p => p.NameType).ToList()
                    .Select(p => new BikeType { ID = p.IDBikeType, Name = p.NameType, KindCode = p.KindCode }).ToList();
            }
        }

        public override IListCodeItem CreateNew()
        {
            // New types default to the bike kind code.
            return new BikeType { KindCode = Bikes.Bikes.KindCodes.bike.ToString() };
        }

        public override void Delete(int id)
        {
            using (var db = Helper.GetModel())
            {
                // The same reference check as for manufacturers, this time against
                // Bikes.IDBikeType.
                if (db.Bikes.Any(p => p.IDBikeType == id))
                    throw new ExceptionValidate(ViewRes.Texts.err_foreign_key);
                var data = db.BikeTypes.SingleOrDefault(p => p.IDBikeType == id);
                if (data == null)
                    return;
                db.BikeTypes.Remove(data);
                db.SaveChanges();
            }
        }
    }
}

namespace BikeGuard.Models.ListCodes.Countries
{
    public class Country
    {
        public int? ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public static Country GetByID(int id)
        {
            using (var db = Helper.GetModel())
            {
                var data = db.Countries.SingleOrDefault(p => p.IDCountry == id);
                // Returns null for an unknown ID instead of throwing.
                return data == null ? null : new Country { ID = data.IDCountry, Code = data.Code, Name = data.Name };
            }
        }
    }

    public class Countries
    {
        private List<Country> m_data;

        public List<Country> Data
        {
            get
            {
                // Loaded on the first read, ordered by name, and cached for the lifetime of the
                // instance.
                if (m_data == null)
                    using (var db = Helper.GetModel())
                    {
                        m_data = db.Countries.OrderBy(p => p.Name).ToList()
                            .Select(p => new Country { ID = p.IDCountry, Code = p.Code, Name = p.Name }).ToList();
                    }
                return m_data;
            }
        }
    }
}
