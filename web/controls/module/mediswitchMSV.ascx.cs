/*
 * Looks up a medical-aid member through a MediSwitch service and copies chosen patient details
 * into form fields of the parent page. Page_Load fills the scheme list once, then on every request
 * creates the mediswitch field and enables or disables the search inputs according to whether the
 * service reports it is online. The search handler parses the pipe-delimited reply into a patient
 * list whose item values are whole "P" lines, so the selection and import handlers re-split the
 * chosen line instead of keeping state. Selecting a patient shows current against new values, and
 * importing writes the ticked ones into named parent controls.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Web.SessionState;
using framework_business;
using framework_library;
using System.Reflection;
using System.Dynamic;
using System.Xml.Serialization;
using System.IO;

public partial class controls_module_mediswitchMSV : System.Web.UI.UserControl
{
    #region PROPERTIES
    /// <summary>
    /// Not kept between requests: Page_Load creates it each time, and ASP.NET runs Page_Load before
    /// postback event handlers, so btnSearch_Click finds it set.
    /// </summary>
    MediSwitch mediswitch;
    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Bound only on the first request; on postbacks the items come back from view state,
            // which keeps the user's selection.
            if (!IsPostBack)
                BindMedicalAids();
            mediswitch = new MediSwitch();
            // Runs on every request, so on any later postback while the service is online it
            // re-enables btnSearch even after a search has disabled it.
            if (mediswitch.isOnline())
            {
                globe.ForeColor = System.Drawing.Color.Green;
                ddMedicalAids.Enabled = true;
                txtMemberNo.Disabled = false;
                btnSearch.Enabled = true;
            }
            else
            {
                globe.ForeColor = System.Drawing.Color.Red;
                ddMedicalAids.Enabled = false;
                txtMemberNo.Disabled = true;
                btnSearch.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
        }
    }

    private void BindMedicalAids()
    {
        try
        {
            // The scheme list comes from oMedicalAdministrator rows matched on msMSVAllowed = "1".
            // Each item's value is msDestinationCode, which the search sends as the scheme code
            // and the import uses to look up schemes.
            DataTable dtms = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oMedicalAdministrator), "msMSVAllowed", "1", "medSchemeName", "pal_", false);
            ddMedicalAids.DataSource = dtms;
            ddMedicalAids.DataTextField = "medSchemeName";
            ddMedicalAids.DataValueField = "msDestinationCode";
            ddMedicalAids.DataBind();
            // Inserted after DataBind so the binding does not clear it; its empty value marks that
            // no scheme is chosen.
            ddMedicalAids.Items.Insert(0, new ListItem("select medical aid..", ""));
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
        }
    }

    protected void btnSearch_Click(object sender, EventArgs e)
    {
        try
        {
            string pMedSchemeCode = ddMedicalAids.SelectedValue;
            string pMedSchemeMemberNumber = txtMemberNo.Value;
            string pPatientDetails = "";
            string pPatientTitle = "";
            string pPatientSurname = "";
            string pPatientInitials = "";
            string pPatientFirstName = "";
            string pPatientDoB = "";
            string pPatientID = "";
            string pPatientGender = "";
            string pMedSchemeStatusCode = "";
            string pMedSchemeTerminationDate = "";
            string pMedSchemeEffectiveDate = "";
            bool hasInformation = false;

            // Checked again because the service state can change after the page loaded; when
            // offline the click does nothing and shows no message.
            if (mediswitch.isOnline())
            {
                // get patient data
                pPatientDetails = mediswitch.MSVPatientDataSingle(pMedSchemeCode, pMedSchemeMemberNumber, "");
                // The placeholder keeps index 0, so an item count above 1 later means at least one
                // patient line was found.
                ddPatientDetails.Items.Clear();
                ddPatientDetails.Items.Add(new ListItem("select patient..", ""));
                using (StringReader reader = new StringReader(pPatientDetails.ToString()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each reply line is a pipe-separated record whose first field names its
                        // type; H, S, E and unknown types are skipped.
                        string[] myArray = line.Split('|');
                        switch (myArray[0])
                        {
                            case "H": break;
                            case "S": break;
                            case "E": break;
                            case "M":
                                // A line with fewer than 16 fields throws here, and the outer
                                // catch ends parsing, leaving the result panels as they were.
                                lblMainMedScheme.Text = myArray[15].Length > 0 ? myArray[15] : "N/A";
                                break;
                            case "P":
                                pPatientTitle = myArray[1];
                                pPatientSurname = myArray[2];
                                pPatientInitials = myArray[3];
                                pPatientFirstName = myArray[4];
                                pPatientDoB = myArray[5];
                                pPatientID = myArray[6];
                                pPatientGender = myArray[7];
                                pMedSchemeStatusCode = myArray[8];
                                pMedSchemeTerminationDate = myArray[9];
                                pMedSchemeEffectiveDate = myArray[10];
                                // The item value is the whole raw line, so later handlers can
                                // re-split it by the same field positions; the text reads surname,
                                // first name, a dash, then the date of birth.
                                ddPatientDetails.Items.Add(new ListItem(pPatientSurname + " " + pPatientFirstName + " - " + pPatientDoB, line));
                                // add to list
                                break;
                            case "RV":
                                // This flag only decides which not-found message is shown.
                                hasInformation = myArray[1] == "02";

                                // determine validation method
                                switch (myArray[6])
                                {
                                    // Field 6 picks the validation method text; any other value
                                    // leaves the label as it was.
                                    case "01": lblValidationMethod.Text = "CDV - Check Digit Verification"; break;
                                    case "02": lblValidationMethod.Text = "CHF - Card Holder File"; break;
                                    case "03": lblValidationMethod.Text = "SO - Switch out to Medical Scheme"; break;
                                }
                                lblDisclaimer.Text = myArray[3];
                                break;
                            default: break;
                        }
                    }
                }

                // For example, the placeholder plus two patients gives a count of 3, so the import
                // panel shows and search is disabled. With only the placeholder (count 1) the
                // not-found label shows and search stays enabled.
                divImport.Visible = ddPatientDetails.Items.Count > 1;
                lblNotFound.Visible = !divImport.Visible;
                btnSearch.Enabled = !divImport.Visible;
                // When no patient is listed, the RV flag decides between the valid-but-no-details
                // message and the plain not-found one.
                if (lblNotFound.Visible) if (hasInformation) lblNotFound.Text = "The member number is valid, however, no patients details are transferrable from the medical aid. Please manually complete all patient details as required"; else lblNotFound.Text = "No Valid Patient Information Found.";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
        }
    }
    protected void btnImport_Click(object sender, EventArgs e)
    {
        try
        {
            // SelectedValue is the raw P line stored by the search; with the placeholder selected
            // the split yields one field, myArray[1] throws and nothing is imported.
            string[] myArray = ddPatientDetails.SelectedValue.Split('|');
            string pPatientTitle = myArray[1];
            string pPatientSurname = myArray[2];
            string pPatientInitials = myArray[3];
            string pPatientFirstName = myArray[4];
            string pPatientDoB = myArray[5];
            string pPatientID = myArray[6];
            string pPatientGender = myArray[7];
            string pMedSchemeStatusCode = myArray[8];
            string pMedSchemeTerminationDate = myArray[9];
            string pMedSchemeEffectiveDate = myArray[10];
            // Each ticked box writes one field into a control found by ID on the parent; a missing
            // control throws and the catch skips every later step. The dependant code takes field
            // 1, the value held here as the title.
            if (chkDependantCode.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_MedicalAidIfapplicable_DependantCode")).Text = pPatientTitle;
            if (chkMedAidNo.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_MedicalAidIfapplicable_MembershipNumber")).Text = txtMemberNo.Value;
            if (chkSurname.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_Surname")).Text = pPatientSurname;
            if (chkFullName.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_FirstNames")).Text = pPatientFirstName;
            if (chkInitials.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_Initials")).Text = pPatientInitials;
            // Converts yyyyMMdd to dd/MM/yyyy, e.g. 19800115 becomes 15/01/1980; any other format
            // throws FormatException.
            if (chkDoB.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_DateofBirth")).Text = DateTime.ParseExact(pPatientDoB, "yyyyMMdd", null).ToString("dd/MM/yyyy");
            if (chkID.Checked) ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_IDPassportNumber")).Text = pPatientID;
            if (chkGender.Checked)
            {
                // Gender code M or F selects the item whose text is Male or Female, and the
                // selection is cleared if no item has that text; other codes leave the selection
                // alone.
                DropDownList ddGender = ((DropDownList)this.Parent.FindControl("PatientInformation_PatientDetails_Gender"));
                if (pPatientGender == "M") ddGender.SelectedIndex = ddGender.Items.IndexOf(ddGender.Items.FindByText("Male"));
                if (pPatientGender == "F") ddGender.SelectedIndex = ddGender.Items.IndexOf(ddGender.Items.FindByText("Female"));
            }
            // update medical scheme
            DropDownList pdMSN = (DropDownList)this.Parent.FindControl("PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName");
            // Runs whatever is ticked: the parent's scheme list is rebound to oMedicalScheme rows
            // matching the chosen destination code, with a "Select" item of value "0" put first
            // and no scheme selected.
            DataTable dtms = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oMedicalScheme), "msDestinationCode", ddMedicalAids.SelectedValue.ToString(), "name", "pal_", false);
            pdMSN.DataSource = dtms;
            pdMSN.DataTextField = "name";
            pdMSN.DataValueField = "code";
            pdMSN.DataBind();
            // The parent's upSurface UpdatePanel is refreshed next so that the changed fields
            // render in a partial postback.
            pdMSN.Items.Insert(0, new ListItem("Select", "0"));
            ((UpdatePanel)this.Parent.FindControl("upSurface")).Update();
            // Queues a call to the page's client-side setPlaceholders function once the response
            // loads; the key stops it being registered twice in one request.
            System.Web.UI.ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPlaceholders", "setPlaceholders();", true);
            // Allows one import per selection; choosing a patient again re-enables the button.
            btnImport.Enabled = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
        }
    }
    protected void ddPatientDetails_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Import is allowed only for a real patient; for the placeholder, the split below
            // throws and the comparison table stays hidden.
            btnImport.Enabled = ddPatientDetails.SelectedIndex > 0;
            string[] myArray = ddPatientDetails.SelectedValue.Split('|');
            string pPatientTitle = myArray[1];
            string pPatientSurname = myArray[2];
            string pPatientInitials = myArray[3];
            string pPatientFirstName = myArray[4];
            string pPatientDoB = myArray[5];
            string pPatientID = myArray[6];
            string pPatientGender = myArray[7];
            string pMedSchemeStatusCode = myArray[8];
            string pMedSchemeTerminationDate = myArray[9];
            string pMedSchemeEffectiveDate = myArray[10];
            // Current values are read from the parent form; an empty Gender list makes
            // SelectedItem null and throws.
            lblCurrentSurname.Text = ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_Surname")).Text;
            lblCurrentFullName.Text = ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_FirstNames")).Text;
            lblCurrentInitials.Text = ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_Initials")).Text;
            lblCurrentDoB.Text = ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_DateofBirth")).Text;
            lblCurrentID.Text = ((TextBox)this.Parent.FindControl("PatientInformation_PatientDetails_IDPassportNumber")).Text;
            lblCurrentGender.Text = ((DropDownList)this.Parent.FindControl("PatientInformation_PatientDetails_Gender")).SelectedItem.Text;
            lblCurrentDependantCode.Text = ((TextBox)this.Parent.FindControl("PatientInformation_MedicalAidIfapplicable_DependantCode")).Text;
            lblCurrentMedAidNo.Text = ((TextBox)this.Parent.FindControl("PatientInformation_MedicalAidIfapplicable_MembershipNumber")).Text;
            lblNewSurname.Text = pPatientSurname;
            lblNewFullName.Text = pPatientFirstName;
            lblNewInitials.Text = pPatientInitials;
            // Uses the same conversion as the import, so the new date text is in the same form the
            // import would write.
            lblNewDoB.Text = DateTime.ParseExact(pPatientDoB, "yyyyMMdd", null).ToString("dd/MM/yyyy");
            lblNewID.Text = pPatientID;
            // A code other than M or F leaves the label with its previous text.
            if (pPatientGender == "M") lblNewGender.Text = "Male";
            if (pPatientGender == "F") lblNewGender.Text = "Female";
            lblNewDependantCode.Text = pPatientTitle;
            lblNewMedAidNo.Text = txtMemberNo.Value;
            lblEffectiveDate.Text = pMedSchemeEffectiveDate;
            // The termination date is shown in brackets, or left blank when none is given.
            lblTerminationDate.Text = pMedSchemeTerminationDate.Length > 0 ? "(" + pMedSchemeTerminationDate + ")" : "";
            // Must follow the label assignments, since SetColors compares the current and new
            // label text.
            SetColors(pMedSchemeTerminationDate, pMedSchemeStatusCode);
            changeTable.Visible = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
        }
    }

    #region FUNCTIONS
    /// <summary>
    /// Colours the termination date by whether it has passed, shows the raw status code, and marks
    /// each new value that differs from the current one.
    /// </summary>
    private void SetColors(string pMedSchemeTerminationDate, string pMedSchemeStatusCode)
    {
        try
        {
            DateTime today = DateTime.Now;
            DateTime termDate = new DateTime(1900, 1, 1);                                   // initialise date just in case
            // On failure TryParse sets termDate to DateTime.MinValue, so an empty or unparseable
            // date counts as passed and shows red; parsing uses the current culture.
            DateTime.TryParse(pMedSchemeTerminationDate, out termDate);                     // if we can't parse it, no one cares 
            if (termDate < today) lblTerminationDate.ForeColor = System.Drawing.Color.Red; // termination date has passed, show dates in red
            else lblTerminationDate.ForeColor = System.Drawing.Color.Orange;                // termination date lies in the future, show dates in orange
            lblStatus.Text = pMedSchemeStatusCode;
            // A colour is set only when the values differ and is never reset here; the membership
            // number is marked orange instead of green.
            if (lblCurrentSurname.Text != lblNewSurname.Text) lblNewSurname.ForeColor = System.Drawing.Color.Green;                         // changed, show in green
            if (lblCurrentFullName.Text != lblNewFullName.Text) lblNewFullName.ForeColor = System.Drawing.Color.Green;
            if (lblCurrentInitials.Text != lblNewInitials.Text) lblNewInitials.ForeColor = System.Drawing.Color.Green;
            if (lblCurrentDoB.Text != lblNewDoB.Text) lblNewDoB.ForeColor = System.Drawing.Color.Green;
            if (lblCurrentID.Text != lblNewID.Text) lblNewID.ForeColor = System.Drawing.Color.Green;
            if (lblCurrentGender.Text != lblNewGender.Text) lblNewGender.ForeColor = System.Drawing.Color.Green;
            if (lblCurrentDependantCode.Text != lblNewDependantCode.Text) lblNewDependantCode.ForeColor = System.Drawing.Color.Green;
            if (lblCurrentMedAidNo.Text != lblNewMedAidNo.Text) lblNewMedAidNo.ForeColor = System.Drawing.Color.Orange;
        }
        catch (Exception ex)
        {
            exception.HandleException("mediswitch msv:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
        }
    }
    #endregion

}
