/*
 * Admin user control for maintaining lookup items grouped by category. ddCategorySelect filters a
 * repeater of items, and a form panel edits one item's category, display text, active and reason
 * flags, and sequence. The categories are fetched once into a table bound to both the filter and
 * the form dropdowns, each headed by a "select.." item with value "0". The session entry "lookup"
 * holds the item being edited: btnSave_Click updates it when present or creates a new item after a
 * category-plus-display duplicate check. ReloadControl lets a host rebind categories and items and
 * refresh the UpdatePanel.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using framework_library;

public partial class controls_admin_surfaceLookups : System.Web.UI.UserControl, framework_business.IControlBase
{
    /// <summary>
    /// Implements IControlBase. Categories are rebound before items because BindPicklistData reads
    /// the filter dropdown that BindCategorySelect rebuilds. upLookup.Update() makes a partial
    /// postback re-render the panel.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            BindCategorySelect();
            BindPicklistData();
            upLookup.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The same DataTable feeds both dropdowns, with lookupCategory as text and recId as value. The
    /// "select.." entry is inserted after DataBind because binding replaces the existing items.
    /// </summary>
    private void BindCategorySelect()
    {
        try
        {
            DataTable oCategories = framework_business.xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookupCategory), "isActive",
                "1", "lookupCategory", "pal_");
            ddCategorySelect.DataSource = oCategories;
            ddCategorySelect.DataTextField = "lookupCategory";
            ddCategorySelect.DataValueField = "recId";
            ddCategorySelect.DataBind();
            ddCategorySelect.Items.Insert(0, new ListItem("select..", "0"));

            ddCategory.DataSource = oCategories;
            ddCategory.DataTextField = "lookupCategory";
            ddCategory.DataValueField = "recId";
            ddCategory.DataBind();
            ddCategory.Items.Insert(0, new ListItem("select..", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Lists the items whose categoryId equals the filter's value. On the first request the
    /// "select.." item is selected, so "0" is parsed and the query runs for categoryId 0.
    /// </summary>
    private void BindPicklistData()
    {
        int catId = 0;
        try
        {
            ArrayList oLookups = new ArrayList();
            if (ddCategorySelect.SelectedValue != null)
            {
                catId = int.Parse(ddCategorySelect.SelectedValue);
                oLookups = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId",
                                    catId.ToString(), "sequence", "pal_");
            }
            // If no category was read, the empty ArrayList is bound and the repeater shows no
            // rows.
            rptPicklist.DataSource = oLookups;
            rptPicklist.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Runs only on the first request; view state keeps the items, and calling it again would
    /// duplicate "0" through "19".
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
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Category is set only for ids above 0, so a new item leaves the current choice in place. A
    /// sequence of 0 calls ClearSelection, which leaves the dropdown on its first item, "0", so
    /// both branches show the item's value.
    /// </summary>
    private void PopulatePageFormValues(ref oSurfaceLookup _lookup)
    {
        try
        {
            if (_lookup.categoryId > 0) ddCategory.SelectedValue = _lookup.categoryId.ToString();
            txtDisplay.Value = _lookup.display;
            chkActive.Checked = _lookup.isActive;
            chkWantsReason.Checked = _lookup.wantsReason;
            if (_lookup.sequence > 0) ddSequence.SelectedValue = _lookup.sequence.ToString(); else ddSequence.ClearSelection();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Choosing "select.." in ddCategory stores categoryId 0. The sequence always parses, because
    /// every value comes from BindSequence.
    /// </summary>
    private void SavePageFormValues(ref oSurfaceLookup _lookup)
    {
        try
        {
            _lookup.categoryId = Int32.Parse(ddCategory.SelectedValue);
            _lookup.display = txtDisplay.Value;
            _lookup.isActive = chkActive.Checked;
            _lookup.wantsReason = chkWantsReason.Checked;
            _lookup.sequence = int.Parse(ddSequence.SelectedValue);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Switches between the form panel (pnlPicklist) and the item list (pnlPicklistItems). Other
    /// names change neither, and the result message is hidden in every case.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlPicklist":
                {
                    pnlPicklist.Visible = true;
                    pnlPicklistItems.Visible = false;
                    break;
                }
            case "pnlPicklistItems":
                {
                    pnlPicklist.Visible = false;
                    pnlPicklistItems.Visible = true;
                    break;
                }
        }
        pnlResult.Visible = false;
    }
    /// <summary>
    /// Binds categories before items because BindPicklistData reads the category filter. The
    /// setLoadOptions script is registered only on postbacks, not on the first request.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!this.Page.IsPostBack)
            {
                BindCategorySelect();
                BindPicklistData();
                BindSequence();
            }
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions",
                    "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            // Passing false does not abort the request, so the rest of the page lifecycle still
            // runs after the redirect is set.
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Clearing "lookup" from session makes the next save a create.
    /// </summary>
    protected void btnNewPicklist_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlPicklist");
            Session["lookupId"] = 0;
            utils.disposeSession("lookup");
            oSurfaceLookup oLookup = new oSurfaceLookup();
            PopulatePageFormValues(ref oLookup);
            // Runs after PopulatePageFormValues, which skips a category of 0. Copying the filter's
            // value makes the form default to the category being viewed; with "select.." chosen,
            // it gets "0".
            ddCategory.SelectedValue = ddCategorySelect.SelectedValue;
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the item named by the LinkButton's CommandArgument and keeps it in session for
    /// btnSave_Click. Only the first match is used, and ids of zero or less do nothing.
    /// </summary>
    protected void lnkEdit_Click(Object sender, EventArgs e)
    {
        oSurfaceLookup oLookup = new oSurfaceLookup();
        ArrayList alObjects = new ArrayList();
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int lookupId = int.Parse(((LinkButton)sender).CommandArgument);
                if (lookupId > 0)
                {
                    Session["lookupId"] = lookupId;
                    alObjects = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", lookupId.ToString(),"","pal_");
                    foreach (oSurfaceLookup oTmpLookup in alObjects)
                    {
                        oLookup = oTmpLookup;
                        PopulatePageFormValues(ref oLookup);
                        Session["lookup"] = oLookup;
                        break;
                    }
                    TogglePanels("pnlPicklist");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The list is rebound for the current filter and the message shown only when DeleteTyped
    /// reports success.
    /// </summary>
    protected void lnkRemove_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int lookupId = int.Parse(((LinkButton)sender).CommandArgument);
                if (framework_business.xData.DeleteTyped("recId", lookupId.ToString(), typeof(oSurfaceLookup),"pal_"))
                {
                    BindPicklistData();

                    pnlResult.Visible = true;
                    lblResult.Text = "the selected item was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Clears the edit state so the next save creates a new item, then returns to the list rebound
    /// for the current filter.
    /// </summary>
    protected void btnCancel_Click(Object sender, EventArgs e)
    {
        try
        {
            Session["lookupId"] = 0;
            utils.disposeSession("lookup");
            BindPicklistData();
            TogglePanels("pnlPicklistItems");
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// A "lookup" object in session means an update of that record; without one, the form is saved
    /// as a new item.
    /// </summary>
    protected void btnSave_Click(Object sender, EventArgs e)
    {
        oSurfaceLookup oLookup = new oSurfaceLookup();
        try
        {
            if (utils.verifySession("lookup"))
            {
                // The session object is changed in place and saved under its recId, then stored
                // back so repeated saves keep updating it.
                oLookup = (oSurfaceLookup)Session["lookup"];
                SavePageFormValues(ref oLookup);
                if (framework_business.xData.UpdateTyped("recId", oLookup.recId.ToString(), typeof(oSurfaceLookup), oLookup,"pal_"))
                {
                    Session["lookupId"] = oLookup.recId;
                    Session["lookup"] = oLookup;
                    BindPicklistData();

                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                // Two columns are checked together: with category "3" selected and display text
                // "Gloss", the value passed is "3,Gloss".
                if (!framework_business.xData.VerifyExists("recId", typeof(oSurfaceLookup), "categoryId,display",
                        ddCategory.SelectedValue + "," + txtDisplay.Value, "","pal_"))                
                {
                    // isActive comes from chkActive, so an item can be created inactive.
                    SavePageFormValues(ref oLookup);
                    // The return value becomes recId, and only a positive id counts as success.
                    // Storing the new object in session makes the next Save an update.
                    oLookup.recId = framework_business.xData.SaveTyped("recId", typeof(oSurfaceLookup), oLookup,"pal_");
                    if (oLookup.recId > 0)
                    {
                        Session["lookupId"] = oLookup.recId;
                        Session["lookup"] = oLookup;
                        BindPicklistData();

                        pnlResult.Visible = true;
                        lblResult.Text = "your item was created successfully.";
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A item with this name already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebinding shows the items of the newly chosen category; choosing "select.." lists those with
    /// categoryId 0.
    /// </summary>
    protected void ddCategorySelect_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindPicklistData();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Registers a script that calls the jQuery modal function on the element with id
    /// modLookupCategories once the response reaches the browser. The key myCategoryModal keeps it
    /// from being registered twice in one request.
    /// </summary>
    protected void btnManageCategories_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myCategoryModal",
                "$('#modLookupCategories').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
}
