/*
 * Join row pairing one manufacturer with one kind code, giving manufacturers and kinds a
 * many-to-many link.
 */
namespace BikeGuard.Core.Database
{
    public class ManufacturerKinds
    {
        public int IDManufacturerKind { get; set; }
        public int IDManufacturer { get; set; }
        public string KindCode { get; set; }
    
        public virtual KindCodes KindCodes { get; set; }
        public virtual Manufacturers Manufacturers { get; set; }
    }
}
