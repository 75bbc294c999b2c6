using System;
using System.Web.Mvc;
using BikeGuard.Core;

namespace BikeGuard.Controllers
{
    public class BaseController : Controller
    {
        /// <summary>
        /// Provede akci; chyby prevede na chyby ModelState a vrati false
        /// </summary>
        protected bool ExecuteSafe(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (ExceptionPermissionDenied)
            {
                throw;
            }
            catch (ExceptionValidate e)
            {
                Log.WriteInfo(e.Message);
                if (e.ModelState == null)
                    ModelState.AddModelError("", e.Message);
                return false;
            }
            catch (Exception e)
            {
                Log.WriteError(e, e.Message);
                ModelState.AddModelError("", e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Controller pro prihlasene uzivatele: odepreny pristup presmeruje na prihlaseni
    /// </summary>
    public class SecureController : BaseController
    {
        protected override void OnException(ExceptionContext filterContext)
        {
            if (filterContext.Exception is ExceptionPermissionDenied)
            {
                filterContext.Result = RedirectToAction("Index", "Home", new { returnUrl = Request.RawUrl });
                filterContext.ExceptionHandled = true;
                return;
            }
            base.OnException(filterContext);
        }
    }
}
