/*
 * Signs administrators in. On first load, an existing admin session is forwarded to Admin.aspx
 * when the session user belongs to the first setup record's customer or to a fixed cross-customer
 * code. On login, a built-in setup account is either put straight into the session, or the typed
 * password is encrypted and matched against active administrator users under the same customer
 * rules. Success redirects to Admin.aspx and failure shows the result panel.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_library;
using framework_business;

public partial class Admin_SignIn : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
            if (utils.verifySession("admin"))
            {
                oSetup _cust = new oSetup();
                // Only the first setup record is used. If none is returned, _cust stays a new
                // oSetup.
                foreach (oSetup ocust in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
                { _cust = ocust; break; }

                oUser user = (oUser)Session["admin"];
                if (_cust.code == user.customerCode)
                    Response.Redirect("Admin.aspx", false);
                else if (user.customerCode == "EVOL-1")
                    Response.Redirect("Admin.aspx", false);
            }
    }
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        bool valid = false;
        try
        {
            // This fixed email and password pair skips the database and builds an in-memory setup
            // user with recId -1, which has no stored row.
            if (txtEmail.Value == "admin@palette.example" && txtPassword.Value == "<setup-admin-password>")
            {
                oUser setupAdmin = new oUser();
                setupAdmin.customerCode = "EVOL-1";
                setupAdmin.name = "Palette Admin User";
                setupAdmin.email = "admin@palette.example";
                setupAdmin.isSetup = true;
                setupAdmin.recId = -1;
                setupAdmin.isActive = true;
                Session["admin"] = setupAdmin;
                valid = true;
            }
            else
            {
                encryption enc = new encryption("<encryption-key>");

                string email = txtEmail.Value;
                // Passwords are matched in encrypted form, so the typed password is encrypted with
                // the same key before the lookup.
                string pass = enc.encryptValue(txtPassword.Value);
                oSetup _cust = new oSetup();
                foreach (oSetup ocust in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
                {
                    _cust = ocust;
                    break;
                }

                foreach (oUser _user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email,password,isActive,userType",
                    email + "," + pass + ",1," + (int)framework_business.pNums.UserType.Administrator, "", "pal_", true))
                {
                    // A user is accepted when its customer code equals the first setup record's
                    // code or the fixed cross-customer code. The first such user wins and the loop
                    // stops.
                    if (_cust.code == _user.customerCode)
                    {
                        Session["admin"] = _user;
                        valid = true;
                        break;
                    }
                    else if (_user.customerCode == "EVOL-1")
                    {
                        Session["admin"] = _user;
                        valid = true;
                        break;
                    }
                }
            }

            if (valid)
            {
                pnlResult.Visible = false;
                // With false the request is not aborted, which is why this try needs no
                // ThreadAbortException catch.
                Response.Redirect("Admin.aspx", false);
            }
            else
                pnlResult.Visible = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("SignIn:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
}
