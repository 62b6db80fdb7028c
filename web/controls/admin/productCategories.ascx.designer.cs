public partial class controls_admin_productCategories
{
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlCategoryList;
    protected global::System.Web.UI.WebControls.Label lblCatTypeLabel;
    protected global::System.Web.UI.WebControls.Repeater rptProductCategories;
    protected global::System.Web.UI.WebControls.Panel pnlCategoryPage;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtCategory;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtCaption;
    protected global::System.Web.UI.WebControls.DropDownList ddParent;
    protected global::System.Web.UI.WebControls.DropDownList ddSequence;
}
