public partial class Core
{
    protected global::System.Web.UI.HtmlControls.HtmlMeta metKeywords;
    protected global::System.Web.UI.HtmlControls.HtmlMeta metDescription;
    protected global::controls_module_navigation navigation1;
    protected global::System.Web.UI.WebControls.Label lblTerms;
    protected global::System.Web.UI.WebControls.Label lblPrivacy;
    protected global::System.Web.UI.WebControls.Label lblYear;
    protected global::System.Web.UI.WebControls.Label lblCustomerName;
    protected global::System.Web.UI.UpdatePanel upRegister;
    protected global::System.Web.UI.WebControls.Label lblRegProfileHeading;
    protected global::System.Web.UI.WebControls.TextBox txbRegName;
    protected global::System.Web.UI.WebControls.TextBox txbRegLastName;
    protected global::System.Web.UI.WebControls.TextBox txbRegEmail;
    protected global::System.Web.UI.WebControls.TextBox txbRegPassword;
    protected global::System.Web.UI.WebControls.CheckBox chkRegRememberMe;
    protected global::System.Web.UI.WebControls.CheckBox chkRegTerms;
    protected global::System.Web.UI.WebControls.Button btnRegister;
    protected global::System.Web.UI.WebControls.Label lblRegResult;
    protected global::System.Web.UI.WebControls.Label lblLoginReset;
    protected global::System.Web.UI.WebControls.Panel pnlLogin;
    protected global::System.Web.UI.WebControls.TextBox txbLoginEmail;
    protected global::System.Web.UI.WebControls.TextBox txbLoginPassword;
    protected global::System.Web.UI.WebControls.CheckBox chkRememberMe;
    protected global::System.Web.UI.WebControls.Button btnLogin;
    protected global::System.Web.UI.WebControls.Label lblResult;
    protected global::System.Web.UI.WebControls.Panel pnlResetPassword;
    protected global::System.Web.UI.WebControls.TextBox txbResetEmail;
    protected global::System.Web.UI.WebControls.Button btnReset;
    protected global::System.Web.UI.WebControls.Label lblResultReset;
    protected global::System.Web.UI.WebControls.TextBox txbEmailSubscribe;
    protected global::System.Web.UI.WebControls.TextBox txtNameSubscribe;
    protected global::System.Web.UI.WebControls.Label lblResultSubscribe;
    protected global::System.Web.UI.WebControls.TextBox txtContactFromEmail;
    protected global::System.Web.UI.WebControls.TextBox txtContactName;
    protected global::System.Web.UI.WebControls.TextBox txtContactMessage;
    protected global::System.Web.UI.WebControls.Label lblContactResult;
}
