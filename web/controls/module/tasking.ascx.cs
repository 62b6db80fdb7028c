/*
 * Drives a task-tracking screen with four panels (a filtered task grid, an add/edit form, a
 * read-only view and a change history), plus modal dialogs for files, notes and a canvas snapshot
 * overlay. ViewState carries the current task, its canvas and snapshot ids and the active panel
 * name across postbacks. On the first request Page_Load binds every lookup drop-down and then
 * fills the active panel; later event handlers set ActivePanel and call LoadPage, which fills that
 * panel and then calls TogglePanels. Saving writes the task together with an oTaskHistory row,
 * uploaded files and notes attach to the task's latest history row, and saves, note saves and
 * uploads trigger a notification email built from a template.
 */
using ASP;
using System;
using System.Data;
using System.Net;
using System.IO;
using System.Web;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;

/// <summary>
/// Code-behind for the tasking user control. The protected fields below are filled by the page
/// framework with the markup controls whose IDs match, so renaming one here or in the markup breaks
/// that link.
/// </summary>
public class controls_module_tasking : System.Web.UI.UserControl
{
    protected LinkButton lnkProjects;
    protected LinkButton btnNew;
    protected HtmlGenericControl divNew;
    protected DropDownList ddFilterAssignee;
    protected DropDownList ddFilterInitiator;
    protected DropDownList ddFilterCustomer;
    protected DropDownList ddFilterProject;
    protected DropDownList ddFilterType;
    protected DropDownList ddFilterStatus;
    protected Repeater rptTasks;
    protected Panel pnlTaskGrid;
    protected Label lblPanelHeading;
    protected Label lblTaskResult;
    protected ValidationSummary sumTask;
    protected TextBox txtTaskNumber;
    protected DropDownList ddTaskProject;
    protected DropDownList ddTaskCategory;
    protected RequiredFieldValidator reqTaskCategory;
    protected DropDownList ddTaskType;
    protected RequiredFieldValidator reqTaskType;
    protected TextBox txtTaskName;
    protected RequiredFieldValidator reqTaskName;
    protected DropDownList ddTaskPriority;
    protected RequiredFieldValidator reqTaskPriority;
    protected TextBox txtTaskCreatedDate;
    protected TextBox txtTaskUpdatedDate;
    protected HtmlGenericControl divDates;
    protected DropDownList ddTaskInitiator;
    protected DropDownList ddTaskAssignee;
    protected RequiredFieldValidator reqTaskAssignee;
    protected DropDownList ddTaskStatus;
    protected RequiredFieldValidator reqTaskStatus;
    protected TextBox txtTaskDueDate;
    protected RegularExpressionValidator regTaskDueDate;
    protected TextBox txtTaskDescription;
    protected RequiredFieldValidator reqTaskDescription;
    protected LinkButton btnfAddFile;
    protected HtmlGenericControl divfTaskAttachments;
    protected HtmlGenericControl divfFiles;
    protected LinkButton btnfAddNotes;
    protected HtmlGenericControl divfTaskNotes;
    protected HtmlGenericControl divfNotes;
    protected LinkButton btnfTaskLog;
    protected LinkButton btnfTaskSnapshot;
    protected HtmlGenericControl divfTaskSnapshot;
    protected HtmlGenericControl divfLogCanvas;
    protected Button btnSaveTask;
    protected Button btnCancelTask;
    protected Panel pnlTaskForm;
    protected Label Label1;
    protected Label lblvTaskNumber;
    protected Label lblvTaskProject;
    protected Label lblvTaskCategory;
    protected Label lblvTaskType;
    protected Label lblvTaskName;
    protected Label lblvTaskPriority;
    protected Label lblvTaskCreatedDate;
    protected Label lblvTaskUpdatedDate;
    protected HtmlGenericControl div1;
    protected Label lblvTaskInitiator;
    protected Label lblvTaskAssignee;
    protected Label lblvTaskStatus;
    protected Label lblvTaskDueDate;
    protected Label lblvTaskDescription;
    protected LinkButton btnvAddFile;
    protected HtmlGenericControl divvTaskAttachments;
    protected HtmlGenericControl divvFiles;
    protected LinkButton btnvAddNotes;
    protected HtmlGenericControl divvTaskNotes;
    protected HtmlGenericControl divvNotes;
    protected LinkButton btnvTaskLog;
    protected HtmlGenericControl lblvTaskSnapshot;
    protected LinkButton btnvTaskSnapshot;
    protected HtmlGenericControl divvTaskSnapsnot;
    protected Button btnEditTaskView;
    protected Button btnCloseTaskView;
    protected Panel pnlTaskView;
    protected Repeater rptTaskHsitory;
    protected Button btnTaskHistoryBack;
    protected Panel pnlTaskHistory;
    /// <summary>
    /// Upload control for the Files modal; each finished upload raises radUpload_FileUploaded,
    /// which stores the file against the task's latest history row.
    /// </summary>
    protected Telerik.Web.UI.RadAsyncUpload radUpload;
    protected Telerik.Web.UI.RadProgressManager radProgress;
    protected Panel pnlFiles;
    protected Button btnCloseFileModal;
    protected TextBox txtNewNote;
    /// <summary>
    /// Upload control inside the Notes modal; its uploads go to radUploadNotes_FileUploaded, which
    /// creates the note on the first file and links every file in the batch to that note.
    /// </summary>
    protected Telerik.Web.UI.RadAsyncUpload radUploadNotes;
    protected Telerik.Web.UI.RadProgressManager radProgressNotes;
    protected Panel pnlNotes;
    protected Button btnCancelNote;
    protected Button btnSaveNote;
    protected ImageButton imgOverlay;
    protected HtmlGenericControl divOverlayImg;
    protected HtmlGenericControl divOverlayColour;
    protected HtmlGenericControl divOverlayWrapper;
    protected UpdatePanel upTask;

    /// <summary>
    /// Typed access to the request's profile, cast from Context.Profile.
    /// </summary>
    new protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

    /// <summary>
    /// Typed access to the running application object, cast from Context.ApplicationInstance.
    /// </summary>
    protected global_asax ApplicationInstance
    {
        get { return (global_asax)this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// App-relative folder for snapshot images, used by LoadTaskOverlayPopup when a snapshot has no
    /// sourcePath.
    /// </summary>
    private const string taskImagePath = "~/upload/tasks/";

    /// <summary>
    /// Task currently being viewed or edited, kept in ViewState; null means "new task", which
    /// SaveFormValues and btnSaveTask_Click use to choose between adding and updating. ViewState
    /// can only hold serializable objects, so oTask must stay serializable for this to work.
    /// </summary>
    public oTask Task
    {
        get
        {
            if (ViewState["task"] == null)
                return null;
            else
                return (oTask)ViewState["task"];
        }
        set
        {
            ViewState["task"] = value;
        }
    }
    /// <summary>
    /// Canvas the current task belongs to; 0 when not set. lnkView_Click copies it from the loaded
    /// task, btnNew_Click resets it, SaveFormValues writes it into the saved task, and the cancel
    /// and close handlers hand it to the overlay page through Session.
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
        set
        {
            ViewState["canvasId"] = value;
        }
    }
    /// <summary>
    /// Snapshot record id for the current task; 0 when absent. It is copied into
    /// task.taskSnapshotId on save, so an edit keeps the snapshot link that lnkView_Click loaded.
    /// </summary>
    public int SnapshotId
    {
        get
        {
            if (ViewState["snapshotId"] == null)
                return 0;
            else
                return (int)ViewState["snapshotId"];
        }
        set
        {
            ViewState["snapshotId"] = value;
        }
    }
    /// <summary>
    /// Vertical marker position on the snapshot, kept alongside SnapshotX and saved into
    /// taskSnapshotPosY; LoadTaskOverlayPopup later places markers from the stored positions.
    /// </summary>
    public int SnapshotY
    {
        get
        {
            if (ViewState["snapshotY"] == null)
                return 0;
            else
                return (int)ViewState["snapshotY"];
        }
        set
        {
            ViewState["snapshotY"] = value;
        }
    }
    /// <summary>
    /// Horizontal marker position on the snapshot, stored for the round trip between loading a task
    /// and saving it again.
    /// </summary>
    public int SnapshotX
    {
        get
        {
            if (ViewState["snapshotX"] == null)
                return 0;
            else
                return (int)ViewState["snapshotX"];
        }
        set
        {
            ViewState["snapshotX"] = value;
        }
    }
    /// <summary>
    /// Name of the panel to show; defaults to "Grid". LoadPage and TogglePanels recognise "Grid",
    /// "Form", "View" and "History"; any other value leaves panel visibility as it was.
    /// </summary>
    public string ActivePanel
    {
        get
        {
            if (ViewState["activePanel"] == null)
                return "Grid";
            else
                return ViewState["activePanel"].ToString();
        }
        set
        {
            ViewState["activePanel"] = value;
        }
    }

    /// <summary>
    /// Reloads this web user control.
    /// </summary>
    public void ReloadControl()
    {
        // Public entry point for a host page to refresh the control. LoadPage has its own catch,
        // so this outer handler only sees exceptions that escape it.
        try
        {
            LoadPage();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }


    #region Methods
    /// <summary>
    /// Populate grid with all task records
    /// </summary>
    private void BindGrid()
    {
        try
        {
            // The stored procedure narrows rows by the customer and project filter values; the
            // remaining filters are applied in memory below against the returned display columns.
            List<framework_library.oDynamicParam> prm = new List<framework_library.oDynamicParam> { 
                new framework_library.oDynamicParam { paramDisplayName = "CustomerCode", paramObject = ddFilterCustomer.SelectedValue },
                new framework_library.oDynamicParam { paramDisplayName = "ProjectCode", paramObject = ddFilterProject.SelectedValue }
            };
            DataTable dtGrid = framework_business.xData.GetTypedTableByProc("recId", typeof(oTask), "sp_Tasks", prm, "pal_", true);
            DataTable dtRows = new DataTable();
            // Works on a copy so each filter can replace dtRows with a narrower table without
            // touching the fetched table.
            dtRows = dtGrid.Copy();

            string assignee = "";
            // Value "0" is the "All" item that BindUser inserts at index 0. The filter compares
            // the item's display text, because the grid's Assignee column holds names rather than
            // user ids.
            if (ddFilterAssignee.SelectedItem != null && ddFilterAssignee.SelectedItem.Value != "0")
                assignee = ddFilterAssignee.SelectedItem.Text;
            if (assignee != "")
            {
                var rw = (from task in dtRows.AsEnumerable()
                          where task.Field<string>("Assignee") == assignee
                          select task);
                // CopyToDataTable throws on an empty sequence, so when nothing matches, Clone
                // supplies an empty table with the same columns and the grid shows no rows instead
                // of failing.
                if (rw.Count() > 0)
                    dtRows = rw.CopyToDataTable();
                else
                    dtRows = dtRows.Clone();
            }

            string initiator = "";
            // Same name-based matching as the assignee filter, applied to the Initiator column of
            // whatever rows survived the assignee filter.
            if (ddFilterInitiator.SelectedItem != null && ddFilterInitiator.SelectedItem.Value != "0")
                initiator = ddFilterInitiator.SelectedItem.Text;
            if (initiator != "")
            {
                var rw = (from task in dtRows.AsEnumerable()
                          where task.Field<string>("Initiator") == initiator
                          select task);
                if (rw.Count() > 0)
                    dtRows = rw.CopyToDataTable();
                else
                    dtRows = dtRows.Clone();
            }

            string project = "";
            // The project filter is also applied in memory by comparing the selected item's text
            // (the project name) with the Project column.
            if (ddFilterProject.SelectedItem != null && ddFilterProject.SelectedItem.Value != "0")
                project = ddFilterProject.SelectedItem.Text;
            if (project != "")
            {
                var rw = (from task in dtRows.AsEnumerable()
                          where task.Field<string>("Project") == project
                          select task);
                if (rw.Count() > 0)
                    dtRows = rw.CopyToDataTable();
                else
                    dtRows = dtRows.Clone();
            }

            string type = "";
            // BindFilterTaskType labels each item as category name, a space and type name, while
            // the grid's Type column holds only the type name. For an item built from category
            // Query and type Y, the text "Query Y" starts with "Query", so "Query " is removed and
            // the filter matches "Y". The loop stops at the first category name that prefixes the
            // text, so enum order decides when one name begins another.
            if (ddFilterType.SelectedItem != null && ddFilterType.SelectedItem.Value != "0")
            {
                type = ddFilterType.SelectedItem.Text;
                //Remove the category aspect from the dropdown items (i.e. remove "Feature " from "Feature Development")
                foreach (framework_business.pNums.TaskCategory cat in Enum.GetValues(typeof(framework_business.pNums.TaskCategory)))
                    if (type.StartsWith(cat.ToString()))
                    {
                        type = type.Replace(cat.ToString() + " ", "");
                        break;
                    }
            }
            if (type != "")
            {
                var rw = (from task in dtRows.AsEnumerable()
                          where task.Field<string>("Type") == type
                          select task);
                if (rw.Count() > 0)
                    dtRows = rw.CopyToDataTable();
                else
                    dtRows = dtRows.Clone();
            }

            string status = "";
            // Status filter compares the selected status text with the Status column; "All" (value
            // "0") skips it.
            if (ddFilterStatus.SelectedItem != null && ddFilterStatus.SelectedItem.Value != "0")
                status = ddFilterStatus.SelectedItem.Text;
            if (status != "")
            {
                var rw = (from task in dtRows.AsEnumerable()
                          where task.Field<string>("Status") == status
                          select task);
                if (rw.Count() > 0)
                    dtRows = rw.CopyToDataTable();
                else
                    dtRows = dtRows.Clone();
            }


            // Binding happens once after all filters, so the repeater shows the intersection of
            // every active filter.
            rptTasks.DataSource = dtRows;
            rptTasks.DataBind();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate grid with log for task
    /// </summary>
    /// <param name="task">oTask</param>
    private void BindHistoryGrid(oTask task)
    {
        try
        {
            // Reads task.recId, so the caller must pass a non-null task; LoadPage passes the
            // ViewState Task when the History panel is active.
            List<framework_library.oDynamicParam> prm = new List<framework_library.oDynamicParam> { 
                new framework_library.oDynamicParam { paramDisplayName = "taskId", paramObject = task.recId }
            };
            DataTable dtHistoryGrid = framework_business.xData.GetTypedTableByProc("recId", typeof(oTaskHistory), "sp_TaskActivityLog", prm, "pal_", true);
            rptTaskHsitory.DataSource = dtHistoryGrid;
            rptTaskHsitory.DataBind();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate dropdown list with task categories
    /// </summary>
    private void BindTaskCategory()
    {
        try
        {
            // Criteria field names and values are passed as parallel comma-separated lists, here
            // only active categories; the empty sort argument leaves ordering to the data layer.
            DataTable dtTaskCategory = framework_business.xData.GetTypedByCriteriaSpecificTable(
                "recId", typeof(oTaskCategory),
                "isActive", "1",
                "",
                "pal_",
                true
            );
            // An empty category list is treated as fatal: the throw reaches the catch below, which
            // logs it and redirects to the error page.
            if (dtTaskCategory == null || dtTaskCategory.Rows.Count <= 0)
                throw new Exception("No task categories found.");

            ddTaskCategory.DataSource = dtTaskCategory;
            ddTaskCategory.DataTextField = "taskCategory";
            ddTaskCategory.DataValueField = "recId";
            ddTaskCategory.DataBind();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate dropdown list with task priorities
    /// </summary>
    private void BindTaskPriority()
    {
        try
        {
            // Fetches active priorities sorted by their text; the form and PopulateTaskView both
            // read priority names from this list.
            DataTable dtTaskPriority = framework_business.xData.GetTypedByCriteriaSpecificTable(
                "recId", typeof(oTaskPriority),
                "isActive", "1",
                "taskPriority",
                "pal_",
                true
            );
            if (dtTaskPriority == null || dtTaskPriority.Rows.Count <= 0)
                throw new Exception("No task priorities found.");

            ddTaskPriority.DataSource = dtTaskPriority;
            ddTaskPriority.DataTextField = "taskPriority";
            ddTaskPriority.DataValueField = "recId";
            ddTaskPriority.DataBind();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate dropdown list with task types
    /// </summary>
    private void BindTaskType()
    {
        try
        {
            // Category defaults to 0 when nothing is selected; int.Parse throws on a non-numeric
            // value, which the catch turns into an error redirect.
            int category = 0;
            if (ddTaskCategory.SelectedItem != null)
                category = int.Parse(ddTaskCategory.SelectedItem.Value);
            
            // With no category the type list is left as it was, so callers must select a category
            // first; PopulateTaskForm selects one before calling this.
            if (category != 0)
            {
                // Field and value lists pair up by position: isActive=1 and
                // taskCategoryId=category, sorted by type name.
                DataTable dtTaskType = framework_business.xData.GetTypedByCriteriaSpecificTable(
                    "recId", typeof(oTaskType),
                    "isActive,taskCategoryId", "1," + category,
                    "taskType",
                    "pal_",
                    true
                );
                // A category without active types is fatal here, unlike the missing-category case
                // above, which only skips binding.
                if (dtTaskType == null || dtTaskType.Rows.Count <= 0)
                    throw new Exception("No task types found for category " + category + ".");

                ddTaskType.DataSource = dtTaskType;
                ddTaskType.DataTextField = "taskType";
                ddTaskType.DataValueField = "recId";
                ddTaskType.DataBind();
            }
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the type filter with every active type, labelled with its category name so types from
    /// different categories can be told apart. Items are appended rather than data-bound; the shown
    /// callers run it only on the first request.
    /// </summary>
    private void BindFilterTaskType()
    {
        try
        {
            //Create list of task types
            var taskTypes = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oTaskType),
                    "isActive", "1",
                    "taskCategoryId",
                    "pal_",
                    true
                );
            // Types are ordered by category id; a type whose taskCategoryId matches no
            // TaskCategory enum value is not added to the filter.
            foreach (oTaskType taskType in taskTypes)
            {
                foreach (framework_business.pNums.TaskCategory taskCategory in Enum.GetValues(typeof(framework_business.pNums.TaskCategory)))
                    if (taskType.taskCategoryId == (int)taskCategory)
                    {
                        // The label format "Category Type" is what BindGrid strips back to the
                        // bare type name; the value is the type's recId.
                        ddFilterType.Items.Add(new ListItem(taskCategory + " " + taskType.taskType, taskType.recId.ToString()));
                        break;
                    }
            }
            // "All" is inserted after the loop so it always lands at index 0 with value "0", which
            // BindGrid treats as "no filter".
            ddFilterType.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Populate dropdown list with customers
    /// </summary>
    private void BindCustomers()
    {
        ArrayList alCustomer = new ArrayList();
        try
        {
            // Takes the first oSetup record as the installation's settings; with no records
            // objSetup stays a fresh oSetup.
            oSetup objSetup = new oSetup();
            foreach (oSetup obj in framework_business.xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            { objSetup = obj; break; }

            // Active customers sorted by name; the item value is the customer code, which
            // BindProject, BindGrid and SaveFormValues read as ddFilterCustomer.SelectedValue.
            alCustomer = framework_business.xData.GetTypedByCriteriaSpecific(
                "recId", typeof(oCustomer),
                "isActive", "1",
                "customer",
                "pal_",
                true);
            
            ddFilterCustomer.DataSource = alCustomer;
            ddFilterCustomer.DataTextField = "customer";
            ddFilterCustomer.DataValueField = "code";
            ddFilterCustomer.DataBind();
            
            // Preselects the installation's own customer. Only when the setup code equals the
            // fixed code in the comparison does the filter stay enabled, so only that installation
            // can switch between customers.
            ddFilterCustomer.SelectedValue = objSetup.code;
            if (objSetup.code != "FENLENIA-1")
                ddFilterCustomer.Enabled = false;
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["profileId"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate dropdown list containing project record and link a number to it if required
    /// </summary>
    private void BindProject()
    {
        try
        {
            // Active projects for the customer currently selected in the filter, ordered by
            // project code; BindCustomers must run first so SelectedValue is set.
            DataTable dtProject = framework_business.xData.GetTypedByCriteriaSpecificTable(
                    "recId", typeof(oProject),
                    "isActive,customerCode", "1," + ddFilterCustomer.SelectedValue,
                    "projectCode",
                    "pal_",
                    true);

            // A customer with no projects gets a default "Project 1" so the project drop-downs are
            // never empty.
            if (dtProject.Rows.Count == 0)
            {
                oProject objProject = new oProject();
                objProject.customerCode = ddFilterCustomer.SelectedValue;
                objProject.name = "Project 1";
                objProject.isActive = true;

                string prefix = String.Empty;
                // The prefix is the first four characters of the name when it is longer than
                // three, otherwise the whole name: "Project 1" gives "Proj", stored upper-cased as
                // "PROJ".
                if (objProject.name.Length > 3)
                    prefix = objProject.name.Substring(0, 4);
                else
                    prefix = objProject.name;

                oProjectNumber objNumber = new oProjectNumber();
                // Looks up the existing number counter for this customer and prefix; if none
                // exists objNumber stays a new object with recId 0, which is later inserted rather
                // than updated.
                foreach (oProjectNumber nmbr in framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oProjectNumber),
                    "custCode,prefix", objProject.customerCode + "," + prefix,
                    "prefix",
                    "pal_",
                    true))
                { objNumber = nmbr; break; }
                objNumber.prefix = prefix.ToUpper();
                // The counter is incremented before use: a stored lastNumberUsed of 4 produces the
                // code "PROJ-5" and persists 5.
                objNumber.lastNumberUsed += 1;
                objNumber.custCode = objProject.customerCode;
                objProject.projectCode = objNumber.prefix + "-" + objNumber.lastNumberUsed;
                objProject.dateCreated = DateTime.Now;

                // SaveTyped returns the new record id; a value above 0 is taken as success, and
                // only then is the counter written and the row shown.
                objProject.recId = framework_business.xData.SaveTyped("recId", typeof(oProject), objProject, "pal_", true);

                if (objProject.recId > 0)
                {
                    //Save the number if it exists and has a new last number used value (should only update this record once)
                    if (objNumber.recId > 0)
                        framework_business.xData.UpdateTyped("recId", objNumber.recId.ToString(), typeof(oProjectNumber), objNumber, "pal_", true);
                    else
                        objNumber.recId = framework_business.xData.SaveTyped("recId", typeof(oProjectNumber), objNumber, "pal_", true);

                    // Adds the new project to the already-fetched table by hand, setting only
                    // projectCode and name, which are the two columns the drop-downs bind.
                    DataRow newRow = dtProject.NewRow();
                    newRow["projectCode"] = objProject.projectCode;
                    newRow["name"] = objProject.name;
                    dtProject.Rows.Add(newRow);
                }
            }
            // The filter and the form drop-downs share the same table, both with projectCode as
            // value and name as text.
            ddFilterProject.DataSource = dtProject;
            ddFilterProject.DataValueField = "projectCode";
            ddFilterProject.DataTextField = "name";
            ddFilterProject.DataBind();

            ddTaskProject.DataSource = dtProject;
            ddTaskProject.DataValueField = "projectCode";
            ddTaskProject.DataTextField = "name";
            ddTaskProject.DataBind();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate dropdown list with user records
    /// </summary>
    private void BindUser()
    {
        try
        {
            // The installation's setup record decides which customer's users appear below.
            oSetup objSetup = new oSetup();
            foreach (oSetup obj in framework_business.xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            { objSetup = obj; break; }

            // dtEvolve holds active system-type users of the fixed customer code used in the
            // comparison below.
            DataTable dtEvolve = framework_business.xData.GetTypedByCriteriaSpecificTable(
                    "recId", typeof(oUser),
                    "isActive,customerCode,userType", "1,FENLENIA-1," + ((int)framework_business.pNums.UserType.System).GetHashCode(),
                    "surname",
                    "pal_",
                    true);
            // Active users of the installation's customer; the userType criterion carries a "~>"
            // marker before the Normal type value and is passed to the data layer as is.
            DataTable dtUser = framework_business.xData.GetTypedByCriteriaSpecificTable(
                    "recId", typeof(oUser),
                    "isActive,customerCode,userType", "1," + objSetup.code + ",~>" + ((int)framework_business.pNums.UserType.Normal).GetHashCode(),
                    "surname",
                    "pal_",
                    true);

            
            // For any installation other than the fixed customer code, that code's system users
            // are merged in, so they can be chosen as initiator or assignee.
            if (objSetup.code != "FENLENIA-1")
                foreach (DataRow row in dtEvolve.Rows)
                    dtUser.ImportRow(row);

            // No users at all is fatal; the catch logs it and redirects to the error page.
            if (dtUser == null || dtUser.Rows.Count <= 0)
                throw new Exception("No users found.");

            // The four user drop-downs share one table; recId is the value SaveFormValues parses
            // back into initiatorUserId and assigneeUserId.
            ddTaskInitiator.DataSource = dtUser;
            ddTaskInitiator.DataTextField = "name";
            ddTaskInitiator.DataValueField = "recId";
            ddTaskInitiator.DataBind();

            ddTaskAssignee.DataSource = dtUser;
            ddTaskAssignee.DataTextField = "name";
            ddTaskAssignee.DataValueField = "recId";
            ddTaskAssignee.DataBind();

            ddFilterAssignee.DataSource = dtUser;
            ddFilterAssignee.DataTextField = "name";
            ddFilterAssignee.DataValueField = "recId";
            ddFilterAssignee.DataBind();
            // Only the two filter lists get an "All" item, with value "0" as BindGrid expects; the
            // form lists require a real user.
            ddFilterAssignee.Items.Insert(0, new ListItem("All", "0"));
            // The logged-on user comes from Session "user", then "admin"; with neither, a fresh
            // oUser is used and its id is not expected to match any item.
            oUser objLoggedOnUser = new oUser();
            if (framework_library.utils.verifySession("user"))
                objLoggedOnUser = (oUser)Session["user"];
            else if (framework_library.utils.verifySession("admin"))
                objLoggedOnUser = (oUser)Session["admin"];

            // Preselecting the logged-on user in the assignee filter makes the first grid load
            // show that user's tasks, since the state-population methods call BindGrid after this.
            if (ddFilterAssignee.Items.FindByValue(objLoggedOnUser.recId.ToString()) != null)
                ddFilterAssignee.Items.FindByValue(objLoggedOnUser.recId.ToString()).Selected = true;

            ddFilterInitiator.DataSource = dtUser;
            ddFilterInitiator.DataTextField = "name";
            ddFilterInitiator.DataValueField = "recId";
            ddFilterInitiator.DataBind();
            ddFilterInitiator.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate dropdown list with task statusses
    /// </summary>
    private void BindTaskStatus()
    {
        try
        {
            // Active statuses sorted by name; both the form and the grid filter use this table.
            DataTable dtTaskStatus = framework_business.xData.GetTypedByCriteriaSpecificTable(
                "recId", typeof(oTaskStatus),
                "isActive", "1",
                "taskStatus",
                "pal_",
                true
            );
            if (dtTaskStatus == null || dtTaskStatus.Rows.Count <= 0)
                throw new Exception("No task statuses found.");

            ddTaskStatus.DataSource = dtTaskStatus;
            ddTaskStatus.DataTextField = "taskStatus";
            ddTaskStatus.DataValueField = "recId";
            ddTaskStatus.DataBind();

            // The filter uses the same statuses plus an "All" item at index 0 with value "0".
            ddFilterStatus.DataSource = dtTaskStatus;
            ddFilterStatus.DataTextField = "taskStatus";
            ddFilterStatus.DataValueField = "recId";
            ddFilterStatus.DataBind();
            ddFilterStatus.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Convert a file's icon to an image
    /// </summary>
    /// <param name="fileLocation">string</param>
    /// <returns>string</returns>
    private string GetFileTypeImage(string fileLocation)
    {
        // Fallback icon returned for addresses and whenever no icon is extracted.
        string imgLink = "/images/doc.png";
        try
        {
            string filePath = string.Empty;
            // Any path containing "http" anywhere gets the fallback; other paths are treated as
            // app-relative and mapped to disk.
            if (fileLocation.Contains("http"))
                return imgLink; // an address: the document icon, as on .NET (Mono's ExtractAssociatedIcon throws for it)
            else
                filePath = Server.MapPath("~" + fileLocation);
            // Reads the icon the operating system associates with the file; a missing file makes
            // this throw, and the catch below rethrows it with a prefixed message.
            var icn = System.Drawing.Icon.ExtractAssociatedIcon(filePath);
            if (icn != null)
            {
                var img = icn.ToBitmap();
                byte[] byteArray = new byte[0];
                // Renders the icon bitmap as PNG in memory. MemoryStream.ToArray still returns the
                // data after Close, so the bytes are read after closing.
                using (MemoryStream stream = new MemoryStream())
                {
                    img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Close();
                    byteArray = stream.ToArray();
                }
                string base64String = Convert.ToBase64String(byteArray);
                // A data URI lets the icon be inlined into the generated HTML without a separate
                // image request.
                imgLink = string.Format("data:image/png;base64,{0}", base64String);
            }
            return imgLink;
        }
        catch (Exception _exc)
        {
            // The wrapped exception reaches the catch of BindAttachments or BindNotes, which logs
            // it and redirects to the error page.
            throw new Exception("Icon conversion to image failed. " + _exc.Message);
        }
    }
    /// <summary>
    /// Bind the Files area for a given task
    /// </summary>
    /// <param name="taskId">Task record id</param>
    /// <param name="parentControl">Parent control where HTML is to be placed</param>
    private void BindAttachments(int taskId, HtmlGenericControl parentControl)
    {
        try
        {
            // The same user set as BindUser is rebuilt here as objects, used only to turn each
            // attachment's userIdSaved into a display name.
            oSetup objSetup = new oSetup();
            foreach (oSetup obj in framework_business.xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            { objSetup = obj; break; }

            ArrayList alUser = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oUser),
                    "isActive,customerCode,userType", "1," + objSetup.code + ",~>" + ((int)framework_business.pNums.UserType.Normal).GetHashCode(),
                    "surname",
                    "pal_",
                    true
                );

            if (objSetup.code != "FENLENIA-1")
            {
                // For installations other than the fixed customer code, that code's system users
                // are added so their uploads show a name.
                ArrayList alEvolveUser = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oUser),
                    "isActive, customerCode, userType", "1,FENLENIA-1," + ((int)framework_business.pNums.UserType.System).GetHashCode(),
                    "surname",
                    "pal_",
                    true);
                foreach (oUser usr in alEvolveUser)
                    alUser.Add(usr);
            }

            // isFirstItem gives only the first attachment block a leading line break.
            StringBuilder sbHTML = new StringBuilder();
            bool isFirstItem = true;

            //Loop through each task history for current task and list all attachments
            foreach (oTaskHistory th in framework_business.xData.GetTypedByCriteriaSpecific(
                "recId", typeof(oTaskHistory),
                "taskId", taskId.ToString(),
                "recId DESC",
                "pal_",
                true
            ))
            {
                foreach (oAttachment attachment in framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oAttachment),
                    "moduleId,entityId", ((int)framework_library.utils.modules.Task) + ","+th.recId.ToString(),
                    "dateSaved DESC",
                    "pal_",
                    true))
                {
                    string srcPath = "";
                    // Plain files are linked from the temp folder and images from the image
                    // folder, matching where radUpload_FileUploaded writes the original and the
                    // resized copy.
                    if (attachment.typeId == (int)framework_business.pNums.AttachmentType.File)
                        srcPath = attachment.sourcePath + "/upload/" + attachment.folderName + "/temp/" + attachment.fileName;
                    else
                        srcPath = attachment.sourcePath + "/upload/" + attachment.folderName + "/image/" + attachment.fileName;

                    string userName = "";
                    // Linear search for the uploader; when none matches, userName stays empty and
                    // the text shows "( - date)".
                    foreach (oUser usr in alUser)
                        if (usr.recId == attachment.userIdSaved)
                        {
                            userName = usr.name;
                            break;
                        }

                    // Appends the uploader and the formatted save date after the link, separated
                    // by two non-breaking spaces.
                    string UploadedBy = "&nbsp;&nbsp;(" + userName + " - " + framework_library.utils.fixDate(attachment.dateSaved) + ")";

                    // The attachment's display name is HTML-encoded; the icon comes from
                    // GetFileTypeImage and may be an inline PNG data URI.
                    string fileDescription = "<img height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(srcPath) + "\" />&nbsp;&nbsp;<a target='_blank' href='" + srcPath + "'>" + HttpUtility.HtmlEncode(attachment.display) + "</a>" + UploadedBy + "<br/>";

                    if (isFirstItem)
                    {
                        sbHTML.AppendLine("<div><br/>" + fileDescription + "</div>");
                        isFirstItem = false;
                    }
                    else
                        sbHTML.AppendLine("<div>" + fileDescription + "</div>");
                }
            }
            // Replaces the container's whole content each time, so repeated calls do not duplicate
            // entries.
            parentControl.InnerHtml = sbHTML.ToString();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Bind the Notes area for a given task
    /// </summary>
    /// <param name="taskId">Task record id</param>
    /// <param name="parentControl">Parent control where HTML is to be placed</param>
    private void BindNotes(int taskId, HtmlGenericControl parentControl)
    {
        //Get a list of all notes for the task
        try
        {
            // Collects every note attached to any history row of the task, since notes are stored
            // against the history row that was latest when they were saved.
            ArrayList alNotes = new ArrayList();

            //Loop through each task history for current task and list all notes
            foreach (oTaskHistory th in framework_business.xData.GetTypedByCriteriaSpecific(
                "recId", typeof(oTaskHistory),
                "taskId", taskId.ToString(),
                "",
                "pal_",
                true))
                foreach (oNote note in framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oNote),
                    "moduleId,entityId", ((int)framework_library.utils.modules.Task) + "," + th.recId.ToString(),
                    "",
                    "pal_",
                    true))
                    alNotes.Add(note);

            //Sort notes by the date which they were saved
            if (alNotes == null || alNotes.Count <= 0)
                return;
            
            // Notes from all history rows are merged and ordered newest first by save date.
            oNote[] noteArray = alNotes.OfType<oNote>().OrderByDescending(n => n.dateSaved).ToArray();

            StringBuilder sbHTML = new StringBuilder();
            bool isFirstItem = true;

            //Loop through each note and bring in all it's assocciated attachments
            foreach (oNote nt in noteArray)
            {
                //Create empty accordian item
                sbHTML.Append("<div style=\"margin-bottom:5px\" class=\"panel panel-success\" runat=\"server\" id=\"divfNote" + nt.recId + "\" > ");
                sbHTML.AppendLine("<div style=\"padding:0px 0px 0px 5px\" class=\"panel-heading\">");
                sbHTML.AppendLine(nt.title);
                sbHTML.AppendLine("<a role=\"button\" data-toggle=\"collapse\" class=\"pull-right\" data-parent=\"#accordion\" ");
                // href and aria-controls must match the id of the collapse div written below,
                // otherwise the toggle would not find its body.
                sbHTML.AppendLine(" href=\"#tog" + nt.recId + "\" aria-expanded=\"true\" aria-controls=\"tog" + nt.recId + "\">");
                sbHTML.AppendLine("<span class=\"glyphicon glyphicon-resize-vertical\" aria-hidden=\"true\"></span>");
                sbHTML.AppendLine("</a>");
                sbHTML.AppendLine("</div>");

                //First accordian on page should be active, the rest collapsed
                if (isFirstItem)
                {
                    sbHTML.AppendLine("<div id=\"tog" + nt.recId + "\" class=\"panel-collapse collapse in\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");
                    isFirstItem = false;
                }
                else
                    sbHTML.AppendLine("<div id=\"tog" + nt.recId + "\" class=\"panel-collapse collapse\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");

                //Add a panel body with the note details and attachments
                sbHTML.AppendLine("<div class=\"panel-body\">");
                sbHTML.AppendLine("<div class=\"row\">");
                sbHTML.AppendLine("<div class=\"col-md-12\">");
                sbHTML.AppendLine("<div class=\"form-horizontal\">");
                sbHTML.AppendLine("<div class=\"row\">");
                // The note caption is HTML-encoded; the title written above comes from the user
                // name and date given when the note was saved.
                sbHTML.AppendLine("<div style=\"padding:0px 0px 0px 10px\">" + HttpUtility.HtmlEncode(nt.caption) + "</div>");

                // isFirst adds a single line break between the caption and the first attachment.
                bool isFirst = true;
                // Note attachments are keyed by the Note module and the note's recId, which is how
                // radUploadNotes_FileUploaded stores them.
                foreach (oAttachment attachment in framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oAttachment),
                    "moduleId,entityId", ((int)framework_library.utils.modules.Note) + "," + nt.recId.ToString(),
                    "",
                    "pal_",
                    true
                ))
                {
                    if (isFirst)
                    {
                        sbHTML.AppendLine("<br/>");
                        isFirst = false;
                    }
                    string srcPath = "";
                    if (attachment.typeId == (int)framework_business.pNums.AttachmentType.File)
                        srcPath = attachment.sourcePath + "/upload/" + attachment.folderName + "/temp/" + attachment.fileName;
                    else
                        srcPath = attachment.sourcePath + "/upload/" + attachment.folderName + "/image/" + attachment.fileName;

                    string fileDescription = "<img height=\"20px\" width=\"20px\" src=\""+GetFileTypeImage(srcPath)+"\" />&nbsp;&nbsp;<a target='_blank' href='" + srcPath + "'>" + HttpUtility.HtmlEncode(attachment.display) + "</a><br/>";
                    
                    sbHTML.Append("<div style=\"padding:0px 0px 0px 10px\">" + fileDescription + "</div>");
                }
                // These four tags close the inner row, form-horizontal, column and outer row
                // opened above; the next two close the panel body and collapse div, and the last
                // closes the panel, seven in all.
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");

                // end panel body
                sbHTML.AppendLine("</div>");

                sbHTML.AppendLine("</div>");

                // end accordion item
                sbHTML.AppendLine("</div>");
            }
            // The whole accordion replaces the container's content in one assignment.
            parentControl.InnerHtml = sbHTML.ToString();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Generate the next task number in the sequence
    /// </summary>
    /// <param name="prefix">The number prefix</param>
    /// <returns>Task Number with prefix appended</returns>
    private string GetNextTaskNumber(string prefix)
    {
        string taskNumber = "";
        try
        {
            // A separate counter is kept per customer, project and prefix; with none found,
            // objTaskNumber stays new with recId 0.
            oTaskNumber objTaskNumber = new oTaskNumber();
            foreach (oTaskNumber nmbr in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskNumber),
                "custCode,projCode,prefix", ddFilterCustomer.SelectedValue + "," + ddTaskProject.SelectedValue + "," + prefix,
                "prefix", "pal_", true))
            { objTaskNumber = nmbr; break; }
            // The stored prefix is upper-cased, but the returned number uses the prefix as passed:
            // with prefix "Abc-Def" and a stored count of 6, the record becomes "ABC-DEF" with 7
            // and the method returns "Abc-Def-7".
            objTaskNumber.prefix = prefix.ToUpper();
            objTaskNumber.lastNumberUsed += 1;
            objTaskNumber.custCode = ddFilterCustomer.SelectedValue;
            objTaskNumber.projCode = ddTaskProject.SelectedValue;
            taskNumber = prefix + "-" + objTaskNumber.lastNumberUsed;

            // The counter is written here, before btnSaveTask_Click stores the task itself.
            if (objTaskNumber.recId > 0)
                framework_business.xData.UpdateTyped("recId", objTaskNumber.recId.ToString(), typeof(oTaskNumber), objTaskNumber, "pal_", true);
            else
                objTaskNumber.recId = framework_business.xData.SaveTyped("recId", typeof(oTaskNumber), objTaskNumber, "pal_", true);
                
            return taskNumber;
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
            // After a failure the redirect is queued without ending the response, and the value
            // returned is whatever was set before the exception, possibly "".
            return taskNumber;
        }
    }

    /// <summary>
    /// Populate data elements for add/edit task
    /// </summary>
    /// <param name="task">oTask</param>
    private void PopulateTaskForm(oTask task)
    {
        try
        {
            //Bind Files and Notes if required
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            divfTaskNotes.Controls.Clear();
            divfTaskNotes.InnerHtml = "";

            // A null task means a new entry: defaults are applied and the file, note and log
            // sections are hidden because nothing exists to attach to yet.
            if (task == null)
            {
                //New Task.. set defaults where applicable
                divfLogCanvas.Visible = false;
                divfFiles.Visible = false;
                divfNotes.Visible = false;


                oUser user = new oUser();
                if (framework_library.utils.verifySession("user"))
                    user = (oUser)Session["user"];
                else if (framework_library.utils.verifySession("admin"))
                    user = (oUser)Session["admin"];

                // The logged-on user is preselected as both initiator and assignee when present in
                // the lists.
                ddTaskInitiator.ClearSelection();
                if (ddTaskInitiator.Items.FindByValue(user.recId.ToString()) != null)
                    ddTaskInitiator.Items.FindByValue(user.recId.ToString()).Selected = true;
                ddTaskAssignee.ClearSelection();
                if (ddTaskAssignee.Items.FindByValue(user.recId.ToString()) != null)
                    ddTaskAssignee.Items.FindByValue(user.recId.ToString()).Selected = true;

                // The created date is shown as dd/MM/yyyy text; SaveFormValues parses it back with
                // formatStringToDate, so both sides must agree on that format.
                txtTaskCreatedDate.Text = DateTime.Now.ToString("dd/MM/yyyy");

                ddTaskCategory.ClearSelection();
                // Category must be selected before BindTaskType runs, because the type list is
                // filtered by the selected category; only then can the QueryGeneral type be found.
                if (ddTaskCategory.Items.FindByValue(((int)framework_business.pNums.TaskCategory.Query).ToString()) != null)
                    ddTaskCategory.Items.FindByValue(((int)framework_business.pNums.TaskCategory.Query).ToString()).Selected = true;
                BindTaskType();
                ddTaskType.ClearSelection();
                if (ddTaskType.Items.FindByValue(((int)framework_business.pNums.TaskType.QueryGeneral).ToString()) != null)
                    ddTaskType.Items.FindByValue(((int)framework_business.pNums.TaskType.QueryGeneral).ToString()).Selected = true;

                txtTaskName.Text = "";
                txtTaskUpdatedDate.Text = "";
                
                ddTaskStatus.ClearSelection();
                if (ddTaskStatus.Items.FindByValue(((int)framework_business.pNums.TaskStatus.Open).ToString()) != null)
                    ddTaskStatus.Items.FindByValue(((int)framework_business.pNums.TaskStatus.Open).ToString()).Selected = true;
                txtTaskDueDate.Text = "";
                txtTaskDescription.Text = "";
                txtTaskNumber.Text = "";

                ddTaskPriority.ClearSelection();
                if (ddTaskPriority.Items.FindByValue(((int)framework_business.pNums.TaskPriority.Normal).ToString()) != null)
                    ddTaskPriority.Items.FindByValue(((int)framework_business.pNums.TaskPriority.Normal).ToString()).Selected = true;

                // Created and updated dates are hidden for a new task.
                divDates.Visible = false;
            }
            else
            {
                //Check for create overlay event
                
                divfFiles.Visible = true;
                divfNotes.Visible = true;

                // When routed from the overlay page the snapshot button is hidden regardless of
                // the task's own snapshot link.
                if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
                {
                    divfLogCanvas.Visible = true;
                    divfTaskSnapshot.Visible = false;
                }
                else
                {
                    // The snapshot section appears only when the task has both a canvas id and a
                    // snapshot id; the log button is shown in every branch.
                    if (task.canvasId == 0 || task.taskSnapshotId == 0)
                    {
                        //Task is not created from within a canvas
                        divfLogCanvas.Visible = true;
                        divfTaskSnapshot.Visible = false;

                    }
                    else
                    {
                        //Task is created from within a canvas
                        divfLogCanvas.Visible = true;
                        divfTaskSnapshot.Visible = true;
                    }
                }

                //Edit task

                ddTaskCategory.ClearSelection();
                // BindTaskType runs only when the task's category exists in the list; otherwise
                // the type list keeps whatever it held and the type may not be found.
                if (ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()) != null)
                {
                    ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()).Selected = true;
                    BindTaskType();
                }
                ddTaskType.ClearSelection();
                if (ddTaskType.Items.FindByValue(task.taskTypeId.ToString()) != null)
                    ddTaskType.Items.FindByValue(task.taskTypeId.ToString()).Selected = true;

                txtTaskName.Text = task.name;

                // The project is locked while editing; SaveFormValues keeps the existing task
                // number, which was built from the project name.
                ddTaskProject.SelectedValue = task.projectCode;
                ddTaskProject.Enabled = false;

                txtTaskCreatedDate.Text = task.createdDate.ToString("dd/MM/yyyy");

                // Year 1900 is treated as "never updated" and leaves the updated-date box
                // unchanged.
                if (task.updatedDate != null)
                    if (task.updatedDate.Year != 1900)
                        txtTaskUpdatedDate.Text = task.updatedDate.ToString("dd/MM/yyyy");

                ddTaskInitiator.ClearSelection();
                if (ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()) != null)
                    ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()).Selected = true;
                ddTaskAssignee.ClearSelection();
                if (ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                    ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Selected = true;

                ddTaskStatus.ClearSelection();
                if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                    ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Selected = true;
                // Years 1900 and 1 (DateTime.MinValue) both count as "no due date"; the else
                // belongs to the inner if and clears the box.
                if (task.dueDate != null)
                    if (task.dueDate.Year != 1900 && task.dueDate.Year != 1)
                        txtTaskDueDate.Text = task.dueDate.ToString("dd/MM/yyyy");
                    else
                        txtTaskDueDate.Text = "";

                txtTaskDescription.Text = task.description;
                txtTaskNumber.Text = task.taskNumber;

                ddTaskPriority.ClearSelection();
                // A priority of 0 falls back to Normal so the required priority field starts with
                // a value.
                if (task.taskPriorityId != 0)
                {
                    if (ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()) != null)
                        ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()).Selected = true;
                }
                else if (ddTaskPriority.Items.FindByValue(((int)framework_business.pNums.TaskPriority.Normal).ToString()) != null)
                    ddTaskPriority.Items.FindByValue(((int)framework_business.pNums.TaskPriority.Normal).ToString()).Selected = true;
                
                // Files and notes for the existing task are rendered into the form's containers.
                divDates.Visible = true;
                BindAttachments(task.recId, divfTaskAttachments);
                BindNotes(task.recId, divfTaskNotes);

            }
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populate data elements for viewing task
    /// </summary>
    /// <param name="task">oTask</param>
    private void PopulateTaskView(oTask task)
    {
        try
        {
            //Check for create overlay event
            //Hide Snapshot Section if overlay, no screenshot exists or not routed from canvas
            if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
                divvTaskSnapsnot.Visible = false;
            else
            {
                if (task.taskSnapshotId == 0 || task.canvasId == 0)
                    divvTaskSnapsnot.Visible = false;
                else
                    divvTaskSnapsnot.Visible = true;
            }

            //Attachments and Notes
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";

            
            divfTaskNotes.Controls.Clear();
            divfTaskNotes.InnerHtml = "";

            //Make Files and Notes visible
            divfFiles.Visible = true;
            divfNotes.Visible = true;


            //View task
            if (ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()) != null)
                lblvTaskCategory.Text = ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()).Text;
            if (ddTaskType.Items.FindByValue(task.taskTypeId.ToString()) != null)
                lblvTaskType.Text = ddTaskType.Items.FindByValue(task.taskTypeId.ToString()).Text;

            // Free-text fields are HTML-encoded before going into the labels.
            lblvTaskName.Text = HttpUtility.HtmlEncode(task.name);

            if (ddTaskProject.Items.FindByValue(task.projectCode.ToString()) != null)
                lblvTaskProject.Text = ddTaskProject.Items.FindByValue(task.projectCode.ToString()).Text;
            
            lblvTaskCreatedDate.Text = task.createdDate.ToString("dd/MM/yyyy");
            // Same date rules as the form: year 1900 means unset, and for the due date year 1 also
            // means unset.
            if (task.updatedDate != null)
                if (task.updatedDate.Year != 1900)
                    lblvTaskUpdatedDate.Text = task.updatedDate.ToString("dd/MM/yyyy");
                
            if (ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()) != null)
                lblvTaskInitiator.Text = ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()).Text;
            if (ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                lblvTaskAssignee.Text = ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Text;
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                lblvTaskStatus.Text = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            if (task.dueDate != null)
                if (task.dueDate.Year != 1900 && task.dueDate.Year != 1)
                    lblvTaskDueDate.Text = task.dueDate.ToString("dd/MM/yyyy");
                else
                    lblvTaskDueDate.Text = "";
            
            lblvTaskDescription.Text = HttpUtility.HtmlEncode(task.description);
            lblvTaskNumber.Text = task.taskNumber;
            if (ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()) != null)
                lblvTaskPriority.Text = ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()).Text;

            // Binds files and notes into the view's containers.
            BindAttachments(task.recId, divvTaskAttachments);
            BindNotes(task.recId, divvTaskNotes);
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Save Task entity and history
    /// </summary>
    /// <param name="task">out oTask</param>
    /// <param name="history">out oTaskHistory</param>
    /// <param name="usr">oUser</param>
    private void SaveFormValues(out oTask task, out oTaskHistory history, oUser usr)
    {
        // The out parameters get objects before the try so they are assigned even if filling them
        // fails; the catch rethrows in that case.
        task = new oTask();
        history = new oTaskHistory();
        try
        {
            //Populate task entity
            task = new oTask();
            task.customerCode = ddFilterCustomer.SelectedValue;
            // int.Parse of a drop-down value throws when nothing is selected; the catch logs and
            // rethrows to btnSaveTask_Click, which redirects to the error page.
            task.assigneeUserId = int.Parse(ddTaskAssignee.SelectedItem.Value);
            task.canvasId = CanvasId;
            task.createdDate = framework_library.utils.formatStringToDate(txtTaskCreatedDate.Text);
            task.description = txtTaskDescription.Text;
            // An empty due date leaves dueDate at its default, which the display code treats as
            // "no due date".
            if (txtTaskDueDate.Text != "")
                task.dueDate = framework_library.utils.formatStringToDate(txtTaskDueDate.Text);
            task.initiatorUserId = int.Parse(ddTaskInitiator.SelectedItem.Value);
            task.name = txtTaskName.Text;
            task.projectCode = ddTaskProject.SelectedItem.Value;
            task.taskCategoryId = int.Parse(ddTaskCategory.SelectedItem.Value);
            task.taskSnapshotId = SnapshotId;
            task.taskSnapshotPosX = SnapshotX;
            task.taskSnapshotPosY = SnapshotY;
            task.taskStatusId = int.Parse(ddTaskStatus.SelectedItem.Value);
            task.taskTypeId = int.Parse(ddTaskType.SelectedItem.Value);
            // updatedDate is set only when editing an existing task.
            if (Task != null)
                task.updatedDate = DateTime.Now;
            task.taskPriorityId = int.Parse(ddTaskPriority.SelectedItem.Value);
            // An existing non-empty number is kept; new tasks, or tasks saved without a number,
            // get the next number in sequence.
            if (Task != null && Task.taskNumber != "")
                task.taskNumber = Task.taskNumber;
            else
            {
                //Generate the task number using prefix and sequence in records
                string customerName = ddFilterCustomer.SelectedItem.Text;
                string projectName = ddTaskProject.SelectedItem.Text;
                // Prefix is up to three characters of the customer name, a dash, and up to three
                // of the project name: customer "Abcdef" and project "Project 1" give "Abc-Pro",
                // and a stored count of 2 then yields "Abc-Pro-3".
                string prefix = (customerName.Length > 3 ? customerName.Substring(0, 3) : customerName) + "-" + (projectName.Length > 3 ? projectName.Substring(0, 3) : projectName);
                task.taskNumber = GetNextTaskNumber(prefix);
            }

            //Populate history entity
            history = new oTaskHistory();
            // For a new task the history row copies the new values with change number 0 and type
            // "ADD"; taskId is left unset here because btnSaveTask_Click assigns it once the task
            // has an id.
            if (Task == null)
            {
                //New
                history.assigneeUserId = task.assigneeUserId;
                history.canvasId = task.canvasId;
                history.changeDate = DateTime.Now;
                history.changeNum = 0;
                history.changeType = "ADD";
                history.createdDate = task.createdDate;
                history.description = task.description;
                history.dueDate = task.dueDate;
                history.initiatorUserId = task.initiatorUserId;
                history.name = task.name;
                history.customerCode = task.customerCode;
                history.projectCode = task.projectCode;
                history.taskCategoryId = task.taskCategoryId;
                history.taskSnapshotId = task.taskSnapshotId;
                history.taskSnapshotPosX = task.taskSnapshotPosX;
                history.taskSnapshotPosY = task.taskSnapshotPosY;
                history.taskStatusId = task.taskStatusId;
                history.taskTypeId = task.taskTypeId;
                history.updatedDate = task.updatedDate;
                history.userId = usr.recId;
                history.taskPriorityId = task.taskPriorityId;
                history.taskNumber = task.taskNumber;
            }
            else
            {
                //Update
                history.assigneeUserId = Task.assigneeUserId;
                history.canvasId = Task.canvasId;
                history.changeDate = DateTime.Now;
                int changeNum = 1;
                // The next change number is the highest existing one plus one: existing numbers 0
                // and 1 give 2, and no rows give 1.
                ArrayList alHistory = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oTaskHistory),
                    "taskId", Task.recId.ToString(),
                    "changeNum DESC",
                    "pal_",
                    true
                );
                if (alHistory != null)
                    if (alHistory.Count > 0)
                    {
                        oTaskHistory taskHistory = (oTaskHistory)alHistory[0];
                        changeNum = taskHistory.changeNum + 1;
                    }
                history.changeNum = changeNum;
                history.changeType = "CHANGE";
                history.createdDate = Task.createdDate;
                history.description = Task.description;
                history.dueDate = Task.dueDate;
                history.initiatorUserId = Task.initiatorUserId;
                history.name = Task.name;
                history.customerCode = Task.customerCode;
                history.projectCode = Task.projectCode;
                history.taskCategoryId = Task.taskCategoryId;
                history.taskId = Task.recId;
                history.taskSnapshotId = Task.taskSnapshotId;
                history.taskSnapshotPosX = Task.taskSnapshotPosX;
                history.taskSnapshotPosY = Task.taskSnapshotPosY;
                history.taskStatusId = Task.taskStatusId;
                history.taskTypeId = Task.taskTypeId;
                history.updatedDate = Task.updatedDate;
                history.userId = usr.recId;
                history.taskPriorityId = Task.taskPriorityId;
                history.taskNumber = Task.taskNumber;
            }
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            // Rethrows after logging so the caller stops before saving a half-filled task.
            throw;
        }
    }
    #endregion

    #region Panels
    /// <summary>
    /// Display requested panels (Form, View, Grid)
    /// </summary>
    /// <param name="panel">string</param>
    private void TogglePanels(string panel)
    {

        // Each known panel name makes exactly one of the four panels visible; an unknown name
        // changes nothing.
        switch (panel)
        {
            case "Grid":
                pnlTaskGrid.Visible = true;
                pnlTaskForm.Visible = false;
                pnlTaskView.Visible = false;
                pnlTaskHistory.Visible = false;
                break;
            case "Form":
                pnlTaskGrid.Visible = false;
                pnlTaskForm.Visible = true;
                pnlTaskView.Visible = false;
                pnlTaskHistory.Visible = false;
                break;
            case "View":
                pnlTaskView.Visible = true;
                pnlTaskGrid.Visible = false;
                pnlTaskForm.Visible = false;
                pnlTaskHistory.Visible = false;
                break;
            case "History":
                pnlTaskView.Visible = false;
                pnlTaskGrid.Visible = false;
                pnlTaskForm.Visible = false;
                pnlTaskHistory.Visible = true;
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Populate UI elements for active panel
    /// </summary>
    private void LoadPage()
    {
        try
        {
            string panel = ActivePanel;
            // Form, View and History all read the ViewState Task; View and History need it
            // non-null, and their own catch blocks handle the failure otherwise.
            switch (panel)
            {
                case "Form":
                    PopulateTaskForm(Task);
                    break;
                case "View":
                    PopulateTaskView(Task);
                    break;
                case "Grid":
                    BindGrid();
                    break;
                case "History":
                    BindHistoryGrid(Task);
                    break;
                default:
                    break;
            }
            // Visibility is switched after the data is filled, for whatever name was read at the
            // start.
            TogglePanels(panel);
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion


    #region Event Handlers
    /// <summary>
    /// Load the task emai template and send email for add/edit notification
    /// </summary>
    /// <param name="task">oTask</param>
    private void SendEmail(oTask task)
    {
        try
        {
            //-------- notify for new task created
            framework_library.oEmail m = new framework_library.oEmail();

            string Subject = String.Empty;
            string HTML = String.Empty;

            // Loads Task-type templates and uses the first whose name contains "task" in any case;
            // with none, the body and subject stay empty.
            ArrayList alTemplate = framework_business.xData.GetTypedByCriteriaSpecific(
                "recId", typeof(oTemplate),
                "templateTypeId", ((int)framework_business.pNums.TemplateType.Task).GetHashCode().ToString(),
                "",
                "pal_",
                false
            );
            foreach (oTemplate itm in alTemplate)
                if (itm.templateName.ToLower().Contains("task"))
                {
                    HTML = itm.templateContent;
                    Subject = itm.templateName;
                    break;
                }

            string project = "";
            oUser initiator = new oUser();
            oUser assignee = new oUser();
            string status ="";
            // Project name and status text come from the bound drop-downs, so they are empty if
            // the task's values are not listed.
            if (ddTaskProject.Items.FindByValue(task.projectCode.ToString()) != null)
                project = ddTaskProject.Items.FindByValue(task.projectCode.ToString()).Text;
            // The assignee and initiator are reloaded by id to get their names and email
            // addresses; a missing user leaves a blank oUser.
            ArrayList alAssignee = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oUser),
                    "recId", task.assigneeUserId.ToString(),
                    "surname",
                    "pal_",
                    true
                );
                foreach (oUser usr in alAssignee)
                { assignee = usr; break; }
            ArrayList alInitiator = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oUser),
                    "recId", task.initiatorUserId.ToString(),
                    "surname",
                    "pal_",
                    true
                );
            foreach (oUser usr in alInitiator)
            { initiator = usr; break; }
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                status = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;

            // Relative image sources in the template are made absolute with the WebAddy setting so
            // images can load outside the site; the placeholders are then replaced.
            HTML = HTML.Replace("src=\"/images", "src=\"" + System.Configuration.ConfigurationManager.AppSettings["WebAddy"] + "/images");
            HTML = HTML.Replace("{WebAddress}", System.Configuration.ConfigurationManager.AppSettings["WebAddy"]);
            HTML = HTML.Replace("{TaskNumber}", task.taskNumber);
            HTML = HTML.Replace("{Project}", project);
            HTML = HTML.Replace("{Subject}", task.name);
            HTML = HTML.Replace("{Initiator}", initiator.name);
            HTML = HTML.Replace("{Assignee}", assignee.name);
            HTML = HTML.Replace("{Status}", status);

            // The initiator comes first and the assignee is joined with ";": initiator empty and
            // assignee "b" gives "b", both set gives "a;b", and the same person in both roles is
            // listed twice.
            string toAddress = initiator.email;
            if (toAddress == "")
                toAddress = assignee.email;
            else if (assignee.email != "")
                toAddress += ";" + assignee.email;
            if (toAddress == "")
                throw new Exception("To address cannot be blank.");
            m.fromAddress = System.Configuration.ConfigurationManager.AppSettings["from"];
            m.toAddress = toAddress;
            m.Body = HTML;
            // The subject setting's {content} placeholder is replaced with the chosen template's
            // name.
            m.Subject = System.Configuration.ConfigurationManager.AppSettings["subject"].Replace("{content}", Subject);
            framework_library.communication.SendAnEmail(m);

        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
        }
    }

    /// <summary>
    /// Show overlay funcitons and data elements when viewing the task snapshot
    /// </summary>
    private void LoadTaskOverlayPopup()
    {
        // Throws rather than redirecting; both snapshot button handlers catch it and redirect to
        // the error page.
        if (Task == null)
            throw new Exception("Current task could not be determined.");
        // Loads the snapshot record the current task points to; an empty result throws below.
        ArrayList alTaskSnapshot = framework_business.xData.GetTypedByCriteriaSpecific(
            "recId", typeof(oTaskSnapshot),
            "recId", Task.taskSnapshotId.ToString(),
            "",
            "pal_",
            true
        );
        if (alTaskSnapshot == null || alTaskSnapshot.Count <= 0)
            throw new Exception("Task snapshot could not be determined.");

        oTaskSnapshot snapshot = (oTaskSnapshot)alTaskSnapshot[0];
                
        // A snapshot with a sourcePath is fetched over HTTP from that base; otherwise it is read
        // from the local upload/tasks folder.
        if (snapshot.sourcePath != "")
        {
            imgOverlay.ImageUrl = snapshot.sourcePath + "/upload/tasks/" + snapshot.fileName;
            WebClient webClient = new WebClient();
            // The image bytes are downloaded only to read the image's pixel size; the browser
            // loads the image itself through ImageUrl.
            byte[] imageBytes = webClient.DownloadData(snapshot.sourcePath + "/upload/tasks/" + snapshot.fileName);
            
            MemoryStream ms = new MemoryStream(imageBytes);
            using (System.Drawing.Image imageOverlay = System.Drawing.Image.FromStream(ms))
            {
                // The backdrop and wrapper are 20px larger than the image in each direction, and
                // the image container is its exact size: an 800x600 image gives 820x620 and
                // 800x600.
                divOverlayColour.Style.Add("Height", (imageOverlay.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (imageOverlay.Width + 20) + "px");
                divOverlayWrapper.Style.Add("Height", (imageOverlay.Height + 20) + "px");
                divOverlayWrapper.Style.Add("Width", (imageOverlay.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", (imageOverlay.Height) + "px");
                divOverlayImg.Style.Add("Width", (imageOverlay.Width) + "px");
                imgOverlay.Height = imageOverlay.Height;
                imgOverlay.Width = imageOverlay.Width;
            }
            ms.Close();
        }
        else
        {
            imgOverlay.ImageUrl = taskImagePath + snapshot.fileName;
            // Local snapshots are opened from disk through HostingEnvironment.MapPath and disposed
            // after their size is read.
            using (System.Drawing.Image imageOverlay = System.Drawing.Image.FromFile(System.Web.Hosting.HostingEnvironment.MapPath(taskImagePath) + snapshot.fileName))
            {
                divOverlayColour.Style.Add("Height", (imageOverlay.Height+20) + "px");
                divOverlayColour.Style.Add("Width", (imageOverlay.Width+20) + "px");
                divOverlayWrapper.Style.Add("Height", (imageOverlay.Height + 20) + "px");
                divOverlayWrapper.Style.Add("Width", (imageOverlay.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", (imageOverlay.Height) + "px");
                divOverlayImg.Style.Add("Width", (imageOverlay.Width) + "px");
                imgOverlay.Height = imageOverlay.Height;
                imgOverlay.Width = imageOverlay.Width;
            }
        }
        
        //Locate the other tasks placed on the canvas for the snapshot
        const int pxOffset = 85;
        int i = 0;
        // Finds every task placed on the same canvas and snapshot, the current one included, so
        // all their markers are drawn.
        ArrayList alTasks = framework_business.xData.GetTypedByCriteriaSpecific(
            "recId", typeof(oTask),
            "canvasId,taskSnapshotId", snapshot.canvasId + "," + snapshot.recId,
            "",
            "pal_",
            true
        );
        foreach (oTask t in alTasks)
        {
            int pxNudge = i * pxOffset;
            i++;
            
            string assignee = "";
            if (ddTaskAssignee.Items.FindByValue(t.assigneeUserId.ToString()) != null)
                assignee = ddTaskAssignee.Items.FindByValue(t.assigneeUserId.ToString()).Text;

            string status = "";
            if (ddTaskStatus.Items.FindByValue(t.taskStatusId.ToString()) != null)
                status = ddTaskStatus.Items.FindByValue(t.taskStatusId.ToString()).Text;

            // Marker position is the stored point moved 35px left plus the per-marker nudge, and
            // 5px up: the third task (i = 2) stored at (300, 200) is drawn at left 95, top 195.
            int posx = t.taskSnapshotPosX - 35 - pxNudge;
            int posy = t.taskSnapshotPosY - 5;

            HtmlGenericControl divTaskPoint = new HtmlGenericControl();
            divTaskPoint.ID = "divTask" + t.recId;
            // The current task's marker uses the highlighted class and the others use the gray
            // class.
            if(t.recId == Task.recId)
                divTaskPoint.Attributes.Add("class", "taskPoint task-tooltip");
            else
                divTaskPoint.Attributes.Add("class", "taskPointGray task-tooltip");
            divTaskPoint.Attributes.Add("style", "left:" + posx + "px;top:" + posy + "px");
            divTaskPoint.Attributes.Add("data-toggle", "tooltip");
            divTaskPoint.Attributes.Add("data-html", "true");
            // Tooltips render inside the overlay wrapper so they stay within the modal.
            divTaskPoint.Attributes.Add("data-container", "#" + divOverlayWrapper.ClientID);
            divTaskPoint.Attributes.Add("data-placement", "auto top");
            // The tooltip is HTML built from encoded name, assignee and status text; data-html
            // lets the tooltip render it.
            divTaskPoint.Attributes.Add("title", "<b>Subject:</b> " + HttpUtility.HtmlEncode(t.name) + "<br/><b>Assignee:</b> " + HttpUtility.HtmlEncode(assignee) + "<br/><b>Status:</b> " + HttpUtility.HtmlEncode(status));
            // Tasks without a number show "NONE" on their marker.
            divTaskPoint.InnerHtml = (t.taskNumber == "" ? "NONE" : t.taskNumber);
            divOverlayWrapper.Controls.Add(divTaskPoint);
        }
        // Opens the overlay modal in the browser after this postback completes.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myOverlayModal", "$('#modOverlay').modal();", true);
    }

    /// <summary>
    /// Applicable for ucState
    /// </summary>
    private enum ucState
    {
        /// <summary>
        /// Which host the control is running in; Undefined is the value read while ViewState holds
        /// nothing.
        /// </summary>
        Undefined = 0,
        Task = 1,
        ServiceDesk = 2
    }
    /// <summary>
    /// Stored as an int in ViewState and read as 0, Undefined, when absent, which makes Page_Load
    /// call SetUserControlState.
    /// </summary>
    public int UserControlState
    {
        get
        {
            if (ViewState["userControlState"] == null)
                return 0;
            else
                return (int)ViewState["userControlState"];
        }
        set
        {
            ViewState["userControlState"] = value;
        }
    }
    private void SetUserControlState()
    {
        // Equals is an exact, case-sensitive comparison of the page's app-relative path; every
        // other page gets the Task state.
        if (this.Page.AppRelativeVirtualPath.Equals("~/Admin_Support.aspx"))
            this.UserControlState = (int)ucState.ServiceDesk;
        else
            this.UserControlState = (int)ucState.Task;
    }
    /// <summary>
    /// Order matters: customers before projects (projects use the selected customer), category
    /// before types, users before the grid (the assignee filter preselection), and statuses and
    /// priorities before the form or view reads their names. The History panel is not filled here.
    /// </summary>
    private void PopulateTaskState(string panel)
    {
        lblTaskResult.Text = "";
        lblTaskResult.Visible = false;

        BindCustomers();
        BindTaskCategory();
        BindTaskType();
        BindFilterTaskType();
        BindProject();
        BindUser();
        BindTaskStatus();
        BindTaskPriority();
        if (panel == "Form")
            PopulateTaskForm(Task);
        else if (panel == "View")
            PopulateTaskView(Task);
        else if (panel == "Grid")
            BindGrid();

        // The projects link is shown only to an admin session whose user is flagged isSetup.
        if (framework_library.utils.verifySession("admin"))
        {
            oUser admin = (oUser)Session["admin"];
            if (admin.isSetup)
                lnkProjects.Visible = true;
            else
                lnkProjects.Visible = false;
        }
        else
            lnkProjects.Visible = false;
    }
    /// <summary>
    /// Runs the same binding and population steps as PopulateTaskState.
    /// </summary>
    private void PopulateServiceDeskState(string panel)
    {
        lblTaskResult.Text = "";
        lblTaskResult.Visible = false;

        BindCustomers();
        BindTaskCategory();
        BindTaskType();
        BindFilterTaskType();
        BindProject();
        BindUser();
        BindTaskStatus();
        BindTaskPriority();
        if (panel == "Form")
            PopulateTaskForm(Task);
        else if (panel == "View")
            PopulateTaskView(Task);
        else if (panel == "Grid")
            BindGrid();

        if (framework_library.utils.verifySession("admin"))
        {
            oUser admin = (oUser)Session["admin"];
            if (admin.isSetup)
                lnkProjects.Visible = true;
            else
                lnkProjects.Visible = false;
        }
        else
            lnkProjects.Visible = false;
    }
    /// <summary>
    /// Page event for tasking
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Without a "user" or "admin" session the request is redirected home and nothing is
            // bound.
            if (!framework_library.utils.verifySession("admin") && !framework_library.utils.verifySession("user"))
                Response.Redirect("/home", false);
            else
            {
                string panel = ActivePanel;

                // Lookups are bound only on the first request; on postbacks the drop-downs keep
                // their items through ViewState and only the active panel is refreshed by the
                // handlers.
                if (!Page.IsPostBack)
                {
                    // The host state is determined once and then kept in ViewState.
                    if (UserControlState == (int)ucState.Undefined)
                        SetUserControlState();
                    if (UserControlState == (int)ucState.Task)
                        PopulateTaskState(panel);
                    if (UserControlState == (int)ucState.ServiceDesk)
                        PopulateServiceDeskState(panel);
                }
                // Panel visibility is reapplied on every request from the ViewState panel name.
                TogglePanels(panel);
            }
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkProjects_Click(object sender, EventArgs e)
    {
        try
        {
            // Passing false lets the response finish normally instead of ending the request with
            // an abort.
            Response.Redirect("Admin_Projects.aspx", false);
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddTaskCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Keeps the type list in step with the chosen category.
        BindTaskType();
    }
    protected void btnSaveTask_Click(object sender, EventArgs e)
    {
        try
        {
            // The saving user comes from Session "user", then "admin"; without either, the save
            // stops after showing a browser alert.
            oUser user = new oUser();
            if (framework_library.utils.verifySession("user"))
                user = (oUser)Session["user"];
            else if (framework_library.utils.verifySession("admin"))
                user = (oUser)Session["admin"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No login detected. Operation aborted.');", true);
                return;
            }
            //Set up task entity and history entity
            oTask task = null;
            oTaskHistory history = null;
            // SaveFormValues reads the ViewState Task to choose between a new record and an update
            // and to build the matching history row.
            SaveFormValues(out task, out history, user);
            
            //Save/update task and history and link them together
            if (Task == null)
            {
                //New task
                task.recId = framework_business.xData.SaveTyped("recId", typeof(oTask), task, "pal_", true);
                history.taskId = task.recId;
                history.recId = framework_business.xData.SaveTyped("recId", typeof(oTaskHistory), history, "pal_", true);
            }
            else
            {
                //Update task
                task.recId = Task.recId;
                framework_business.xData.UpdateTyped("recId", task.recId.ToString(), typeof(oTask), task, "pal_", true);
                history.recId = framework_business.xData.SaveTyped("recId", typeof(oTaskHistory), history, "pal_", true);
            }
            txtTaskNumber.Text = task.taskNumber;
            lblTaskResult.Text = "The task has been saved.";
            lblTaskResult.Visible = true;
            // Storing the saved task makes later saves in this form take the update path.
            Task = task;

            //Update Files
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            BindAttachments(task.recId, divfTaskAttachments);
            divfFiles.Visible = true;

            //Notify Customer
            SendEmail(task);
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCancelTask_Click(object sender, EventArgs e)
    {
        // When routed from the overlay, the canvas id is passed through Session and the browser
        // goes back to the overlay page; otherwise the grid is shown again.
        if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
        {
            //Cancel back to page overlay
            Session["overlayCanvasId"] = CanvasId;
            Response.Redirect("/pages/overlay", false);
        }
        else
        {
            //Cancel back to task list
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            ActivePanel = "Grid";
            LoadPage();
        }
    }
    protected void btnEditTaskView_Click(object sender, EventArgs e)
    {
        try
        {
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            // Switches to the edit form for the same ViewState Task.
            ActivePanel = "Form";
            LoadPage();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCloseTaskView_Click(object sender, EventArgs e)
    {
        // Same return logic as btnCancelTask_Click: back to the overlay page when routed from it,
        // otherwise to the grid.
        if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
        {
            //Cancel back to page overlay
            Session["overlayCanvasId"] = CanvasId;
            Response.Redirect("/pages/overlay", false);
        }
        else
        {
            //Cancel back to task list
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            ActivePanel = "Grid";
            LoadPage();
        }
    }
    protected void lnkView_Click(object sender, EventArgs e)
    {
        try
        {
            // Only LinkButton senders are handled; their CommandArgument must hold the task's
            // recId.
            if (sender.GetType() == typeof(LinkButton))
            {
                int taskId = int.Parse(((LinkButton)sender).CommandArgument);
                ArrayList alTask = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oTask),
                    "recId", taskId.ToString(),
                    "", "pal_", true);
                // An unknown id leaves the list empty and indexing throws, which the catch turns
                // into an error redirect.
                oTask task = (oTask)alTask[0];
                Task = task;
                // Canvas and snapshot values are copied into ViewState so a later save from the
                // form keeps them.
                CanvasId = task.canvasId;
                SnapshotId = task.taskSnapshotId;
                SnapshotX = task.taskSnapshotPosX;
                SnapshotY = task.taskSnapshotPosY;

                ActivePanel = "View";
                LoadPage();
            }
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            // Clears the current task and its canvas and snapshot values so the form opens in
            // new-task mode and the save inserts.
            Task = null;
            CanvasId = 0;
            SnapshotId = 0;
            SnapshotX = 0;
            SnapshotY = 0;

            ActivePanel = "Form";
            LoadPage();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnTaskHistoryBack_Click(object sender, EventArgs e)
    {
        try
        {
            // Returns from the history list to the view of the same task.
            ActivePanel = "View";
            LoadPage();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnTaskLog_Click(object sender, EventArgs e)
    {
        try
        {
            // Shows the History panel, which LoadPage fills from the ViewState Task.
            ActivePanel = "History";
            LoadPage();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterAssignee_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Each grid filter change rebuilds the grid from the database with all filters
            // applied.
            BindGrid();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnfAddFile_Click(object sender, EventArgs e)
    {
        // Opens the file modal; under overlay routing it also calls the client function
        // ResetTaskModalScrollPosition.
        if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ResetTaskModalScrollPosition(); ", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ", true);
    }
    protected void btnCloseFileModal_Click(object sender, EventArgs e)
    {
        // Throws without a local catch when no task is loaded.
        if (Task == null)
            throw new Exception("Current task could not be determined.");

        //refresh attachments and notes
        BindAttachments(Task.recId, (ActivePanel == "View" ? divvTaskAttachments : divfTaskAttachments));
        BindNotes(Task.recId, (ActivePanel == "View" ? divvTaskNotes : divfTaskNotes));

        //Hide the modal
        if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModalClose", "$('#modAddFile').modal('hide');", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModalClose", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);

        // radUpload_FileUploaded sets this flag, so one email goes out per closing of the modal
        // after uploads, and the flag is then cleared.
        if (this.ViewState["AttachmentAdded"] != null && this.ViewState["AttachmentAdded"].ToString() == "SendMail")
        {
            SendEmail(Task);
            this.ViewState["AttachmentAdded"] = null;
        }

    }
    protected void radUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment att = new oAttachment();
        try
        {
            // The uploading user is required; without a session the upload is abandoned with a
            // browser alert and no file is stored.
            oUser usr = new oUser();
            if (framework_library.utils.verifySession("user"))
                usr = (oUser)Session["user"];
            else if (framework_library.utils.verifySession("admin"))
                usr = (oUser)Session["admin"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }

            if (Task == null)
                throw new Exception("Current task could not be determined.");
            //get latest history record to attach to
            ArrayList alHistory = framework_business.xData.GetTypedByCriteriaSpecific(
                "recId", typeof(oTaskHistory),
                "taskId", Task.recId.ToString(),
                "changeNum DESC",
                "pal_",
                true
            );
            if (alHistory == null || alHistory.Count <= 0)
                throw new Exception("No history records have been logged for task " + Task.recId + ".");

            int taskHistoryId = ((oTaskHistory)alHistory[0]).recId;

            //Populate attachment entity
            att.entityId = taskHistoryId;
            att.moduleId = (int)framework_library.utils.modules.Task;
            // Content types beginning with "image" are recorded as images; everything else as
            // files, which changes the folder BindAttachments links to.
            att.typeId = (e.File.ContentType.StartsWith("image") ? (int)framework_business.pNums.AttachmentType.Image : (int)framework_business.pNums.AttachmentType.File);
            // Files are grouped in a folder per task, "task/" followed by the task's recId.
            string fldr = "task/";
            fldr += Task.recId.ToString();
            att.folderName = fldr;

            int usrId = usr.recId;
            if (att.recId > 0)
            {
                att.userIdUpdated = usrId;
                att.dateUpdated = DateTime.Now;
            }
            else
            {
                att.userIdSaved = usrId;
                att.dateSaved = DateTime.Now;
            }

            // The display name is the uploaded name without extension; the stored name is the
            // history row id, an underscore, nine random characters and the original extension,
            // for example "57_" plus nine characters plus ".pdf".
            att.display = System.IO.Path.GetFileNameWithoutExtension(e.File.FileName);
            att.fileName = att.entityId + "_" + framework_library.utils.RandomString(9, true) + System.IO.Path.GetExtension(e.File.FileName);

            // image, thumb and temp folders are made sure of before writing.
            string photoDirectory = Server.MapPath("~/upload/" + att.folderName + "/image/");
            string thumbDirectory = Server.MapPath("~/upload/" + att.folderName + "/thumb/");
            string tempDirectory = Server.MapPath("~/upload/" + att.folderName + "/temp/");

            framework_library.utils.validateFolder(photoDirectory);
            framework_library.utils.validateFolder(thumbDirectory);
            framework_library.utils.validateFolder(tempDirectory);
            
            // The original file is saved in the temp folder, which is where BindAttachments links
            // plain files.
            e.File.SaveAs(tempDirectory + att.fileName);

            // The site's base address from the WebAddy setting is stored so links to the file can
            // be built from it later.
            att.sourcePath = System.Configuration.ConfigurationManager.AppSettings["WebAddy"];

            // A 400 resized copy goes to the image folder and a 383 by 264 cropped copy to the
            // thumb folder.
            framework_library.utils.ResizeImage(tempDirectory + att.fileName, photoDirectory, att.fileName, 400, true);
            framework_library.utils.ResizeCropImagePrecise(photoDirectory + att.fileName, thumbDirectory, att.fileName, 383, 264, false);

            
            if (att.recId > 0)
            {
                framework_business.xData.UpdateTyped("recId", att.recId.ToString(), typeof(oAttachment), att, "pal_", true);
                framework_library.utils.disposeSession("Attachment");
            }
            else
                att.recId = framework_business.xData.SaveTyped("recId", typeof(oAttachment), att, "pal_", true);

            // Flags that a file was added so btnCloseFileModal_Click sends one notification.
            this.ViewState["AttachmentAdded"] = "SendMail";
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnfAddNotes_Click(object sender, EventArgs e)
    {
        // Clears the note text before the modal opens; the overlay variant also resets the modal's
        // scroll position.
        txtNewNote.Text = "";

        if (framework_business.handler.GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModal", "$('#modAddNote').modal(); ResetTaskModalScrollPosition(); ", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModal", "$('#modAddNote').modal();", true);
    }
    protected void radUploadNotes_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment att = new oAttachment();
        try
        {
            if (Task == null)
                throw new Exception("Current task could not be determined.");
            oUser usr = new oUser();
            if (framework_library.utils.verifySession("user"))
                usr = (oUser)Session["user"];
            else if (framework_library.utils.verifySession("admin"))
                usr = (oUser)Session["admin"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            oNote newNote = new oNote();
            // The first file uploaded with a note creates and saves the note against the latest
            // history row and keeps it in ViewState; later files in the same dialog reuse that
            // note.
            if (this.ViewState["newNote"] == null)
            {
                // save the new note if this file is the first attachment on the notes subform.. else store locally and save with attachment
                
                //get latest history record to attach to
                ArrayList alHistory = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oTaskHistory),
                    "taskId", Task.recId.ToString(),
                    "changeNum DESC",
                    "pal_",
                    true
                );
                if (alHistory == null || alHistory.Count <= 0)
                    throw new Exception("No history records have been logged for task " + Task.recId + ".");

                int taskHistoryId = ((oTaskHistory)alHistory[0]).recId;
                
                //Populate note entity
                newNote.caption = txtNewNote.Text;
                newNote.dateSaved = DateTime.Now;
                newNote.entityId = taskHistoryId;
                newNote.isActive = true;
                newNote.moduleId = (int)framework_library.utils.modules.Task;
                // The note title is the user's name followed by the formatted current date in
                // brackets.
                newNote.title = usr.name + " (" + framework_library.utils.fixDate(DateTime.Now) + ")";
                newNote.typeId = (int)framework_business.pNums.NoteType.Task;
                newNote.userIdSaved = usr.recId;

                newNote.recId = framework_business.xData.SaveTyped("recId", typeof(oNote), newNote, "pal_", true);
                this.ViewState["newNote"] = newNote;
            }
            else
                newNote = (oNote)this.ViewState["newNote"];

            //Populate attachment entity
            att.entityId = newNote.recId;
            att.moduleId = (int)framework_library.utils.modules.Note;
            att.typeId = (e.File.ContentType.StartsWith("image") ? (int)framework_business.pNums.AttachmentType.Image : (int)framework_business.pNums.AttachmentType.File);
            // Note files use a folder per task, "note/" followed by the task's recId.
            string fldr = "note/";
            fldr += Task.recId.ToString();
            att.folderName = fldr;

            int usrId = usr.recId;
            if (att.recId > 0)
            {
                att.userIdUpdated = usrId;
                att.dateUpdated = DateTime.Now;
            }
            else
            {
                att.userIdSaved = usrId;
                att.dateSaved = DateTime.Now;
            }

            att.display = System.IO.Path.GetFileNameWithoutExtension(e.File.FileName);
            // Stored file name is the note id, an underscore, nine random characters and the
            // original extension.
            att.fileName = att.entityId + "_" + framework_library.utils.RandomString(9, true) + System.IO.Path.GetExtension(e.File.FileName);

            string photoDirectory = Server.MapPath("~/upload/" + att.folderName + "/image/");
            string thumbDirectory = Server.MapPath("~/upload/" + att.folderName + "/thumb/");
            string tempDirectory = Server.MapPath("~/upload/" + att.folderName + "/temp/");
                
            framework_library.utils.validateFolder(photoDirectory);
            framework_library.utils.validateFolder(thumbDirectory);
            framework_library.utils.validateFolder(tempDirectory);
            
            // Same storage steps as task files: original to temp, then a resized copy and a
            // cropped thumbnail.
            e.File.SaveAs(tempDirectory + att.fileName);

            framework_library.utils.ResizeImage(tempDirectory + att.fileName, photoDirectory, att.fileName, 400, true);
            framework_library.utils.ResizeCropImagePrecise(photoDirectory + att.fileName, thumbDirectory, att.fileName, 383, 264, false);
            
            if (att.recId > 0)
            {
                framework_business.xData.UpdateTyped("recId", att.recId.ToString(), typeof(oAttachment), att, "pal_", true);
                framework_library.utils.disposeSession("Attachment");
            }
            else
                att.recId = framework_business.xData.SaveTyped("recId", typeof(oAttachment), att, "pal_", true);

        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnSaveNote_Click(object sender, EventArgs e)
    {
        try
        {
            oUser user = new oUser();
            if(Task == null)
                throw new Exception("Current task could not be determined.");
            if (framework_library.utils.verifySession("user"))
                user = (oUser)Session["user"];
            else if (framework_library.utils.verifySession("admin"))
                user = (oUser)Session["admin"];
            else 
                throw new Exception("Logged on user could not be determined.");
            // With no ViewState note, no upload created one, so a text-only note is saved now
            // against the latest history row.
            if (this.ViewState["newNote"] == null)
            {
                // save the note if the user added new text to the notes subform but elected not to include attachments
                //get latest history record to attach to
                ArrayList alHistory = framework_business.xData.GetTypedByCriteriaSpecific(
                    "recId", typeof(oTaskHistory),
                    "taskId", Task.recId.ToString(),
                    "changeNum DESC",
                    "pal_",
                    true
                );
                if (alHistory == null || alHistory.Count <= 0)
                    throw new Exception("No history records have been logged for task " + Task.recId + ".");

                int taskHistoryId = ((oTaskHistory)alHistory[0]).recId;
                
                //Populate note entity
                oNote newNote = new oNote();
                newNote.caption = txtNewNote.Text;
                newNote.dateSaved = DateTime.Now;
                newNote.entityId = taskHistoryId;
                newNote.isActive = true;
                newNote.moduleId = (int)framework_library.utils.modules.Task;
                newNote.title = user.name + " (" + framework_library.utils.fixDate(DateTime.Now) + ")";
                newNote.typeId = (int)framework_business.pNums.NoteType.Task;
                newNote.userIdSaved = user.recId;
                
                newNote.recId = framework_business.xData.SaveTyped("recId", typeof(oNote), newNote, "pal_", true);
            }
            else
                this.ViewState["newNote"] = null;
            
            //refresh attachments and notes
            BindAttachments(Task.recId, (ActivePanel == "View" ? divvTaskAttachments : divfTaskAttachments));
            BindNotes(Task.recId, (ActivePanel == "View" ? divvTaskNotes : divfTaskNotes));

            //Notify Customer
            SendEmail(Task);

            //Hide the modal
            if (framework_business.handler.GetRoutedData("canvas-title") != "overlay")
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModalSave", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCancelNote_Click(object sender, EventArgs e)
    {
        // Throws without a local catch when no task is loaded; otherwise the areas are refreshed
        // because uploads may already have saved a note.
        if (Task == null)
            throw new Exception("Current task could not be determined.");

        //refresh attachments and notes
        BindAttachments(Task.recId, (ActivePanel == "View" ? divvTaskAttachments : divfTaskAttachments));
        BindNotes(Task.recId, (ActivePanel == "View" ? divvTaskNotes : divfTaskNotes));

        //Hide the modal
        if (framework_business.handler.GetRoutedData("canvas-title") != "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModalClose", "$('.modal-backdrop').remove();$('body').removeClass('modal-open');", true);

    }
    protected void ddFilterInitiator_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterCustomer_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Changing customer rebinds both project lists before the grid, since the grid query
            // uses the selected project.
            BindProject();
            BindGrid();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterProject_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterStatus_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindGrid();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnvTaskSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            // Opens the snapshot overlay from the view panel; exceptions from the popup end on the
            // error page.
            LoadTaskOverlayPopup();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnfTaskSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            // Same overlay popup, opened from the form panel.
            LoadTaskOverlayPopup();
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Add task colours to status icon
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="e">RepeaterItemEventArgs</param>
    protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // Header and footer rows have ItemIndex -1 and are skipped; only data rows are
            // coloured.
            if (e.Item.ItemIndex != -1)
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    HtmlTableCell tdStatus = (HtmlTableCell)e.Item.FindControl("tdStatus");
                    if (tdStatus != null)
                    {
                        Label lblStatus = (Label)tdStatus.FindControl("lblStatus");
                        if (lblStatus != null)
                        {
                            // The status text is upper-cased with spaces removed so it can match
                            // enum names: "In Progress" becomes "INPROGRESS", equal to InProgress
                            // upper-cased.
                            string status = lblStatus.Text.ToUpper().Replace(" ", "");
                            // Statuses matching none of the listed names keep the cell's default
                            // background.
                            if (status == framework_business.pNums.TaskStatus.Open.ToString().ToUpper() || status == framework_business.pNums.TaskStatus.InTesting.ToString().ToUpper())
                                tdStatus.BgColor = "#FC8D8D"; //Open or In Testing
                            else if (status == framework_business.pNums.TaskStatus.OnHold.ToString().ToUpper())
                                tdStatus.BgColor = "#FFFF73"; // On Hold
                            else if (status == framework_business.pNums.TaskStatus.InProgress.ToString().ToUpper())
                                tdStatus.BgColor = "#FFBC03"; // In Progress
                            else if (status == framework_business.pNums.TaskStatus.Resolved.ToString().ToUpper())
                                tdStatus.BgColor = "#8AD173"; // Resolved
                            else if (status == framework_business.pNums.TaskStatus.Closed.ToString().ToUpper())
                                tdStatus.BgColor = "#D1D1D1"; // Closed
                            else if (status == framework_business.pNums.TaskStatus.Review.ToString().ToUpper())
                                tdStatus.BgColor = "#5BC0DE"; // Review
                        }
                    }
                }
        }
        catch (Exception _exc)
        {
            framework_library.exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, _exc.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
