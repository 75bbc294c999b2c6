/*
 * Dated event record for a bike, with place, a byte Reported value, description and an optional
 * police registration flag, linked to a bike and to a user through IDuser.
 */
namespace BikeGuard.Core.Database
{
    using System;
    
    public class StateProps
    {
        public int IDStateProp { get; set; }
        public int IDBike { get; set; }
        public System.DateTime DateEvent { get; set; }
        public string Place { get; set; }
        public byte Reported { get; set; }
        public int IDuser { get; set; }
        public string Desc { get; set; }
        public Nullable<bool> RegToPolice { get; set; }
    
        public virtual Bikes Bikes { get; set; }
        public virtual Users Users { get; set; }
    }
}
