public partial class controls_admin_surfaceGrids
{
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowAdd;
    protected global::System.Web.UI.WebControls.Button btnNewField;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowEdit;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdEdit;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell thEdit;
    protected global::System.Web.UI.WebControls.DropDownList ddlEditTypes;
    protected global::System.Web.UI.WebControls.Label lblddlEditTypes;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowRemove;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdRemove;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell thRemove;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowView;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdView;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell thView;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowSort;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowFilter;
    protected global::System.Web.UI.WebControls.CheckBox chkIsTabbed;
    protected global::System.Web.UI.WebControls.DropDownList ddlPaging;
    protected global::System.Web.UI.WebControls.DropDownList ddlViewIcon;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Repeater rptSurfaceFieldsHeaders;
    protected global::System.Web.UI.WebControls.Repeater rptSurfaceFields;
}
