/*
 * Appends a tab-separated line of time, source, method, message and user to error.log. It falls
 * back to the application's base directory when no hosting path exists, and swallows any failure
 * while logging.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace framework_library
{
    /// <summary>
    /// writes one line a handled error to App_Data/error.log
    /// </summary>
    public static class exception
    {
        public static void HandleException(string source, string method, string message, object user)
        {
            try
            {
                string folder = HostingEnvironment.MapPath("~/App_Data") ?? AppDomain.CurrentDomain.BaseDirectory;
                Directory.CreateDirectory(folder);
                // A user object with an email property is logged by that value; anything else,
                // such as a plain string, by its string form.
                PropertyInfo email = user == null ? null : user.GetType().GetProperty("email");
                string who = email != null ? Convert.ToString(email.GetValue(user, null)) : Convert.ToString(user);
                File.AppendAllText(Path.Combine(folder, "error.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + source + "\t" + method + "\t" + message + "\t" + who + Environment.NewLine);
            }
            catch (Exception) { }
        }
    }
}
