/*
 * Person or firm that can own or sell bikes, with the Firm flag and FirmName alongside personal
 * name, birth, identity, address and contact fields. Active marks whether the record is in use,
 * and IDCountry is nullable, so the country link may be absent.
 */
namespace BikeGuard.Core.Database
{
    using System;
    using System.Collections.Generic;
    
    public class Owners
    {
        public Owners()
        {
            this.Bikes = new HashSet<Bikes>();
            // BikesVendor is separate from Bikes because Bikes refers to Owners twice, once as
            // owner and once as vendor; both sets start empty.
            this.BikesVendor = new HashSet<Bikes>();
        }
    
        public int IDOwner { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string FirmName { get; set; }
        public bool Firm { get; set; }
        public bool Active { get; set; }
        public Nullable<System.DateTime> DateBirthday { get; set; }
        public string NumberBirthday { get; set; }
        public string IdentityCard { get; set; }
        public string CIN { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Zip { get; set; }
        public Nullable<int> IDCountry { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual ICollection<Bikes> BikesVendor { get; set; }
        public virtual Countries Countries { get; set; }
    }
}
