/*
 * End-to-end tests of the site's pages through SiteClient, run against the site started by
 * SiteFixture and shared by every test through the "site" collection. CreateUser adds users over
 * HTTP as the seeded admin, so each test works with names of its own in the one shared database.
 * Some checks also point in-process data access at that same database through TestDatabase.Use.
 * The password reminder test catches the site's mail with SmtpListener on port 2525 and decodes it
 * with MailBody.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BikeGuard.Tests
{
    /// <summary>
    /// The screens over HTTP, against the site started as the README starts it
    /// </summary>
    [Collection("site")]
    public class SiteTests
    {
        /// <summary>
        /// The counter makes names differ within a run, and the tick remainder makes clashes with
        /// users left by earlier runs unlikely.
        /// </summary>
        private static int s_users;

        /// <summary>
        /// A new user created through Accounts/Edit by the admin; returns its user name (password Strong#Pass1)
        /// </summary>
        private static string CreateUser(bool isAdmin = false)
        {
            // For example, the third call at a tick count ending in 4821 gives "user34821".
            var name = "user" + (++s_users) + DateTime.Now.Ticks % 10000;
            // Each call logs on with a new admin client. ID 0 is the form of a new record, and the
            // fixed password and e-mail are what the tests later log on and search with.
            var res = new SiteClient().LogOn().Post("Accounts/Edit", "ID", "0", "UserName", name, "Name", "Jan", "Surname", "Novak",
                "Email", name + "@example.cz", "Password", "Strong#Pass1", "Active", "true", "IsAdmin", isAdmin ? "true" : "false", "AllowEdit", "false");
            Assert.Equal(302, res.Status);
            return name;
        }

        [Fact]
        public void Home_ShowsLogOnFormAndLoggedUserGoesToDashboard()
        {
            var client = new SiteClient();
            Assert.Contains("action=\"/Home/LogOn\"", client.Get("").Body);
            client.LogOn();
            // A logged-on client asking for the home page is redirected to the dashboard.
            Assert.EndsWith("/Home/Dashboard", client.Get("").Location);
        }

        [Fact]
        public void LogOn_RefusesWrongPasswordAndGoesToReturnUrl()
        {
            var client = new SiteClient();
            var refused = client.Post("Home/LogOn", "UserName", "admin", "Password", "wrong");
            Assert.Equal(200, refused.Status);
            // A refused log-on renders the form again with status 200 and the failure text.
            Assert.Contains(ViewRes.Texts.LogonFail, refused.Body);

            // returnUrl is the escaped "/Accounts/Profile", and the successful log-on redirects
            // there.
            var res = client.Post("Home/LogOn?returnUrl=%2FAccounts%2FProfile", "UserName", "admin", "Password", "BikeGuard1!");
            Assert.Equal("/Accounts/Profile", res.Location);
            Assert.Contains("BikeGuard Admin", client.Get("Accounts/Profile").Body);
        }

        [Fact]
        public void Dashboard_ShowsTheRegistersFigures()
        {
            // An anonymous client is sent back to the root.
            Assert.Equal("/", new SiteClient().Get("Home/Dashboard").Location);

            // Points in-process data access at the site's own database, so the bike added next is
            // counted by the running site.
            TestDatabase.Use(Path.Combine(TestDatabase.SiteDir, "App_Data"));
            TestDatabase.LogOnAdmin();
            BikeTests.NewBike("D" + DateTime.Now.Ticks, "Svoboda", "OP" + DateTime.Now.Ticks);

            var body = new SiteClient().LogOn().Get("Home/Dashboard").Body;
            // The patterns require a non-zero first digit, so each figure must be at least 1.
            Assert.Matches("<td>Registration</td><td>[1-9]", body);
            Assert.Matches("<td>Mountain bike</td><td>[1-9]", body);
            // The month row label uses the format MMM.yyyy for the current month.
            Assert.Matches("<td>" + DateTime.Now.ToString("MMM.yyyy") + "</td><td>[1-9]", body);
            Assert.Contains("Svoboda Petr", body);

            // a start later in its month than the end still counts the end's month
            var months = Models.Bikes.Bikes.GetStatistikaRegistrace(new DateTime(2025, 1, 31), new DateTime(2025, 3, 15));
            Assert.Equal(new DateTime(2025, 3, 1).ToString("MMM.yyyy"), months.Last()[0]);
        }

        [Fact]
        public void About_ShowsChangeLog()
        {
            Assert.Contains("BikeGuard change log", new SiteClient().Get("Home/About").Body);
        }

        [Fact]
        public void RemindPass_ReportsUnknownUserAndMailsNewPassword()
        {
            var client = new SiteClient();
            // An unknown user name gets the not-a-user text and no mail.
            Assert.Contains(ViewRes.Texts.LogonFailNotUser, client.Post("Home/RemindPass", "UserName", "nobody").Body);

            var name = CreateUser();
            // The listener is opened before the request so the site's mail has somewhere to go; it
            // is closed at the end of the block.
            using (var smtp = new SmtpListener(2525))
            {
                var res = client.Post("Home/RemindPass", "UserName", name);
                Assert.EndsWith("/Home/RemindPassSuccess", res.Location);
                Assert.Contains(ViewRes.Texts.RemindPassConfirmInfo, client.Get("Home/RemindPassSuccess").Body);

                // the password stays until the request is confirmed from the mailed link
                var mail = smtp.WaitForMessage();
                Assert.Contains("RCPT TO:<" + name + "@example.cz>", mail);
                // A forged token still redirects, and the log-on with the old password that
                // follows proves nothing was changed.
                Assert.Equal(302, client.Post("Home/RemindPass", "UserName", name, "token", "forged").Status);
                new SiteClient().LogOn(name, "Strong#Pass1");
                // The link is the run of non-space characters after the site URL in the decoded
                // body, and the relative path is passed to Get.
                var link = Regex.Match(MailBody(mail), Regex.Escape(SiteFixture.Url) + @"(\S+)").Groups[1].Value;
                // The token is read from the hidden field of the confirmation page and
                // HTML-decoded before posting, because attribute values carry encoded characters.
                var token = Regex.Match(client.Get(link).Body, "name=\"token\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
                // Clearing the list makes WaitForMessage wait for the password mail instead of
                // returning the link mail at once.
                smtp.Messages.Clear();
                client.Post("Home/RemindPass", "UserName", name, "token", WebUtility.HtmlDecode(token));
                Assert.Contains(string.Format(ViewRes.Texts.SendRemindPassSuccessInfoToUser, name + "@example.cz"), client.Get("Home/RemindPassSuccess").Body);

                mail = smtp.WaitForMessage();
                // the text ends with a full stop, which generated passwords never hold
                var password = Regex.Match(MailBody(mail), @"Password: ([^\s.]+)").Groups[1].Value;
                // Logging on with the mailed password proves the site stored it.
                new SiteClient().LogOn(name, password);
            }
        }

        /// <summary>
        /// Splits the headers from the body at the first blank line; SmtpListener joins lines with
        /// "\n". A base64 body is joined into one line and decoded as UTF-8. A quoted-printable
        /// body has its "=\n" soft breaks removed and each "=XX" hex pair turned into one
        /// character, so "=3D" becomes "=". Any other body is returned as it stands.
        /// </summary>
        private static string MailBody(string mail)
        {
            var body = mail.Substring(mail.IndexOf("\n\n", StringComparison.Ordinal) + 2);
            if (mail.Contains("Content-Transfer-Encoding: base64"))
                return Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", "")));
            if (mail.Contains("Content-Transfer-Encoding: quoted-printable"))
                return Regex.Replace(body.Replace("=\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            return body;
        }

        [Fact]
        public void LogOff_EndsTheSession()
        {
            var client = new SiteClient().LogOn();
            // LogOff redirects to the root, and the dashboard redirecting to the root afterwards
            // shows the session has ended.
            Assert.Equal("/", client.Get("Home/LogOff").Location);
            Assert.Equal("/", client.Get("Home/Dashboard").Location);
        }

        [Fact]
        public void AccountsLogOn_ShowsLogOnForm()
        {
            Assert.Contains("action=\"/Home/LogOn\"", new SiteClient().Get("Accounts/LogOn").Body);
        }

        [Fact]
        public void Users_ListsJsonPagedAndFilteredForAdminsOnly()
        {
            var name = CreateUser();
            var admin = new SiteClient().LogOn();
            Assert.Contains("id=\"users\"", admin.Get("Accounts/Users").Body);

            // Start and Length page the JSON and SpeedFiltr filters it. One row sorted ascending
            // by user name holds only "admin", so the new user is absent.
            var json = admin.Post("Accounts/Users", "Start", "0", "Length", "1", "Order", "UserName", "OrderDir", "asc", "SpeedFiltr", "").Body;
            Assert.Contains("\"UserName\":\"admin\"", json);
            Assert.DoesNotContain(name, json);
            json = admin.Post("Accounts/Users", "Start", "0", "Length", "10", "Order", "UserName", "OrderDir", "asc", "SpeedFiltr", name).Body;
            // Filtering by the user's unique name leaves exactly one record in the total.
            Assert.Contains("\"recordsTotal\":1", json);
            Assert.Contains(name + "@example.cz", json);

            var user = new SiteClient().LogOn(name, "Strong#Pass1");
            // A non-admin is redirected to the root with the page as returnUrl, and the JSON POST
            // is refused with a 302 as well.
            Assert.Equal("/?returnUrl=%2FAccounts%2FUsers", user.Get("Accounts/Users").Location);
            Assert.Equal(302, user.Post("Accounts/Users", "Start", "0", "Length", "10").Status);
        }

        [Fact]
        public void Edit_CreatesUserAndRefusesWeakPasswordAndDuplicateName()
        {
            var name = CreateUser();
            var admin = new SiteClient().LogOn();

            // A weak password renders the form again with status 200 and the weak-password text.
            var weak = admin.Post("Accounts/Edit", "ID", "0", "UserName", "weak" + name, "Name", "A", "Surname", "B", "Email", "weak" + name + "@example.cz", "Password", "abc");
            Assert.Equal(200, weak.Status);
            Assert.Contains(ViewRes.Texts.PasswordWeak, weak.Body);

            var duplicate = admin.Post("Accounts/Edit", "ID", "0", "UserName", name, "Name", "A", "Surname", "B", "Email", "other" + name + "@example.cz", "Password", "Strong#Pass1");
            Assert.Contains(ViewRes.Texts.err_username_exists, duplicate.Body);
            // The user's ID is taken from the filtered JSON and turned into "Accounts/Edit/{ID}"
            // by Insert, and the edit form must show the user name.
            Assert.Contains("value=\"" + name + "\"", admin.Get(Regex.Match(admin.Post("Accounts/Users", "Start", "0", "Length", "10", "SpeedFiltr", name).Body, "\"ID\":(\\d+)").Groups[1].Value.Insert(0, "Accounts/Edit/")).Body);
        }

        [Fact]
        public void Profile_SavesAndChangePasswordChecksOldPassword()
        {
            var name = CreateUser();
            var client = new SiteClient().LogOn(name, "Strong#Pass1");

            // Saving redirects to the profile, which then shows the success text and the full name
            // as surname then name.
            var saved = client.Post("Accounts/Profile", "Name", "Karel", "Surname", "Novak", "Email", name + "@example.cz");
            Assert.EndsWith("/Accounts/Profile", saved.Location);
            var profile = client.Get("Accounts/Profile").Body;
            Assert.Contains(ViewRes.Texts.ProfileSaveSuccess, profile);
            Assert.Contains("Novak Karel", profile);

            // A wrong old password shows the old-password error. The correct one leaves no
            // validation summary, and the log-on that follows proves the new password was stored.
            Assert.Contains(ViewRes.Texts.err_validate_oldpassword, client.Post("Accounts/ChangePassword", "OldPassword", "bad", "Password", "Other#Pass2").Body);
            Assert.DoesNotContain("validation-summary-errors", client.Post("Accounts/ChangePassword", "OldPassword", "Strong#Pass1", "Password", "Other#Pass2").Body);
            new SiteClient().LogOn(name, "Other#Pass2");
        }

        [Fact]
        public void CheckPasswordStrenght_ScoresForLoggedUserOnly()
        {
            // An anonymous caller gets a JSON error instead of a score.
            Assert.Contains("\"error\":true", new SiteClient().Post("Accounts/CheckPasswordStrenght", "pw", "abc").Body);
            var json = new SiteClient().LogOn().Post("Accounts/CheckPasswordStrenght", "pw", "Abcdefgh1").Body;
            Assert.Contains("\"isOk\":true", json);
            Assert.Contains(ViewRes.Texts.PwStrong, json);
        }

        [Fact]
        public void Service_ServesScriptsAndLogo()
        {
            var client = new SiteClient();
            var setting = client.Get("Service/SettingJS");
            // The script carries the site's base URL.
            Assert.Contains("window.configJS = {\"url\":\"http://127.0.0.1:18080/\"", setting.Body);
            // Sending back the Last-Modified value as If-Modified-Since gives 304 Not Modified.
            Assert.Equal(304, client.Get("Service/SettingJS", setting.LastModified).Status);
            var translate = client.Get("Service/Translate");
            Assert.Contains("\"btn_cancel\":\"Cancel\"", translate.Body);
            Assert.Equal(304, client.Get("Service/Translate", translate.LastModified).Status);
            Assert.Contains("users-filter", client.Get("Service/JS/app").Body);
            var logo = client.Get("Service/AppLogo");
            Assert.Equal("image/png", logo.ContentType);
        }
    }
}
