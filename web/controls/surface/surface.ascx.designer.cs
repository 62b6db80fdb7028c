public partial class controls_surface_surface
{
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceView;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceForm;
    protected global::System.Web.UI.WebControls.Panel pnlWizzardButtons;
    protected global::System.Web.UI.WebControls.Panel pnlFormButtons;
    protected global::System.Web.UI.WebControls.Button btnNext;
    protected global::System.Web.UI.WebControls.ValidationSummary valSumSurface;
    protected global::System.Web.UI.WebControls.Button btnCancel;
    protected global::System.Web.UI.WebControls.Button btnNew;
    protected global::System.Web.UI.WebControls.Button btnCancelWizzard;
    protected global::System.Web.UI.WebControls.Button btnPrevious;
    protected global::System.Web.UI.WebControls.Button btnFinish;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceGrid;
}
