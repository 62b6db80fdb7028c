/*
 * Admin user control for listing, creating, editing and deleting product brands, switching between
 * a list panel and a form panel. Page_Load fills the repeater and the 0–19 sequence dropdown on
 * the first request only. The new, edit and cancel handlers swap panels through TogglePanels and
 * set or clear the session entries "Brand" and "BrandId". btnSave_Click relies on that state: a
 * stored "Brand" object means an update of that record, and its absence means a create guarded by
 * a duplicate-name check. Each handler and helper except TogglePanels catches its own exceptions,
 * logs them through exception.HandleException and redirects to /error.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using framework_library;

public partial class controls_admin_productBrands : System.Web.UI.UserControl
{
    #region "internals"
    /// <summary>
    /// Rebinds the repeater with brands matched on isActive = "1". It runs on first load and again
    /// after each successful create, update or delete and on cancel, so the list follows the stored
    /// data.
    /// </summary>
    private void BindBrandData()
    {
        try
        {
            ArrayList oPBs = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProductBrand), "isActive","1", "sequence","pal_");
            rptProductBrands.DataSource = oPBs;
            rptProductBrands.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            // Passing false does not abort the request, so the rest of the page lifecycle still
            // runs after the redirect is set.
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds items whose text and value are "0" through "19". It runs only on the first request,
    /// because the dropdown keeps its items in view state and a second call would add them again.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int i = 0; i < 20; i += 1)
            {
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The brand is only read here. Setting SelectedValue to a sequence outside the 0–19 items
    /// throws, which ends in the catch and the /error redirect.
    /// </summary>
    private void PopulatePageFormValues(ref oProductBrand _Brand)
    {
        try
        {
            txtBrand.Value = _Brand.brand;
            ddSequence.SelectedValue = _Brand.sequence.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// int.Parse succeeds for any item BindSequence added, since each value is a decimal string.
    /// </summary>
    private void SavePageFormValues(ref oProductBrand _Brand)
    {
        try
        {
            _Brand.brand = txtBrand.Value;
            _Brand.sequence = int.Parse(ddSequence.SelectedValue);
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows one of the form panel and the list panel; an unrecognised name changes neither. The
    /// result message is hidden in every case, so a message from an earlier action disappears when
    /// the view switches.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlBrandPage":
                {
                    pnlBrandPage.Visible = true;
                    pnlBrandList.Visible = false;
                    break;
                }
            case "pnlBrandList":
                {
                    pnlBrandPage.Visible = false;
                    pnlBrandList.Visible = true;
                    break;
                }
        }
        pnlResult.Visible = false;
    }
    #endregion
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!this.Page.IsPostBack)
            {
                BindBrandData();
                BindSequence();
            }
            // Registered on every request, including postbacks; the script calls setLoadOptions
            // only when the page defines it as a function.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions",
                "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Removing "Brand" from session is what makes the next btnSave_Click take the create path.
    /// </summary>
    protected void btnNewBrand_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlBrandPage");
            Session["BrandId"] = 0;
            utils.disposeSession("Brand");
            oProductBrand oBrand = new oProductBrand();
            PopulatePageFormValues(ref oBrand);
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The clicked LinkButton's CommandArgument carries the brand id. A non-numeric value throws in
    /// int.Parse and goes to the catch, and ids of zero or less leave the list showing.
    /// </summary>
    protected void lnkEdit_Click(Object sender, EventArgs e)
    {
        oProductBrand oBrand = new oProductBrand();
        ArrayList alObjects = new ArrayList();
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int BrandId = int.Parse(((LinkButton)sender).CommandArgument);
                if (BrandId > 0)
                {
                    Session["BrandId"] = BrandId;
                    alObjects = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProductBrand), "recId", BrandId.ToString(),"","pal_");
                    // Only the first returned record is used. If none comes back, the form panel
                    // still opens with its previous values and session is left unchanged.
                    foreach (oProductBrand oTmpBrand in alObjects)
                    {
                        oBrand = oTmpBrand;
                        PopulatePageFormValues(ref oBrand);
                        Session["Brand"] = oBrand;
                        break;
                    }
                    TogglePanels("pnlBrandPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The list and message change only when DeleteTyped returns true; otherwise nothing visible
    /// happens.
    /// </summary>
    protected void lnkRemove_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int BrandId = int.Parse(((LinkButton)sender).CommandArgument);
                if (framework_business.xData.DeleteTyped("recId", BrandId.ToString(), typeof(oProductBrand),"pal_"))
                {
                    BindBrandData();

                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Brand was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCancel_Click(Object sender, EventArgs e)
    {
        try
        {
            Session["BrandId"] = 0;
            utils.disposeSession("Brand");
            BindBrandData();
            TogglePanels("pnlBrandList");
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Update or create is chosen by whether a "Brand" object is in session, as set by
    /// lnkEdit_Click or by an earlier successful create.
    /// </summary>
    protected void btnSave_Click(Object sender, EventArgs e)
    {
        oProductBrand oBrand = new oProductBrand();
        try
        {
            if (utils.verifySession("Brand"))
            {
                // The session object is edited in place and saved under its recId, then stored
                // back so later saves keep updating the same record.
                oBrand = (oProductBrand)Session["Brand"];
                SavePageFormValues(ref oBrand);
                if (framework_business.xData.UpdateTyped("recId", oBrand.recId.ToString(), typeof(oProductBrand), oBrand,"pal_"))
                {
                    Session["BrandId"] = oBrand.recId;
                    Session["Brand"] = oBrand;
                    BindBrandData();

                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                // Create path: if VerifyExists reports the typed name in the Brand column, the
                // duplicate message is shown and nothing is saved.
                if (!framework_business.xData.VerifyExists("recId", typeof(oProductBrand), "Brand", txtBrand.Value,"", "pal_"))
                {
                    // New brands start active, which also lets them pass the isActive = "1" filter
                    // in BindBrandData.
                    oBrand.isActive = true;

                    SavePageFormValues(ref oBrand);
                    // The return value becomes the new recId. Zero or less counts as failure, and
                    // no message is shown. Keeping the new object in session makes a second click
                    // on Save an update rather than another create.
                    oBrand.recId = framework_business.xData.SaveTyped("recId", typeof(oProductBrand), oBrand,"pal_");
                    if (oBrand.recId > 0)
                    {
                        Session["BrandId"] = oBrand.recId;
                        Session["Brand"] = oBrand;
                        BindBrandData();

                        pnlResult.Visible = true;
                        lblResult.Text = "your Brand was created successfully.";
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A Brand with this name already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productBrands:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
}
