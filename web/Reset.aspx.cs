/*
 * Password reset page. On first load, the q query value is decrypted into a reset code and matched
 * against active users of this installation's customer code. A user still flagged for reset and
 * updated within 12 hours is kept in Session["userRST"] and the reset panel is shown; otherwise
 * the expired panel is shown. btnReset_Click saves the new encrypted password, clears the reset
 * state and stores the user as Session["user"].
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_library;
using framework_business;
using System.Web.SessionState;
using System.Reflection;

public partial class Reset : System.Web.UI.Page, IRequiresSessionState
{
    protected Label lblResult;
    protected ValidationSummary ValidationSummary6;
    protected TextBox txbResetPassword;
    protected RequiredFieldValidator RequiredFieldValidator6;
    protected TextBox txbResetConfirmPassword;
    protected RequiredFieldValidator RequiredFieldValidator7;
    protected CompareValidator compPassword;
    protected Button btnReset;
    protected Panel pnlResetPassword;
    protected Panel pnlResetExpired;
    protected UpdatePanel upReset;

    protected void Page_Load(object sender, EventArgs e)
    {
        bool blnFound = false;

        try
        {
            if (!Page.IsPostBack)
            {

                // A missing or empty q sends the visitor home; postbacks skip this whole block.
                if(Request.QueryString["q"] != null && Request.QueryString["q"] != string.Empty)
                {
                    encryption eKey = new encryption("<reset-key>");
                    string strReset = string.Empty;
                    try
                    {
                        // A decryption failure is swallowed, and the lookup then runs with
                        // strReset still empty.
                        strReset = eKey.decryptData(Request.QueryString["q"]);
                    }
                    catch { }

                    oSetup setup = new oSetup();

                    // The first setup record supplies the customer code that scopes the lookup;
                    // with none, the freshly built oSetup is used.
                    foreach (oSetup aSetup in xData.GetTypedCollection("recId", typeof(oSetup), string.Empty, "pal_", false))
                    {
                        setup = aSetup;
                        //just Id one
                        break;
                    }

                    // Field names and values go in as matching comma-separated lists: isActive 1,
                    // the decoded reset code, and the setup code.
                    foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,resetCode,customerCode", "1," + strReset + "," + setup.code, "", "pal_", true))
                    {
                        if (user.isReset)
                        {
                            // A link is valid for 12 hours from dateUpdated; for example, a record
                            // updated at 08:00 passes until just before 20:00.
                            if (user.dateUpdated.AddHours(12) > DateTime.Now)
                            {
                                Session["userRST"] = user;
                                blnFound = true;
                                break;
                            }
                            else
                            {
                                // An expired match does not end the loop, so a later matching user
                                // can still pass.
                                blnFound = false;
                            }
                        }
                    }

                    if(blnFound)
                    {
                        pnlResetPassword.Visible = true;
                        pnlResetExpired.Visible = false;
                    }
                    else
                    {
                        pnlResetPassword.Visible = false;
                        pnlResetExpired.Visible = true;
                    }
                }

                else
                {
                    Response.Redirect("/home", false);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Reset:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
            return;
        }

    }

    protected void btnReset_Click(object sender, EventArgs e)
    {
        try
        {
            // Session["userRST"] is set only when a valid link has been loaded in this session,
            // and Page.IsValid reflects the page's validators; both conditions are required.
            if (utils.verifySession("userRST") && Page.IsValid)
            {
                bool blnUpdated = false;
                oUser userR = (oUser)Session["userRST"];
                encryption eKey = new encryption("<encryption-key>");

                // Clearing isReset and resetCode stops the same link from matching again, because
                // the lookup needs that code and a set isReset flag.
                userR.password = eKey.encryptValue(txbResetPassword.Text);
                userR.isReset = false;
                userR.resetCode = string.Empty;
                userR.dateUpdated = DateTime.Now;
                blnUpdated = xData.UpdateTyped("recId", userR.recId.ToString(), typeof(oUser), userR, "pal_", true);

                // On a false result, nothing is put in session and no redirect happens.
                if (blnUpdated)
                {
                    Session["user"] = userR;
                    Response.Redirect("/home", false);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Reset:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
            return;
        }
    }
    /// <summary>
    /// Gets the default profile.
    /// </summary>
    /// <value>The profile.</value>
    protected new System.Web.Profile.DefaultProfile Profile
    { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
    /// <summary>
    /// Gets the global application.
    /// </summary>
    /// <value>The application instance.</value>
    protected new ASP.global_asax ApplicationInstance
    { get { return (ASP.global_asax)Context.ApplicationInstance; } }
}
