/*
 * Shows the notes attached to one record and an edit form for creating or changing a note, with
 * file attachments for each note. The record is chosen by the session keys noteModuleId and
 * noteEntityId, which the host page must set; without both, no notes are bound and nothing can be
 * saved. Page_Load binds the note types on first load and rebinds the notes repeater on every
 * request, so the list follows whatever the host last put in session. The session keys note and
 * noteId carry the note being edited from lnkEdit_Click to btnSave_Click. ViewState newNote holds
 * a note that radUploadNotes_FileUploaded inserted before Save was pressed, so that btnSave_Click
 * does not insert it again. The host can refresh the list by calling ReloadControl or by bubbling
 * a LoadNotesList command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using framework_library;
using framework_business;
using Telerik.Web.UI;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Drawing.Drawing2D;
using System.Data.SqlClient;

/// <summary>
/// Keeps its state in Session (noteModuleId, noteEntityId, note, noteId, surface, task) and in
/// ViewState (newNote), so its handlers depend on those keys and not on fields of this class.
/// </summary>
public class controls_admin_notes : System.Web.UI.UserControl, framework_business.IControlBase
{
    protected Label lblNoteHeading;
    protected LinkButton btnAttachments;
    protected LinkButton btnNewNote;
    protected Repeater rptNotes;
    protected HtmlGenericControl accordion;
    protected Panel pnlNoteList;
    protected ValidationSummary ValidationSummary6;
    protected Label lblResult;
    protected Panel pnlResult;
    protected HtmlInputText txtTitle;
    protected RequiredFieldValidator RequiredFieldValidator2;
    protected HtmlTextArea txtCaption;
    protected RequiredFieldValidator RequiredFieldValidator1;
    protected DropDownList ddNoteType;
    /// <summary>
    /// Holds the attachment list HTML that LoadAttachmentList writes for the note in the edit form.
    /// </summary>
    protected HtmlGenericControl divEditNoteFiles;
    /// <summary>
    /// Each file it receives is stored by radUploadNotes_FileUploaded against the note being
    /// edited, or against a new note if the form has none yet.
    /// </summary>
    protected RadAsyncUpload radUploadNotes;
    protected RadProgressManager radProgressNotes;
    protected CheckBox chkActive;
    protected Button btnSave;
    protected Button btnCancel;
    protected Panel pnlNotePage;
    /// <summary>
    /// Nested attachments control, reached by its ID and called through a dynamic call in
    /// btnAttachments_Click.
    /// </summary>
    protected controls_admin_attachments noteAttachments;
    protected Panel pnlNoteAttachments;
    protected UpdatePanel upNotes;

    /// <summary>
    /// Casts the context profile to the default profile type; the cast throws if the site uses
    /// another profile class.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    /// <summary>
    /// Hides the base property so the code gets the site's own application class instead of the
    /// general HttpApplication.
    /// </summary>
    new protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    #region " - Local methods that will only accept values from within this class - "

    /// <summary>
    /// Loads the notes for the module and entity held in session and binds them to the repeater. If
    /// either key is missing, nothing is bound and the repeater keeps the items it already had.
    /// </summary>
    private void BindNoteData()
    {
        try
        {
            if (utils.verifySession("noteEntityId") && utils.verifySession("noteModuleId"))
            {
                // The session values are parsed as text, so a non-numeric value throws and ends in
                // the catch, which logs the error and redirects.
                Int32 iModuleId = Int32.Parse(Session["noteModuleId"].ToString());
                Int32 iEntityId = Int32.Parse(Session["noteEntityId"].ToString());
                Int32 iCustomerTypeId = 0;

                // Enum.ToObject accepts any integer, even one with no named member; such a value
                // matches no case below and takes the plain moduleId/entityId query.
                pNums.Module oModule = (pNums.Module)Enum.ToObject(typeof(pNums.Module), iModuleId);

                switch (oModule)
                {
                    case pNums.Module.Surface:
                        // Caches the surface item and its parent surface in session;
                        // btnNewNote_Click reads "surface" to build the default title. Indexing
                        // [0] throws when no record matches.
                        Session["surfaceItem"] = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", iEntityId.ToString(), "", "pal_", false)[0];
                        Session["surface"] = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ((oSurfaceItem)Session["surfaceItem"]).surfaceId.ToString(), "", "pal_", false)[0];
                        break;

                    // Here the entity id is a task history record. Its task is looked up and
                    // cached in session "task", because the stored procedure below is called with
                    // the task's recId rather than the entity id.
                    case pNums.Module.TaskHistory:
                        oTaskHistory oHistory = (oTaskHistory)xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "recId", iEntityId.ToString(), "", "pal_", false)[0];
                        oTask oTask = (oTask)xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", oHistory.taskId.ToString(), "", "pal_", false)[0];
                        Session["task"] = oTask;
                        break;
                }

                ArrayList oNotes = new ArrayList();
                if (oModule == pNums.Module.TaskHistory)
                {
                    // Passes moduleId and the task's recId to sp_TaskNotes. Every other module
                    // reads notes straight from the moduleId/entityId columns.
                    List<oDynamicParam> oParams = new List<oDynamicParam>();
                    oParams.Add(new oDynamicParam { paramDisplayName = "moduleId", paramObject = iModuleId });
                    oParams.Add(new oDynamicParam { paramDisplayName = "taskId", paramObject = ((oTask)Session["task"]).recId });
                    oNotes = xData.GetTypedCollectionByProc("recId", typeof(oNote), "sp_TaskNotes", oParams, "pal_", false);
                }
                else if (iCustomerTypeId > 0)
                    oNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId,typeId", iModuleId.ToString() + "," + iEntityId.ToString() + "," + iCustomerTypeId, "", "pal_", false);
                else
                    oNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId", iModuleId.ToString() + "," + iEntityId.ToString(), "", "pal_", false);

                // Binding raises rptNotes_ItemDataBound once for each row, which sets up that
                // row's edit link, attachments cell and editor.
                rptNotes.DataSource = oNotes;
                rptNotes.DataBind();
            }
        }
        catch (Exception ex)
        {
            // Logs with the session note, which may be null. Redirect with false lets the request
            // finish instead of aborting the thread, so code after the caller's call still runs.
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Builds one header cell for each surface field that is shown in the grid and is neither a
    /// hidden field nor static text. Each id is "th" followed by the display text, run through
    /// utils.stripCharacters and with its spaces removed.
    /// </summary>
    private string BuildSurfaceGridHeaderFields(ArrayList fields)
    {
        String htmlData = String.Empty;
        StringBuilder sb = new StringBuilder();

        try
        {
            foreach (oSurfaceField item in fields)
            {
                if (item.surfaceFieldTypeId != ((int)pNums.FieldType.HiddenField) && item.surfaceFieldTypeId != ((int)pNums.FieldType.StaticText) && item.isGrid)
                {

                    if (item.isHidden && !item.isGrid)
                        sb.AppendLine("<th id=\"th" + utils.stripCharacters(item.surfaceFieldDisplay).Replace(" ", "") + "\" runat=\"server\" style='text-align:center;' class=\"noShow\">" + item.surfaceFieldDisplay + "</th>");
                    else
                        sb.AppendLine("<th id=\"th" + utils.stripCharacters(item.surfaceFieldDisplay).Replace(" ", "") + "\" runat=\"server\" style='text-align:center;'>" + item.surfaceFieldDisplay + "</th>");
                }
            }

            htmlData = sb.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }

        return htmlData;
    }

    /// <summary>
    /// Builds the data cells with the same filter as the header builder, so the columns line up.
    /// Each cell holds a DataBinder expression, as text, for the field's name. RadEditor fields get
    /// an empty cell.
    /// </summary>
    private string BuildSurfaceGridDataFields(ArrayList fields)
    {
        String htmlData = String.Empty;
        StringBuilder sb = new StringBuilder();

        try
        {
            foreach (oSurfaceField item in fields)
            {
                if (item.surfaceFieldTypeId != ((int)pNums.FieldType.HiddenField) && item.surfaceFieldTypeId != ((int)pNums.FieldType.StaticText) && item.isGrid)
                {

                    sb.AppendLine("<td id=\"td" + utils.stripCharacters(item.surfaceFieldDisplay).Replace(" ", "") + "\" runat=\"server\">");

                    if (item.surfaceFieldTypeId != ((int)pNums.FieldType.RadEditor))
                        sb.AppendLine("<asp:Label id=\"lbl" + item.surfaceFieldName + "\" Text='<%#DataBinder.Eval(Container, \"DataItem." + item.surfaceFieldName + "\")%>' runat=\"server\" CssClass=\"surfaceView" + item.surfaceFieldName + "\" />");

                    sb.AppendLine("</td>");
                }
            }

            htmlData = sb.ToString();
        }
        catch (Exception ex)
        {
            // Logs with the session user and does not redirect, so on an error the caller gets an
            // empty string, because htmlData is only assigned after the loop ends.
            exception.HandleException("handler:", MethodBase.GetCurrentMethod().Name, ex.Message, System.Web.HttpContext.Current.Session["user"]);
        }
        return htmlData;
    }

    /// <summary>
    /// Fills the note type dropdown with the active types (isActive = 1), using recId as the value.
    /// It runs only on first load and relies on ViewState to keep the items across postbacks.
    /// </summary>
    private void BindNoteTypes()
    {
        try
        {
            DataTable dtNoteTypes = new DataTable();
            dtNoteTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oNoteType), "isActive", "1", "noteType", "pal_", false);
            ddNoteType.DataSource = dtNoteTypes;
            ddNoteType.DataTextField = "noteType";
            ddNoteType.DataValueField = "recId";
            ddNoteType.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Products:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies a note into the form controls. A typeId of zero or less leaves the dropdown's current
    /// selection. A typeId that is not in the list makes the SelectedValue setter throw, which
    /// leads to the redirect.
    /// </summary>
    private void PopulatePageFormValues(ref oNote _note)
    {
        try
        {
            chkActive.Checked = _note.isActive;
            txtTitle.Value = _note.title;
            txtCaption.Value = _note.caption;

            if (_note.typeId > 0)
                ddNoteType.SelectedValue = _note.typeId.ToString();

            pNums.Module oModule = (pNums.Module)Enum.ToObject(typeof(pNums.Module), _note.moduleId);
            // Every module takes the default branch. It clears the old attachment list and, for a
            // note already saved (recId not 0), rebuilds it from the database.
            switch (oModule)
            {
                default:
                    divEditNoteFiles.InnerHtml = "";
                    if (_note.recId != 0)
                        LoadAttachmentList(divEditNoteFiles, _note.recId);

                    break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the form back into the note. Int32.Parse throws if the dropdown has no selected
    /// value, for example when it holds no items.
    /// </summary>
    private void SavePageFormValues(ref oNote _note)
    {
        try
        {
            _note.isActive = chkActive.Checked;
            _note.title = txtTitle.Value;
            _note.caption = txtCaption.Value;
            _note.typeId = Int32.Parse(ddNoteType.SelectedValue);
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows exactly one of the list, edit and attachments panels, and hides the header buttons
    /// while the attachments panel is shown. A name that matches no case changes no panel.
    /// </summary>
    private void TogglePanels(String panelName)
    {
        switch (panelName)
        {
            case "pnlNotePage":
                pnlNotePage.Visible = true;
                pnlNoteList.Visible = false;
                pnlNoteAttachments.Visible = false;
                btnAttachments.Visible = true;
                btnNewNote.Visible = true;
                lblNoteHeading.Text = "History";

                break;

            case "pnlNoteList":
                pnlNotePage.Visible = false;
                pnlNoteList.Visible = true;
                pnlNoteAttachments.Visible = false;
                btnAttachments.Visible = true;
                btnNewNote.Visible = true;
                lblNoteHeading.Text = "History";

                break;

            case "pnlNoteAttachments":
                pnlNotePage.Visible = false;
                pnlNoteList.Visible = false;
                pnlNoteAttachments.Visible = true;
                btnAttachments.Visible = false;
                btnNewNote.Visible = false;
                lblNoteHeading.Text = "History - Files";

                break;
        }
        // The result message is hidden on every switch, so a message must be set after any call to
        // this method if it is to stay visible.
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Returns the control to the list view. ReloadControl, Page_Load and btnSave_Click all call
    /// it.
    /// </summary>
    private void SetupNoteScreen()
    {
        try
        {
            TogglePanels("pnlNoteList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Gets the icon the server's OS associates with the file at the mapped path, renders it as
    /// PNG, and returns it as a data URI for use in an img tag. A missing file makes
    /// ExtractAssociatedIcon throw, and the error is thrown again with the original message
    /// appended.
    /// </summary>
    private string GetFileTypeImage(string fileLocation)
    {

        try
        {
            Icon myIcon = Icon.ExtractAssociatedIcon(Server.MapPath("~/" + fileLocation));
            System.Drawing.Image myImg = myIcon.ToBitmap();

            // Convert to byte[]
            byte[] image;
            using (MemoryStream stream = new MemoryStream())
            {
                myImg.Save(stream, ImageFormat.Png);
                // MemoryStream.ToArray still returns the buffer after Close, so closing the stream
                // first does not lose the image bytes.
                stream.Close();

                image = stream.ToArray();
            }

            // Encode to string to output to browser.
            String base64 = Convert.ToBase64String(image);

            // Return references to image with base64 data
            return string.Format("data:image/png;base64,{0}", base64);
        }
        catch (Exception ex)
        {
            throw new Exception("Icon conversion to image failed. " + ex.Message);
        }
    }

    /// <summary>
    /// Lists the attachments whose moduleId is Note and whose entityId is this note. An exception
    /// from GetFileTypeImage is not caught here and goes to the caller's catch.
    /// </summary>
    private void LoadAttachmentList(HtmlGenericControl divAttachments, Int32 noteId)
    {

        StringBuilder sb = new StringBuilder();
        sb.Append("<br/><ul class=\"list-unstyled\">");

        foreach (oAttachment item in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", ((int)pNums.Module.Note).ToString() + "," + noteId.ToString(), "", "pal_", false))
        {
            string fileLocation = "";
            // typeId 2 is linked from the note's folder root and every other type from its image
            // subfolder, which is where the upload handler writes resized images.
            if (item.typeId == 2)
                fileLocation = "upload/" + item.folderName + "/" + item.fileName;
            else
                fileLocation = "upload/" + item.folderName + "/image/" + item.fileName;

            string icon = "<img height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(fileLocation) + "\" />&nbsp;&nbsp;";
            // The display name is HTML-encoded before it goes into the markup. The "../" prefix
            // resolves the link from one level above the current page's path.
            string fileUrl = "<a target='_blank' href='../" + fileLocation + "'>" + HttpUtility.HtmlEncode(item.display) + "</a>";

            sb.Append("<li>" + icon + fileUrl + "</li>");
        }
        sb.Append("</ul>");
        divAttachments.InnerHtml = sb.ToString();
    }

    #endregion

    #region " - Public methods that can be called from other areas - "

    /// <summary>
    /// Entry point for the host page and for OnBubbleEvent: switches to the list view and rebinds
    /// from the current session keys.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            SetupNoteScreen();
            BindNoteData();
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    #endregion


    /// <summary>
    /// Note types and the list view are set only on first load, but the notes are rebound on every
    /// request, postbacks included.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                BindNoteTypes();
                SetupNoteScreen();
            }

            // Only if the page defines setLoadOptions, the script calls it at once and assigns its
            // return value to window.onload.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);

            BindNoteData();
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }

    #region " - Action Button Events - "
    /// <summary>
    /// Starts a new note. noteId is reset to 0 and the session note is removed, so btnSave_Click
    /// takes the insert branch.
    /// </summary>
    protected void btnNewNote_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlNotePage");
            Session["noteId"] = 0;
            utils.disposeSession("note");
            oNote _note = new oNote();
            _note.isActive = true;
            // A new note starts active with type 1 preselected. PopulatePageFormValues also clears
            // the attachment list, because recId is 0.
            _note.typeId = 1;

            PopulatePageFormValues(ref _note);

            if (utils.verifySession("noteModuleId"))
            {
                Int32 iModuleId = Int32.Parse(Session["noteModuleId"].ToString());
                // Builds a default title from the surface or task that BindNoteData cached. If
                // that cache is missing, the title stays empty.
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), iModuleId))
                {
                    case pNums.Module.Surface:
                        if (utils.verifySession("surface"))
                        {
                            oSurface _surface = (oSurface)Session["surface"];
                            txtTitle.Value = "Note - " + _surface.surface;
                        }
                        break;

                    case pNums.Module.TaskHistory:
                        if (utils.verifySession("task"))
                        {
                            oTask _task = (oTask)Session["task"];
                            txtTitle.Value = "Note for Task: " + _task.name;
                        }
                        break;
                }
            }

            TogglePanels("pnlNotePage");
            // Opens the client-side notes dialog with the form shown.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myModal", "$('#modNotes').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens an existing note for editing. It stores the note and its id in session so that
    /// btnSave_Click updates that note instead of inserting a new one.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oNote _note = new oNote();
        ArrayList aNotes = new ArrayList();

        try
        {
            // The exact type check means a subclass of LinkButton sending the event is ignored.
            if ((sender.GetType() == typeof(LinkButton)))
            {
                // CommandArgument carries the note's recId, which is read into iModuleId and used
                // as the recId criterion below.
                int iModuleId = Int32.Parse(((LinkButton)sender).CommandArgument);

                if (iModuleId > 0)
                {
                    Session["noteId"] = iModuleId;
                    aNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", iModuleId.ToString(), "", "pal_", false);
                    // Only the first matching note is used, because of the break. If nothing
                    // matches, the form keeps its old values but still switches to the edit panel.
                    foreach (oNote item in aNotes)
                    {
                        _note = item;
                        PopulatePageFormValues(ref _note);
                        Session["note"] = _note;
                        break;
                    }
                    TogglePanels("pnlNotePage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the note whose recId is in CommandArgument. Because of the two breaks, the loop body
    /// runs at most once.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if ((sender.GetType() == typeof(LinkButton)))
            {
                int iModuleId = Int32.Parse(((LinkButton)sender).CommandArgument);

                foreach (oNote item in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", iModuleId.ToString(), "", "pal_", false))
                {
                    if (xData.DeleteTyped("recId", item.recId.ToString(), typeof(oNote), "pal_", false))
                    {
                        // The success message is set after rebinding; BindNoteData does not call
                        // TogglePanels, so pnlResult stays visible. A failed delete shows no
                        // message.
                        BindNoteData();
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected note was deleted successfully.";
                        break;
                    }
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Drops the edit state so a later save does not touch the note that was being edited, then
    /// returns to the list.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["noteId"] = 0;
            utils.disposeSession("note");
            BindNoteData();
            TogglePanels("pnlNoteList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the form. With no ViewState newNote, it updates the session note when noteId is not
    /// "0" and otherwise inserts a new note.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oNote _note = new oNote();

        try
        {
            if (utils.verifySession("noteEntityId") && utils.verifySession("noteModuleId"))
            {
                // When newNote is set, the upload handler has already inserted the note with the
                // form values it had at upload time. This branch then only clears the marker and
                // writes nothing.
                if (ViewState["newNote"] == null)
                {
                    if (utils.verifySession("note") && Session["noteId"].ToString() != "0") { _note = (oNote)Session["note"]; }

                    Int32 iModuleId = Int32.Parse(Session["noteModuleId"].ToString());
                    Int32 iEntityId = Int32.Parse(Session["noteEntityId"].ToString());
                    // The module and entity always come from session, so a note loaded for editing
                    // is re-pointed at the current record when saved.
                    _note.entityId = iEntityId;
                    _note.moduleId = iModuleId;

                    SavePageFormValues(ref _note);

                    // A recId above zero means the note came from the database. In that case only
                    // the updated date and user are set, and the saved date and user are left as
                    // they were.
                    if (_note.recId > 0)
                    {
                        //user info for update
                        _note.dateUpdated = DateTime.Now;
                        if (utils.verifySession("user"))
                        {
                            oUser _user = (oUser)Session["user"];
                            _note.userIdUpdated = _user.recId;
                        }

                        xData.UpdateTyped("recId", _note.recId.ToString(), typeof(oNote), _note, "pal_", false);
                    }
                    else
                    {
                        //user info for save
                        _note.dateSaved = DateTime.Now;
                        if (utils.verifySession("user"))
                        {
                            oUser _user = (oUser)Session["user"];
                            _note.userIdSaved = _user.recId;
                        }

                        // SaveTyped returns the new key. Storing it on the note keeps the object
                        // consistent, though the object is thrown away right after.
                        _note.recId = xData.SaveTyped("recId", typeof(oNote), _note, "pal_", false);
                    }

                    //remove note session (if used)
                    if (utils.verifySession("note")) utils.disposeSession("note");
                }
                else
                {
                    ViewState["newNote"] = null;
                }

                //bind action (if new, so initial data is available for attachments)
                BindNoteData();

                SetupNoteScreen();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["note"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region " - Form Events - "
    /// <summary>
    /// Sets up each repeater row. Header and footer rows lack these controls, so FindControl
    /// returns null and the first checks are skipped.
    /// </summary>
    protected void rptNotes_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            LinkButton linkEdit = e.Item.FindControl("lnkEdit") as LinkButton;
            HiddenField linkType = e.Item.FindControl("hfType") as HiddenField;
            if (linkType != null && linkEdit != null)
                if (linkType.Value == ((int)pNums.NoteType.Editable).ToString())
                    linkEdit.Visible = true;
                else
                    linkEdit.Visible = false;

            // Header and footer rows have ItemIndex -1. Only data rows of task-history notes have
            // their attachments cell hidden.
            if (e.Item.ItemIndex != -1)
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    if (utils.verifySession("noteModuleId"))
                    {
                        Int32 iModuleId = Int32.Parse(Session["noteModuleId"].ToString());
                        pNums.Module oModule = (pNums.Module)Enum.ToObject(typeof(pNums.Module), iModuleId);
                        if (oModule == pNums.Module.TaskHistory)
                        {
                            HtmlTableCell tdAttachments = (HtmlTableCell)e.Item.FindControl("tdAttachments");
                            if (tdAttachments != null)
                                tdAttachments.Visible = false;
                        }
                    }
                }
            }

            // Copies the caption label's text into the row's editor. A row that has lblCaption
            // must also have edTemplate, otherwise the cast gives null and the assignment throws.
            Label label = e.Item.FindControl("lblCaption") as Label;
            if (label != null)
            {
                RadEditor edtNoteText = e.Item.FindControl("edTemplate") as RadEditor;
                edtNoteText.Content = label.Text;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Notes:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void rptNotes_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
    }

    #endregion

    #region " - Attachment Section - "
    /// <summary>
    /// Opens the shared attachments dialog for one note. CommandArgument holds the note's recId.
    /// The note is placed in session "note", and the general moduleId/entityId keys are pointed at
    /// it.
    /// </summary>
    protected void lnkAttachments_Click(object sender, EventArgs e)
    {
        //set attachment parameters
        utils.disposeSession("note");

        Int32 iNoteId = Int32.Parse(((LinkButton)sender).CommandArgument);
        ArrayList aNotes = new ArrayList();
        aNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", iNoteId.ToString(), "", "pal_", false);
        foreach (oNote item in aNotes)
        {
            Session["note"] = item;
            break;
        }

        Session["moduleId"] = (int)pNums.Module.Note;
        Session["entityId"] = iNoteId;

        //load attachments
        dynamic notesControl = this.Parent.FindControl("attachments");
        notesControl.ReloadControl();

        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myModal", "$('#modAttachments').modal();", true);
    }

    protected void btnClose_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Runs for each uploaded file. It finds or creates the owning note, stores the file on disk,
    /// and records an attachment row for it.
    /// </summary>
    protected void radUploadNotes_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        oAttachment _attachment = new oAttachment();
        try
        {
            //load logged on user
            if (utils.verifySession("user") == false) throw new Exception("Logged on user could not be determined.");
            oUser _user = (oUser)Session["user"];

            //create note session
            if ((utils.verifySession("noteEntityId") == false || utils.verifySession("noteModuleId") == false)) throw new Exception("The note entity ID or note module ID could not be determined.");

            oNote _note = new oNote();
            // If no note is being edited, the first file inserts a note from the current form
            // values and stores it in ViewState newNote. Later files reuse that note instead of
            // inserting another one.
            if (utils.verifySession("note") && Session["noteId"].ToString() != "0") { _note = (oNote)Session["note"]; }
            else
            {
                if (ViewState["newNote"] == null)
                {
                    Int32 iModuleId = Int32.Parse(Session["noteModuleId"].ToString());
                    Int32 iEntityId = Int32.Parse(Session["noteEntityId"].ToString());
                    _note.entityId = iEntityId;
                    _note.moduleId = iModuleId;

                    SavePageFormValues(ref _note);

                    //user info for save
                    _note.dateSaved = System.DateTime.Now;
                    _note.userIdSaved = _user.recId;

                    _note.recId = xData.SaveTyped("recId", typeof(oNote), _note, "pal_", false);
                    ViewState["newNote"] = _note;
                }
                else
                {
                    _note = (oNote)ViewState["newNote"];
                }

            }

            //set attachment defaults
            _attachment.isActive = true;
            _attachment.entityId = _note.recId;
            _attachment.moduleId = (int)pNums.Module.Note;

            // A MIME type that begins with "image", such as "image/png", makes an Image
            // attachment; every other type is a File.
            _attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)pNums.AttachmentType.Image : (int)pNums.AttachmentType.File;
            Int32 userId = _user.recId;

            if (_attachment.recId > 0)
            {
                //user info for update
                _attachment.userIdUpdated = userId;
                _attachment.dateUpdated = System.DateTime.Now;
            }
            else
            {
                //user info for save
                _attachment.userIdSaved = userId;
                _attachment.dateSaved = System.DateTime.Now;
            }

            // The folder is "note/" followed by the note id; for example, note 57 gives "note/57".
            _attachment.folderName = "note/";
            _attachment.folderName += _note.recId.ToString();
            _attachment.display = System.IO.Path.GetFileNameWithoutExtension(e.File.FileName);
            // The stored name is the note id, an underscore, nine random characters and the
            // original extension, for example "57_" + nine characters + ".pdf". The display name
            // keeps the original name without its extension.
            _attachment.fileName = _attachment.entityId + "_" + utils.RandomString(9, true) + System.IO.Path.GetExtension(e.File.FileName);

            if (_attachment.typeId == (int)pNums.AttachmentType.File)
            {
                // Plain files go straight into ~/upload/note/<id>/, which is created first if
                // needed.
                string fullPath = Server.MapPath("~/upload/" + _attachment.folderName + "/");
                utils.validateFolder(fullPath);
                e.File.SaveAs(fullPath + _attachment.fileName);
            }
            else
            {
                string fullPathOriginal = Server.MapPath("~/upload/" + _attachment.folderName + "/image/");
                string fullPathThumb = Server.MapPath("~/upload/" + _attachment.folderName + "/thumb/");
                string fullPathTemp = Server.MapPath("~/upload/" + _attachment.folderName + "/temp/");

                utils.validateFolder(fullPathOriginal);
                utils.validateFolder(fullPathThumb);
                utils.validateFolder(fullPathTemp);

                // Images are written to temp/ first. ResizeImage then writes a copy into image/,
                // and the thumbnail is cut from that copy into thumb/, so ResizeImage must run
                // first.
                e.File.SaveAs(fullPathTemp + _attachment.fileName);

                //re-size image to various resolutions
                utils.ResizeImage(fullPathTemp + _attachment.fileName, fullPathOriginal, _attachment.fileName, 400, true);
                utils.ResizeCropImagePrecise(fullPathOriginal + _attachment.fileName, fullPathThumb, _attachment.fileName, 383, 264, false);


            }

            //if existing, update attachment, if not add new
            if (_attachment.recId > 0)
            {
                xData.UpdateTyped("recId", _attachment.recId.ToString(), typeof(oAttachment), _attachment, "pal_", false);
                utils.disposeSession("Attachment");
            }
            else
            {
                _attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _attachment, "pal_", false);
            }

        }
        catch (Exception ex)
        {
            // Logs and redirects. Files or rows already written for this upload are left in place.
            exception.HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region " - Bubbled Events - "

    /// <summary>
    /// Switches to the attachments panel for the whole record. It sets moduleId to Note, entityId
    /// to 0 and HistorySurfaceItemId to the note entity id, then reloads the nested control.
    /// </summary>
    protected void btnAttachments_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("noteEntityId"))
            {
                //set attachment parameters
                Session["moduleId"] = (int)pNums.Module.Note;
                Session["entityId"] = 0;
                Session["HistorySurfaceItemId"] = Int32.Parse(Session["noteEntityId"].ToString());

                //load attachments
                dynamic notesControl = this.FindControl("noteAttachments");
                // ReloadControl is resolved at run time on whatever control has the ID
                // noteAttachments; a control without that method throws a binder error, which the
                // catch handles.
                notesControl.ReloadControl();
                TogglePanels("pnlNoteAttachments");

                // Opens the notes dialog again, now showing the attachments panel.
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myModal", "$('#modNotes').modal();", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles commands bubbled up from child controls. It returns true, which stops further
    /// bubbling, for any CommandEventArgs. Other argument types fail the cast, return false and go
    /// on bubbling.
    /// </summary>
    protected override bool OnBubbleEvent(object source, EventArgs args)
    {
        try
        {
            CommandEventArgs obj = (CommandEventArgs)args;
            if (obj.CommandName == "LoadNotesList")
            {
                ReloadControl();
                // Refreshes the notes update panel so the reloaded list is sent back on an async
                // postback.
                upNotes.Update();
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    #endregion
}
