// Plain stand-in for the Wlniao "i" platform (the sign-in and tenant server): the tenant, its permissions,
// organs, accounts, enums and labels are read from the settings section "i" instead of the platform.
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Wlniao.i
{
    public class iCommon
    {
        internal IConfigurationSection section;

        public iCommon(IConfigurationSection section)
        {
            this.section = section;
        }

        public string GetLabel(string key, string defaultLabel)
        {
            return section["labels:" + key] ?? defaultLabel;
        }
    }

    public static class Organ
    {
        public static string GetFullName(iCommon icommon, string id)
        {
            return icommon.section["organs:" + id] ?? "";
        }
    }

    public static class Account
    {
        public static string GetName(iCommon icommon, string id)
        {
            return icommon.section["accounts:" + id] ?? "";
        }
    }

    public static class Enum
    {
        public static string GetName(iCommon icommon, string code)
        {
            return icommon.section["enums:" + code] ?? code;
        }
    }

    public class iController : Controller
    {
        private iCommon _icommon;

        protected iCommon icommon
        {
            get { return _icommon ??= new iCommon(HttpContext.RequestServices.GetRequiredService<IConfiguration>().GetSection("i")); }
        }

        protected string _wkey
        {
            get { return icommon.section["wkey"]; }
        }

        protected string method
        {
            get { return GetRequest("method"); }
        }

        protected string errorMsg
        {
            get { return ViewBag.errorMsg; }
            set { ViewBag.errorMsg = value; }
        }

        protected string GetRequest(string key, string defaultValue = "")
        {
            return GetRequestNoSecurity(key, defaultValue).Replace("<", "").Replace(">", "");
        }

        protected string GetRequestNoSecurity(string key, string defaultValue = "")
        {
            string value = Request.Query[key];
            if (value == null && Request.HasFormContentType)
            {
                value = Request.Form[key];
            }
            return value ?? defaultValue;
        }

        protected int GetRequestInt(string key)
        {
            return Convert.ToInt(GetRequest(key));
        }

        protected bool PermissionOrgan(string organs, string code)
        {
            return icommon.section.GetSection("permissions").GetChildren().Any(a => a.Value == code);
        }

        protected IActionResult NoPermission(bool page)
        {
            return StatusCode(403, new { message = "您没有权限进行此操作" });
        }

        protected IActionResult JsonStr(string json)
        {
            return Content(json, "application/json");
        }
    }
}
