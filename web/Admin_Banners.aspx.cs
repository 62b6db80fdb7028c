/*
 * Guards the banner admin page hosting banners1. A request passes only when the "admin" session
 * check succeeds and handler.ValidatePermission accepts the page's app-relative path; otherwise it
 * is redirected to /admin or Admin.aspx. Other exceptions are logged and the user sent to /error.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_library;
using framework_business;
using System.Web.SessionState;
using System.Reflection;

public partial class Admin_Banners : System.Web.UI.Page, IRequiresSessionState
{
    protected controls_admin_banners banners1;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("admin"))
            {
                // Throws ThreadAbortException to end the request; the catch that rethrows it keeps
                // this out of the error log.
                Response.Redirect("/admin");
                return;
            }
            else
            {

                // The argument is the app-relative path, such as "~/Admin_Banners.aspx", so moving
                // or renaming the page changes what is checked.
                if (!handler.ValidatePermission(Page.AppRelativeVirtualPath))
                {
                    Response.Redirect("Admin.aspx");
                }
            }
        }
        catch (System.Threading.ThreadAbortException) { throw; }
        catch (Exception ex)
        {
            exception.HandleException("Admin_Banners:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
            return;
        }
    }

    /// <summary>
    /// Gets the default profile.
    /// </summary>
    /// <value>The profile.</value>
    protected new System.Web.Profile.DefaultProfile Profile
    { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
    /// <summary>
    /// Gets the global application.
    /// </summary>
    /// <value>The application instance.</value>
    protected new ASP.global_asax ApplicationInstance
    { get { return (ASP.global_asax)Context.ApplicationInstance; } }
}
