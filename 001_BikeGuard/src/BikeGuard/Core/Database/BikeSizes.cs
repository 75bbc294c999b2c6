/*
 * Lookup entity for bike sizes, keyed by IDBikeSize, holding the bikes whose IDBikeSize refers to
 * it.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeSizes
    {
        public BikeSizes()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public int IDBikeSize { get; set; }
        public string NameSize { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
    }
}
