/*
 * Shared master page for the public site. On first load it fills the SEO tags, the footer terms
 * and privacy text, the customer name and the year, and turns the registration form into a profile
 * editor when a "user" session exists. Its handlers cover registration and profile update, login,
 * password reset, newsletter subscription and the contact email. Each handler reads the first
 * setup record as the current customer. Signed-in users are stored under the "user" session key,
 * and administrators also under "admin". Email bodies come from Contact-type templates chosen by a
 * word in the template name.
 */
#region NameSpaces
using System;
using System.Collections;
using System.Configuration;
using System.Net.Sockets;
using System.Net.Mail;
using System.Web;
using System.Resources;
using System.Security;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using framework_business;
using framework_library;
#endregion


public partial class Core : System.Web.UI.MasterPage
{
    /// <summary>
    /// Sets the title and meta tags only for the canvas page: it reads the routed "canvas-title"
    /// value, takes the first oCanvas whose name equals it, and copies that canvas's SEO fields. On
    /// any other path PageTitle stays empty.
    /// </summary>
    private void SetupPageOptimisation()
    {
        string PageTitle = string.Empty;
        string Keywords = string.Empty;
        string Description = string.Empty;

        try
        {
            string path = this.Page.AppRelativeVirtualPath.ToLower();

            if (path == "~/canvas.aspx")
            {
                string canvasTitle = handler.GetRoutedData("canvas-title");

                ArrayList arrList = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name", canvasTitle, "", "pal_", false);
                foreach (oCanvas ocanvas in arrList)
                {
                    PageTitle = ocanvas.seoTitle;
                    Keywords = ocanvas.seoKeywords;
                    Description = ocanvas.seoDescription;

                    break;
                }
            }
            // An empty SEO title means the page is not the canvas page or no canvas matched, so
            // nothing is overwritten. Keywords and description are not checked on their own.
            if (PageTitle != string.Empty)
                AddPageOptimisation(PageTitle, Keywords, Description);
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Overwrites the page title and sets the content attribute on the keywords and description
    /// meta controls.
    /// </summary>
    private void AddPageOptimisation(string PageTitle, string keywords, string description)
    {
        this.Page.Title = PageTitle;
        this.metKeywords.Attributes.Add("content", keywords);
        this.metDescription.Attributes.Add("content", description);
    }
    private void PopulateTerms()
    {
        try
        {
            // Active content items come back ordered by sequence. Each item whose lower-cased
            // title contains "terms" or "privacy" overwrites the matching label. When several
            // match, the last in sequence wins, and a title containing both words fills both
            // labels.
            ArrayList arrList = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "sequence", "pal_", false);
            foreach (oContent ocontent in arrList)
            {
                if (ocontent.title.ToLower().Contains("terms"))
                    lblTerms.Text = ocontent.contentHTML;
                
                if (ocontent.title.ToLower().Contains("privacy"))
                    lblPrivacy.Text = ocontent.contentHTML;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Palette Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Puts the registration form into profile-update mode: name, surname and email are prefilled,
    /// the password box is left alone, and the button is relabelled Update.
    /// </summary>
    private void PopulateUserValues(oUser _usr)
    {
        try
        {
            lblRegProfileHeading.Text = "Update My Details";

            txbRegName.Text = _usr.name;
            txbRegLastName.Text = _usr.surname;
            txbRegEmail.Text = _usr.email;
            // A non-empty cookie id means remember-me was chosen at registration or login, so the
            // box is shown ticked.
            if (_usr.cookieId != string.Empty)
                chkRegRememberMe.Checked = true;

            chkRegTerms.Checked = _usr.isTermsAccepted;
            // Uses the same rule as chkRegTerms_CheckedChanged, so the button state matches the
            // checkbox on first render.
            if (chkRegTerms.Checked)
            {
                btnRegister.Enabled = true;
                btnRegister.CssClass = "btn btn-success";
            }
            else
            {
                btnRegister.Enabled = false;
                btnRegister.CssClass = "btn";
            }

            btnRegister.Text = "Update";
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Only the first request runs this setup. Page_Load runs before click handlers, so on a
    /// postback PopulateUserValues would otherwise overwrite what the user typed into the
    /// registration form.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        oUser _user = new oUser();

        try
        {
            if (!this.Page.IsPostBack)
            {
                SetupPageOptimisation();

                PopulateTerms();

                lblYear.Text = DateTime.Now.Year.ToString();
                // The loop breaks at the end of its first pass, so only the first setup record
                // fills the footer label. It also becomes the page title on the home and error
                // pages.
                foreach (oSetup ocust in xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "", "", "", "pal_", false))
                {
                    lblCustomerName.Text = ocust.customer;
                
                    // Other pages keep their own title, including the canvas title set earlier by
                    // SetupPageOptimisation.
                    switch (this.Page.AppRelativeVirtualPath.ToLower())
                    {
                        case "~/default.aspx":
                            this.Page.Title = ocust.customer;
                            break;

                        case "~/error.aspx":
                            this.Page.Title = ocust.customer;
                            break;

                        default:
                            break;
                    }

                    break;
                }

                // When a user is signed in, the registration form becomes a profile editor.
                if (utils.verifySession("user"))
                {
                    _user = (oUser)Session["user"];
                    PopulateUserValues(_user);
                }
            }
        }    
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    #region New User
    /// <summary>
    /// Handles both new registrations and profile updates. A session user with recId above 0 is
    /// updated in place. Otherwise a new user is saved, provided no active user with the same email
    /// exists for this customer.
    /// </summary>
    protected void btnRegister_Click(object sender, EventArgs e)
    {
        oUser _user = new oUser();

        try
        {
            oSetup _cust = new oSetup();
            foreach (oSetup ocust in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                _cust = ocust;
                break;
            }

            /*New User*/
            encryption enc = new encryption("<encryption-key>");
            Session["logout"] = null;
            // Starting from the session user keeps its recId and other stored fields, so the
            // update writes back to the same record.
            if (utils.verifySession("user"))
                _user = (oUser)Session["user"];

            _user.customerCode = _cust.code;
            // Only a new user (recId 0) gets the Patient type. An existing user keeps its type
            // when updated here.
            if (_user.recId == 0) _user.userType = (int)framework_business.pNums.UserType.Patient;
            _user.isActive = true;
            _user.name = txbRegName.Text;
            _user.surname = txbRegLastName.Text;
            _user.email = txbRegEmail.Text;
            // The password is stored encrypted with the same key that btnLogin_Click uses before
            // matching.
            _user.password = enc.encryptValue(txbRegPassword.Text);

            // The anonymous id becomes the cookie id only when remember-me is ticked. Otherwise it
            // is cleared, and PopulateUserValues later reads it to tick the box.
            if (Request.AnonymousID != null && chkRegRememberMe.Checked)
                _user.cookieId = Request.AnonymousID;
            else
                _user.cookieId = string.Empty;

            _user.isTermsAccepted = chkRegTerms.Checked;
            if(_user.recId > 0) //usually profile
            {
                /* Update Registration */
                _user.dateUpdated = DateTime.Now;
                // The session copy is replaced only after the database reports a successful
                // update. The redirect then reloads the page without its query string.
                if (xData.UpdateTyped("recId", _user.recId.ToString(), typeof(oUser), _user, "pal_", true))
                {
                    Session["user"] = _user;
                    Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0], false);
                }
            }
            else if (!xData.VerifyExists("recId", typeof(oUser), "email,isActive,customerCode", _user.email + ",1," + _cust.code, "", "pal_", true))
            {
                /* Register */
                _user.dateCreated = DateTime.Now;
                // SaveTyped returns the new record id. A value above 0 counts as success, after
                // which the user is put in the session, sent the registration email and redirected
                // to the patient info page.
                _user.recId = xData.SaveTyped("recId", typeof(oUser), _user, "pal_", true);
                if (_user.recId > 0)
                {
                    Session["user"] = _user;

                    SendRegistrationEmail(_user);
                    Response.Redirect("/pages/patient~info", false);
                }
            }
            else
            {
                // Reached when an active user with this email already exists for the customer.
                // Calling Update refreshes the panel so the message shows on a partial postback.
                lblRegResult.Visible = true;
                lblRegResult.Text = "A user already exists with this email address";

                upRegister.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Register:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion 
    #region Pack Detail Access
    /// <summary>
    /// Opens the payment dialog on the client by registering a startup script that calls modal() on
    /// the #modPay element through jQuery.
    /// </summary>
    protected void btnAcceptPayTerms_Click(object sender, EventArgs e)
    {
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
           "modPay", @"$('#modPay').modal();", true);
    }
    #endregion 
    #region Send Email
    /// <summary>
    /// Takes the first Contact-type template whose name contains "registration", merges the user's
    /// fields into it, and sends it from the configured "from" address to the user. If no template
    /// matches, the body and subject stay empty and the email is still sent.
    /// </summary>
    private void SendRegistrationEmail(oUser regUser)
    {
        string mailBody = string.Empty;
        string subject = string.Empty;
        oEmail email = new oEmail();
        foreach (oTemplate template in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)framework_business.pNums.TemplateType.Contact).ToString(), "", "pal_", false))
        {
            if (template.templateName.ToLower().Contains("registration"))
            {
                mailBody = template.templateContent;
                subject = template.templateName;

                break;
            }
        }

        // mailBody is passed by ref so the merged text takes its place.
        utils.MergeHTMData(ref mailBody, utils.BuildFieldCodeList(regUser, false));

        email.fromAddress = ConfigurationManager.AppSettings["from"];
        email.toAddress = regUser.email;
        email.Subject = subject;
        email.Body = mailBody;

        communication.SendAnEmail(email);
    }
    #endregion
    /// <summary>
    /// Enables and styles the register button only while the terms box is ticked, following the
    /// same rule as PopulateUserValues.
    /// </summary>
    protected void chkRegTerms_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            if (chkRegTerms.Checked)
            {
                btnRegister.Enabled = true;
                btnRegister.CssClass = "btn btn-success";
            }
            else
            {
                btnRegister.Enabled = false;
                btnRegister.CssClass = "btn";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Register:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    
    /// <summary>
    /// Encrypts the typed password and looks up active users with that email and encrypted
    /// password. A match counts if it belongs to the current customer, or to the fixed
    /// cross-customer code with a user type above Practitioner. The first valid match gets its
    /// remember-me cookie id and logon date saved and is stored as "user", and also as "admin" when
    /// it is an Administrator.
    /// </summary>
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        try
        {
            oSetup _cust = new oSetup();
            foreach (oSetup ocust in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                _cust = ocust;
                break;
            }
            Session["logout"] = null;
            encryption enc = new encryption("<encryption-key>");
            bool valid = false;
            int userType = 0;
            string password = enc.encryptValue(txbLoginPassword.Text);
            string email = txbLoginEmail.Text;
            foreach (oUser _user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email,password,isActive", email + "," + password + ",1", "", "pal_", true))
            {
                if (_user.customerCode == _cust.code)
                    valid = true;
                else if (_user.customerCode == "EVOL-1" && _user.userType > (int)framework_business.pNums.UserType.Practitioner)
                    valid = true;

                if (valid)
                {
                    userType = _user.userType;
                    // Ticking remember-me without an anonymous id leaves the stored cookie id
                    // unchanged. Unticking it clears the id.
                    if (chkRememberMe.Checked) {
                        if (Request.AnonymousID != null)
                            _user.cookieId = Request.AnonymousID;
                    }
                    else
                        _user.cookieId = string.Empty;

                    _user.dateLoggedOn = DateTime.Now;
                    // The update result is not checked, and the session is set either way.
                    xData.UpdateTyped("recId", _user.recId.ToString(), typeof(oUser), _user, "pal_", true);

                    Session["user"] = _user;

                    // Both branches break, so only the first valid user is processed.
                    // Administrators are also stored under "admin" so the admin pages accept them.
                    if (userType != (int)framework_business.pNums.UserType.Administrator)
                        break;
                    else
                    {
                        Session["admin"] = _user;
                        break;
                    }
                }
            }
            if (valid)
            {
                // Patients go to the patient info page. Every other user type reloads the current
                // page without its query string.
                if (userType == (int)framework_business.pNums.UserType.Patient)
                    Response.Redirect("/pages/patient~info", false);
                else
                    Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0], false);

                // These lines still run after the redirect, because Redirect with false does not
                // end the request.
                lblResult.Visible = false;
                lblResult.Text = "";
            }
            else
            {
                lblResult.Visible = true;
                lblResult.Text = "Email or password is incorrect...";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Login:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Upserts a newsletter subscriber by email. The first existing record with that email is
    /// reused and updated, and otherwise a new one is saved. Either way it is marked active with
    /// the typed name, and the thank-you label appears only when the write succeeds.
    /// </summary>
    protected void btnSubscribe_Click(object sender, EventArgs e)
    {
        try
        {
            oSubscriber subscriber = new oSubscriber();
            foreach (oSubscriber _sub in xData.GetTypedByCriteriaSpecific("recId", typeof(oSubscriber), "email", txbEmailSubscribe.Text, "", "pal_", false))
            {
                subscriber = _sub;
                break;
            }
            subscriber.email = txbEmailSubscribe.Text;
            subscriber.name = txtNameSubscribe.Text;
            subscriber.isActive = true;


            // recId above 0 marks a record found by the lookup. Otherwise the object is saved as a
            // new row.
            if (subscriber.recId > 0)
            {
                if (xData.UpdateTyped("recId", subscriber.recId.ToString(), typeof(oSubscriber), subscriber, "pal_", false))
                {
                    lblResultSubscribe.Visible = true;
                    lblResultSubscribe.Text = "Thank you for subscribing.";
                }
            }
            else
            {
                subscriber.recId = xData.SaveTyped("recId", typeof(oSubscriber), subscriber, "pal_", false);
                if (subscriber.recId > 0)
                {
                    lblResultSubscribe.Visible = true;
                    lblResultSubscribe.Text = "Thank you for subscribing.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Subscribe:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Reloads the current page without its query string, so "/canvas.aspx?x=1" becomes
    /// "/canvas.aspx".
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0], false);
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkForgot_Click(object sender, EventArgs e)
    {
        try
        {
            // Swaps the login panel and button for the reset panel and button.
            // lnkBackToLogin_Click reverses each of these changes.
            pnlLogin.Visible = false;
            pnlResetPassword.Visible = true;
            btnLogin.Visible = false;
            btnReset.Visible = true;
            lblLoginReset.Text = "Reset Password";
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkBackToLogin_Click(object sender, EventArgs e)
    {
        try
        {
            pnlLogin.Visible = true;
            pnlResetPassword.Visible = false;
            btnLogin.Visible = true;
            btnReset.Visible = false;
            lblLoginReset.Text = "Login";
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// For each active user with the typed email under the current customer, the user is marked as
    /// reset with a new six-character random code and saved. The user is then emailed the
    /// encrypted, URL-encoded code. If no user matches, a not-found message is shown.
    /// </summary>
    protected void btnReset_Click(object sender, EventArgs e)
    {
        string resetCode = string.Empty;
        bool emailExists = false;
        try
        {
            oSetup _cust = new oSetup();
            foreach (oSetup ocust in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                _cust = ocust;
                break;
            }
            foreach (oUser _user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,email,customerCode", "1," + txbResetEmail.Text + "," + _cust.code, "", "pal_", true))
            {
                emailExists = true;
                // The reset code is encrypted with its own key, separate from the password key.
                encryption enc = new encryption("<reset-key>");

                _user.isReset = true;
                _user.resetCode = utils.RandomString(6, true);
                _user.dateUpdated = DateTime.Now;
                if (xData.UpdateTyped("recId", _user.recId.ToString(), typeof(oUser), _user, "pal_", true))
                {
                    // URL encoding keeps the encrypted text intact when it is placed into a link
                    // in the email.
                    resetCode = HttpUtility.UrlEncode(enc.encryptValue(_user.resetCode));

                    oEmail email = new oEmail();
                    string mailBody = string.Empty;
                    string emailSubject = string.Empty;

                    foreach (oTemplate oemailtemplate in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)framework_business.pNums.TemplateType.Contact).ToString(), "", "pal_", false))
                    {
                        if (oemailtemplate.templateName.ToLower().Contains("reset"))
                        {
                            mailBody = oemailtemplate.templateContent;
                            emailSubject = oemailtemplate.templateName;
                            break;
                        }
                    }

                    // Relative image paths and the {WebAddress} placeholder become absolute using
                    // the configured site address, so they resolve in a mail client. {encCode}
                    // receives the encoded reset code.
                    mailBody = mailBody.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
                    mailBody = mailBody.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);
                    mailBody = mailBody.Replace("{encCode}", resetCode);

                    email.fromAddress = ConfigurationManager.AppSettings["from"];
                    email.toAddress = _user.email;
                    email.Body = mailBody;
                    email.Subject = "Palette - " + emailSubject;

                    // The success message appears only when sending reports success. A failed send
                    // shows no message, because emailExists is already true.
                    if (communication.SendAnEmail(email))
                    {
                        lblResultReset.Visible = true;
                        lblResultReset.Text = "Success, we have sent you further instructions.";
                    }
                }
            }
            // emailExists is set on the first matching row before the update runs, so a failed
            // update still suppresses the not-found message.
            if (!emailExists)
            {
                lblResultReset.Visible = true;
                lblResultReset.Text = "email address not found.";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the first Contact-type template whose name contains "contact" with the visitor's
    /// email, name and message, and sends it to the configured support address. A browser alert
    /// confirms success, and the result label shows an error otherwise.
    /// </summary>
    protected void btnSendContact_Click(object sender, EventArgs e)
    {
        try
        {
            oEmail email = new oEmail();
            string mailBody = string.Empty;
            string emailSubject = string.Empty;

            foreach (oTemplate oemailtemplate in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)framework_business.pNums.TemplateType.Contact).ToString(), "", "pal_", false))
            {
                if (oemailtemplate.templateName.ToLower().Contains("contact"))
                {
                    mailBody = oemailtemplate.templateContent;
                    emailSubject = oemailtemplate.templateName;
                    break;
                }
            }

            // Applies the same image-path rewrite as the reset email, then fills the three
            // placeholders from the form fields.
            mailBody = mailBody.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
            mailBody = mailBody.Replace("{ContactFromEmail}", txtContactFromEmail.Text);
            mailBody = mailBody.Replace("{ContactName}", txtContactName.Text);
            mailBody = mailBody.Replace("{ContactMessageBody}", txtContactMessage.Text);

            email.fromAddress = ConfigurationManager.AppSettings["from"];
            email.toAddress = ConfigurationManager.AppSettings["support"];
            email.Body = mailBody;
            email.Subject = "Example Clinic - " + emailSubject;

            if (communication.SendAnEmail(email))
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showalert", "alert('Your message has been sent.');", true);
            else
            {
                lblContactResult.Text = "Error.";
                lblContactResult.Visible = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Master:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
