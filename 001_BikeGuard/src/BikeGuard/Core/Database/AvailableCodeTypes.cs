/*
 * Entity row pairing a code type with a code micro point, with an active flag, a creation time and
 * a navigation to its CodeTypes row.
 */
namespace BikeGuard.Core.Database
{
    using System;
    
    public class AvailableCodeTypes
    {
        public int IDAvailableCodeType { get; set; }
        public string CodeType { get; set; }
        public string CodeMicroPoint { get; set; }
        public bool Active { get; set; }
        public System.DateTime Created { get; set; }
    
        public virtual CodeTypes CodeTypes { get; set; }
    }
}
