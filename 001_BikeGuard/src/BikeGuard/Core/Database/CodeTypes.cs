/*
 * Entity keyed by the CodeType string itself, with an Active flag; it collects the bikes using
 * that code type and its AvailableCodeTypes entries.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class CodeTypes
    {
        public CodeTypes()
        {
            this.Bikes = new HashSet<Bikes>();
            this.AvailableCodeTypes = new HashSet<AvailableCodeTypes>();
        }
    
        public string CodeType { get; set; }
        public bool Active { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual ICollection<AvailableCodeTypes> AvailableCodeTypes { get; set; }
    }
}
