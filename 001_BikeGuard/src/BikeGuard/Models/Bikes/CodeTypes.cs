/*
 * Reads code types from the database into plain CodeType objects and writes back their Active
 * flag. CodeTypes.Load builds a fresh list on each call, Data caches an unfiltered list for each
 * instance, and CodeType.Save updates one row matched by its code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using BikeGuard.Core;

namespace BikeGuard.Models.Bikes
{
    public class CodeTypes
    {
        List<CodeType> m_data;

        /// <summary>
        /// Passing null returns every code type, while true or false keeps only rows with that
        /// Active value. Results are sorted by code.
        /// </summary>
        public static List<CodeType> Load(bool? onlyActive = true)
        {
            var list = new List<CodeType>();
            using (var db = Helper.GetModel())
            {
                var q = db.CodeTypes
                    .Select(p => new { p.Active, p.CodeType });
                if (onlyActive != null)
                    q = q.Where(p => p.Active == onlyActive.Value);
                foreach (var item in q.OrderBy(p => p.CodeType))
                    list.Add(new CodeType { Code = item.CodeType, Active = item.Active });
            }
            return list;
        }

        public List<CodeType> Data
        {
            get
            {
                // The list loads once per instance with no filter, so later database changes are
                // not seen through the same instance.
                if (m_data == null)
                    m_data = Load(null);
                return m_data;
            }
        }
    }

    public class CodeType
    {
        public string Code { get; set; }
        public bool Active { get; set; }

        public void Save()
        {
            using (var db = Helper.GetModel())
            {
                // Only Active is copied back, and a row with this Code must already exist.
                var item = db.CodeTypes.SingleOrDefault(p => p.CodeType == this.Code);
                item.Active = this.Active;
                db.SaveChanges();
            }
        }
    }
}
