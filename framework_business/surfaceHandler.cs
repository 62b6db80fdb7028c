/*
 * Generates the .ascx markup of a surface from its active fields and a template file.
 * BuildSurfaceAppTemplate writes the form and view markup for each Heading tab, or for the whole
 * surface when it has none, through AppendFields and AppendField. It writes one or more grid
 * repeaters through Repeater, fills the [[...]] placeholders of the template and hands the result
 * to compositeHandler.WriteTemplate. Control ids come from surfaceFieldName behind fixed prefixes
 * (lbl, lblv, lblToSort, req, reason, up, divf, divv, rpt), so the controls can be found again by
 * name. ImportDataToSurface runs the other way, turning rows of a DataTable into new items with
 * their field values.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using framework_library;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace framework_business
{
    /// <summary>
    /// writes the control of a surface: the template with its grid, form and view filled with a control for each active
    /// field, under the ids the surface control finds them by
    /// </summary>
    public static partial class surfaceHandler
    {
        /// <summary>
        /// Display names, placeholders, control texts and lookup labels pass through this before
        /// they enter the markup.
        /// </summary>
        private static string Encode(string text) { return HttpUtility.HtmlEncode(text); }

        /// <summary>
        /// Returns what compositeHandler.WriteTemplate returns for the file folder + surface.name +
        /// .ascx. The template is an app-relative path mapped with HostingEnvironment.MapPath, and
        /// overwrite is passed through unchanged.
        /// </summary>
        public static bool BuildSurfaceAppTemplate(oSurface surface, string template, string folder, bool overwrite)
        {
            // Only active fields, ordered by sequence; that order is the order of tabs, controls
            // and grid columns in the markup.
            List<oSurfaceField> fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surface.recId + ",1", "sequence", "pal_", false).Cast<oSurfaceField>().ToList();
            // Heading fields are the tabs; a field belongs to a tab through its chain of parentId
            // values.
            List<oSurfaceField> tabs = fields.Where(f => f.surfaceFieldTypeId == (int)pNums.FieldType.Heading).ToList();
            bool isTabbed = false;
            // With several option rows the last one read decides isTabbed; with none the grid is
            // not tabbed.
            foreach (oSurfaceGridOptions option in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surface.recId.ToString(), "", "pal_", false))
                isTabbed = option.isTabbed;

            StringBuilder formTabs = new StringBuilder(), form = new StringBuilder(), view = new StringBuilder();
            StringBuilder gridTabs = new StringBuilder(), grids = new StringBuilder();
            foreach (oSurfaceField tab in tabs)
            {
                // Each tab adds a nav item, a tab pane and a view heading. The pane id ftab +
                // recId ties the link to its pane, and li_f + name lets the tab item be found as a
                // server control.
                formTabs.Append("<li runat=\"server\" id=\"li_f" + tab.surfaceFieldName + "\"><a data-toggle=\"tab\" href=\"#ftab" + tab.recId + "\">" + Encode(tab.surfaceFieldDisplay) + "</a></li>\n");
                form.Append("<div class=\"tab-pane\" id=\"ftab" + tab.recId + "\">\n");
                view.Append("<h3>" + Encode(tab.surfaceFieldDisplay) + "</h3>\n");
                // In a wizard surface each tab's fields validate under their own group, e.g. a tab
                // named Contact gives ValidationGroup fContact, so one step can be checked alone.
                // Otherwise no group is set.
                AppendFields(form, view, fields, tab.recId, surface.isWizzard ? "f" + tab.surfaceFieldName : "");
                form.Append("</div>\n");
            }
            // When tabs exist, only fields under a tab, directly or through groups, reach the form
            // and view. Fields at parentId 0 are written only when the surface has no tabs.
            if (tabs.Count == 0)
                AppendFields(form, view, fields, 0, "");

            // the grid: a repeater for each tab when tabbed, else one for all the grid fields
            List<oSurfaceField> gridFields = fields.Where(f => f.isGrid && IsData(f)).ToList();
            // Grid columns are only data fields marked isGrid. Tabbed, each tab gets a repeater
            // rpt + tab recId with the grid fields whose nearest Heading ancestor is that tab.
            // Untabbed, one repeater takes every grid field and is named after the first tab, or
            // rpt0 when there is none.
            if (isTabbed && tabs.Count > 0)
            {
                gridTabs.Append("<ul id=\"gSurfaceTabs\" class=\"nav nav-tabs\">");
                foreach (oSurfaceField tab in tabs)
                {
                    gridTabs.Append("<li><a data-toggle=\"tab\" href=\"#gtab" + tab.recId + "\">" + Encode(tab.surfaceFieldDisplay) + "</a></li>");
                    grids.Append(Repeater(surface, tab.recId, gridFields.Where(f => TabOf(fields, f) == tab.recId).ToList(), fields));
                }
                gridTabs.Append("</ul>");
            }
            else
                grids.Append(Repeater(surface, tabs.Count > 0 ? tabs[0].recId : 0, gridFields, fields));

            // Placeholders are replaced by plain text substitution, so one absent from the
            // template is simply not filled. [[Debtors]] and [[MediSwitch]] become their user
            // controls only when a field of that type exists, and are emptied otherwise.
            string markup = File.ReadAllText(HostingEnvironment.MapPath(template))
                .Replace("[[GridTabs]]", gridTabs.ToString()).Replace("[[GridRepeaters]]", grids.ToString())
                .Replace("[[FormTabs]]", formTabs.ToString()).Replace("[[FormFields]]", form.ToString()).Replace("[[ViewFields]]", view.ToString())
                .Replace("[[Debtors]]", fields.Any(f => f.surfaceFieldTypeId == (int)pNums.FieldType.debtors) ? "<uc:enquiry ID=\"enquiryUC\" runat=\"server\" />" : "")
                .Replace("[[MediSwitch]]", fields.Any(f => f.surfaceFieldTypeId == (int)pNums.FieldType.mediswitch_msv) ? "<uc:mediswitchMSV ID=\"mediswitchMSV1\" runat=\"server\" />" : "");
            return compositeHandler.WriteTemplate(surface, markup, folder + surface.name + ".ascx", overwrite);
        }

        /// <summary>fields that hold a value of the item</summary>
        private static bool IsData(oSurfaceField f)
        {
            // Eight types count as data. Headings, groups, buttons, content, captions and the
            // other layout types never become grid columns.
            switch ((pNums.FieldType)f.surfaceFieldTypeId)
            {
                case pNums.FieldType.text: case pNums.FieldType.number: case pNums.FieldType.decimal_number: case pNums.FieldType.picklist:
                case pNums.FieldType.date: case pNums.FieldType.boolean: case pNums.FieldType.radioButtonList: case pNums.FieldType.note:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks up parentId until it reaches a Heading and returns its recId, e.g. a field in a
        /// group under tab 12 gives 12. Returns 0 when the chain reaches a parent that is not among
        /// the active fields.
        /// </summary>
        private static int TabOf(List<oSurfaceField> fields, oSurfaceField field)
        {
            oSurfaceField parent = fields.FirstOrDefault(f => f.recId == field.parentId);
            if (parent == null) return 0;
            return parent.surfaceFieldTypeId == (int)pNums.FieldType.Heading ? parent.recId : TabOf(fields, parent);
        }

        /// <summary>the fields under a tab (or under no tab), each group in its own update panel</summary>
        private static void AppendFields(StringBuilder form, StringBuilder view, List<oSurfaceField> fields, int parentId, string validationGroup)
        {
            // Headings are skipped here because the caller writes them as tabs.
            foreach (oSurfaceField field in fields.Where(f => f.parentId == parentId && f.surfaceFieldTypeId != (int)pNums.FieldType.Heading))
            {
                if (field.surfaceFieldTypeId == (int)pNums.FieldType.group)
                {
                    // A group opens a conditional update panel and a fieldset in the form and a
                    // div in the view. It then recurses with its own recId as parent, so nested
                    // groups nest in the markup, and the validation group passes down unchanged.
                    form.Append("<asp:UpdatePanel ID=\"up" + field.surfaceFieldName + "\" runat=\"server\" UpdateMode=\"Conditional\"><ContentTemplate>\n");
                    form.Append("<fieldset runat=\"server\" id=\"divf" + field.surfaceFieldName + "\"><legend>" + Encode(field.surfaceFieldDisplay) + "</legend>\n");
                    view.Append("<div runat=\"server\" id=\"divv" + field.surfaceFieldName + "\"><h4>" + Encode(field.surfaceFieldDisplay) + "</h4>\n");
                    AppendFields(form, view, fields, field.recId, validationGroup);
                    form.Append("</fieldset>\n</ContentTemplate></asp:UpdatePanel>\n");
                    view.Append("</div>\n");
                }
                else
                    AppendField(form, view, field, validationGroup);
            }
        }

        /// <summary>
        /// Active lookups of the field's category, in sequence order, each as a ListItem whose
        /// value is the lookup's recId; empty text when the category has none.
        /// </summary>
        private static string Lookups(oSurfaceField field)
        {
            StringBuilder items = new StringBuilder();
            foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,isActive", field.lookupCategory + ",1", "sequence", "pal_", false))
                items.Append("<asp:ListItem Value=\"" + lookup.recId + "\">" + Encode(lookup.display) + "</asp:ListItem>");
            return items.ToString();
        }

        private static void AppendField(StringBuilder form, StringBuilder view, oSurfaceField field, string validationGroup)
        {
            // The field name is the control id; the display text, encoded, is the label and the
            // start of the required message.
            string id = field.surfaceFieldName, label = Encode(field.surfaceFieldDisplay);
            string postBack = field.isAutoPostback ? " AutoPostBack=\"true\"" : "";
            string group = validationGroup != "" ? " ValidationGroup=\"" + validationGroup + "\"" : "";
            // The validator tag is left open so each case can add attributes before closing it
            // with />. Display None shows no text beside the control, and the group, if any, ties
            // it to its wizard step.
            string required = "<asp:RequiredFieldValidator ID=\"req" + id + "\" runat=\"server\" ControlToValidate=\"" + id + "\" ErrorMessage=\"" + label + " is required.\" Display=\"None\"" + group;
            string control = null;
            switch ((pNums.FieldType)field.surfaceFieldTypeId)
            {
                case pNums.FieldType.text:
                case pNums.FieldType.number:
                case pNums.FieldType.decimal_number:
                case pNums.FieldType.date:
                    string css = field.surfaceFieldTypeId == (int)pNums.FieldType.date ? "form-control datepicker" : "form-control";
                    // Text, numbers, decimals and dates share one TextBox; dates differ only by
                    // the datepicker class. MaxLength is written only for a positive length.
                    control = "<asp:TextBox ID=\"" + id + "\" runat=\"server\" CssClass=\"" + css + "\" placeholder=\"" + Encode(field.placeholder) + "\"" + (field.length > 0 ? " MaxLength=\"" + field.length + "\"" : "") +
                        " OnTextChanged=\"surfaceTextBox_TextChanged\"" + postBack + " />";
                    // The validator is written only for required fields.
                    if (field.required) control += required + " />";
                    break;
                case pNums.FieldType.picklist:
                    // A picklist always posts back and carries a hidden reason box. Its items come
                    // from lookups only when relationalObject is empty; with a related object the
                    // list is written empty. Its validator is always written and enabled only when
                    // required, and InitialValue 0 makes the Select item count as no choice.
                    control = "<asp:DropDownList ID=\"" + id + "\" runat=\"server\" CssClass=\"form-control\" AutoPostBack=\"true\" OnSelectedIndexChanged=\"surfaceDropDownList_SelectedIndexChanged\">" +
                        (field.relationalObject == "" ? "<asp:ListItem Value=\"0\">Select</asp:ListItem>" + Lookups(field) : "") + "</asp:DropDownList>" +
                        "<asp:TextBox ID=\"reason" + id + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"Reason\" Visible=\"false\" />" +
                        required + " InitialValue=\"0\" Enabled=\"" + field.required + "\" />";
                    break;
                case pNums.FieldType.radioButtonList:
                    // Radio lists post back and carry the same hidden reason box. They have no
                    // Select item, so their validator needs no InitialValue and fails only while
                    // nothing is picked.
                    control = "<asp:RadioButtonList ID=\"" + id + "\" runat=\"server\" RepeatDirection=\"Horizontal\" AutoPostBack=\"true\" OnSelectedIndexChanged=\"surfaceRadioButtonList_SelectedIndexChanged\">" + Lookups(field) + "</asp:RadioButtonList>" +
                        "<asp:TextBox ID=\"reason" + id + "\" runat=\"server\" CssClass=\"form-control\" placeholder=\"Reason\" Visible=\"false\" />" +
                        required + " Enabled=\"" + field.required + "\" />";
                    break;
                case pNums.FieldType.boolean:
                    // A checkbox gets no validator; it posts back only when isAutoPostback is set.
                    control = "<asp:CheckBox ID=\"" + id + "\" runat=\"server\" Text=\"" + Encode(field.controlText) + "\" OnCheckedChanged=\"surfaceCheckbox_OnCheckedChanged\"" + postBack + " />";
                    break;
                case pNums.FieldType.note:
                    // The note is an HTML textarea made a server control; it has no MaxLength and
                    // no postback.
                    control = "<textarea id=\"" + id + "\" runat=\"server\" class=\"form-control\" placeholder=\"" + Encode(field.placeholder) + "\"></textarea>";
                    if (field.required) control += required + " />";
                    break;
                // Content, surface-app, button, MSV, caption and placeholder fields write their
                // own markup and return before the shared form-group wrapping; content is the only
                // one of these with a view part.
                case pNums.FieldType.content:
                    form.Append("<div class=\"surfaceContent\"><asp:Label ID=\"" + id + "\" runat=\"server\" /></div>\n");
                    view.Append("<div class=\"surfaceContent\"><asp:Label ID=\"lblv" + id + "\" runat=\"server\" /></div>\n");
                    return;
                case pNums.FieldType.surfaceApp:
                    form.Append("<h4>" + label + "</h4><asp:PlaceHolder ID=\"" + id + "\" runat=\"server\" />\n");
                    return;
                case pNums.FieldType.button:
                    // A button shows controlText, or the display name when that is empty, and
                    // skips validation.
                    form.Append("<asp:Button ID=\"" + id + "\" runat=\"server\" CssClass=\"btn btn-default\" Text=\"" + Encode(field.controlText != "" ? field.controlText : field.surfaceFieldDisplay) + "\" CausesValidation=\"false\" OnClick=\"surfaceButton_Click\" />\n");
                    return;
                case pNums.FieldType.mediswitch_msv:
                    // The MSV link has the fixed id btnMediswitch, whatever the field's name, and
                    // the same text rule as a button.
                    form.Append("<asp:LinkButton ID=\"btnMediswitch\" runat=\"server\" CssClass=\"btn btn-default\" CausesValidation=\"false\" OnClick=\"btnMediswitch_Click\">" + Encode(field.controlText != "" ? field.controlText : field.surfaceFieldDisplay) + "</asp:LinkButton>\n");
                    return;
                case pNums.FieldType.caption:
                    form.Append("<p class=\"surfaceCaption\">" + label + "</p>\n");
                    return;
                case pNums.FieldType.placeholder:
                    form.Append("<asp:PlaceHolder ID=\"" + id + "\" runat=\"server\" />\n");
                    return;
                // Any other type, such as the debtors and composite types that
                // BuildSurfaceAppTemplate and Repeater handle, writes nothing here.
                default:
                    return;
            }
            // Only the value controls reach this point. Each gets a labelled form group and a view
            // row whose lblv label shows the value.
            form.Append("<div class=\"form-group\"><label>" + label + "</label>" + control + "</div>\n");
            view.Append("<div class=\"row\"><div class=\"col-sm-4\"><strong>" + label + "</strong></div><div class=\"col-sm-8\"><asp:Label ID=\"lblv" + id + "\" runat=\"server\" /></div></div>\n");
        }

        /// <summary>a grid repeater: a column of label, sort label and hidden edit control for each grid field, and the item's links</summary>
        private static string Repeater(oSurface surface, int tabId, List<oSurfaceField> gridFields, List<oSurfaceField> fields)
        {
            StringBuilder r = new StringBuilder();
            // The table id gtab + tabId matches the href of the grid tab links built by the
            // caller.
            r.Append("<asp:Repeater ID=\"rpt" + tabId + "\" runat=\"server\" OnItemDataBound=\"rptSurfaceGrid_ItemDataBound\">\n<HeaderTemplate><table class=\"table table-striped\" id=\"gtab" + tabId + "\"><tr>");
            foreach (oSurfaceField f in gridFields)
                r.Append("<th>" + Encode(f.surfaceFieldDisplay) + "</th>");
            // The Edit and Delete header cells are server controls so they can be found by id; the
            // last column holds the item links.
            r.Append("<th runat=\"server\" id=\"thEdit\">Edit</th><th runat=\"server\" id=\"thDelete\">Delete</th><th></th></tr></HeaderTemplate>\n<ItemTemplate><tr>");
            foreach (oSurfaceField f in gridFields)
            {
                // value binds the raw item value; shown binds it HTML-encoded, for the labels and
                // the textarea.
                string id = f.surfaceFieldName, value = "<%# Eval(\"" + id + "\") %>", shown = "<%# Server.HtmlEncode(Convert.ToString(Eval(\"" + id + "\"))) %>";
                // Each column shows the value in a label and repeats it in a hidden lblToSort
                // label. It adds an edit control hidden with noShow and named by the field alone.
                r.Append("<td><asp:Label ID=\"lbl" + id + "\" runat=\"server\" Text='" + shown + "' /><asp:Label ID=\"lblToSort" + id + "\" runat=\"server\" CssClass=\"noShow\" Text='" + shown + "' />");
                switch ((pNums.FieldType)f.surfaceFieldTypeId)
                {
                    case pNums.FieldType.picklist:
                        r.Append("<asp:DropDownList ID=\"" + id + "\" runat=\"server\" CssClass=\"noShow\">" + (f.relationalObject == "" ? "<asp:ListItem Value=\"0\">Select</asp:ListItem>" + Lookups(f) : "") + "</asp:DropDownList>");
                        break;
                    case pNums.FieldType.radioButtonList:
                        // Radio lists are edited in the grid as a drop-down with a Select item of
                        // value 0.
                        r.Append("<asp:DropDownList ID=\"" + id + "\" runat=\"server\" CssClass=\"noShow\"><asp:ListItem Value=\"0\">Select</asp:ListItem>" + Lookups(f) + "</asp:DropDownList>");
                        break;
                    case pNums.FieldType.boolean:
                        r.Append("<asp:CheckBox ID=\"" + id + "\" runat=\"server\" CssClass=\"noShow\" />");
                        break;
                    case pNums.FieldType.note:
                        r.Append("<textarea id=\"" + id + "\" runat=\"server\" class=\"noShow\">" + shown + "</textarea>");
                        break;
                    default:
                        // Text, numbers, dates and any other grid type are edited in a TextBox
                        // bound to the raw value.
                        r.Append("<asp:TextBox ID=\"" + id + "\" runat=\"server\" CssClass=\"noShow\" Text='" + value + "' />");
                        break;
                }
                r.Append("</td>");
            }
            // Every item link gets the item's recId as its argument and skips validation.
            string item = "CommandArgument='<%# Eval(\"recId\") %>' CausesValidation=\"false\"";
            r.Append("<td><asp:LinkButton ID=\"lnkEdit\" runat=\"server\" " + item + " OnClick=\"lnkEdit_Click\">Edit</asp:LinkButton>");
            // Save and Cancel start hidden and share the cells of Edit and Delete.
            r.Append("<asp:LinkButton ID=\"lnkSaveRow\" runat=\"server\" CssClass=\"noShow\" " + item + " OnClick=\"lnkSaveRow_Click\">Save</asp:LinkButton></td>");
            r.Append("<td><asp:LinkButton ID=\"lnkRemove\" runat=\"server\" " + item + " OnClick=\"lnkRemove_Click\">Delete</asp:LinkButton>");
            r.Append("<asp:LinkButton ID=\"lnkCancel\" runat=\"server\" CssClass=\"noShow\" " + item + " OnClick=\"lnkCancel_Click\">Cancel</asp:LinkButton></td>");
            r.Append("<td><asp:LinkButton ID=\"lnkView\" runat=\"server\" " + item + " OnClick=\"lnkView_Click\">View</asp:LinkButton> ");
            r.Append("<asp:LinkButton ID=\"btnNotes\" runat=\"server\" " + item + " OnClick=\"btnNotes_Click\">Notes</asp:LinkButton> ");
            // A Debtors link appears only when the surface has a debtors field. Each composite
            // field adds a link with its own id and caption, all handled by btnComposite_Click.
            if (fields.Any(f => f.surfaceFieldTypeId == (int)pNums.FieldType.debtors))
                r.Append("<asp:LinkButton ID=\"btnDebtors\" runat=\"server\" " + item + " OnClick=\"btnDebtors_Click\">Debtors</asp:LinkButton> ");
            foreach (oSurfaceField f in fields.Where(f => f.surfaceFieldTypeId == (int)pNums.FieldType.composite))
                r.Append("<asp:LinkButton ID=\"" + f.surfaceFieldName + "\" runat=\"server\" " + item + " OnClick=\"btnComposite_Click\">" + Encode(f.surfaceFieldDisplay) + "</asp:LinkButton> ");
            r.Append("</td></tr></ItemTemplate>\n<FooterTemplate></table></FooterTemplate>\n</asp:Repeater>\n");
            return r.ToString();
        }

        /// <summary>
        /// saves each row of the table as a new item of the surface; a column names its field (surfaceFieldName, with "-:-"
        /// for "_" as exported); values are read as GetSurfaceDataAll writes them
        /// </summary>
        public static bool ImportDataToSurface(DataTable data, int surfaceId)
        {
            // The fields come from xData.SurfaceDataFields. Every lookup of every category is
            // loaded once, before the rows.
            List<oSurfaceField> fields = xData.SurfaceDataFields(surfaceId, false);
            List<oSurfaceLookup> lookups = xData.GetTypedCollection("recId", typeof(oSurfaceLookup), "", "pal_", false).Cast<oSurfaceLookup>().ToList();
            foreach (DataRow row in data.Rows)
            {
                oSurfaceItem item = new oSurfaceItem { surfaceId = surfaceId, isActive = true, dateCreated = DateTime.Now };
                ArrayList values = new ArrayList();
                foreach (DataColumn column in data.Columns)
                {
                    // Column names match field names regardless of case after -:- is turned back
                    // into _, e.g. a column first-:-name finds the field first_name; unmatched
                    // columns are skipped.
                    oSurfaceField f = fields.FirstOrDefault(x => x.surfaceFieldName.Equals(column.ColumnName.Replace("-:-", "_"), StringComparison.OrdinalIgnoreCase));
                    if (f == null) continue;
                    string text = Convert.ToString(row[column]).Trim();
                    oSurfaceFieldData v = new oSurfaceFieldData { surfaceId = surfaceId, surfaceFieldID = f.recId };
                    switch ((pNums.FieldType)f.surfaceFieldTypeId)
                    {
                        // A number that does not parse is stored as 0.
                        case pNums.FieldType.number: int n; int.TryParse(text, out n); v.surfaceFieldValueNum = n; break;
                        case pNums.FieldType.decimal_number: v.surfaceFieldValueDecimal = utils.DecimalParse(text); break;
                        case pNums.FieldType.date:
                            DateTime d;
                            // Dates are tried in invariant culture first, then through
                            // utils.formatStringToDate.
                            v.surfaceFieldValueDate = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : utils.formatStringToDate(text);
                            break;
                        // Booleans are true only for 1, yes or true in any case; anything else,
                        // empty included, is false.
                        case pNums.FieldType.boolean: v.surfaceFieldValueBool = text == "1" || text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase); break;
                        case pNums.FieldType.picklist:
                        case pNums.FieldType.radioButtonList:
                            // With a related object the text is stored as is. Otherwise it is
                            // matched, regardless of case, to a lookup display in the field's
                            // category and stored as that lookup's recId, or 0 when none matches.
                            if (f.relationalObject != "") { v.surfaceFieldValueChar = text; break; }
                            oSurfaceLookup lookup = lookups.FirstOrDefault(l => l.categoryId == f.lookupCategory && l.display.Equals(text, StringComparison.OrdinalIgnoreCase));
                            v.surfaceFieldLookupID = lookup == null ? 0 : lookup.recId;
                            break;
                        default: v.surfaceFieldValueChar = text; break;
                    }
                    values.Add(v);
                }
                // The item is saved first so its new recId can be set on each value. An item is
                // saved even when no column matched, and then has no values.
                item.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
                foreach (oSurfaceFieldData v in values) v.surfaceItemId = item.recId;
                // Each row's values are saved in their own transaction.
                xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), values, "pal_", false);
            }
            // The method has no false path; it returns true whenever it reaches the end.
            return true;
        }
    }
}
