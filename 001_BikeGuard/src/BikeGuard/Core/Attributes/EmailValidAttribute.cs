/*
 * Treats null as valid; any other value is cast to string and checked by Helper.IsValidEmail.
 */
using System.ComponentModel.DataAnnotations;

namespace BikeGuard.Core.Attributes
{
    public class EmailValidAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value == null || Helper.IsValidEmail((string)value);
        }
    }
}
