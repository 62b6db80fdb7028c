/*
 * Manages product categories as a browsable tree from an admin page. The repeater lists the active
 * categories under the level held in Session["parentId"], where 0 is the top level. The children
 * and parent links move that level down or up, and Session["prevousId"] remembers one step for the
 * back button. TogglePanels swaps the list panel and the edit panel. Session["category"] decides
 * whether saving updates an existing record or inserts a new one, so the new, edit and cancel
 * handlers set or clear it before the save handler reads it. Most methods log failures through
 * exception.HandleException and redirect to /error.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Reflection;
using framework_library;
using framework_business;


public partial class controls_admin_productCategories : System.Web.UI.UserControl
{
    #region Initialise Page

    /// <summary>
    /// Binding happens only on the first request because the repeater and drop-downs keep their
    /// contents across postbacks. parentId is reset to 0 there, so each fresh visit starts at the
    /// top level. BindSequence appends items, so running it on every request would repeat the 0 to
    /// 19 choices.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                Session["parentId"] = 0;
                BindCategoryData();
                BindParentCategories();
                BindSequence();
            }
            // The startup script is registered on every request, postbacks included, and only
            // calls setLoadOptions when the page defines it as a function.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        }

        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            // Redirect is passed false, so the response is not ended and the rest of the page
            // lifecycle still runs.
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Runs once for each repeater item. Items that lack either link are skipped by the null check.
    /// </summary>
    protected void rptProductCategories_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            LinkButton lnkParentLink = ((LinkButton)e.Item.FindControl("lnkParent"));
            LinkButton lnkChildrenLink = ((LinkButton)e.Item.FindControl("lnkChildren"));

            if (lnkChildrenLink != null && lnkParentLink != null)
            {
                // At the top level there is no parent to go up to, so the parent link is hidden.
                if ((Session["parentId"].ToString() == "0")) lnkParentLink.Visible = false;
                // The children link's CommandArgument is parsed as the category id. A non-numeric
                // value throws and ends in the error redirect.
                int categoryId = int.Parse(lnkChildrenLink.CommandArgument.ToString());

                // Counts children with no isActive criterion, so inactive children are included in
                // the badge. This costs one query for each listed item.
                ArrayList childList = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "parentId", categoryId.ToString(), String.Empty, "pal_",false);
                // For example, a category with three child records shows a badge reading 3.
                lnkChildrenLink.Text = "<span class=\"badge\">" + childList.Count + "</span>";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the active categories whose parentId equals the current level, ordered by sequence.
    /// Field names and values are passed as parallel comma-separated strings, so level 5 sends
    /// "parentId,isActive" with "5,1".
    /// </summary>
    private void BindCategoryData()
    {
        int parentId = 0;

        try
        {
            // Without a parentId in session, the top level, 0, is used.
            if (utils.verifySession("parentId"))
                parentId = int.Parse(Session["parentId"].ToString());

            ArrayList arList = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "parentId,isActive", parentId + ",1", "sequence", "pal_",false);
            rptProductCategories.DataSource = arList;
            rptProductCategories.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only active top-level categories (parentId 0) are offered as parents, so a child category is
    /// never listed as a choice.
    /// </summary>
    private void BindParentCategories()
    {
        try
        {
            ArrayList arList = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "isActive,parentId", "1,0", "sequence", "pal_",false);
            ddParent.DataSource = arList;
            ddParent.DataTextField = "category";
            ddParent.DataValueField = "recId";
            ddParent.DataBind();

            // Inserted after DataBind at index 0 so it heads the list. Its value 0 is the parentId
            // that makes a category top-level.
            ListItem selectItem = new ListItem("Main Parent Category", "0");
            ddParent.Items.Insert(0, selectItem);
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
  
    /// <summary>
    /// Fills the sequence drop-down with 0 to 19, with text and value equal. A sequence outside
    /// that range cannot be chosen or shown.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int j = 0; j < 20; j++)
            {
                ddSequence.Items.Add(new ListItem(j.ToString(), j.ToString()));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    #endregion



    #region Populate Form Fields

    /// <summary>
    /// Copies a category onto the edit form. The parent drop-down holds only 0 and the active
    /// top-level ids. Assigning any other parentId to SelectedValue throws and ends in the error
    /// redirect.
    /// </summary>
    private void PopulatePageFormValues(ref oProductCategory _category)
    {
        try
        {
            txtCategory.Value = _category.category;
            txtCaption.Value = _category.caption;

            ddParent.SelectedValue = _category.parentId.ToString();

            // A sequence of 0, as on a new category, clears the selection, which leaves the first
            // item, 0, displayed.
            if (_category.sequence > 0)
                ddSequence.SelectedValue = _category.sequence.ToString();
            else
                ddSequence.ClearSelection();
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the form back onto the category. recId and isActive are left untouched, so an update
    /// keeps them.
    /// </summary>
    private void SavePageFormValues(ref oProductCategory _category)
    {
        try
        {
            _category.category = txtCategory.Value;
            // The name is the category text after stripCharacters, with each space turned into a
            // tilde. For example, "Garden Tools" becomes "Garden~Tools" if stripCharacters leaves
            // it unchanged.
            _category.name = utils.stripCharacters(txtCategory.Value).Replace(" ", "~");
            _category.caption = txtCaption.Value;

            // Both drop-downs hold only numeric values, so these parses succeed whenever an item
            // is selected.
            _category.parentId = int.Parse(ddParent.SelectedValue);
            _category.sequence = int.Parse(ddSequence.SelectedValue);
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    #endregion



    #region Toggle Panels/Buttons

    /// <summary>
    /// Shows either the edit panel or the list panel; any other name leaves both as they are. The
    /// result message is hidden in every case.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlCategoryPage":
                pnlCategoryPage.Visible = true;
                pnlCategoryList.Visible = false;

                break;

            case "pnlCategoryList":
                pnlCategoryPage.Visible = false;
                pnlCategoryList.Visible = true;

                break;
        }

        pnlResult.Visible = false;
    }

    #endregion




    #region Control Events


    /// <summary>
    /// Starts a new category. Clearing categoryId and the stored category makes btnSave_Click take
    /// the insert path.
    /// </summary>
    protected void btnNewCategory_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlCategoryPage");
            Session["categoryId"] = 0;

            utils.disposeSession("category");

            oProductCategory _category = new oProductCategory();
            // Populating from a fresh object blanks any form values left over from an earlier
            // edit.
            PopulatePageFormValues(ref _category);


            // Presets the parent to the level being browsed, so a category created while viewing a
            // parent's children goes under that parent.
            if (utils.verifySession("parentId"))
                ddParent.SelectedValue = Session["parentId"].ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the clicked category into the form and keeps it in Session["category"], which makes
    /// the next save an update of that record.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oProductCategory _category = new oProductCategory();
        ArrayList arReturn = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                int categoryId = int.Parse(btn.CommandArgument);

                // Ids of 0 or below are ignored and the panels stay as they are.
                if (categoryId > 0)
                {
                    Session["categoryId"] = categoryId;

                    arReturn = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "recId", categoryId.ToString(), String.Empty, "pal_",false);
                    // Only the first matching record is used. If none is found, the form is not
                    // filled and nothing is stored, but the edit panel still opens.
                    foreach (oProductCategory category in arReturn)
                    {
                        _category = category;
                        PopulatePageFormValues(ref _category);

                        Session["category"] = _category;
                        break;
                    }

                    TogglePanels("pnlCategoryPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the clicked category by recId. The list is refreshed only when the delete reports
    /// success.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                int categoryId = int.Parse(btn.CommandArgument);

                if (xData.DeleteTyped("recId", categoryId.ToString(), typeof(oProductCategory), "pal_", false))
                {
                    // When browsing a parent's children and the last one was removed, the view
                    // returns to the top level instead of showing an empty list.
                    if (Session["parentId"].ToString() != "0")
                    {
                        ArrayList childListing = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "parentId", Session["parentId"].ToString(), String.Empty, "pal_",false);
                        if (childListing.Count == 0) Session["parentId"] = 0;
                    }

                    BindCategoryData();
                    // The parent drop-down is rebound because the deleted category may have been
                    // one of its choices.
                    BindParentCategories();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected category was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Leaves the edit panel and discards the edit state, so a later save cannot update the
    /// abandoned record.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["categoryId"] = 0;
            utils.disposeSession("category");

            BindCategoryData();
            TogglePanels("pnlCategoryList");
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the form. With a category in session the record is updated; otherwise a new one is
    /// inserted after a name check.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oProductCategory _category = new oProductCategory();

        try
        {
            if (utils.verifySession("category"))
            {
                _category = (oProductCategory)Session["category"];
                SavePageFormValues(ref _category);

                // The update is keyed on the stored recId. The duplicate-name check below applies
                // only to inserts.
                if (xData.UpdateTyped("recId", _category.recId.ToString(), typeof(oProductCategory), _category, "pal_",false))
                {
                    // Keeping the saved object in session makes further saves from this form
                    // update the same record.
                    Session["categoryId"] = _category.recId;
                    Session["category"] = _category;

                    BindCategoryData();

                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }

            }
            else
            {
                // A new category is refused when a record already has the same category text. No
                // isActive criterion is passed to this check.
                if (!xData.VerifyExists("recId", typeof(oProductCategory), "category", txtCategory.Value, String.Empty, "pal_",false))
                {
                    // isActive is set before the form copy because SavePageFormValues does not
                    // touch it.
                    _category.isActive = true;
                    SavePageFormValues(ref _category);

                    _category.recId = xData.SaveTyped("recId", typeof(oProductCategory), _category, "pal_",false);
                    // SaveTyped's return value is taken as the new recId. Only a positive id
                    // counts as success, and nothing is shown otherwise.
                    if (_category.recId > 0)
                    {
                        Session["categoryId"] = _category.recId;
                        Session["category"] = _category;

                        BindCategoryData();
                        BindParentCategories(); // the new category can be a parent at once

                        pnlResult.Visible = true;
                        lblResult.Text = "your category was created successfully.";
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A Category with this name already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Steps down into the clicked category: the current level is remembered in prevousId, then the
    /// clicked id becomes the level listed. Only one step is remembered. For example, going from 0
    /// into 5 and then into 7 leaves prevousId at 5. Back then shows 5, and a second back stays at
    /// 5.
    /// </summary>
    protected void lnkChildren_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                int categoryId = int.Parse(btn.CommandArgument);

                Session["prevousId"] = Session["parentId"];
                Session["parentId"] = categoryId;

                BindCategoryData();

                // The heading label reads Type below the top level. The parent and back handlers
                // set it back to Category on reaching level 0.
                lblCatTypeLabel.Text = "Type";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Moves the list to the parentId of the clicked id, so the categories shown are those sharing
    /// a parent with that id. An id of 0 leaves the level unchanged. The clicked id is stored as
    /// prevousId, so the back button returns the list to that id's children.
    /// </summary>
    protected void lnkParent_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                int categoryId = int.Parse(btn.CommandArgument);
                Session["prevousId"] = categoryId;

                if (categoryId > 0)
                {
                    // Only the first record's parentId is used.
                    ArrayList categoryList = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "recID", categoryId.ToString(), string.Empty, "pal_",false);
                    foreach (oProductCategory productCategory in categoryList)
                    {
                        Session["parentId"] = productCategory.parentId;
                        break;
                    }
                }

                BindCategoryData();

                if (utils.verifySession("parentId"))
                    if (int.Parse(Session["parentId"].ToString()) == 0)
                        lblCatTypeLabel.Text = "Category";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Restores the level saved by the children or parent handler. Failures here are logged but not
    /// followed by a redirect.
    /// </summary>
    protected void btnBack_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("prevousId"))
                Session["parentId"] = Session["prevousId"];

            if (utils.verifySession("parentId"))
                if (int.Parse(Session["parentId"].ToString()) == 0)
                    lblCatTypeLabel.Text = "Category";

            BindCategoryData();
        }
        catch (Exception ex)
        {
            exception.HandleException("productCategories:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
        }
    }

    #endregion
}
