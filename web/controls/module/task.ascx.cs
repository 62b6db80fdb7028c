/*
 * Lists tasks in a filterable grid and lets a signed-in user view, create and edit a task, read
 * its change history, and attach files and notes to it. Four panels (Grid, Form, View, History)
 * share one control. The active panel name, the current task and its canvas and snapshot ids are
 * kept in ViewState so they survive postbacks. Page_Load binds every dropdown once; LoadPage then
 * fills the active panel and TogglePanels shows it, and each button handler sets ActivePanel
 * before calling LoadPage again. Each save writes the task plus an ADD or CHANGE history row,
 * attachments and notes hang off the newest history row, and requests routed with canvas-title
 * "overlay" return to the overlay page and run extra modal script.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Drawing;
using System.IO;
using System.Configuration;
using Telerik.Web.UI;
using framework_library;
using framework_business;

public partial class controls_module_task : System.Web.UI.UserControl
{
    /// <summary>
    /// Virtual folder for snapshot images stored on this server. When a snapshot has no source
    /// path, LoadTaskOverlayPopup uses it both as the image URL and, mapped to a disk path, to open
    /// the file and read the image size.
    /// </summary>
    private const string taskImagePath = "~/upload/tasks/";
    /// <summary>
    /// Typed shortcut that casts the request's profile object to DefaultProfile.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile => (System.Web.Profile.DefaultProfile)Context.Profile;

    /// <summary>
    /// Typed shortcut that casts the running application object to the generated global_asax class.
    /// </summary>
    protected ASP.global_asax ApplicationInstance => (ASP.global_asax)Context.ApplicationInstance;

    /// <summary>
    /// The task being viewed or edited, kept in ViewState so it survives postbacks. Null means the
    /// form is creating a new task: SaveFormValues and btnSaveTask_Click use that to choose between
    /// insert and update, and to choose an ADD or CHANGE history row. Because it lives in
    /// ViewState, oTask must be serializable.
    /// </summary>
    public oTask Task
    {
        get
        {
            if (this.ViewState["task"] == null)
            {
                return null;
            }
            return (oTask)this.ViewState["task"];
        }
        set
        {
            this.ViewState["task"] = value;
        }
    }
    /// <summary>
    /// Canvas id of the current task, 0 when unset. lnkView_Click sets it from the loaded task and
    /// btnNew_Click resets it. SaveFormValues copies it onto every saved task, and the overlay
    /// return paths put it in Session.
    /// </summary>
    public int CanvasId
    {
        get
        {
            if (this.ViewState["canvasId"] == null)
            {
                return 0;
            }
            return (int)this.ViewState["canvasId"];
        }
        set
        {
            this.ViewState["canvasId"] = value;
        }
    }
    /// <summary>
    /// Snapshot id of the current task, 0 when unset. Together with SnapshotX and SnapshotY it is
    /// copied unchanged into every save, so editing a task keeps its place on the snapshot.
    /// </summary>
    public int SnapshotId
    {
        get
        {
            if (this.ViewState["snapshotId"] == null)
            {
                return 0;
            }
            return (int)this.ViewState["snapshotId"];
        }
        set
        {
            this.ViewState["snapshotId"] = value;
        }
    }
    /// <summary>
    /// Vertical position of the task marker on its snapshot, 0 when unset. SaveFormValues writes it
    /// to taskSnapshotPosY.
    /// </summary>
    public int SnapshotY
    {
        get
        {
            if (this.ViewState["snapshotY"] == null)
            {
                return 0;
            }
            return (int)this.ViewState["snapshotY"];
        }
        set
        {
            this.ViewState["snapshotY"] = value;
        }
    }
    /// <summary>
    /// Horizontal position of the task marker on its snapshot, 0 when unset. SaveFormValues writes
    /// it to taskSnapshotPosX.
    /// </summary>
    public int SnapshotX
    {
        get
        {
            if (this.ViewState["snapshotX"] == null)
            {
                return 0;
            }
            return (int)this.ViewState["snapshotX"];
        }
        set
        {
            this.ViewState["snapshotX"] = value;
        }
    }

    /// <summary>
    /// Holds the name of the panel that is actively selected in the grid
    /// </summary>
    public string ActivePanel
    {
        // An unset value falls back to "Grid", so the first load of the control shows the task
        // list. Only the four names handled by LoadPage and TogglePanels have any effect.
        get
        {
            if (this.ViewState["activePanel"] == null)
            {
                return "Grid";
            }
            return this.ViewState["activePanel"].ToString();
        }
        set
        {
            this.ViewState["activePanel"] = value;
        }
    }
    /// <summary>
    /// Reloads the control from the ascx page using the codebehind file (ascx.cs). 
    /// This is called on the ascx page using a control method.
    /// </summary>
    public void ReloadControl()
    {
        // Refills and shows whichever panel ActivePanel names. Any failure is logged and the
        // response is redirected to /error; passing false lets the request finish instead of
        // aborting the thread.
        try
        {
            LoadPage();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the tasks list. Gets the data setup and runs a filter routine.
    ///  
    /// </summary>
    private void BindGrid()
    {
        try
        {
            // The stored procedure receives the selected customer code and project code as named
            // parameters. The remaining filters are applied in memory below.
            List<oDynamicParam> dynaparams = new List<oDynamicParam>();
            oDynamicParam param = new oDynamicParam();
            param.paramDisplayName = "CustomerCode";
            param.paramObject = ddFilterCustomer.SelectedValue;
            dynaparams.Add(param);
            param = new oDynamicParam();
            param.paramDisplayName = "ProjectCode";
            param.paramObject = ddFilterProject.SelectedValue;
            dynaparams.Add(param);

            DataTable dtTasks = xData.GetTypedTableByProc("recId", typeof(oTask), "sp_Tasks", dynaparams, "pal_", true);
            DataTable filteredTasks = new DataTable();
            // Each filter below narrows filteredTasks in turn, so the filters combine as AND. The
            // copy leaves dtTasks itself untouched.
            filteredTasks = dtTasks.Copy();
            string assignee = "";
            // Filters compare the display text of the selected item with a name column of the row,
            // not with an id. The "All" item has value "0" and switches the filter off. For
            // example, choosing an assignee keeps only the rows whose Assignee column equals that
            // item's text exactly.
            if (ddFilterAssignee.SelectedItem != null && ddFilterAssignee.SelectedItem.Value != "0")
                assignee = ddFilterAssignee.SelectedItem.Text;
            if (assignee != "")
            {
                var filteredRows = from task in filteredTasks.AsEnumerable()
                                   where task.Field<string>("Assignee") == assignee
                                   select task;

                // CopyToDataTable throws on an empty sequence, so an empty match becomes an empty
                // clone. The clone keeps the column schema the repeater binds to.
                if (filteredRows.Count() > 0)
                    filteredTasks = filteredRows.CopyToDataTable();
                else
                    filteredTasks = filteredTasks.Clone();
            }
            string initiator = "";
            if (ddFilterInitiator.SelectedItem != null && ddFilterInitiator.SelectedItem.Value != "0")
                initiator = ddFilterInitiator.SelectedItem.Text;
            if (initiator != "")
            {
                var filteredRows = from task in filteredTasks.AsEnumerable()
                                   where task.Field<string>("Initiator") == initiator
                                   select task;
                if (filteredRows.Count() > 0)
                    filteredTasks = filteredRows.CopyToDataTable();
                else
                    filteredTasks = filteredTasks.Clone();
            }
            string project = "";
            // The project already went to the stored procedure by code. This step also compares
            // the selected project's name with the Project column.
            if (ddFilterProject.SelectedItem != null && ddFilterProject.SelectedItem.Value != "0")
                project = ddFilterProject.SelectedItem.Text;
            if (project != "")
            {
                var filteredRows = from task in filteredTasks.AsEnumerable()
                                   where task.Field<string>("Project") == project
                                   select task;
                if (filteredRows.Count() > 0)
                    filteredTasks = filteredRows.CopyToDataTable();
                else
                    filteredTasks = filteredTasks.Clone();
            }
            string type = "";
            // Items in ddFilterType carry their category's enum name in front (see
            // BindFilterTaskType), while the Type column holds only the type name.
            if (ddFilterType.SelectedItem != null && ddFilterType.SelectedItem.Value != "0")
            {
                type = ddFilterType.SelectedItem.Text;
                // The first enum name the text starts with is removed, together with the following
                // space. For example, text made of a category name, a space and "Bug" leaves
                // "Bug". If no enum name matches, the full text is compared as it is.
                foreach (pNums.TaskCategory value in Enum.GetValues(typeof(pNums.TaskCategory)))
                    if (type.StartsWith(value.ToString()))
                    {
                        type = type.Replace(value.ToString() + " ", "");
                        break;
                    }
            }
            if (type != "")
            {
                var filteredRows = from task in filteredTasks.AsEnumerable()
                                   where task.Field<string>("Type") == type
                                   select task;
                if (filteredRows.Count() > 0)
                    filteredTasks = filteredRows.CopyToDataTable();
                else
                    filteredTasks = filteredTasks.Clone();
            }
            string status = "";
            if (ddFilterStatus.SelectedItem != null && ddFilterStatus.SelectedItem.Value != "0")
                status = ddFilterStatus.SelectedItem.Text;
            if (status != "")
            {
                var filteredRows = from task in filteredTasks.AsEnumerable()
                                   where task.Field<string>("Status") == status
                                   select task;
                if (filteredRows.Count() > 0)
                    filteredTasks = filteredRows.CopyToDataTable();
                else
                    filteredTasks = filteredTasks.Clone();
            }

            // An empty result still binds, so the repeater renders with no rows.
            rptTasks.DataSource = filteredTasks;
            rptTasks.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the task history for the task table.
    /// </summary>
    private void BindHistoryGrid(oTask task)
    {
        try
        {
            // Reads the activity log for the task's recId. task must be non-null: a null task
            // throws here, and the catch redirects to /error. LoadPage calls this with this.Task
            // when the History panel is active.
            List<oDynamicParam> dynaparams = new List<oDynamicParam>();
            oDynamicParam param = new oDynamicParam();
            param.paramDisplayName = "taskId";
            param.paramObject = task.recId;
            dynaparams.Add(param);

            DataTable dtTaskHistory = xData.GetTypedTableByProc("recId", typeof(oTaskHistory), "sp_TaskActivityLog", dynaparams, "pal_", true);
            rptTaskHsitory.DataSource = dtTaskHistory;
            rptTaskHsitory.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the task categories
    /// </summary> 
    private void BindTaskCategory()
    {
        try
        {
            // Loads only active categories, with no sort order. An empty result is raised as an
            // error, so the user is sent to /error rather than shown a form with no categories.
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskCategory), "isActive", "1", "", "pal_", true);
            if (dt == null || dt.Rows.Count <= 0)
                throw new Exception("No task categories found.");
            ddTaskCategory.DataSource = dt;
            ddTaskCategory.DataTextField = "taskCategory";
            ddTaskCategory.DataValueField = "recId";
            ddTaskCategory.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the form's priority dropdown with active priorities sorted by name. An empty table is
    /// treated as an error and redirects to /error. PopulateTaskForm later preselects the item
    /// valued 3 when a task has no priority.
    /// </summary>
    private void BindTaskPriority()
    {
        try
        {
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskPriority), "isActive", "1", "taskPriority", "pal_", true);
            if (dt == null || dt.Rows.Count <= 0)
                throw new Exception("No task priorities found.");
            ddTaskPriority.DataSource = dt;
            ddTaskPriority.DataTextField = "taskPriority";
            ddTaskPriority.DataValueField = "recId";
            ddTaskPriority.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the task types. Run when category selection is changed.
    /// </summary>
    private void BindTaskType()
    {
        try
        {
            // Types depend on the selected category: the criteria fields isActive and
            // taskCategoryId get the values 1 and the category id, comma-joined in the same order.
            // With no selected category, or a category value of 0, the dropdown is left as it was.
            int taskCategoryId = 0;
            if (ddTaskCategory.SelectedItem != null)
                taskCategoryId = int.Parse(ddTaskCategory.SelectedItem.Value);
            if (taskCategoryId != 0)
            {
                DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskType), "isActive,taskCategoryId", "1," + taskCategoryId, "taskType", "pal_", true);
                // For a category id of 4 with no active types, the message reads "No task types
                // found for category 4." and the user is redirected to /error.
                if (dt == null || dt.Rows.Count <= 0)
                    throw new Exception("No task types found for category " + taskCategoryId + ".");
                ddTaskType.DataSource = dt;
                ddTaskType.DataTextField = "taskType";
                ddTaskType.DataValueField = "recId";
                ddTaskType.DataBind();

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the task types for the filter control. It is bound once on load and categories prefixed to descriptions.
    /// </summary>
    private void BindFilterTaskType()
    {
        try
        {
            // Loads every active type sorted by category id and labels each one with its
            // category's enum name, so types with the same name in different categories stay apart
            // in the filter. Items are added without clearing the list first, so this must run
            // only once; Page_Load calls it only on the first load.
            ArrayList taskTypeItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskType), "isActive", "1", "taskCategoryId", "pal_", true);
            foreach (oTaskType taskType in taskTypeItems)
            {
                foreach (pNums.TaskCategory value in Enum.GetValues(typeof(pNums.TaskCategory)))
                    if (taskType.taskCategoryId == value.GetHashCode())
                    {
                        ddFilterType.Items.Add(new ListItem(value + " " + taskType.taskType, taskType.recId.ToString()));
                        break;
                    }
            }
            // "All" (value "0") is inserted after the types so it sits at the top and is selected
            // by default. BindGrid treats value "0" as no filter.
            ddFilterType.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    private void BindCustomers()
    {
        ArrayList custCollection = new ArrayList();
        try
        {
            //get setup
            oSetup setup = new oSetup();
            // Only the first setup row is used. If there is none, the default new oSetup stays in
            // place.
            foreach (oSetup item in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                setup = item;
                break;
            }
            // Loads active customers sorted by name. The dropdown value is the customer code,
            // which BindProject, BindGrid, GetNextTaskNumber and SaveFormValues read back.
            custCollection = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1", "customer", "pal_", true);
            ddFilterCustomer.DataSource = custCollection;
            ddFilterCustomer.DataTextField = "customer";
            ddFilterCustomer.DataValueField = "code";
            ddFilterCustomer.DataBind();
            // Preselects the setup's own customer. Any setup code other than EVOL-1 then disables
            // the dropdown, which fixes the filter on that customer.
            ddFilterCustomer.SelectedValue = setup.code;
            //If not Vallatro modification of customers is not allowed 
            if (setup.code != "EVOL-1")
                ddFilterCustomer.Enabled = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["profileId"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Bind the projects. Run when customer selection is changed.
    /// </summary> 
    private void BindProject()
    {
        try
        {
            // Loads the selected customer's active projects sorted by project code. It must run
            // after ddFilterCustomer has been bound and selected, which is the order used by
            // Page_Load and ddFilterCustomer_SelectedIndexChanged.
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oProject), "isActive,customerCode", "1," + ddFilterCustomer.SelectedValue, "projectCode", "pal_", true);
            //if no project exists create a default project with project management on default
            if (dt.Rows.Count == 0)
            {
                oProject project = new oProject();
                project.customerCode = ddFilterCustomer.SelectedValue;
                project.name = "Project 1";
                project.isActive = true;
                // The prefix is the first four characters when the name is longer than three
                // characters, otherwise the whole name: "Project 1" gives "Proj".
                string prefix = string.Empty;
                if (project.name.Length > 3)
                    prefix = project.name.Substring(0, 4);
                else
                    prefix = project.name;
                oProjectNumber number = new oProjectNumber();
                // The counter row is looked up by customer code and by the prefix as written, and
                // the first match is used. With no match, a fresh oProjectNumber starts the count.
                foreach (oProjectNumber item in xData.GetTypedByCriteriaSpecific("recId", typeof(oProjectNumber), "custCode,prefix", project.customerCode + "," + prefix, "prefix", "pal_", true))
                {
                    number = item;
                    break;
                }
                // The stored prefix is upper-cased and the counter moves up by one. For example, a
                // counter whose last number was 2 becomes 3 and the project code is "PROJ-3".
                number.prefix = prefix.ToUpper();
                number.lastNumberUsed += 1;
                number.custCode = project.customerCode;
                project.projectCode = number.prefix + "-" + number.lastNumberUsed;
                project.dateCreated = DateTime.Now;
                project.recId = xData.SaveTyped("recId", typeof(oProject), project, "pal_", true);
                // The counter is written only after the project insert returns a positive recId,
                // so a failed insert does not use up a number. The counter row is updated when it
                // already has a recId and inserted otherwise.
                if (project.recId > 0)
                {
                    if (number.recId > 0)
                        xData.UpdateTyped("recId", number.recId.ToString(), typeof(oProjectNumber), number, "pal_", true);
                    else
                        number.recId = xData.SaveTyped("recId", typeof(oProjectNumber), number, "pal_", true);
                    // The new project is added to the in-memory table, so both dropdowns show it
                    // without a second query. Only its code and name columns are filled.
                    DataRow dr = dt.NewRow();
                    dr["projectCode"] = project.projectCode;
                    dr["name"] = project.name;
                    dt.Rows.Add(dr);
                }
            }
            // One table feeds both the filter and the form's project dropdown; both use the
            // project code as value and the name as text.
            ddFilterProject.DataSource = dt;
            ddFilterProject.DataValueField = "projectCode";
            ddFilterProject.DataTextField = "name";
            ddFilterProject.DataBind();
            ddTaskProject.DataSource = dt;
            ddTaskProject.DataValueField = "projectCode";
            ddTaskProject.DataTextField = "name";
            ddTaskProject.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the users
    /// </summary>
    private void BindUser()
    {
        try
        {
            //get setup
            oSetup setup = new oSetup();
            foreach (oSetup item in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                setup = item;
                break;
            }
            // Reads two lists, both sorted by surname. The first holds the active support staff of
            // customer EVOL-1. The second holds the active users of the setup's own customer, with
            // the userType criterion built from CUSTOMER's number behind a ~> marker.
            DataTable dtEvolv8User = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,customerCode,userType", "1,EVOL-1," + pNums.UserType.SUPPORT_STAFF.GetHashCode(), "surname", "pal_", true);
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,customerCode,userType", "1," + setup.code + ",~>" + pNums.UserType.CUSTOMER.GetHashCode(), "surname", "pal_", true);
            // For any setup code other than EVOL-1, the support staff rows are appended so they
            // can be chosen as initiator or assignee. For EVOL-1 itself, only dt is used.
            if (setup.code != "EVOL-1")
            {
                foreach (DataRow row in dtEvolv8User.Rows)
                    dt.ImportRow(row);
            }
            if (dt == null || dt.Rows.Count <= 0)
                throw new Exception("No users found.");
            // One table feeds four dropdowns, all using the user recId as value. PopulateTaskForm,
            // PopulateTaskView and LoadTaskOverlayPopup later look up names in these lists by id.
            ddTaskInitiator.DataSource = dt;
            ddTaskInitiator.DataTextField = "name";
            ddTaskInitiator.DataValueField = "recId";
            ddTaskInitiator.DataBind();
            ddTaskAssignee.DataSource = dt;
            ddTaskAssignee.DataTextField = "name";
            ddTaskAssignee.DataValueField = "recId";
            ddTaskAssignee.DataBind();
            ddFilterAssignee.DataSource = dt;
            ddFilterAssignee.DataTextField = "name";
            ddFilterAssignee.DataValueField = "recId";
            ddFilterAssignee.DataBind();
            // "All" is inserted before the default selection is made, so it is what stays selected
            // when the signed-in user's id is not in the list.
            ddFilterAssignee.Items.Insert(0, new ListItem("All", "0"));
            //set the default selection of users to the logged on user
            oUser loggedUser = new oUser();
            // Uses the "user" session entry first and falls back to "admin". Preselecting the
            // signed-in user in the assignee filter means the first grid shows only tasks assigned
            // to that user.
            if (utils.verifySession("user"))
                loggedUser = (oUser)Session["user"];
            else
                if (utils.verifySession("admin"))
                loggedUser = (oUser)Session["admin"];
            if (ddFilterAssignee.Items.FindByValue(loggedUser.recId.ToString()) != null)
                ddFilterAssignee.Items.FindByValue(loggedUser.recId.ToString()).Selected = true;

            ddFilterInitiator.DataSource = dt;
            ddFilterInitiator.DataTextField = "name";
            ddFilterInitiator.DataValueField = "recId";
            ddFilterInitiator.DataBind();
            // The initiator filter gets its own "All" item and no default user, so it starts
            // unfiltered.
            ddFilterInitiator.Items.Insert(0, new ListItem("All", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Bind the task statuses
    /// </summary>
    private void BindTaskStatus()
    {
        try
        {
            // Loads active statuses sorted by name into both the form dropdown and the filter.
            // Only the filter gets the "All" item with value "0".
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTaskStatus), "isActive", "1", "taskStatus", "pal_", true);
            if (dt == null || dt.Rows.Count <= 0)
                throw new Exception("No task statuses found.");
            ddTaskStatus.DataSource = dt;
            ddTaskStatus.DataTextField = "taskStatus";
            ddTaskStatus.DataValueField = "recId";
            ddTaskStatus.DataBind();

            ddFilterStatus.DataSource = dt;
            ddFilterStatus.DataTextField = "taskStatus";
            ddFilterStatus.DataValueField = "recId";
            ddFilterStatus.DataBind();
            ddFilterStatus.Items.Insert(0, new ListItem("All", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Gets the file type image.
    /// </summary>
    /// <returns>The file type image.</returns>
    /// <param name="fileLocation">File location.</param>
    private string GetFileTypeImage(string fileLocation)
    {
        // Fallback icon, returned for remote locations and when no associated icon is found.
        string image = "/images/doc.png";
        try
        {
            string path = string.Empty;
            // Any location containing "http" anywhere counts as remote and gets the fallback icon.
            if (fileLocation.Contains("http"))
                return image; // an address: the document icon, as on .NET (Mono's ExtractAssociatedIcon throws for it)
            else
                path = Server.MapPath("~" + fileLocation);

            // For a local file, the location is prefixed with "~" and mapped to a disk path, and
            // the icon associated with that file type is extracted. For example,
            // "/upload/task/7/temp/42_ab.pdf" is mapped under the application root.
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
            if (icon != null)
            {
                System.Drawing.Image img = icon.ToBitmap();
                Byte[] picture = new Byte[0];
                using (MemoryStream ms = new MemoryStream())
                {
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // MemoryStream.ToArray still returns the written bytes after Close, so closing
                    // the stream first loses nothing.
                    ms.Close();
                    picture = ms.ToArray();
                }
                // The PNG bytes become a base64 data URI, so the icon is inlined in the img src
                // and needs no separate request.
                String photo = Convert.ToBase64String(picture);
                string imageSrc = string.Format("data:image/png;base64,{0}", photo);
                return imageSrc;
            }
            return image;
        }
        catch (Exception ex)
        {
            // Any failure, including a missing file, is rethrown with a prefixed message. The
            // caller's own catch logs it and redirects to /error.
            throw new Exception("Icon conversion to image failed. " + ex.Message);
        }
    }
    /// <summary>
    /// Binds the images to the control passes in
    /// </summary>
    /// <param name="taskId">Task identifier.</param>
    /// <param name="parentControl">Parent control.</param> 
    private void BindAttachments(int taskId, HtmlGenericControl parentControl)
    {

        try
        {
            //get setup
            oSetup setup = new oSetup();
            foreach (oSetup item in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                setup = item;
                break;
            }
            // The user list is built only to turn userIdSaved into a name. It follows the same
            // two-source rule as BindUser: support staff are added for setups other than EVOL-1.
            ArrayList users = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,customerCode,userType", "1," + setup.code + ",~>" + pNums.UserType.CUSTOMER.GetHashCode(), "surname", "pal_", true);
            ArrayList evol8Users;
            if (setup.code != "EVOL-1")
            {
                evol8Users = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive, customerCode, userType", "1,EVOL-1," + pNums.UserType.SUPPORT_STAFF.GetHashCode(), "surname", "pal_", true);
                foreach (oUser user in evol8Users)
                    users.Add(user);
            }

            StringBuilder topHtml = new StringBuilder();
            bool first = true;

            // History rows are read newest first by recId, and each row's attachments newest first
            // by dateSaved, using module id 19 with the history recId as entity. Files attached
            // under older history rows therefore appear after those of newer rows.
            foreach (oTaskHistory item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", taskId.ToString(), "recId DESC", "pal_", true))
            {
                foreach (oAttachment attach in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", (19 + "," + item.recId.ToString()), "dateSaved DESC", "pal_", true))
                {
                    string fileLocation = "";
                    // Files with typeId 2 are linked from the temp folder and all others from the
                    // image folder. These are the folders radUpload_FileUploaded writes to.
                    if (attach.typeId == 2)
                        fileLocation = attach.sourcePath + "/upload/" + attach.folderName + "/temp/" + attach.fileName;
                    else
                        fileLocation = attach.sourcePath + "/upload/" + attach.folderName + "/image/" + attach.fileName;

                    string userName = "";
                    // If the uploader is not in the user list, the name stays blank.
                    foreach (oUser user in users)
                    {
                        if (user.recId == attach.userIdSaved)
                        {
                            userName = user.name;
                            break;
                        }
                    }

                    // Builds the trailing text "(name - date)", preceded by two non-breaking
                    // spaces; the date comes from utils.fixDate.
                    string postString = "&nbsp;&nbsp;(" + userName + " - " + utils.fixDate(attach.dateSaved) + ")";
                    // Only the display text is HTML-encoded. GetFileTypeImage runs once per
                    // attachment, and its exceptions land in this method's catch.
                    string fileHTML = "<img height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(fileLocation) + "\" />&nbsp;&nbsp;<a target='_blank' href='" + fileLocation + "'>" + HttpUtility.HtmlEncode(attach.display) + "</a>" + postString + "<br/>";
                    // Only the first entry gets a leading line break, which separates the list
                    // from the content above it.
                    if (first)
                    {
                        topHtml.AppendLine("<div><br/>" + fileHTML + "</div>");
                        first = false;
                    }
                    else
                        topHtml.AppendLine("<div>" + fileHTML + "</div>");
                }
            }
            // The container's whole content is replaced, so repeated calls do not duplicate
            // entries. With no attachments the container ends up empty.
            parentControl.InnerHtml = topHtml.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the notes to the parent control passes in
    /// </summary>
    /// <param name="taskId">Task identifier.</param>
    /// <param name="parentControl">Parent control.</param>
    private void BindNotes(int taskId, HtmlGenericControl parentControl)
    {
        try
        {
            // Cleared first, so the early return below leaves an empty container rather than notes
            // from an earlier bind.
            parentControl.InnerHtml = "";
            //Get all notes
            ArrayList aryNotes = new ArrayList();
            // Collects the notes of every history row of the task (module id 19, history recId as
            // entity), so the list covers all edits. They are then sorted together.
            foreach (oTaskHistory history in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", taskId.ToString(), "", "pal_", true))
            {
                foreach (oNote note in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId", (19 + "," + history.recId.ToString()), "", "pal_", true))
                    aryNotes.Add(note);
            }

            if (aryNotes == null || aryNotes.Count <= 0)
                return;

            // Newest note first, ordered by dateSaved.
            var sortedNotes = from n in aryNotes.OfType<oNote>() orderby n.dateSaved descending select n;
            StringBuilder sbHTML = new StringBuilder();
            bool first = true;

            foreach (oNote note in sortedNotes.ToArray())
            {
                // Each note is a panel whose header link toggles a collapsible body. The body's id
                // is "tog" plus the note recId (for example tog15), and the link's href and
                // aria-controls point to that id.
                sbHTML.Append("<div style=\"margin-bottom:5px\" class=\"panel panel-success\" runat=\"server\" id=\"divfNote" + note.recId + "\" > ");
                sbHTML.AppendLine("<div style=\"padding:0px 0px 0px 5px\" class=\"panel-heading\">");
                sbHTML.AppendLine(note.title);
                sbHTML.AppendLine("<a role=\"button\" data-toggle=\"collapse\" class=\"pull-right\" data-parent=\"#accordion\" ");
                sbHTML.AppendLine(" href=\"#tog" + note.recId + "\" aria-expanded=\"true\" aria-controls=\"tog" + note.recId + "\">");
                sbHTML.AppendLine("<span class=\"glyphicon glyphicon-resize-vertical\" aria-hidden=\"true\"></span>");
                sbHTML.AppendLine("</a>");
                sbHTML.AppendLine("</div>");
                // Only the newest note starts expanded (class "collapse in"); the rest start
                // collapsed.
                if (first)
                {
                    sbHTML.AppendLine("<div id=\"tog" + note.recId + "\" class=\"panel-collapse collapse in\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");
                    first = false;
                }
                else
                    sbHTML.AppendLine("<div id=\"tog" + note.recId + "\" class=\"panel-collapse collapse\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");
                sbHTML.AppendLine("<div class=\"panel-body\">");
                sbHTML.AppendLine("<div class=\"row\">");
                sbHTML.AppendLine("<div class=\"col-md-12\">");
                sbHTML.AppendLine("<div class=\"form-horizontal\">");
                sbHTML.AppendLine("<div class=\"row\">");
                sbHTML.AppendLine("<div style=\"padding:0px 0px 0px 10px\">" + HttpUtility.HtmlEncode(note.caption) + "</div>");
                bool first2 = true;
                // A note's files use module id 17 with the note recId as entity, the same keys
                // radUploadNotes_FileUploaded saves them with. The temp or image folder is chosen
                // by typeId, as in BindAttachments.
                foreach (oAttachment attach in xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", (17 + "," + note.recId.ToString()), "", "pal_", true))
                {
                    // A single line break separates the caption from the first file.
                    if (first2)
                    {
                        sbHTML.AppendLine("<br/>");
                        first2 = false;
                    }
                    string fileLocation = "";
                    if (attach.typeId == 2)
                        fileLocation = attach.sourcePath + "/upload/" + attach.folderName + "/temp/" + attach.fileName;
                    else
                        fileLocation = attach.sourcePath + "/upload/" + attach.folderName + "/image/" + attach.fileName;
                    string fileHTML = "<img height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(fileLocation) + "\" />&nbsp;&nbsp;<a target='_blank' href='" + fileLocation + "'>" + HttpUtility.HtmlEncode(attach.display) + "</a><br/>";
                    sbHTML.Append("<div style=\"padding:0px 0px 0px 10px\">" + fileHTML + "</div>");
                }
                // These seven closing tags match the panel, collapse body, panel-body, two rows,
                // column and form-horizontal divs opened above. Adding or removing a wrapper means
                // changing this count.
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
                sbHTML.AppendLine("</div>");
            }
            parentControl.InnerHtml = sbHTML.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Reserves the next task number for a prefix within the selected customer and form project,
    /// saves the incremented counter, and returns "prefix-number". For example, prefix "Acm-Pro"
    /// with a counter at 4 returns "Acm-Pro-5" and stores 5.
    /// </summary>
    private string GetNextTaskNumber(string prefix)
    {
        string nextNum = "";
        try
        {
            oTaskNumber taskNumber = new oTaskNumber();
            // The counter row is keyed on customer code, form project code and prefix, and the
            // first match is used. With no match, a fresh oTaskNumber starts the count.
            foreach (oTaskNumber item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskNumber), "custCode,projCode,prefix", ddFilterCustomer.SelectedValue + "," + ddTaskProject.SelectedValue + "," + prefix, "prefix", "pal_", true))
            {
                taskNumber = item;
                break;
            }
            // The stored prefix is upper-cased, while the returned number keeps the prefix as it
            // was passed.
            taskNumber.prefix = prefix.ToUpper();
            taskNumber.lastNumberUsed += 1;
            taskNumber.custCode = ddFilterCustomer.SelectedValue;
            taskNumber.projCode = ddTaskProject.SelectedValue;
            nextNum = prefix + "-" + taskNumber.lastNumberUsed;
            // The counter is written before the task itself is saved, so a task save that fails
            // afterwards has still used up this number.
            if (taskNumber.recId > 0)
                xData.UpdateTyped("recId", taskNumber.recId.ToString(), typeof(oTaskNumber), taskNumber, "pal_", true);
            else
                taskNumber.recId = xData.SaveTyped("recId", typeof(oTaskNumber), taskNumber, "pal_", true);
            return nextNum;
        }
        catch (Exception ex)
        {
            // On failure, the redirect to /error is queued and nextNum is returned. It is empty
            // unless the failure happened during the counter write, so the caller carries on
            // either way.
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
            return nextNum;
        }
    }
    /// <summary>
    /// Populates the task form with the param passed in and runs the associated binding routines.
    /// If the param is null then loads default settings or if overlay settings - adds flow fields
    /// </summary>
    /// <param name="task">Task.</param>
    private void PopulateTaskForm(oTask task)
    {
        try
        {
            // Both containers are emptied first, so no attachments or notes from a previously
            // shown task remain.
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            divfTaskNotes.Controls.Clear();
            divfTaskNotes.InnerHtml = "";
            if (task == null)
            {
                //It is a new one so nothing in divs to start and form will be up till save
                divfLogCanvas.Visible = false;
                // For a new task, the file, note and canvas-log sections are hidden: attachments
                // and notes need a saved task with a history row to hang off.
                divfFiles.Visible = false;
                divfNotes.Visible = false;
                oUser loggedUser = new oUser();
                // Uses the "user" session entry first and falls back to "admin"; that user is
                // preselected as both initiator and assignee when present in the lists.
                if (utils.verifySession("user"))
                    loggedUser = (oUser)Session["user"];
                else
                    if (utils.verifySession("admin"))
                    loggedUser = (oUser)Session["admin"];
                ddTaskInitiator.ClearSelection();
                if (ddTaskInitiator.Items.FindByValue(loggedUser.recId.ToString()) != null)
                    ddTaskInitiator.Items.FindByValue(loggedUser.recId.ToString()).Selected = true;
                ddTaskAssignee.ClearSelection();
                if (ddTaskAssignee.Items.FindByValue(loggedUser.recId.ToString()) != null)
                    ddTaskAssignee.Items.FindByValue(loggedUser.recId.ToString()).Selected = true;
                // The date is written as dd/MM/yyyy, the text SaveFormValues parses back with
                // utils.formatStringToDate.
                txtTaskCreatedDate.Text = DateTime.Now.ToString("dd/MM/yyyy");
                ddTaskCategory.ClearSelection();
                // The category item valued 1 is selected before BindTaskType runs, because the
                // type list depends on the selected category. Type and status are then preselected
                // to value 1 and priority to value 3 when those items exist.
                if (ddTaskCategory.Items.FindByValue(1.ToString()) != null)
                    ddTaskCategory.Items.FindByValue(1.ToString()).Selected = true;
                BindTaskType();
                ddTaskType.ClearSelection();
                if (ddTaskType.Items.FindByValue(1.ToString()) != null)
                    ddTaskType.Items.FindByValue(1.ToString()).Selected = true;
                txtTaskName.Text = "";
                txtTaskUpdatedDate.Text = "";
                ddTaskStatus.ClearSelection();
                if (ddTaskStatus.Items.FindByValue(1.ToString()) != null)
                    ddTaskStatus.Items.FindByValue(1.ToString()).Selected = true;
                txtTaskDueDate.Text = "";
                txtTaskDescription.Text = "";
                txtTaskNumber.Text = "";
                ddTaskPriority.ClearSelection();
                if (ddTaskPriority.Items.FindByValue(3.ToString()) != null)
                    ddTaskPriority.Items.FindByValue(3.ToString()).Selected = true;
                // A new task does not show the created and updated date fields.
                divDates.Visible = false;
            }
            else
            {
                divfFiles.Visible = true;
                divfNotes.Visible = true;
                //This function opens from the gantt/canvas overlay showing flows and tasks and its callback needs js to run afterwards
                //Hide the snapshot since it is not on the page and the overlay redirects back to this page if called to be used
                if (handler.GetRoutedData("canvas-title") == "overlay")
                {
                    divfLogCanvas.Visible = true;
                    divfTaskSnapshot.Visible = false;
                }
                else
                {
                    // The snapshot button appears only when both the canvas id and the snapshot id
                    // are nonzero.
                    if (task.canvasId == 0 || task.taskSnapshotId == 0)
                    {
                        //This is a normal task nothing was logged on the canvas or a snapshot taken so a task log button only displayed
                        divfLogCanvas.Visible = true;
                        divfTaskSnapshot.Visible = false;
                    }
                    else
                    {
                        //The task was logged on a canvas with a snapshot
                        //The snapshot button calls the designated overlay function
                        //so both buttons are displayed on the form
                        divfLogCanvas.Visible = true;
                        divfTaskSnapshot.Visible = true;
                    }
                }

                ddTaskCategory.ClearSelection();
                // The type list is reloaded only when the task's category exists in the dropdown.
                // Otherwise ddTaskType keeps the types of whatever category was bound before.
                if (ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()) != null)
                {
                    ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()).Selected = true;
                    BindTaskType();
                }
                ddTaskType.ClearSelection();
                if (ddTaskType.Items.FindByValue(task.taskTypeId.ToString()) != null)
                    ddTaskType.Items.FindByValue(task.taskTypeId.ToString()).Selected = true;
                txtTaskName.Text = task.name;
                // The project is set from the task and then locked, so editing keeps the task in
                // its project. Setting SelectedValue to a code not in the list throws, and the
                // catch below redirects.
                ddTaskProject.SelectedValue = task.projectCode;
                ddTaskProject.Enabled = false;
                txtTaskCreatedDate.Text = task.createdDate.ToString("dd/MM/yyyy");
                // A year of 1900 means no update date, so the text box keeps its earlier content.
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
                // A due date whose year is 1900 or 1 (the DateTime default) counts as unset and
                // leaves the text box empty.
                if (task.dueDate.Year != 1900 && task.dueDate.Year != 1)
                    txtTaskDueDate.Text = task.dueDate.ToString("dd/MM/yyyy");
                else
                    txtTaskDueDate.Text = "";
                txtTaskDescription.Text = task.description;
                txtTaskNumber.Text = task.taskNumber;
                ddTaskPriority.ClearSelection();
                // A priority of 0 falls back to the item valued 3, the same default used for new
                // tasks.
                if (task.taskPriorityId != 0)
                {
                    if (ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()) != null)
                        ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()).Selected = true;
                }
                else
                {
                    if (ddTaskPriority.Items.FindByValue(3.ToString()) != null)
                        ddTaskPriority.Items.FindByValue(3.ToString()).Selected = true;
                }
                divDates.Visible = true;
                // Attachments and notes render into the form's own containers, not the view's.
                BindAttachments(task.recId, divfTaskAttachments);
                BindNotes(task.recId, divfTaskNotes);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Populates the task view.
    /// If there is not a snapshot or canvas id snapshot button is not displayed.
    /// </summary>
    /// <param name="task">Task.</param>
    private void PopulateTaskView(oTask task)
    {
        try
        {
            //hide it if not a snaphsot or an overaly viewing the task - overlay will not have snapshot because it is not going onr the canvas
            if (handler.GetRoutedData("canvas-title") == "overlay")
                divvTaskSnapsnot.Visible = false;
            else if (task.taskSnapshotId == 0 || task.canvasId == 0)
                divvTaskSnapsnot.Visible = false;
            else
                divvTaskSnapsnot.Visible = true;

            // Clears the form containers and shows the form's file and note sections, while the
            // attachments and notes below are written into the view containers.
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            divfTaskNotes.Controls.Clear();
            divfTaskNotes.InnerHtml = "";
            divfFiles.Visible = true;
            divfNotes.Visible = true;
            // Labels take their text from the dropdowns, so those must already be bound. Where an
            // id is not found, the label keeps its previous text. The type is looked up among the
            // items BindTaskType loaded for the category selected in ddTaskCategory.
            if (ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()) != null)
                lblvTaskCategory.Text = ddTaskCategory.Items.FindByValue(task.taskCategoryId.ToString()).Text;
            if (ddTaskType.Items.FindByValue(task.taskTypeId.ToString()) != null)
                lblvTaskType.Text = ddTaskType.Items.FindByValue(task.taskTypeId.ToString()).Text;
            // Name and description are HTML-encoded because they are typed in by users.
            lblvTaskName.Text = HttpUtility.HtmlEncode(task.name);
            if (ddTaskProject.Items.FindByValue(task.projectCode.ToString()) != null)
                lblvTaskProject.Text = ddTaskProject.Items.FindByValue(task.projectCode.ToString()).Text;
            lblvTaskCreatedDate.Text = task.createdDate.ToString("dd/MM/yyyy");
            if (task.updatedDate.Year != 1900)
                lblvTaskUpdatedDate.Text = task.updatedDate.ToString("dd/MM/yyyy");
            if (ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()) != null)
                lblvTaskInitiator.Text = ddTaskInitiator.Items.FindByValue(task.initiatorUserId.ToString()).Text;
            if (ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                lblvTaskAssignee.Text = ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Text;
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                lblvTaskStatus.Text = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            if (task.dueDate.Year != 1900 && task.dueDate.Year != 1)
                lblvTaskDueDate.Text = task.dueDate.ToString("dd/MM/yyyy");
            else
                lblvTaskDueDate.Text = "";
            lblvTaskDescription.Text = HttpUtility.HtmlEncode(task.description);
            lblvTaskNumber.Text = task.taskNumber;
            if (ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()) != null)
                lblvTaskPriority.Text = ddTaskPriority.Items.FindByValue(task.taskPriorityId.ToString()).Text;
            BindAttachments(task.recId, divvTaskAttachments);
            BindNotes(task.recId, divvTaskNotes);
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves the form values.
    /// waas out because the routine is called from two save points
    /// </summary>
    /// <param name="task">Task.</param>
    /// <param name="history">History.</param>
    private void SaveFormValues(out oTask task, out oTaskHistory history, oUser usr)
    {
        // The out parameters are assigned at the start, so they have values even when a later step
        // throws.
        task = new oTask();
        history = new oTaskHistory();
        try
        {
            task = new oTask();
            task.customerCode = ddFilterCustomer.SelectedValue;
            // Dropdown values are read with int.Parse. A dropdown with no selected item throws
            // here; the error is logged and rethrown.
            task.assigneeUserId = int.Parse(ddTaskAssignee.SelectedItem.Value);
            task.canvasId = this.CanvasId;
            // The created date is parsed from its dd/MM/yyyy text. A blank due date is left at its
            // default, which the form and view read as unset.
            task.createdDate = utils.formatStringToDate(txtTaskCreatedDate.Text);
            task.description = txtTaskDescription.Text;
            if (txtTaskDueDate.Text != "")
                task.dueDate = utils.formatStringToDate(txtTaskDueDate.Text);
            task.initiatorUserId = int.Parse(ddTaskInitiator.SelectedItem.Value);
            task.name = txtTaskName.Text;
            task.projectCode = ddTaskProject.SelectedItem.Value;
            task.taskCategoryId = int.Parse(ddTaskCategory.SelectedItem.Value);
            // Canvas, snapshot id and position come from the ViewState properties, not from the
            // form.
            task.taskSnapshotId = this.SnapshotId;
            task.taskSnapshotPosX = this.SnapshotX;
            task.taskSnapshotPosY = this.SnapshotY;
            task.taskStatusId = int.Parse(ddTaskStatus.SelectedItem.Value);
            task.taskTypeId = int.Parse(ddTaskType.SelectedItem.Value);
            // Only edits set updatedDate; a new task leaves it at its default.
            if (this.Task != null)
                task.updatedDate = DateTime.Now;
            task.taskPriorityId = int.Parse(ddTaskPriority.SelectedItem.Value);

            // An edit keeps the existing task number. Otherwise the prefix joins the first three
            // characters of the customer name and of the project name: "Acme Ltd" with "Project 1"
            // gives "Acm-Pro", and a name shorter than three characters is used whole.
            if (this.Task != null && this.Task.taskNumber != "")
                task.taskNumber = this.Task.taskNumber;
            else
            {
                string customerText = ddFilterCustomer.SelectedItem.Text;
                string projectText = ddTaskProject.SelectedItem.Text;
                string prefix = customerText.Substring(0, Math.Min(3, customerText.Length)) + "-" + projectText.Substring(0, Math.Min(3, projectText.Length));
                task.taskNumber = GetNextTaskNumber(prefix);
            }
            //save history record
            history = new oTaskHistory();
            //Add new history record
            if (this.Task == null)
            {
                // The ADD row copies the new values with changeNum 0. Its taskId stays unset
                // because the task has no recId yet; btnSaveTask_Click fills it in after inserting
                // the task.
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
                // The CHANGE row records the task as it stood before this edit (this.Task), not
                // the new form values.
                history.assigneeUserId = this.Task.assigneeUserId;
                history.canvasId = this.Task.canvasId;
                history.changeDate = DateTime.Now;
                //add change record up if there is one
                int changeNum = 1;
                // Rows come back sorted by changeNum descending, so the first row holds the
                // highest number and the next is that plus one. Existing rows 0, 1 and 2 give 3;
                // with no rows the value stays 1.
                ArrayList historyBase = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", this.Task.recId.ToString(), "changeNum DESC", "pal_", true);
                if (historyBase != null && historyBase.Count > 0)
                {
                    oTaskHistory baseHistory = (oTaskHistory)historyBase[0];
                    changeNum = baseHistory.changeNum + 1;
                }
                history.changeNum = changeNum;
                history.changeType = "CHANGE";
                history.createdDate = this.Task.createdDate;
                history.description = this.Task.description;
                history.dueDate = this.Task.dueDate;
                history.initiatorUserId = this.Task.initiatorUserId;
                history.name = this.Task.name;
                history.customerCode = this.Task.customerCode;
                history.projectCode = this.Task.projectCode;
                history.taskCategoryId = this.Task.taskCategoryId;
                history.taskId = this.Task.recId;
                history.taskSnapshotId = this.Task.taskSnapshotId;
                history.taskSnapshotPosX = this.Task.taskSnapshotPosX;
                history.taskSnapshotPosY = this.Task.taskSnapshotPosY;
                history.taskStatusId = this.Task.taskStatusId;
                history.taskTypeId = this.Task.taskTypeId;
                history.updatedDate = this.Task.updatedDate;
                history.userId = usr.recId;
                history.taskPriorityId = this.Task.taskPriorityId;
                history.taskNumber = this.Task.taskNumber;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            // The error is rethrown, so btnSaveTask_Click stops before any database write and its
            // own catch redirects.
            throw;
        }
    }
    /// <summary>
    /// Toggles the panels - Grid=Grid, Form=Form, View=View, History=History
    /// </summary> 
    private void TogglePanels(string panel)
    {
        // Exactly one panel is made visible. An unrecognised name leaves all visibility as it was.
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
        }
    }

    /// <summary>
    /// Refreshes the panel that ActivePanel names, then shows it. ReloadControl and the button
    /// handlers call this after changing ActivePanel or the current task. The History branch reads
    /// this.Task, so it needs a current task.
    /// </summary>
    private void LoadPage()
    {
        try
        {
            //see what we are showing
            string activePanel = this.ActivePanel;
            //populate or refresh what we're showing
            if (activePanel == "Form")
                PopulateTaskForm(this.Task);
            else if (activePanel == "View")
                PopulateTaskView(this.Task);
            else if (activePanel == "Grid")
                BindGrid();
            else if (activePanel == "History")
                BindHistoryGrid(this.Task);
            //then make the panel visable
            TogglePanels(activePanel);
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds a notification from an email template, fills in the task's details and sends it to
    /// the initiator and the assignee. It runs after task saves, after uploads when the file modal
    /// closes, and after note saves.
    /// </summary>
    private void SendEmail(oTask task)
    {
        try
        {
            oEmail email = new oEmail();
            string subject = string.Empty;
            string body = string.Empty;
            //first lets get the template form the db
            foreach (oTemplate template in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", pNums.TemplateType.EMAIL.GetHashCode().ToString(), "", "pal_", false))
                if (template.templateName.ToLower().Contains("task"))
                {
                    body = template.templateContent;
                    subject = template.templateName;
                    break;
                }
            string project = "";
            if (ddTaskProject.Items.FindByValue(task.projectCode.ToString()) != null)
                project = ddTaskProject.Items.FindByValue(task.projectCode.ToString()).Text;
            oUser assignee = new oUser(), initiator = new oUser();
            // Users are fetched by recId. When one is not found, the empty oUser stays, so its
            // name and email are blank.
            foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", task.assigneeUserId.ToString(), "surname", "pal_", true))
            {
                assignee = user;
                break;
            }
            foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", task.initiatorUserId.ToString(), "surname", "pal_", true))
            {
                initiator = user;
                break;
            }
            string status = "";
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                status = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            //now we have the template and data make the substitutions into the body
            body = body.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
            body = body.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);
            // Each placeholder is replaced with plain text, using the project and status display
            // names taken from the dropdowns.
            body = body.Replace("{TaskNumber}", task.taskNumber);
            body = body.Replace("{Project}", project);
            body = body.Replace("{Subject}", task.name);
            body = body.Replace("{Initiator}", initiator.name);
            body = body.Replace("{Assignee}", assignee.name);
            body = body.Replace("{Status}", status);

            //we can have multiple email to addresses separated so they are sent at the one time
            string toAddress = initiator.email;
            // The mail goes to the initiator alone, the assignee alone, or both joined with ";"
            // when both addresses are non-empty. When neither has an address, the throw below is
            // logged by the catch.
            if (toAddress == "")
                toAddress = assignee.email;
            else
                if (assignee.email != "")
                toAddress = toAddress + ";" + assignee.email;
            if (toAddress == "")
                throw new Exception("To address cannot be blank.");
            //add the recipients and send the email
            email.fromAddress = ConfigurationManager.AppSettings["from"];
            email.toAddress = toAddress;
            email.Body = body;
            // The subject comes from the "subject" app setting, with {content} replaced by the
            // template name.
            email.Subject = ConfigurationManager.AppSettings["subject"].Replace("{content}", subject);
            communication.SendAnEmail(email);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed without a redirect, so a saved task or note still
            // shows as saved when the mail cannot be sent.
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            return;
        }
    }
    /// <summary>
    /// Loads the task overlay popup. Gets the snapshot for the task (must exist) It can be a clone of a stream canvas and its picture 
    /// or a static image that can still be cloned - this is the source used to cteate a miniature of the task and 
    /// grey tasks that have been logged on the canvas at the same time using a unique number stored on the canvas when it was created.
    /// 
    ///  To set off the division we need the height offset which is creating a division wide enough to match the canvas and adding 20
    ///  so the background colour shows around the canvas image to make the snapshot appear similar to the canvas when it 
    ///  was saved. 
    ///  The image is also given dimensions.
    ///  
    ///  If it ia a clone it is downloaded with the web client to give a stream byte array which is used and if not the filename is mapped to
    ///  the application path that stores the images for the static ones.
    ///  The postion up and down within the canvas is passed in so that the rectangle can be drawn inside the workflow canvas. Because streams are
    ///  not a traditional part of the noraml task logging process and the filter on tasks does not work for streams. A separate query of tasks for 
    ///  the stream that are written to the canvas is used to determine where the greyed out rectangle tasks are. They are overlapped and non 
    ///  are greyed out 
    /// </summary> 
    private void LoadTaskOverlayPopup()
    {
        // Only the snapshot buttons call this. Its exceptions propagate to their handlers, which
        // log them and redirect.
        if (this.Task == null)
            throw new Exception("Current task could not be determined.");

        // The snapshot is looked up by recId and the first row is used.
        ArrayList snapshots = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskSnapshot), "recId", this.Task.taskSnapshotId.ToString(), "", "pal_", true);
        if (snapshots == null || snapshots.Count <= 0)
            throw new Exception("Task snapshot could not be determined.");
        oTaskSnapshot snapshot = (oTaskSnapshot)snapshots[0];

        //image file/location
        if (snapshot.sourcePath != string.Empty)
        {
            // With a source path, the image is fetched over HTTP from sourcePath plus
            // /upload/tasks/ just to read its size, and the image URL points at the same address.
            imgOverlay.ImageUrl = snapshot.sourcePath + "/upload/tasks/" + snapshot.fileName;

            System.Net.WebClient client = new System.Net.WebClient();
            Byte[] buffer = client.DownloadData(snapshot.sourcePath + "/upload/tasks/" + snapshot.fileName);
            MemoryStream ms = new MemoryStream(buffer);
            // Image.FromStream needs its stream open for as long as the image is in use, so the
            // memory stream is closed only after the using block ends.
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
            {
                //add 20 px so the background color shows around the canvas image
                divOverlayColour.Style.Add("Height", (image.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (image.Width + 20) + "px");
                divOverlayWrapper.Style.Add("Height", (image.Height + 20) + "px");
                divOverlayWrapper.Style.Add("Width", (image.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", image.Height + "px");
                divOverlayImg.Style.Add("Width", image.Width + "px");
                imgOverlay.Height = image.Height;
                imgOverlay.Width = image.Width;
            }
            ms.Close();
        }
        else
        {
            // Without a source path, the file is read from the local task image folder.
            imgOverlay.ImageUrl = taskImagePath + snapshot.fileName;
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(System.Web.Hosting.HostingEnvironment.MapPath(taskImagePath) + snapshot.fileName))
            {
                //add 20 px so the background color shows around the canvas image
                divOverlayColour.Style.Add("Height", (image.Height + 20) + "px");
                divOverlayColour.Style.Add("Width", (image.Width + 20) + "px");
                divOverlayWrapper.Style.Add("Height", (image.Height + 20) + "px");
                divOverlayWrapper.Style.Add("Width", (image.Width + 20) + "px");
                divOverlayImg.Style.Add("Height", image.Height + "px");
                divOverlayImg.Style.Add("Width", image.Width + "px");
                imgOverlay.Height = image.Height;
                imgOverlay.Width = image.Width;
            }
        }
        //go get all the other tasks this might be a stream 
        int cnt = 0;
        // Every task saved against the same canvas and snapshot gets a marker, not just the
        // current one.
        foreach (oTask task in xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "canvasId,taskSnapshotId", snapshot.canvasId + "," + snapshot.recId, "", "pal_", true))
        {
            // Each marker is shifted left by 85px more than the one before. For example, the third
            // task (cnt 2) at x 300, y 100 gets offX 170, left 95px and top 95px.
            int offX = cnt * 85;
            cnt++;
            string assignee = "";
            if (ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()) != null)
                assignee = ddTaskAssignee.Items.FindByValue(task.assigneeUserId.ToString()).Text;
            string status = "";
            if (ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()) != null)
                status = ddTaskStatus.Items.FindByValue(task.taskStatusId.ToString()).Text;
            int posX = task.taskSnapshotPosX - 35 - offX;
            int posY = task.taskSnapshotPosY - 5;
            //set up new div and css for it
            HtmlGenericControl divfControl = new HtmlGenericControl();
            divfControl.ID = "divTask" + task.recId;
            // The current task uses the taskPoint class; the others get the grey taskPointGray
            // class.
            if (task.recId == this.Task.recId)
                divfControl.Attributes.Add("class", "taskPoint task-tooltip");
            else
                divfControl.Attributes.Add("class", "taskPointGray task-tooltip");
            divfControl.Attributes.Add("style", "left:" + posX + "px;top:" + posY + "px");
            divfControl.Attributes.Add("data-toggle", "tooltip");
            divfControl.Attributes.Add("data-html", "true");
            // Tooltips render inside the overlay wrapper, so they stay within the modal.
            divfControl.Attributes.Add("data-container", "#" + divOverlayWrapper.ClientID);
            divfControl.Attributes.Add("data-placement", "auto top");
            // data-html is true, so the title is read as markup; the user-entered parts are
            // HTML-encoded.
            divfControl.Attributes.Add("title", "<b>Subject:</b> " + HttpUtility.HtmlEncode(task.name) + "<br/>"
                + "<b>Assignee:</b> " + HttpUtility.HtmlEncode(assignee) + "<br/>"
                + "<b>Status:</b> " + HttpUtility.HtmlEncode(status));
            // A task with no number shows "NONE".
            divfControl.InnerHtml = (task.taskNumber == "" ? "NONE" : task.taskNumber);
            divOverlayWrapper.Controls.Add(divfControl);
        }
        // Registered as a startup script so the modal opens after the page has loaded.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myOverlayModal", "$('#modOverlay').modal();", true);
    }
    protected void Page_Load(object sender, System.EventArgs e)
    {
        try
        {
            // With neither an "admin" nor a "user" session entry, the request is redirected to
            // /home and nothing is bound.
            if (!utils.verifySession("admin") && !utils.verifySession("user"))
                Response.Redirect("/home", false);
            else
            {
                //see what panel we are working with
                string activePanel = this.ActivePanel;
                if (!IsPostBack)
                {
                    // Dropdowns are bound only on the first load; postbacks keep their items and
                    // selections from ViewState.
                    lblTaskResult.Text = "";
                    lblTaskResult.Visible = false;
                    //reset dropdown lists
                    BindCustomers();
                    // Categories must be bound before BindTaskType, and customers before
                    // BindProject. Users, statuses and priorities must be bound before the panel
                    // is populated, because PopulateTaskForm and PopulateTaskView select and read
                    // those dropdowns.
                    BindTaskCategory();
                    BindTaskType();
                    BindFilterTaskType();
                    BindProject();
                    BindUser();
                    BindTaskStatus();
                    BindTaskPriority();
                    //populate or refresh what we're showing
                    if (activePanel == "Form")
                        PopulateTaskForm(this.Task);
                    else if (activePanel == "View")
                        PopulateTaskView(this.Task);
                    else if (activePanel == "Grid")
                        BindGrid();
                    // The projects link is shown only to an admin session whose user has isSetup
                    // set.
                    if (utils.verifySession("admin"))
                    {
                        oUser usr = (oUser)Session["admin"];
                        if (usr.isSetup)
                            lnkProjects.Visible = true;
                        else
                            lnkProjects.Visible = false;
                    }
                    else
                        lnkProjects.Visible = false;
                }
                //set the panels visability
                TogglePanels(activePanel);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkProjects_Click(object sender, EventArgs e)
    {
        try
        {
            // Passing false keeps the request from being aborted with a thread abort.
            Response.Redirect("Admin_Projects.aspx", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Reloads the task types when the category has changed - postback.
    /// </summary> 
    protected void ddTaskCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Reloads the types for the newly chosen category, which replaces the old type selection.
        BindTaskType();
    }
    /// <summary>
    /// Saves the task. This can happen if it is routed from the canvas overlay logging or the general task menu. 
    /// A notification mail is sent for saves and changes.
    /// </summary>
    protected void btnSaveTask_Click(object sender, EventArgs e)
    {
        try
        {
            //validate if nulls anywhere in session
            oUser usr = new oUser();
            // Uses the "user" session entry first and falls back to "admin". With neither, an
            // alert is shown and nothing is saved.
            if (utils.verifySession("user"))
                usr = (oUser)Session["user"];
            else
                if (utils.verifySession("admin"))
                usr = (oUser)Session["admin"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No login detected. Operation aborted.');", true);
                return;
            }
            oTask task = null;
            oTaskHistory thistory = null;
            // Reads the form and, for a task with no number yet, reserves the next task number.
            SaveFormValues(out task, out thistory, usr);
            //save task
            if (this.Task == null)
            {
                // The task is inserted first so its new recId can become the ADD history row's
                // taskId.
                task.recId = xData.SaveTyped("recId", typeof(oTask), task, "pal_", true);
                thistory.taskId = task.recId;
                thistory.recId = xData.SaveTyped("recId", typeof(oTaskHistory), thistory, "pal_", true);
            }
            else
            {
                // An edit updates the existing record by its recId and inserts a new CHANGE
                // history row.
                task.recId = this.Task.recId;
                xData.UpdateTyped("recId", task.recId.ToString(), typeof(oTask), task, "pal_", true);
                thistory.recId = xData.SaveTyped("recId", typeof(oTaskHistory), thistory, "pal_", true);
            }
            txtTaskNumber.Text = task.taskNumber;
            lblTaskResult.Text = "The task has been saved.";
            lblTaskResult.Visible = true;
            // The saved task becomes the current task, so a second save from the same form updates
            // rather than inserts, and uploads now have a task to attach to.
            this.Task = task;
            divfTaskAttachments.Controls.Clear();
            divfTaskAttachments.InnerHtml = "";
            BindAttachments(task.recId, divfTaskAttachments);
            divfFiles.Visible = true;
            // The mail goes out last; its failures are swallowed inside SendEmail and do not undo
            // the saved message.
            SendEmail(task);
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Cancels the task. This can happen if it is routed from the canvas overlay logging or the general task menu. Routes to the correct panel
    /// </summary> 
    protected void btnCancelTask_Click(object sender, EventArgs e)
    {
        // On the overlay route, the canvas id and a reload marker are put in Session before
        // redirecting to /pages/overlay. Otherwise the task list is shown again.
        if (handler.GetRoutedData("canvas-title") == "overlay")
        {
            //set up session to save the canvasId from the overlay to allow the return to the overlay to go back to the correct canvas as there could be many at different workflow steps
            Session["overlayCanvasId"] = this.CanvasId;
            Session["newTaskReload"] = "Yes";
            Response.Redirect("/pages/overlay", false);
        }
        else
        {
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            this.ActivePanel = "Grid";
            LoadPage();
        }
    }
    /// <summary>
    /// This gets routed from the task editing when the button is cpressed whilst viewing a task. Routes to the correct panel
    /// </summary> 
    protected void btnEditTaskView_Click(object sender, EventArgs e)
    {
        try
        {
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            // Switches to the form with the same current task, so PopulateTaskForm fills it for
            // editing.
            this.ActivePanel = "Form";
            LoadPage();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// This gets routed back to the task grid of u taking you back to the Grid panel
    /// If it is the custom task logging print you are routed back to that canvas.
    /// </summary> 
    protected void btnCloseTaskView_Click(object sender, EventArgs e)
    {
        // Like cancel, but the overlay route stores only the canvas id, without the reload marker.
        if (handler.GetRoutedData("canvas-title") == "overlay")
        {
            //set up session to save the canvasId from the overlay to allow the return to the overlay to go back to the correct canvas as there could be many at different workflow steps
            Session["overlayCanvasId"] = this.CanvasId;
            Response.Redirect("/pages/overlay", false);
        }
        else
        {
            lblTaskResult.Text = "";
            lblTaskResult.Visible = false;
            this.ActivePanel = "Grid";
            LoadPage();
        }
    }
    /// <summary>
    /// This gets routed to the view panel when the link button is pressed on the Grid.
    /// The points are saved but currently only used for custom task logging overlayed on the canvase
    /// </summary> 
    protected void lnkView_Click(object sender, EventArgs e)
    {
        try
        {
            // CommandArgument carries the task's recId.
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                int taskId = int.Parse(((LinkButton)sender).CommandArgument);
                ArrayList tasks = xData.GetTypedByCriteriaSpecific("recId", typeof(oTask), "recId", taskId.ToString(), "", "pal_", true);
                // The first row is used. An id that is no longer found makes the indexer throw,
                // and the catch redirects.
                oTask task = (oTask)tasks[0];
                this.Task = task;
                // Canvas and snapshot values are copied into ViewState, so a later save writes
                // them back unchanged.
                this.CanvasId = task.canvasId;
                this.SnapshotId = task.taskSnapshotId;
                this.SnapshotX = task.taskSnapshotPosX;
                this.SnapshotY = task.taskSnapshotPosY;
                this.ActivePanel = "View";
                LoadPage();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnNew_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Clears the current task and its canvas and snapshot values, so the form opens blank
            // and the next save inserts a new task.
            this.Task = null;
            this.CanvasId = 0;
            this.SnapshotId = 0;
            this.SnapshotX = 0;
            this.SnapshotY = 0;
            this.ActivePanel = "Form";
            LoadPage();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnTaskHistoryBack_Click(object sender, EventArgs e)
    {
        try
        {
            // Returns from the history list to the view of the same task.
            this.ActivePanel = "View";
            LoadPage();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnTaskLog_Click(object sender, EventArgs e)
    {
        try
        {
            // Shows the activity log of the current task through BindHistoryGrid.
            this.ActivePanel = "History";
            LoadPage();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterAssignee_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebinds the grid with every current filter, not only this one.
            BindGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Programmatically triggers the show modal routine. Fixes an overlay issue if called from the overlay form
    /// </summary> 
    protected void btnfAddFile_Click(object sender, EventArgs e)
    {
        // The overlay route also calls ResetTaskModalScrollPosition after opening the modal. Both
        // branches use the same script key.
        if (handler.GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ResetTaskModalScrollPosition(); ", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ", true);
    }
    /// <summary>
    /// Closes the file upload modal.
    /// If the attachment is added the mail should be sent - viewstate is checked and if it has been an upload nd is not cancelled it is set.
    /// </summary> 
    protected void btnCloseFileModal_Click(object sender, EventArgs e)
    {
        // There is no catch here, so a missing current task makes the exception leave the handler.
        if (this.Task == null)
            throw new Exception("Current task could not be determined.");
        // Files and notes go into the view containers when the View panel is active, and into the
        // form containers otherwise.
        BindAttachments(this.Task.recId, this.ActivePanel == "View" ? this.divvTaskAttachments : this.divfTaskAttachments);
        BindNotes(this.Task.recId, this.ActivePanel == "View" ? this.divvTaskNotes : this.divfTaskNotes);
        // The overlay route hides the modal through its own call; otherwise the backdrop and the
        // body's modal-open class are removed directly.
        if (handler.GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModalClose", "$('#modAddFile').modal('hide');", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfFileModalClose", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);
        // The flag is set by radUpload_FileUploaded. Clearing it after sending means one mail per
        // batch of uploads, and closing the modal again does not resend.
        if (this.ViewState["AttachmentAdded"] != null && this.ViewState["AttachmentAdded"].ToString() == "SendMail")
        {
            SendEmail(this.Task);
            this.ViewState["AttachmentAdded"] = null;
        }
    }
    /// <summary>
    /// Uploads the file. Images are typed 1 and other files 2; they are stored under upload/task
    /// in a folder created for the specific task id
    /// </summary>
    protected void radUpload_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        oAttachment attachment = new oAttachment();
        try
        {
            oUser usr = new oUser();
            // Uses the "user" session entry first and falls back to "admin". With neither, an
            // alert is shown and the file is not stored.
            if (utils.verifySession("user"))
                usr = (oUser)Session["user"];
            else
                if (utils.verifySession("admin"))
                usr = (oUser)Session["admin"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            if (this.Task == null)
                throw new Exception("Current task could not be determined.");
            // Rows come back sorted by changeNum descending, so the file is attached to the task's
            // newest history row.
            ArrayList aryHistory = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", this.Task.recId.ToString(), "changeNum DESC", "pal_", true);
            if (aryHistory == null || aryHistory.Count <= 0)
                throw new Exception("No history records have been logged for task " + this.Task.recId + ".");
            int historyId = ((oTaskHistory)aryHistory[0]).recId;
            //Initialize the import attachment
            attachment.entityId = historyId;
            attachment.moduleId = 19;
            // A content type starting with "image" gives typeId 1; anything else gives 2.
            attachment.typeId = e.File.ContentType.StartsWith("image") == true ? 1 : 2;
            //route image for a task attachment to the task folder
            string folder = "task/";
            folder += this.Task.recId;
            attachment.folderName = folder;
            int userId = usr.recId;
            if (attachment.recId > 0)
            {
                attachment.userIdUpdated = userId;
                attachment.dateUpdated = System.DateTime.Now;
            }
            else
            {
                attachment.userIdSaved = userId;
                attachment.dateSaved = System.DateTime.Now;
            }
            //get display image name - but remove file extension
            attachment.display = e.File.FileName.Remove(e.File.FileName.LastIndexOf("."));
            //Randomise a file name using the entity id and store the original as display
            attachment.fileName = attachment.entityId + "_" + utils.RandomString(9, true) + e.File.FileName.Substring(e.File.FileName.LastIndexOf("."));
            //Build file save directory
            //Code needs to ensure that the appropriate folder structure is in place for the saveas to work
            string imagesFolder = Server.MapPath("~/upload/" + attachment.folderName + "/image/");
            string thumbsFolder = Server.MapPath("~/upload/" + attachment.folderName + "/thumb/");
            string tempFolder = Server.MapPath("~/upload/" + attachment.folderName + "/temp/");
            utils.validateFolder(imagesFolder);
            utils.validateFolder(thumbsFolder);
            utils.validateFolder(tempFolder);

            //save the file temporarily to create the thumbnail from it
            e.File.SaveAs(tempFolder + attachment.fileName);
            // sourcePath holds the WebAddy setting, so the links built later are absolute.
            attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
            //resize the origianal image to make them smaller and then create a crop to get the thumbnail image
            utils.ResizeImage(tempFolder + attachment.fileName, imagesFolder, attachment.fileName, 400, true);
            utils.ResizeCropImagePrecise(imagesFolder + attachment.fileName, thumbsFolder, attachment.fileName, 383, 264, false);
            //Write toDataConnection
            if (attachment.recId > 0)
            {
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_", true);
                utils.disposeSession("Attachment");
            }
            else
            {
                attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), attachment, "pal_", true);
            }
            // Tells btnCloseFileModal_Click to send the notification mail once the modal is
            // closed.
            this.ViewState["AttachmentAdded"] = "SendMail";
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Programmatically shows the add notes modal - after it clears down the notes textbox
    /// </summary> 
    protected void btnfAddNotes_Click(object sender, EventArgs e)
    {
        txtNewNote.Text = "";
        if (handler.GetRoutedData("canvas-title") == "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModal", "$('#modAddNote').modal(); ResetTaskModalScrollPosition(); ", true);
        else
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModal", "$('#modAddNote').modal();", true);
    }
    /// <summary>
    /// Uploads a notes file. The attachment moduleId is 17 - note, typeId 1 image or 2 file.
    /// if it is a new note it creates it - assumes the adding of a new attachment so creates the note.
    /// Stores the note title and caption. If there is no user logged on this process is aborted.
    /// Attachments are stored in upload/note and further stratify into images, thumbs and temp sub dirs
    /// The note title has the user and date time data.
    /// </summary>
    protected void radUploadNotes_FileUploaded(object sender, Telerik.Web.UI.FileUploadedEventArgs e)
    {
        //Initialize attachment and set general attributes
        oAttachment attachment = new oAttachment();
        try
        {
            //validate if nulls anywhere in session
            if (this.Task == null)
                throw new Exception("Current task could not be determined.");
            oUser usr = new oUser();
            if (utils.verifySession("user"))
                usr = (oUser)Session["user"];
            else
                if (utils.verifySession("admin"))
                usr = (oUser)Session["admin"];
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            //if new note save it
            oNote note = new oNote();
            // The first upload of a note creates the note on the newest history row and caches it
            // in ViewState["newNote"]. Later uploads reuse it, so all files land on one note. The
            // caption is taken from the text box at this moment.
            if (this.ViewState["newNote"] == null)
            {
                ArrayList aryHistory = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", this.Task.recId.ToString(), "changeNum DESC", "pal_", true);
                if (aryHistory == null || aryHistory.Count <= 0)
                    throw new Exception("No history records have been logged for task " + this.Task.recId + ".");
                int historyId = ((oTaskHistory)aryHistory[0]).recId;
                note.caption = txtNewNote.Text;
                note.dateSaved = DateTime.Now;
                note.entityId = historyId;
                note.isActive = true;
                note.moduleId = 19;
                // The title is the user's name followed by the current date in brackets, as
                // formatted by utils.fixDate.
                note.title = usr.name + " (" + utils.fixDate(DateTime.Now) + ")";
                note.typeId = 3;
                note.userIdSaved = usr.recId;
                note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", true);
                //set up the viewstate for future uploasd
                this.ViewState["newNote"] = note;
            }
            else
                note = (oNote)this.ViewState["newNote"];
            //Initialize the import attachment
            attachment.entityId = note.recId;
            // Note files use module id 17 with the note's recId as entity, which BindNotes reads
            // back.
            attachment.moduleId = 17;
            attachment.typeId = e.File.ContentType.StartsWith("image") == true ? 1 : 2;
            //route image for a note attachment to the note folder
            string folder = "note/";
            folder += this.Task.recId;
            attachment.folderName = folder;
            int userId = usr.recId;
            if (attachment.recId > 0)
            {
                attachment.userIdUpdated = userId;
                attachment.dateUpdated = System.DateTime.Now;
            }
            else
            {
                attachment.userIdSaved = userId;
                attachment.dateSaved = System.DateTime.Now;
            }
            //get display image name - but remove file extension
            attachment.display = e.File.FileName.Remove(e.File.FileName.LastIndexOf("."));
            //Randomise a file name using the entity id and store the original as display
            attachment.fileName = attachment.entityId + "_" + utils.RandomString(9, true) + e.File.FileName.Substring(e.File.FileName.LastIndexOf("."));
            //Build file save directory
            //Code needs to ensure that the appropriate folder structure is in place for the saveas to work
            string imagesFolder = Server.MapPath("~/upload/" + attachment.folderName + "/image/");
            string thumbsFolder = Server.MapPath("~/upload/" + attachment.folderName + "/thumb/");
            string tempFolder = Server.MapPath("~/upload/" + attachment.folderName + "/temp/");
            utils.validateFolder(imagesFolder);
            utils.validateFolder(thumbsFolder);
            utils.validateFolder(tempFolder);

            //save the file temporarily to create the thumbnail from it
            e.File.SaveAs(tempFolder + attachment.fileName);
            //resize the origianal image to make them smaller and then create a crop to get the thumbnail image
            utils.ResizeImage(tempFolder + attachment.fileName, imagesFolder, attachment.fileName, 400, true);
            utils.ResizeCropImagePrecise(imagesFolder + attachment.fileName, thumbsFolder, attachment.fileName, 383, 264, false);
            //Write toDataConnection
            if (attachment.recId > 0)
            {
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_", true);
                utils.disposeSession("Attachment");
            }
            else
            {
                attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), attachment, "pal_", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves the note passed in viewstate.
    /// </summary> 
    protected void btnSaveNote_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Unlike the upload handlers, a missing login throws here and ends at /error rather
            // than showing an alert.
            oUser usr = new oUser();
            //validate if nulls anywhere in session 
            if (this.Task == null)
                throw new Exception("Current task could not be determined.");
            if (utils.verifySession("user"))
                usr = (oUser)Session["user"];
            else
                if (utils.verifySession("admin"))
                usr = (oUser)Session["admin"];
            else
                throw new Exception("Logged on user could not be determined.");
            //if new note save it
            if (this.ViewState["newNote"] == null)
            {
                ArrayList aryHistory = xData.GetTypedByCriteriaSpecific("recId", typeof(oTaskHistory), "taskId", this.Task.recId.ToString(), "changeNum DESC", "pal_", true);
                if (aryHistory == null || aryHistory.Count <= 0)
                    throw new Exception("No history records have been logged for task " + this.Task.recId + ".");
                int historyId = ((oTaskHistory)aryHistory[0]).recId;
                oNote note = new oNote();
                note.caption = txtNewNote.Text;
                note.dateSaved = DateTime.Now;
                note.entityId = historyId;
                note.isActive = true;
                note.moduleId = 19;
                note.title = usr.name + " (" + utils.fixDate(DateTime.Now) + ")";
                note.typeId = 3;
                note.userIdSaved = usr.recId;
                note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", true);
            }
            else
                this.ViewState["newNote"] = null;
            // Rebinds into the view containers when the View panel is active, and into the form
            // containers otherwise.
            BindAttachments(this.Task.recId, this.ActivePanel == "View" ? this.divvTaskAttachments : this.divfTaskAttachments);
            BindNotes(this.Task.recId, this.ActivePanel == "View" ? this.divvTaskNotes : this.divfTaskNotes);
            // Every saved note triggers the notification mail.
            SendEmail(this.Task);
            // Outside the overlay, the modal backdrop and the body's modal-open class are removed
            // directly.
            if (handler.GetRoutedData("canvas-title") != "overlay")
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModalSave", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["attachment"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Cancels the after adding updating notes modal.
    /// </summary> 
    protected void btnCancelNote_Click(object sender, System.EventArgs e)
    {
        // No catch here: a missing current task makes the exception leave the handler.
        if (this.Task == null)
            throw new Exception("Current task could not be determined.");
        // Rebinds so that files uploaded before cancelling still appear.
        BindAttachments(this.Task.recId, this.ActivePanel == "View" ? this.divvTaskAttachments : this.divfTaskAttachments);
        BindNotes(this.Task.recId, this.ActivePanel == "View" ? this.divvTaskNotes : this.divfTaskNotes);
        if (handler.GetRoutedData("canvas-title") != "overlay")
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myfNoteModalClose", "$('.modal-backdrop').remove();$('body').removeClass('modal-open');", true);
    }
    protected void ddFilterInitiator_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebinds the grid with every current filter.
            BindGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterCustomer_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Projects are rebound first because BindGrid reads the project dropdown, which must
            // now hold the new customer's projects.
            BindProject();
            BindGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterProject_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebinds the grid; the project code also goes to the stored procedure.
            BindGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebinds the grid; BindGrid removes the category part of the selected text before
            // comparing.
            BindGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void ddFilterStatus_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebinds the grid by the selected status name.
            BindGrid();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Redirects to the overlay snapshot routine 
    /// </summary> 
    protected void btnvTaskSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            // Opens the snapshot popup from the view panel.
            LoadTaskOverlayPopup();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Redirects to the overlay snapshot routine 
    /// </summary> 
    protected void btnfTaskSnapshot_Click(object sender, EventArgs e)
    {
        try
        {
            // Opens the same snapshot popup from the form panel.
            LoadTaskOverlayPopup();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// This is used to set the colored line for statuses 
    /// </summary> 
    protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // Header and footer items have an ItemIndex of -1 and are skipped.
            if (e.Item.ItemIndex != -1)
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    HtmlTableCell td = (HtmlTableCell)e.Item.FindControl("tdStatus");
                    if (td != null)
                    {
                        Label lbl = (Label)td.FindControl("lblStatus");
                        if (lbl != null)
                        {
                            // The label text is upper-cased and its spaces removed, then compared
                            // with upper-cased enum names: "Assigned" becomes "ASSIGNED" and
                            // matches ASSIGNED. A status that matches no name keeps the cell's
                            // default colour.
                            string status = lbl.Text.ToUpper().Replace(" ", "");
                            if (status == pNums.TaskStatus.NEW.ToString().ToUpper() || status == pNums.TaskStatus.RE_OPENED.ToString().ToUpper())
                                td.BgColor = "#FC8D8D";
                            else if (status == pNums.TaskStatus.ASSIGNED.ToString().ToUpper())
                                td.BgColor = "#FFFF73";
                            else if (status == pNums.TaskStatus.IN_PROGRESS.ToString().ToUpper())
                                td.BgColor = "#FFBC03";
                            else if (status == pNums.TaskStatus.RESOLVED.ToString().ToUpper())
                                td.BgColor = "#8AD173";
                            else if (status == pNums.TaskStatus.CLOSED.ToString().ToUpper())
                                td.BgColor = "#D1D1D1";
                            else if (status == pNums.TaskStatus.BLOCKED.ToString().ToUpper())
                                td.BgColor = "#5BC0DE";
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

} 
