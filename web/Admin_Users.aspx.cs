/*
 * Gates the users admin page: without an admin session the request goes to /admin, without
 * permission for this page to Admin.aspx, and any other failure is logged and sent to /error.
 */
using System;
using System.Reflection;
using System.Web.UI;
using framework_business;
using framework_library;

public partial class Admin_Users : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Redirect ends the response by throwing ThreadAbortException, which the first catch
            // rethrows so it is not logged as an error.
            if (!utils.verifySession("admin"))
                Response.Redirect("/admin");
            else if (!handler.ValidatePermission(Page.AppRelativeVirtualPath))
                Response.Redirect("Admin.aspx");
        }
        catch (System.Threading.ThreadAbortException) { throw; }
        catch (Exception ex)
        {
            exception.HandleException("Admin_Users:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }//try
    }//method   
}//class
