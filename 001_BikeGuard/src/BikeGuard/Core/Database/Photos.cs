/*
 * Image stored in the database as raw bytes with its content type, file name and hash, belonging
 * to one bike through IDBike.
 */
namespace BikeGuard.Core.Database
{
    using System;
    
    public class Photos
    {
        public int IDPhoto { get; set; }
        public int IDBike { get; set; }
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
        public string Index { get; set; }
        public string Note { get; set; }
        public string FileNameImage { get; set; }
        public string HashImage { get; set; }
    
        public virtual Bikes Bikes { get; set; }
    }
}
