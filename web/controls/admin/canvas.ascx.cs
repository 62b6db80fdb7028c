/*
 * Admin user control that lists, navigates, creates, edits and deletes canvas pages, each stored
 * as an oCanvas record with a linked oCanvasMetaData row naming a module and an entity. Session
 * state carries the flow: "parentId" is the hierarchy level being listed, and "canvas" holds the
 * record being edited, whose presence makes Save update rather than insert. Page_Load fills the
 * repeater and every picker on the first request. PopulatePageFormValues fills the edit form and
 * SavePageFormValues reads it back. Saving a composite canvas, or a child of one, rebuilds a
 * composite template through CreateComposite, and errors are logged before a redirect to /error.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

public partial class controls_admin_canvas : System.Web.UI.UserControl
{
    private const string controlPath = "~/controls/";
    /// <summary>
    /// Target folder passed to compositeHandler.BuildCompositeTemplate when CreateComposite builds
    /// a composite's template.
    /// </summary>
    private const string compositePath = "~/controls/composite/";

    /// <summary>
    /// Fills the list repeater with active canvases whose parentId equals Session["parentId"],
    /// ordered by sequence; without that session value the top level (parentId 0) is listed.
    /// </summary>
    private void BindCanvasData()
    {
        var parentId = 0;
        try
        {
            if (utils.verifySession("parentId"))
                parentId = int.Parse(Session["parentId"].ToString());
            // Criteria names and values are comma-joined in parallel, so parentId 5 gives "5,1",
            // which matches parentId=5 and isActive=1.
            var canvasPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId,isActive", parentId + ",1", "sequence", "pal_", false);
            rptCanvasPages.DataSource = canvasPages;
            rptCanvasPages.DataBind();
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            // Passing false lets the request keep running after the redirect is set, so callers
            // such as Page_Load go on to their next binding step.
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the content picker with active content records, showing title and posting recId.
    /// </summary>
    private void BindContentPages()
    {
        try
        {
            var contentPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "sequence", "pal_", false);
            ddContentPages.DataSource = contentPages;
            ddContentPages.DataTextField = "title";
            ddContentPages.DataValueField = "recId";
            ddContentPages.DataBind();
            // Inserted after DataBind because binding replaces the item list; the value "0" stands
            // for no content chosen.
            ddContentPages.Items.Insert(0, new ListItem("Select Content", "0"));
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the surface picker with active surfaces, sorted by surface name rather than by
    /// sequence.
    /// </summary>
    private void BindSurfaceApps()
    {
        try
        {
            var surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);
            ddSurfaceApps.DataSource = surfaces;
            ddSurfaceApps.DataTextField = "surface";
            ddSurfaceApps.DataValueField = "recId";
            ddSurfaceApps.DataBind();
            ddSurfaceApps.Items.Insert(0, new ListItem("Select Surface", "0"));
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// At the top level (parentId 0) the parent picker offers every active root canvas plus "Main
    /// Parent Page" with value 0; inside a branch it offers only the current parent record, so a
    /// page created or edited there can only sit under that parent.
    /// </summary>
    private void BindParentCanvasPages()
    {
        try
        {
            // Clears any earlier selection so a value chosen for a previous record does not carry
            // over into the rebound list.
            ddParent.ClearSelection();
            var parentId = 0;
            if (utils.verifySession("parentId"))
                parentId = int.Parse(Session["parentId"].ToString());
            ArrayList canvases;
            if (parentId == 0)
                canvases = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "isActive,parentId", "1,0", "sequence", "pal_", false);
            else
                canvases = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", parentId.ToString(), "", "pal_", false);
            ddParent.DataSource = canvases;
            ddParent.DataTextField = "display";
            ddParent.DataValueField = "recId";
            ddParent.DataBind();
            if (parentId == 0)
                ddParent.Items.Insert(0, new ListItem("Main Parent Page", "0"));

        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists only modules flagged isCanvas; their recId is later cast straight to pNums.Module, so
    /// it is compared with the enum values to choose the entity picker.
    /// </summary>
    private void BindCanvasTypes()
    {
        try
        {
            var modules = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "isCanvas", "1", "sequence", "pal_", false);
            ddCanvasType.DataSource = modules;
            ddCanvasType.DataTextField = "module";
            ddCanvasType.DataValueField = "recId";
            ddCanvasType.DataBind();
            ddCanvasType.Items.Insert(0, new ListItem("Choose a module", "0"));
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Prepends a "Public User" entry with recId 0 that is built in memory rather than read from
    /// the database, so selecting it stores "0" in userTypes.
    /// </summary>
    private void BindUserTypes()
    {
        try
        {
            var types = xData.GetTypedByCriteriaSpecific("recId", typeof(oUserType), "isActive", "1", "sequence", "pal_", false);
            var pubUser = new oUserType {recId = 0, userType = "Public User"};
            types.Insert(0, pubUser);
            lstUserTypes.DataSource = types;
            lstUserTypes.DataTextField = "userType";
            lstUserTypes.DataValueField = "recId";
            lstUserTypes.DataBind();
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Adds the values 0 to 19 as both text and value; items are appended, and Page_Load calls this
    /// only on the first request.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (var s = 0; s < 20; s++)
                ddSequence.Items.Add(new ListItem(s.ToString(), s.ToString()));
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies a canvas into the form; the parent and module pickers must already be bound, because
    /// selections are made only when a matching item exists.
    /// </summary>
    private void PopulatePageFormValues(ref oCanvas _canvas)
    {
        try
        {
            txtAnalyticsCode.Value = _canvas.seoAnalyticsCode;
            txtDescription.Value = _canvas.description;
            txtExternal.Value = _canvas.externalPath;
            txtName.Value = _canvas.display;
            txtSeoDescription.Value = _canvas.seoDescription;
            txtSeoKeywords.Value = _canvas.seoKeywords;
            txtSeoTitle.Value = _canvas.seoTitle;
            chkIsExternal.Checked = _canvas.isExternal;
            chkVisible.Checked = _canvas.isVisible;
            chkVisibleFooter.Checked = _canvas.isVisibleFooter;
            chkIsComposite.Checked = _canvas.isComposite;
            chkIsDefaultToForm.Checked = _canvas.isDefaultToForm;
            chkIsRightAligned.Checked = _canvas.isRightAligned;
            chkIsAccessible.Checked = _canvas.isAccessible;
            chklPanelShown.Checked = _canvas.isPanelShown;

            // FindByValue guards avoid setting SelectedValue to a value the list does not hold,
            // which would throw.
            if (ddParent.Items.FindByValue(_canvas.parentId.ToString()) != null)
                ddParent.SelectedValue = _canvas.parentId.ToString();

            // A sequence of 0 or less clears the selection, which leaves the first item, "0",
            // showing.
            if (_canvas.sequence > 0)
                ddSequence.SelectedValue = _canvas.sequence.ToString();
            else
                ddSequence.ClearSelection();

            // Each active metadata row selects its module and then its entity; when several rows
            // exist, the last row processed decides what stays selected.
            var metaList = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId,isActive", _canvas.recId + ",1", "sequence", "pal_", false);
            foreach (oCanvasMetaData meta in metaList)
            {
                if (ddCanvasType.Items.FindByValue(meta.moduleId.ToString()) != null)
                    ddCanvasType.SelectedValue = meta.moduleId.ToString();

                // The switch reads the picker rather than meta.moduleId, so when the row's module
                // is not in the list, the earlier selection decides which entity picker is set.
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(ddCanvasType.SelectedValue)))
                {
                    case pNums.Module.Content:
                        if (ddContentPages.Items.FindByValue(meta.entityId.ToString()) != null)
                            ddContentPages.SelectedValue = meta.entityId.ToString();
                        break;
                    case pNums.Module.Surfaces:
                        if (ddSurfaceApps.Items.FindByValue(meta.entityId.ToString()) != null)
                            ddSurfaceApps.SelectedValue = meta.entityId.ToString();
                        break;
                }
            }

            // userTypes holds comma-separated ids, so "0,3" selects Public User and the type with
            // recId 3; an empty value leaves nothing selected.
            lstUserTypes.ClearSelection();
            if (_canvas.userTypes != string.Empty)
            {
                var selItems = _canvas.userTypes.Split(char.Parse(","));
                foreach (var selID in selItems)
                {
                    foreach (ListItem item in lstUserTypes.Items)
                        if (item.Value == selID)
                        {
                            item.Selected = true;
                            break;
                        }
                }
            }

            // Runs after the module selection so that only the entity panel matching the chosen
            // module is shown.
            ToggleCanvasType();
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Reverse of PopulatePageFormValues: writes every form field back onto the canvas that the
    /// caller then saves.
    /// </summary>
    private void SavePageFormValues(ref oCanvas _canvas)
    {
        try
        {
            _canvas.seoAnalyticsCode = txtAnalyticsCode.Value;
            _canvas.description = txtDescription.Value;
            _canvas.externalPath = txtExternal.Value;
            _canvas.display = txtName.Value;
            // The stored name is derived from the display text: spaces remaining after
            // utils.stripCharacters become "~", so the name never holds a space.
            _canvas.name = utils.stripCharacters(txtName.Value).Replace(" ", "~");
            _canvas.seoDescription = txtSeoDescription.Value;
            _canvas.seoKeywords = txtSeoKeywords.Value;
            _canvas.seoTitle = txtSeoTitle.Value;
            _canvas.isExternal = chkIsExternal.Checked;
            _canvas.isDefaultToForm = chkIsDefaultToForm.Checked;
            _canvas.isRightAligned = chkIsRightAligned.Checked;
            _canvas.isVisible = chkVisible.Checked;
            _canvas.isVisibleFooter = chkVisibleFooter.Checked;
            _canvas.isComposite = chkIsComposite.Checked;
            _canvas.isAccessible = chkIsAccessible.Checked;
            _canvas.isPanelShown = chklPanelShown.Checked;
            // Both values are parsed from the selected picker items, whose values are the recId
            // and sequence strings bound earlier.
            _canvas.parentId = int.Parse(ddParent.SelectedValue);
            _canvas.sequence = int.Parse(ddSequence.SelectedValue);

            // Rebuilds userTypes from the selected items in list order, for example "0,3"; any
            // selection, Public User included, marks the canvas restricted, and no selection
            // leaves it unrestricted.
            _canvas.userTypes = string.Empty;
            foreach (ListItem item in lstUserTypes.Items)
            {
                if (!item.Selected) continue;
                if (_canvas.userTypes == string.Empty)
                    _canvas.userTypes = item.Value;
                else
                    _canvas.userTypes += ("," + item.Value);
            }
            if (_canvas.userTypes != string.Empty) _canvas.isRestricted = true;
            else _canvas.isRestricted = false;
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows either the edit form or the list; a name matching neither case leaves both panels as
    /// they were, and the result message is hidden in every case.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlCanvasPage":
                pnlCanvasPage.Visible = true;
                pnlCanvasList.Visible = false;
                break;
            case "pnlCanvasList":
                pnlCanvasPage.Visible = false;
                pnlCanvasList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Shows the content picker for the Content module and the surface picker for Surfaces; the "0"
    /// placeholder and every other module hide both.
    /// </summary>
    private void ToggleCanvasType()
    {
        switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(ddCanvasType.SelectedValue)))
        {
            case pNums.Module.Content:
                pnlSelectContentPage.Visible = true;
                pnlSelectSurface.Visible = false;
                break;
            case pNums.Module.Surfaces:
                pnlSelectSurface.Visible = true;
                pnlSelectContentPage.Visible = false;
                break;
            default:
                pnlSelectContentPage.Visible = false;
                pnlSelectSurface.Visible = false;
                break;
        }
    }

    #region "events"

    /// <summary>
    /// On the first request the browsing level is reset to the top before binding, because
    /// BindCanvasData and BindParentCanvasPages both read Session["parentId"].
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                Session["parentId"] = 0;
                BindCanvasData();
                BindParentCanvasPages();
                BindContentPages();
                BindSurfaceApps();
                BindCanvasTypes();
                BindUserTypes();
                BindSequence();
            }
            else
            {
                // On postbacks, registers a startup script that calls the client function
                // setLoadOptions when the page defines one.
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// For each repeater row, hides the up link at the top level and sets the children link to a
    /// badge holding the row's child count, for example &lt;span class="badge"&gt;3&lt;/span&gt;.
    /// </summary>
    protected void rptCanvasPages_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            var lnkParent = (LinkButton)e.Item.FindControl("lnkParent");
            var lnkChildren = (LinkButton)e.Item.FindControl("lnkChildren");

            // Items without both links, such as a header or footer, are skipped.
            if (lnkChildren != null && lnkParent != null)
            {
                if (Session["parentId"].ToString() == "0") lnkParent.Visible = false;
                var parentId = int.Parse(lnkChildren.CommandArgument);
                // Counts children whatever their isActive value, issuing one query for each row.
                var pages = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId", parentId.ToString(), "", "pal_", false);
                lnkChildren.Text = "<span class=\"badge\">" + pages.Count + "</span>";
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens a blank form for a new canvas; clearing "canvasId" and the "canvas" session entry
    /// makes the next Save take the insert path.
    /// </summary>
    protected void btnNewCanvas_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlCanvasPage");
            Session["canvasId"] = 0;
            utils.disposeSession("canvas");
            var canvas = new oCanvas {isAccessible = true};
            BindParentCanvasPages();
            PopulatePageFormValues(ref canvas);
            // Set after PopulatePageFormValues, which copies isVisible from the blank canvas, so
            // new pages start visible.
            chkVisible.Checked = true;
            // Preselects the branch currently being browsed as the parent, when the parent picker
            // holds it.
            if (utils.verifySession("parentId"))
                if (ddParent.Items.FindByValue(Session["parentId"].ToString()) != null) ddParent.SelectedValue = Session["parentId"].ToString();
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the canvas named by the link's CommandArgument into the form and keeps it in
    /// Session["canvas"] so that Save updates it.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        var canvas = new oCanvas();
        ArrayList canvasPages = new ArrayList();
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var _recid = int.Parse(((LinkButton)sender).CommandArgument);
                // An id of 0 or less does nothing, and the form stays hidden.
                if (_recid > 0)
                {
                    Session["canvasId"] = _recid;
                    canvasPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", _recid.ToString(), "", "pal_", false);
                    foreach (oCanvas canvasPage in canvasPages)
                    {
                        canvas = canvasPage;
                        // The parent picker is rebound before the form is filled so that the
                        // canvas's parentId can be selected.
                        BindParentCanvasPages();
                        PopulatePageFormValues(ref canvas);
                        Session["canvas"] = canvas;
                        // Only the first matching record is used.
                        break;
                    }
                    TogglePanels("pnlCanvasPage");
                }
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the clicked canvas and, only when that delete reports success, its metadata rows.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var _recid = int.Parse(((LinkButton)sender).CommandArgument);
                if (xData.DeleteTyped("recId", _recid.ToString(), typeof(oCanvas), "pal_", false))
                {
                    xData.DeleteTyped("canvasId", _recid.ToString(), typeof(oCanvasMetaData), "pal_", false);
                    // When the branch being browsed has no children left after the delete,
                    // browsing returns to the top level so the list is not left empty.
                    if (Session["parentId"].ToString() != "0")
                    {
                        var canvasPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId", Session["parentId"].ToString(), "", "pal_", false);
                        if (canvasPages.Count == 0) Session["parentId"] = 0;
                    }
                    BindCanvasData();
                    BindParentCanvasPages();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected canvas was deleted successfully.";
                }
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Leaves the form without saving: clears the edit state so a later Save inserts, then rebinds
    /// and shows the list.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["canvasId"] = 0;
            utils.disposeSession("canvas");
            BindCanvasData();
            TogglePanels("pnlCanvasList");
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Save takes one of three paths: update the canvas held in session, insert a new one when no
    /// canvas has the same display name, or report a duplicate name. The name check runs only on
    /// the insert path.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        var canvas = new oCanvas();
        try
        {
            if (utils.verifySession("canvas"))
            {
                canvas = (oCanvas)Session["canvas"];
                canvas.dateUpdated = DateTime.Now;
                // Form values are applied on top of the session copy, so fields the form does not
                // show keep their stored values.
                SavePageFormValues(ref canvas);
                if (xData.UpdateTyped("recId", canvas.recId.ToString(), typeof(oCanvas), canvas, "pal_", false))
                {
                    Session["canvasId"] = canvas.recId;
                    Session["canvas"] = canvas;
                    // Existing metadata rows are removed so that the block below writes a single
                    // fresh row for the current module and entity.
                    xData.DeleteTyped("canvasId", canvas.recId.ToString(), typeof(oCanvasMetaData), "pal_", false);
                    BindCanvasData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else if (!xData.VerifyExists("recId", typeof(oCanvas), "display", txtName.Value, "", "pal_", false))
            {
                canvas.isActive = true;
                canvas.dateCreated = DateTime.Now;
                canvas.dateUpdated = DateTime.Now;
                SavePageFormValues(ref canvas);
                // SaveTyped's return value becomes the new recId; a value above 0 is taken as
                // success.
                canvas.recId = xData.SaveTyped("recId", typeof(oCanvas), canvas, "pal_", false);
                if (canvas.recId > 0)
                {
                    Session["canvasId"] = canvas.recId;
                    Session["canvas"] = canvas;
                    BindCanvasData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your canvas was created successfully.";
                }
            }
            else
            {
                pnlResult.Visible = true;
                // On this path canvas.recId stays 0, so the metadata and composite steps below are
                // skipped.
                lblResult.Text = "A Page Canvas with this name already exists on the system";
            }

            // Writes one metadata row with moduleId from the module picker and entityId from the
            // entity picker that matches it; other modules leave entityId at its default.
            if (canvas.recId > 0)
            {
                var canvasData = new oCanvasMetaData();
                canvasData.canvasId = canvas.recId;
                canvasData.isActive = true;

                if (ddCanvasType.SelectedValue != string.Empty)
                    canvasData.moduleId = int.Parse(ddCanvasType.SelectedValue);

                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), int.Parse(ddCanvasType.SelectedValue)))
                {
                    case pNums.Module.Content:
                        if (ddContentPages.SelectedValue != string.Empty)
                            canvasData.entityId = int.Parse(ddContentPages.SelectedValue);
                        break;
                    case pNums.Module.Surfaces:
                        if (ddSurfaceApps.SelectedValue != string.Empty)
                            canvasData.entityId = int.Parse(ddSurfaceApps.SelectedValue);
                        break;
                }
                canvasData.sequence = 1;
                canvasData.recId = xData.SaveTyped("recId", typeof(oCanvasMetaData), canvasData, "pal_", false);

                // A composite canvas rebuilds its own composite; otherwise a canvas with a parent
                // rebuilds the parent's composite if that parent is composite, looking one level
                // up only.
                if (canvas.isComposite)
                    CreateComposite(canvas);
                else if (canvas.parentId > 0)
                {
                    foreach (oCanvas c in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", canvas.parentId.ToString(), "", "pal_", false))
                    {
                        if (c.isComposite)
                        {
                            CreateComposite(c);
                        }
                    }
                }
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Finds the composite linked to the canvas, with the last match winning, copies the canvas's
    /// name and display onto it, updates or inserts it, then regenerates its control from the
    /// composite.ascx template into compositePath.
    /// </summary>
    private static void CreateComposite(oCanvas canvas)
    {
        var comp = new oComposite();
        foreach (oComposite c in xData.GetTypedByCriteriaSpecific("recId", typeof(oComposite), "canvasId", canvas.recId.ToString(), "", "pal_", false))
            comp = c;
        comp.canvasId = canvas.recId;
        comp.name = canvas.name;
        comp.composite = canvas.display;

        // A recId above 0 means an existing composite was found; a new one gets its creation date
        // before being saved.
        if (comp.recId > 0)
            xData.UpdateTyped("recId", comp.recId.ToString(), typeof(oComposite), comp, "pal_", false);
        else
        {
            comp.dateCreated = DateTime.Now;
            xData.SaveTyped("recId", typeof(oComposite), comp, "pal_", false);
        }

        compositeHandler.BuildCompositeTemplate(comp, "~/controls/composite/composite.ascx", compositePath, true);
    }

    /// <summary>
    /// Drills into a branch: the clicked canvas becomes the level being browsed, and the list is
    /// rebound to show its children.
    /// </summary>
    protected void lnkChildren_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var _recid = int.Parse(((LinkButton)sender).CommandArgument);
                Session["parentId"] = _recid;
                BindCanvasData();
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sets the browsing level to the parentId of the canvas named by the link's CommandArgument,
    /// then rebinds the list.
    /// </summary>
    protected void lnkParent_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var _recid = int.Parse(((LinkButton)sender).CommandArgument);
                // With an id of 0 or less, or no matching record, the browsing level stays
                // unchanged and the list is simply rebound.
                if (_recid > 0)
                {
                    foreach (oCanvas _canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recID", _recid.ToString(), "", "pal_", false))
                    {
                        Session["parentId"] = _canvas.parentId;
                        break;
                    }
                }
                BindCanvasData();
            }
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Updates which entity picker is shown whenever a different module is chosen.
    /// </summary>
    protected void ddCanvasType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleCanvasType();
        }
        catch (Exception x)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, x.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    #endregion
}
