/*
 * Central record of one registered bike. Scalar columns hold registration, identification,
 * condition and purchase data, and each ID or code column pairs with a virtual navigation property
 * to a lookup or party entity. Nullable columns such as IDGear, DateBuy or Price may stay empty.
 * Non-nullable keys such as IDUser, IDOwner and IDBikeType always hold a value in memory, zero on
 * a new instance until set.
 */
namespace BikeGuard.Core.Database
{
    using System;
    using System.Collections.Generic;
    
    public class Bikes
    {
        /// <summary>
        /// Child collections start as empty sets, so steals, photos or state records can be added
        /// to a new bike before it is saved, with no null checks.
        /// </summary>
        public Bikes()
        {
            this.Steals = new HashSet<Steals>();
            this.Photos = new HashSet<Photos>();
            this.StateProps = new HashSet<StateProps>();
        }
    
        public int IDBike { get; set; }
        public System.DateTime RegDate { get; set; }
        public int IDUser { get; set; }
        public string CodeMicroPoint { get; set; }
        /// <summary>
        /// Byte, like the key of BikeStates; the two types must stay alike for the pairing to map.
        /// </summary>
        public byte IDBikeState { get; set; }
        public int IDBikeType { get; set; }
        public string FrameNumber { get; set; }
        public Nullable<int> YearMade { get; set; }
        public string Condition { get; set; }
        public int IDManufacturer { get; set; }
        public string Color { get; set; }
        public Nullable<int> IDGear { get; set; }
        public Nullable<int> IDBikeFork { get; set; }
        public string Description { get; set; }
        public Nullable<System.DateTime> DateBuy { get; set; }
        public Nullable<int> IDVendor { get; set; }
        public string Invoice { get; set; }
        public string Note { get; set; }
        public int IDOwner { get; set; }
        public int RegNumber { get; set; }
        public Nullable<byte> IDBikeBrake { get; set; }
        public Nullable<int> IDBikeFrame { get; set; }
        public Nullable<byte> Gender { get; set; }
        public Nullable<int> IDBikeSize { get; set; }
        public string RegPlace { get; set; }
        public string QrCode { get; set; }
        public string TechCondition { get; set; }
        public Nullable<byte> OwnersCount { get; set; }
        public string TechConditionDesc { get; set; }
        public string CodeType { get; set; }
        public byte StateCentral { get; set; }
        public Nullable<System.DateTime> DateCentral { get; set; }
        /// <summary>
        /// KindCode and CodeType are string keys into KindCodes and CodeTypes, not numeric IDs, so
        /// their values must match those keys exactly.
        /// </summary>
        public string KindCode { get; set; }
        public Nullable<decimal> Width { get; set; }
        public Nullable<decimal> Price { get; set; }
        public Nullable<System.DateTime> DateCreate { get; set; }
    
        public virtual BikeForks BikeForks { get; set; }
        public virtual BikeGears BikeGears { get; set; }
        public virtual Manufacturers Manufacturers { get; set; }
        public virtual Owners Owners { get; set; }
        public virtual BikeStates BikeStates { get; set; }
        public virtual BikeTypes BikeTypes { get; set; }
        public virtual Users Users { get; set; }
        /// <summary>
        /// Vendors is a second reference to Owners, so one Owners row can be both owner and vendor;
        /// Owners keeps the two roles apart in Bikes and BikesVendor.
        /// </summary>
        public virtual Owners Vendors { get; set; }
        public virtual ICollection<Steals> Steals { get; set; }
        public virtual ICollection<Photos> Photos { get; set; }
        public virtual BikeBrakes BikeBrakes { get; set; }
        public virtual BikeFrames BikeFrames { get; set; }
        public virtual BikeSizes BikeSizes { get; set; }
        public virtual ICollection<StateProps> StateProps { get; set; }
        public virtual KindCodes KindCodes { get; set; }
        public virtual CodeTypes CodeTypes { get; set; }
    }
}
