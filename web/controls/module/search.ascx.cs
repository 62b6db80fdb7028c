/*
 * Searches page content and products for one keyword, binds each result list to its own repeater
 * with a count label, and shows an HTML-encoded heading naming the keyword. The keyword comes from
 * Session["search"] on a first, non-postback load, or from the text box when the button is
 * clicked. Each entry point logs failures through exception.HandleException and redirects to
 * /error.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Collections;
using framework_business;
using framework_library;

public partial class controls_module_search : System.Web.UI.UserControl
{
    protected System.Web.UI.WebControls.Label lblSearchResults;
    protected System.Web.UI.WebControls.TextBox txbSearch;
    protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
    protected System.Web.UI.WebControls.Button btnSearch;
    protected System.Web.UI.WebControls.Label lblPageCount;
    protected System.Web.UI.WebControls.Label lblProductCount;
    protected System.Web.UI.WebControls.Repeater rptPageResults;
    protected System.Web.UI.WebControls.Repeater rptProductResults;
    protected System.Web.UI.UpdatePanel upSearch;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; } // get user profile
    }

    #region misc properties
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; } // class for global application events and functions
    }
    #endregion

    #region search
    /// <summary>
    /// Pages are searched and bound before products, so if the product search throws, the page
    /// results are already bound but the product count and heading are not updated.
    /// </summary>
    private void SearchSite(string keyword)
    {
        try
        {
            // search pages
            ArrayList dt1 = xData.SearchPageContent(keyword, "sequence", false);
            this.rptPageResults.DataSource = dt1;
            this.rptPageResults.DataBind();
            this.lblPageCount.Text = dt1.Count.ToString(); // count

            // search products
            ArrayList dt2 = xData.SearchProducts(keyword, 0, 0, 0, "sequence", false);
            this.rptProductResults.DataSource = dt2;
            this.rptProductResults.DataBind();
            this.lblProductCount.Text = dt2.Count.ToString(); // count

            // The keyword is user text and the label renders as HTML, so it is encoded before
            // display.
            this.lblSearchResults.Text = "Search Results for: " + HttpUtility.HtmlEncode(keyword); // results message
        }
        catch (Exception ex)
        {
            exception.HandleException("search:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]); // handle exceptions
            // Passing false skips ending the response, so no ThreadAbortException is raised inside
            // this try and the method returns normally.
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region page events
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Because && short-circuits, Session["search"] is read only after
            // utils.verifySession("search") returns true.
            if (!Page.IsPostBack && utils.verifySession("search")) // if session available
            {
                string keyword = Session["search"].ToString(); // get keyword
                SearchSite(keyword); // search
                // The keyword is cleared after one search, so a later non-postback load repeats it
                // only if Session["search"] is set again.
                Session["search"] = null; // clear
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("search:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]); // handle exceptions
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region buttons
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        try
        {
            // The raw text goes to the search and is encoded only when it is displayed.
            SearchSite(txbSearch.Text); // search
        }
        catch (Exception ex)
        {
            exception.HandleException("search:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]); // handle exceptions
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
