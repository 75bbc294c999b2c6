using System.Web.Mvc;

namespace BikeGuard.Core
{
    /// <summary>
    /// Odpoved pro dotazy typu ajax
    /// </summary>
    public class ResponseAjax : IResponseAjax
    {
        /// <summary>
        /// false, pokud vporadku, true pro problem
        /// </summary>
        public bool error { get; set; }
        /// <summary>
        /// chybova zprava pro uzivatele
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// seznam vsech validacnich chyb
        /// </summary>
        public string[] allErrors { get; set; }
        /// <summary>
        /// data odeslana zpet
        /// </summary>
        public object data { get; set; }

        /// <summary>
        /// Vrati JsonRequest reprezentujici tento objekt
        /// </summary>
        public JsonResult GetJson()
        {
            return new JsonResult() { Data = this, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }
}
