/*
 * Gives MVC controllers a shared error funnel and an empty-body file result. ExecuteSafe runs an
 * action and turns validation or other exceptions into ModelState errors with a false return, but
 * lets ExceptionPermissionDenied escape. SecureController's OnException then catches that
 * exception and redirects to Home/Index with the current URL as returnUrl. The File override swaps
 * in EmptyFileResult for zero-length content so that nothing is written to the response.
 */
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
                // Rethrown so the controller's OnException (see SecureController) can turn it into
                // a redirect instead of a form error.
                throw;
            }
            catch (ExceptionValidate e)
            {
                Log.WriteInfo(e.Message);
                // Only a message-only ExceptionValidate adds its text here; one built from a
                // ModelStateDictionary is logged and the method just returns false.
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

        /// <summary>
        /// An empty file (the 304 answers) is written as no body: Mono's response stream refuses an empty buffer
        /// </summary>
        protected override FileContentResult File(byte[] fileContents, string contentType, string fileDownloadName)
        {
            if (fileContents.Length == 0)
                return new EmptyFileResult(contentType) { FileDownloadName = fileDownloadName };
            return base.File(fileContents, contentType, fileDownloadName);
        }

        private class EmptyFileResult : FileContentResult
        {
            public EmptyFileResult(string contentType)
                : base(new byte[0], contentType)
            {
            }

            /// <summary>
            /// Writes nothing, so the response carries headers only.
            /// </summary>
            protected override void WriteFile(System.Web.HttpResponseBase response)
            {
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
                // Request.RawUrl keeps both path and query, so the user can come back to the same
                // page afterwards.
                filterContext.Result = RedirectToAction("Index", "Home", new { returnUrl = Request.RawUrl });
                // Marking it handled stops the default error handling from also acting on it.
                filterContext.ExceptionHandled = true;
                return;
            }
            base.OnException(filterContext);
        }
    }
}
