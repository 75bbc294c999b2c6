/*
 * Brake entity with a byte-sized key and a name; the constructor starts Bikes as an empty HashSet,
 * so adding to it never hits null.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeBrakes
    {
        public BikeBrakes()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public byte IDBikeBrake { get; set; }
        public string BrakeName { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
    }
}
