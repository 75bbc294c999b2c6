/*
 * Two exception types: ExceptionValidate for user input errors, built either from a single message
 * or from a whole ModelStateDictionary, and ExceptionPermissionDenied, whose message is the
 * localized err_permission_denied text.
 */
using System;
using System.Linq;
using System.Web.Mvc;

namespace BikeGuard.Core
{
    /// <summary>
    /// Chyba validace dat zadanych uzivatelem
    /// </summary>
    public class ExceptionValidate : Exception
    {
        public ModelStateDictionary ModelState { get; private set; }

        public ExceptionValidate(string message)
            : base(message)
        {
        }

        public ExceptionValidate(ModelStateDictionary modelState)
            : base(string.Join("\r\n", modelState.Values.SelectMany(p => p.Errors).Select(p => p.ErrorMessage)))
        {
            ModelState = modelState;
        }
    }

    public class ExceptionPermissionDenied : Exception
    {
        public ExceptionPermissionDenied()
            : base(ViewRes.Texts.err_permission_denied)
        {
        }
    }
}
