/*
 * Gear entity with an int key, a name and an initially empty HashSet of the bikes that use it.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeGears
    {
        public BikeGears()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public int IDGear { get; set; }
        public string NameGear { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
    }
}
