/*
 * Lookup entity for bike states; its byte key matches the byte IDBikeState on Bikes, which lists
 * bikes in that state.
 */
namespace BikeGuard.Core.Database
{
    using System.Collections.Generic;
    
    public class BikeStates
    {
        public BikeStates()
        {
            this.Bikes = new HashSet<Bikes>();
        }
    
        public byte IDBikeState { get; set; }
        public string StateText { get; set; }
    
        public virtual ICollection<Bikes> Bikes { get; set; }
    }
}
