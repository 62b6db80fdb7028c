public partial class Admin_SignIn
{
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtEmail;
    protected global::System.Web.UI.HtmlControls.HtmlInputPassword txtPassword;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
}
