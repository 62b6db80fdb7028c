using System;
using System.IO;
using System.Text.RegularExpressions;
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

        /* text and folders ------------------------ */
        /// <summary>the text with only letters, digits and spaces left</summary>
        public static string stripCharacters(string text)
        {
            return Regex.Replace(text ?? "", "[^A-Za-z0-9 ]", "");
        }

        /// <summary>makes sure a folder exists</summary>
        public static bool validateFolder(string path)
        {
            Directory.CreateDirectory(path);
            return Directory.Exists(path);
        }
    }
}
