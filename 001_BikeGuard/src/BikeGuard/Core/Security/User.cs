/*
 * Serves both as the login form model and as the signed-in user stored in the session. LogOn
 * hashes the typed password with SHA-256, finds an active row with the same name and hash, copies
 * its fields through Fill, then marks itself logged and stores itself via Helper.User. Reload
 * refreshes the copied fields from the row with the same ID, and Logout clears the flag and the
 * session entry. GetUser loads a user by name, whether active or not, together with a reset token
 * derived from the stored hash. Every database call opens and disposes its own context.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BikeGuard.Core.Security
{
    /// <summary>
    /// Prihlasovaci formular a prihlaseny uzivatel (v session)
    /// </summary>
    public class User
    {
        [LocalizeRequired]
        [LocalizedDisplayName("UserName")]
        public string UserName { get; set; }

        [LocalizeRequired]
        [LocalizedDisplayName("Password")]
        public string Password { get; set; }

        /// <summary>
        /// The read-only identity fields below are set only by Fill, so they stay at their defaults
        /// until a row is loaded.
        /// </summary>
        public int ID { get; private set; }
        public string FullName { get; private set; }
        public bool IsAdmin { get; private set; }
        public string Email { get; private set; }
        public bool IsLogged { get; private set; }
        /// <summary>
        /// Potvrzeni zadosti o nove heslo (odkaz v mailu), plati do zmeny hesla
        /// </summary>
        public string RemindToken { get; private set; }

        public bool LogOn()
        {
            // Rows hold Base64 SHA-256 hashes, so the typed password is hashed before the query
            // and compared as text.
            var password = GetCryptPassword(Password);
            using (var db = Helper.GetModel())
            {
                // The Active condition means a deactivated account fails here just like a wrong
                // password.
                var data = db.Users.FirstOrDefault(p => p.UserName == UserName && p.Active && p.Password == password);
                // On failure nothing is filled and IsLogged stays false.
                if (data == null)
                    return false;
                Fill(data);
            }
            // The flag is set before the object is put into the session, so what is stored is
            // already marked as logged. Storing needs a live request.
            IsLogged = true;
            Helper.User = this;
            return true;
        }

        public void Reload()
        {
            using (var db = Helper.GetModel())
            {
                // If the row has been deleted, the previous values and IsLogged stay unchanged.
                var data = db.Users.SingleOrDefault(p => p.IDUser == ID);
                if (data != null)
                    Fill(data);
            }
        }

        public void Logout()
        {
            IsLogged = false;
            // The guard lets Logout run outside a request, where only the flag is reset.
            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Session != null)
                Helper.User = null;
        }

        private void Fill(Database.Users data)
        {
            ID = data.IDUser;
            UserName = data.UserName;
            // FullName puts the surname first, then the given name, separated by one space.
            FullName = data.SurnameUser + " " + data.NameUser;
            IsAdmin = data.IsAdmin == true;
            Email = data.Email;
        }

        public static User GetUser(string userName)
        {
            using (var db = Helper.GetModel())
            {
                // Unlike LogOn, this lookup ignores Active and the password. It returns null for
                // an unknown name, and the returned user is not logged.
                var data = db.Users.FirstOrDefault(p => p.UserName == userName);
                if (data == null)
                    return null;
                var user = new User();
                user.Fill(data);
                user.RemindToken = GetCryptPassword(data.IDUser + ":" + data.Password);
                return user;
            }
        }

        /// <summary>
        /// Jednosmerny hash hesla
        /// </summary>
        public static string GetCryptPassword(string password)
        {
            using (var sha = SHA256.Create())
            {
                // A null password is hashed as an empty string. A 32-byte SHA-256 digest always
                // gives 44 Base64 characters.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
            }
        }
    }
}
