/*
 * Kind entity whose only scalar is its string KindCode key; it ties together bikes, bike types,
 * bike frames and manufacturers, the last through ManufacturerKinds join rows. All four
 * collections start empty on a new instance.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class KindCodes
    {
        public KindCodes()
        {
            this.Bikes = new HashSet<Bikes>();
            this.ManufacturerKinds = new HashSet<ManufacturerKinds>();
            this.BikeTypes = new HashSet<BikeTypes>();
            this.BikeFrames = new HashSet<BikeFrames>();
        }
    
        public string KindCode { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual ICollection<ManufacturerKinds> ManufacturerKinds { get; set; }
        public virtual ICollection<BikeTypes> BikeTypes { get; set; }
        public virtual ICollection<BikeFrames> BikeFrames { get; set; }
    }
}
