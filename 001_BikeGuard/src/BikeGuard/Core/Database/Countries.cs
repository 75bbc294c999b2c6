/*
 * Country lookup with a code and name, referenced by owners through their nullable IDCountry, so
 * an owner may have no country.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class Countries
    {
        public Countries()
        {
            this.Owners = new HashSet<Owners>();
        }
    
        public int IDCountry { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<Owners> Owners { get; set; }
    }
}
