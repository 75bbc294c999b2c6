/*
 * Record of a sync batch, identified by a GUID string and a creation time.
 */
namespace BikeGuard.Core.Database
{
    using System;
    
    public class Sync
    {
        public int IDSync { get; set; }
        public string GuidBatch { get; set; }
        public System.DateTime DateCreate { get; set; }
    }
}
