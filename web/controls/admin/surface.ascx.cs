/*
 * Administers surface records and their fields through two list-and-editor pairs of panels: a
 * surface list with a surface editor, and inside that editor a field list with a field editor. The
 * Session entries "surface" and "surfaceField" hold the record being edited. When
 * utils.verifySession finds one, the save buttons update that record; otherwise they create a new
 * record and store it there, so later handlers depend on earlier ones having set or cleared these
 * keys. Every successful surface, field or import save calls BuildControl to regenerate the
 * surface's control files, which lnkPreview_Click loads into a modal. Dropdown items are bound
 * once on the first request and kept by view state afterwards, and the field editor shows only the
 * option rows that ToggleFieldTypes allows for the chosen field type.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using framework_business;
using framework_library;
using System.Data;
using Telerik.Web.UI;
using System.Collections.Generic;

public class controls_admin_surface : System.Web.UI.UserControl
{
    protected System.Web.Profile.DefaultProfile Profile => (System.Web.Profile.DefaultProfile)Context.Profile;

    /// <summary>
    /// Typed accessor to the application object; the export handlers call its CompleteRequest to
    /// end the request after streaming a file.
    /// </summary>
    protected ASP.global_asax ApplicationInstance => (ASP.global_asax)Context.ApplicationInstance;

    /// <summary>
    /// Folder prefixed to a module's control value in BuildControl when a surface template is
    /// rebuilt.
    /// </summary>
    private const string controlPath = "~/controls/";
    /// <summary>
    /// Folder holding each surface's generated control as name + ".ascx" and name + ".ascx.cs".
    /// Preview loads from it and surface removal deletes from it, so the name computed in
    /// SavePageFormValues is also the file name.
    /// </summary>
    private const string surfacePath = "~/controls/surface/";
    /// <summary>
    /// Folder where both exports write a spreadsheet named after the surface before sending it,
    /// deleting any earlier file with the same name first.
    /// </summary>
    private const string tempPath = "~/upload/temp/";

    /// <summary>
    /// Server controls declared in the markup. The HtmlGenericControl fields such as lookupGroup or
    /// lengthGroup wrap whole option rows of the field editor and are shown or hidden as a unit.
    /// </summary>
    protected LinkButton btnNewSurface;
    protected Repeater rptSurfaceList;
    protected Panel pnlSurfaceList;
    protected ValidationSummary ValidationSummary6;
    protected Label lblResult;
    protected Panel pnlResult;
    protected LinkButton lnkPreview;
    protected HtmlInputText txtSurface;
    protected RequiredFieldValidator RequiredFieldValidator2;
    protected CheckBox chkActive;
    protected CheckBox chkModal;
    protected CheckBox chkPublished;
    protected CheckBox chkDefaultToForm;
    protected CheckBox chkIsWizzard;
    protected Button btnSave;
    protected Button btnCancel;
    protected Button btnNewField;
    protected Label lblPipe;
    protected Button btnGrid;
    protected Label lblPipe2;
    protected Button btnLookCat;
    protected Label lblFieldsFilter;
    protected DropDownList ddTabs;
    protected DropDownList ddGroups;
    protected Repeater rptSurfaceFields;
    protected Panel pnlSurfaceFields;
    protected ValidationSummary ValidationSummary1;
    protected Label lblResultSurfaceField;
    protected Panel pnlResultSurfaceField;
    protected Label lblDisplay;
    protected HtmlInputText txtDisplay;
    protected RequiredFieldValidator RequiredFieldValidator1;
    protected Label lblType;
    protected DropDownList ddFieldTypes;
    protected Label lblLookupCat;
    protected DropDownList ddLookupCategory;
    protected Button btnManagePicklists;
    protected HtmlGenericControl lookupGroup;
    protected Label lblModuleLookup;
    protected DropDownList ddModuleLookup;
    protected HtmlGenericControl moduleLookupGroup;
    protected Label lblContent;
    protected DropDownList ddContent;
    protected HtmlGenericControl content;
    protected Label lblSurfaceApp;
    protected DropDownList ddSurfaceApps;
    protected HtmlGenericControl surfaceApp;
    protected Label lblSurfaceAppField;
    protected DropDownList ddSurfaceAppFields;
    protected HtmlGenericControl surfaceAppFields;
    protected Label lblValidation;
    protected CheckBox chkRequired;
    protected HtmlGenericControl validationGroup;
    protected Label lblDefaultCurrent;
    protected CheckBox chkDefaultCurrent;
    protected HtmlGenericControl defaultDateCurrent;
    protected Label lblIsAutoPostback;
    protected CheckBox chkIsAutoPostback;
    protected HtmlGenericControl isAutoPostback;
    protected Label lblPlaceholder;
    protected HtmlInputText txtPlaceholder;
    protected HtmlGenericControl placeholderGroup;
    protected Label lblComposite;
    protected DropDownList ddComposite;
    protected HtmlGenericControl compositeGroup;
    protected Label lblIsControlled;
    protected CheckBox chkIsControlled;
    protected HtmlGenericControl isControlled;
    protected Label lblControlledValue;
    protected HtmlInputText txtControlledValue;
    protected HtmlGenericControl controlledValue;
    protected Label lblControlText;
    protected HtmlInputText txtControlText;
    protected HtmlGenericControl controlText;
    protected Label lblParent;
    protected DropDownList ddParentFields;
    protected HtmlGenericControl parentGroup;
    protected Label lblSequence;
    protected DropDownList ddSequence;
    protected Label lblMaxLength;
    protected HtmlInputText txtLength;
    protected HtmlGenericControl lengthGroup;
    protected Label lblStatus;
    protected CheckBox chkActiveField;
    protected CheckBox chkHiddenField;
    protected CheckBox chkReadOnlyField;
    protected CheckBox chkGridActive;
    protected CheckBox chkFilter;
    protected CheckBox chkUnique;
    protected Button btnSaveSurfaceField;
    protected Button btnCancelSurfaceField;
    protected Panel pnlSurfaceField;
    protected UpdatePanel upSurfaceFields;
    protected Label lblResultExport;
    protected Panel pnlResultExport;
    protected Label lblExport;
    protected LinkButton lnkExportTemplate;
    protected Label lblImport;
    protected RadAsyncUpload radDataUpload;
    protected LinkButton lnkUpload;
    protected Label lblExportData;
    protected LinkButton lnkExport;
    protected Panel pnlSurfaceApp;
    protected UpdatePanel upSurface;
    protected controls_admin_surfaceLookups surfaceLookups1;
    protected Button btnClosePicklist;
    protected controls_admin_surfaceLookupCategories surfaceLookupCategories1;
    protected Button btnCloseCategory;
    protected controls_admin_surfaceGrids surfaceGrids1;

    /// <summary>
    /// Binds the surface list repeater to all active surfaces ordered by their display text. As in
    /// every handler here, a failure is logged and the browser is redirected to /error with
    /// endResponse false, so the rest of the page life cycle still runs for this request.
    /// </summary>
    private void BindSurfaceData()
    {
        try
        {
            ArrayList oSurfaces = new ArrayList();
            oSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_");
            rptSurfaceList.DataSource = oSurfaces;
            rptSurfaceList.DataBind();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Copies a surface's display text and flags into the editor inputs; the ref parameter is only
    /// read. Passing a new oSurface, as btnNewSurface_Click does, fills the form from that object's
    /// initial values.
    /// </summary>
    private void PopulatePageFormValues(ref oSurface _Surface)
    {
        try
        {
            txtSurface.Value = _Surface.surface;
            chkActive.Checked = _Surface.isActive;
            chkModal.Checked = _Surface.isModal;
            chkPublished.Checked = _Surface.isPublished;
            chkDefaultToForm.Checked = _Surface.isDefaultToForm;
            chkIsWizzard.Checked = _Surface.isWizzard;
            
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Reverse of PopulatePageFormValues: writes the editor inputs back onto the surface object,
    /// which the caller then saves and stores in session.
    /// </summary>
    private void SavePageFormValues(ref oSurface _Surface)
    {
        try
        {
            _Surface.surface = txtSurface.Value;
            _Surface.isActive = chkActive.Checked;
            // The internal name is the display text after utils.stripCharacters with every space
            // removed; if that returns "Person Notes", the name becomes "PersonNotes". This name
            // is the generated file name under surfacePath and the value ddSurfaceApps offers, so
            // changing the display text changes both.
            _Surface.name = utils.stripCharacters(txtSurface.Value).Replace(" ", "");
            _Surface.isModal = chkModal.Checked;
            _Surface.isPublished = chkPublished.Checked;
            _Surface.isDefaultToForm = chkDefaultToForm.Checked;
            _Surface.isWizzard = chkIsWizzard.Checked;
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Shows either the surface list or the surface editor; any other name leaves both panels as
    /// they are but still registers the client script. It also hides the result message, so a
    /// message from an earlier action does not carry over to the other panel.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlSurfaceList":
                pnlSurfaceApp.Visible = false;
                pnlSurfaceList.Visible = true;
                break;
            case "pnlSurfaceApp":
                pnlSurfaceApp.Visible = true;
                pnlSurfaceList.Visible = false;
                break;
            default:
                break;
        }
        
        // Runs the page's setLoadOptions function when the startup script executes after this
        // postback; the typeof check keeps the script from failing on pages where the function is
        // absent.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        
        pnlResult.Visible = false;
    }
    /// <summary>
    /// Reads the module whose recId is pNums.Module.AdminSpaces and, for each row returned, asks
    /// surfaceHandler to build the surface's template from that module's control under controlPath
    /// into surfacePath. It is static and reads nothing from the page, so any handler can call it
    /// once the surface holds its saved values.
    /// </summary>
    private static void BuildControl(oSurface surface)
    {
        ArrayList oModules = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.AdminSpaces).ToString(), "", "pal_");
        foreach (oModule oModule in oModules)
        {
            surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + oModule.control, surfacePath, true);
        }
    }


    /// <summary>
    /// Fills the tab filter with the current surface's fields of type id 1, ordered by sequence. It
    /// prepends "tabs.." with value 0, which the other filters treat as no tab chosen. Without a
    /// surface in session the dropdown keeps whatever items it had.
    /// </summary>
    private void BindFilterTabs()
    {
        oSurface _SurfaceApp = new oSurface();

        try
        {
            if (utils.verifySession("surface"))
            {
                _SurfaceApp = (oSurface)Session["surface"];

                int typeId = 1;//tabs
                // The criteria names and values are comma-joined in the same order, so surface 5
                // gives the value string "5,1" for "surfaceId,surfaceFieldTypeId".
                DataTable otabs = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _SurfaceApp.recId + "," + typeId, "sequence", "pal_");
                ddTabs.DataSource = otabs;
                ddTabs.DataTextField = "surfaceFieldDisplay";
                ddTabs.DataValueField = "recId";
                ddTabs.DataBind();
                ddTabs.Items.Insert(0, new ListItem("tabs..", "0"));
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }
    /// <summary>
    /// Fills the group filter with the surface's type id 2 fields and prepends "groups.." with
    /// value 0. When a tab is chosen, only the children of that tab are listed.
    /// </summary>
    private void BindFilterGroups()
    {
        oSurface _SurfaceApp = new oSurface();

        try
        {
            if (utils.verifySession("surface"))
            {
                _SurfaceApp = (oSurface)Session["surface"];

                int typeId = 2;//groups
                int tabId = 0;

                // A non-numeric selection fails TryParse and leaves tabId at 0, which falls
                // through to listing every group of the surface.
                if (ddTabs.SelectedValue != null && ddTabs.SelectedValue != "0")
                    int.TryParse(ddTabs.SelectedValue, out tabId);


                DataTable oGroups = new DataTable();
                // With tab 12 selected on surface 5, the criteria become
                // "surfaceId,surfaceFieldTypeId,parentId" with "5,2,12", so only groups whose
                // parent is that tab are listed.
                if (tabId > 0)
                    oGroups = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,parentId", _SurfaceApp.recId + "," + typeId + "," + tabId, "sequence", "pal_");
                else
                    oGroups = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _SurfaceApp.recId + "," + typeId, "sequence", "pal_");

                ddGroups.DataSource = oGroups;
                ddGroups.DataTextField = "surfaceFieldDisplay";
                ddGroups.DataValueField = "recId";
                ddGroups.DataBind();
                ddGroups.Items.Insert(0, new ListItem("groups..", "0"));
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }
    /// <summary>
    /// Binds the field type dropdown to active field types ordered by recId, then calls
    /// ToggleFieldTypes so the editor rows match the type selected after binding. ToggleFieldTypes
    /// parses the selected value, so this binding must come before it.
    /// </summary>
    private void BindFieldTypes()
    {
        try
        {
            DataTable oFieldTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldType), "isActive", "1", "recId", "pal_");
            ddFieldTypes.DataSource = oFieldTypes;
            ddFieldTypes.DataTextField = "surfaceFieldType";
            ddFieldTypes.DataValueField = "recId";
            ddFieldTypes.DataBind();

            ToggleFieldTypes();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Builds the parent dropdown for the field being edited. Groups (type id 2) are the parents of
    /// ordinary fields, while a group gets tabs (type id 1) as its parents. No placeholder is
    /// added, so after binding the first row is selected, and SaveFieldFormValues uses it unless
    /// the user picks another.
    /// </summary>
    private void BindParentFields()
    {
        oSurface _SurfaceApp = new oSurface();

        try
        {
            if (utils.verifySession("surface"))
            {
                _SurfaceApp = (oSurface)Session["surface"];
                int typeId = 2;

                // ddFieldTypes must already be bound; an empty selection makes int.Parse throw,
                // and the catch turns that into a redirect to /error.
                if (int.Parse(ddFieldTypes.SelectedValue) == ((int)pNums.FieldType.group))
                    typeId = 1;


                DataTable oFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _SurfaceApp.recId + "," + typeId, "sequence", "pal_");
                ddParentFields.DataSource = oFields;
                ddParentFields.DataTextField = "surfaceFieldDisplay";
                ddParentFields.DataValueField = "recId";
                ddParentFields.DataBind();
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Rebinds both lookup dropdowns of the field editor. Picklist categories are keyed by recId.
    /// Picklist modules are keyed by their objectName rather than recId, which is what
    /// SaveFieldFormValues stores as relationalObject. Each list starts with a "select..." item of
    /// value 0.
    /// </summary>
    private void BindLookupCategories()
    {
        try
        {
            DataTable oCategories;
            oCategories = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookupCategory), "isActive", "1", "lookupCategory", "pal_");

            ddLookupCategory.DataSource = oCategories;
            ddLookupCategory.DataValueField = "recId";
            ddLookupCategory.DataTextField = "lookupCategory";
            ddLookupCategory.DataBind();

            ddLookupCategory.Items.Insert(0, new ListItem("select...", "0"));
            //Modules
            DataTable oModules;
            oModules = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "isActive,isPicklist", "1,1", "module", "pal_");
            // Modules are added item by item instead of data-bound, so the list is cleared first.
            // This method runs again whenever a lookup modal closes and would otherwise repeat
            // every module.
            ddModuleLookup.Items.Clear();

            foreach (DataRow row in oModules.Rows)
            {
                ddModuleLookup.Items.Add(new ListItem(row["module"].ToString(), row["objectName"].ToString()));
            }
            ddModuleLookup.Items.Insert(0, new ListItem("select...", "0"));

        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }
    /// <summary>
    /// Binds the field repeater to the current surface's fields ordered by sequence and then
    /// parent, filtered by the tab and group dropdowns, and refreshes the outer update panel.
    /// </summary>
    private void BindSurfaceFields()
    {
        oSurface _SurfaceApp = new oSurface();
        ArrayList oSurfaceFields = new ArrayList();

        try
        {
            if (utils.verifySession("surface"))
            {
                _SurfaceApp = (oSurface)Session["surface"];

                int groupId = 0;

                // A selected group takes precedence over a selected tab, and either one filters by
                // parentId. Choosing tab 12 with no group therefore shows only fields whose parent
                // is 12, not the fields inside that tab's groups.
                if (ddGroups.SelectedValue != null && ddGroups.SelectedValue != "0")
                    int.TryParse(ddGroups.SelectedValue, out groupId);
                else if (ddTabs.SelectedValue != null && ddTabs.SelectedValue != "0")
                    int.TryParse(ddTabs.SelectedValue, out groupId);

                if (groupId > 0)
                    oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId, parentId", _SurfaceApp.recId + "," + groupId, "sequence,parentId", "pal_");
                else
                    oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", _SurfaceApp.recId.ToString(), "sequence,parentId", "pal_");

                rptSurfaceFields.DataSource = oSurfaceFields;
                rptSurfaceFields.DataBind();
            }
            else
            {
                // With no surface in session, as for a brand new surface, the repeater is emptied.
                rptSurfaceFields.DataSource = null;
                rptSurfaceFields.DataBind();
            }

            // The grid options button and its separator appear only when the repeater produced at
            // least one row.
            lblPipe.Visible = rptSurfaceFields.Items.Count > 0;
            btnGrid.Visible = rptSurfaceFields.Items.Count > 0;
            upSurface.Update();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Adds positions 0 through 49 with equal text and value. It appends without clearing, so it is
    /// called only on the first request. PopulateFieldFormValues selects a stored sequence by
    /// value; a sequence outside this range makes that selection throw, and the catch redirects to
    /// /error.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int i = 0; i < 50; i++)
            {
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }

        }
        catch (Exception ex) { framework_library.exception.HandleException("Content:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Switches between the field list and the field editor inside the surface editor and hides the
    /// field result message; an unknown name only hides the message.
    /// </summary>
    private void TogglePanelsSurfaceFields(string panelName)
    {
        switch (panelName)
        {
            case "pnlSurfaceFields":
                pnlSurfaceField.Visible = false;
                pnlSurfaceFields.Visible = true;
                break;
            case "pnlSurfaceField":
                pnlSurfaceField.Visible = true;
                pnlSurfaceFields.Visible = false;
                break;
            default:
                break;
        }

        pnlResultSurfaceField.Visible = false;
    }
    /// <summary>
    /// Loads a field into the editor, and the order of steps matters. The field type is selected
    /// before BindParentFields because the parent list depends on it. The relational surface is
    /// selected and its fields are bound before the relational field is chosen, so that value can
    /// be found in the list.
    /// </summary>
    private void PopulateFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            chkActiveField.Checked = _SurfaceField.isActive;
            chkGridActive.Checked = _SurfaceField.isGrid;
            chkFilter.Checked = _SurfaceField.isFilter;
            chkRequired.Checked = _SurfaceField.required;
            chkIsAutoPostback.Checked = _SurfaceField.isAutoPostback;
            chkHiddenField.Checked = _SurfaceField.isHidden;
            chkReadOnlyField.Checked = _SurfaceField.isReadOnly;
            chkUnique.Checked = _SurfaceField.isUnique;
            txtLength.Value = _SurfaceField.length.ToString();
            txtDisplay.Value = _SurfaceField.surfaceFieldDisplay;
            txtPlaceholder.Value = _SurfaceField.placeholder;
            // A type id missing from the active types leaves the dropdown on its current selection
            // instead of throwing.
            if (ddFieldTypes.Items.FindByValue(_SurfaceField.surfaceFieldTypeId.ToString()) != null)
                ddFieldTypes.SelectedValue = _SurfaceField.surfaceFieldTypeId.ToString();

            BindParentFields();

            ddSequence.SelectedValue = _SurfaceField.sequence.ToString();

            ddLookupCategory.SelectedValue = _SurfaceField.lookupCategory.ToString();
            // An empty relationalObject leaves the module dropdown on its current item.
            if (_SurfaceField.relationalObject.ToString().Length > 0)
                ddModuleLookup.SelectedValue = _SurfaceField.relationalObject.ToString();

            // A parent id of 0 or less keeps the first parent row chosen by BindParentFields.
            if (_SurfaceField.parentId > 0)
                ddParentFields.SelectedValue = _SurfaceField.parentId.ToString();

            // relationalSurface holds a surface name, matching the name values of ddSurfaceApps.
            // An unknown name falls back to the value 0 placeholder.
            if (ddSurfaceApps.Items.FindByValue(_SurfaceField.relationalSurface) != null)
            {
                ddSurfaceApps.SelectedValue = _SurfaceField.relationalSurface;
                BindSurfaceAppFields(_SurfaceField.relationalSurface);
            }
            else
                ddSurfaceApps.SelectedValue = "0";

            if (ddSurfaceAppFields.Items.FindByValue(_SurfaceField.relationalFields) != null)
                ddSurfaceAppFields.SelectedValue = _SurfaceField.relationalFields;
            else
                ddSurfaceAppFields.SelectedValue = "0";

            // contentId is shared by two field types. Type id 18 shows it in the content dropdown
            // and type id 24 in the composite dropdown, whose values are canvasId, so for type 24
            // it holds a canvas id.
            if (_SurfaceField.contentId != 0)
            {
                if (_SurfaceField.surfaceFieldTypeId == 18)
                    ddContent.SelectedValue = _SurfaceField.contentId.ToString();
                if (_SurfaceField.surfaceFieldTypeId == 24)
                    ddComposite.SelectedValue = _SurfaceField.contentId.ToString();
            }
            // The controlled value row follows the checkbox here, as it does in
            // chkIsControlled_CheckedChanged.
            chkIsControlled.Checked = _SurfaceField.isControlled;
            if (chkIsControlled.Checked)
                controlledValue.Visible = true;
            else
                controlledValue.Visible = false;

            txtControlledValue.Value = _SurfaceField.controlledValue;
            txtControlText.Value = _SurfaceField.controlText;

        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Copies the editor inputs onto a field object and derives its surfaceFieldName from the
    /// field's place in the tab, group and field hierarchy. Settings that apply only to some types
    /// are written only for those type ids, so an edited field keeps its earlier values for the
    /// rest.
    /// </summary>
    private void SaveFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            _SurfaceField.isActive = chkActiveField.Checked;
            _SurfaceField.isFilter = chkFilter.Checked;
            _SurfaceField.isGrid = chkGridActive.Checked;
            _SurfaceField.required = chkRequired.Checked;
            _SurfaceField.isAutoPostback = chkIsAutoPostback.Checked;
            _SurfaceField.isHidden = chkHiddenField.Checked;
            _SurfaceField.isReadOnly = chkReadOnlyField.Checked;
            _SurfaceField.isUnique = chkUnique.Checked;
            int _length = 0;
            // Blank or non-numeric length input becomes 0.
            int.TryParse(txtLength.Value, out _length);
            _SurfaceField.length = _length;
            int _parentId = 0;
            int.TryParse(ddParentFields.SelectedValue, out _parentId);
            _SurfaceField.parentId = _parentId;

            int sequence = 0;
            // The sequence is read from the item text, which equals its value as BindSequence
            // builds it.
            int.TryParse(ddSequence.SelectedItem.Text, out sequence);
            _SurfaceField.sequence = sequence;

            _SurfaceField.surfaceFieldDisplay = txtDisplay.Value;
            _SurfaceField.placeholder = txtPlaceholder.Value;

            int fieldTypeId = 0;
            int.TryParse(ddFieldTypes.SelectedValue, out fieldTypeId);

            _SurfaceField.surfaceFieldTypeId = fieldTypeId;

            // Naming depends on the type. A tab or a lookup field uses its display text alone, a
            // group is prefixed by its parent tab's text, and any other field is prefixed by its
            // tab and its group. Each part passes through utils.stripCharacters with spaces
            // removed, and the parts are joined with "_".
            if (ddFieldTypes.SelectedValue != ((int)pNums.FieldType.tab).ToString())
            {
                if (ddFieldTypes.SelectedValue != ((int)pNums.FieldType.lookupField).ToString())
                {
                    if (ddFieldTypes.SelectedValue != ((int)pNums.FieldType.group).ToString())
                    {
                        int iParentId = 0;
                        string tabDisplay = string.Empty;
                        // The selected parent is a group, and that group's own parentId leads to
                        // the tab whose display text becomes the first name part. Without a
                        // selected parent, the tab part stays empty.
                        if (ddParentFields.SelectedValue != string.Empty)
                        {
                            iParentId = int.Parse(ddParentFields.SelectedValue);
                            foreach (oSurfaceField oSurfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", iParentId.ToString(), "", "pal_"))
                            {
                                foreach (oSurfaceField oTab in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", oSurfaceField.parentId.ToString(), "", "pal_"))
                                    tabDisplay = oTab.surfaceFieldDisplay;
                            }
                        }
                        // For display "First Name" in group "Contact" under tab "Person", and
                        // assuming stripCharacters leaves those letters alone, the name is
                        // "Person_Contact_FirstName". btnSaveSurfaceField_Click checks this name
                        // for uniqueness within the surface.
                        _SurfaceField.surfaceFieldName = utils.stripCharacters(tabDisplay).Replace(" ", "") + "_" + utils.stripCharacters(ddParentFields.SelectedItem?.Text).Replace(" ", "") + "_" + utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
                    }
                    else
                    {
                        // A group is named after its parent tab and then its display text, for
                        // example "Person_Contact".
                        _SurfaceField.surfaceFieldName = utils.stripCharacters(ddParentFields.SelectedItem?.Text).Replace(" ", "") + "_" + utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
                    }
                }
                else
                {
                    _SurfaceField.surfaceFieldName = utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
                }
            }
            else
            {
                _SurfaceField.surfaceFieldName = utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
            }
            // Value 0 is the "select..." item, so a field without a category stores 0.
            _SurfaceField.lookupCategory = int.Parse(ddLookupCategory.SelectedValue);
            // The module is written only when a real module is chosen; picking "select..." leaves
            // the stored relationalObject unchanged.
            if (ddModuleLookup.SelectedIndex > 0)
                _SurfaceField.relationalObject = ddModuleLookup.SelectedValue;

            // Only type ids 11 and 13 keep a relational surface name, and every other type stores
            // an empty string. The relational field value is copied for all types and is "0" when
            // none is chosen.
            string surfaceName = "";
            if (_SurfaceField.surfaceFieldTypeId == 11 || _SurfaceField.surfaceFieldTypeId == 13)
                surfaceName = ddSurfaceApps.SelectedValue;

            _SurfaceField.relationalSurface = surfaceName;
            _SurfaceField.relationalFields = ddSurfaceAppFields.SelectedValue;
            if (_SurfaceField.surfaceFieldTypeId == 18)
            {
                int contentId = 0;
                int.TryParse(ddContent.SelectedValue, out contentId);
                _SurfaceField.contentId = contentId;
            }
            // defaultToCurrent is written for type id 7 only, isControlled and controlledValue for
            // type id 4 only, and controlText for type ids 10, 8 and 23.
            if (_SurfaceField.surfaceFieldTypeId == 7)
                _SurfaceField.defaultToCurrent = chkDefaultCurrent.Checked;
            if (_SurfaceField.surfaceFieldTypeId == 4)
            {
                _SurfaceField.isControlled = chkIsControlled.Checked;
                _SurfaceField.controlledValue = txtControlledValue.Value;
            }
            if (_SurfaceField.surfaceFieldTypeId == 10 || _SurfaceField.surfaceFieldTypeId == 8 || _SurfaceField.surfaceFieldTypeId == 23)
                _SurfaceField.controlText = txtControlText.Value;

            // Type id 24 takes contentId from the composite dropdown, whose values are canvasId
            // rather than a content recId.
            if (_SurfaceField.surfaceFieldTypeId == 24)
            {
                int contentId = 0;
                int.TryParse(ddComposite.SelectedValue, out contentId);
                _SurfaceField.contentId = contentId;
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Sets which option rows of the field editor are visible for the selected field type. Every
    /// row is first reset to a default state, and the switch then changes only what differs for
    /// that type, so a new case needs to list just its differences. It also rebinds the parent
    /// list, because the kind of parent offered depends on the type.
    /// </summary>
    private void ToggleFieldTypes()
    {
        try
        {
            lookupGroup.Visible = false;
            moduleLookupGroup.Visible = false;
            validationGroup.Visible = true;
            lengthGroup.Visible = true;
            surfaceApp.Visible = false;
            surfaceAppFields.Visible = false;
            content.Visible = false;
            defaultDateCurrent.Visible = false;
            isControlled.Visible = false;
            controlledValue.Visible = false;
            controlText.Visible = false;
            isAutoPostback.Visible = false;
            parentGroup.Visible = true;
            BindParentFields();
            chkGridActive.Visible = true;
            chkFilter.Visible = true;
            chkHiddenField.Visible = true;
            chkReadOnlyField.Visible = true;
            placeholderGroup.Visible = false;
            compositeGroup.Visible = false; 
            chkUnique.Visible = false;

            
            // The selected value is parsed and converted to the enum. A number with no matching
            // case takes the default branch and keeps the reset state.
            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), int.Parse(ddFieldTypes.SelectedValue)))
            {
                // A tab is top level, so the parent row is hidden along with the validation and
                // length rows and the grid, filter and hidden flags.
                case pNums.FieldType.tab:
                    parentGroup.Visible = false;
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    chkGridActive.Visible = false;
                    chkFilter.Visible = false;     
                    chkHiddenField.Visible = false;
                    chkReadOnlyField.Visible = true;
                    break;
                case pNums.FieldType.group:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    chkGridActive.Visible = false;
                    chkFilter.Visible = false;    
                    chkHiddenField.Visible = true;
                    chkReadOnlyField.Visible = false;
                    break;
                case pNums.FieldType.text:
                    isAutoPostback.Visible = true;
                    placeholderGroup.Visible = true;
                    chkUnique.Visible = true;
                    break;
                case pNums.FieldType.number:
                    isAutoPostback.Visible = true;
                    isControlled.Visible = true;
                    // The controlled value row is shown only when the checkbox is already ticked;
                    // chkIsControlled_CheckedChanged handles later changes.
                    if (chkIsControlled.Checked)
                        controlledValue.Visible = true;
                    chkUnique.Visible = true;
                    break;
                case pNums.FieldType.decimal_number:
                    isAutoPostback.Visible = true;
                    break;
                case pNums.FieldType.picklist:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    // The lookup label text is set only in the picklist and radio button list
                    // cases, which are the only cases that show the lookup row.
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    break;
                case pNums.FieldType.date:
                    isAutoPostback.Visible = true;
                    lengthGroup.Visible = false;
                    defaultDateCurrent.Visible = true;

                    break;
                case pNums.FieldType.boolean:
                    isAutoPostback.Visible = true;
                    lengthGroup.Visible = false;
                    controlText.Visible = true;//caption attribute

                    break;
                case pNums.FieldType.radioButtonList:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "RadioButtonList Category";
                    lengthGroup.Visible = false;
                    break;
                case pNums.FieldType.button:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;//caption attribute
                    validationGroup.Visible = false;
                    break;
                case pNums.FieldType.surfaceApp:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    validationGroup.Visible = false;
                    break;
                case pNums.FieldType.fileUploader:
                    lengthGroup.Visible = false;
                    break;
                case pNums.FieldType.surfaceAppField:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    surfaceAppFields.Visible = true;
                    validationGroup.Visible = false;
                    break;
                case pNums.FieldType.content:
                    content.Visible = true;
                    lengthGroup.Visible = false;
                    validationGroup.Visible = false;
                    break;
                case pNums.FieldType.placeholder:
                    lengthGroup.Visible = false;
                    break;
                case pNums.FieldType.caption:
                    isAutoPostback.Visible = false;
                    placeholderGroup.Visible = true;
                    break;
                case pNums.FieldType.note:
                    lengthGroup.Visible = false;
                    break;
                case pNums.FieldType.debtors:
                    lengthGroup.Visible = false;
                    break;
                case pNums.FieldType.mediswitch_msv:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    break;
                case pNums.FieldType.composite:
                    lengthGroup.Visible = false;
                    compositeGroup.Visible = true;
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Binds the relational surface dropdown to active surfaces with the surface name as value.
    /// relationalSurface stores names, and btnSaveSurfaceField_Click compares it with the current
    /// surface's name. It also puts the placeholder into the relational field dropdown before any
    /// surface is chosen.
    /// </summary>
    private void BindSurfaceApps()
    {
        try
        {
            ArrayList oSurfaceApps = new ArrayList();
            oSurfaceApps = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_");
            ddSurfaceApps.DataSource = oSurfaceApps;
            ddSurfaceApps.DataTextField = "surface";
            ddSurfaceApps.DataValueField = "name";
            ddSurfaceApps.DataBind();

            ddSurfaceApps.Items.Insert(0, new ListItem("Select Surface", "0"));
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Binds the relational field dropdown to the active fields, keyed by recId, of the surface
    /// with the given name, then prepends a value 0 placeholder. The binding sits inside the loop,
    /// so it runs once for each surface found with that name and the last one wins.
    /// </summary>
    private void BindSurfaceAppFields(string surfaceName)
    {
        try
        {
            ArrayList oSurfaceApps = new ArrayList();
            foreach (oSurface oSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", surfaceName, "", "pal_"))
            {
                oSurfaceApps = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", oSurface.recId + ",1", "", "pal_");
                ddSurfaceAppFields.DataSource = oSurfaceApps;
                ddSurfaceAppFields.DataTextField = "surfaceFieldDisplay";
                ddSurfaceAppFields.DataValueField = "recId";
                ddSurfaceAppFields.DataBind();
            }

            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception ex) { framework_library.exception.HandleException("canvas:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Binds the content dropdown to active content items by title, keyed by recId, with a value 0
    /// placeholder.
    /// </summary>
    private void BindContent()
    {
        try
        {
            ArrayList oContents = new ArrayList();
            oContents = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "title", "pal_");
            ddContent.DataSource = oContents;
            ddContent.DataTextField = "title";
            ddContent.DataValueField = "recId";
            ddContent.DataBind();

            ddContent.Items.Insert(0, new ListItem("Select Content", "0"));
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Binds the composite dropdown keyed by canvasId, the value SaveFieldFormValues stores as
    /// contentId for type id 24.
    /// </summary>
    private void BindComposite()
    {
        try
        {
            ArrayList oComposites = new ArrayList();
            oComposites = xData.GetTypedByCriteriaSpecific("recId", typeof(oComposite), "", "", "composite", "pal_");
            ddComposite.DataSource = oComposites;
            ddComposite.DataTextField = "composite";
            ddComposite.DataValueField = "canvasId";
            ddComposite.DataBind();

            ddComposite.Items.Insert(0, new ListItem("Select Composite", "0"));
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, 0); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// On the first request, binds the surface list and every dropdown once; later postbacks rely
    /// on view state for those items. BindFieldTypes comes first among the field editor bindings
    /// because it also toggles the editor rows.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                BindSurfaceData();
                BindFieldTypes();
                BindSequence();
                BindLookupCategories();
                BindSurfaceApps();
                BindContent();
                BindComposite();
            }
            else
            {

                // On every postback, a startup script calls setLoadOptionsSwitches.
                ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "window.onload = setLoadOptionsSwitches();", true);
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Shows the surface held in session inside the master page's preview modal. The generated
    /// control is built first when its .ascx.cs file is missing. It is then loaded from
    /// surfacePath, given the surface and added to the placeholder.
    /// </summary>
    protected void lnkPreview_Click(object sender, EventArgs e)
    {
        oSurface _SurfaceApp = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                _SurfaceApp = (oSurface)Session["surface"];

                // The surface is also stored under "surfaceApp".
                Session["surfaceApp"] = _SurfaceApp;
                // plcPreview and upPreview are looked up on the master page, not on this control.
                PlaceHolder oPlaceholder = (PlaceHolder)Page.Master.FindControl("plcPreview");
                UpdatePanel oUpdatePanel = (UpdatePanel)Page.Master.FindControl("upPreview");

                if (!File.Exists(Server.MapPath(surfacePath + _SurfaceApp.name + ".ascx.cs")))
                    BuildControl(_SurfaceApp);

                //ensure added control is always created into an empty placeholder
                oPlaceholder.Controls.Clear();
                // The loaded control must implement ISurfaceBase; otherwise the cast throws and
                // the catch redirects to /error.
                ISurfaceBase obj = (ISurfaceBase)LoadControl(surfacePath + _SurfaceApp.name + ".ascx");
                obj.SurfaceApp = _SurfaceApp;

                oPlaceholder.Controls.Add((Control)obj);
                oUpdatePanel.Update();
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModalPreview", "$('#modPreview').modal();", true);
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }


    /// <summary>
    /// Opens the surface editor for a new surface. Removing "surface" and "surfaceField" from
    /// session makes the next saves take the create branches. The field list is bound with no
    /// surface, so it comes back empty.
    /// </summary>
    protected void btnNewSurface_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlSurfaceApp");
            Session["surfaceId"] = 0;
            utils.disposeSession("surface");//remove any surfaceapp object session
            oSurface _Surface = new oSurface();

            PopulatePageFormValues(ref _Surface);

            //reset surface fields session
            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");//remove any surface field object session
            BindSurfaceFields();
            BindFilterTabs();
            BindFilterGroups();

            TogglePanelsSurfaceFields("pnlSurfaceFields");
            upSurfaceFields.Update();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Opens the surface editor for the list row whose link carries the surface recId as
    /// CommandArgument. Only the first matching record is used. It fills the form and becomes the
    /// session surface before the field list and filters are bound, because those read the session.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {

        oSurface _Surface = new oSurface();
        ArrayList oSurfaces = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceId = int.Parse(((LinkButton)sender).CommandArgument);
                // A recId of 0 or less does nothing.
                if (surfaceId > 0)
                {
                    Session["surfaceId"] = surfaceId;
                    oSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_");
                    foreach (oSurface oSurface in oSurfaces)
                    {
                        _Surface = oSurface;
                        PopulatePageFormValues(ref _Surface);
                        Session["surface"] = _Surface;
                        break;
                    }
                    TogglePanels("pnlSurfaceApp");
                    BindSurfaceFields();
                    BindFilterTabs();
                    BindFilterGroups();
                    TogglePanelsSurfaceFields("pnlSurfaceFields");
                }
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }
    /// <summary>
    /// Deletes a surface and everything keyed to it. The deletes run in order (field data, items,
    /// fields, grid options, then the surface itself), and the &amp;&amp; chain stops at the first
    /// one that returns false. The two files under surfacePath are removed only after every delete
    /// succeeds.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceId = int.Parse(((LinkButton)sender).CommandArgument);
                // The lookup confirms the surface exists and supplies its name for the file paths;
                // an unknown recId deletes nothing.
                foreach (oSurface oSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_"))
                {
                    //delete any surface objects based on selected object
                    if (
                        xData.DeleteTyped("surfaceId", surfaceId.ToString(), typeof(oSurfaceFieldData), "pal_") &&
                        xData.DeleteTyped("surfaceId", surfaceId.ToString(), typeof(oSurfaceItem), "pal_") &&
                        xData.DeleteTyped("surfaceId", surfaceId.ToString(), typeof(oSurfaceField), "pal_") &&
                        xData.DeleteTyped("surfaceId", surfaceId.ToString(), typeof(oSurfaceGridOptions), "pal_") &&
                        xData.DeleteTyped("recId", surfaceId.ToString(), typeof(oSurface), "pal_")
                    )
                    {
                        //delete surface
                        File.Delete(HttpContext.Current.Server.MapPath(surfacePath + oSurface.name + ".ascx"));
                        File.Delete(HttpContext.Current.Server.MapPath(surfacePath + oSurface.name + ".ascx.cs"));
                        BindSurfaceData();
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected Surface was deleted successfully.";
                    }

                }
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }

    /// <summary>
    /// Leaves the editor. It clears the session surface so a later save creates a new one, then
    /// refreshes and shows the list.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["surfaceId"] = 0;
            utils.disposeSession("surface");
            BindSurfaceData();

            TogglePanels("pnlSurfaceList");
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }
    /// <summary>
    /// Saves the surface editor. With a surface in session it updates that record; otherwise it
    /// creates one unless a surface with the same display text already exists. After success in
    /// either branch, the control files are rebuilt, the session is refreshed with the saved object
    /// and the list is rebound.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oSurface _Surface = new oSurface();


        try
        {

            if (utils.verifySession("surface"))
            {
                _Surface = (oSurface)Session["surface"];
                SavePageFormValues(ref _Surface);
                //update surfaceApp
                if (xData.UpdateTyped("recId", _Surface.recId.ToString(), typeof(oSurface), _Surface, "pal_"))
                {
                    BuildControl(_Surface);

                    Session["surfaceId"] = _Surface.recId;
                    Session["surface"] = _Surface;
                    BindSurfaceData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                //new surface app
                if (!xData.VerifyExists("recId", typeof(oSurface), "surface", txtSurface.Value, "", "pal_"))
                {
                    // SavePageFormValues runs afterwards, so isActive ends up as the checkbox
                    // value.
                    _Surface.isActive = true;
                    _Surface.dateCreated = DateTime.Now;
                    SavePageFormValues(ref _Surface);

                    //save surfaceApp
                    _Surface.recId = xData.SaveTyped("recId", typeof(oSurface), _Surface, "pal_");

                    // SaveTyped returns the new recId; a value of 0 or less is treated as a failed
                    // save, and nothing else happens.
                    if (_Surface.recId > 0)
                    {
                        //create surface apps raw file
                        BuildControl(_Surface);

                        Session["surfaceId"] = _Surface.recId;
                        Session["surface"] = _Surface;

                        BindSurfaceData();
                        pnlResult.Visible = true;
                        lblResult.Text = "your surface app was created successfully.";

                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A surface app with this name already exists on the system";
                }
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }

    /// <summary>
    /// Rebinds the lookup dropdowns after the picklist modal closes, since picklists may have
    /// changed there, and refreshes the field panel.
    /// </summary>
    protected void btnClosePicklist_Click(object sender, EventArgs e)
    {
        try
        {
            BindLookupCategories();
            upSurfaceFields.Update();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Does the same refresh as btnClosePicklist_Click.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    { 
        try
        {
            BindLookupCategories();
            upSurfaceFields.Update();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }
    /// <summary>
    /// After the category modal closes, refreshes the categories both here and in the picklist
    /// control, then reopens the picklist modal.
    /// </summary>
    protected void btnCloseCategory_Click(object sender, EventArgs e)
    {
        try
        {
            //reload categories only after its saved on modal
            BindLookupCategories(); 
            surfaceLookups1.ReloadControl();
            upSurfaceFields.Update();
            // The startup script reopens the picklist modal on the client.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModal", "$('#modLoookups').modal();", true);
        }
        catch (Exception ex) { framework_library.exception.HandleException("surfaceLookups", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
        
    }
    /// <summary>
    /// Only opens the picklist modal through a client script; no server data changes.
    /// </summary>
    protected void btnManagePicklists_Click(object sender, EventArgs e)
    { 
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModal", "$('#modLoookups').modal();", true);
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }

    /// <summary>
    /// Only opens the lookup category modal through a client script.
    /// </summary>
    protected void btnLookCat_Click(object sender, EventArgs e)
    {

        try
        { 
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myCatModal", "$('#modLookupCategories').modal();", true);
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }

    /// <summary>
    /// Saves the surface first through btnSave_Click, so a new surface gets a record and a session
    /// entry before the grid options control reloads. Then it opens the grid options modal.
    /// </summary>
    protected void btnGrid_Click(object sender, EventArgs e)
    {
        try
        {
            btnSave_Click(sender,e);
            surfaceGrids1.ReloadControl();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myGridOptionsModal", "$('#modGridOptions').modal();", true);
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Refreshes the field panel after the grid options modal closes.
    /// </summary>
    protected void btnCloseGridOptions_Click(object sender, EventArgs e)
    {
        try
        {
            upSurfaceFields.Update();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }


    /// <summary>
    /// Stores the uploaded spreadsheet for a later import, but only when a surface is in session.
    /// The relative path resolves against the current request. The file always gets the fixed name
    /// data.xlsx, so each upload replaces the previous one, and lnkUpload_Click reads it from the
    /// same place.
    /// </summary>
    protected void radDataUpload_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                if (File.Exists(Server.MapPath("upload/data/data.xlsx")))
                {
                    File.Delete(Server.MapPath("upload/data/data.xlsx"));
                }

                oSurface _SurfaceApp = (oSurface)Session["surface"];

                utils.validateFolder(Server.MapPath("upload/data/"));
                radDataUpload.TargetFolder = Server.MapPath("upload/data/");
                string _FileName = "data.xlsx";
                e.File.SaveAs(radDataUpload.TargetFolder + _FileName, true);
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Imports the stored spreadsheet into the session surface. Nothing happens when the file is
    /// missing or has no rows; only a successful import rebuilds the control files and shows the
    /// message.
    /// </summary>
    protected void lnkUpload_Click(object sender, EventArgs e)
    {
        DataTable _Data = new DataTable();
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface _SurfaceApp = (oSurface)Session["surface"];

                if (File.Exists(Server.MapPath("upload/data/data.xlsx")))
                {
                    _Data = utils.getDataTableFromExcel(Server.MapPath("upload/data/data.xlsx"));
                    if (_Data.Rows.Count > 0)
                    {
                        // ImportDataToSurface receives the sheet and the surface recId and reports
                        // success as a bool.
                        if (surfaceHandler.ImportDataToSurface(_Data, _SurfaceApp.recId))
                        {
                            BuildControl(_SurfaceApp);
                            pnlResultExport.Visible = true;                        
                            lblResultExport.Text = "Data imported sucessfully.";
                        }
                    }                 
                }

                
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }


    /// <summary>
    /// Sends an empty spreadsheet with the surface's data columns as an import template. Clear
    /// removes the rows but keeps the columns, and the itemID and surfaceId columns are dropped
    /// before export.
    /// </summary>
    protected void lnkExportTemplate_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface oSurface = (oSurface)Session["surface"];

                DataTable oData = xData.GetSurfaceDataAll(oSurface.recId, false);
                oData.Clear();
                if (System.IO.File.Exists(Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx")))
                    System.IO.File.Delete(Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx"));


                oData.Columns.Remove("itemID");
                oData.Columns.Remove("surfaceId");

                // Underscores in column names become "-:-", so a column "Person_Contact_FirstName"
                // is exported as "Person-:-Contact-:-FirstName".
                foreach (DataColumn col in oData.Columns)
                {
                    col.ColumnName = col.ColumnName.Replace("_", "-:-");
                }

                utils.ExportDataTabletoExcel(oData, Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx"));

                // The file replaces the page output. The response is cleared, the spreadsheet is
                // streamed as an attachment named after the surface, and further content is
                // suppressed before the request is completed.
                Response.Clear();
                Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx");
                Response.TransmitFile(Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx"));
                Response.Flush();
                Response.SuppressContent = true;
                ApplicationInstance.CompleteRequest();

                pnlResultExport.Visible = true;
                lblResultExport.Text = "Template exported sucessfully.";
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }

    /// <summary>
    /// Works like lnkExportTemplate_Click but keeps the rows, so the download holds the surface's
    /// data.
    /// </summary>
    protected void lnkExport_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface oSurface = (oSurface)Session["surface"];

                DataTable oData = xData.GetSurfaceDataAll(oSurface.recId, false);
                if (System.IO.File.Exists(Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx")))
                    System.IO.File.Delete(Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx"));

                oData.Columns.Remove("itemID");
                oData.Columns.Remove("surfaceId");

                foreach (DataColumn col in oData.Columns)
                {
                    col.ColumnName = col.ColumnName.Replace("_", "-:-");
                }

                utils.ExportDataTabletoExcel(oData, Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx"));

                Response.Clear();
                Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx");
                Response.TransmitFile(Server.MapPath(tempPath + utils.stripCharacters(oSurface.surface).Replace(" ", "") + ".xlsx"));
                Response.Flush();
                Response.SuppressContent = true;
                ApplicationInstance.CompleteRequest();

                pnlResultExport.Visible = true;
                lblResultExport.Text = "Data exported sucessfully.";
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }


    /// <summary>
    /// Rebinds the groups for the newly chosen tab before the fields, because BindSurfaceFields
    /// filters by the group dropdown first.
    /// </summary>
    protected void ddTabs_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindFilterGroups();
            BindSurfaceFields();
        }

        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Refreshes the field list for the chosen group.
    /// </summary>
    protected void ddGroups_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindSurfaceFields();
        }

        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Replaces the numeric field type id shown in each row's lblFieldType label with a readable
    /// name. Header and footer rows have ItemIndex -1 and are skipped, and a type without a case
    /// keeps its number.
    /// </summary>
    protected void rptSurfaceFields_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            if (e.Item.ItemIndex != -1)
            {
                Label oLbl = (Label)e.Item.FindControl("lblFieldType");
                switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), int.Parse(oLbl.Text)))
                {
                    case pNums.FieldType.tab:
                        oLbl.Text = "Tab";
                        break;
                    case pNums.FieldType.group:
                        oLbl.Text = "Group";
                        break;
                    case pNums.FieldType.text:
                        oLbl.Text = "Text";
                        break;
                    case pNums.FieldType.number:
                        oLbl.Text = "Number";
                        break;
                    case pNums.FieldType.decimal_number:
                        oLbl.Text = "Decimal";
                        break;
                    case pNums.FieldType.picklist:
                        oLbl.Text = "Picklist";
                        break;
                    case pNums.FieldType.date:
                        oLbl.Text = "Date";
                        break;
                    case pNums.FieldType.boolean:
                        oLbl.Text = "Checkbox";
                        break;
                    case pNums.FieldType.radioButtonList:
                        oLbl.Text = "RadioButtonList";
                        break;
                    case pNums.FieldType.button:
                        oLbl.Text = "Button";
                        break;
                    case pNums.FieldType.surfaceApp:
                        oLbl.Text = "Grid";
                        break;
                    case pNums.FieldType.fileUploader:
                        oLbl.Text = "Attachment";
                        break;
                    case pNums.FieldType.surfaceAppField:
                        oLbl.Text = "Relational Field";
                        break;
                    case pNums.FieldType.content:
                        oLbl.Text = "Content";
                        break;
                    case pNums.FieldType.placeholder:
                        oLbl.Text = "Placeholder";
                        break;
                    case pNums.FieldType.caption:
                        oLbl.Text = "Caption";
                        break;
                    case pNums.FieldType.note:
                        oLbl.Text = "Note";
                        break;
                    case pNums.FieldType.debtors:
                        oLbl.Text = "Debtors";
                        break;
                    case pNums.FieldType.mediswitch_msv:
                        oLbl.Text = "Mediswitch MSV";
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    /// <summary>
    /// Opens the field editor for a new field. If the surface has not been saved yet, it is created
    /// first with the same checks as the create branch of btnSave_Click, but without rebuilding its
    /// control files. If that name is taken, the editor stays closed and a message is shown.
    /// </summary>
    protected void btnNewField_Click(object sender, EventArgs e)
    {
        oSurface _Surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                TogglePanelsSurfaceFields("pnlSurfaceField");

                //reset surface field session
                Session["surfaceFieldId"] = 0;
                utils.disposeSession("surfaceField");//remove any surface field object session
                oSurfaceField _SurfaceField = new oSurfaceField();
                PopulateFieldFormValues(ref _SurfaceField);
            }
            else
            {
                //first save page then create...
                //new surface app
                if (!xData.VerifyExists("recId", typeof(oSurface), "surface", txtSurface.Value, "", "pal_"))
                {
                    _Surface.isActive = true;
                    _Surface.dateCreated = DateTime.Now;
                    SavePageFormValues(ref _Surface);

                    //save surfaceApp
                    _Surface.recId = xData.SaveTyped("recId", typeof(oSurface), _Surface, "pal_");

                    if (_Surface.recId > 0)
                    {
                        Session["surfaceId"] = _Surface.recId;
                        Session["surface"] = _Surface;

                        BindSurfaceData();

                        TogglePanelsSurfaceFields("pnlSurfaceField");

                        Session["surfaceFieldId"] = 0;
                        utils.disposeSession("surfaceField");//remove any surface field object session
                        oSurfaceField _SurfaceField = new oSurfaceField();
                        PopulateFieldFormValues(ref _SurfaceField);
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "A surface app with this name already exists on the system";
                }
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Saves the field editor. With a field in session it updates that field. Otherwise it creates
    /// one after checking that no field of this surface already has the derived surfaceFieldName,
    /// which is why SaveFieldFormValues runs before the check. Both branches reject a grid field
    /// (type id 11) or a type id 13 field that points to the current surface, and a type id 13
    /// field with no chosen field. The filters and the field list are rebound whatever the outcome.
    /// </summary>
    protected void btnSaveSurfaceField_Click(object sender, EventArgs e)
    {
        oSurfaceField _SurfaceField = new oSurfaceField();
        oSurface oSurface = new oSurface();

        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface = (oSurface)Session["surface"];
                if (utils.verifySession("surfaceField"))
                {
                    _SurfaceField = (oSurfaceField)Session["surfaceField"];
                    SaveFieldFormValues(ref _SurfaceField);

                    // The checks compare names because relationalSurface stores a surface name.
                    if (_SurfaceField.surfaceFieldTypeId == 11 && oSurface.name == _SurfaceField.relationalSurface)
                    {
                        //cannot be added to the same table as grid field
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "The surface app " + oSurface.name + " cannot be added as a grid field to the surface app " + oSurface.name + ".";                  
                    }
                    else if (_SurfaceField.surfaceFieldTypeId == 13 && _SurfaceField.relationalFields == "0")
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Please select a Surface Field.";
                    }
                    else if (_SurfaceField.surfaceFieldTypeId == 13 && oSurface.name == _SurfaceField.relationalSurface)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "A surface field cannot relate to a field on the same surface app.";
                    }
                    else if (xData.UpdateTyped("recId", _SurfaceField.recId.ToString(), typeof(oSurfaceField), _SurfaceField, "pal_"))
                    {
                        // The control files are rebuilt after every successful field change.
                        BuildControl(oSurface);
                        Session["surfaceFieldId"] = _SurfaceField.recId;
                        Session["surfaceField"] = _SurfaceField;
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "your changes were updated successfully.";
                       
                    }

                }
                else
                {
                    //new
                    SaveFieldFormValues(ref _SurfaceField);
                    if (!xData.VerifyExists("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", oSurface.recId + "," + _SurfaceField.surfaceFieldName, "", "pal_"))
                    {
                        if (_SurfaceField.surfaceFieldTypeId == 11 && oSurface.name == _SurfaceField.relationalSurface)
                        {
                            //cannot be added to the same table as grid field
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "The surface app " + oSurface.name + " cannot be added as a grid field to the surface app " + oSurface.name + ".";
                        }
                        else if (_SurfaceField.surfaceFieldTypeId == 13 && _SurfaceField.relationalFields == "0")
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "Please select a Surface Field.";
                        }
                        else if (_SurfaceField.surfaceFieldTypeId == 13 && oSurface.name == _SurfaceField.relationalSurface)
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "A surface field cannot relate to a field on the same surface app.";
                        }
                        else
                        {
                            _SurfaceField.surfaceId = oSurface.recId;
                            // The new field is tied to the session surface before saving.
                            // SaveTyped returns its recId, and only a positive id counts as
                            // created.
                            _SurfaceField.recId = xData.SaveTyped("recId", typeof(oSurfaceField), _SurfaceField, "pal_");

                            if (_SurfaceField.recId > 0)
                            {
                                BuildControl(oSurface);
                                Session["surfaceFieldId"] = _SurfaceField.recId;
                                Session["surfaceField"] = _SurfaceField;
                                pnlResultSurfaceField.Visible = true;
                                lblResultSurfaceField.Text = "your surface field was created successfully.";
                            }
                        }
                    }
                    else
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "A surface field with this name already exists on this surface app.";
                    }



                }

                // Rebinding the tab filter picks up a newly saved tab. A saved tab then becomes
                // the selected tab filter and a saved group the selected group filter.
                BindFilterTabs();
                if (ddFieldTypes.SelectedValue == ((int)pNums.FieldType.tab).ToString())
                {
                    // For a tab, its recId is selected directly, and the groups are rebound to
                    // those under it.
                    ddTabs.SelectedValue = _SurfaceField.recId.ToString();

                    BindFilterGroups();
                }
                else if (ddFieldTypes.SelectedValue == ((int)pNums.FieldType.group).ToString())
                {
                    BindFilterGroups();
                    if (ddGroups.Items.FindByValue(_SurfaceField.recId.ToString()) != null)
                        ddGroups.SelectedValue = _SurfaceField.recId.ToString();
                }

                else
                {
                    // For other types this matches only when the field's recId is also listed as a
                    // group.
                    if (ddGroups.Items.FindByValue(_SurfaceField.recId.ToString()) != null)
                        ddGroups.SelectedValue = _SurfaceField.recId.ToString();
                }



                BindSurfaceFields();


            }

        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
    /// <summary>
    /// Closes the field editor without saving, clears the field session and refreshes the list.
    /// </summary>
    protected void btnCancelSurfaceField_Click(object sender, EventArgs e)
    {
        try
        {
            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");

            BindSurfaceFields();

            TogglePanelsSurfaceFields("pnlSurfaceFields");
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }

    }
    /// <summary>
    /// Opens the field editor for the row whose link carries the field recId. The first matching
    /// field fills the form and becomes the session field, then ToggleFieldTypes shows the option
    /// rows for its type.
    /// </summary>
    protected void lnkEditField_Click(object sender, EventArgs e)
    {

        oSurfaceField _SurfaceField = new oSurfaceField();
        ArrayList oSurfaceFields = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceFieldId = int.Parse(((LinkButton)sender).CommandArgument);
                if (surfaceFieldId > 0)
                {
                    Session["surfaceFieldId"] = surfaceFieldId;
                    oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", surfaceFieldId.ToString(), "", "pal_");
                    foreach (oSurfaceField _SurfaceField2 in oSurfaceFields)
                    {
                        _SurfaceField = _SurfaceField2;
                        PopulateFieldFormValues(ref _SurfaceField);
                        Session["surfaceField"] = _SurfaceField;
                        break;
                    }
                    TogglePanelsSurfaceFields("pnlSurfaceField");
                    ToggleFieldTypes();
                }
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }


    }
    /// <summary>
    /// Deletes the field row with the link's recId and rebinds the list when the delete reports
    /// success.
    /// </summary>
    protected void lnkRemoveField_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceFieldId = int.Parse(((LinkButton)sender).CommandArgument);
                //delete the selected field
                if (xData.DeleteTyped("recId", surfaceFieldId.ToString(), typeof(oSurfaceField), "pal_"))
                {
                    BindSurfaceFields();

                    pnlResultSurfaceField.Visible = true;
                    lblResultSurfaceField.Text = "the selected field was deleted successfully.";
                }
                
            }
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    protected void ddFieldTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleFieldTypes();
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }

    protected void ddParentFields_SelectedIndexChanged(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Shows the controlled value row only while the box is ticked.
    /// </summary>
    protected void chkIsControlled_CheckedChanged(object sender, EventArgs e)
    {
        if (chkIsControlled.Checked)
            controlledValue.Visible = true;
        else
            controlledValue.Visible = false;



    }

    /// <summary>
    /// Rebinds the relational field list for the surface name just chosen.
    /// </summary>
    protected void ddSurfaceApps_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DropDownList obj = (DropDownList)sender;
            string surfaceName = obj.SelectedValue.ToString();
            BindSurfaceAppFields(surfaceName);   
        }
        catch (Exception ex) { framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]); Response.Redirect("/error", false); }
    }
}
