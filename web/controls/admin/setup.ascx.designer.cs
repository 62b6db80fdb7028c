public partial class controls_admin_setup
{
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtCustomer;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtName;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtSurname;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtTel;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtEmail;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtLicensedDate;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtVersion;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtversionDate;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtLatestVersion;
    protected global::System.Web.UI.WebControls.DropDownList ddVersions;
    protected global::System.Web.UI.WebControls.Button btnCustomers;
    protected global::System.Web.UI.WebControls.LinkButton lnkReleases;
    protected global::System.Web.UI.WebControls.Button btnGetVersion;
    protected global::System.Web.UI.UpdatePanel upReleaseNotes;
    protected global::System.Web.UI.WebControls.Label lblReleasNotesHeading;
    protected global::System.Web.UI.WebControls.Label lblReleaseNotes;
}
