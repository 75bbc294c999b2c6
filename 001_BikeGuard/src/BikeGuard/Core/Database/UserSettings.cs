/*
 * Entity for one key/value setting row linked to a user through IDUser and the Users navigation.
 */
namespace BikeGuard.Core.Database
{
    public class UserSettings
    {
        public int IDUserSetting { get; set; }
        public int IDUser { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    
        public virtual Users Users { get; set; }
    }
}
