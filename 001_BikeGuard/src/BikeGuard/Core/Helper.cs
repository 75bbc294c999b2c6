/*
 * Shared static helpers for the site. It keeps the IoC container that application start sets and
 * hands out new database contexts and the settings. It keeps the logged-on user in the ASP.NET
 * session, reads resource texts, the changelog and the assembly's write time, checks e-mail
 * syntax, and converts and scales images. Reading User never returns null, but setting it needs a
 * live request with a session.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using BikeGuard.Core.Database;
using BikeGuard.Core.Security;
using Castle.Windsor;

namespace BikeGuard.Core
{
    public static class Helper
    {
        /// <summary>
        /// Session key shared by the getter and setter of User, so both must use this one constant.
        /// </summary>
        private const string SessionUserKey = "BikeGuard.User";

        /// <summary>
        /// IoC container, set by the application start
        /// </summary>
        public static IWindsorContainer Container { get; set; }

        /// <summary>
        /// Each call creates a new context that the caller owns and must dispose, as the using
        /// blocks in User do.
        /// </summary>
        public static bikesEntity GetModel()
        {
            return new bikesEntity();
        }

        public static Setting Settings
        {
            get { return Setting.Instance; }
        }

        /// <summary>
        /// Uzivatel ulozeny v session (neprihlaseny, pokud neni)
        /// </summary>
        public static User User
        {
            get
            {
                // Outside a request, or with session state off, there is nothing to read. The
                // getter then returns a new User whose IsLogged is false.
                var session = HttpContext.Current == null ? null : HttpContext.Current.Session;
                var user = session == null ? null : session[SessionUserKey] as User;
                return user ?? new User();
            }
            internal set
            {
                // The setter needs HttpContext.Current and its Session to exist. Assigning null
                // removes the entry, which is how Logout signs the user out.
                if (value == null)
                    HttpContext.Current.Session.Remove(SessionUserKey);
                else
                    HttpContext.Current.Session[SessionUserKey] = value;
            }
        }

        public static Models.ListCodes.Countries.Countries Countries
        {
            // Creates a new list object on every access; nothing is cached here.
            get { return new Models.ListCodes.Countries.Countries(); }
        }

        public static string GetResource(string key)
        {
            // Looks the key up in the culture held by ViewRes.Texts.Culture. ResourceManager
            // returns null for an unknown key.
            return ViewRes.Texts.ResourceManager.GetString(key, ViewRes.Texts.Culture);
        }

        public static T ParseEnum<T>(string value)
        {
            // Enum.Parse matches names case-insensitively and also accepts numeric text. It throws
            // for a name that is not defined.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Cas sestaveni aplikace (UTC, cele sekundy)
        /// </summary>
        public static DateTime GetAppDate()
        {
            // Uses the last write time of the assembly file as the build time.
            var date = File.GetLastWriteTimeUtc(typeof(Helper).Assembly.Location);
            // Drops the sub-second ticks, so a write at 10:15:30.7 becomes 10:15:30 UTC.
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        public static string LoadChangeLog()
        {
            // The file name is read from the resource texts, so each culture can point to its own
            // changelog. This needs a current request to map the path.
            return File.ReadAllText(HttpContext.Current.Server.MapPath("~/App_Data/" + ViewRes.Texts.ChangelogFile + ".txt"));
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        public static byte[] imageToByteArray(Image image)
        {
            using (var ms = new MemoryStream())
            {
                // Always re-encodes as JPEG, whatever the source format was, so the bytes come
                // back lossy.
                image.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public static Image byteArrayToImage(byte[] data)
        {
            // The stream is left open on purpose, because GDI+ needs the source stream for the
            // whole life of an Image made by FromStream.
            return Image.FromStream(new MemoryStream(data));
        }

        /// <summary>
        /// Zmensi obrazek do zadane velikosti se zachovanim pomeru stran
        /// </summary>
        public static Image ScaleImage(Image image, int maxWidth, int maxHeight)
        {
            // Takes the tighter of the two ratios and caps it at 1, so images are only shrunk. For
            // example, 1600x1200 with a limit of 800x800 gives min(0.5, 0.667) = 0.5, which is
            // 800x600.
            var ratio = Math.Min(1, Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height));
            // The int cast truncates, and Math.Max keeps each side at least one pixel. For
            // example, 1000x1 scaled by 0.1 would otherwise get a height of 0.
            var width = Math.Max(1, (int)(image.Width * ratio));
            var height = Math.Max(1, (int)(image.Height * ratio));
            // Returns a new Bitmap that the caller must dispose. The source image is left to its
            // owner.
            var result = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return result;
        }
    }
}
