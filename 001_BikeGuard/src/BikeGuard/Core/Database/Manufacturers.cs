/*
 * Manufacturer lookup with a name; bikes refer to it by IDManufacturer, and the kinds it makes
 * come through ManufacturerKinds rows.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class Manufacturers
    {
        public Manufacturers()
        {
            this.Bikes = new HashSet<Bikes>();
            this.ManufacturerKinds = new HashSet<ManufacturerKinds>();
        }
    
        public int IDManufacturer { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual ICollection<ManufacturerKinds> ManufacturerKinds { get; set; }
    }
}
