/*
 * Shows a list of active, featured products in a repeater and turns link clicks into redirects to
 * a category or product page. On each page load the featured products are fetched and bound. The
 * two click handlers read a record id from the clicked LinkButton's CommandArgument, look that
 * record up, and redirect to a URL built from its lowercased name. Every failure is logged with
 * the session's "user" value and sends the browser to "/error" without ending the response.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

public class controls_module_featuredProducts : System.Web.UI.UserControl
{
    protected Repeater rptFeaturedProducts;

    /// <summary>
    /// Typed view of the request's profile; the cast throws if the context profile is of another
    /// type.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    private void BindFeaturedProducts()
    {
        try
        {
            // Filters on isActive = 1 and isFeatured = 1, paired by position, and orders newest
            // record id first.
            ArrayList arrFeaturedProducts = xData.GetTypedByCriteriaSpecific("recId",
                                                                            typeof(oProduct),
                                                                            "isActive,isFeatured",
                                                                            "1,1",
                                                                            "recId DESC",
                                                                            "pal_",
                                                                            false);

            rptFeaturedProducts.DataSource = arrFeaturedProducts;
            rptFeaturedProducts.DataBind();
        }
        catch (Exception ex)
        {
            // This catch handles binding errors itself, so Page_Load's own catch never sees them.
            exception.HandleException("featured products:",
                                     MethodInfo.GetCurrentMethod().Name,
                                     ex.Message.ToString(),
                                     Session["user"]);
            // Passing false leaves the response open, so the rest of the page lifecycle still runs
            // after the redirect is queued.
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // There is no postback check, so the repeater is rebound on every request, including
            // the postbacks raised by its own link buttons.
            BindFeaturedProducts();
        }
        catch (Exception ex)
        {
            exception.HandleException("featured products:",
                                 MethodInfo.GetCurrentMethod().Name,
                                 ex.Message.ToString(),
                                 Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkViewRange_Click(object sender, EventArgs e)
    {
        try
        {
            // Exact type comparison: a subclass of LinkButton fails this test and the click is
            // ignored.
            if (sender.GetType() == typeof(LinkButton))
            {
                // A non-numeric CommandArgument makes int.Parse throw, which lands in the catch
                // and redirects to "/error".
                int _recId = int.Parse(((LinkButton)sender).CommandArgument);
                
                ArrayList arrPC = xData.GetTypedByCriteriaSpecific("recId",
                                                                    typeof(oProductCategory),
                                                                    "recId",
                                                                    _recId.ToString(),
                                                                    "",
                                                                    "pal_",
                                                                    false);

                // An empty result queues no redirect, and the page renders as usual. For a
                // category named "Tools" the target is "/products/tools".
                foreach (oProductCategory oPC in arrPC)
                    Response.Redirect("/products/" + oPC.name.ToLower(), false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("featured products:",
                                     MethodInfo.GetCurrentMethod().Name,
                                     ex.Message.ToString(),
                                     Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkViewProduct_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int _recId = int.Parse(((LinkButton)sender).CommandArgument);

                ArrayList arrProduct = xData.GetTypedByCriteriaSpecific("recId",
                                                                        typeof(oProduct),
                                                                        "recId", 
                                                                        _recId.ToString(), 
                                                                        "",
                                                                        "pal_",
                                                                        false);

                // Only the first matching product is used, because the loop breaks after queuing
                // its redirect. For a product named "Drill X" the target is "/product/drill x".
                foreach (oProduct oProduct in arrProduct)
                {
                    Response.Redirect("/product/" + oProduct.name.ToLower(), false);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("featured products:",
                                     MethodInfo.GetCurrentMethod().Name,
                                     ex.Message.ToString(),
                                     Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
