/*
 * Guards the canvas admin page hosting canvas1. Page_Load redirects to /admin when the "admin"
 * session check fails, and to Admin.aspx when handler.ValidatePermission rejects the page's
 * app-relative path.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_library;
using framework_business;
using System.Web.SessionState;

public partial class Admin_Canvas : System.Web.UI.Page, IRequiresSessionState
{
    protected controls_admin_canvas canvas1;

    protected void Page_Load(object sender, EventArgs e)
    {
        // With no try block here, an exception from either check goes to ASP.NET's own error
        // handling rather than to /error.
        if (!utils.verifySession("admin"))
        {
            Response.Redirect("/admin");
            return;
        }
        else
        {
            //check permission / urls
            if (!handler.ValidatePermission(Page.AppRelativeVirtualPath))
            {
                // Relative URL, so it resolves against this page's folder.
                Response.Redirect("Admin.aspx");
            }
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
