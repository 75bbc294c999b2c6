/*
 * Fork entity with an int key, a name and the bikes using it, whose collection starts as an empty
 * HashSet.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeForks
    {
        public BikeForks()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public int IDBikeFork { get; set; }
        public string NameFork { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
    }
}
