public partial class controls_admin_productBrands
{
    protected global::System.Web.UI.WebControls.LinkButton btnNewBrand;
    protected global::System.Web.UI.WebControls.Repeater rptProductBrands;
    protected global::System.Web.UI.WebControls.Panel pnlBrandList;
    protected global::System.Web.UI.WebControls.ValidationSummary ValidationSummary6;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtBrand;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
    protected global::System.Web.UI.WebControls.DropDownList ddSequence;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnCancel;
    protected global::System.Web.UI.WebControls.Panel pnlBrandPage;
    protected global::System.Web.UI.UpdatePanel upProductBrand;
}
