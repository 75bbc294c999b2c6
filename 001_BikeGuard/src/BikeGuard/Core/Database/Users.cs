/*
 * Entity for a user account row, with login fields, names, flags and email, plus navigation
 * collections of the user's bikes, state props, logs and settings.
 */
using System;
using System.Collections.Generic;

namespace BikeGuard.Core.Database
{
    public class Users
    {
        /// <summary>
        /// Starting each collection as an empty HashSet means a new instance can have items added
        /// without a null check.
        /// </summary>
        public Users()
        {
            this.Bikes = new HashSet<Bikes>();
            this.StateProps = new HashSet<StateProps>();
            this.Logs = new HashSet<Logs>();
            this.UserSettings = new HashSet<UserSettings>();
        }

        public int IDUser { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Active { get; set; }
        public string NameUser { get; set; }
        public string SurnameUser { get; set; }
        public bool AllowEdit { get; set; }
        /// <summary>
        /// Nullable, so unlike Active and AllowEdit it can hold no value at all.
        /// </summary>
        public Nullable<bool> IsAdmin { get; set; }
        public string Email { get; set; }
        public virtual ICollection<Bikes> Bikes { get; set; }
        public virtual ICollection<StateProps> StateProps { get; set; }
        public virtual ICollection<Logs> Logs { get; set; }
        public virtual ICollection<UserSettings> UserSettings { get; set; }
    }
}
