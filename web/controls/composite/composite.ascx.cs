/*
 * Builds the composite canvas's body from its child canvases: each active child of CompositeCanvas
 * that passes handler.validateCanvas, in sequence order, gets a div headed by its display name
 * that holds either a surface control or its module's control. Page_Load calls LoadChildCanvases
 * on every request, postbacks included, because controls added with LoadControl must be recreated
 * each time for their view state and events to be restored. Any exception is logged against the
 * session's user, and the response redirects to /error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// the control of a composite canvas: each of its child canvases in their sequence, through its module or surface as the Canvas page shows one canvas
/// </summary>
public class controls_composite_composite : ICompositeBase
{
    private const string controlPath = "~/controls/";
    private const string surfacePath = "~/controls/surface/";

    protected PlaceHolder plcCompositeCanvases;

    private void LoadChildCanvases()
    {
        foreach (oCanvas canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "parentId,isActive", CompositeCanvas.canvasId + ",1", "sequence", "pal_", false))
        {
            // A canvas that fails validation gets no panel at all.
            if (!handler.validateCanvas(canvas)) continue;
            foreach (oCanvasMetaData metaData in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId", canvas.recId.ToString(), "", "pal_", false))
            {
                foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", metaData.moduleId.ToString(), "", "pal_", false))
                {
                    // A module without a control path has nothing to load, so no panel or heading
                    // is added for it.
                    if (module.control == string.Empty) continue;
                    HtmlGenericControl panel = new HtmlGenericControl("div");
                    panel.Attributes.Add("class", "compositeCanvas");
                    panel.Controls.Add(new LiteralControl("<h3>" + canvas.display + "</h3>"));
                    plcCompositeCanvases.Controls.Add(panel);

                    // For the surface module, the metadata's entityId names the oSurface record to
                    // render instead of a module control.
                    if (metaData.moduleId == (int)pNums.Module.Surface)
                    {
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", metaData.entityId.ToString(), "", "pal_", false))
                        {
                            if (canvas.isDefaultToForm)
                                surface.isDefaultToForm = true;
                            // The surface's .ascx is generated from the module's control only when
                            // the file is missing, so later requests load the existing file.
                            if (!File.Exists(Server.MapPath(surfacePath + surface.name + ".ascx")))
                                surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + module.control, surfacePath, true);
                            ISurfaceBase surfaceControl = (ISurfaceBase)LoadControl(surfacePath + surface.name + ".ascx");
                            // IDs are keyed by the child canvas's recId, so each loaded control
                            // gets the same ID on every postback.
                            surfaceControl.ID = "surface" + canvas.recId;
                            surfaceControl.SurfaceApp = surface;
                            panel.Controls.Add(surfaceControl);
                        }
                    }
                    else
                    {
                        Control moduleControl = LoadControl(controlPath + module.control);
                        moduleControl.ID = "module" + canvas.recId;
                        if (moduleControl is ICanvasBase)
                            ((ICanvasBase)moduleControl).CanvasContent = canvas;
                        panel.Controls.Add(moduleControl);
                    }
                }
                // Only the first metadata record of each canvas is used.
                break;
            }
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            LoadChildCanvases();
        }
        catch (Exception ex)
        {
            exception.HandleException("composite:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
