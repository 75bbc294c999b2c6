/*
 * Handles account management in MVC: an admin list and editor for users, the signed-in user's
 * profile and password change, and a JSON password-strength check. Most actions first check
 * Helper.User's logged-in and admin flags and throw ExceptionPermissionDenied when they fail.
 * Write actions run their work inside ExecuteSafe, and its result picks between a redirect on
 * success and showing the view again. The injected IPasswordAdvisor gives passwords a score, which
 * is compared against Helper.Settings.PasswordStrength when a user is created and in the strength
 * check.
 */
using System;
using System.Collections.Generic;
using BikeGuard.Core;
using BikeGuard.Core.Security;
using BikeGuard.Models.Accounts;
using System.Web.Mvc;
using System.Web.Security;


namespace BikeGuard.Controllers
{
    public class AccountsController : SecureController
    {

        /// <summary>
        /// Set once by the constructor and used by both password-scoring paths below.
        /// </summary>
        public IPasswordAdvisor PassAdvisor { get; }

        public AccountsController(IPasswordAdvisor passAdvisor)
        {
            PassAdvisor = passAdvisor;
        }

        public ActionResult LogOn()
        {
            return View();
        }

        public ActionResult Users()
        {
            if (!Helper.User.IsLogged || !Helper.User.IsAdmin)
                throw new ExceptionPermissionDenied();
            
            var model = new Users();
            return View(model);
        }

        [HttpPost]
        public ActionResult Users(Users model)
        {
            if (!Helper.User.IsLogged || !Helper.User.IsAdmin)
                throw new ExceptionPermissionDenied();

            var data = new List<object>();
            foreach (var u in model.Data)
            {
                data.Add(new
                {
                    u.ID,
                    u.Fullname,
                    u.Active,
                    u.UserName,
                    u.IsAdmin,
                    u.IsAllowEdit,
                    u.Email,
                });
            }

            // Both draw and recordsTotal take CountData, and start echoes the requested
            // model.Start.
            return Json(new { error = false, data, draw = model.CountData, recordsTotal = model.CountData, start = model.Start });
        }

        public ActionResult Edit(int? id = null)
        {
            Users.UserEdit model = null;
            // If loading fails or permission is denied, the user is sent back to the Users list
            // instead of a blank editor.
            return ExecuteSafe(() =>
            {
                if (!Helper.User.IsLogged || !Helper.User.IsAdmin)
                    throw new ExceptionPermissionDenied();

                // With no id a blank UserEdit is made for a new user; with an id the existing user
                // is loaded.
                model = id.HasValue
                    ? Models.Accounts.Users.UserEdit.GetByID(id.Value)
                    : new Users.UserEdit();
                
            }) ? View(model) : ((ActionResult)RedirectToAction("Users"));
        }

        [HttpPost]
        public ActionResult Edit(Users.UserEdit model)
        {
            return ExecuteSafe(() =>
            {
                if (!Helper.User.IsLogged || !Helper.User.IsAdmin)
                    throw new ExceptionPermissionDenied();

                if (!ModelState.IsValid)
                    throw new ExceptionValidate(ModelState);
                
                // Only new users (ID 0) are checked, so edits to existing users skip it. For
                // example, with a setting of 3 and a score of 2, the save is refused and the
                // message adds the PasswordScore_3 text.
                if (model.ID == 0 && PassAdvisor.CheckStrength(model.Password) < Helper.Settings.PasswordStrength)
                    throw new ApplicationException(Helper.GetResource("PasswordWeak")+" ("+ Helper.GetResource("PasswordScore_"+ Helper.Settings.PasswordStrength.ToString()) + ")");

                model.Save();
            }) ? ((ActionResult)RedirectToAction("Users")) : View(model);
        }


        [HttpPost]
        public ActionResult ChangePassword(string OldPassword, string Password)
        {
            // Loaded before the block so the Profile view gets a model whether or not the change
            // succeeds; the result of ExecuteSafe is not used.
            var m = Models.Accounts.Users.Profile.Get();
            ExecuteSafe(() =>
            {
                if (!Helper.User.IsLogged)
                    throw new ExceptionPermissionDenied();

                // The old password is passed through GetCryptPassword and compared with the stored
                // Password value.
                if (Core.Security.User.GetCryptPassword(OldPassword) != m.Password)
                    throw new ApplicationException(ViewRes.Texts.err_validate_oldpassword);

                Models.Accounts.Users.UserEdit.ChangePassword(Helper.User.ID, Password);

            });
            return View("Profile", m);
        }

        public ActionResult Profile()
        {
            if (!Helper.User.IsLogged)
                throw new ExceptionPermissionDenied();


            var model = Models.Accounts.Users.Profile.Get();
            return View(model);
        }


        [HttpPost]
        public ActionResult Profile(Users.Profile model)
        {
            return ExecuteSafe(() =>
            {
                if (!Helper.User.IsLogged)
                    throw new ExceptionPermissionDenied();

                if (!ModelState.IsValid)
                    throw new ExceptionValidate(ModelState);

                model.Save();
                // After the save, the auth cookie is issued again, non-persistent, under
                // Helper.User.FullName.
                FormsAuthentication.SetAuthCookie(Helper.User.FullName, false);
                // Removed first because Add throws if the key is already present.
                TempData.Remove("SaveSuccess");
                TempData.Add("SaveSuccess", ViewRes.Texts.ProfileSaveSuccess);


            }) ? ((ActionResult)RedirectToAction("Profile")) : View(model);

        }

        [HttpPost]
        public JsonResult CheckPasswordStrenght(string pw)
        {
            // Errors, including denied permission, come back as JSON with error true and the
            // message, not as exceptions.
            try
            {
                if (!Helper.User.IsLogged)
                    throw new ExceptionPermissionDenied();

                var score = PassAdvisor.CheckStrength(pw);
                var res = new
                {
                    error = false,
                    score,
                    isOk = score >= Helper.Settings.PasswordStrength,
                    txt = Helper.GetResource("Pw" + score.ToString()),
                };
                return Json(res);
            }
            catch (Exception e)
            {
                return Json(new
                {
                    error = true,
                    msg = e.Message,
                });
            }

           
        }

    }

}
