/*
 * Admin user control that lists active customers in a repeater and edits or creates one customer
 * at a time in a detail panel. TogglePanels swaps the list and detail panels. The customer being
 * edited is held in Session["Customer"] and its id in Session["CustomerId"]. btnSave_Click updates
 * that held record when it exists and otherwise creates a new one. Creation builds a customer code
 * from a prefix of the customer name plus a per-prefix counter, generates a licence, and saves
 * both. Each handler catches its own exceptions, passes them to exception.HandleException and
 * redirects to /error with endResponse false, so the page lifecycle keeps running after the
 * redirect is set.
 */
using System;
using System.Collections;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

public partial class controls_admin_customers : System.Web.UI.UserControl {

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
    /// Loads customers whose isActive matches "1", ordered by name, and binds them to the repeater.
    /// It is called on first load and again after every save, delete and cancel, so the list always
    /// reflects the store.
    /// </summary>
    private void BindCustomerData() {
        try {
            ArrayList _Customers = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1", "name", "pal_", true);
            rptCustomers.DataSource = _Customers;
            rptCustomers.DataBind();
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies a customer's fields into the detail form, with both dates written as yyyy-MM-dd.
    /// btnNewCustomer_Click passes a fresh oCustomer to blank the form; the other callers pass a
    /// loaded or just-saved record.
    /// </summary>
    private void PopulatePageFormValues(ref oCustomer _Customer) {
        try {
            txtCode.Value = _Customer.code;
            txtCustomer.Value = _Customer.customer;
            txtName.Value = _Customer.name;
            txtSurname.Value = _Customer.surname;
            txtEmail.Value = _Customer.email;
            txtTel.Value = _Customer.tel;
            chkActive.Checked = _Customer.isActive;
            txtLicensedDate.Value = _Customer.licenceDate.ToString("yyyy-MM-dd");
            txtVersion.Value = _Customer.versionNo;
            txtversionDate.Value = _Customer.versionDate.ToString("yyyy-MM-dd");
            chkIsPublished.Checked = _Customer.isPublished;
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies only the editable form fields back onto the customer. Code, licence and version
    /// fields are never read from the form, so they keep whatever the object already holds.
    /// dateUpdated is stamped on every call, including for new customers.
    /// </summary>
    private void SavePageFormValues(ref oCustomer _Customer) {
        try {
            _Customer.customer = txtCustomer.Value;
            _Customer.name = txtName.Value;
            _Customer.surname = txtSurname.Value;
            _Customer.email = txtEmail.Value;
            _Customer.tel = txtTel.Value;
            _Customer.isActive = chkActive.Checked;
            _Customer.dateUpdated = DateTime.Now;
            _Customer.isPublished = chkIsPublished.Checked;
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows one of the two panels by name and always hides the result message. An unrecognised
    /// name leaves both panels as they were but still hides the message.
    /// </summary>
    private void TogglePanels(string panelName) {
        switch (panelName) {
            case "pnlCustomerPage":
                pnlCustomerPage.Visible = true;
                pnlCustomerList.Visible = false;
                break;
            case "pnlCustomerList":
                pnlCustomerPage.Visible = false;
                pnlCustomerList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }

    #endregion Private Form Elements Functions

    #region Control Events

    /// <summary>
    /// On first load only the list is bound. On postbacks a startup script is registered that runs
    /// setLoadOptions in the browser.
    /// </summary>
    protected void Page_Load(Object sender, EventArgs e) {
        try {
            if (!this.Page.IsPostBack) {

                BindCustomerData();
                if (utils.verifySession("customer")) {
                    oCustomer _Customer = (oCustomer)Session["customer"];
                }
            }
            else
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "window.onload = setLoadOptions();", true);
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens an empty form for a new customer. Resetting CustomerId and disposing the Customer
    /// session entry makes the next btnSave_Click take the create branch.
    /// </summary>
    protected void btnNewCustomer_Click(Object sender, EventArgs e) {
        try {
            TogglePanels("pnlCustomerPage");
            Session["CustomerId"] = 0;
            utils.disposeSession("Customer");
            oCustomer _Customer = new oCustomer();
            PopulatePageFormValues(ref _Customer);
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the customer whose recId is in the clicked link's CommandArgument and stores it in
    /// Session["Customer"], so a later save updates it. A non-numeric argument makes int.Parse
    /// throw and leads to the error page. An id of 0 or less does nothing. If no record matches,
    /// the form panel still opens with its previous contents.
    /// </summary>
    protected void lnkEdit_Click(Object sender, EventArgs e) {
        oCustomer _Customer = new oCustomer();
        ArrayList _Customers = new ArrayList();
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int _ID = int.Parse(((LinkButton)sender).CommandArgument);
                if (_ID > 0) {
                    Session["CustomerId"] = _ID;
                    _Customers = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "recId", _ID.ToString(), "", "pal_", true);
                    // The break means only the first result is used.
                    foreach (oCustomer _CR in _Customers) {
                        _Customer = _CR;
                        PopulatePageFormValues(ref _Customer);
                        Session["Customer"] = _Customer;
                        break;
                    }
                    TogglePanels("pnlCustomerPage");
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Deletes by the link's recId. The list is rebound and the message shown only when DeleteTyped
    /// returns true; a false return leaves the page unchanged with no message.
    /// </summary>
    protected void lnkRemove_Click(Object sender, EventArgs e) {
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int _ID = int.Parse(((LinkButton)sender).CommandArgument);
                if (xData.DeleteTyped("recId", _ID.ToString(), typeof(oCustomer), "pal_", true)) {
                    BindCustomerData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Customer was deleted successfully.";
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Clears the edit state so the next save creates rather than updates, then returns to a
    /// refreshed list.
    /// </summary>
    protected void btnCancel_Click(Object sender, EventArgs e) {
        try {
            Session["CustomerId"] = 0;
            utils.disposeSession("Customer");
            BindCustomerData();
            TogglePanels("pnlCustomerList");
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnSave_Click(Object sender, EventArgs e) {
        oCustomer _Customer = new oCustomer();
        try {
            if (utils.verifySession("Customer")) {
                _Customer = (oCustomer)Session["Customer"];
                // Only form fields are overwritten, so recId, code and licence data from the
                // loaded record carry into UpdateTyped.
                SavePageFormValues(ref _Customer);
                if (xData.UpdateTyped("recId", _Customer.recId.ToString(), typeof(oCustomer), _Customer, "pal_", true)) {
                    Session["CustomerId"] = _Customer.recId;
                    Session["Customer"] = _Customer;
                    BindCustomerData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else {
                // Form values are copied onto a fresh object first so that the customer name is
                // available to build the code prefix.
                SavePageFormValues(ref _Customer);
                // Names shorter than four characters are used whole. Longer names use their first
                // four characters, unless those contain a space. In that case, names longer than
                // seven characters take the four characters after the first space, and shorter
                // ones still take the first four. For example, "A Big Shop" gives "Big " and "AB
                // Co" gives "AB C".
                string prefix = string.Empty;
                if (_Customer.customer.Length > 3) {
                    if (_Customer.customer.Substring(0, 4).Contains(" ")) {
                        if (_Customer.customer.Length > 7)
                            prefix = _Customer.customer.Substring(_Customer.customer.IndexOf(" ")+1,4);
                        else
                            prefix = _Customer.customer.Substring(0, 4);
                    }
                    else
                        prefix = _Customer.customer.Substring(0, 4);
                }
                else
                    prefix = _Customer.customer;

                // Uses the first counter record stored for this prefix. If there is none, the new
                // oCustomerCode object is used as it was constructed.
                oCustomerCode _CC = new oCustomerCode();
                foreach (oCustomerCode _C in xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomerCode), "prefix", prefix, "prefix", "pal_", true)) {
                    _CC = _C;
                    break;
                }
                // The counter is advanced and the code formed as upper-cased prefix, hyphen,
                // number. For example, prefix "Shop" with 4 stored as lastNumberUsed gives
                // "SHOP-5".
                _CC.prefix = prefix.ToUpper();
                _CC.lastNumberUsed += 1;
                _Customer.code = _CC.prefix + "-" + _CC.lastNumberUsed;

                // The counter is written back only inside this branch, so an attempt rejected
                // because the email already exists does not consume a number.
                if (!xData.VerifyExists("recId", typeof(oCustomer), "email", _Customer.email, "", "pal_", true)) {

                    // An existing counter row is updated; otherwise a new row is inserted and its
                    // returned id is kept on the object.
                    if (_CC.recId > 0)
                        xData.UpdateTyped("recId", _CC.recId.ToString(), typeof(oCustomerCode), _CC, "pal_", true);
                    else
                        _CC.recId = (int)xData.SaveTyped("recId", typeof(oCustomerCode), _CC, "pal_", true);

                    // The licence is built from the customer name, the new code and the current
                    // time. The key returned by licenceHandler.CreateLicence is then copied onto
                    // the customer with the licence date.
                    oLicence _Licence = new oLicence();
                    _Licence.customerName = _Customer.customer;
                    _Licence.customerCode = _Customer.code;
                    _Licence.licenceDate = DateTime.Now;
                    _Licence.licenceKey = licenceHandler.CreateLicence(_Licence).licenceKey;

                    _Customer.licenceDate = _Licence.licenceDate;
                    _Customer.licenceKey = _Licence.licenceKey;
                    _Customer.versionNo = "1.0.0.0";
                    _Customer.versionDate = DateTime.Now;
                    _Customer.isPublished = false;

                    _Customer.dateCreated = DateTime.Now;
                    // SaveTyped's result is cast to int as the new recId. Only a positive id
                    // counts as success. The record then goes into session so a further save from
                    // this form updates it instead of inserting again. The form is refilled to
                    // show the generated code, licence date and version.
                    _Customer.recId = (int)xData.SaveTyped("recId", typeof(oCustomer), _Customer, "pal_", true);

                    if (_Customer.recId  > 0) {
                        Session["CustomerId"] = _Customer.recId;
                        Session["Customer"] = _Customer;
                        BindCustomerData();
                        PopulatePageFormValues(ref _Customer);
                        pnlResult.Visible = true;
                        lblResult.Text = "the Customer was created successfully.";
                    }
                }
                else {
                    // Reached when the email check finds a match; nothing is saved and the counter
                    // is not advanced.
                    pnlResult.Visible = true;
                    lblResult.Text = "An customer with this email and code already exists on the system";
                }
            }
        }
        catch (Exception _Error) {
            exception.HandleException("Customers:", System.Reflection.MethodBase.GetCurrentMethod().Name, _Error.Message, Session["customer"]);
            Response.Redirect("/error", false);
        }
    }

    #endregion Control Events
}
