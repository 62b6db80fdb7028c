using System;
using System.Web;

namespace framework_library
{
    /// <summary>
    /// general helpers of the site
    /// </summary>
    public static partial class utils
    {
        /* session ------------------------ */
        public static bool verifySession(string key)
        {
            HttpContext context = HttpContext.Current;
            return context != null && context.Session != null && context.Session[key] != null;
        }

        public static void disposeSession(string key)
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null)
                context.Session.Remove(key);
        }
    }
}
