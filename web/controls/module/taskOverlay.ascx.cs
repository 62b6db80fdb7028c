/*
 * Shows a saved screenshot of a canvas as an image overlay and places a clickable marker over it
 * for each task linked to that snapshot. On first load it binds the customer code, removes unused
 * old snapshots, and then copies the incoming image to a new version file (or reuses the latest
 * one when the newTaskReload session flag is "Yes"), saves a snapshot record, and loads the image,
 * the task markers and the version list. The current snapshot id is kept in the session so
 * Page_Init can rebuild the task markers on every postback. Clicking the image opens the task
 * modal in form mode at the click point, and clicking a marker opens the modal in view mode for
 * that task.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Drawing;
using framework_library;
using framework_business;
using Telerik.Web.UI;
using System.Configuration;

/*	
	Name: 		controls_taskOverlay	
	Summary:	This control controls the Task Overlay control, which loads the selected snapshot, with any associated tasks.
*/
public partial class controls_module_taskOverlay : System.Web.UI.UserControl
{
    #region Properties
    /// <summary>
    /// Canvas being overlaid, kept in ViewState so it survives postbacks. It reads as 0 until set,
    /// and Page_Load treats 0 as invalid. A value of -1 is treated as the home page by BindVersions
    /// and btnClose_Click.
    /// </summary>
    public int CanvasId
    {
        get
        {
            if (ViewState["canvasId"] == null)
                return 0;
            else
                return (int)ViewState["canvasId"];
        }
        set { ViewState["canvasId"] = value; }
    }
    /// <summary>
    /// Base name, without extension, of the incoming screenshot file in the task image folder. It
    /// reads as an empty string until set and is copied to the versioned snapshot file name when a
    /// snapshot is created.
    /// </summary>
    public string SnapshotName
    {
        get
        {
            if (ViewState["snapshotName"] == null)
                return "";
            else
                return ViewState["snapshotName"].ToString();
        }
        set { ViewState["snapshotName"] = value; }
    }
    /// <summary>
    /// App-relative folder that holds both the incoming screenshots and the versioned snapshot
    /// files. It is mapped to a physical path for all file reads, copies and deletes.
    /// </summary>
    const string taskImagePath = "~/upload/tasks/";
    #endregion

    #region Methods
    /// <summary>
    /// Binds all active customers to the customer dropdown, selects the code from the first setup
    /// record, and locks the dropdown. Every later query in this control filters on this selected
    /// value, so it must run before anything else on first load.
    /// </summary>
    private void BindCustCodes()
    {
        oSetup edrow = new oSetup();
        // Only the first setup record is used. If there are none, edrow stays a new, empty oSetup.
        foreach (oSetup er in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
        {
            edrow = er;
            break;
        }

        // DataValueField is the customer code, which is the value matched against snapshot and
        // task records later on.
        DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCustomer), "isActive", "1", "code", "pal_", true);
        ddCustomerCode.DataSource = dt;
        ddCustomerCode.DataTextField = "customer";
        ddCustomerCode.DataValueField = "code";
        ddCustomerCode.DataBind();
        // Selecting the setup code and then disabling the list fixes every query on this page to
        // that customer.
        ddCustomerCode.SelectedValue = edrow.code;
        ddCustomerCode.Enabled = false;

    }
    /// <summary>
    /// Fills the version dropdown with every active snapshot for the current canvas and selected
    /// customer, newest version first. Each item's text is the page name plus the version, and its
    /// value is the snapshot record id. If there are no versions, an exception is logged and the
    /// dropdown is left unbound.
    /// </summary>
    private void BindVersions()
    {
        try
        {
            string canvasName = string.Empty;
            DataTable versions = new DataTable();
            versions.Columns.Add("Display");
            versions.Columns.Add("Value");
            // Only the first matching canvas is used, to supply the page name for the display
            // text.
            foreach (oCanvas crow in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", CanvasId.ToString(), "", "pal_", false))
            {
                canvasName = crow.name;
                break;
            }
            // The criteria string lists values in the same order as the field list: isActive=1,
            // then canvasId, then customerCode.
            foreach (oTaskSnapshot trow in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "isActive,canvasId,customerCode", "1," + CanvasId.ToString() + "," + ddCustomerCode.SelectedValue.ToString(), "version DESC", "pal_", false))
            {
                DataRow dr = versions.NewRow();
                string displayString = "";
                // Canvas id -1 is the home page, which has no canvas record to supply a name. For
                // example, version 3 of canvas 12 named "about" shows as "about - v3", and on the
                // home page it shows as "Home - v3".
                if (trow.canvasId == -1)
                    displayString = "Home";
                else
                    displayString = canvasName;
                dr["Display"] = displayString + " - v" + trow.version;
                dr["Value"] = trow.recId;
                versions.Rows.Add(dr);
            }
            if (versions == null || versions.Rows.Count <= 0)
                throw new Exception("No image versions found.");

            ddSnapshotVersions.DataSource = versions;
            ddSnapshotVersions.DataTextField = "Display";
            ddSnapshotVersions.DataValueField = "Value";
            ddSnapshotVersions.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
        }
    }
    /// <summary>
    /// Points the overlay image at the snapshot file and sizes the wrappers to the image's pixel
    /// size. When sourcePath is set, the URL is built from that stored site address plus the upload
    /// path; otherwise it is app-relative. Either way, the size is read from the local file.
    /// </summary>
    private void LoadSnapshot(string imageFilename, string sourcePath)
    {
        try
        {
            if (sourcePath != string.Empty)
                imgOverlay.ImageUrl = sourcePath + "/upload/tasks/" + imageFilename;
            else
                imgOverlay.ImageUrl = taskImagePath + imageFilename;

            // The image is opened from disk only to read its dimensions, and the using block
            // releases the file handle afterwards. A missing file throws here and leads to the
            // error redirect.
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(HttpContext.Current.Server.MapPath(taskImagePath) + imageFilename))
            {
                // The colour and outer wrapper divs get 20 extra pixels in each direction around
                // the image. For example, an 800x600 image gives 820x620 wrappers and an 800x600
                // inner div.
                divOverlayColour.Style.Add("Height", (img.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (img.Width + 20) + "px");
                divOverlayWrapper1.Style.Add("Height", (img.Height + 20) + "px");
                divOverlayWrapper1.Style.Add("Width", (img.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", img.Height + "px");
                divOverlayImg.Style.Add("Width", img.Width + "px");
                imgOverlay.Height = img.Height;
                imgOverlay.Width = img.Width;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            // The redirect passes false, so the response is not ended here and the rest of the
            // page lifecycle still runs.
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebuilds the task markers inside the overlay wrapper for one snapshot. Each task becomes a
    /// positioned div with a tooltip (subject, assignee, status) that holds a LinkButton wired to
    /// btnDivTask_Click. Because the buttons are created in code, this must run on every request,
    /// which Page_Init does, for their click events to fire.
    /// </summary>
    private void LoadTasks(int snapshotId, int canvasId)
    {
        try
        {
            // The first setup record supplies the customer code that decides which users can
            // appear as assignees.
            oSetup edrow = new oSetup();
            foreach (oSetup er in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                edrow = er;
                break;
            }

            // Existing task divs are removed, walking backwards so removals do not shift the
            // indexes still to visit. This stops duplicate control IDs when the method runs more
            // than once in a request, for example in Page_Init and then again in an event handler.
            for (int x = divOverlayWrapper1.Controls.Count - 1; x > 0; x--)
            {
                Control c = divOverlayWrapper1.Controls[x];
                if (c.ID != null && c.ID.StartsWith("divTask"))
                    divOverlayWrapper1.Controls.Remove(c);
            }

            // Assignee candidates are active users of the setup customer, filtered by the Customer
            // user type value in the third criterion.
            ArrayList users = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,customerCode,userType", "1," + edrow.code + ",~>" + pNums.UserType.Customer.GetHashCode(), "surname", "pal_", true);
            // For any other customer, the system admin users of this fixed customer code are added
            // as well, so tasks assigned to them still show an assignee name.
            if (edrow.code != "FENLENIA-1")
            {
                ArrayList usersSystemAdmin = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive, customerCode, userType", "1,FENLENIA-1," + pNums.UserType.SystemAdmin.GetHashCode(), "surname", "pal_", true);
                foreach (oUser urow in usersSystemAdmin)
                    users.Add(urow);
            }
            ArrayList taskStatuses = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskStatus), "isActive", "1", "taskStatus", "pal_", true);

            // Counts the markers placed so far. Each marker is shifted further left by 85 pixels
            // per earlier marker.
            int stringAdd = 0;
            foreach (oTask trow in xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "canvasId,taskSnapshotId", canvasId + "," + snapshotId, "", "pal_", true))
            {
                // For example, the third task has stringAdd 2 and so a jumpSpace of 170. Its left
                // becomes taskSnapshotPosX - 35 - 170.
                int jumpSpace = stringAdd * 85;
                stringAdd++;

                LinkButton lb = new LinkButton();
                // Tasks without a task number still get a visible, clickable label.
                lb.Text = trow.taskNumber == "" ? "NONE" : trow.taskNumber;
                // IDs are built from the task record id, so they stay the same across requests.
                // That lets the rebuilt button in Page_Init match the posted-back event.
                lb.ID = "btnDivTask" + trow.recId;
                lb.ForeColor = System.Drawing.Color.Red;
                lb.CommandArgument = trow.recId.ToString();
                lb.CommandName = lb.ID;
                // The task id travels in CommandArgument and is parsed back in btnDivTask_Click.
                lb.Command += new CommandEventHandler(btnDivTask_Click);

                string assigneeName = "";
                // Linear lookups with no break, so if ids repeated, the last match would win. An
                // unmatched id leaves an empty name.
                foreach (oUser urow in users)
                    if (urow.recId == trow.assigneeUserId)
                        assigneeName = urow.name;

                string statusName = "";
                foreach (oTaskStatus srow in taskStatuses)
                    if (srow.recId == trow.taskStatusId)
                        statusName = srow.taskStatus;

                // The marker is placed relative to the wrapper: 35 pixels left and 5 pixels up
                // from the stored click point, minus the per-marker shift.
                int left = trow.taskSnapshotPosX - 35 - jumpSpace;
                int top = trow.taskSnapshotPosY - 5;
                HtmlGenericControl d = new HtmlGenericControl();
                d.ID = "divTask" + trow.recId;
                d.Attributes.Add("class", "taskPoint task-tooltip");
                d.Attributes.Add("style", "left:" + left + "px;top:" + top + "px");
                d.Attributes.Add("data-toggle", "tooltip");
                d.Attributes.Add("data-html", "true");
                // The tooltip is attached inside the overlay wrapper rather than the page body, so
                // it is positioned relative to the overlay.
                d.Attributes.Add("data-container", "#" + divOverlayWrapper1.ClientID);
                d.Attributes.Add("data-placement", "auto top");
                // The title is rendered as HTML (data-html is true), so only the field values are
                // HTML-encoded and the label tags stay as markup.
                d.Attributes.Add("title", "<b>Subject:</b> " + HttpUtility.HtmlEncode(trow.name) + "<br/><b>Assignee:</b> " + HttpUtility.HtmlEncode(assigneeName) + "<br/><b>Status:</b> " + HttpUtility.HtmlEncode(statusName));
                d.Controls.Add(lb);

                divOverlayWrapper1.Controls.Add(d);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads one task by id and opens the task modal in view mode with that task and its snapshot
    /// position. If no task is found, the error is logged and the user is redirected.
    /// </summary>
    private void TaskClicked(int taskId)
    {
        try
        {
            ArrayList tasks = xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", taskId.ToString(), "", "pal_", true);
            if (tasks == null || tasks.Count <= 0)
                throw new Exception("Task linked to div could not be found.");

            oTask trow = (oTask)tasks[0];
            /* Set Task Edit control properties to Task's data */
            controls_module_task ctrTask = (controls_module_task)this.FindControl("ucTask");
            // The child control gets the task's own canvas, snapshot and coordinates, not this
            // control's current values.
            ctrTask.Task = trow;
            ctrTask.CanvasId = trow.canvasId;
            ctrTask.SnapshotId = trow.taskSnapshotId;
            ctrTask.SnapshotX = trow.taskSnapshotPosX;
            ctrTask.SnapshotY = trow.taskSnapshotPosY;

            // "View" shows the task read-only. imgOverlay_Click uses "Form" for a new task
            // instead. ReloadControl is called after all properties are set so it sees them.
            ctrTask.ActivePanel = "View";
            ctrTask.ReloadControl();

            // The startup script opens the Bootstrap modal on the client after this response
            // renders.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myEditTaskModal", "$('#modTask').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Removes the current canvas and customer's active snapshots that were created before today or
    /// by the signed-in user, but only those that no task references. Both the image file and the
    /// record are deleted.
    /// </summary>
    private void DeleteOldSnapshots()
    {
        try
        {
            // The user id is needed for the ownership test, so a missing session user stops the
            // whole cleanup.
            if (!utils.verifySession("user"))
                throw new Exception("User could not be determined.");

            int userId = ((oUser)this.Session["user"]).recId;

            ArrayList snaps = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "canvasId,isActive,customerCode", CanvasId.ToString() + ",1," + ddCustomerCode.SelectedValue.ToString(), "", "pal_", false);
            // Goes from the end of the list back to the start. Each item is handled on its own,
            // and a failure stops the loop at that item.
            for (int y = snaps.Count - 1; y >= 0; y--)
            {
                oTaskSnapshot srow = (oTaskSnapshot)snaps[y];
                /* Snapshots from earlier days, or from the current user's session, are removed when no task uses them. */
                if (srow.dateCreated.Date < DateTime.Now.Date || srow.createdByUserId == userId)
                {
                    // Any task on the snapshot keeps both the file and the record.
                    ArrayList tasks = xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "canvasId,taskSnapshotId", srow.canvasId + "," + srow.recId, "", "pal_", true);
                    if (tasks == null || tasks.Count <= 0)
                    {
                        // The file is deleted before the record, so if the delete throws, the
                        // record is kept and the catch logs the error.
                        File.Delete(HttpContext.Current.Server.MapPath(taskImagePath) + srow.fileName);
                        xData.DeleteTyped("recId", srow.recId.ToString(), typeof(oTaskSnapshot), "pal_", false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
        }
    }
    #endregion

    #region events
    /// <summary>
    /// Only the first GET does the work. It binds customers, makes sure the image folder exists,
    /// cleans up, then either creates a new snapshot version or reuses the latest one, loads the
    /// image, tasks and versions, and stores the snapshot id for Page_Init on later postbacks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // This check runs on postbacks too, so CanvasId must already be set by the host before
            // Page_Load.
            if (CanvasId == 0)
                throw new Exception("Invalid canvas ID 0.");

            // Postbacks skip all of this. The markers come from Page_Init, and the image and
            // dropdowns come from ViewState.
            if (!Page.IsPostBack)
            {
                // bind customer codes
                BindCustCodes();

                /* This sets up the sub-temp files directory if it doesn't already exist */
                utils.validateFolder(Server.MapPath(taskImagePath));

                /* This depletes the snapshot directory of unnecessary files */
                if (!utils.verifySession("newTaskReload") || this.Session["newTaskReload"].ToString() != "Yes")
                    this.DeleteOldSnapshots();

                /* We either need to load current snap, or new taken */
                ArrayList snaps = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "customerCode,canvasId", ddCustomerCode.SelectedValue + "," + CanvasId.ToString(), "version DESC", "pal_", true);
                // This object is either filled in and saved as a new record or replaced with the
                // latest stored snapshot, and it then drives all of the loading below.
                oTaskSnapshot snap = new oTaskSnapshot();
                if (snaps == null || snaps.Count <= 0)
                {
                    /* Note: This is the first time we are taking a snapshot. This is also confirming the snapshot image we have passed in as the parameter, is actually valid */
                    string newFilename = "canvas" + CanvasId + "_v1.png";
                    /* First check for existing file, if we can shortcut the process and load the last version */
                    if (!File.Exists(HttpContext.Current.Server.MapPath(taskImagePath) + newFilename))
                        File.Copy(HttpContext.Current.Server.MapPath(taskImagePath) + this.SnapshotName + ".png", HttpContext.Current.Server.MapPath(taskImagePath) + newFilename);

                    snap.canvasId = CanvasId;
                    int userId = 0;
                    if (utils.verifySession("User")) { oUser u = (oUser)Session["User"]; userId = u.recId; }
                    snap.customerCode = ddCustomerCode.SelectedValue;
                    // The stored site address from the WebAddy app setting becomes the snapshot's
                    // sourcePath, which LoadSnapshot uses to build the image URL.
                    snap.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                    snap.createdByUserId = userId;
                    snap.dateCreated = DateTime.Now;
                    snap.fileName = newFilename;
                    snap.isActive = true;
                    snap.version = 1;
                    // SaveTyped's return value becomes the record id, which LoadTasks and the
                    // session use below.
                    snap.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), snap, "pal_", true);
                }
                else
                {
                    // The newTaskReload flag set to "Yes" means the page is reloading after a task
                    // was added. The latest snapshot is reused and the flag is cleared, so the
                    // next normal load makes a new version again.
                    if (utils.verifySession("newTaskReload") && this.Session["newTaskReload"].ToString() == "Yes")
                    {
                        utils.disposeSession("newTaskReload");
                        snap = (oTaskSnapshot)snaps[0];
                    }
                    else
                    {
                        // snaps is sorted by version descending, so the first item is the latest.
                        // For example, if the latest is version 3 of canvas 12, the new file is
                        // canvas12_v4.png.
                        oTaskSnapshot srow = (oTaskSnapshot)snaps[0];
                        int increment = srow.version + 1;
                        String newFilename = "canvas" + CanvasId + "_v" + increment + ".png";
                        if (!File.Exists(HttpContext.Current.Server.MapPath(taskImagePath) + newFilename))
                            File.Copy(HttpContext.Current.Server.MapPath(taskImagePath) + this.SnapshotName + ".png", HttpContext.Current.Server.MapPath(taskImagePath) + newFilename);

                        snap.canvasId = CanvasId;
                        int userId = 0;
                        if (utils.verifySession("User")) { oUser u = (oUser)Session["User"]; userId = u.recId; }
                        snap.customerCode = ddCustomerCode.SelectedValue;
                        snap.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                        snap.createdByUserId = userId;
                        snap.dateCreated = DateTime.Now;
                        snap.fileName = newFilename;
                        snap.isActive = true;
                        snap.version = increment;
                        snap.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), snap, "pal_", false);
                    }
                }

                // The order matters: the snapshot must be saved first so its recId exists, and
                // BindVersions runs after the save so the new version is in the list.
                this.LoadSnapshot(snap.fileName, snap.sourcePath);
                this.LoadTasks(snap.recId, snap.canvasId);
                this.BindVersions();
                ddSnapshotVersions.SelectedItem.Value = snap.recId.ToString();

                // Store snapshot in session:
                this.Session["overlaySnapshotId"] = snap.recId;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Runs on every request, including postbacks, and rebuilds the task marker buttons from the
    /// snapshot id stored in the session. Because the buttons exist before event handling, their
    /// Command events can fire. With no stored id, or id 0, nothing is rebuilt.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        try
        {
            // Reload controls from session:
            int id = 0;
            if (utils.verifySession("overlaySnapshotId"))
                id = int.Parse(this.Session["overlaySnapshotId"].ToString());
            // On a first visit, any earlier session value still rebuilds the markers. Page_Load
            // then clears them again in LoadTasks before adding the current snapshot's markers.
            if (id != 0)
            {
                ArrayList snaps = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "recId", id.ToString(), "", "pal_", true);
                if (snaps != null && snaps.Count > 0)
                {
                    oTaskSnapshot snap = (oTaskSnapshot)snaps[0];
                    this.LoadTasks(snap.recId, snap.canvasId);
                }
            }


        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// A click on the overlay image opens the task modal to create a new task. The click point in
    /// image pixels becomes the new task's position, and the snapshot comes from the version
    /// dropdown's selected value.
    /// </summary>
    protected void imgOverlay_Click(object sender, ImageClickEventArgs e)
    {
        try
        {
            controls_module_task ctrTask = (controls_module_task)this.FindControl("ucTask");

            // Default values to create a new task:
            ctrTask.Task = null;
            // A null Task tells the child control this is a new task rather than an edit.
            ctrTask.CanvasId = this.CanvasId;
            ctrTask.SnapshotId = int.Parse(ddSnapshotVersions.SelectedItem.Value);
            ctrTask.SnapshotX = e.X;
            ctrTask.SnapshotY = e.Y;
            ctrTask.ActivePanel = "Form";
            ctrTask.ReloadControl();

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myTaskModal", "$('#modTask').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Returns to the page the snapshot was taken from. Canvas -1 goes to the home page, and any
    /// other canvas goes to /pages/ plus the canvas name. A missing canvas record is logged and
    /// leads to the error page.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.CanvasId == -1)
                Response.Redirect("../Default.aspx", false);
            else
            {
                ArrayList cans = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", CanvasId.ToString(), "", "pal_", false);
                if (cans == null || cans.Count <= 0)
                    throw new Exception("Canvas name for Id " + CanvasId.ToString() + " could not be determined.");

                oCanvas cng = (oCanvas)cans[0];
                Response.Redirect("/pages/" + cng.name, false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Creates another snapshot version on demand from the same incoming image, in the same way as
    /// Page_Load but with no cleanup and no reuse flag. The new version is then loaded and made
    /// current.
    /// </summary>
    protected void btnNewSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.CanvasId == 0)
                throw new Exception("Invalid canvas ID 0.");

            string newFilename = "";
            // Filename prefix, for example "canvas12_v" for canvas 12. The version number and
            // ".png" are added to it.
            string growingString = "canvas" + CanvasId + "_v";

            // These results are not filtered on isActive, unlike BindVersions, so the next version
            // number follows the highest version among all records for this canvas and customer.
            ArrayList snaps = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "canvasId,customerCode", CanvasId.ToString() + "," + ddCustomerCode.SelectedValue, "version DESC", "pal_", true);
            oTaskSnapshot snap = new oTaskSnapshot();
            if (snaps == null || snaps.Count <= 0)
            {
                newFilename = "canvas" + CanvasId + "_v1.png";
                /* First check for existing file, if we can shortcut the process and load the last version */
                if (!File.Exists(HttpContext.Current.Server.MapPath(taskImagePath) + newFilename))
                    File.Copy(HttpContext.Current.Server.MapPath(taskImagePath) + this.SnapshotName + ".png", HttpContext.Current.Server.MapPath(taskImagePath) + newFilename);

                snap.canvasId = CanvasId;
                int userId = 0;
                if (utils.verifySession("User")) { oUser u = (oUser)Session["User"]; userId = u.recId; }
                snap.customerCode = ddCustomerCode.SelectedValue;
                snap.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                snap.createdByUserId = userId;
                snap.dateCreated = DateTime.Now;
                snap.fileName = newFilename;
                snap.isActive = true;
                snap.version = 1;
                snap.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), snap, "pal_", true);
            }
            else
            {
                oTaskSnapshot srow = (oTaskSnapshot)snaps[0];
                // If the copy target already exists, the existing file is kept and the new record
                // simply points to it.
                int increment = srow.version + 1;
                newFilename = growingString + increment + ".png";
                if (!File.Exists(HttpContext.Current.Server.MapPath(taskImagePath) + newFilename))
                    File.Copy(HttpContext.Current.Server.MapPath(taskImagePath) + this.SnapshotName + ".png", HttpContext.Current.Server.MapPath(taskImagePath) + newFilename);

                snap.canvasId = CanvasId;
                int userId = 0;
                if (utils.verifySession("User")) { oUser u = (oUser)Session["User"]; userId = u.recId; }
                snap.customerCode = ddCustomerCode.SelectedValue;
                snap.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
                snap.createdByUserId = userId;
                snap.dateCreated = DateTime.Now;
                snap.fileName = newFilename;
                snap.isActive = true;
                snap.version = increment;
                snap.recId = xData.SaveTyped("recId", typeof(oTaskSnapshot), snap, "pal_", false);
            }

            // Storing the id in the session makes later postbacks rebuild markers for this new
            // version.
            this.LoadSnapshot(snap.fileName, snap.sourcePath);
            this.LoadTasks(snap.recId, snap.canvasId);
            this.BindVersions();
            ddSnapshotVersions.SelectedItem.Value = snap.recId.ToString();
            this.Session["overlaySnapshotId"] = snap.recId;
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebinds the version list for the newly selected customer. On the first load, BindCustCodes
    /// disables the dropdown.
    /// </summary>
    protected void ddCustomerCode_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            this.BindVersions();
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Switches the overlay to the snapshot chosen in the version dropdown. It updates CanvasId and
    /// the session id, then reloads the image and the task markers for that snapshot.
    /// </summary>
    protected void ddSnapshotVersions_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ArrayList snaps = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "recId", ddSnapshotVersions.SelectedValue.ToString(), "", "pal_", true);
            if (snaps == null || snaps.Count <= 0)
                throw new Exception("Snapshot version was not found.");

            oTaskSnapshot srow = (oTaskSnapshot)snaps[0];
            // The chosen snapshot's canvas becomes the control's canvas, so new tasks and the
            // close button use it.
            this.CanvasId = srow.canvasId;
            this.Session["overlaySnapshotId"] = srow.recId;

            LoadSnapshot(srow.fileName, srow.sourcePath);
            LoadTasks(srow.recId, srow.canvasId);
        }
        catch (Exception ex)
        {
            exception.HandleException("Overlay:", MethodInfo.GetCurrentMethod().Name, ex.Message, this.Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Handler attached to every task marker button in LoadTasks. The command argument holds the
    /// task record id.
    /// </summary>
    private void btnDivTask_Click(object sender, CommandEventArgs e)
    {
        this.TaskClicked(int.Parse(e.CommandArgument.ToString()));
    }
    #endregion
}
