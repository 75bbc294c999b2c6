/*
 * Generates client-side JavaScript and static assets: a configuration object (window.configJS), a
 * translation table (window.txt), script files from ~/Scripts, and the application logo. SettingJS
 * and Translate use Helper.GetAppDate() as their Last-Modified value. JS uses the file's write
 * time instead. Each answers 304 with an empty body when the browser's If-Modified-Since header
 * equals that value in RFC 1123 ("r") form. Every generated script is UTF-8 text of the form
 * "window.name = <json>;".
 */
using System;
using BikeGuard.Core;
using System.Collections.Generic;
using System.Web.Mvc;
using System.IO;
using System.Text;
using System.Web;
using System.Globalization;
using System.Web.Script.Serialization;

namespace BikeGuard.Controllers
{
    public class ServiceController : BaseController
    {
        /// <summary>
        /// Static so that it is shared across controller instances; it stops concurrent requests
        /// from writing setting.js at the same moment.
        /// </summary>
        private static readonly object settingFileLock = new object();

        public FileResult SettingJS()
        {
            var d = Server.MapPath("~/App_Data/setting.js");
            // This is an exact string comparison against the same "r"-formatted date later sent as
            // Last-Modified. A browser echoing that header gets 304, while any other date or
            // format gets the full script.
            if (!string.IsNullOrEmpty(Request.Headers["If-Modified-Since"]) && Request.Headers["If-Modified-Since"] == Helper.GetAppDate().ToString("r"))
            {
                Response.StatusCode = 304;
                Response.StatusDescription = "Not Modified";
                return File(new byte[0], "application/x-javascript", Path.GetFileName(d));
            }
            // "url" is the absolute address of Home/Index, "currency" is the symbol of the current
            // culture, and "lang" is the configured language.
            var cfg = new Dictionary<string, object>()
            {
                {"url", Url.Action("Index", "Home", null, Request.Url.Scheme)},
                {"currency", NumberFormatInfo.CurrentInfo.CurrencySymbol},
                {"lang", Helper.Settings.Language},
            };
            var json = new JavaScriptSerializer();
            var settStr = "window.configJS = " + json.Serialize(cfg) + ";";
            var buff = new UTF8Encoding().GetBytes(settStr);
            // The file is rewritten on every non-304 request, and the same bytes are returned in
            // the response.
            lock (settingFileLock)
                System.IO.File.WriteAllBytes(d, buff);
            Response.Cache.SetCacheability(HttpCacheability.Public);
            Response.Cache.SetLastModified(Helper.GetAppDate());
            return File(buff, "application/x-javascript", Path.GetFileName(d));
        }

        [HttpGet]
        public FileResult Translate()
        {
            if (!string.IsNullOrEmpty(Request.Headers["If-Modified-Since"]) && Request.Headers["If-Modified-Since"] == Helper.GetAppDate().ToString("r"))
            {
                Response.StatusCode = 304;
                Response.StatusDescription = "Not Modified";
                return File(new byte[0], "application/x-javascript", "translate.js");
            }

            // Each key is looked up in ViewRes.Texts. A missing or empty text becomes "[:key:]",
            // so "btn_ok" with no translation shows as "[:btn_ok:]". Dictionary.Add throws on a
            // repeated key, so names must stay unique within each array.
            var translateArr = new[]
            {
                "btn_load_data",
                "btn_ok",
                "btn_cancel",
                "btn_close",
                "btn_yes",
                "btn_no",
                "btn_refresh",
                "btn_delete",
                "appName",
                "error",
                "alert",
                "question",
                "all",
                "wait_please",
				"save_ok",
                "delete_question",
                "validate_required_msg",
                "validate_bad_format",
                "send_central_ok",
                "UnsupportedBrowser",
                "MinBrowserVersions",
            };

            var dict = new Dictionary<string, object>();
            foreach (var t in translateArr)
            {
                var s = ViewRes.Texts.ResourceManager.GetString(t);
                if (string.IsNullOrEmpty(s))
                    s = "[:" + t + ":]";
                dict.Add(t, s);
            }

            // DataTables texts are nested under "dataTable", and paging texts under
            // "dataTable.oPaginate", so the client reads them as
            // window.txt.dataTable.oPaginate.sNext.
            var dataTables = new[]
            {
                "sProcessing",
                "sLengthMenu",
                "sZeroRecords",
                "sInfo",
                "sInfoEmpty",
                "sInfoFiltered",
                "sSearch"
            };
            var dictDT = new Dictionary<string, object>();
            foreach (var t in dataTables)
            {
                var s = ViewRes.Texts.ResourceManager.GetString(t);
                if (string.IsNullOrEmpty(s))
                    s = "[:" + t + ":]";
                dictDT.Add(t, s);
            }

            var pagingArr = new[]
            {
                "sFirst",
                "sPrevious",
                "sNext",
                "sLast"
            };
            var dictPaging = new Dictionary<string, object>();
            foreach (var t in pagingArr)
            {
                var s = ViewRes.Texts.ResourceManager.GetString(t);
                if (string.IsNullOrEmpty(s))
                    s = "[:" + t + ":]";
                dictPaging.Add(t, s);
            }

            dictDT.Add("oPaginate", dictPaging);

            dict.Add("dataTable", dictDT);

            var json = new JavaScriptSerializer();

            var tranText = "window.txt = " + json.Serialize(dict) + ";";

            var buff = new UTF8Encoding().GetBytes(tranText);

            Response.Cache.SetCacheability(HttpCacheability.Public);
            Response.Cache.SetLastModified(Helper.GetAppDate());

            return File(buff, "application/x-javascript", "translate.js");
        }

        public FileResult JS(string id)
        {
            // An underscore in id stands for a folder separator: "app_main" maps to
            // ~/Scripts/app/main.js.
            var fn = Server.MapPath("~/Scripts/" + id.Replace('_', '/')) + ".js";
            if (!System.IO.File.Exists(fn))
            {
                // The fallback applies only to ids containing ".coffee" or "js.map". Such an id is
                // matched as an exact file name across all subfolders of ~/Scripts, and it must
                // match exactly one file or the request gets a 404.
                if (!id.ToLower().Contains(".coffee") && !id.ToLower().Contains("js.map"))
                    throw new HttpException(404, "Javascript MAP not found!");
                var t = Directory.GetFiles(Server.MapPath("~/Scripts/"), id, SearchOption.AllDirectories);
                if (t.Length != 1)
                    throw new HttpException(404, "Javascript not found!");
                fn = t[0];
            }

            // The file's UTC write time drives caching, so editing a script invalidates the
            // browser's copy.
            if (!string.IsNullOrEmpty(Request.Headers["If-Modified-Since"]) && Request.Headers["If-Modified-Since"] == System.IO.File.GetLastWriteTimeUtc(fn).ToString("r"))
            {
                Response.StatusCode = 304;
                Response.StatusDescription = "Not Modified";
                return File(new byte[0], "application/x-javascript", Path.GetFileName(fn));
            }
            
            Response.Cache.SetCacheability(HttpCacheability.Public);
            Response.Cache.SetLastModified(System.IO.File.GetLastWriteTimeUtc(fn));
            return File(fn, "application/x-javascript", Path.GetFileName(fn));
        }

        public FileResult AppLogo()
        {

            // The logo is chosen in order: a custom App_Data/logo-app.jpg, then odznak.png, then a
            // localized JPEG whose name comes from the AppLogoFileName resource.
            if (System.IO.File.Exists(Server.MapPath("~/App_Data/logo-app.jpg")))
                return File(Server.MapPath("~/App_Data/logo-app.jpg"), "image/jpeg");

            var pngFn = Server.MapPath("~/Content/images/odznak.png");
            if (System.IO.File.Exists(pngFn))
                return File(pngFn, "image/png");

            return File(Server.MapPath("~/Content/images/" + ViewRes.Texts.AppLogoFileName + ".jpg"), "image/jpeg");
        }
    }
}
