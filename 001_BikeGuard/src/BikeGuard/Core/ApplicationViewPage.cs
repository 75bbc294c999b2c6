/*
 * Every Razor view built on this page type gets ViewBag.PageName set to the current route's
 * controller and action, joined as "controller/action", before the base page initialization runs.
 */
using System.Web;
using System.Web.Mvc;

namespace BikeGuard.Core
{
    public abstract class ApplicationViewPage<T> : WebViewPage<T>
    {
        protected override void InitializePage()
        {
            SetViewBagDefaultProperties();
            base.InitializePage();
        }

        private void SetViewBagDefaultProperties()
        {
            string viewControllerName = ViewContext.Controller.ValueProvider.GetValue("controller").RawValue + "/" + ViewContext.Controller.ValueProvider.GetValue("action").RawValue;
            ViewBag.PageName = viewControllerName;
        }
    }
}
