using System;
using System.Linq;
using System.Web;
using System.Web.Routing;
using framework_library;

namespace framework_business
{
    /// <summary>
    /// request-level helpers: route data and the admin's page permissions
    /// </summary>
    public static partial class handler
    {
        /// <summary>the value of a route key, "" when the route has none</summary>
        public static string GetRoutedData(string key)
        {
            RequestContext request = HttpContext.Current.Request.RequestContext;
            object value = null;
            if (request != null && request.RouteData != null)
                request.RouteData.Values.TryGetValue(key, out value);
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// the setup admin (recId -1) may open every admin page, another admin the pages of the modules in its list; Admin.aspx always
        /// </summary>
        public static bool ValidatePermission(string appRelativeVirtualPath)
        {
            if (!utils.verifySession("admin")) return false;
            oUser user = (oUser)HttpContext.Current.Session["admin"];
            string page = VirtualPathUtility.GetFileName(appRelativeVirtualPath);
            if (user.recId == -1 || page.Equals("Admin.aspx", StringComparison.OrdinalIgnoreCase)) return true;

            foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "isActive", "1", "", "pal_", false))
            {
                bool allowed = (user.modules ?? "").Split(',').Any(id => id.Trim() == module.recId.ToString());
                if (allowed && page.Equals(module.path, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>an active canvas; a restricted one only for a signed-in user whose type is in its list</summary>
        public static bool validateCanvas(oCanvas canvas)
        {
            if (!canvas.isActive) return false;
            if (!canvas.isRestricted) return true;
            if (!utils.verifySession("user")) return false;
            oUser user = (oUser)HttpContext.Current.Session["user"];
            return canvas.userTypes.Split(',').Any(t => t.Trim() == user.userType.ToString());
        }
    }
}
