public partial class controls_admin_canvas
{
    protected global::System.Web.UI.WebControls.Panel pnlCanvasList;
    protected global::System.Web.UI.WebControls.Repeater rptCanvasPages;
    protected global::System.Web.UI.WebControls.Panel pnlCanvasPage;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtName;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea txtDescription;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtExternal;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtSeoTitle;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtSeoKeywords;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea txtSeoDescription;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea txtAnalyticsCode;
    protected global::System.Web.UI.WebControls.CheckBox chkIsExternal;
    protected global::System.Web.UI.WebControls.CheckBox chkVisible;
    protected global::System.Web.UI.WebControls.CheckBox chkVisibleFooter;
    protected global::System.Web.UI.WebControls.CheckBox chkIsComposite;
    protected global::System.Web.UI.WebControls.CheckBox chkIsDefaultToForm;
    protected global::System.Web.UI.WebControls.CheckBox chkIsRightAligned;
    protected global::System.Web.UI.WebControls.CheckBox chkIsAccessible;
    protected global::System.Web.UI.WebControls.CheckBox chklPanelShown;
    protected global::System.Web.UI.WebControls.DropDownList ddParent;
    protected global::System.Web.UI.WebControls.DropDownList ddSequence;
    protected global::System.Web.UI.WebControls.DropDownList ddCanvasType;
    protected global::System.Web.UI.WebControls.Panel pnlSelectContentPage;
    protected global::System.Web.UI.WebControls.DropDownList ddContentPages;
    protected global::System.Web.UI.WebControls.Panel pnlSelectSurface;
    protected global::System.Web.UI.WebControls.DropDownList ddSurfaceApps;
    protected global::System.Web.UI.WebControls.ListBox lstUserTypes;
}
