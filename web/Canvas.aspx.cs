/*
 * Renders one canvas chosen by the routed canvas-title: a task overlay, a composite, a surface
 * app, the task module or a generic module control, each loaded into its own placeholder with the
 * matching panel shown. Page_Load rebuilds these controls on every request, postbacks included, so
 * they exist again when their events fire. The Add Task button stores the canvas id, a snapshot
 * name and a zero snapshot id in session and starts client-side CaptureSnapshot. The overlay route
 * later reads the id and name from session, and the static page method writes the posted base64
 * image into the task upload folder.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.IO;
using System.Web.UI;
using framework_library;
using framework_business;
using System.Web.UI.WebControls;

public partial class Canvas : System.Web.UI.Page
{
    #region Variables
    /// <summary>
    /// Virtual folders for dynamically loaded controls; surface and composite templates are
    /// generated into their folders when the .ascx file does not exist yet.
    /// </summary>
    private const string controlPath = "~/controls/";
    private const string modulePath = "~/controls/module/";
    private const string surfacePath = "~/controls/surface/";
    private const string compositePath="~/controls/composite/";

    /// <summary>
    /// Folder that SaveOverlayToFile writes overlay images to; the first load of the page runs
    /// validateFolder on it.
    /// </summary>
    private const string taskImagePath = "~/upload/tasks/";

    #endregion

    #region Properties

    /// <summary>
    /// Canvas id held in view state so it survives until btnAddTask_Click; 0 means it was never
    /// set, which the click handler treats as an error.
    /// </summary>
    public int CanvasId
    {
        get
        {
            if (ViewState["canvasId"] == null)
                return 0;
            return (int)ViewState["canvasId"];
        }
        set { ViewState["canvasId"] = value; }
    }//property

    #endregion

    #region Event Handlers

    protected void Page_Load(object sender, EventArgs e)
    {
        LoadActiveCanvasControl(Page.IsPostBack);
        btnAddTask.CssClass = "btn btn-warning top-right";
        
        if(!Page.IsPostBack)
        {
            // Done only on first load, not on postbacks.
            utils.validateFolder(Server.MapPath(taskImagePath));
        }
    }//method

    #endregion

    #region Methods

    /// <summary>
    /// Works in order: the overlay route returns early; otherwise the Add Task link may be shown to
    /// administrators and managers, then each canvas matching the title is validated and its
    /// content loaded. A failed validation or no match redirects to /home with endResponse false,
    /// so the method keeps running.
    /// </summary>
    private void LoadActiveCanvasControl(bool isPostback)
    {
        string canvasTitle = handler.GetRoutedData("canvas-title");

        // The literal title overlay skips canvas lookup and builds the overlay from session values
        // set by btnAddTask_Click; a missing id falls back to 0.
        if (canvasTitle == "overlay")
        {
            pnlCanvas.Visible = false;
            pnlSurface.Visible = false;
            pnlComposite.Visible = false;
            pnlTaskOverlay.Visible = true;

            int overlayCanvasId = 0;
            if (Session["overlayCanvasId"] != null)
                overlayCanvasId = int.Parse(Session["overlayCanvasId"].ToString());

            string snapshotName = "";
            if (Session["overlaySnapshotName"] != null)
                snapshotName = Session["overlaySnapshotName"].ToString();

            divAddTask.Visible = false;
            plcCanvasTask.Controls.Clear();
            controls_module_taskOverlay taskOverlay = (controls_module_taskOverlay)LoadControl("~/controls/module/taskOverlay.ascx");
            taskOverlay.CanvasId = overlayCanvasId;
            taskOverlay.SnapshotName = snapshotName;
            plcCanvasTask.Controls.Add(taskOverlay);
            return;
        }

        if (utils.verifySession("user"))
        {
            oUser user = (oUser)Session["user"];
            // Enum GetHashCode returns the enum's underlying integer, so user types and module ids
            // are compared as plain ints.
            if (user.userType == pNums.UserType.Administrator.GetHashCode() || user.userType == pNums.UserType.Manager.GetHashCode())
            {
                // Only the first returned Tasks module record decides; if none exists or it is
                // inactive, divAddTask is left as it is.
                ArrayList taskModules = xData.GetTypedByCriteriaBegins("recId", typeof(oModule), "module", "Tasks", "", "pal_", false);
                if (taskModules != null && taskModules.Count > 0)
                {
                    oModule taskModule = (oModule)taskModules[0];
                    if (taskModule.isActive)
                        divAddTask.Visible = true;
                }
            }
        }

        // Every matching canvas is processed in turn, so a later match can overwrite panels and
        // controls set by an earlier one.
        ArrayList canvases = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name", canvasTitle, "", "pal_", false);
        foreach (oCanvas canvas in canvases)
        {
            if (handler.validateCanvas(canvas))
            {
                // Without the panel, the container and heading get canvas-specific classes instead
                // of their existing ones, the body is left with none and the heading label is
                // hidden.
                if (!canvas.isPanelShown)
                {
                    divCanvas.Attributes.Remove("class");
                    divCanvanHeading.Attributes.Remove("class");
                    divCanvasBody.Attributes.Remove("class");
                    lblCanvasHeading.Visible = false;
                    divCanvas.Attributes.Add("class", "canvasPanel");
                    divCanvanHeading.Attributes.Add("class", "text-center canvasHeading");
                }

                if (canvas.isComposite)
                {
                    pnlCanvas.Visible = false;
                    pnlSurface.Visible = false;
                    pnlComposite.Visible = true;
                    pnlTaskOverlay.Visible = false;

                    // The break means only the first composite of the canvas is used; its template
                    // is generated from composite.ascx the first time it is missing, then loaded
                    // and given the composite record.
                    foreach (oComposite composite in xData.GetTypedByCriteriaSpecific("recId", typeof(oComposite), "canvasId", canvas.recId.ToString(), "", "pal_", false))
                    {
                        if (!File.Exists(Server.MapPath(compositePath + composite.name + ".ascx")))
                            compositeHandler.BuildCompositeTemplate(composite, "~/controls/composite/composite.ascx", compositePath, true);

                        plcComposite.Controls.Clear();
                        ICompositeBase compositeControl = (ICompositeBase)LoadControl(compositePath + composite.name + ".ascx");
                        compositeControl.CompositeCanvas = composite;
                        plcComposite.Controls.Add((Control)compositeControl);
                        break;
                    }
                }
                else
                {
                    // Only the first metadata row is used because of the break at the end of this
                    // loop; inside it, modules with an empty control path are skipped and the
                    // first usable one ends the module loop.
                    foreach (oCanvasMetaData metaData in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId", canvas.recId.ToString(), "", "pal_", false))
                    {
                        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", metaData.moduleId.ToString(), "", "pal_", false))
                        {
                            if (module.control != string.Empty)
                            {
                                // Set only here, so composite canvases and canvases with no usable
                                // module leave CanvasId unchanged, 0 on first load, and Add Task
                                // then fails.
                                CanvasId = metaData.canvasId;

                                if (metaData.moduleId == pNums.Module.Surface.GetHashCode())
                                {
                                    pnlCanvas.Visible = false;
                                    pnlSurface.Visible = true;
                                    pnlComposite.Visible = false;
                                    pnlTaskOverlay.Visible = false;

                                    foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", metaData.entityId.ToString(), "", "pal_", false))
                                    {
                                        // This can only switch the surface flag on, never off.
                                        if (canvas.isDefaultToForm)
                                            surface.isDefaultToForm = canvas.isDefaultToForm;

                                        // The surface template is generated from the module's own
                                        // control on first use; only the first surface record is
                                        // loaded.
                                        if (!File.Exists(Server.MapPath(surfacePath + surface.name + ".ascx")))
                                            surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + module.control, surfacePath, true);

                                        plcSurface.Controls.Clear();
                                        ISurfaceBase surfaceControl = (ISurfaceBase)LoadControl(surfacePath + surface.name + ".ascx");
                                        surfaceControl.SurfaceApp = surface;
                                        plcSurface.Controls.Add((Control)surfaceControl);
                                        break;
                                    }
                                }
                                else if (metaData.moduleId == pNums.Module.Tasks.GetHashCode())
                                {
                                    // The task module hides the Add Task link and loads its
                                    // control into plcCanvas without changing which panel is
                                    // visible.
                                    divAddTask.Visible = false;
                                    plcCanvas.Controls.Clear();
                                    UserControl taskControl = (UserControl)LoadControl(controlPath + module.control);
                                    plcCanvas.Controls.Add(taskControl);
                                    break;
                                }
                                else
                                {
                                    lblCanvasHeading.Text = canvas.display;
                                    pnlCanvas.Visible = true;
                                    pnlSurface.Visible = false;
                                    pnlComposite.Visible = false;
                                    pnlTaskOverlay.Visible = false;
                                    plcCanvas.Controls.Clear();
                                    UserControl moduleControl = (UserControl)LoadControl(controlPath + module.control);
                                    plcCanvas.Controls.Add(moduleControl);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
            }
            else
                Response.Redirect("/home", false);
        }

        // Covers the case where the lookup returned nothing, so the loop above never redirected.
        if (canvases.Count == 0)
            Response.Redirect("/home", false);
    }//method

    #endregion

    #region Control Events

    protected void btnAddTask_Click(object sender, EventArgs e)
    {
        try
        {
            int canvasId = CanvasId;
            if (canvasId == 0)
                throw new Exception("CanvasId could not be determined.");
            
            // For canvas 12 this gives canvas12_tmp followed by 16 timestamp digits; hh is the
            // 12-hour clock, so a morning and an afternoon time at the same clock reading produce
            // the same digits.
            string imageSnapshotName = "canvas" + canvasId.ToString()+"_tmp"+DateTime.Now.ToString("yyyyMMddhhmmssff");
            
            Session["overlaySnapshotName"] = imageSnapshotName;
            Session["overlayCanvasId"] = canvasId;
            Session["overlaySnapshotId"] = 0;
            divCanvanHeading.Attributes.Remove("class");
            divCanvanHeading.Attributes.Add("class", "canvasHeadingTask text-center canvasHeading");

            // The name holds only letters, digits and an underscore, so it fits inside the
            // single-quoted script argument as is.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myCanvasSnap", "CaptureSnapshot('" + imageSnapshotName + "');", true);
        }
        catch (Exception ex)
        {
            // The redirect does not end the response, so the rest of the page lifecycle still runs
            // after logging.
            exception.HandleException("Canvas:",MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error",false);
        }//try
    }//method
    /// <summary>
    /// Page method called from client script; it returns Done on success or Error followed by the
    /// exception message after logging.
    /// </summary>
    [WebMethod]
    public static string SaveOverlayToFile(string overlay,string filename)
    {
        try
        {
            // Path.GetFileName drops any directory part, so a name like a/b/x is written as x.png
            // inside the task folder.
            string imagepath = HttpContext.Current.Server.MapPath(taskImagePath)+Path.GetFileName(filename)+".png";

            // FileMode.Create overwrites an existing file with the same name.
            using (FileStream fs = new FileStream(imagepath, FileMode.Create))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    // The file is already open when decoding runs, so invalid base64 throws
                    // FormatException and leaves an empty file behind.
                    byte[] data = Convert.FromBase64String(overlay);

                    // write image
                    bw.Write(data);
                    bw.Close();
                }
            }
            return "Done";
        }
        catch (Exception ex)
        {
            exception.HandleException("Canvas:", "SaveOverlayToFile", ex.Message,"");
            return "Error" + ex.Message;
        }
    }
    #endregion
}//class
