/*
 * Admin user control that lists active users and edits or creates one user in a detail panel, with
 * dropdowns for user type and customer and a list of modules. First load binds the user list and
 * all three lookup lists. The user being edited lives in Session["User"] and its id in
 * Session["UserId"]. btnSave_Click updates that user, or inserts a new one after an existence
 * check on email and customer code. The module list and setup checkbox appear only while the
 * selected type is Technical, a rule applied on every load, on type change and when the form is
 * filled.
 */
using System;
using System.Collections;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

public partial class controls_admin_users : System.Web.UI.UserControl {

    #region Page Properties

    /// <summary>
    /// Casts the request's profile to the DefaultProfile type; the cast throws if the profile is of
    /// another type.
    /// </summary>
    protected DefaultProfile Profile {
        get { return (DefaultProfile)this.Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    #endregion Page Properties

    #region Load Form Functions

    /// <summary>
    /// Binds active users ordered by name to the repeater. It is rerun after every save, delete and
    /// cancel.
    /// </summary>
    private void BindUserData() {
        try {
            ArrayList _Users = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive", "1", "name", "pal_", true);
            rptUsers.DataSource = _Users;
            rptUsers.DataBind();
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the user-type dropdown with active types in sequence order, showing userType and using
    /// recId as the value. SavePageFormValues parses that value back into oUser.userType.
    /// </summary>
    private void BindUserTypes() {
        ArrayList _UserTypes = new ArrayList();
        try {
            _UserTypes = xData.GetTypedByCriteriaSpecific("recId", typeof(oUserType), "isActive", "1", "sequence", "pal_", false);
            ddUserType.DataSource = _UserTypes;
            ddUserType.DataTextField = "userType";
            ddUserType.DataValueField = "recId";
            ddUserType.DataBind();
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["profileId"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills the customer dropdown with active customers keyed by code and preselects the code of
    /// the first oSetup record found. If there is no setup record, the empty new oSetup supplies
    /// the code. The dropdown stays enabled only when that setup code equals one fixed value;
    /// otherwise users can only be assigned to the preselected customer.
    /// </summary>
    private void BindCustomers() {
        ArrayList _Customers = new ArrayList();
        try {
            oSetup _Setup = new oSetup();
            foreach (oSetup _CS in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false)) {
                _Setup = _CS;
                break;
            }
            _Customers = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1", "customer", "pal_", true);
            ddCustomer.DataSource = _Customers;
            ddCustomer.DataTextField = "customer";
            ddCustomer.DataValueField = "code";
            ddCustomer.DataBind();
            ddCustomer.SelectedValue = _Setup.code;
            if (_Setup.code != "FENLENIA-1")
                ddCustomer.Enabled = false;
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["profileId"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Lists every module without a filter, in sequence order. Item values are module recIds, which
    /// are matched against the comma list in oUser.modules.
    /// </summary>
    private void BindModules() {
        ArrayList _Modules = new ArrayList();
        try {
            _Modules = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "", "", "sequence", "pal_", false);
            lstModules.DataSource = _Modules;
            lstModules.DataTextField = "module";
            lstModules.DataValueField = "recId";
            lstModules.DataBind();
        }
        catch (Exception _Error) {
            exception.HandleException("Administrators:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["profileId"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the form from a user. Type and customer are selected only when set, so a new oUser
    /// leaves the dropdowns' current choice in place. A birth date in year 1901 or earlier counts
    /// as unset and leaves the date box untouched.
    /// </summary>
    private void PopulatePageFormValues(ref oUser _User) {
        try {
            txtName.Value = _User.name;
            txtSurname.Value = _User.surname;
            txtEmail.Value = _User.email;
            txtCompanyAddress.Value = _User.addressCompany;
            txtPhysical.Value = _User.addressPhysical;
            txtPostal.Value = _User.addressPostal;
            txtCompanyName.Value = _User.company;
            txtIDNumber.Value = _User.idNumber;
            txtVATNumber.Value = _User.vatNum;
            if (_User.userType > 0)
                ddUserType.SelectedValue = _User.userType.ToString();
            if (_User.customerCode != string.Empty)
                ddCustomer.SelectedValue = _User.customerCode;
            txtTel.Value = _User.tel;
            chkActive.Checked = _User.isActive;
            chkTerms.Checked = _User.isTermsAccepted;
            // The same key is used in SavePageFormValues, so the stored password can be decrypted
            // into the field here and re-encrypted on save.
            encryption _Crypt = new encryption("<encryption-key>");
            if (_User.password != string.Empty)
                txtPassword.Value = _Crypt.decryptData(_User.password);
            chkActive.Checked = _User.isActive;
            if (_User.birthDate.Year > 1901)
                txbBirthDate.Text = _User.birthDate.ToString("dd/MM/yyyy");

            chkIsSetup.Checked = _User.isSetup;
            // For Technical users the stored comma list of module ids is reselected. For example,
            // "3,7" selects the items valued 3 and 7, and ids with no matching item are ignored.
            if (_User.userType == (int)pNums.UserType.Technical) {
                divModules.Visible = true;
                chkIsSetup.Visible = true;
                lstModules.ClearSelection();
                string[] modulesArr = _User.modules.Split(char.Parse(","));
                foreach (string sModule in modulesArr) {
                    foreach (ListItem _LI in lstModules.Items) {
                        if (_LI.Value == sModule) {
                            _LI.Selected = true;
                            break;
                        }
                    }
                }
            }
            else {
                divModules.Visible = false;
                chkIsSetup.Visible = false;
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies the form into the user. Unlike the other helpers, it rethrows after logging, so
    /// btnSave_Click's handler redirects and nothing is saved from a half-filled object. int.Parse
    /// throws if the user-type dropdown has no value. The password is re-encrypted from the field
    /// on every save.
    /// </summary>
    private void SavePageFormValues(ref oUser _User) {
        try {
            _User.name = txtName.Value;
            _User.surname = txtSurname.Value;
            _User.email = txtEmail.Value;
            _User.addressCompany = txtCompanyAddress.Value;
            _User.addressPhysical = txtPhysical.Value;
            _User.addressPostal = txtPostal.Value;
            _User.company = txtCompanyName.Value;
            _User.idNumber = txtIDNumber.Value;
            _User.vatNum = txtVATNumber.Value;
            _User.userType = int.Parse(ddUserType.SelectedValue);
            _User.customerCode = ddCustomer.SelectedValue;
            _User.tel = txtTel.Value;
            _User.isActive = chkActive.Checked;
            _User.isTermsAccepted = chkTerms.Checked;
            encryption _Crypt = new encryption("<encryption-key>");
            _User.password = _Crypt.encryptValue(txtPassword.Value);
            _User.birthDate = utils.formatStringToDate(txbBirthDate.Text);
            _User.isSetup = chkIsSetup.Checked;
            // Modules are rebuilt only for Technical users; other types keep whatever modules
            // value the object already had. Selected values are joined with commas in list order:
            // items 2 and 5 give "2,5", and no selection gives an empty string.
            if (_User.userType == (int)pNums.UserType.Technical) {
                _User.modules = string.Empty;
                foreach (ListItem _LI in lstModules.Items) {
                    if (_LI.Selected) {
                        if (_User.modules == string.Empty)
                            _User.modules = _LI.Value.ToString();
                        else
                            _User.modules += "," + _LI.Value;
                    }
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, 0);
            throw;
        }
    }
    /// <summary>
    /// Shows one of the two panels by name and always hides the result message. An unrecognised
    /// name leaves both panels as they were but still hides the message.
    /// </summary>
    private void TogglePanels(string panelName) {
        switch (panelName) {
            case "pnlUserPage":
                pnlUserPage.Visible = true;
                pnlUserList.Visible = false;
                break;
            case "pnlUserList":
                pnlUserPage.Visible = false;
                pnlUserList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }

    #endregion Private Form Elements Functions

    #region Control Events

    /// <summary>
    /// First load binds the list and lookups. On postbacks the startup script calls setLoadOptions
    /// only if the client defines it.
    /// </summary>
    protected void Page_Load(Object sender, EventArgs e) {
        try {
            if (!this.Page.IsPostBack) {
                BindUserData();
                txtEmail.Disabled = false;
                BindUserTypes();
                BindCustomers();
                BindModules();
                divModules.Visible = false;
                chkIsSetup.Visible = false;
            }
            else
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);

            // Runs on every request, so module visibility matches the selected type even after
            // postbacks that do not raise the dropdown's change event.
            if (ddUserType.SelectedValue != null && ddUserType.SelectedValue == ((int)(pNums.UserType.Technical)).ToString()) {
                divModules.Visible = true;
                chkIsSetup.Visible = true;
            }
            else {
                divModules.Visible = false;
                chkIsSetup.Visible = false;
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Blanks the form for a new user and re-enables email. Clearing the session entry sends the
    /// next save down the insert path.
    /// </summary>
    protected void btnNewUser_Click(Object sender, EventArgs e) {
        try {
            TogglePanels("pnlUserPage");
            Session["UserId"] = 0;
            utils.disposeSession("User");
            oUser _User = new oUser();
            PopulatePageFormValues(ref _User);
            txtEmail.Disabled = false;
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the user by the link's recId, fills the form from the first match only, and disables
    /// the email field while editing. An id of 0 or less does nothing. A non-numeric argument
    /// throws and leads to the error page.
    /// </summary>
    protected void lnkEdit_Click(Object sender, EventArgs e) {
        oUser _User = new oUser();
        ArrayList _Users = new ArrayList();
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int _ID = int.Parse(((LinkButton)sender).CommandArgument);
                if (_ID > 0) {
                    Session["UserId"] = _ID;
                    _Users = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", _ID.ToString(), "", "pal_", true);
                    foreach (oUser _U in _Users) {
                        _User = _U;
                        PopulatePageFormValues(ref _User);
                        txtEmail.Disabled = true;
                        Session["User"] = _User;
                        break;
                    }
                    TogglePanels("pnlUserPage");
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Deletes by the link's recId. The list is rebound and the message shown only when DeleteTyped
    /// returns true.
    /// </summary>
    protected void lnkRemove_Click(Object sender, EventArgs e) {
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int _ID = int.Parse(((LinkButton)sender).CommandArgument);
                if (xData.DeleteTyped("recId", _ID.ToString(), typeof(oUser), "pal_", true)) {
                    BindUserData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected user was deleted successfully.";
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Clears the edit state so the next save inserts, then returns to a refreshed list.
    /// </summary>
    protected void btnCancel_Click(Object sender, EventArgs e) {
        try {
            Session["UserId"] = 0;
            utils.disposeSession("User");
            BindUserData();
            TogglePanels("pnlUserList");
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The update path stamps dateUpdated after reading the form, so the stamp is not affected by
    /// anything SavePageFormValues sets.
    /// </summary>
    protected void btnSave_Click(Object sender, EventArgs e) {
        oUser _User = new oUser();
        try {
            if (utils.verifySession("User")) {
                _User = (oUser)Session["User"];
                SavePageFormValues(ref _User);
                _User.dateUpdated = DateTime.Now;
                if (xData.UpdateTyped("recId", _User.recId.ToString(), typeof(oUser), _User, "pal_", true)) {
                    Session["UserId"] = _User.recId;
                    Session["User"] = _User;
                    BindUserData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else {
                // The existence check passes the two field names and the two values as matching
                // comma-joined lists: email with the selected customer code.
                if (!xData.VerifyExists("recId", typeof(oUser), "email,customerCode", txtEmail.Value + "," + ddCustomer.SelectedValue, "", "pal_", true)) {
                    _User.dateCreated = DateTime.Now;
                    SavePageFormValues(ref _User);
                    // Only a positive returned id counts as created. The user then goes into
                    // session so a second save updates the record instead of inserting again.
                    _User.recId = (int)xData.SaveTyped("recId", typeof(oUser), _User, "pal_", true);
                    if (_User.recId > 0) {
                        Session["UserId"] = _User.recId;
                        Session["User"] = _User;
                        BindUserData();
                        pnlResult.Visible = true;
                        lblResult.Text = "your user was created successfully.";
                    }
                }
                else {
                    pnlResult.Visible = true;
                    lblResult.Text = "An user with this email already exists on the system";
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Applies the same Technical-only visibility rule as Page_Load. On a postback this handler
    /// runs after Page_Load, so the new selection takes effect immediately.
    /// </summary>
    protected void ddUserType_SelectedIndexChanged(Object sender, EventArgs e) {
        try {
            if (ddUserType.SelectedValue == ((int)(pNums.UserType.Technical)).ToString()) {
                divModules.Visible = true;
                chkIsSetup.Visible = true;
            }
            else {
                divModules.Visible = false;
                chkIsSetup.Visible = false;
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Users:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    #endregion Control Events
}
