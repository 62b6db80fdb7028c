/*
 * Renders the public site's menu and a cart count. Page_Load binds the active, visible canvases in
 * sequence order only on the first request. The count is recomputed in Page_PreRender on every
 * request, after the page's event handlers have run. Errors in either are logged against the
 * session's user and redirect to /error.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// the public site's menu: the visible canvases in their sequence, and the cart with its item count
/// </summary>
public class controls_module_navigation : System.Web.UI.UserControl, IControlBase
{
    protected Repeater rptNavigation;
    protected Label lblCartCount;

    private void BindNavigation()
    {
        rptNavigation.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "isActive,isVisible", "1,1", "sequence", "pal_", false);
        rptNavigation.DataBind();
    }

    private void BindCartCount()
    {
        int count = 0;
        // With no user in the session, the count stays 0.
        if (utils.verifySession("user"))
        {
            oUser user = (oUser)Session["user"];
            // Counts item quantities, not lines, across every unsent order of the user; e.g. two
            // items with qty 2 and 3 show 5.
            foreach (oOrder order in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "userId,orderSent", user.recId + ",0", "", "pal_", false))
                foreach (oOrderItems item in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "orderId", order.recId.ToString(), "", "pal_", false))
                    count += item.qty;
        }
        lblCartCount.Text = count.ToString();
    }

    /// <summary>
    /// Public so the page can refresh the count itself; it rebinds only the count, not the menu.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            BindCartCount();
        }
        catch (Exception ex)
        {
            exception.HandleException("navigation:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>the count is taken after the page's events, so that it shows what the cart holds after each request</summary>
    protected void Page_PreRender(object sender, EventArgs e)
    {
        ReloadControl();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
                BindNavigation();
        }
        catch (Exception ex)
        {
            exception.HandleException("navigation:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
