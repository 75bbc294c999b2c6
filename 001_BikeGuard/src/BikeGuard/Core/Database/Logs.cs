/*
 * Log record with a creation time, byte level, event name, message and data text; IDUser is
 * nullable so entries can exist without a user.
 */
namespace BikeGuard.Core.Database
{
    using System;
    
    public class Logs
    {
        public int IDLog { get; set; }
        public System.DateTime DateCreate { get; set; }
        public byte LogLevel { get; set; }
        public string Event { get; set; }
        public string Msg { get; set; }
        public string Data { get; set; }
        public Nullable<int> IDUser { get; set; }
    
        public virtual Users Users { get; set; }
    }
}
