/*
 * Lookup entity for bike types; each type belongs to one kind through the string KindCode and
 * collects the bikes of that type.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeTypes
    {
        public BikeTypes()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public int IDBikeType { get; set; }
        public string NameType { get; set; }
        public string KindCode { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual KindCodes KindCodes { get; set; }
    }
}
