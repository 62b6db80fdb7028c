public partial class Canvas
{
    protected global::System.Web.UI.WebControls.LinkButton btnAddTask;
    protected global::System.Web.UI.UpdatePanel upAddTask;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAddTask;
    protected global::System.Web.UI.WebControls.Label lblCanvasHeading;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divCanvanHeading;
    protected global::System.Web.UI.WebControls.PlaceHolder plcCanvas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divCanvasBody;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divCanvas;
    protected global::System.Web.UI.UpdatePanel upCanvas;
    protected global::System.Web.UI.WebControls.Panel pnlCanvas;
    protected global::System.Web.UI.WebControls.PlaceHolder plcSurface;
    protected global::System.Web.UI.UpdatePanel upCanvasSurface;
    protected global::System.Web.UI.WebControls.Panel pnlSurface;
    protected global::System.Web.UI.WebControls.PlaceHolder plcComposite;
    protected global::System.Web.UI.UpdatePanel upCanvasComposite;
    protected global::System.Web.UI.WebControls.Panel pnlComposite;
    protected global::System.Web.UI.WebControls.PlaceHolder plcCanvasTask;
    protected global::System.Web.UI.UpdatePanel upCanvasTask;
    protected global::System.Web.UI.WebControls.Panel pnlTaskOverlay;
}
