/*
 * Master page for the administration pages. On every load it requires an "admin" session value and
 * otherwise sends the visitor to /admin. Its close button reloads the current URL without the
 * query string, and log-out clears the admin session before returning to /admin. Failures in each
 * handler go to the shared exception handler and then to /error.
 */
using System;
using System.Web;
using System.Reflection;
using framework_library;
using framework_business;

public partial class Administration : System.Web.UI.MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The one-argument Redirect ends the request by throwing ThreadAbortException, so the
            // catch below rethrows it rather than logging it as an error.
            if (!utils.verifySession("admin"))
                Response.Redirect("/admin");
        }
        catch (System.Threading.ThreadAbortException) { throw; }
        catch (Exception ex)
        {
            exception.HandleException("Master:",
                              MethodInfo.GetCurrentMethod().Name,
                              ex.Message,
                              Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnSearch_Click(object sender, EventArgs e)
    { }
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            // Everything before the first '?' is kept, so "/admin/list.aspx?id=4" reloads as
            // "/admin/list.aspx". Passing false lets the request finish instead of aborting.
            Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0], false);
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:",
                              MethodInfo.GetCurrentMethod().Name,
                              ex.Message,
                              Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkLogOut_Click(object sender, EventArgs e)
    {
        try
        {
            // The session no longer holds the admin user that Page_Load checks for.
            Session["admin"] = null;
            Response.Redirect("/admin", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:",
                              MethodInfo.GetCurrentMethod().Name,
                              ex.Message,
                              Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
