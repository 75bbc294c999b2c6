/*
 * Key and value strings for application settings stored in the database.
 */
namespace BikeGuard.Core.Database
{
    public class Settings
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
