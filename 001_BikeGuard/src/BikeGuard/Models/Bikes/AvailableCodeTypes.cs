using BikeGuard.Core;
using BikeGuard.Core.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BikeGuard.Models.Bikes
{
    /// <summary>
    /// Lista tipologie codice micropunto validi
    /// </summary>
    public class AvailableCodeTypes
    {
        private List<AvailableCodeType> m_data;
        
        /// <summary>
        /// Carica lista
        /// </summary>
        /// <returns></returns>
        public static List<AvailableCodeType> Load(bool? onlyActive = true)
        {
            var elements = new List<AvailableCodeType>();
            using (var db = Helper.GetModel())
            {
                var query = from DT in db.AvailableCodeTypes
                            select new
                            {
                                DT.IDAvailableCodeType,
                                DT.CodeType,
                                DT.CodeMicroPoint,
                                DT.Active,
                                DT.Created,
                                ActiveCodeType = DT.CodeTypes.Active,
                            };

                // With false, a row comes back only when both it and its linked code type are
                // inactive. A row that has only one of the two flags off is dropped for both true
                // and false.
                if (onlyActive.HasValue)
                    query = query.Where(p => p.Active == onlyActive.Value && p.ActiveCodeType == onlyActive.Value);

                foreach (var item in query.OrderBy(p => p.CodeType))
                {
                    var element = new AvailableCodeType()
                    {
                        ID = item.IDAvailableCodeType,
                        Code = item.CodeType,
                        CodeMicro = item.CodeMicroPoint,
                        Active = item.Active,
                        ActiveCodeType = item.ActiveCodeType,
                        Created = item.Created,
                    };

                    elements.Add(element);
                }
            }

            return elements;
        }

        /// <summary>
        /// Lista dati
        /// </summary>
        public List<AvailableCodeType> Data
        {
            // Loads once, with no active filter, so inactive rows are included. The cached list
            // never picks up later database changes.
            get
            {
                if (m_data == null)
                    m_data = Load(null);

                return m_data;
            }
        }
    }


    /// <summary>
    /// Definisce un elemento della lista
    /// </summary>
    public class AvailableCodeType
    {
        /// <summary>
        /// ID
        /// </summary>
        public int? ID { get; set; }
        /// <summary>
        /// Tipo codice
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Tipo codice Micro
        /// </summary>
        public string CodeMicro { get; set; }
        /// <summary>
        /// Abilitato?
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Tipologia codice abbinata attiva?
        /// </summary>
        public bool ActiveCodeType { get; set; }
        /// <summary>
        /// Data creazione
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Salva
        /// </summary>
        public void Save()
        {
            // A null ID inserts a new row stamped with Created. A non-null ID that has no matching
            // row throws, and nothing is added.
            using (var db = Helper.GetModel())
            {
                BikeGuard.Core.Database.AvailableCodeTypes data = null;
                if (this.ID != null)
                {
                    data = db.AvailableCodeTypes.SingleOrDefault(p => p.IDAvailableCodeType == this.ID.Value);
                    if (data == null)
                        throw new BikeGuard.Core.ExceptionValidate(ViewRes.Texts.error_not_found_record);
                }
                else
                {
                    data = new BikeGuard.Core.Database.AvailableCodeTypes() { Created = DateTime.Now };
                    db.AvailableCodeTypes.Add(data);
                }

                // The pair of CodeType and CodeMicroPoint must be unique. A match on another row,
                // or any match at all when inserting, is rejected before the fields are copied.
                var exist = db.AvailableCodeTypes.SingleOrDefault(p => p.CodeType == this.Code && p.CodeMicroPoint == this.CodeMicro);
                if (exist != null && (this.ID == null || exist.IDAvailableCodeType != this.ID))
                    throw new BikeGuard.Core.ExceptionValidate(ViewRes.Texts.err_validate_codemicro_uk);


                data.CodeType = this.Code;
                data.Active = this.Active;
                data.CodeMicroPoint = this.CodeMicro;
                db.SaveChanges();

                // The ID is read back only after SaveChanges, because that is when a new row gets
                // its key.
                this.ID = data.IDAvailableCodeType;
            }
        }

        /// <summary>
        /// An unknown id does nothing.
        /// </summary>
        public static void Delete(int id)
        {
            using (var db = Helper.GetModel())
            {
                var obj = db.AvailableCodeTypes.SingleOrDefault(p => p.IDAvailableCodeType == id);
                if (obj != null)
                {
                    // Deleting is refused while any bike still uses the same code type and micro
                    // code pair, whatever state that bike is in.
                    if (db.Bikes.Any(p => p.CodeType == obj.CodeType && p.CodeMicroPoint == obj.CodeMicroPoint))
                        throw new BikeGuard.Core.ExceptionValidate(ViewRes.Texts.err_validate_microcode_exists_delete);

                    db.AvailableCodeTypes.Remove(obj);
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        internal static AvailableCodeType GetByID(int id)
        {
            AvailableCodeType element = null;
            using (var db = Helper.GetModel())
            {
                var item = db.AvailableCodeTypes.SingleOrDefault(p => p.IDAvailableCodeType == id);

                if (item != null)
                {
                    element = new AvailableCodeType()
                    {
                        ID = item.IDAvailableCodeType,
                        Code = item.CodeType,
                        CodeMicro = item.CodeMicroPoint,
                        Active = item.Active,
                        ActiveCodeType = item.CodeTypes.Active,
                        Created = item.Created,
                    };
                }
            }

            return element;
        }
    }

}
