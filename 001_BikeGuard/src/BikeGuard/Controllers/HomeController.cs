/*
 * Serves the sign-in side of the site: the landing page, the dashboard, log on and log off, and a
 * two-step password reminder. Index and Dashboard send the visitor to whichever page fits their
 * current login state. A POST to LogOn checks the credentials, sets a forms-authentication cookie
 * and redirects. RemindPass first mails a link that carries the user's RemindToken. A later POST
 * with that same token replaces the password and mails the new one. Its outcome message travels
 * through TempData to RemindPassSuccess, which shows it once.
 */
using System;
using System.Resources;
using System.Web.Mvc;
using System.Web.Security;
using BikeGuard.Core;
using BikeGuard.Core.Security;
using BikeGuard.Models;
using System.Net.Mail;

namespace BikeGuard.Controllers
{
    public class HomeController : BaseController
    {
        /// <summary>
        /// Mailer and PassGenerator are supplied through the constructor and are used only by the
        /// reminder POST.
        /// </summary>
        protected IMailer Mailer { get; }
        public IPasswordGenerator PassGenerator { get; }

        public HomeController(IMailer mailer, IPasswordGenerator passGenerator)
        {
            Mailer = mailer;
            PassGenerator = passGenerator;
        }

        public ActionResult Index()
        {
            // Index and Dashboard redirect to each other by login state, so a signed-in user never
            // sees the login form and an anonymous one never sees the dashboard.
            if (Helper.User.IsLogged)
                return RedirectToAction("Dashboard");
            return View();
        }

        public ActionResult Dashboard()
        {
            if (!Helper.User.IsLogged)
                return RedirectToAction("Index");
            return View(new Dashboard());
        }

        public ActionResult About()
        {
            ViewBag.ChangeLog = Helper.LoadChangeLog();
            return View();
        }

        /// <summary>
        /// The login form lives on Index, so a plain GET of LogOn just goes there.
        /// </summary>
        public ActionResult LogOn()
        {
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult LogOn(User model, string returnUrl)
        {
            if (ModelState.IsValid)
            {
                if (model.LogOn())
                {
                    // The cookie is keyed by FullName and is not persistent (false), so it lasts
                    // only for the browser session.
                    FormsAuthentication.SetAuthCookie(model.FullName, false);
                    Log.LogToDb(ELogLevel.INFO, ViewRes.Texts.LoggedUser + ": " + model.FullName, Log.EventTypes.Account);

                    // IsLocalUrl alone is not relied on: "//" and "/\" prefixes can be read by
                    // browsers as a link to another host, and a bare "/" is too short. For
                    // example, "/Bikes/List" is followed, while "//x" or "/" fall through to the
                    // configured FirstPage.
                    if (Url.IsLocalUrl(returnUrl) && returnUrl.Length > 1 && returnUrl.StartsWith("/")
                        && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\")
                        )
                    {
                        return Redirect(returnUrl);
                    }

                    return Redirect("~/"+Setting.Instance.FirstPage);
                }

                ModelState.AddModelError("", ViewRes.Texts.LogonFail);
            }

            ViewBag.NoValid = true;
            // No LogOn view exists, so a failed attempt re-renders the Index view with the posted
            // model; NoValid lets that view show the failure.
            return View("~/Views/Home/Index.cshtml", model);
        }

        public ActionResult RemindPass()
        {
            if (Helper.User.IsLogged)
                return Redirect("~/");
            return View();
        }

        [HttpPost]
        public ActionResult RemindPass(string UserName, string token)
        {
            if (Helper.User.IsLogged)
                return Redirect("~/");
            
            var u = Core.Security.User.GetUser(UserName);

            ViewData["UserNotExists"] = u == null;

            if (u == null)
                return View();

            // nove heslo az z odkazu, ktery dostal uzivatel mailem
            var confirmed = token == u.RemindToken;
            // The confirmation body is the default. It holds an absolute link built with the
            // request scheme, carrying UserName and the stored RemindToken.
            var text = string.Format(ViewRes.Texts.RemindPass_ConfirmMailBody, UserName, Url.Action("RemindPass", "Home", new { UserName, token = u.RemindToken }, Request.Url.Scheme));
            if (confirmed)
            {
                // Only after confirmation is the password regenerated and the body replaced. The
                // log entry uses the same template but puts "******" where the password would be.
                var pass = PassGenerator.GetPassword();
                Models.Accounts.Users.UserEdit.ChangePassword(u.ID, pass, false);
                text = string.Format(ViewRes.Texts.RemindPass_MailBody, UserName, pass);
                Log.WriteInfo(string.Format(ViewRes.Texts.RemindPass_MailBody, UserName, "******"));
            }
            using (var m = new MailMessage())
            {
                // With no e-mail on the account, no To recipient is added, and the success message
                // below is the generic one that does not name an address.
                if(!string.IsNullOrEmpty(u.Email))
                    m.To.Add(u.Email);
                m.Subject = ViewRes.Texts.RemindPass + ": " + UserName;
                m.Body = text;
                Log.LogToDb(ELogLevel.INFO, ViewRes.Texts.SendRemindPassUser + ": " + UserName, Log.EventTypes.Account);
                try
                {
                    Mailer.SendMail(m);
                    if (!confirmed)
                        TempData["RemindPassResult"] = ViewRes.Texts.RemindPassConfirmInfo;
                    else if(string.IsNullOrEmpty(u.Email))
                        TempData["RemindPassResult"] = ViewRes.Texts.SendRemindPassSuccessInfo;
                    else
                        TempData["RemindPassResult"] = string.Format(ViewRes.Texts.SendRemindPassSuccessInfoToUser, u.Email);
                }
                catch (Exception e)
                {
                    // A send failure is logged with the exception text and reported to the user,
                    // but the flow still ends in the same redirect.
                    Log.LogToDb(ELogLevel.ERROR,  ViewRes.Texts.err_send_remin_pass, Log.EventTypes.Account, Log.ConvertExceptionToText(e));
                    TempData["RemindPassResult"] = ViewRes.Texts.SendRemindPassErrorInfo;
                }
            }

            // The redirect after POST keeps a browser refresh from resending the reminder mail.
            return RedirectToAction("RemindPassSuccess");
        }

        public ActionResult RemindPassSuccess()
        {
            // TempData is set only by the reminder POST, so opening this page directly sends the
            // visitor home.
            if (TempData["RemindPassResult"] == null)
                return Redirect("~/");

            ViewData["RemindPassResult"] = TempData["RemindPassResult"];
            return View();
        }

        public ActionResult LogOff()
        {
            // Both the forms cookie and the Helper.User state are cleared; clearing just one would
            // leave the user partly signed in.
            FormsAuthentication.SignOut();
            Helper.User.Logout();
            return RedirectToAction("Index", "Home");
        }
    }
}
