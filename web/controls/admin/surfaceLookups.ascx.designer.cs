public partial class controls_admin_surfaceLookups
{
    protected global::System.Web.UI.WebControls.Label lblCategorySelect;
    protected global::System.Web.UI.WebControls.DropDownList ddCategorySelect;
    protected global::System.Web.UI.WebControls.Button btnManageCategories;
    protected global::System.Web.UI.WebControls.Button btnNewPicklist;
    protected global::System.Web.UI.WebControls.Repeater rptPicklist;
    protected global::System.Web.UI.WebControls.Panel pnlPicklistItems;
    protected global::System.Web.UI.WebControls.ValidationSummary ValidationSummary6;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Label lblCategory;
    protected global::System.Web.UI.WebControls.DropDownList ddCategory;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtDisplay;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
    protected global::System.Web.UI.WebControls.DropDownList ddSequence;
    protected global::System.Web.UI.WebControls.CheckBox chkActive;
    protected global::System.Web.UI.WebControls.CheckBox chkWantsReason;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnCancel;
    protected global::System.Web.UI.WebControls.Panel pnlPicklist;
    protected global::System.Web.UI.UpdatePanel upLookup;
}
