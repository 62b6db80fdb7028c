public partial class controls_admin_projects
{
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlProjectList;
    protected global::System.Web.UI.WebControls.Repeater rptProjects;
    protected global::System.Web.UI.WebControls.Panel pnlProjectPage;
    protected global::System.Web.UI.WebControls.DropDownList ddCustomer;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtCode;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtName;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea txtDescription;
    protected global::System.Web.UI.WebControls.CheckBox chkActive;
}
