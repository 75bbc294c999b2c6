/*
 * Theft record for a bike with date and place; DateOut is non-nullable, so an unset value stays
 * DateTime.MinValue rather than null.
 */
namespace BikeGuard.Core.Database
{
    using System;
    
    public class Steals
    {
        public int IDSteal { get; set; }
        public System.DateTime DateStael { get; set; }
        public int IDBike { get; set; }
        public string PlaceSteal { get; set; }
        public System.DateTime DateOut { get; set; }
        public string ReasonOut { get; set; }
        public string Note { get; set; }
    
        public virtual Bikes Bikes { get; set; }
    }
}
