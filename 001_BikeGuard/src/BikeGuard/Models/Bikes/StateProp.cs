/*
 * Holds a bike state event, such as where and when it happened, mapped from a StateProps row and
 * validated through IValidatableObject. The hour and minute properties edit parts of DateEvent,
 * which must already hold a value for them to take effect.
 */
using BikeGuard.Core.Database;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BikeGuard.Core;

namespace BikeGuard.Models.Bikes
{
    public class StateProp : IValidatableObject
    {
        public int? IDStateProp { get; set; }
        public int IDBike { get; set; }
        public System.DateTime? DateEvent { get; set; }
        public string PlaceState { get; set; }
        public byte? Reported { get; set; }
        public int IDUser { get; set; }

        [StringLength(2000)]
        public string DescState { get; set; }
        public bool RegToPolice { get; set; }
        public string UserReporter { get; private set; }


        /// <summary>
        /// Setting the hour resets the time to midnight before adding the hours, so the minutes are
        /// lost; set the hour before the minute. For example, 14:35 with hour 9 gives 09:00, and
        /// then minute 20 gives 09:20.
        /// </summary>
        public int DateEventHour
        {
            get
            {
                if (!this.DateEvent.HasValue)
                    return 0;
                return this.DateEvent.Value.Hour;
            }
            set
            {
                if (this.DateEvent.HasValue)
                    this.DateEvent = this.DateEvent.Value.Date.AddHours(value);
            }
        }
        public int DateEventMin
        {
            get
            {
                if (!this.DateEvent.HasValue)
                    return 0;
                return this.DateEvent.Value.Minute;
            }
            set
            {
                // Subtracts the current minutes and adds the new ones, which keeps the hour and
                // seconds.
                if (this.DateEvent.HasValue)
                    this.DateEvent = this.DateEvent.Value.AddMinutes(-1 * this.DateEvent.Value.Minute).AddMinutes(value);
            }
        }
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // DateEvent is required only when a bike is set. With IDBike at 0, the check passes.
            if (this.IDBike > 0 && !this.DateEvent.HasValue)
                yield return new ValidationResult(ViewRes.Texts.validate_required_msg + ": " + Helper.GetResource("DateEvent"));
        }

        public StateProp()
        {
            this.IDUser = Helper.User.ID;
        }

        public StateProp(StateProps data)
        {
            this.IDStateProp = data.IDStateProp;
            this.IDBike = data.IDBike;
            this.DateEvent = data.DateEvent;
            this.PlaceState = data.Place;
            this.Reported = data.Reported;
            this.IDUser = data.IDuser;
            this.DescState = data.Desc;
            // Any value other than true is stored as false.
            this.RegToPolice = data.RegToPolice == true;
            // The reporter is shown as surname followed by first name, which needs the related
            // Users row.
            this.UserReporter = data.Users.SurnameUser + " " + data.Users.NameUser;
        }
    }
}
