/*
 * Lists, edits, deletes, previews and uploads attachment records for the entity named by the
 * session keys moduleId and entityId. BindAttachmentData fills the repeater, choosing its query by
 * module, or, when HistorySurfaceItemId is set, collecting the attachments of every note on that
 * surface item. Editing keeps the chosen oAttachment in Session["Attachment"]. The two Telerik
 * upload handlers fill in its owner, folder and a generated file name, write the file under
 * ~/upload, then insert or update the record, and btnSave_Click stores the remaining form fields.
 * Session keys such as product, surface, surfaceItem, note and task are written by some methods
 * and read by others, so the order of calls matters.
 */
using System;
using framework_business;
using System.Data;
using System.Collections;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class controls_admin_attachments : System.Web.UI.UserControl, IControlBase
{
    /// <summary>
    /// Kept in ViewState so it survives postbacks. Zero means unset and gives the normal per-entity
    /// mode; any other value gives history mode, where attachments belong to notes on that surface
    /// item and new uploads create such a note.
    /// </summary>
    public int HistorySurfaceItemId
    {
        get
        {
            // Returns 0 when never set. The value is stored as an int and read back through its
            // string form.
            if (this.ViewState["HistorySurfaceItemId"] == null) return 0;
            return int.Parse(this.ViewState["HistorySurfaceItemId"].ToString());
        }
        set { this.ViewState["HistorySurfaceItemId"] = value; }
    }

    /// <summary>
    /// Does nothing unless both entityId and moduleId are in session, so the repeater then keeps
    /// whatever it last showed. History mode gathers attachments note by note. Otherwise the switch
    /// first sets the entity label and caches related objects in session, and only then is the
    /// attachment query picked, because the Task query reads the task the switch stored.
    /// </summary>
    private void BindAttachmentData()
    {
        try
        {
            // Both keys are parsed with int.Parse below; a non-numeric value throws and lands in
            // the catch, which redirects to /error.
            if (framework_library.utils.verifySession("entityId") && framework_library.utils.verifySession("moduleId"))
            {
                int moduleId = int.Parse(Session["moduleId"].ToString());
                int entityId = int.Parse(Session["entityId"].ToString());
                int typeId = 0;

                ArrayList attachments = new ArrayList();
                if (HistorySurfaceItemId != 0)
                {
                    // The value string is comma-joined in the same order as the column list. With
                    // hypothetical values Surface = 3 and HistorySurfaceItemId = 42 it is "3,42".
                    // Notes come newest first by recId.
                    ArrayList notes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId", pNums.Module.Surface.GetHashCode() + "," + HistorySurfaceItemId.ToString(), "recId DESC", "pal_", false);

                    foreach (oNote n in notes)
                    {
                        // Attachments are matched on the session moduleId and the note's recId.
                        // Each note's attachments come newest first by dateSaved, and they are
                        // appended in note order, so the list is grouped by note.
                        foreach (oAttachment ac in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", moduleId + "," + n.recId, "dateSaved DESC", "pal_", false))
                            attachments.Add(ac);
                    }
                }
                else
                {
                    // Enum.ToObject accepts any int, even one with no named member; such a value
                    // matches no case and leaves the label untouched.
                    switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), moduleId))
                    {
                        case pNums.Module.Product:
                            // The label is only filled when a product object is already in
                            // session; this method never loads one.
                            if (framework_library.utils.verifySession("product"))
                            {
                                oProduct p = (oProduct)Session["product"];
                                lblEntityName.Text = p.display;
                            }
                            break;
                        case pNums.Module.Surface:
                            // Indexing [0] throws when no surface item matches entityId, and the
                            // catch then redirects to /error. The surface item and its surface are
                            // cached in session for the upload handlers, which build folder names
                            // from both ids.
                            oSurfaceItem si = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", entityId.ToString(), "", "pal_", false)[0];
                            Session["surfaceItem"] = si;
                            oSurface s = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", si.surfaceId.ToString(), "", "pal_", false)[0];
                            Session["surface"] = s;
                            lblEntityName.Text = s.surface;
                            break;
                        case pNums.Module.Note:
                            // Reuses a note already in session. Otherwise it fetches the note by
                            // entityId and stores the first match; with no match the label stays
                            // as it was.
                            if (!framework_library.utils.verifySession("note"))
                            {
                                ArrayList notes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", entityId.ToString(), "", "pal_", false);
                                if (notes != null && notes.Count > 0) Session["note"] = (oNote)notes[0];
                            }
                            if (framework_library.utils.verifySession("note"))
                            {
                                lblEntityName.Text = ((oNote)Session["note"]).title;
                            }
                            break;
                        case pNums.Module.Task:
                            // For tasks, entityId is a task history record. The task is reached
                            // through its taskId and stored in Session["task"], which the stored
                            // procedure call below and the upload handlers' folder naming both
                            // read.
                            oTaskHistory th = (oTaskHistory)xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "recId", entityId.ToString(), "", "pal_", true)[0];
                            oTask t = (oTask)xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", th.taskId.ToString(), "", "pal_", true)[0];
                            Session["task"] = t;
                            lblEntityName.Text = "Task: " + t.name;
                            break;
                        case pNums.Module.Contact:
                            break;

                    }

                    // Task attachments come from the stored procedure sp_TaskAttachments, keyed by
                    // moduleId and the task's recId rather than by entityId.
                    if ((pNums.Module)Enum.ToObject(typeof(pNums.Module), moduleId) == pNums.Module.Task)
                    {
                        System.Collections.Generic.List<framework_library.oDynamicParam> paramList = new System.Collections.Generic.List<framework_library.oDynamicParam>();
                        framework_library.oDynamicParam mparam = new framework_library.oDynamicParam();
                        mparam.paramDisplayName = "moduleId";
                        mparam.paramObject = moduleId;
                        paramList.Add(mparam);
                        framework_library.oDynamicParam tparam = new framework_library.oDynamicParam();
                        tparam.paramDisplayName = "taskId";
                        // Session["task"] was set in the Task case just above; had that lookup
                        // failed, the exception would already have left this method.
                        tparam.paramObject = ((oTask)Session["task"]).recId;
                        paramList.Add(tparam);
                        attachments = xData.GetTypedCollectionByProc("recId", typeof(oAttachment), "sp_TaskAttachments", paramList, "pal_", true);
                    }
                    else if (typeId > 0)
                    {
                        attachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,typeId", moduleId + "," + entityId + "," + typeId, "sequence", "pal_", false);
                    }
                    else
                    {
                        // The default query orders the list by the attachments' sequence column.
                        attachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", moduleId + "," + entityId, "sequence", "pal_", false);
                    }
                }

                // A null result leaves the repeater bound to its previous data instead of clearing
                // it.
                if (attachments != null)
                {
                    rptAttachments.DataSource = attachments;
                    rptAttachments.DataBind();
                }
            }
        }
        catch (Exception e)
        {
            // Redirect with false does not end the response at once, so the rest of the page
            // lifecycle still runs after this point.
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the type dropdown with the active attachment types ordered by name, text from
    /// attachmentType and value from recId. Other methods compare these values with
    /// pNums.AttachmentType members to choose the document or image path.
    /// </summary>
    private void BindAttachmnentTypes()
    {
        try
        {
            // Passing "isActive" and "1" limits the list to active types.
            DataTable attachmentTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oAttachmentType), "isActive", "1", "attachmentType", "pal_", false);

            ddAttachmentType.DataSource = attachmentTypes;
            ddAttachmentType.DataTextField = "attachmentType";
            ddAttachmentType.DataValueField = "recId";
            ddAttachmentType.DataBind();
        }
        catch (Exception e)
        {
            framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    private void BindSequence()
    {
        try
        {
            // Adds the items 0 to 19, each with the same text and value. Items.Add appends, so the
            // method is only called on the first load; after that the dropdown's ViewState keeps
            // the items.
            for (int i = 0; i < 20; i++)
                ddSequence.Items.Add(new System.Web.UI.WebControls.ListItem(i.ToString(), i.ToString()));
        }
        catch (Exception e)
        {
            framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies a record into the edit form. The record is read, not replaced, despite being passed
    /// by ref. The panels to show follow the dropdown after the type has been applied, so a record
    /// with no positive typeId leaves whatever type is already selected in charge.
    /// </summary>
    private void PopulatePageFormValues(ref oAttachment _Attachment)
    {
        try
        {
            chkActive.Checked = _Attachment.isActive;
            txtName.Value = _Attachment.display;

            // The type is only pushed into the dropdown when positive, so a new blank attachment
            // keeps the current selection.
            if (_Attachment.typeId > 0) ddAttachmentType.SelectedValue = _Attachment.typeId.ToString();

            // Documents get the document upload panel and no primary checkbox. Every other type,
            // images included, gets the image panel and the checkbox.
            if (ddAttachmentType.SelectedValue == pNums.AttachmentType.Document.GetHashCode().ToString())
            {
                pnlUploadDocument.Visible = true;
                pnlUploadImage.Visible = false;
                chkPrimary.Visible = false;
                if (_Attachment.fileName != String.Empty)
                {
                    // For documents the file can only be previewed through lnkPrviewDocument,
                    // never shown inline.
                    lblCurrentFile.Text = _Attachment.fileName;

                    imgAttachmentPreview.Visible = false;
                    lnkPrviewDocument.Visible = true;
                }
                else
                {
                    imgAttachmentPreview.Visible = false;
                    lblCurrentFile.Text = "none";
                    lnkPrviewDocument.Visible = false;
                }
            }
            else
            {
                lnkPrviewDocument.Visible = false;
                pnlUploadDocument.Visible = false;
                pnlUploadImage.Visible = true;
                chkPrimary.Visible = true;
                if (_Attachment.fileName != String.Empty)
                {
                    lblCurrentFile.Text = _Attachment.fileName;
                    imgAttachmentPreview.Visible = true;
                    // A non-empty sourcePath prefixes the URL. With hypothetical values sourcePath
                    // "S", folderName "task/7" and fileName "12_ab.png" this gives
                    // "S/upload/task/7/image/12_ab.png". An empty sourcePath gives the
                    // app-relative "~/upload/task/7/image/12_ab.png".
                    if (_Attachment.sourcePath != string.Empty)
                        imgAttachmentPreview.ImageUrl = _Attachment.sourcePath + "/upload/" + _Attachment.folderName + "/image/" + _Attachment.fileName;
                    else
                        imgAttachmentPreview.ImageUrl = "~/upload/" + _Attachment.folderName + "/image/" + _Attachment.fileName;
                }
                else
                {
                    imgAttachmentPreview.Visible = false;
                    lblCurrentFile.Text = "none";
                }
            }

            // An attachment counts as a product's primary image when the product's fileName equals
            // its fileName; only the Product module marks a primary this way.
            switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), _Attachment.moduleId))
            {
                case pNums.Module.Product:
                    if (framework_library.utils.verifySession("product"))
                    {
                        oProduct p = (oProduct)Session["product"];
                        if (p.fileName == _Attachment.fileName) chkPrimary.Checked = true;
                    }
                    break;
                case pNums.Module.Surface:
                    break;
                case pNums.Module.Note:
                    break;
            }
        }
        catch (Exception e)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Writes only the active flag and the primary-image choice. The display name, type and owner
    /// are set by the callers. The primary choice is kept only for Image-type attachments of the
    /// Product held in session, by copying the attachment's file name into that product and
    /// updating its row.
    /// </summary>
    private void SavePageFormValues(ref oAttachment _Attachment)
    {
        try
        {
            _Attachment.isActive = chkActive.Checked;

            if (chkPrimary.Checked && _Attachment.typeId == pNums.AttachmentType.Image.GetHashCode())
            {
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), _Attachment.moduleId))
                {
                    case pNums.Module.Product:
                        if (framework_library.utils.verifySession("product"))
                        {
                            oProduct p = (oProduct)Session["product"];
                            // The product in session must be the attachment's owner; otherwise
                            // another product would receive this file name.
                            if (p.recId == _Attachment.entityId)
                            {
                                p.fileName = _Attachment.fileName;
                                xData.UpdateTyped("recId", p.recId.ToString(), typeof(oProduct), p, "pal_", false);
                            }
                        }
                        break;
                    case pNums.Module.Surface:
                        break;
                    case pNums.Module.Note:
                        break;
                }
            }
        }
        catch (Exception e)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the edit page or the list. An unknown name changes neither panel. The result panel is
    /// hidden on every call, so a success message from a delete vanishes at the next switch.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlAttachmentPage":
                pnlAttachmentPage.Visible = true;
                pnlAttachmentList.Visible = false;
                break;
            case "pnlAttachmentList":
                pnlAttachmentPage.Visible = false;
                pnlAttachmentList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }
    private void SetupAttachmentScreen()
    {
        try
        {
            // The list view is the starting screen after first load, reload and save.
            TogglePanels("pnlAttachmentList");
        }
        catch (Exception e)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds a thumbnail URL for one repeater row. A null type or the Document type gives the
    /// fixed "/images/doc.png". Otherwise it gives the optional sourcePath prefix plus
    /// "/upload/{folder}/thumb/{file}". Example: a null sourcePath, folderName "products" and
    /// fileName "5_ab.jpg" give "/upload/products/thumb/5_ab.jpg".
    /// </summary>
    public string GetImage(object sourcePath, object folderName, object fileName, object type)
    {
        string image = string.Empty;
        string prefix = string.Empty;
        if (type != null)
        {
            // There is no try block here: a non-numeric type makes int.Parse throw out to the
            // caller, and a null folderName or fileName throws below.
            if (int.Parse(type.ToString()) == pNums.AttachmentType.Document.GetHashCode())
            {
                image = "/images/doc.png";
            }
            else
            {
                if (sourcePath != null && sourcePath.ToString() != String.Empty)
                    prefix = sourcePath.ToString();
                image = prefix + "/upload/" + folderName.ToString() + "/thumb/" + fileName.ToString();
            }
        }
        else image = "/images/doc.png";

        return image;
    }
    /// <summary>
    /// Takes HistorySurfaceItemId from session exactly once. It is copied into ViewState and the
    /// session key is removed, so later requests read it from ViewState. The method then shows the
    /// list and rebinds it.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            // Without the session key, any HistorySurfaceItemId already in ViewState is kept.
            if (framework_library.utils.verifySession("HistorySurfaceItemId"))
            {
                HistorySurfaceItemId = int.Parse(Session["HistorySurfaceItemId"].ToString());
                framework_library.utils.disposeSession("HistorySurfaceItemId");

                lblAttachmentsFor.Text = "";
                lblEntityName.Text = "";
                // History mode drops the heading, the top padding and the primary panel's class.
                // Page_Load repeats the same changes on each request while the id is non-zero.
                divPanelBody.Attributes.CssStyle.Add("padding-top", "0px");
                divPanelHeading.Visible = false;
                divPanelPrimary.Attributes.Remove("class");
            }

            SetupAttachmentScreen();
            BindAttachmentData();
        }
        catch (Exception e)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// On first load it fills the sequence and type dropdowns, then shows the list and binds it. On
    /// every request it applies the history-mode layout, registers the client start-up script and
    /// registers the preview link for full postbacks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!this.Page.IsPostBack)
            {
                // BIND DATA HERE
                BindSequence();
                BindAttachmnentTypes();
                SetupAttachmentScreen();
                BindAttachmentData();

            } // END !ISPOSTBACK

            // Runs on postbacks too, so the history layout holds across requests.
            if (HistorySurfaceItemId != 0)
            {
                lblAttachmentsFor.Text = "";
                lblEntityName.Text = "";

                divPanelBody.Attributes.CssStyle.Add("padding-top", "0px");
                divPanelHeading.Visible = false;
                divPanelPrimary.Attributes.Remove("class");


            }
            // When the page defines setLoadOptions as a function, the script calls it at once and
            // assigns the result to window.onload.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);

            // A file download writes straight to the response. That only works on a full postback,
            // so the preview link is taken out of partial-page updates.
            ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(lnkPrviewDocument);


        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }

    }
    /// <summary>
    /// Sends the attachment held in Session["Attachment"], set by lnkEdit_Click, as a download. The
    /// content type is chosen from the file name. The file is read from ~/upload/{folder}/{file},
    /// the layout radDocUpload_FileUploaded writes.
    /// </summary>
    protected void lnkPrviewDocument_Click(object sender, EventArgs e)
    {
        try
        {
            if (framework_library.utils.verifySession("Attachment"))
            {
                oAttachment temp = (oAttachment)Session["Attachment"];
                Response.Clear();
                // Order matters: ".xlsx", ".docx" and ".pptx" are tested before ".xls", ".doc" and
                // ".ppt" because those shorter strings are contained in the longer ones. A name
                // matching none keeps the response's existing content type.
                if (temp.fileName.ToLower().Contains(".xlsx"))
                    Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                else if (temp.fileName.ToLower().Contains(".xls"))
                    Response.ContentType = "Application/vnd.ms-excel";
                else if (temp.fileName.ToLower().Contains(".docx"))
                    Response.ContentType = "Application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                else if (temp.fileName.ToLower().Contains(".doc"))
                    Response.ContentType = "Application/vnd.ms-word";
                else if (temp.fileName.ToLower().Contains(".pptx"))
                    Response.ContentType = "Application/vnd.openxmlformats-officedocument.presentationml.presentation";
                else if (temp.fileName.ToLower().Contains(".ppt"))
                    Response.ContentType = "Application/vnd.ms-powerpoint";
                else if (temp.fileName.ToLower().Contains(".pdf"))
                    Response.ContentType = "Application/pdf";
                else if (temp.fileName.ToLower().Contains(".zip"))
                    Response.ContentType = "Application/x-compressed";

                // "attachment" makes the browser save the file rather than show it, under the
                // stored generated file name.
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + temp.fileName);
                if (temp.sourcePath != String.Empty)
                    Response.TransmitFile(Server.MapPath("~/upload/" + temp.folderName + "/" + temp.fileName));
                else
                    Response.TransmitFile(Server.MapPath("~/upload/" + temp.folderName + "/" + temp.fileName));
                // Flushing, suppressing content and completing the request stop the page's own
                // markup from being appended after the file bytes.
                Response.Flush();
                Response.SuppressContent = true;
                Context.ApplicationInstance.CompleteRequest();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the edit page for a new attachment. Removing Session["Attachment"] makes the next
    /// upload insert a new record instead of updating the last one edited. The name field is then
    /// pre-filled as "Attachment - " plus the name of the entity object cached in session for the
    /// current module.
    /// </summary>
    protected void btnNewAttachment_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlAttachmentPage");
            Session["AttachmentId"] = 0;
            framework_library.utils.disposeSession("Attachment");

            oAttachment a = new oAttachment();

            // A blank record clears the form; its file name decides whether the current-file label
            // shows "none".
            PopulatePageFormValues(ref a);

            if (framework_library.utils.verifySession("moduleId"))
            {
                int moduleId = int.Parse(Session["moduleId"].ToString());
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), moduleId))
                {
                    // Contacts get no default name.
                    case pNums.Module.Contact:
                        break;
                    case pNums.Module.Product:
                        if (framework_library.utils.verifySession("product"))
                        {
                            oProduct p = (oProduct)Session["product"];
                            txtName.Value = "Attachment - " + p.display;
                        }
                        break;
                    case pNums.Module.Surface:
                        if (framework_library.utils.verifySession("surface"))
                        {
                            oSurface s = (oSurface)Session["surface"];
                            txtName.Value = "Attachment - " + s.surface;
                        }
                        break;
                    case pNums.Module.Note:
                        if (framework_library.utils.verifySession("note"))
                        {
                            oNote n = (oNote)Session["note"];
                            txtName.Value = "Attachment - " + n.title;
                        }
                        break;
                    case pNums.Module.Task:
                        if (framework_library.utils.verifySession("task"))
                        {
                            oTask t = (oTask)Session["task"];
                            txtName.Value = "Attachment - " + t.name;
                        }
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the record whose recId is the clicked LinkButton's CommandArgument, fills the form
    /// with it and keeps it in Session["Attachment"]. btnSave_Click, the preview link and the
    /// upload handlers all read it from there. Only ids above zero are handled.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oAttachment Attachment = new oAttachment();
        ArrayList ah = new ArrayList();

        try
        {
            // An exact type check: a subclass of LinkButton would be ignored.
            if (sender.GetType() == typeof(LinkButton))
            {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                if (recId > 0)
                {
                    Session["AttachmentId"] = recId;
                    int module = 0;
                    // Task attachments are read with the last argument true, all others with
                    // false; lnkRemove_Click and the save paths follow the same split.
                    if (framework_library.utils.verifySession("moduleId")) module = int.Parse(Session["moduleId"].ToString());
                    if (module == pNums.Module.Task.GetHashCode())
                        ah = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", true);
                    else
                        ah = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", false);

                    // Only the first matching record is used. With no match the edit panel still
                    // opens, showing the form's previous contents.
                    foreach (oAttachment a in ah)
                    {
                        Attachment = a;
                        PopulatePageFormValues(ref Attachment);

                        Session["Attachment"] = Attachment;

                        break;
                    }

                    TogglePanels("pnlAttachmentPage");
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Deletes the clicked attachment's row and then its files. It reads the record first, so the
    /// folder and file name are still known after the row is gone. At most one record is handled,
    /// because the loop always breaks.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                ArrayList ah = new ArrayList();
                int module = 0;
                if (framework_library.utils.verifySession("moduleId")) module = int.Parse(Session["moduleId"].ToString());
                if (module == pNums.Module.Task.GetHashCode())
                    ah = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", true);
                else
                    ah = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "recId", recId.ToString(), "", "pal_", false);

                foreach (oAttachment a in ah)
                {
                    bool status = false;
                    if (module == pNums.Module.Task.GetHashCode())
                        status = xData.DeleteTyped("recId", a.recId.ToString(), typeof(oAttachment), "pal_", true);
                    else
                        status = xData.DeleteTyped("recId", a.recId.ToString(), typeof(oAttachment), "pal_", false);

                    // On a failed delete the loop stops with no message and the files are left in
                    // place.
                    if (!status)
                    {
                        break;
                    }
                    else // Delete Thumb and Image from server if exists
                    {
                        // Documents live directly in the attachment folder, while images have
                        // separate thumb and image copies; each file is deleted only if it exists.
                        if (a.typeId == pNums.AttachmentType.Document.GetHashCode())
                        {
                            string thumb = string.Empty;
                            thumb = Server.MapPath("~/upload/" + a.folderName + "/" + a.fileName);
                            if (File.Exists(thumb))
                                File.Delete(thumb);
                        }
                        else if (a.typeId == pNums.AttachmentType.Image.GetHashCode())
                        {
                            string thumb = string.Empty;
                            thumb = Server.MapPath("~/upload/" + a.folderName + "/thumb/" + a.fileName);
                            string image = string.Empty;
                            image = Server.MapPath("~/upload/" + a.folderName + "/image/" + a.fileName);

                            if (File.Exists(thumb))
                                File.Delete(thumb);

                            if (File.Exists(image))
                                File.Delete(image);
                        }
                        // The list is rebound before the result panel is shown, so the success
                        // message stays visible.
                        BindAttachmentData();
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected Attachment was deleted successfully.";
                    }
                    break;
                }

            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Leaves edit mode without saving form changes. Uploads made while editing have already been
    /// written by the upload handlers, so the rebind shows them.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["AttachmentId"] = 0;
            framework_library.utils.disposeSession("Attachment");
            BindAttachmentData();
            TogglePanels("pnlAttachmentList");
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves the form to the attachment held in session. Files and new records are written by the
    /// upload handlers, so this writes only the active flag, the primary choice and the display
    /// name. It does so only for a record that already has a recId. With no attachment in session,
    /// nothing is written and the list is just refreshed.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oAttachment n = new oAttachment();

        try
        {
            // Clearing newNote here makes the next history-mode upload create a fresh note; until
            // then every upload joins the same note.
            this.ViewState["newNote"] = null;
            if (framework_library.utils.verifySession("entityId") && framework_library.utils.verifySession("moduleId"))
            {
                if (framework_library.utils.verifySession("Attachment"))
                {
                    n = (oAttachment)Session["Attachment"];
                    // Runs before the recId check, so a primary choice for a product can be
                    // written even when the attachment itself is not updated.
                    SavePageFormValues(ref n);
                    if (n.recId > 0)
                    {
                        n.display = txtName.Value;
                        if (n.moduleId == pNums.Module.Task.GetHashCode())
                            xData.UpdateTyped("recId", n.recId.ToString(), typeof(oAttachment), n, "pal_", true);
                        else
                            xData.UpdateTyped("recId", n.recId.ToString(), typeof(oAttachment), n, "pal_", false);

                        // Removing the session attachment means the next upload starts a new
                        // record.
                        framework_library.utils.disposeSession("Attachment");
                    }
                }

                BindAttachmentData();
                SetupAttachmentScreen();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the document or image panel to match the newly picked type, with the same rule as
    /// PopulatePageFormValues.
    /// </summary>
    protected void ddAttachmentType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddAttachmentType.SelectedValue == pNums.AttachmentType.Document.GetHashCode().ToString())
            {
                pnlUploadDocument.Visible = true;
                pnlUploadImage.Visible = false;
                chkPrimary.Visible = false;
            }
            else
            {
                pnlUploadDocument.Visible = false;
                pnlUploadImage.Visible = true;
                chkPrimary.Visible = true;
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Handles an image upload. It works out the owner module and entity, picks a folder, stores
    /// the raw file in temp, writes a resized copy to image and a cropped thumbnail to thumb, then
    /// inserts or updates the attachment record. An attachment in session is updated; otherwise a
    /// new one is inserted.
    /// </summary>
    protected void radImageUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment n = new oAttachment();
        try
        {
            // A missing user throws, and the catch redirects to /error.
            oUser u = (oUser)(Session["user"] ?? Session["admin"]); // an admin uploads from the admin pages
            if (u == null) throw new Exception("Logged on user could not be determined.");

            if (framework_library.utils.verifySession("entityId") && framework_library.utils.verifySession("moduleId"))
            {
                // Reusing the session attachment turns a re-upload during editing into an update
                // of that record.
                if (framework_library.utils.verifySession("Attachment")) n = (oAttachment)Session["Attachment"];

                int moduleId = 0;
                int entityId = 0;

                // In normal mode the owner comes straight from session. In history mode the file
                // is attached to a note on the surface item, and module Note with the note's recId
                // become the owner.
                if (HistorySurfaceItemId == 0)
                {
                    moduleId = int.Parse(Session["moduleId"].ToString());
                    entityId = int.Parse(Session["entityId"].ToString());
                }
                else
                {
                    oNote theNote = new oNote();
                    // A note is created once and then reused from ViewState for every later
                    // upload, until btnSave_Click clears newNote.
                    if (this.ViewState["newNote"] == null)
                    {
                        theNote.caption = "New file(s) were added.";
                        theNote.dateSaved = DateTime.Now;
                        theNote.entityId = HistorySurfaceItemId;
                        theNote.isActive = true;
                        theNote.moduleId = pNums.Module.Surface.GetHashCode();
                        theNote.title = "File(s) added";
                        theNote.typeId = 1;
                        theNote.userIdSaved = u.recId;
                        if (moduleId == pNums.Module.Task.GetHashCode())
                            theNote.recId = xData.SaveTyped("recId", typeof(oNote), theNote, "pal_", true);
                        else
                            theNote.recId = xData.SaveTyped("recId", typeof(oNote), theNote, "pal_", false);
                        this.ViewState["newNote"] = theNote;
                    }
                    else theNote = (oNote)this.ViewState["newNote"];

                    // The note is put in session because the Note case of the folder switch below
                    // reads its recId.
                    Session["note"] = theNote;
                    moduleId = pNums.Module.Note.GetHashCode();
                    entityId = theNote.recId;
                }



                n.entityId = entityId;
                n.moduleId = moduleId;
                // int.Parse throws when the dropdown has no selected value.
                n.typeId = int.Parse(ddAttachmentType.SelectedValue);
                int userId = u.recId;

                // A positive recId marks an existing record and sets the updated fields; otherwise
                // the saved fields are set.
                if (n.recId > 0)
                {
                    n.userIdUpdated = userId;
                    n.dateUpdated = DateTime.Now;
                }
                else
                {
                    n.userIdSaved = userId;
                    n.dateSaved = DateTime.Now;
                }


                // The folder depends on the owner module: "products",
                // "surface/{surfaceId}/{surfaceItemId}", "note/{noteId}", "task/{taskId}", or
                // "attachments" for anything else. Example: surface recId 4 and surface item recId
                // 17 give "surface/4/17". For Note or Task with no session object, folderName
                // keeps its prior value.
                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), n.moduleId))
                {
                    case pNums.Module.Product:
                        n.folderName = "products";
                        break;
                    case pNums.Module.Surface:
                        // Missing session objects are loaded here, using entityId as the surface
                        // item's recId; [0] throws when none matches.
                        if (!framework_library.utils.verifySession("surfaceItem"))
                            Session["surfaceItem"] = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", entityId.ToString(), "", "pal_", false)[0];
                        if (!framework_library.utils.verifySession("surface"))
                            Session["surface"] = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ((oSurfaceItem)Session["surfaceItem"]).surfaceId.ToString(), "", "pal_", false)[0];

                        string sfolderName = "surface/";
                        sfolderName += ((oSurface)Session["surface"]).recId.ToString();
                        sfolderName += "/";
                        sfolderName += ((oSurfaceItem)Session["surfaceItem"]).recId.ToString();
                        n.folderName = sfolderName;

                        break;
                    case pNums.Module.Note:
                        if (framework_library.utils.verifySession("note"))
                        {
                            string nfolderName = "note/";
                            nfolderName += ((oNote)Session["note"]).recId.ToString();
                            n.folderName = nfolderName;
                        }
                        break;
                    case pNums.Module.Task:
                        if (framework_library.utils.verifySession("task"))
                        {
                            string tfolderName = "task/";
                            tfolderName += ((oTask)Session["task"]).recId.ToString();
                            n.folderName = tfolderName;
                            // Task attachments get the WebAddy app setting as sourcePath, which
                            // PopulatePageFormValues and GetImage place in front of their image
                            // URLs.
                            n.sourcePath = System.Configuration.ConfigurationManager.AppSettings["WebAddy"];
                        }
                        break;
                    case pNums.Module.Contact:
                    default:
                        n.folderName = "attachments";
                        break;
                }


                // The display name is the uploaded name without its extension. The stored name is
                // the owner id, an underscore, nine random characters and the original extension.
                // Example: entityId 42 and "Plan.JPG" give display "Plan" and a file name of the
                // form "42_XXXXXXXXX.JPG".
                n.display = System.IO.Path.GetFileNameWithoutExtension(e.File.FileName);
                n.fileName = n.entityId + "_" + framework_library.utils.RandomString(9, true) + System.IO.Path.GetExtension(e.File.FileName);

                string pathImage = Server.MapPath("~/upload/" + n.folderName + "/image/");
                string pathThumb = Server.MapPath("~/upload/" + n.folderName + "/thumb/");
                string pathTemp = Server.MapPath("~/upload/" + n.folderName + "/temp/");

                // Each folder is passed to validateFolder before any file is written into it.
                framework_library.utils.validateFolder(pathImage);
                framework_library.utils.validateFolder(pathThumb);
                framework_library.utils.validateFolder(pathTemp);

                e.File.SaveAs(pathTemp + n.fileName);

                // Order matters: the thumbnail is cut from the resized copy in the image folder,
                // so it can only be made after that copy exists. The raw upload is left in temp.
                framework_library.utils.ResizeImage(pathTemp + n.fileName, pathImage, n.fileName, 400, true);
                framework_library.utils.ResizeCropImagePrecise(pathImage + n.fileName, pathThumb, n.fileName, 383, 264, false);

                // Runs after fileName is set, so marking the image as primary copies the new file
                // name onto the product.
                SavePageFormValues(ref n);

                if (n.recId > 0)
                {
                    if (n.moduleId == pNums.Module.Task.GetHashCode())
                        xData.UpdateTyped("recId", n.recId.ToString(), typeof(oAttachment), n, "pal_", true);
                    else
                        xData.UpdateTyped("recId", n.recId.ToString(), typeof(oAttachment), n, "pal_", false);

                    // Only the update path clears the session attachment. A new record's recId
                    // stays on this local object, so each further upload inserts another record.
                    framework_library.utils.disposeSession("Attachment");
                }
                else
                {
                    if (n.moduleId == pNums.Module.Task.GetHashCode())
                        n.recId = xData.SaveTyped("recId", typeof(oAttachment), n, "pal_", true);
                    else
                        n.recId = xData.SaveTyped("recId", typeof(oAttachment), n, "pal_", false);
                }

                // Save is enabled once a file has been stored.
                btnSave.Enabled = true;
                btnSave.CssClass = "btn btn-info";
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Handles a document upload with the same owner and history-note logic as the image handler.
    /// The differences are the folder names, "documents" for Product and for any other module, and
    /// a single folder with no resizing.
    /// </summary>
    protected void radDocUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment n = new oAttachment();
        try
        {
            oUser u = (oUser)(Session["user"] ?? Session["admin"]); // an admin uploads from the admin pages
            if (u == null) throw new Exception("Logged on user could not be determined.");

            if (framework_library.utils.verifySession("entityId") && framework_library.utils.verifySession("moduleId"))
            {
                if (framework_library.utils.verifySession("Attachment")) n = (oAttachment)Session["Attachment"];

                int moduleId = 0;
                int entityId = 0;

                if (HistorySurfaceItemId == 0)
                {
                    moduleId = int.Parse(Session["moduleId"].ToString());
                    entityId = int.Parse(Session["entityId"].ToString());
                }
                else
                {
                    oNote theNote = new oNote();
                    if (this.ViewState["newNote"] == null)
                    {
                        theNote.caption = "New file(s) were added.";
                        theNote.dateSaved = DateTime.Now;
                        theNote.entityId = HistorySurfaceItemId;
                        theNote.isActive = true;
                        theNote.moduleId = pNums.Module.Surface.GetHashCode();
                        theNote.title = "File(s) added";
                        theNote.typeId = 1;
                        theNote.userIdSaved = u.recId;
                        // Unlike the image handler, the history note here is always saved with the
                        // last argument false.
                        theNote.recId = xData.SaveTyped("recId", typeof(oNote), theNote, "pal_", false);
                        this.ViewState["newNote"] = theNote;
                    }
                    else theNote = (oNote)this.ViewState["newNote"];

                    Session["note"] = theNote;
                    moduleId = pNums.Module.Note.GetHashCode();
                    entityId = theNote.recId;
                }



                n.entityId = entityId;
                n.moduleId = moduleId;
                n.typeId = int.Parse(ddAttachmentType.SelectedValue);
                int userId = u.recId;

                if (n.recId > 0)
                {
                    n.userIdUpdated = userId;
                    n.dateUpdated = DateTime.Now;
                }
                else
                {
                    n.userIdSaved = userId;
                    n.dateSaved = DateTime.Now;
                }


                switch ((pNums.Module)Enum.ToObject(typeof(pNums.Module), n.moduleId))
                {
                    case pNums.Module.Product:
                        n.folderName = "documents";
                        break;
                    case pNums.Module.Surface:
                        if (!framework_library.utils.verifySession("surfaceItem"))
                            Session["surfaceItem"] = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", entityId.ToString(), "", "pal_", false)[0];
                        if (!framework_library.utils.verifySession("surface"))
                            Session["surface"] = (oSurface)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ((oSurfaceItem)Session["surfaceItem"]).surfaceId.ToString(), "", "pal_", false)[0];

                        string sfolderName = "surface/";
                        sfolderName += ((oSurface)Session["surface"]).recId.ToString();
                        sfolderName += "/";
                        sfolderName += ((oSurfaceItem)Session["surfaceItem"]).recId.ToString();
                        n.folderName = sfolderName;

                        break;
                    case pNums.Module.Note:
                        if (framework_library.utils.verifySession("note"))
                        {
                            string nfolderName = "note/";
                            nfolderName += ((oNote)Session["note"]).recId.ToString();
                            n.folderName = nfolderName;
                        }
                        break;
                    case pNums.Module.Task:
                        if (framework_library.utils.verifySession("task"))
                        {
                            string tfolderName = "task/";
                            tfolderName += ((oTask)Session["task"]).recId.ToString();
                            n.folderName = tfolderName;
                            n.sourcePath = System.Configuration.ConfigurationManager.AppSettings["WebAddy"];
                        }
                        break;
                    case pNums.Module.Contact:
                    default:
                        n.folderName = "documents";
                        break;
                }

                n.display = System.IO.Path.GetFileNameWithoutExtension(e.File.FileName);
                n.fileName = n.entityId + "_" + framework_library.utils.RandomString(9, true) + System.IO.Path.GetExtension(e.File.FileName);

                // Documents sit directly in ~/upload/{folder}/, the path lnkPrviewDocument_Click
                // and lnkRemove_Click read and delete from.
                string path = Server.MapPath("~/upload/" + n.folderName + "/");

                framework_library.utils.validateFolder(path);

                e.File.SaveAs(path + n.fileName);

                SavePageFormValues(ref n);

                // An existing record is updated and the session attachment is released; otherwise
                // a new row is inserted.
                if (n.recId > 0)
                {
                    if (n.moduleId == pNums.Module.Task.GetHashCode())
                        xData.UpdateTyped("recId", n.recId.ToString(), typeof(oAttachment), n, "pal_", true);
                    else
                        xData.UpdateTyped("recId", n.recId.ToString(), typeof(oAttachment), n, "pal_", false);

                    framework_library.utils.disposeSession("Attachment");
                }
                else
                {
                    if (n.moduleId == pNums.Module.Task.GetHashCode())
                        n.recId = xData.SaveTyped("recId", typeof(oAttachment), n, "pal_", true);
                    else
                        n.recId = xData.SaveTyped("recId", typeof(oAttachment), n, "pal_", false);
                }

                btnSave.Enabled = true;
                btnSave.CssClass = "btn btn-info";
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Labels each repeater row by its hidden type value: the Document type id gives "Document" and
    /// anything else gives "Image". Rows without hfType, such as headers and footers, are skipped.
    /// </summary>
    protected void rptAttachments_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            HiddenField hfType = e.Item.FindControl("hfType") as HiddenField;
            if (hfType != null)
            {
                Label lblType = e.Item.FindControl("lblType") as Label;
                if (hfType.Value == pNums.AttachmentType.Document.GetHashCode().ToString())
                {
                    Label lblFileName = e.Item.FindControl("lblFileName") as Label;
                    lblType.Text = "Document";
                }
                else lblType.Text = "Image";
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void rptAttachments_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
    }
    /// <summary>
    /// Sends a "LoadNotesList" command up the control tree with RaiseBubbleEvent; what happens next
    /// is decided by a parent control's OnBubbleEvent.
    /// </summary>
    protected void btnBackToNotes_Click(object sender, EventArgs e)
    {
        try
        {
            CommandEventArgs ce = new CommandEventArgs("LoadNotesList", "");
            RaiseBubbleEvent(null, ce);
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
