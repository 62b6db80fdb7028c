using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using System.Reflection;

using System.Collections.Generic;

using framework_library;
using framework_business;

public partial class controls_surface_surface : framework_business.ISurfaceBase
{
    /// <summary>
    /// Virtual folder from which PopulateSurfaceFormGridSurfaceApps loads child surface controls.
    /// The file name is the surface name plus .ascx, so a relational surface named Orders is loaded
    /// from ~/controls/surface/Orders.ascx.
    /// </summary>
    private const string surfacePath = "~/controls/surface/"; //path to surface user controls

    /// <summary>
    /// SaveSurfaceForm first sets this from the EmailSent checkbox and then from the result of
    /// SendRegistrationEmail. It starts false on each new control instance, so a customer save
    /// sends the registration email unless that checkbox was already ticked.
    /// </summary>
    private bool mailSent;

    /// <summary>
    /// retrieves surface items from db and binds iten to the repeater for display.
    /// each surface form repeater item will comprise all the active fields for the current surface form.    
    /// <returns>void</returns>    
    /// </summary>
    private void BindSurfaceGrid()
    {
        // Every helper here follows the same pattern. A failure is reported through
        // exception.HandleException with the method name and message, and the user is sent to
        // /error with endResponse false, so the rest of the current request still runs after the
        // redirect is set.
        try
        {
            // With no surface set there is nothing to query, and the repeaters keep whatever they
            // were bound to before.
            if (SurfaceApp != null)
            {
                oSurface surface = SurfaceApp;
                // This one table of item rows for the surface is bound to every repeater found
                // below, so each repeater gets the same rows.
                DataTable oSurfaceItems = xData.GetSurfaceData(surface.recId, false);

                // Only direct children of pnlSurfaceGrid are checked. The exact-type comparison
                // also skips any control derived from Repeater, so a repeater nested inside
                // another container, or a subclass, is not rebound here.
                foreach (System.Web.UI.Control c in pnlSurfaceGrid.Controls)
                {
                    if (c.GetType() == typeof(Repeater))
                    {
                        Repeater repeater = (Repeater)c;
                        repeater.DataSource = oSurfaceItems;
                        // Rebinding recreates the repeater items, which drops any in-row edit
                        // state. Callers such as lnkSaveRow_Click therefore read the edited values
                        // from the rows before they call this method.
                        repeater.DataBind();
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// retrieves field names from current item, and field data (for the form fields) for the current surface instance.
    /// using the field name and row data (as far is persisted) the fields are matched up and the value (comming from db) is set.  *Update*
    /// if the field is a lookup field we access the lookup object and retrieve the display field for display purposes only.
    /// </summary>
    /// <param name="_surfaceItem">recId of viewable surface item</param> 
    /// <returns>void</returns>
    private void PopulateSurfaceView(oSurfaceItem _surfaceItem)
    {
        // Fills the read-only labels in pnlSurfaceView. Each field's label is found as lblv plus
        // the field name, so a field named Phone shows its value in lblvPhone.
        try
        {
            // Active fields of the item's surface, in sequence order. The criteria columns
            // surfaceId,isActive are passed with the surface id and 1 joined by a comma.
            ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            // All stored values for this item. Each row ties one field (surfaceFieldID) to the
            // item, and every case below takes the first row whose surfaceFieldID equals the
            // field's recId.
            ArrayList surfaceFormRowData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);
            
            foreach (oSurfaceField field in surfaceFields)
            {
                // Heading fields carry no value of their own, so they are skipped.
                if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading &&
                    field.surfaceFieldTypeId != (int)pNums.FieldType.Heading)
                {

                    // The stored integer type id is turned into the FieldType enum. An id that
                    // matches a type with no case here falls to the default, and its label is left
                    // untouched.
                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.FreeTextSingle:

                            Label tbxSingle = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (tbxSingle != null)
                            {
                                // Cleared first so that a field without a stored row shows blank
                                // rather than text left over from an earlier view.
                                tbxSingle.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        tbxSingle.Text = prop.surfaceFieldValueChar;
                                        break;
                                    }
                                }
                            }                            
                            break;
                        case pNums.FieldType.FreeTextInteger:

                            Label tbxInteger = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (tbxInteger != null)
                            {
                                tbxInteger.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        tbxInteger.Text = prop.surfaceFieldValueNum.ToString();
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.FreeTextDecimal:

                            Label tbxDecimal = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (tbxDecimal != null)
                            {
                                tbxDecimal.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        // Decimals are formatted from their string form by
                                        // utils.returnFormattedDecimal, the same call the edit
                                        // form and the grid use, so all three show the same text.
                                        tbxDecimal.Text = utils.returnFormattedDecimal(Convert.ToString(prop.surfaceFieldValueDecimal), false);
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.LookupList:

                            Label ddl = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (ddl != null)
                            {
                                ddl.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        // The stored row holds only the lookup id. The display
                                        // text comes from the oSurfaceLookup with that recId, and
                                        // the inner break keeps only the first match.
                                        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                            "recId", prop.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                        {
                                            ddl.Text = lookup.display;
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.LookupDate:

                            Label tbxDate = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (tbxDate != null)
                            {
                                tbxDate.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        // Dates are shown as dd/MM/yyyy, the same pattern the edit
                                        // form writes into its date boxes.
                                        tbxDate.Text = prop.surfaceFieldValueDate.ToString(("dd/MM/yyyy"));
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.Checkbox:

                            Label cbox = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (cbox != null)
                            {
                                // Defaults to No, so a field with no stored row, or one stored as
                                // false, reads No. Only a stored true turns it into Yes.
                                cbox.Text = "No";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        if (prop.surfaceFieldValueBool)
                                        {
                                            cbox.Text = "Yes";
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.FlagField:

                            Label flag = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));
                            if (flag != null)
                            {
                                flag.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        // Flag fields store the chosen option as a lookup id, just
                                        // as LookupList does, so the view resolves the same
                                        // oSurfaceLookup display text.
                                        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                            "recId", prop.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                        {
                                            flag.Text = lookup.display;
                                            break;
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case pNums.FieldType.TextMultiLine:

                            Label tbxMultiLine = (Label)(pnlSurfaceView.FindControl("lblv" + field.surfaceFieldName));

                            if (tbxMultiLine != null)
                            {
                                tbxMultiLine.Text = "";
                                foreach (oSurfaceFieldData prop in surfaceFormRowData)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        tbxMultiLine.Text = prop.surfaceFieldValueChar;
                                        break;
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// retrieves field names from current surface and place holders or label fields with field names.
    /// using the field name and surface name the fields are matched up and child surfaces are populated into placeholders.
    /// </summary>
    /// <param name="_surfaceItem">recId of viewable surface</param> 
    /// <returns>void</returns>
    private void PopulateSurfaceFormGridSurfaceApps(oSurfaceItem _surfaceItem)
    {
        // Nests child surfaces in the form. Each CauseForm field names another surface in
        // relationalSurface, and that surface's control is loaded into the PlaceHolder whose ID
        // equals the field name.
        try
        {
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            ArrayList oPropsActual = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);

            foreach (oSurfaceField field in oSurfaceFields)
            {
                if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading &&
                    field.surfaceFieldTypeId != (int)pNums.FieldType.Heading)
                {
                    pNums.FieldType eType = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId);
                    switch (eType)
                    {
                        case pNums.FieldType.CauseForm:

                            // The placeholder is looked up only in pnlSurfaceForm. A CauseForm
                            // field with no matching PlaceHolder is skipped.
                            PlaceHolder ph = (PlaceHolder)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (ph != null)
                            {
                                // Surfaces are matched by name. If several share that name, each
                                // one clears the placeholder before it is added, so only the last
                                // one stays.
                                foreach (oSurface causeSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface),
                                    "name", field.relationalSurface, "", "pal_", false))
                                {
                                    ph.Controls.Clear();
                                    // The cast expects every control under the surface folder to
                                    // implement ISurfaceBase. LoadControl builds the control from
                                    // surfacePath, the surface name and .ascx.
                                    ISurfaceBase surface = (ISurfaceBase)this.LoadControl(surfacePath + causeSurface.name + ".ascx");
                                    // The ID joins the surface name and the field recId; for
                                    // example Orders and 12 give Orders12. Two CauseForm fields
                                    // that point at the same surface therefore get distinct
                                    // control IDs.
                                    surface.ID = causeSurface.name + field.recId;
                                    //pass the surface controls it's surface meta data and populate it with it's data
                                    surface.SurfaceApp = causeSurface;
                                    // SurfaceApp is assigned before the child is added to the
                                    // placeholder, so the child already has its surface when it
                                    // catches up on its own lifecycle events.
                                    ph.Controls.Add((System.Web.UI.Control)surface);
                                }

                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// retrieves field names from current surface and place holders or label fields with field names.
    /// using the field name and surface name the fields are matched up and child surfaces are populated into placeholders.
    /// </summary>
    /// <param name="_surfaceItem">recId of viewable surface</param> 
    /// <returns>void</returns>
    private void PopulateSurfaceFormContentType(oSurfaceItem _surfaceItem)
    {
        // Fills ContentType fields with HTML from the oContent row chosen by the field's
        // contentId. Page_Init calls this with a blank item, so only the field definitions matter
        // here.
        try
        {
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            ArrayList oPropsActual = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);

            foreach (oSurfaceField field in oSurfaceFields)
            {
                if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading &&
                    field.surfaceFieldTypeId != (int)pNums.FieldType.Heading)
                {

                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.ContentType:

                            // The same content goes into two possible labels, the one named
                            // exactly after the field and the lblv-prefixed one, whichever of them
                            // exist.
                            Label lbl = (Label)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (lbl != null)
                            {
                                foreach (oContent content in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent),
                                    "recId", field.contentId.ToString(), "", "pal_", false))
                                {
                                    // Label renders its Text as given, so the stored HTML appears
                                    // as markup. When several rows match, the last one wins.
                                    lbl.Text = content.contentHTML;
                                }
                            }
                            Label lblControlled = (Label)(pnlSurfaceForm.FindControl("lblv" + field.surfaceFieldName));
                            if (lblControlled != null)
                            {
                                foreach (oContent content in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent),
                                    "recId", field.contentId.ToString(), "", "pal_", false))
                                {
                                    lblControlled.Text = content.contentHTML;
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// retrieves field names from current item, and field data (for the form fields) for the current surface instance.
    /// using the field name and row data (as far is persisted) the fields are matched up and the value (comming from db) is set.  *Update*
    /// if the field is a lookup field we access the lookup object and populate it with all applicable lkookups for this field.
    /// </summary>
    /// <param name="_surfaceItem">recId of viewable surface item</param> 
    /// <returns>void</returns>
    private void PopulateSurfaceForm(oSurfaceItem _surfaceItem, bool isNew)
    {
        // Fills the editable controls in pnlSurfaceForm from stored values and decides for each
        // field whether its control is enabled. isNew is true for a blank item, and also when
        // Page_Load opens a customer's existing item.
        try
        {
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            ArrayList oPropsActual = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);
            ArrayList oSubSurfaces = new ArrayList();

            foreach (oSurfaceField field in oSurfaceFields)
            {
                // A field is editable only when it is neither read-only nor controlled. For a new
                // item read-only fields open up, but controlled fields stay locked. Example:
                // isReadOnly true, isControlled false and isNew true give blnCanEdit true.
                bool blnCanEdit = !field.isReadOnly && !field.isControlled;

                if (isNew && !field.isControlled)
                    blnCanEdit = true;

                if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading &&
                    field.surfaceFieldTypeId != (int)pNums.FieldType.Heading)
                {
                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.FreeTextSingle:

                            TextBox tbxSingle = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            // A field with no matching control in the form is skipped. The break
                            // only leaves the switch, so the loop goes on to the next field.
                            if (tbxSingle == null) break;
                            tbxSingle.Text = "";
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    tbxSingle.Text = prop.surfaceFieldValueChar;
                                    break;
                                }
                            }
                            tbxSingle.Enabled = blnCanEdit;

                            break;
                        case pNums.FieldType.FreeTextInteger:

                            TextBox tbxInteger = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxInteger == null) break;

                            // Controlled integers act as a counter: the proposed value is
                            // controlledValue plus one, shown disabled. With controlledValue 105
                            // the box shows 106. An unparsable controlledValue counts as 0, so the
                            // box shows 1.
                            if (field.isControlled)
                            {
                                int i = 0;
                                int.TryParse(field.controlledValue, out i);
                                i += 1;
                                tbxInteger.Enabled = false;
                                tbxInteger.Text = i.ToString();
                            }
                            else
                            {
                                tbxInteger.Text = "";
                            }

                            // A stored value overrides the proposed counter, so an existing item
                            // keeps the number it was saved with.
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    tbxInteger.Text = prop.surfaceFieldValueNum.ToString();
                                    break;
                                }
                            }
                            // Applied after the value is set. For a controlled field blnCanEdit is
                            // false, so the box stays disabled.
                            tbxInteger.Enabled = blnCanEdit;

                            break;
                        case pNums.FieldType.FreeTextDecimal:

                            TextBox tbxDecimal = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxDecimal == null) break;
                            tbxDecimal.Text = "";
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    tbxDecimal.Text = utils.returnFormattedDecimal(Convert.ToString(prop.surfaceFieldValueDecimal), false);
                                    break;
                                }
                            }
                            tbxDecimal.Enabled = blnCanEdit;

                            break;
                        case pNums.FieldType.LookupList:

                            DropDownList ddl = (DropDownList)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            TextBox tbxReason = (TextBox)(pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName));
                            RequiredFieldValidator val = (RequiredFieldValidator)(pnlSurfaceForm.FindControl("req" + field.surfaceFieldName));
                            if (ddl == null) break;
                            // The selection is cleared first so that a choice from a previously
                            // shown item does not stay selected when this item has none.
                            ddl.SelectedIndex = -1;

                            // A non-empty relationalObject means the list is filled from another
                            // table rather than from fixed lookups. The type is found by name in
                            // the assembly that defines oModule, and the oModule row for that
                            // object name gives the value and display columns.
                            if (field.relationalObject.Length > 0)
                            {
                                Assembly assembly = typeof(oModule).Assembly;
                                Type c = assembly.GetType(field.relationalObject);

                                DataTable oModules = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule),
                                        "objectName", field.relationalObject, "", "pal_", false);

                                // Each matching module row assigns the same data source again and
                                // overwrites the column names, so the last row's valueField and
                                // displayField are the ones bound.
                                foreach (DataRow row in oModules.Rows)
                                {
                                    DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", c,
                                        "", "", "", "pal_", false);

                                    ddl.DataSource = dt;
                                    ddl.DataValueField = row["valueField"].ToString();
                                    ddl.DataTextField = row["displayField"].ToString();
                                }
                                ddl.DataBind();
                                // The Select entry is inserted after DataBind, because binding
                                // replaces the item list. Its value 0 is what an unanswered
                                // relational list saves.
                                ddl.Items.Insert(0, new ListItem("Select", "0"));
                            }

                            // Relational lists keep the chosen key as text in
                            // surfaceFieldValueChar, while fixed lookup lists keep
                            // surfaceFieldLookupID. This mirrors how SaveSurfaceForm stores them.
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    if (field.relationalObject.Length > 0)
                                    {
                                        // The stored key is selected only if it is still in the
                                        // list, so a key that no longer exists in the related
                                        // table leaves Select chosen.
                                        if (ddl.Items.FindByValue(prop.surfaceFieldValueChar.ToString()) != null)
                                            ddl.SelectedValue = prop.surfaceFieldValueChar.ToString();
                                    }
                                    else
                                    {
                                        ddl.SelectedValue = prop.surfaceFieldLookupID.ToString();

                                        if (tbxReason != null)
                                        {
                                            // The reason box holds free text for options that ask
                                            // for it. It is shown when the stored lookup has
                                            // wantsReason, and the req validator is then pointed
                                            // at it so the reason must be filled in.
                                            tbxReason.Text = prop.surfaceFieldValueChar;
                                            foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                                "recId", prop.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                            {
                                                if (lookup.wantsReason)
                                                {
                                                    tbxReason.Visible = true;
                                                    if (val != null) val.ControlToValidate = tbxReason.ID;
                                                }
                                                else
                                                {
                                                    tbxReason.Visible = false;
                                                }

                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                            // The list and its reason box follow the same edit rule.
                            ddl.Enabled = blnCanEdit;
                            if (tbxReason != null) tbxReason.Enabled = blnCanEdit;
                                
                            break;
                        case pNums.FieldType.LookupDate:

                            TextBox tbxDate = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxDate == null) break;
                            // defaultToCurrent pre-fills today's date as dd/MM/yyyy for a field
                            // with no stored value. A stored date found below replaces it.
                            if (field.defaultToCurrent) tbxDate.Text = DateTime.Now.ToString("dd/MM/yyyy");
                            else tbxDate.Text = "";
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    tbxDate.Text = prop.surfaceFieldValueDate.ToString(("dd/MM/yyyy"));
                                    break;
                                }
                            }
                            tbxDate.Enabled = blnCanEdit;
                                
                            break;
                        case pNums.FieldType.Checkbox:

                            CheckBox cbox = (CheckBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (cbox == null) break;
                            // Unchecked by default; only a stored row sets the state.
                            cbox.Checked = false;
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    cbox.Checked = prop.surfaceFieldValueBool;
                                    break;
                                }
                            }
                            cbox.Enabled = blnCanEdit;
                                
                            break;
                        case pNums.FieldType.FlagField:

                            RadioButtonList rblFlag = (RadioButtonList)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            TextBox tbxFlagReason = (TextBox)(pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName));
                            RequiredFieldValidator valFlag = (RequiredFieldValidator)(pnlSurfaceForm.FindControl("req" + field.surfaceFieldName));

                            if (rblFlag == null) break;
                            // The radio list starts with nothing selected. A stored lookup id of 0
                            // means no choice was saved and leaves it that way.
                            rblFlag.SelectedIndex = -1;
                            foreach (oSurfaceFieldData prop in oPropsActual)
                            {
                                if (field.recId == prop.surfaceFieldID)
                                {
                                    if (prop.surfaceFieldLookupID.ToString() != "0")
                                    {
                                        // As with relational lists, the id is selected only when
                                        // an option with that value exists.
                                        if (rblFlag.Items.FindByValue(prop.surfaceFieldLookupID.ToString()) != null)
                                            rblFlag.SelectedValue = prop.surfaceFieldLookupID.ToString();
                                        if (tbxFlagReason != null)
                                        {
                                            tbxFlagReason.Text = prop.surfaceFieldValueChar;
                                            // The reason box follows the wantsReason flag of the
                                            // chosen option, as in the LookupList case.
                                            foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                            "recId", prop.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                            {
                                                if (lookup.wantsReason)
                                                {
                                                    tbxFlagReason.Visible = true;
                                                    if (valFlag != null) valFlag.ControlToValidate = tbxFlagReason.ID;
                                                }
                                                else
                                                {
                                                    tbxFlagReason.Visible = false;
                                                }
                                            }
                                            // This break ends the loop over stored rows once a
                                            // reason box exists. The injury-on-duty block below
                                            // therefore runs only for a flag field that has no
                                            // reason box.
                                            break;
                                        }
                                        // For this one field the employer-details section follows
                                        // the saved answer: it shows when the selected option's
                                        // text is Yes and hides otherwise. Its UpdatePanel is
                                        // refreshed so that a partial postback redraws it.
                                        if (rblFlag.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty")
                                        {

                                            Control pnlI = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                            if (pnlI != null)
                                                pnlI.Visible = rblFlag.SelectedItem.Text == "Yes" ? true : false;

                                            UpdatePanel upI = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                            if (upI != null) upI.Update();
                                        }
                                    }
                                }
                            }
                            rblFlag.Enabled = blnCanEdit;
                            if (tbxFlagReason != null) tbxFlagReason.Enabled = blnCanEdit;                                
                            break;
                        case pNums.FieldType.TextMultiLine:

                            // Multi-line fields are plain HTML textareas, so Value and Disabled
                            // are used in place of Text and Enabled.
                            HtmlTextArea tbxMultiLine = (HtmlTextArea)(pnlSurfaceForm.FindControl(field.surfaceFieldName));

                            if (tbxMultiLine != null)
                            {
                                tbxMultiLine.Value = "";
                                foreach (oSurfaceFieldData prop in oPropsActual)
                                {
                                    if (field.recId == prop.surfaceFieldID)
                                    {
                                        tbxMultiLine.Value = prop.surfaceFieldValueChar;
                                        break;
                                    }
                                }
                                if (!blnCanEdit) tbxMultiLine.Disabled = true;
                                else tbxMultiLine.Disabled = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// saves entire form to db.  The list of surface items and surface data are handed in as references.
    /// all object froms this surface are added to the central save array and returned.  We abort on invalid data or
    /// abort entire database actions if there is a db save failure.
    /// </summary>
    /// <param name="_surfaceItem">reference to to current surface item</param>
    /// <param name="surfaceData">reference to list of current surface form object</param>
    /// <returns>
    /// bool
    /// </returns>
    private bool SaveSurfaceForm(ref oSurfaceItem _surfaceItem, ref ArrayList surfaceData)
    {
        // Builds one oSurfaceFieldData per field of the surface into surfaceData without writing
        // anything. PerformSave writes the collection once this returns true. A false return, from
        // a duplicate unique value or from an exception, stops the save.
        try
        {
            // Unlike the populate methods, this reads every field of the surface, active or not,
            // so inactive fields still get a data entry that carries their stored values.
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId", "" + _surfaceItem.surfaceId + "", "sequence", "pal_", false);
            
            // Loaded as a DataTable so that rows can be filtered per field with LINQ to DataSet
            // below.
            DataTable oPropsActual = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData),
                "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);

            DataTable oSfd = new DataTable();
            // Clone copies the columns of the stored table but not its rows, giving a scratch
            // table of the same shape that holds one field at a time.
            oSfd = oPropsActual.Clone();

            // These collect the values the registration email needs as the matching fields go by.
            // Fields missing from the surface leave them empty.
            string firstname = "";
            string surname = "";
            string email = "";
            string patientNumber = "";
            string contactNumber = "";
            string registrationDate = "";

            foreach (oSurfaceField field in oSurfaceFields)
            {
                oSurfaceFieldData prop = new oSurfaceFieldData();

                // Cleared for each field because the scratch table is reused. Without this, rows
                // from earlier fields would stay, and the first row picked below could belong to a
                // different field.
                oSfd.Clear();
                // CopyToDataTable into an existing table adds nothing when no row matches, so a
                // field without a stored row leaves oSfd empty instead of throwing.
                oPropsActual.AsEnumerable()
                    .Where(enVal => enVal.Field<int>("surfaceFieldID") == field.recId).CopyToDataTable(oSfd, LoadOption.OverwriteChanges);

                // Only the first stored row is kept. When there is none, prop stays the fresh
                // object created above.
                foreach (oSurfaceFieldData p in utils.ConvertDataTableToList(oSfd, typeof(oSurfaceFieldData)))
                {
                    prop = p;
                    break;
                }
                // The keys are set in both cases, so a fresh object is also tied to this field,
                // surface and item.
                prop.surfaceFieldID = field.recId;
                prop.surfaceId = _surfaceItem.surfaceId;
                prop.surfaceItemId = _surfaceItem.recId;

                // Headings and sub-headings have no input, and inactive fields are not read from
                // the form. All of them still reach surfaceData.Add below with the values they
                // already had.
                if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading &&
                    field.surfaceFieldTypeId != (int)pNums.FieldType.SubHeading
                    && field.isActive)
                {

                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.FreeTextSingle:

                            TextBox tbxSingle = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxSingle == null) break;
                            // For unique fields the value is checked against other items before
                            // anything is stored. IsDuplicate shows the message, and a true result
                            // abandons the whole save, so nothing collected so far is written.
                            if (field.isUnique)
                            {
                                string textToCheck = tbxSingle.Text;
                                if (IsDuplicate(prop.surfaceItemId, field, textToCheck)) return false;
                            }

                            prop.surfaceFieldValueChar = tbxSingle.Text;
                            // Fields with these specific names feed the registration email
                            // placeholders. Renaming one of these fields in the surface definition
                            // stops its value from reaching the email.
                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_FirstNames") firstname = tbxSingle.Text;
                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_Surname") surname = tbxSingle.Text;
                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_EmailAddress") email = tbxSingle.Text;
                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_MobileNumber") contactNumber = tbxSingle.Text;
                                
                            break;
                        case pNums.FieldType.FreeTextInteger:

                            TextBox tbxInteger = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxInteger == null) break;
                            if (field.isUnique)
                            {
                                string textToCheck = tbxInteger.Text;
                                if (IsDuplicate(prop.surfaceItemId, field, textToCheck, true)) return false;
                            }
                                
                            int nValue = 0;
                            // Text that does not parse as an int is saved as 0.
                            int.TryParse(tbxInteger.Text, out nValue);
                            prop.surfaceFieldValueNum = nValue;
                            
                            // Moves the controlled counter on by one when the saved number is
                            // above it, and writes the oSurfaceField row back. Example:
                            // controlledValue 105 and a box showing 106 give 106 > 105, so
                            // controlledValue becomes 106. A box of 110 also moves it only to 106.
                            if (field.isControlled && nValue > Convert.ToInt32(field.controlledValue))
                            {
                                int m = 0;
                                int.TryParse(field.controlledValue, out m);
                                m += 1;
                                field.controlledValue = m.ToString();
                                xData.UpdateTyped("recId", field.recId.ToString(), typeof(oSurfaceField), field, "pal_", false);
                            }

                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_PatientNumber") patientNumber = nValue.ToString();
                            break;
                        case pNums.FieldType.FreeTextDecimal:

                            TextBox tbxDecimal = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxDecimal == null) break;
                            decimal dValue = 0;
                            // Unparsable decimal text is saved as 0. Parsing follows the server's
                            // current culture.
                            decimal.TryParse(tbxDecimal.Text, out dValue);
                            prop.surfaceFieldValueDecimal = dValue;
                                
                            break;
                        case pNums.FieldType.LookupList:

                            DropDownList ddl = (DropDownList)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (ddl == null) break;

                            // Relational lists store the selected key as text, and fixed lookups
                            // store the parsed id, matching how PopulateSurfaceForm reads them
                            // back. An unanswered Select saves as the text 0 or the id 0.
                            if (field.relationalObject.Length > 0)
                            {
                                prop.surfaceFieldValueChar = ddl.SelectedValue.ToString();

                            }
                            else
                            {
                                int lValue = 0;
                                int.TryParse(ddl.SelectedValue, out lValue);
                                prop.surfaceFieldLookupID = lValue;

                                TextBox tbxReason = (TextBox)(pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName));
                                // Without a reason box the switch ends here. The lookup id set
                                // above is still kept, because prop is added after the switch.
                                if (tbxReason == null) break;
                                prop.surfaceFieldValueChar = tbxReason.Text;
                            }
                                
                            break;
                        case pNums.FieldType.LookupDate:

                            TextBox tbxDate = (TextBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxDate == null) break;
                            // An empty date box leaves the date the stored row already had, or the
                            // default date of a fresh object.
                            if (tbxDate.Text != string.Empty)
                                prop.surfaceFieldValueDate = utils.formatStringToDate(tbxDate.Text);

                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_RegistrationDate") registrationDate = tbxDate.Text;
                                
                            break;
                        case pNums.FieldType.Checkbox:

                            CheckBox cbox = (CheckBox)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (cbox == null) break;

                            // The EmailSent checkbox records whether the email had already been
                            // sent before this save. It is then forced on, so the saved value is
                            // true whatever happens next.
                            if (field.surfaceFieldName == "PatientInformation_PatientDetails_EmailSent")
                            {
                                mailSent = cbox.Checked;
                                cbox.Checked = true;
                            }

                            prop.surfaceFieldValueBool = cbox.Checked;
                            break;
                        case pNums.FieldType.FlagField:

                            RadioButtonList rblFlag = (RadioButtonList)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (rblFlag == null) break;

                            int nFlagValue = 0;
                            int.TryParse(rblFlag.SelectedValue, out nFlagValue);
                            // A radio list with no selection, or with a non-numeric value, saves
                            // lookup id 0, which PopulateSurfaceForm reads back as no choice.
                            prop.surfaceFieldLookupID = nFlagValue;

                            TextBox tbxFlagReason = (TextBox)(pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName));
                            if (tbxFlagReason == null) break;
                            prop.surfaceFieldValueChar = tbxFlagReason.Text;
                                
                            break;
                        case pNums.FieldType.TextMultiLine:

                            HtmlTextArea tbxMultiLine = (HtmlTextArea)(pnlSurfaceForm.FindControl(field.surfaceFieldName));
                            if (tbxMultiLine != null) prop.surfaceFieldValueChar = tbxMultiLine.Value;

                            break;
                        default:
                            break;
                    }
                }
                // Added for every field, outside the type switch, so the collection holds one
                // entry per field definition.
                surfaceData.Add(prop);
            }

            // Only customer users trigger the registration email, and only when the EmailSent box
            // was not already ticked. The result of the send goes back into mailSent.
            if (utils.verifySession("user"))
            {

                oUser u = (oUser)Session["user"];

                if (u.userType == (int)pNums.UserType.Customer && !mailSent)
                {
                    mailSent = SendRegistrationEmail(firstname, surname, email, patientNumber, contactNumber, registrationDate);
                }

            }

            // Returning true tells PerformSave that surfaceData is complete and may be written.
            return true;
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
            return false;
        }
    }
    /// <summary>
    /// Checks a unique field's value against stored values of the same field on other items.
    /// Numeric fields compare the stored number's text with the raw box text, so 07 does not match
    /// a stored 7. Text fields compare ignoring case, so Abc matches ABC. On the first match it
    /// writes the field's display name into lblResult, shows pnlResult and returns true.
    /// </summary>
    private bool IsDuplicate(int surfaceItemId, oSurfaceField field, string textToCheck, bool isNum = false)
    {
        foreach(oSurfaceFieldData item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
            "surfaceFieldId,surfaceItemId", field.recId + ",~<>" + surfaceItemId, "", "pal_", false))
        {
            if (isNum)
            {
                if (item.surfaceFieldValueNum.ToString() == textToCheck)
                {
                    lblResult.Text = field.surfaceFieldDisplay + " is not unique.";
                    pnlResult.Visible = true;
                    return true;

                }
            }
            else
            {
                if (item.surfaceFieldValueChar.ToLower() == textToCheck.ToLower())
                {
                    lblResult.Text = field.surfaceFieldDisplay + " is not unique.";
                    pnlResult.Visible = true;
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Builds the notification from the email-type template whose name, in any letter case, is
    /// patient registration notification. It fills in the tokens and returns whatever
    /// communication.SendAnEmail returns.
    /// </summary>
    private bool SendRegistrationEmail(string firstName, string surname, string email, string patientNumber, string contactNumber, string registrationDate)
    {
        string emailBody = string.Empty;
        string emailSubject = string.Empty;
        oEmail mail = new oEmail();

        bool _result = false;

        // Templates are filtered by the Email template type, and the first one with the matching
        // name is used.
        foreach (oTemplate template in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate),
            "templateTypeId", ((int)(pNums.TemplateType.Email)).ToString(), "", "pal_", false))
        {
            if (template.templateName.ToLower() == "patient registration notification")
            {
                emailBody = template.templateContent;
                emailSubject = template.templateName;
                break;
            }

        }
        // String.Replace swaps every occurrence and is case-sensitive, so a token used twice in
        // the template is filled twice, while {firstname} in lower case is left alone.
        emailBody = emailBody.Replace("{FirstName}", firstName);
        emailBody = emailBody.Replace("{Surname}", surname);
        emailBody = emailBody.Replace("{Email}", email);
        emailBody = emailBody.Replace("{PatientNumber}", patientNumber);
        emailBody = emailBody.Replace("{ContactNumber}", contactNumber);
        emailBody = emailBody.Replace("{RegistrationDate}", registrationDate);
        // {WebAddress} comes from the WebAddy appSettings key and not from the form.
        emailBody = emailBody.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

        oSetup setup = (oSetup)xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup),
            "isActive", "1", "", "pal_", false)[0];

        // The sender, blind copy and recipient all come from the appSettings keys from, bcc and
        // admin. The message goes to the configured admin address; the patient's email only
        // appears in the body.
        mail.fromAddress = ConfigurationManager.AppSettings["from"];
        mail.bccAddress = ConfigurationManager.AppSettings["bcc"];
        mail.toAddress = ConfigurationManager.AppSettings["admin"];
        mail.Body = emailBody;

        _result = communication.SendAnEmail(mail);

        return _result;
    }
    /// <summary>
    /// shows the named panel and hides the other panels
    /// </summary>
    /// <param name="panelName">name of panel to place in forefront of div container</param>
    private void TogglePanels(string panelName)
    {
        // After a known name exactly one of the grid, form and view panels is visible. An unknown
        // name changes none of them.
        switch (panelName)
        {
            case "pnlSurfaceGrid":

                pnlSurfaceGrid.Visible = true;
                pnlSurfaceForm.Visible = false;
                pnlSurfaceView.Visible = false;
                break;
            case "pnlSurfaceForm":

                pnlSurfaceGrid.Visible = false;
                pnlSurfaceForm.Visible = true;
                pnlSurfaceView.Visible = false;
                // Showing the form also registers setPlaceholders to run on the client.
                // Registrations under the same type and key are made only once per request, so
                // several calls still run it once.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
                break;
            case "pnlSurfaceView":

                pnlSurfaceView.Visible = true;
                pnlSurfaceGrid.Visible = false;
                pnlSurfaceForm.Visible = false;
                break;
            default: break;
        }

        // The result panel is hidden on every call, so a caller that wants to show a message makes
        // pnlResult visible after toggling.
        pnlResult.Visible = false;
    }
    /// <summary>
    /// depending on edit mode reset rptEdit (repeater) all controllers to edit mode on or off.
    /// use recId of edit and save items to reset correct rows. initial headers will reflect until a edit or add is 
    /// selected.  prior to a edit repeater all fields will be in desable mode.
    /// </summary>
    /// <param name="editMode">true for editmode on</param>
    /// <param name="rptEdit">rpeater to reflect on all edit/save/cancelrow click events</param>
    /// <param name="itemID">unique surfaceItem recId</param>
    private void ToggleGridEdit(bool editMode, Repeater rptEdit, int itemID)
    {
        // Puts every row of a repeater into or out of edit mode at once, for the ToGrid edit type.
        // All rows switch together.
        try
        {
            // Field definitions come from SurfaceApp, not from the clicked item.
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", SurfaceApp.recId.ToString(), "sequence", "pal_", false);

            // Controls[0] of a bound repeater is its header item, and its first child holds the
            // thEdit and thDelete header cells. This needs the repeater to have a header template.
            HtmlTableCell thEdit = (HtmlTableCell)(rptEdit.Controls[0].Controls[0]).FindControl("thEdit");
            HtmlTableCell thDelete = (HtmlTableCell)(rptEdit.Controls[0].Controls[0]).FindControl("thDelete");

            // Header text flips to Save and Cancel while editing, and back to Edit and Delete
            // afterwards.
            if (editMode)
            {
                if (thEdit != null) thEdit.InnerText = "Save";
                if (thDelete != null) thDelete.InnerText = "Cancel";
            }
            else
            {
                if (thEdit != null) thEdit.InnerText = "Edit";
                if (thDelete != null) thDelete.InnerText = "Delete";
            }
            
            foreach (RepeaterItem item in rptEdit.Items)
            {
                LinkButton btnEdit = null;
                LinkButton btnSave = null;

                LinkButton btnDelete = null;
                LinkButton btnCancel = null;
                LinkButton btnView = null;

                btnEdit = (LinkButton)item.FindControl("lnkEdit");
                btnSave = (LinkButton)item.FindControl("lnkSaveRow");

                btnDelete = (LinkButton)item.FindControl("lnkRemove");
                btnCancel = (LinkButton)item.FindControl("lnkCancel");
                btnView = (LinkButton)item.FindControl("lnkView");
                // Visibility is driven by the noShow CSS class rather than Visible, so every
                // control is still rendered and posted back. Only Save and Cancel, or only Edit,
                // Delete and View, appear at a time.
                if (editMode)
                {
                    if (btnEdit != null) btnEdit.AddCssClass("noShow");
                    if (btnSave != null) btnSave.RemoveCssClass("noShow");
                    if (btnDelete != null) btnDelete.AddCssClass("noShow");
                    if (btnCancel != null) btnCancel.RemoveCssClass("noShow");
                    if (btnView != null) btnView.AddCssClass("noShow");
                }
                else
                {
                    if (btnEdit != null) btnEdit.RemoveCssClass("noShow");
                    if (btnSave != null) btnSave.AddCssClass("noShow");
                    if (btnDelete != null) btnDelete.RemoveCssClass("noShow");
                    if (btnCancel != null) btnCancel.AddCssClass("noShow");
                    if (btnView != null) btnView.RemoveCssClass("noShow");
                }

                foreach (oSurfaceField field in oSurfaceFields)
                {
                    if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading ||
                        field.surfaceFieldTypeId != (int)pNums.FieldType.Heading && field.isGrid
                        && field.isActive)
                    {
                        // The lbl-prefixed label shows the value outside edit mode and is hidden
                        // while the editor is shown.
                        Label lbl = (Label)item.FindControl("lbl" + field.surfaceFieldName);
                        pNums.FieldType eType = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId);
                        if (lbl != null)
                        {
                            if (editMode) lbl.AddCssClass("noShow");
                            else lbl.RemoveCssClass("noShow");
                        }
                        switch (eType)
                        {
                            case pNums.FieldType.FreeTextSingle:

                                TextBox tbxSingle = (TextBox)item.FindControl(field.surfaceFieldName);
                                if (tbxSingle == null) break;

                                if (editMode)
                                {
                                    tbxSingle.RemoveCssClass("noShow");
                                }
                                else
                                    tbxSingle.AddCssClass("noShow");

                                break;
                            case pNums.FieldType.FreeTextInteger:

                                TextBox tbxInteger = (TextBox)item.FindControl(field.surfaceFieldName);
                                if (tbxInteger == null) break;

                                if (editMode)
                                {
                                    tbxInteger.RemoveCssClass("noShow");
                                }
                                else
                                    tbxInteger.AddCssClass("noShow");

                                break;
                            case pNums.FieldType.FreeTextDecimal:

                                TextBox tbxDecimal = (TextBox)item.FindControl(field.surfaceFieldName);
                                if (tbxDecimal == null) break;

                                if (editMode)
                                {
                                    tbxDecimal.RemoveCssClass("noShow");
                                }
                                else
                                    tbxDecimal.AddCssClass("noShow");

                                break;
                            case pNums.FieldType.LookupList:

                                DropDownList ddl = (DropDownList)item.FindControl(field.surfaceFieldName);
                                if (ddl == null) break;

                                if (editMode)
                                {
                                    // The list item is chosen by matching the label's display
                                    // text. FindByText returns null when nothing matches,
                                    // IndexOf(null) gives -1, and -1 clears the selection.
                                    ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByText(lbl.Text));
                                    ddl.RemoveCssClass("noShow");
                                }
                                else
                                    ddl.AddCssClass("noShow");

                                break;
                            case pNums.FieldType.LookupDate:

                                TextBox tbxDate = (TextBox)item.FindControl(field.surfaceFieldName);
                                if (tbxDate == null) break;

                                if (editMode)
                                {
                                    // The date box takes the label's text as it is, so it shows
                                    // whatever format the grid rendered.
                                    tbxDate.Text = lbl.Text;
                                    tbxDate.RemoveCssClass("noShow");
                                }
                                else
                                    tbxDate.AddCssClass("noShow");

                                break;
                            case pNums.FieldType.Checkbox:

                                CheckBox cbx = (CheckBox)item.FindControl(field.surfaceFieldName);
                                if (cbx == null) break;

                                // A Yes label ticks the box. Any other text leaves the box as it
                                // was; it does not clear it.
                                if (lbl.Text == "Yes") cbx.Checked = true;

                                if (editMode)
                                {
                                    cbx.RemoveCssClass("noShow");
                                }
                                else
                                    cbx.AddCssClass("noShow");

                                break;
                            case pNums.FieldType.TextMultiLine:

                                HtmlTextArea tbxMultiLine = (HtmlTextArea)item.FindControl(field.surfaceFieldName);
                                if (tbxMultiLine == null) break;

                                if (editMode)
                                {
                                    // HtmlTextArea is toggled through its raw class attribute.
                                    // Editing removes noShow from the class string, and the other
                                    // mode replaces the whole class with noShow.
                                    tbxMultiLine.Attributes["class"] = tbxMultiLine.Attributes["class"].Replace("noShow", "");
                                }
                                else
                                    tbxMultiLine.Attributes.Add("class", "noShow");

                                break;
                            case pNums.FieldType.LookupError:

                                // LookupError labels stay visible in both modes.
                                if (lbl != null) lbl.RemoveCssClass("noShow");
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// search for row in repeater items - on match toggles edit mode else check all rows and set to not in edit mode
    /// </summary>
    /// <param name="itemId">unique surfaceItem recId</param>
    /// <param name="item">surfaceItem oobj</param>
    /// <param name="editMode">edit mode on or off</param>
    /// <param name="rptItem">repeater item reference (is this editable?)</param>
    private void ToggleRowEdit(int itemId, oSurfaceItem item, bool editMode, RepeaterItem rptItem)
    {
        // Switches one row into or out of edit mode without collecting values. The list handed to
        // SetRowMode is thrown away.
        try
        {
            ArrayList list = new ArrayList();

            LinkButton btnEdit = (LinkButton)rptItem.FindControl("lnkEdit");
            //check if we have the correct repeateritem
            //because of the way source is organised repeater builds up all rows and doesnt build one-by-one therefor
            //there is not a one select -> one item object model to work with
            if (int.Parse(btnEdit.CommandArgument) == itemId) SetRowMode(rptItem, item, editMode, ref list);
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// toggle on/off editmode methods 
    /// based on edit mode flag: depending on different fields in the surface form: control the visibility of labels and edit.
    /// foreach field alter edit mode on:---> remove noShow class etc.
    /// </summary>
    /// <param name="repeaterItem">surface item from in repeater</param> 
    /// <param name="surfaceItem">surface object with data from db</param> 
    /// <param name="editMode">true if we are going into edit mode</param> 
    /// <param name="surfaceData">list of all surfaceitems to all converdted to serializable, and saved all together at page save.</param>
    /// <returns></returns>
    private void SetRowMode(RepeaterItem repeaterItem, oSurfaceItem surfaceItem, bool editMode, ref ArrayList surfaceData)
    {
        // Entering edit mode loads the stored values into one row's editors and labels. Leaving it
        // reads the editors back into data objects and labels, and appends those objects to
        // surfaceData for the caller to save.
        try
        {
            // All fields of the item's surface are read, active or not, and ordered by sequence.
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceItem.surfaceId.ToString(), "sequence", "pal_", false);
            
            DataTable oPropsActual = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData),
                "surfaceId,surfaceItemId", surfaceItem.surfaceId + "," + surfaceItem.recId, "recId", "pal_", false);

            DataTable oSfd = new DataTable();
            oSfd = oPropsActual.Clone();

            Label lbl = null;
            LinkButton btnEdit = null;
            LinkButton btnSave = null;

            LinkButton btnDelete = null;
            LinkButton btnCancel = null;
            LinkButton btnView = null;

            btnEdit = (LinkButton)repeaterItem.FindControl("lnkEdit");
            btnSave = (LinkButton)repeaterItem.FindControl("lnkSaveRow");
            btnDelete = (LinkButton)repeaterItem.FindControl("lnkRemove");
            btnCancel = (LinkButton)repeaterItem.FindControl("lnkCancel");
            btnView = (LinkButton)repeaterItem.FindControl("lnkView");

            // repeaterItem.Parent is the repeater itself, so its first control is the header item
            // that holds the header cells.
            HtmlTableCell thEdit = (HtmlTableCell)(repeaterItem.Parent.Controls[0].Controls[0]).FindControl("thEdit");
            HtmlTableCell thDelete = (HtmlTableCell)(repeaterItem.Parent.Controls[0].Controls[0]).FindControl("thDelete");

            if (editMode)
            {
                if (thEdit != null) thEdit.InnerText = "Save";
                if (thDelete != null) thDelete.InnerText = "Cancel";

                if (lbl != null) lbl.AddCssClass("noShow");
                if (btnEdit != null) btnEdit.AddCssClass("noShow");
                if (btnSave != null) btnSave.RemoveCssClass("noShow");

                if (btnDelete != null) btnDelete.AddCssClass("noShow");
                if (btnCancel != null) btnCancel.RemoveCssClass("noShow");
                if (btnView != null) btnView.AddCssClass("noShow");
            }
            else
            {
                if (thEdit != null) thEdit.InnerText = "Edit";
                if (thDelete != null) thDelete.InnerText = "Delete";

                if (lbl != null) lbl.RemoveCssClass("noShow");

                if (btnEdit != null) btnEdit.RemoveCssClass("noShow");
                if (btnSave != null) btnSave.AddCssClass("noShow");

                if (btnDelete != null) btnDelete.RemoveCssClass("noShow");
                if (btnCancel != null) btnCancel.AddCssClass("noShow");
                if (btnView != null) btnView.RemoveCssClass("noShow");
            }

            // While one row is being edited, the Edit, Remove and View links of every other row
            // are hidden, so only one row can be in edit mode. Leaving edit mode shows them again.
            foreach (RepeaterItem item in ((Repeater)repeaterItem.Parent).Items)
            {
                if (item != repeaterItem)
                {
                    LinkButton btnEdit1 = (LinkButton)item.FindControl("lnkEdit");
                    LinkButton btnDelete1 = (LinkButton)item.FindControl("lnkRemove");
                    LinkButton btnView1 = (LinkButton)item.FindControl("lnkView");

                    if (editMode)
                    {
                        if (btnEdit1 != null) btnEdit1.AddCssClass("noShow");
                        if (btnDelete1 != null) btnDelete1.AddCssClass("noShow");
                        if (btnView1 != null) btnView1.AddCssClass("noShow");
                    }
                    else
                    {
                        if (btnEdit1 != null) btnEdit1.RemoveCssClass("noShow");
                        if (btnDelete1 != null) btnDelete1.RemoveCssClass("noShow");
                        if (btnView1 != null) btnView1.RemoveCssClass("noShow");
                    }
                }
            }

            foreach (oSurfaceField field in oSurfaceFields)
            {

                // Reset for each field so that only this field's stored rows are in the scratch
                // table.
                oSfd.Clear();
                oPropsActual.AsEnumerable()
                    .Where(enVal => enVal.Field<int>("surfaceFieldID") == field.recId).CopyToDataTable(oSfd, LoadOption.OverwriteChanges);

                // The loop body runs only when the field has a stored row, and the break at its
                // end stops after the first one. Fields with no stored value are therefore neither
                // switched nor collected for this row.
                foreach (oSurfaceFieldData data in utils.ConvertDataTableToList(oSfd, typeof(oSurfaceFieldData)))
                {
                    data.surfaceFieldID = field.recId;
                    data.surfaceId = surfaceItem.surfaceId;
                    data.surfaceItemId = surfaceItem.recId;

                    lbl = (Label)repeaterItem.FindControl("lbl" + field.surfaceFieldName);
                    if (editMode)
                    {
                        if (lbl != null) lbl.AddCssClass("noShow");
                    }
                    else if (lbl != null) lbl.RemoveCssClass("noShow");

                    if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading ||
                    field.surfaceFieldTypeId != (int)pNums.FieldType.Heading && field.isGrid
                    && field.isActive)
                    {
                        // Each grid cell has a display label and a lblToSort label. Both get the
                        // same text in both directions, so they stay in step.
                        Label lblToSort = (Label)repeaterItem.FindControl("lblToSort" + field.surfaceFieldName);
                        Label lblDisplay = (Label)repeaterItem.FindControl("lbl" + field.surfaceFieldName);

                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                        {
                            case pNums.FieldType.FreeTextSingle:

                                TextBox tbxSingle = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);
                                if (tbxSingle == null) break;

                                if (editMode)
                                {
                                    tbxSingle.RemoveCssClass("noShow");
                                    string strTbx = string.Empty;
                                    // Edit mode reads the stored value straight from the first
                                    // scratch row, not from the converted data object.
                                    if (oSfd.Rows.Count > 0)
                                        strTbx = oSfd.Rows[0]["surfaceFieldValueChar"].ToString();
                                    
                                    tbxSingle.Text = strTbx;
                                    lblDisplay.Text = strTbx;
                                    lblToSort.Text = strTbx;
                                }
                                else
                                {
                                    tbxSingle.AddCssClass("noShow");
                                    // Leaving edit mode copies the editor's text into the data
                                    // object, which the caller may save, and into both labels.
                                    data.surfaceFieldValueChar = tbxSingle.Text;
                                    lblDisplay.Text = data.surfaceFieldValueChar;
                                    lblToSort.Text = data.surfaceFieldValueChar;
                                }
                                break;
                            case pNums.FieldType.FreeTextInteger:

                                TextBox tbxInteger = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);
                                if (tbxInteger == null)
                                    break;
    
                                if (editMode)
                                {
                                    tbxInteger.RemoveCssClass("noShow");
                                    string strTbx = string.Empty;
                                    if (oSfd.Rows.Count > 0)
                                        strTbx = oSfd.Rows[0]["surfaceFieldValueNum"].ToString();

                                    tbxInteger.Text = strTbx;
                                    lblDisplay.Text = strTbx;
                                    lblToSort.Text = strTbx;
                                }
                                else
                                {
                                    tbxInteger.AddCssClass("noShow");
                                    int nValue = 0;
                                    // Unparsable integer text becomes 0, both in the data object
                                    // and on screen.
                                    int.TryParse(tbxInteger.Text, out nValue);
                                    data.surfaceFieldValueNum = nValue;
                                    lblDisplay.Text = data.surfaceFieldValueNum.ToString();
                                    lblToSort.Text = data.surfaceFieldValueNum.ToString();
                                }
                                break;
                            case pNums.FieldType.FreeTextDecimal:

                                TextBox tbxDecimal = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);
                                if (tbxDecimal == null)
                                    break;

                                if (editMode)
                                {
                                    tbxDecimal.RemoveCssClass("noShow");
                                    string strTbx = string.Empty;
                                    if (oSfd.Rows.Count > 0)
                                        strTbx = oSfd.Rows[0]["surfaceFieldValueDecimal"].ToString();

                                    tbxDecimal.Text = strTbx;
                                    lblDisplay.Text = strTbx;
                                    lblToSort.Text = strTbx;
                                }
                                else
                                {
                                    tbxDecimal.AddCssClass("noShow");
                                    decimal dValue = 0;
                                    decimal.TryParse(tbxDecimal.Text, out dValue);
                                    data.surfaceFieldValueDecimal = dValue;
                                    lblDisplay.Text = utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
                                    lblToSort.Text = utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
                                }
                                break;
                            case pNums.FieldType.LookupList:

                                DropDownList ddl = (DropDownList)repeaterItem.FindControl(field.surfaceFieldName);
                                if (ddl == null) break;

                                if (editMode)
                                {
                                    ddl.RemoveCssClass("noShow");
                                    string strDdl = string.Empty;
                                    if (oSfd.Rows.Count > 0)
                                        strDdl = oSfd.Rows[0]["surfaceFieldLookupID"].ToString();
                                    // The stored lookup id selects the list item, and both labels
                                    // show that item's text.
                                    ddl.SelectedValue = strDdl;
                                    lblDisplay.Text = ddl.SelectedItem.Text;
                                    lblToSort.Text = ddl.SelectedItem.Text;
                                }
                                else
                                {
                                    ddl.AddCssClass("noShow");
                                    
                                    int nValue = 0;
                                    int.TryParse(ddl.SelectedValue, out nValue);
                                    data.surfaceFieldLookupID = nValue;

                                    lblDisplay.Text = ddl.SelectedItem.Text;
                                    lblToSort.Text = ddl.SelectedItem.Text;
                                }
                                break;
                            case pNums.FieldType.LookupDate://datetime handled as object

                                TextBox tbxDate = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);
                                if (tbxDate == null)
                                    break;

                                if (editMode)
                                {
                                    tbxDate.RemoveCssClass("noShow");
                                    string strTbx = string.Empty;
                                    if (oSfd.Rows.Count > 0)
                                        strTbx = Convert.ToDateTime(oSfd.Rows[0]["surfaceFieldValueDate"].ToString()).ToString("dd/MM/yyyy");

                                    tbxDate.Text = strTbx;
                                    lblDisplay.Text = strTbx;
                                    lblToSort.Text = strTbx;
                                }
                                else
                                {
                                    tbxDate.AddCssClass("noShow");
                                    // An empty date box leaves both the data object's date and the
                                    // labels as they were.
                                    if(tbxDate.Text != string.Empty)
                                    {
                                        data.surfaceFieldValueDate = utils.formatStringToDate(tbxDate.Text);
                                        lblDisplay.Text = data.surfaceFieldValueDate.ToString(("dd/MM/yyyy"));
                                        lblToSort.Text = data.surfaceFieldValueDate.ToString(("dd/MM/yyyy"));
                                    }
                                        
                                }
                                break;
                            case pNums.FieldType.Checkbox:

                                CheckBox cbox = (CheckBox)repeaterItem.FindControl(field.surfaceFieldName);
                                if (cbox == null) break;

                                if (editMode)
                                {
                                    cbox.RemoveCssClass("noShow");
                                    bool bBool = false;
                                    // The stored bool column is read from its string form. No
                                    // stored row means unchecked and No.
                                    if (oSfd.Rows.Count > 0)
                                        bBool = Convert.ToBoolean(oSfd.Rows[0]["surfaceFieldValueBool"].ToString());

                                    cbox.Checked = bBool;
                                    if (bBool)
                                    {
                                        lblDisplay.Text = "Yes";
                                        lblToSort.Text = "Yes";
                                    }
                                    else
                                    {
                                        lblDisplay.Text = "No";
                                        lblToSort.Text = "No";
                                    }
                                }
                                else
                                {
                                    cbox.AddCssClass("noShow");
                                    data.surfaceFieldValueBool = cbox.Checked;
                                    if (data.surfaceFieldValueBool)
                                    {
                                        lblDisplay.Text = "Yes";
                                        lblToSort.Text = "Yes";
                                    }
                                    else
                                    {
                                        lblDisplay.Text = "No";
                                        lblToSort.Text = "No";
                                    }
                                }

                                break;
                            case pNums.FieldType.TextMultiLine:

                                HtmlTextArea tbxMultiLine = (HtmlTextArea)repeaterItem.FindControl(field.surfaceFieldName);
                                if (tbxMultiLine != null)
                                {
                                    if (editMode)
                                    {
                                        tbxMultiLine.Attributes["class"] = tbxMultiLine.Attributes["class"].Replace("noShow", "");

                                        string strTbx = string.Empty;
                                        if (oSfd.Rows.Count > 0)
                                            strTbx = oSfd.Rows[0]["surfaceFieldValueChar"].ToString();

                                        tbxMultiLine.Value = strTbx;
                                        lblDisplay.Text = strTbx;
                                        lblToSort.Text = strTbx;

                                    }
                                    else
                                    {
                                        tbxMultiLine.Attributes.Add("class", "noShow");
                                        data.surfaceFieldValueChar = tbxMultiLine.Value;
                                        lblDisplay.Text = data.surfaceFieldValueChar;
                                        lblToSort.Text = data.surfaceFieldValueChar;
                                    }


                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // Added once for each field that has a stored row. ToggleRowEdit passes a
                    // throwaway list here, while SaveSurfaceRow passes a list that
                    // lnkSaveRow_Click later writes.
                    surfaceData.Add(data);
                    break;
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// if in grid edit mode update all grid items for save to be committed
    /// </summary>
    /// <param name="rptEdit">repeater item to edit/save (a row)</param> 
    /// <returns></returns>
    private void SaveSurfaceGrid(Repeater rptEdit)
    {
        // Used for the ToGrid edit type. Every row of the repeater is read back and written
        // straight to the database, one oSurfaceFieldData update per field that has a stored row.
        try
        {
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", SurfaceApp.recId.ToString(), "sequence", "pal_", false);

            HtmlTableCell thEdit = (HtmlTableCell)(rptEdit.Controls[0].Controls[0]).FindControl("thEdit");
            HtmlTableCell thDelete = (HtmlTableCell)(rptEdit.Controls[0].Controls[0]).FindControl("thDelete");
            
            // The header goes back to Edit and Delete because every row leaves edit mode here.
            if (thEdit != null) thEdit.InnerText = "Edit";
            if (thDelete != null) thDelete.InnerText = "Delete";
            
            foreach (RepeaterItem item in rptEdit.Items)
            {
                LinkButton btnEdit = null;
                LinkButton btnSave = null;

                LinkButton btnDelete = null;
                LinkButton btnCancel = null;
                LinkButton btnView = null;


                btnEdit = (LinkButton)item.FindControl("lnkEdit");
                btnSave = (LinkButton)item.FindControl("lnkSaveRow");

                btnDelete = (LinkButton)item.FindControl("lnkRemove");
                btnCancel = (LinkButton)item.FindControl("lnkCancel");
                btnView = (LinkButton)item.FindControl("lnkView");

                // Rows without an Edit link are skipped. The link's CommandArgument carries the
                // item's recId, which keys the lookup of stored values.
                if (btnEdit != null)
                {
                    int itemId = int.Parse(btnEdit.CommandArgument);

                    if (btnEdit != null) btnEdit.RemoveCssClass("noShow");
                    if (btnSave != null) btnSave.AddCssClass("noShow");
                    if (btnDelete != null) btnDelete.RemoveCssClass("noShow");
                    if (btnCancel != null) btnCancel.AddCssClass("noShow");
                    if (btnView != null) btnView.RemoveCssClass("noShow");


                    foreach (oSurfaceField field in oSurfaceFields)
                    {
                        if (field.surfaceFieldTypeId != (int)pNums.FieldType.Heading ||
                            field.surfaceFieldTypeId != (int)pNums.FieldType.Heading && field.isGrid
                            && field.isActive)
                        {
                            // Values are fetched per row and per field, so a grid of 20 rows and
                            // 10 fields makes 200 queries and up to 200 updates.
                            ArrayList oSurfaceData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), 
                                "surfaceId,surfaceItemId,surfaceFieldID", SurfaceApp.recId + "," + itemId + "," + field.recId, "", "pal_", false);

                            // Only fields that already have a stored row are updated. A value
                            // typed into a field without one is not saved here.
                            if (oSurfaceData != null && oSurfaceData.Count > 0)
                            {
                                oSurfaceFieldData data = (oSurfaceFieldData)oSurfaceData[0];
                                Label lblToSort = (Label)item.FindControl("lblToSort" + field.surfaceFieldName);
                                Label lbl = (Label)item.FindControl("lbl" + field.surfaceFieldName);

                                pNums.FieldType eType = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId);

                                // The label is shown again before its text is refreshed from the
                                // editor below.
                                if (lbl != null) lbl.RemoveCssClass("noShow");

                                switch (eType)
                                {
                                    case pNums.FieldType.FreeTextSingle:

                                        TextBox tbxSingle = (TextBox)item.FindControl(field.surfaceFieldName);
                                        if (tbxSingle != null)
                                        {

                                            tbxSingle.AddCssClass("noShow");
                                            data.surfaceFieldValueChar = tbxSingle.Text;
                                            lbl.Text = data.surfaceFieldValueChar;
                                            lblToSort.Text = data.surfaceFieldValueChar;

                                        }

                                        break;
                                    case pNums.FieldType.FreeTextInteger:

                                        TextBox tbxInteger = (TextBox)item.FindControl(field.surfaceFieldName);
                                        if (tbxInteger != null)
                                        {
                                            tbxInteger.AddCssClass("noShow");
                                            int nValue = 0;
                                            int.TryParse(tbxInteger.Text, out nValue);
                                            data.surfaceFieldValueNum = nValue;
                                            lbl.Text = data.surfaceFieldValueNum.ToString();
                                            lblToSort.Text = data.surfaceFieldValueNum.ToString();
                                        }

                                        break;
                                    case pNums.FieldType.FreeTextDecimal:

                                        TextBox tbxDecimal = (TextBox)item.FindControl(field.surfaceFieldName);
                                        if (tbxDecimal != null)
                                        {
                                            tbxDecimal.AddCssClass("noShow");
                                            decimal dValue = 0;
                                            decimal.TryParse(tbxDecimal.Text, out dValue);
                                            data.surfaceFieldValueDecimal = dValue;
                                            lbl.Text = utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
                                            lblToSort.Text = utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
                                        }
                                        break;
                                    case pNums.FieldType.LookupList:

                                        DropDownList ddl = (DropDownList)item.FindControl(field.surfaceFieldName);
                                        if (ddl != null)
                                        {
                                            ddl.AddCssClass("noShow");

                                            int nValue = 0;
                                            int.TryParse(ddl.SelectedValue, out nValue);
                                            data.surfaceFieldLookupID = nValue;

                                            lbl.Text = ddl.SelectedItem.Text;
                                            lblToSort.Text = ddl.SelectedItem.Text;
                                        }
                                        break;
                                    case pNums.FieldType.LookupDate://datetime handled as object

                                        TextBox tbxDate = (TextBox)item.FindControl(field.surfaceFieldName);
                                        if (tbxDate != null)
                                        {
                                            tbxDate.AddCssClass("noShow");
                                            if (tbxDate.Text != string.Empty)
                                            {
                                                data.surfaceFieldValueDate = utils.formatStringToDate(tbxDate.Text);
                                                lbl.Text = data.surfaceFieldValueDate.ToString(("dd/MM/yyyy"));
                                                lblToSort.Text = data.surfaceFieldValueDate.ToString(("dd/MM/yyyy"));
                                            }
                                        }
                                        break;
                                    case pNums.FieldType.Checkbox:

                                        CheckBox cbox = (CheckBox)item.FindControl(field.surfaceFieldName);
                                        if (cbox != null)
                                        {
                                            cbox.AddCssClass("noShow");
                                            data.surfaceFieldValueBool = cbox.Checked;
                                            if (data.surfaceFieldValueBool)
                                            {
                                                lbl.Text = "Yes";
                                                lblToSort.Text = "Yes";
                                            }
                                            else
                                            {
                                                lbl.Text = "No";
                                                lblToSort.Text = "No";
                                            }
                                        }

                                        break;
                                    case pNums.FieldType.TextMultiLine:

                                        HtmlTextArea tbxMultiLine = (HtmlTextArea)item.FindControl(field.surfaceFieldName);
                                        if (tbxMultiLine != null)
                                        {
                                            tbxMultiLine.Attributes.Add("class", "noShow");
                                            data.surfaceFieldValueChar = tbxMultiLine.Value;
                                            lbl.Text = data.surfaceFieldValueChar;
                                            lblToSort.Text = data.surfaceFieldValueChar;
                                        }

                                        break;
                                    default: break;
                                }

                                // Each data row is written by its own recId as soon as it is read,
                                // rather than as one collection.
                                xData.UpdateTyped("recId", data.recId.ToString(), typeof(oSurfaceFieldData), data, "pal_", false);
                            }

                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// a save is attemped row by row passing in correct surfaceitem.  the repeater item is toggled on/off edit and the 
    /// corrsponding surfaceitem is saved.
    /// </summary>
    /// <param name="_surfaceItem">object reference of current surfaceitem (db)</param>
    /// <param name="surfaceData">reference to set of objects on this form</param>
    /// <param name="rptItem">repeaterItem object reference "the row"</param>
    private void SaveSurfaceRow(ref oSurfaceItem _surfaceItem, ref ArrayList surfaceData, RepeaterItem rptItem)
    {
        // Collects the values of one edited row into surfaceData by taking the row out of edit
        // mode. lnkSaveRow_Click then writes the item and the collection.
        try
        {
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            
            // The row's Edit link carries its item id. A row that belongs to a different item adds
            // nothing to surfaceData.
            LinkButton btnEdit = (LinkButton)rptItem.FindControl("lnkEdit");
            LinkButton btnSave = (LinkButton)rptItem.FindControl("lnkSaveRow");
            //check if we have the correct repeateritem
            if (int.Parse(btnEdit.CommandArgument) == _surfaceItem.recId)
            {
                SetRowMode(rptItem, _surfaceItem, false, ref surfaceData);
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// certain aspects that that surface item root cannot contain - the app level apps these aspects
    /// e.g. surface aspect, surface item edit mode, surface items etc.  We save applicable stages whilst at the same time
    /// create a new item if the surface item index is set to 0 -> no items added before.
    /// This is also the point where the surfaceformrow data objects are saved to the db.
    /// </summary>
    /// <returns>
    /// bool
    /// </returns>
    private bool PerformSave(bool finish)
    {
        // Returns true only when the form was collected and written. A duplicate value, a failed
        // item write or an exception leaves it false.
        bool blnSave = false;
        oSurfaceItem _item = new oSurfaceItem();
        // Without a user in session this stays a new oUser, and its recId goes into updatedBy or
        // createdBy.
        oUser u = new oUser();
        ArrayList surfaceFormRowData = new ArrayList();

        try
        {
            if (utils.verifySession("user"))
                u = (oUser)Session["user"];

            if (SurfaceApp != null)
            {
                oSurface oSurface = SurfaceApp;

                // A selected SurfaceAppItem means an update. No selected item means a new item is
                // created under the current surface.
                if (SurfaceAppItem != null)
                {
                    //update existing item
                    _item = SurfaceAppItem;

                    _item.dateUpdated = DateTime.Now;
                    _item.updatedBy = u.recId;

                    //surface form is item specific
                    if (SaveSurfaceForm(ref _item, ref surfaceFormRowData))
                    {
                        // The value collection is written only after the item update succeeds, and
                        // the save is reported as done once that collection call returns.
                        if (xData.UpdateTyped("recId", _item.recId.ToString(), typeof(oSurfaceItem),
                           _item, "pal_", false))
                        {
                            //save all prop objects in collection as oneTransaction.
                            xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), surfaceFormRowData, "pal_", false);

                            // The grid is rebound so it shows the saved values, and the item and
                            // its id are stored back as the current selection.
                            BindSurfaceGrid();
                            SurfaceAppItem = _item;
                            SurfaceAppItemId = _item.recId;
                            blnSave = true;
                            lblResult.Text = "your item was updated successfully.";

                            if (finish)
                            {
                                // On finish, an edit note is logged unless this item was created
                                // earlier in the same session, which is marked by newItem being
                                // saved; in that case the marker is cleared instead. Example: a
                                // wizard creates the item on the first Next, updates it on later
                                // Nexts, and Finish clears the marker without logging an edit. A
                                // later Finish on the same item logs one.
                                if (!utils.verifySession("newItem") || Session["newItem"].ToString() != "saved")
                                {
                                    oNote n = new oNote();
                                    n.moduleId = (int)pNums.Module.Surface;
                                    n.typeId = (int)pNums.NoteType.SurfaceItemEdited;
                                    n.entityId = SurfaceAppItemId;
                                    n.title = "Surface Item Details Edited";
                                    n.caption = "The surface item details were edited.";
                                    n.dateSaved = DateTime.Now;
                                    n.userIdSaved = ((oUser)Session["user"]).recId;
                                    n.isActive = true;
                                    n.recId = xData.SaveTyped("recId", typeof(oNote), n, "pal_", false);
                                }
                                else
                                    utils.disposeSession("newItem");
                            }
                                
                        }
                    }

                }
                else
                {
                    // New items start active, are owned by the current user's recId, and take
                    // their surface id from SurfaceApp.
                    _item.surfaceId = oSurface.recId;
                    _item.isActive = true;
                    _item.dateCreated = DateTime.Now;
                    _item.createdBy = u.recId;
                    //surface form is item specific
                    if (SaveSurfaceForm(ref _item, ref surfaceFormRowData))
                    {
                        // SaveTyped returns the new recId. A value of 0 or less counts as failure,
                        // and nothing else is written.
                        _item.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), _item, "pal_", false);
                        if (_item.recId > 0)
                        {
                            // Each collected data row is pointed at the new item's id, because
                            // SaveSurfaceForm filled in surfaceItemId before the item had one.
                            foreach (oSurfaceFieldData data in surfaceFormRowData)
                            {
                                data.surfaceItemId = _item.recId;
                            }

                            //save all prop objects in collection as oneTransaction.
                            xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), surfaceFormRowData, "pal_", false);
                            blnSave = true;

                            BindSurfaceGrid();
                            SurfaceAppItem = _item;
                            SurfaceAppItemId = _item.recId;
                            lblResult.Text = "your item was created successfully.";

                            oNote n = new oNote();
                            n.moduleId = (int)pNums.Module.Surface;
                            n.typeId = (int)pNums.NoteType.SurfaceItem;
                            n.entityId = SurfaceAppItemId;
                            n.title = "Surface Item Created";
                            n.caption = "A new surface item was created.";
                            n.dateSaved = DateTime.Now;
                            n.userIdSaved = ((oUser)Session["user"]).recId;
                            n.isActive = true;
                            n.recId = xData.SaveTyped("recId", typeof(oNote), n, "pal_", false);
                            // Marks the item as freshly created, so the Finish that follows does
                            // not also log an edit note.
                            Session["newItem"] = "saved";
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
        return blnSave;
    }
    /// <summary>
    /// Fills the age box with whole years from the date-of-birth box, using utils.FormatAge against
    /// the current time. Nothing changes when either box is missing or the birth date is empty.
    /// </summary>
    private void CalculateAge(string sourceID, string destinationID)
    {
        oAge age = new oAge();
        TextBox tbxBirthday = (TextBox)pnlSurfaceForm.FindControl(sourceID);
        TextBox tbxAge = (TextBox)pnlSurfaceForm.FindControl(destinationID);

        if (tbxBirthday != null && tbxBirthday.Text != string.Empty && tbxAge != null)
        {
            age = utils.FormatAge(utils.formatStringToDate(tbxBirthday.Text), DateTime.Now);
            tbxAge.Text = age.years.ToString();
        }
    }
    /// <summary>
    /// Writes into the destination box, as dd/MM/yyyy, the birth date that
    /// utils.FormatBirthdayFromID derives from the source box's text. Both boxes must exist for
    /// anything to happen.
    /// </summary>
    private void CalculatebirthdayFromID(string sourceID, string destinationID)
    {
        oAge age = new oAge();
        TextBox tbxID = (TextBox)pnlSurfaceForm.FindControl(sourceID);
        TextBox tbxBday = (TextBox)pnlSurfaceForm.FindControl(destinationID);

        if (tbxID != null && tbxBday != null) tbxBday.Text = utils.FormatBirthdayFromID(tbxID.Text).ToString("dd/MM/yyyy");

    }
    /// <summary>
    /// When the surface's grid options say the grid is tabbed, this re-shows the grid tab that
    /// holds a repeater. The repeater ID is rpt plus the heading's recId, and that heading's
    /// position among the active headings picks the tab. Example: repeater rpt42 with headings 17,
    /// 42 and 55 in sequence gives tabNo 2, and the script shows #gSurfaceTabs li:eq(1).
    /// </summary>
    private void KeepSelectedGridTab(Repeater repeater)
    {
        if (SurfaceApp != null)
        {
            ArrayList gridOptions = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions),
                "surfaceId", SurfaceApp.recId.ToString(), "", "pal_", false);

            foreach (oSurfaceGridOptions surfaceGridOption in gridOptions)
            {
                if (surfaceGridOption.isTabbed)
                {
                    // int.Parse needs the repeater ID to be rpt followed by a number. Any other ID
                    // throws into the calling handler's catch.
                    int eId = int.Parse(repeater.ID.Replace("rpt", ""));
                    ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                        "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)pNums.FieldType.Heading,
                        "sequence", "pal_", false);

                    int tabNo = 0;
                    foreach (oSurfaceField field in oSurfaceFields)
                    {
                        tabNo++;
                        if (field.recId == eId)
                        {
                            // li:eq is zero-based, hence tabNo - 1.
                            string scriptClick = "$('#gSurfaceTabs li:eq(" + (tabNo - 1) + ") a').tab('show');";
                            // Registered under one key, so several tabbed grid options in one
                            // request still produce a single script.
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "ClickGridTab", scriptClick, true);
                            break;
                        }
                    }
                }
            }
        }
    }

    //event to invoke methods and procedures at page init before rendering of web controls.
    protected void Page_Init(object sender, EventArgs e)
    {
        // Child surfaces and content labels are built here, during Init, so these dynamically
        // loaded controls exist on every request before view state and posted data are applied to
        // them. This happens only while no item is selected, using a blank item that carries just
        // the surface id.
        if (SurfaceApp != null && SurfaceAppItem == null)
        {
            //this bit is to check if we have valid surface items with root app id otherwise
            //if default to form is true we provide a null instance for pre and post render events in this user control
            oSurfaceItem itm = new oSurfaceItem();
            itm.surfaceId = SurfaceApp.recId;
            PopulateSurfaceFormGridSurfaceApps(itm);
            PopulateSurfaceFormContentType(itm);
        }
    }

    //event to invoke methods and procedures at page load (prior to post-back events and pres-render).
    protected void Page_Load(object sender, EventArgs e)
    {
        // u stays a blank oUser when no user is in session.
        oUser u = new oUser();
        try
        {
            if (utils.verifySession("user"))
                u = (oUser)Session["user"];
            
            // Without a surface the user is sent to /home.
            if (SurfaceApp != null)
            {
                // Wizard mode needs more than one active heading. With one heading or none, the
                // plain form buttons are shown instead.
                if (SurfaceApp.isWizzard)
                {
                    ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                        "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)pNums.FieldType.Heading, "sequence", "pal_", false);

                    //if this is a wizzard work out how many tabs and display the correct buttons att start
                    if (oSurfaceFields.Count > 1)
                    {
                        pnlWizzardButtons.Visible = true;
                        pnlFormButtons.Visible = false;

                        //set implicit submit for heading on validation
                        foreach (oSurfaceField field in oSurfaceFields)
                        {
                            // Only the first heading is examined, because the break sits outside
                            // the if. When its li_f tab exists, the tab ID minus li_ becomes the
                            // validation group; for example li_fX gives fX, so Next validates only
                            // that tab's fields.
                            HtmlGenericControl li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + field.surfaceFieldName);
                            if (li != null)
                            {
                                btnNext.ValidationGroup = li.ID.Replace("li_", "");
                                valSumSurface.ValidationGroup = li.ID.Replace("li_", "");
                            }
                            break;
                        }

                    }
                    else
                    {
                        pnlFormButtons.Visible = true;
                        pnlWizzardButtons.Visible = false;
                    }

                }
                else
                {
                    pnlFormButtons.Visible = true;
                    pnlWizzardButtons.Visible = false;
                }

                // First load: clear the selection, bind the grid, then open either the form or the
                // grid.
                if (!Page.IsPostBack)
                {
                    //set item to null - none selected
                    SurfaceAppItem = null;
                    SurfaceAppItemId = 0;
                    SurfaceAppGridEditTypeId = 0;

                    ActiveTabPanel = string.Empty;

                    BindSurfaceGrid();

                    oSurface oSurface = SurfaceApp;

                    
                    // isDefaultToForm opens the form straight away instead of the grid.
                    if (oSurface.isDefaultToForm)
                    {
                        oSurfaceItem newOrExistgItem = new oSurfaceItem();
                        newOrExistgItem.surfaceId = oSurface.recId;

                        //if user is customer default to form viewing and populate fields to the brim from data
                        //this saves a lot of steps for user.  All we need to do now is "save" but show that its editable in 
                        //form mode not grid mode.  if not there - create a new item.
                        if(u.userType == (int)pNums.UserType.Customer)
                        {
                            // Customers cannot cancel out or start a second item. The newest
                            // active item they created, ordered by dateCreated descending, is
                            // opened if one exists.
                            btnCancel.Enabled = false;
                            btnNew.Visible = false;
                            btnCancelWizzard.Enabled = false;

                            ArrayList oItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), 
                                "surfaceId,isActive,createdBy", 
                                oSurface.recId + ",1," + u.recId, 
                                "dateCreated Desc", "pal_", false);

                            foreach (oSurfaceItem existingItem in oItems)
                            {
                                SurfaceAppItem = existingItem;
                                SurfaceAppItemId = existingItem.recId;
                                newOrExistgItem = existingItem;
                                break;
                            }
                        }
                        // isNew is true even for an existing customer item, so read-only fields
                        // stay editable for them while controlled ones stay locked.
                        PopulateSurfaceForm(newOrExistgItem, true);
                        // The age box is filled from the date of birth right after the form is
                        // populated, so it reflects the loaded value.
                        CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                        TogglePanels("pnlSurfaceForm");
                    }
                    else TogglePanels("pnlSurfaceGrid");

                }
                else //is post back (reset drop downlists and gridedittype) can be checked via source object.
                {
                    //this window on load is triggered due to auto post back and the deterioration of asp.net webcontrols
                    //as such I needed to get back the surface button control (repeaters) to display the active tab (as needed)
                    //at eacb rebind.
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "window.onload = setLoadOptionsSwitches();", true);

                    // Tab visibility is rebuilt from ActiveTabPanel on every postback. With none
                    // set, only the first heading's tab is shown and the client is told to open
                    // it. Otherwise only the tab whose ClientID equals ActiveTabPanel loses
                    // display: none. Button handlers such as btnNext_Click run after this and move
                    // the active tab on from here.
                    ArrayList tabOptions = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)pNums.FieldType.Heading, "sequence", "pal_", false);

                    int tabNo = 0;
                    foreach (oSurfaceField field in tabOptions)
                    {
                        tabNo++;
                        HtmlGenericControl tab = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + field.surfaceFieldName);
                        if (tab != null)
                        {
                            // The continue skips the ClientID check for the first tab. An empty
                            // ActiveTabPanel matches no ClientID, so that check would otherwise
                            // hide it.
                            if(ActiveTabPanel == null || ActiveTabPanel == string.Empty) //default to firs panel
                                if (tabNo == 1)
                                {
                                    tab.Attributes.Remove("style");

                                    string scriptClick = "$('#fsurfaceTabs li:eq(" + (tabNo - 1) + ") a').tab('show');";
                                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "clickDefaultTrigger", scriptClick, true);

                                    btnPrevious.Visible = false;
                                    btnCancelWizzard.Visible = true;
                                    continue;
                                }
                            if (tab.ClientID == ActiveTabPanel)
                            {
                                tab.Attributes.Remove("style");
                                tab.Attributes.Remove("class");
                            }
                            else
                            {
                                tab.Attributes.Remove("style");
                                tab.Attributes.Remove("class");
                                // Hidden tabs get an inline display: none. btnNext_Click and
                                // btnPrevious_Click treat a missing or empty style as the visible
                                // tab.
                                tab.Attributes.Add("style", "display: none");
                            }
                        }
                    }
                    
                }

                // A grid edit type of 0 or less means none has been chosen yet. It becomes the
                // type of the first grid option for this surface, or ToForm when there is none.
                // btnCancel_Click and the other reset handlers set it back to 0, so it is chosen
                // again here.
                if (SurfaceAppGridEditTypeId <= 0)
                {
                    int eType = (int)pNums.SurfaceGridEditType.ToForm; //default to form mode here.

                    foreach (oSurfaceGridOptions option in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), 
                        "surfaceId", SurfaceApp.recId.ToString(), "", "pal_", false))
                    {
                        eType = option.surfaceGridEditTypeId;
                        break;
                    }
                    SurfaceAppGridEditTypeId = eType;
                }
            }
            else Response.Redirect("/home", false);

        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    //component mediated button and sever side events ------------------------------------------------------------------------------------------------    
    protected void btnNew_Click(object sender, EventArgs e)
    {
        // Clears the selection so that PerformSave later takes the create path, then shows a blank
        // form populated as new.
        try
        {
            if (SurfaceApp != null)
            {
                oSurface oSurface = SurfaceApp;
                //set item to null - none selected
                SurfaceAppItem = null;
                SurfaceAppItemId = 0;
                ActiveTabPanel = string.Empty;

                oSurfaceItem newItem = new oSurfaceItem();
                newItem.surfaceId = oSurface.recId;

                PopulateSurfaceForm(newItem, true);

                TogglePanels("pnlSurfaceForm");
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptionsSwitches", "setLoadOptionsSwitches();", true);

            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                //is this the only way ?  targett <a for server side controls within repeater?
                RepeaterItem item = (RepeaterItem)btn.Parent;
                // The link's CommandArgument is the item recId; an id of 0 or less does nothing.
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0)
                {
                    foreach (oSurfaceItem src in xData.GetTypedByCriteriaSpecific("rcId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                    {
                        SurfaceAppItem = src;
                        SurfaceAppItemId = src.recId;
                        ActiveTabPanel = string.Empty;

                        // The grid edit type chosen in Page_Load decides what happens. ToForm
                        // opens the item in the full form, ToRow edits only this row in place, and
                        // ToGrid puts every row of the repeater into edit mode.
                        switch ((pNums.SurfaceGridEditType)Enum.ToObject(typeof(pNums.SurfaceGridEditType), SurfaceAppGridEditTypeId))
                        {
                            //note this form mode is the same for gridEdit mode (when no action) but creats a surface data collection
                            //which is passed in for collection saves.
                            case pNums.SurfaceGridEditType.ToForm:

                                PopulateSurfaceForm(src, false);
                                CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                                // In wizard mode an edit starts with Next showing rather than
                                // Finish.
                                if (SurfaceApp.isWizzard)
                                {
                                    btnFinish.Visible = false;
                                    btnNext.Visible = true;
                                }

                                TogglePanels("pnlSurfaceForm");

                                break;
                            case pNums.SurfaceGridEditType.ToRow:

                                ToggleRowEdit(itemId, src, true, item);
                                // After a row edit, the client is told to re-select the grid tab
                                // that holds this repeater.
                                if (item.Parent.GetType() == typeof(Repeater))
                                {
                                    KeepSelectedGridTab((Repeater)item.Parent);
                                }    
                                break;
                            case pNums.SurfaceGridEditType.ToGrid:

                                ToggleGridEdit(true, (Repeater)item.Parent, itemId);
                                break;
                            default: break;
                        }
                        // Only the first item that matches the id is used.
                        break;
                    }


                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkView_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // Opens the read-only view for the item whose recId is in the link's
                // CommandArgument.
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0)
                {
                    foreach (oSurfaceItem src in xData.GetTypedByCriteriaSpecific("rcId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                    {
                        SurfaceAppItem = src;
                        SurfaceAppItemId = src.recId;
                        ActiveTabPanel = string.Empty;

                        SurfaceApp.isWizzard = false;
                        PopulateSurfaceView(src);
                        TogglePanels("pnlSurfaceView");
                    }

                    // The enquiryUC control is optional and is called late-bound through dynamic.
                    // When present, it gets the account built from this item, with loadType
                    // Embedded, before it is reloaded.
                    dynamic notesC = this.FindControl("enquiryUC");
                    if(notesC != null)
                    {
                        Session["account"] = SetAccountItem(itemId);
                        Session["loadType"] = "Embedded";
                        notesC.ReloadControl();
                    }

                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                // Stored values are deleted first, by surfaceItemId, and the item itself only if
                // that succeeds. The grid is rebound and the message shown only after both
                // deletions.
                if (xData.DeleteTyped("surfaceItemId", itemId.ToString(), typeof(oSurfaceFieldData), "pal_", false))
                {
                    if (xData.DeleteTyped("recId", itemId.ToString(), typeof(oSurfaceItem), "pal_", false))
                    {
                        BindSurfaceGrid();

                        pnlResult.Visible = true;
                        lblResult.Text = "the selected item was deleted successfully.";
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try 
         {
             // Clearing the grid edit type makes Page_Load choose it again on the next request.
             SurfaceAppItem = null;
             SurfaceAppItemId = 0;
             SurfaceAppGridEditTypeId = 0;

             TogglePanels("pnlSurfaceGrid");
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            // The result message set by PerformSave is shown only on success. TogglePanels is not
            // called here, so the form stays open.
            if (PerformSave(false)) pnlResult.Visible = true;
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    //inline edit triggers --------------------------------------------------------------------------------------------------------------------------
    protected void rptSurfaceGrid_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            
            int i = e.Item.ItemIndex;
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkSaveRow_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // btn.Parent is taken to be the RepeaterItem, so the link must sit directly in the
                // item template rather than inside another container.
                LinkButton btn = (LinkButton)sender;
                RepeaterItem item = (RepeaterItem)btn.Parent;

                oSurfaceItem _item = new oSurfaceItem();
                ArrayList surfaceFormRowData = new ArrayList();

                if (SurfaceApp != null)
                {
                    // ToGrid saves every row at once. Other types save only the selected item,
                    // which must already be in SurfaceAppItem from lnkEdit_Click.
                    if (SurfaceAppGridEditTypeId == (int)pNums.SurfaceGridEditType.ToGrid)
                        SaveSurfaceGrid((Repeater)item.Parent);
                    else
                    {

                        oSurface oSurface = SurfaceApp;
                        if (SurfaceAppItem != null)
                        {
                            _item = SurfaceAppItem;
                            //surface form is item specific
                            SaveSurfaceRow(ref _item, ref surfaceFormRowData, item);
                            // SaveSurfaceRow has already taken the row out of edit mode and
                            // collected its values, so the item is written first and then its
                            // value collection.
                            if (xData.UpdateTyped("recId", _item.recId.ToString(), typeof(oSurfaceItem),
                               _item, "pal_", false))
                            {
                                //save all prop objects in collection as oneTransaction.
                                xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), surfaceFormRowData, "pal_", false);
                                SurfaceAppItem = _item;
                                SurfaceAppItemId = _item.recId;

                                // SetRowMode runs again here with a throwaway list; the row is
                                // already out of edit mode.
                                ToggleRowEdit(_item.recId, _item, false, item);
                            }

                        }
                    }
                    if (item.Parent != null)
                    {
                        if (item.Parent.GetType() == typeof(Repeater))
                        {
                            KeepSelectedGridTab((Repeater)item.Parent);
                        }
                    }

                    // The grid is rebound last, after the values were read from the row editors,
                    // so the rows show what was saved.
                    BindSurfaceGrid();
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkCancel_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // In ToGrid mode, rebinding alone drops all unsaved edits. Otherwise the row
                // leaves edit mode through SetRowMode, which copies the editors' text into the
                // row's labels without writing anything to the database.
                if (SurfaceAppGridEditTypeId == (int)pNums.SurfaceGridEditType.ToGrid)
                    BindSurfaceGrid();
                else
                {
                    LinkButton btn = (LinkButton)sender;
                    RepeaterItem item = (RepeaterItem)btn.Parent;

                    oSurfaceItem _item = new oSurfaceItem();
                    ArrayList surfaceFormRowData = new ArrayList();

                    if (SurfaceApp != null)
                    {
                        oSurface oSurface = SurfaceApp;
                        if (SurfaceAppItem != null)
                        {
                            _item = SurfaceAppItem;

                            ToggleRowEdit(_item.recId, _item, false, item);
                        }
                    }

                    if (item.Parent.GetType() == typeof(Repeater))
                    {
                        KeepSelectedGridTab((Repeater)item.Parent);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    //datachanged entities --------------------------------------------------------------------------------------------------------------------------
    protected void surfaceTextBox_TextChanged(object sender, EventArgs e)
    {
        TextBox tbx = (TextBox)sender;

        // Partial postbacks re-register setPlaceholders so the client function runs again after
        // the response.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
    }
    protected void surfaceDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DropDownList ddl = (DropDownList)sender;
            
            string fieldName = ddl.ID;
            string displayvalue = ddl.SelectedItem.Text.ToString();
            // The reason box is looked up next to the list, in its parent, while the validator is
            // looked up in pnlSurfaceForm.
            TextBox tbxReason = (TextBox)ddl.Parent.FindControl("reason" + fieldName);
            RequiredFieldValidator val = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + fieldName);
            string seledValue = ddl.SelectedItem.Value;

            // The selected value is used as an oSurfaceLookup recId. The reason box shows, takes
            // focus and becomes the validator's target only when that lookup has wantsReason.
            if (tbxReason != null)
            foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), 
                "recId", seledValue, "", "pal_", false))
            {
                if (lookup.wantsReason)
                {
                    tbxReason.Visible = true;
                    if (val != null) val.ControlToValidate = tbxReason.ID;
                    tbxReason.Focus();
                }
                else
                {
                    tbxReason.Visible = false;
                }
            }                
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
        // Registered after the try, so it still runs when the handler failed and set the redirect.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
    }
    protected void surfaceCheckbox_OnCheckedChanged(object sender, EventArgs e)
    {
        try
        {
            CheckBox cbox = (CheckBox)sender;

            string checkName = cbox.ID;

            // Only the injury-on-duty checkbox has a side effect: its checked state shows or hides
            // the divv employer-details container.
            if (checkName == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty")
            {
                Control div = (Control)pnlSurfaceForm.FindControl("divvPatientInformation_EmployerDetailsInjuryonDuty");
                if (div != null) div.Visible = cbox.Checked;

            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
    }
    protected void surfaceRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            RadioButtonList rbl = (RadioButtonList)sender;

            string fieldName = rbl.ID;
            string displayvalue = rbl.SelectedItem.Text.ToString();
            TextBox tbxReason = (TextBox)rbl.Parent.FindControl("reason" + fieldName);
            RequiredFieldValidator val = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + fieldName);
            string seledValue = rbl.SelectedItem.Value;


            // Everything below runs inside the lookup loop, so the injury-on-duty rules apply only
            // when the selected value matches an oSurfaceLookup recId.
            foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), 
                "recId", seledValue, "", "pal_", false))
            {
                if (lookup.wantsReason)
                {
                    tbxReason.Visible = true;
                    if (val != null) val.ControlToValidate = tbxReason.ID;
                    tbxReason.Focus();
                }
                else
                {
                    tbxReason.Visible = false;
                }

                switch (fieldName.ToLower())
                {
                    // Answering Yes shows the employer-details section and preselects the medical
                    // aid scheme whose text is Workmans Compensation Accident. Answering No shows
                    // the medical aid section instead, which is hidden on Yes. Both UpdatePanels
                    // are refreshed so the partial postback redraws them.
                    case "patientinformation_personresponsibleforaccountpaymentmainmemberofmedicalaid_injuryonduty":
                        Control divIOD = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                        if (divIOD != null)
                            divIOD.Visible = displayvalue == "Yes" ? true : false;

                        UpdatePanel upI = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                        if (upI != null)
                            upI.Update();
                        
                        if(displayvalue == "Yes")
                        {
                            //getworkmans comp constant
                            DropDownList medicalAidSchemeName = (DropDownList)
                                pnlSurfaceForm.FindControl("PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName");
                            if (medicalAidSchemeName != null)
                                medicalAidSchemeName.SelectedValue = medicalAidSchemeName.Items.FindByText("Workmans Compensation Accident").Value;
                        }

                        Control defaultWCAMedicalScheme = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                        if (defaultWCAMedicalScheme != null)
                            defaultWCAMedicalScheme.Visible = displayvalue == "No" ? true : false;
                        
                        UpdatePanel up = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                        if (up != null)
                            up.Update();
                        break;
                    default: break;
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
    }
    protected void surfaceButton_Click(object sender, EventArgs e)
    {
        // Copy buttons are told apart by their ID. Each case copies values between controls found
        // by fixed names and refreshes one UpdatePanel. The casts expect every named control to
        // exist with the stated type.
        Button btn = (Button)sender;
                

        string buttonName = btn.ID;

        string dest;
        string source;

        switch (buttonName)
        {
            case "PatientInformation_SpouseDetailsIfapplicable_CopyPatientAddress":
                source = "PatientInformation_PatientDetails_ResidentialAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_ResidentialAddress")).Value = 
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;
                source = "PatientInformation_PatientDetails_PostalAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl("PatientInformation_SpouseDetailsIfapplicable_PostalAddress")).Value =
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;
                UpdatePanel up = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_PatientDetails");
                up.Update();

                break;
            case "PatientInformation_PatientDetails_CopyResidentialToPostal":
                source = "PatientInformation_PatientDetails_ResidentialAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl("PatientInformation_PatientDetails_PostalAddress")).Value =
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;
                UpdatePanel upM = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_PatientDetails");
                upM.Update();
                break;
            case "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_CopyAllFromPatient":
                //Title:
                source = "PatientInformation_PatientDetails_Title";
                // Drop-down lists are copied by SelectedIndex, which gives the same answer only
                // when both lists hold the same items in the same order.
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title";
                ((DropDownList)pnlSurfaceForm.FindControl(dest)).SelectedIndex =
                    ((DropDownList)pnlSurfaceForm.FindControl(source)).SelectedIndex;
                //Surname:
                source = "PatientInformation_PatientDetails_Surname";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //FirstNames:
                source = "PatientInformation_PatientDetails_FirstNames";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //IDPassportNumber:
                source = "PatientInformation_PatientDetails_IDPassportNumber";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_IDPassportNumber";

                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //DateofBirth:
                source = "PatientInformation_PatientDetails_DateofBirth";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_DateofBirth";

                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //Gender
                source = "PatientInformation_PatientDetails_Gender";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Gender";
                ((DropDownList)pnlSurfaceForm.FindControl(dest)).SelectedIndex =
                    ((DropDownList)pnlSurfaceForm.FindControl(source)).SelectedIndex;
                //MobileNumber:
                source = "PatientInformation_PatientDetails_MobileNumber";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_MobileNumber";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //TelephoneH:
                source = "PatientInformation_PatientDetails_TelephoneH";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneH";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //TelephoneW:
                source = "PatientInformation_PatientDetails_TelephoneW";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneW";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //EmailAddress:
                source = "PatientInformation_PatientDetails_EmailAddress";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //ResidentialAddress:
                source = "PatientInformation_PatientDetails_ResidentialAddress";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_ResidentialAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl(dest)).Value =
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;
                source = "PatientInformation_PatientDetails_PostalAddress";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_PostalAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl(dest)).Value =
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;
                UpdatePanel upB = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid");
                upB.Update();

                break;
            case "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_CopyAllFromSpouse":
                //Title:
                source = "PatientInformation_SpouseDetailsIfapplicable_Title";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title";
                ((DropDownList)pnlSurfaceForm.FindControl(dest)).SelectedIndex =
                    ((DropDownList)pnlSurfaceForm.FindControl(source)).SelectedIndex;
                //Surname:
                source = "PatientInformation_SpouseDetailsIfapplicable_Surname";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //FirstNames:
                source = "PatientInformation_SpouseDetailsIfapplicable_FirstNames";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //IDPassportNumber:
                source = "PatientInformation_SpouseDetailsIfapplicable_IDPassportNumber";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_IDPassportNumber";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //DateofBirth:
                source = "PatientInformation_SpouseDetailsIfapplicable_DateofBirth";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_DateofBirth";

                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //Gender
                source = "PatientInformation_SpouseDetailsIfapplicable_Gender";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Gender";
                ((DropDownList)pnlSurfaceForm.FindControl(dest)).SelectedIndex =
                    ((DropDownList)pnlSurfaceForm.FindControl(source)).SelectedIndex;
                //MobileNumber:
                source = "PatientInformation_SpouseDetailsIfapplicable_MobileNumber";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_MobileNumber";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //TelephoneH:
                source = "PatientInformation_SpouseDetailsIfapplicable_TelephoneH";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneH";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //TelephoneW:
                source = "PatientInformation_SpouseDetailsIfapplicable_TelephoneW";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_TelephoneW";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //EmailAddress:
                source = "PatientInformation_SpouseDetailsIfapplicable_EmailAddress";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                //ResidentialAddress:
                source = "PatientInformation_SpouseDetailsIfapplicable_ResidentialAddress";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_ResidentialAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl(dest)).Value =
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;
                source = "PatientInformation_SpouseDetailsIfapplicable_PostalAddress";
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_PostalAddress";
                ((HtmlTextArea)pnlSurfaceForm.FindControl(dest)).Value =
                    ((HtmlTextArea)pnlSurfaceForm.FindControl(source)).Value;

                //EmployerName:
                source = "PatientInformation_SpouseDetailsIfapplicable_EmployerName";
                // The copy from the spouse also carries the employer name, which the copy from the
                // patient does not.
                dest = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmployerName";
                ((TextBox)pnlSurfaceForm.FindControl(dest)).Text =
                    ((TextBox)pnlSurfaceForm.FindControl(source)).Text;
                UpdatePanel upS = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_SpouseDetailsIfapplicable");
                upS.Update();

                break;
            default:
                break;
        }
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
    }

    protected void btnFinish_Click(object sender, EventArgs e)
    {
        try
        {
            if (PerformSave(true)) //if we completed the questionaire we want to default to grid - unless we still have a session (registration part 1)
            {
                if (utils.verifySession("user"))
                {
                    oUser u = (oUser)Session["user"];
                    // Finance staff go back to the grid with all selection state cleared. Every
                    // other user is removed from the session and shown the completion modal.
                    if (u.userType == (int)pNums.UserType.FinanceStaff)
                    {
                        SurfaceAppItem = null;
                        SurfaceAppItemId = 0;
                        SurfaceAppGridEditTypeId = 0;

                        ActiveTabPanel = string.Empty;

                        TogglePanels("pnlSurfaceGrid");
                    }
                    else
                    {
                        utils.disposeSession("user");
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myRegModal", "$('#modCompleteReg').modal();", true);
                    }
                    
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnNext_Click(object sender, EventArgs e)
    {
        try
        {
            // The current tab is saved before moving on, so a failed save or a duplicate keeps the
            // wizard where it is.
            if (PerformSave(false))
            {
                // Headings are read with isReadonly 0 as an extra filter, so read-only headings
                // are not wizard steps here.
                ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "surfaceId,isActive,isReadonly,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Heading, "sequence", "pal_", false);

                int tabNo = 0;
                bool setReady = false;

                // The first visible tab, one with no style attribute, is hidden and sets setReady,
                // and the next heading's tab is then shown and becomes ActiveTabPanel. Example
                // with three headings and tab 1 visible: tab 1 is hidden, tab 2 is shown with
                // li:eq(1), and since 2 is not 3 Next stays. Clicking again shows tab 3; 3 equals
                // the count, so Finish replaces Next.
                foreach (oSurfaceField field in oSurfaceFields)
                {
                    tabNo++;
                    HtmlGenericControl currentTab = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + field.surfaceFieldName);
                    if (currentTab != null)
                    {
                        if (setReady)
                        {
                            btnPrevious.Visible = true;
                            btnCancelWizzard.Visible = false;
                            currentTab.Attributes.Remove("style");
                            ActiveTabPanel = currentTab.ClientID;

                            string scriptClick = "$('#fsurfaceTabs li:eq(" + (tabNo - 1) + ") a').tab('show');";
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "clickNextTabTrigger", scriptClick, true);

                            //if this is the last button in the sequence of buttons
                            if (tabNo == oSurfaceFields.Count)
                            {
                                btnFinish.Visible = true;
                                //set implicit submit for last heading on validation
                                btnFinish.ValidationGroup = currentTab.ID.Replace("li_", "");
                                valSumSurface.ValidationGroup = currentTab.ID.Replace("li_", "");
                                btnNext.Visible = false;
                            }
                            else
                            {
                                btnFinish.Visible = false;
                                btnNext.Visible = true;
                                //set implicit submit for next heading on validation
                                btnNext.ValidationGroup = currentTab.ID.Replace("li_", "");
                                valSumSurface.ValidationGroup = currentTab.ID.Replace("li_", "");
                            }
                            
                            break;
                        }
                        else
                        {
                            // A tab counts as visible when its style is missing or empty, which is
                            // how Page_Load leaves the active tab.
                            if (currentTab.Attributes["style"] == null || currentTab.Attributes["style"].Length == 0)
                            {
                                currentTab.Attributes.Add("style", "display: none");
                                setReady = true;
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnPrevious_Click(object sender, EventArgs e)
    {
        try
        {
            // Walks the headings backwards, hiding the visible tab and showing the one before it.
            // tabNo starts at the count and drops before each use, so it is the zero-based index
            // that li:eq needs. Example with three headings and tab 3 visible: tab 3 is hidden at
            // index 2, tab 2 is shown at index 1, and Previous stays. From tab 2, the first tab is
            // shown at index 0, so Cancel replaces Previous.
            ArrayList oSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)pNums.FieldType.Heading, "sequence", "pal_", false);

            int tabNo = oSurfaceFields.Count;
            bool setReady = false;

            oSurfaceFields.Reverse();

            foreach (oSurfaceField field in oSurfaceFields)
            {
                tabNo--;
                HtmlGenericControl currentTab = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + field.surfaceFieldName);
                if (currentTab != null)
                {
                    if (setReady)
                    {
                        currentTab.Attributes.Remove("style");
                        
                        string scriptClick = "$('#fsurfaceTabs li:eq(" + tabNo + ") a').tab('show');";
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "clickPreviousTabTrigger", scriptClick, true);

                        // Going back always leaves a later step, so Next replaces Finish.
                        btnFinish.Visible = false;
                        btnNext.Visible = true;

                        ActiveTabPanel = currentTab.ClientID;

                        if (tabNo == 0)
                        {
                            btnCancelWizzard.Visible = true;
                            btnPrevious.Visible = false;
                        }
                        else
                        {
                            btnCancelWizzard.Visible = false;
                            btnPrevious.Visible = true;
                        }

                        //set implicit submit for next heading on validation
                        btnNext.ValidationGroup = currentTab.ID.Replace("li_", "");
                        valSumSurface.ValidationGroup = currentTab.ID.Replace("li_", "");
                        break;
                    }
                    else
                    {
                        if (currentTab.Attributes["style"] == null || currentTab.Attributes["style"].Length == 0)
                        {
                            currentTab.Attributes.Add("style", "display: none");
                            setReady = true;
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCancelWizzard_Click(object sender, EventArgs e)
    {
        try
        {
            // The same reset as btnCancel_Click, plus the active tab, so the next form opened
            // starts on the first tab.
            SurfaceAppItem = null;
            SurfaceAppItemId = 0;
            SurfaceAppGridEditTypeId = 0;

            ActiveTabPanel = string.Empty;
            TogglePanels("pnlSurfaceGrid");
        }
        catch (System.Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    //open modal trigger
    protected void btnNotes_Click(object sender, EventArgs e)
    {
        if (SurfaceApp != null)
        {
            // The clicked link's CommandArgument is the item id. The module and entity are put in
            // session before the late-bound notes control is reloaded and its modal opened on the
            // client.
            int itemId = int.Parse(((LinkButton)sender).CommandArgument);


            Session["noteModuleId"] = (int)pNums.Module.Surface;
            Session["noteEntityId"] = itemId;
            dynamic notesC = this.FindControl("notes");
            notesC.ReloadControl();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModal", "$('#modNotes').modal();", true);
        }        
    }

    protected void btnMediswitch_Click(object sender, EventArgs e)
    {
       // Only opens a client-side modal under the same key as its element id; no server state
       // changes.
       ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modMediSwitchMSV", "$('#modMediSwitchMSV').modal();", true);
    }

    protected void btnDebtors_Click(object sender, EventArgs e)
    {
        if (SurfaceApp != null)
        {   
            // The account built from the item goes into session with loadType Redirected, and the
            // browser is sent to /pages/enquiry. Passing false to Redirect lets the rest of the
            // request finish rather than aborting it.
            int itemId = int.Parse(((LinkButton)sender).CommandArgument);

            Session["account"] = SetAccountItem(itemId);
            Session["loadType"] = "Redirected";

            Response.Redirect("/pages/enquiry", false);
        }
    }
    /// <summary>
    /// Builds an oAccount from the item's flattened row, whose columns are named after the fields.
    /// Each value is copied only when its column exists, and otherwise becomes empty, 0 or false.
    /// With several rows, the last row's values win.
    /// </summary>
    private oAccount SetAccountItem(int itemId)
    {
        oUser u = new oUser();
        if (utils.verifySession("user"))
            u = (oUser)Session["user"];

        DataTable oFlatItem = xData.GetSurfaceItemData(SurfaceApp.recId, itemId, false);
        oAccount accItem = new oAccount();
        accItem.surfaceItemId = itemId;
        foreach (DataRow row in oFlatItem.Rows)
        {
            accItem.title = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Title"].ToString() : string.Empty;
            // Values longer than one character are recased to a capital first letter and
            // lower-case rest; for example MRS becomes Mrs. A single character is left as it is.
            if (accItem.title.Length > 1) accItem.title = accItem.title.Substring(0, 1).ToUpper() + accItem.title.Substring(1).ToLower();

            accItem.name = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames"].ToString() : string.Empty;
            if (accItem.name.Length > 1) accItem.name = accItem.name.Substring(0, 1).ToUpper() + accItem.name.Substring(1).ToLower();

            accItem.surname = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Surname"].ToString() : string.Empty;
            if (accItem.surname.Length > 1) accItem.surname = accItem.surname.Substring(0, 1).ToUpper() + accItem.surname.Substring(1).ToLower();

            // The initial is the first letter of the first names, upper-cased, and is empty when
            // there are no first names.
            accItem.initials = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames") && row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames"].ToString() != string.Empty ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_FirstNames"].ToString().Substring(0, 1).ToUpper() : string.Empty;

            accItem.idNumber = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_IDPassportNumber") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_IDPassportNumber"].ToString() : string.Empty;

            accItem.gender = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Gender") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_Gender"].ToString() : string.Empty;

            accItem.postalAddress = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_PostalAddress") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_PostalAddress"].ToString() : string.Empty;

            // DateTime.Parse uses the server's culture. A missing or empty value becomes
            // DateTime.MinValue.
            DateTime birthDate = row.Table.Columns.Contains("PatientInformation_PatientDetails_DateofBirth") && row["PatientInformation_PatientDetails_DateofBirth"].ToString() != string.Empty ? DateTime.Parse(row["PatientInformation_PatientDetails_DateofBirth"].ToString()) : DateTime.MinValue;

            accItem.birthDate = birthDate;
            accItem.email = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_EmailAddress"].ToString() : string.Empty;

            // int.Parse needs the stored patient number to be an integer; an empty or missing
            // value gives 0.
            accItem.patientNumber = row.Table.Columns.Contains("PatientInformation_PatientDetails_PatientNumber") && row["PatientInformation_PatientDetails_PatientNumber"].ToString() != string.Empty ? int.Parse(row["PatientInformation_PatientDetails_PatientNumber"].ToString()) : 0;
                                                                                     
            accItem.patientTitle = row.Table.Columns.Contains("PatientInformation_PatientDetails_Title") ? row["PatientInformation_PatientDetails_Title"].ToString().ToUpper() : string.Empty;
            if (accItem.patientTitle.Length > 1) accItem.patientTitle = accItem.patientTitle.Substring(0, 1).ToUpper() + accItem.patientTitle.Substring(1).ToLower();

            accItem.patientName = row.Table.Columns.Contains("PatientInformation_PatientDetails_FirstNames") ? row["PatientInformation_PatientDetails_FirstNames"].ToString() : string.Empty;
            if (accItem.patientName.Length > 1) accItem.patientName = accItem.patientName.Substring(0, 1).ToUpper() + accItem.patientName.Substring(1).ToLower();

            accItem.patientSurname = row.Table.Columns.Contains("PatientInformation_PatientDetails_Surname") ? row["PatientInformation_PatientDetails_Surname"].ToString() : string.Empty;
            if (accItem.patientSurname.Length > 1) accItem.patientSurname = accItem.patientSurname.Substring(0, 1).ToUpper() + accItem.patientSurname.Substring(1).ToLower();

            accItem.patientInitials = row.Table.Columns.Contains("PatientInformation_PatientDetails_FirstNames") && row["PatientInformation_PatientDetails_FirstNames"].ToString() != string.Empty ? row["PatientInformation_PatientDetails_FirstNames"].ToString().Substring(0, 1).ToUpper() : string.Empty;

            accItem.medAidNumber = row.Table.Columns.Contains("PatientInformation_MedicalAidIfapplicable_MembershipNumber") ? row["PatientInformation_MedicalAidIfapplicable_MembershipNumber"].ToString() : string.Empty;
            accItem.patientCode = row.Table.Columns.Contains("PatientInformation_MedicalAidIfapplicable_DependantCode") ? row["PatientInformation_MedicalAidIfapplicable_DependantCode"].ToString() : string.Empty;
            accItem.medCode = row.Table.Columns.Contains("PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName") ? row["PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName"].ToString() : string.Empty;

            // Injury on duty is true only when the stored value is the text 1.
            accItem.isIOD = row.Table.Columns.Contains("PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty") ? row["PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty"].ToString() == "1" : false;
            accItem.iodEmployerName = row.Table.Columns.Contains("PatientInformation_EmployerDetailsInjuryonDuty_EmployerName") ? row["PatientInformation_EmployerDetailsInjuryonDuty_EmployerName"].ToString() : string.Empty;
            accItem.iodEmployerRegNo = row.Table.Columns.Contains("PatientInformation_EmployerDetailsInjuryonDuty_EmployerRegistrationNumber") ? row["PatientInformation_EmployerDetailsInjuryonDuty_EmployerRegistrationNumber"].ToString() : string.Empty;
            accItem.iodEmployeeNo = row.Table.Columns.Contains("PatientInformation_EmployerDetailsInjuryonDuty_EmployeeNumber") ? row["PatientInformation_EmployerDetailsInjuryonDuty_EmployeeNumber"].ToString() : string.Empty;
            accItem.iodRefNo = row.Table.Columns.Contains("PatientInformation_EmployerDetailsInjuryonDuty_ReferenceNumber") ? row["PatientInformation_EmployerDetailsInjuryonDuty_ReferenceNumber"].ToString() : string.Empty;
            if (row.Table.Columns.Contains("PatientInformation_EmployerDetailsInjuryonDuty_DateofInjury") && row["PatientInformation_EmployerDetailsInjuryonDuty_DateofInjury"].ToString() != "")
            {
                DateTime iodDate = DateTime.Parse(row["PatientInformation_EmployerDetailsInjuryonDuty_DateofInjury"].ToString());
                accItem.iodDate = iodDate;
            }
            
            // The medical aid name comes from the scheme whose code equals the stored scheme
            // value. The last match wins, and no match leaves the name unset.
            foreach (oMedicalScheme scheme in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme),
                "code", accItem.medCode, "", "pal_", false))
            {
                accItem.medAidName = scheme.name;
            }
        }
        // userId comes from the session user, or from a blank user's recId when there is none.
        accItem.userId = u.recId;
        return accItem;
    }

    protected void btnComposite_Click(object sender, EventArgs e)
    {
        // The clicked link's ID is a field name. That field's contentId picks an oCanvas whose
        // name becomes the page path; for example, a canvas named summary redirects to
        // /pages/summary. The item id goes into session first, even when no page is found.
        if (SurfaceApp != null)
        {
            //get field
            int itemId = int.Parse(((LinkButton)sender).CommandArgument);

            string url = string.Empty;
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", ((LinkButton)sender).ID, "", "pal_", false))
            {
                foreach (oCanvas source in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", field.contentId.ToString(), "", "pal_", false))
                {
                    url = source.name;
                }
            }
                           
            Session["surfaceItemId"] = itemId;
            
            
            if (url != string.Empty)
                Response.Redirect("/pages/" + url, false);
        }
    }

    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            // Reloads the current page without its query string, keeping scheme and host; for
            // example, /pages/x?id=5 becomes /pages/x.
            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);

        }
        catch (System.Exception ex)
        {
            exception.HandleException("Master:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
