/*
 * Frame entity with an int key, a name and a KindCode string linked to a KindCodes row; its Bikes
 * collection starts empty rather than null.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeFrames
    {
        public BikeFrames()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public int IDBikeFrame { get; set; }
        public string NameFrame { get; set; }
        public string KindCode { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual KindCodes KindCodes { get; set; }
    }
}
