/*
 * Server-side event handlers for the claims side of an account enquiry control. They reorder
 * billing lines, react to edit-line field changes, build a PDF statement to download or email, and
 * submit, resubmit, reverse and inspect Mediswitch claims. Most handlers read the current Account,
 * query xData with comma-joined field and value criteria, then rebind repeaters and refresh update
 * panels. Claim actions share the mediswitch field, which they create only when it is null. Nested
 * claim-history repeaters load their rows in DataBinding handlers through Eval on the parent row.
 * On any exception a handler logs through HandleException and redirects to /error without ending
 * the response.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;
using framework_business;
using framework_library;
using Telerik.Web.UI;
using System.Linq;
using System.Collections.Generic;

public partial class controls_module_enquiry : framework_business.ICanvasBase, framework_business.IControlBase
{
    /// <summary>
    /// Moves the clicked line one place down by swapping its sequence with the next visible line
    /// for the same surface item and date of service. Example: lines with sequences 1, 2 and 3, and
    /// the clicked line is 2. The loop matches it and keeps 2, then at the next row it stores 3,
    /// writes 2 to that row and writes 3 to the clicked line. If the clicked line is last, the loop
    /// ends with no change.
    /// </summary>
    protected void lnkMoveDown_Click(object sender, EventArgs e)
    {
        try
        {
            // Any sender that is not a LinkButton is ignored, and the page does not refresh.
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lb = (LinkButton)sender;
                // CommandArgument is expected as itemId,surfaceItemId,dateOfService,sequence; a
                // comma inside the date would shift the later fields and break the int parsing.
                string[] args = lb.CommandArgument.ToString().Split(',');

                int itemId = int.Parse(args[0]);
                int surfaceItemId = int.Parse(args[1]);
                string dateOfService = args[2];
                int sequence = int.Parse(args[3]);

                int iBeforeSeq = 0;
                int iAfterSeq = 0;
                bool iFound = false;
                // Ordering by sequence makes the row after the clicked one the next higher
                // sequence, and the trailing 1 matches isVisible so hidden lines are skipped.
                foreach (oAccount row in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,dateOfService,isVisible", surfaceItemId.ToString() + "," + dateOfService.ToString() + ",1", "sequence", "pal_", false))
                {
                    // This check comes before the match test, so it first fires on the row after
                    // the clicked one and never swaps the clicked row with itself.
                    if (iFound)
                    {
                        iAfterSeq = row.sequence;
                        row.sequence = iBeforeSeq;
                        xData.UpdateTyped("recId", row.recId.ToString(), typeof(oAccount), row, "pal_", false);

                        // Reloads the clicked line by its recId so it can take the neighbour's old
                        // sequence.
                        foreach (oAccount a in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", itemId.ToString(), "", "pal_", false))
                        {
                            a.sequence = iAfterSeq;
                            xData.UpdateTyped("recId", itemId.ToString(), typeof(oAccount), a, "pal_", false);
                        }

                        // Stops after one swap so the line moves a single place.
                        break;
                    }

                    if (itemId == row.recId)
                    {
                        iFound = true;
                        iBeforeSeq = row.sequence;
                    }
                }

                // After the swap, totals, bound data and form fields are rebuilt from Account;
                // without an account the user is sent home.
                if (Account != null)
                {
                    oAccount sa = Account;

                    UpdateRunningTotals(sa);
                    BindAccountData(sa);
                    PopulatePageFormValues(ref sa);
                }
                else
                    Response.Redirect("/home", false);

            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Recalculates the edit-line amount with false, while a service-site change passes true.
    /// </summary>
    protected void txtEditLineModMinutes_TextChanged(object sender, EventArgs e) => CalculateAmountEditLine(false);

    /// <summary>
    /// Shows and requires the external cause field only when a selected ICD10 code is flagged
    /// isExternal in the code table.
    /// </summary>
    protected void ddEditLineICD10_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Reset first, so removing the last external code hides the field and clears its text.
        divEditLineExternalCause.Visible = false;
        reqtxtEditLineExternalCause.Enabled = false;
        txtEditLineExternalCause.Text = "";
        foreach (ListItem li in ddEditLineICD10.Items)
        {
            if (li.Selected)
            {
                foreach (oICD10 od in xData.GetTypedByCriteriaSpecific("recId", typeof(oICD10), "icdCode", li.Value, "", "pal_", false))
                {
                    if (od.isExternal)
                    {
                        divEditLineExternalCause.Visible = true;
                        reqtxtEditLineExternalCause.Enabled = true;
                        txtEditLineExternalCause.Focus();
                        // The break leaves only the inner lookup; later selected codes are still
                        // checked, but they can only set the field visible again.
                        break;
                    }
                }
            }
        }
        // Refreshes the edit update panel so the partial postback renders the visibility change.
        upEdit.Update();
    }

    protected void lstEditLineICD10_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Recalculates the edit-line amount for the new site and refreshes the edit panel.
    /// </summary>
    protected void ddEditLineServiceSite_SelectedIndexChanged(object sender, EventArgs e)
    {
        CalculateAmountEditLine(true);
        upEdit.Update();
    }

    /// <summary>
    /// CreateStatement fills filePath and fileName through ref; only when it returns true is the
    /// PDF streamed to the browser as an attachment.
    /// </summary>
    protected void btnCreateStatement_Click(object sender, EventArgs e)
    {
        try
        {
            string fileName = string.Empty;
            string filePath = string.Empty;

            if (CreateStatement(ref filePath, ref fileName))
            {
                Response.Clear();
                Response.ContentType = "Application/pdf";
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + fileName);
                // The path is plain concatenation, so filePath must already end with a separator.
                Response.TransmitFile(filePath + fileName);
                Response.Flush();
                // Suppressing content and completing the request stop the page markup from being
                // appended after the PDF bytes.
                Response.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();

                // The note is written after the file is sent, so it is recorded even though the
                // page is not re-rendered.
                if (Account != null)
                {
                    oAccount sa = Account;
                    AddCreateStatementNote(sa.surfaceItemId, "Medical Statement", "A medical statement was created.", filePath, fileName);
                }
            }


        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Builds the statement, fills an email template and sends it with the PDF attached to the
    /// ticked recipients. A note is recorded and success labels are set only when the send reports
    /// success.
    /// </summary>
    protected void btnEmailStatement_Click(object sender, EventArgs e)
    {
        try
        {
            string fileName = string.Empty;
            string filePath = string.Empty;
            bool medical = false;
            bool patient = false;
            bool practice = false;

            // Create the statement
            if (CreateStatement(ref filePath, ref fileName))
            {
                // Build the email to send.
                oAccount sa = Account;
                string emailBody = string.Empty;
                // Of the billing templates ordered by name, the last one whose name contains
                // "email statement" (case ignored) wins; if none match, the body stays empty.
                foreach (oTemplate st in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)framework_business.pNums.TemplateType.Billing).ToString(), "templateName", "pal_", false))
                {
                    if (st.templateName.ToLower().Contains("email statement"))
                        emailBody = st.templateContent;
                }

                // The statement date comes from the form and replaces {Date} in yyyy/MM/dd form.
                DateTime statementDate = utils.formatStringToDate(txtStatementDate.Value);

                // Account field codes are merged before the fixed placeholders, and {Message} is
                // replaced last. Placeholders typed into the user's message therefore stay
                // literal.
                utils.MergeHTMData(ref emailBody, utils.BuildFieldCodeList(sa, true));
                emailBody = emailBody.Replace("{Date}", statementDate.ToString("yyyy/MM/dd"));
                // Root-relative image sources are prefixed with the WebAddy setting so images
                // resolve when the mail is opened outside the site.
                emailBody = emailBody.Replace("src=\"/images/", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images/");
                emailBody = emailBody.Replace("src=\"/upload/image/", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/upload/image/");
                emailBody = emailBody.Replace("{Message}", txtEmailBodyMessage.Value);

                oEmail email = new oEmail();
                email.Body = emailBody;
                email.Attachments.Add(filePath + fileName);
                email.Subject = "Medical Statement";
                email.fromAddress = ConfigurationManager.AppSettings["from"];
                // Recipients build up in one toAddress string, joined with ";" after the first
                // address.
                email.toAddress = string.Empty;

                if (chkEmailMedicalAid.Checked)
                {
                    // Each scheme matching the account's medCode is checked; a valid email
                    // overwrites toAddress, so with several matches the last valid one is used.
                    // When no scheme matches, no label is set and medical stays false.
                    foreach (oMedicalScheme o in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme), "code", sa.medCode, "", "pal_", false))
                    {
                        if (o.email != string.Empty && utils.validateEmail(o.email))
                        {
                            email.toAddress = o.email;
                            medical = true;
                        }
                        else
                        {
                            lblEmailResultMedical.Text = "Invalid email for medical aid, or no email has been provided.";
                            lblEmailResultMedical.ForeColor = System.Drawing.Color.Red;
                        }

                    }
                }

                if (chkEmailPatient.Checked)
                {
                    // The account holder's address is validated before it is appended; a failure
                    // only sets the red label and the other recipients still receive the mail.
                    if (utils.validateEmail(sa.email))
                    {
                        if (email.toAddress == string.Empty)
                            email.toAddress = sa.email;
                        else
                            email.toAddress += ";" + sa.email;

                        patient = true;
                    }
                    else
                    {
                        lblEmailResultPatient.Text = "Invalid email for the account holder, or no email has been provided.";
                        lblEmailResultPatient.ForeColor = System.Drawing.Color.Red;
                    }

                }

                // The practice address comes from the admin setting and is added without
                // validation.
                if (chkEmailPractice.Checked)
                {
                    if (email.toAddress == string.Empty)
                        email.toAddress = ConfigurationManager.AppSettings["admin"];
                    else
                        email.toAddress += ";" + ConfigurationManager.AppSettings["admin"];

                    practice = true;
                }

                email.bccAddress = ConfigurationManager.AppSettings["bcc"];
                // Success labels and the note depend on SendAnEmail returning true; red failure
                // labels set above stay as they are either way.
                if (communication.SendAnEmail(email))
                {
                    AddCreateStatementNote(sa.surfaceItemId, email.Subject, email.Body, filePath, fileName);
                    emailResults.Attributes["display"] = "normal";

                    if (practice)
                    {
                        lblEmailResultPractice.Text = "Email to Practice: Successful.";
                        lblEmailResultPractice.ForeColor = System.Drawing.Color.Green;
                    }
                    if (patient)
                    {
                        lblEmailResultPatient.Text = "Email to Account Holder: Successful.";
                        lblEmailResultPatient.ForeColor = System.Drawing.Color.Green;
                    }
                    if (medical)
                    {
                        lblEmailResultMedical.Text = "Email to Medical Aid: Successful.";
                        lblEmailResultMedical.ForeColor = System.Drawing.Color.Green;
                    }

                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }

    }


    /// <summary>
    /// Always creates a fresh MediSwitch and uses its online check to colour the globe and to
    /// enable claim submission. It then binds both claim lists and opens the claim modal through a
    /// startup script.
    /// </summary>
    protected void btnNewClaim_Click(object sender, EventArgs e)
    {
        try
        {
            mediswitch = new MediSwitch();
            if (mediswitch.isOnline())
            {
                globe.ForeColor = System.Drawing.Color.Green;
                globe.ToolTip = "Mediswitch Online";
                btnSubmitClaims.Enabled = true;

            }
            else
            {
                globe.ForeColor = System.Drawing.Color.Red;
                globe.ToolTip = "Mediswitch Offline";
                btnSubmitClaims.Enabled = false;
            }

            BindClaimHistory();
            BindClaimables();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myClaimModal", "$('#modClaim').modal();", true);
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Binds the claim history for the account's surface item, newest claimLogId first. With no
    /// account the repeater keeps whatever it held before.
    /// </summary>
    private void BindClaimHistory()
    {
        try
        {

            if (Account != null)
            {
                oAccount oa = Account;

                lblClaimHeading.Text = "for " + oa.patientName + " " + oa.patientSurname;
                ArrayList chl = xData.GetTypedByCriteriaSpecific("surfaceItemId", typeof(oAccountClaimHistory), "surfaceItemId", oa.surfaceItemId.ToString(), "claimLogId DESC", "v_", false);
                rptClaimHistoryMain.DataSource = chl;
                rptClaimHistoryMain.DataBind();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the claimable lines ordered by date of service. The MSV label is shown when no
    /// verified record exists for the surface item; this method never hides it.
    /// </summary>
    private void BindClaimables()
    {
        try
        {

            if (Account != null)
            {
                oAccount oa = Account;
                ArrayList cla = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccountsClaimable), "surfaceItemId", oa.surfaceItemId.ToString(), "dateOfService", "v_", false);
                rptClaimable.DataSource = cla;
                rptClaimable.DataBind();

                if (xData.GetTypedByCriteriaSpecific("surfaceItemId", typeof(oAccountsVerifiedMSV), "surfaceItemId", oa.surfaceItemId.ToString(), "", "v_", false).Count == 0)
                    lblMSVVerified.Visible = true;
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    protected void rptClaimable_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
    }

    protected void rptClaimable_PreRender(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Submits each ticked claimable row. The first visible account line with the row's invoice
    /// number is loaded and sent through ClaimPatientDataSingle. A result without "|" is taken as
    /// error text and shown on that row; otherwise a claim note is added. When no line matches, a
    /// new empty oAccount is sent.
    /// </summary>
    protected void btnSubmitClaims_Click(object sender, EventArgs e)
    {
        try
        {
            if (mediswitch == null)
                mediswitch = new MediSwitch();

            bool errorsOccurred = false;

            //Loop through the repeater items controls on rptClaimable
            foreach (RepeaterItem item in rptClaimable.Items)
            {
                // chkId, lblInvoiceNo and lblError must exist in each item template; a missing
                // control gives a null reference and the error redirect.
                CheckBox chkItem = (CheckBox)item.FindControl("chkId");

                if (chkItem.Checked)
                {

                    Label lblInvoiceNo = (Label)item.FindControl("lblInvoiceNo");

                    string invoiceNo = lblInvoiceNo.Text;
                    oAccount oa = new oAccount();
                    foreach (oAccount ia in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo,isVisible", invoiceNo + ",1", "", "pal_", false))
                    {
                        oa = ia;
                        break;
                    }

                    string ret = mediswitch.ClaimPatientDataSingle(oa, true);
                    if (!ret.Contains("|"))
                    {//Error has occurred
                        errorsOccurred = true;
                        Label lblError = (Label)item.FindControl("lblError");
                        lblError.Text = ret;
                    }
                    else
                        AddClaimNote(oa.surfaceItemId, "Claim Submitted", "Claim Submitted through Mediswitch");
                }


            }

            // Rebinding recreates the repeater items, so it is skipped when any row failed; this
            // keeps the per-row error messages on screen.
            if (!errorsOccurred)
            {
                BindClaimHistory();
                BindClaimables();

            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sets each history row's action buttons from its status, then hides repeated values between
    /// neighbouring rows.
    /// </summary>
    protected void rptClaimHistory_PreRender(object sender, EventArgs e)
    {
        try
        {
            Repeater rptClaimHistory = (Repeater)sender;

            foreach (RepeaterItem ri in rptClaimHistory.Items)
            {
                Label lblResultCode = (Label)ri.FindControl("lblClaimResponse");
                HiddenField hfResultCode = (HiddenField)ri.FindControl("hfClaimResultCode");
                HiddenField hfCLRespParty = (HiddenField)ri.FindControl("hfClaimResponseParty");
                HiddenField hfReversalAllowed = (HiddenField)ri.FindControl("hfReversalAllowed");
                LinkButton btnReverse = (LinkButton)ri.FindControl("btnClaimReverse");
                LinkButton btnForceResponse = (LinkButton)ri.FindControl("btnClaimForceResponse");
                LinkButton btnResubmit = (LinkButton)ri.FindControl("btnClaimResubmit");

                if (lblResultCode.Text == "Queued")
                {
                    //This can be queued for 2 reasons.
                    //1. This the claim went through triple response out of sequence.
                    //2. There was a missing BHFPracticeNo added to the claim, again out of sequence.

                    btnForceResponse.Visible = true;
                    btnResubmit.Visible = false;
                    btnReverse.Visible = false;
                }
                else
                {
                    // Outside the Queued case, reversal is offered only for the listed medical aid
                    // outcomes, and resubmission only for a patient rejection.
                    btnForceResponse.Visible = false;

                    if (hfCLRespParty.Value == "02")//Medical Aid
                    {
                        if (hfResultCode.Value == "03" || hfResultCode.Value == "04" || hfResultCode.Value == "05" || hfResultCode.Value == "07")
                        {
                            //03 - Partially Paid
                            //04 - Fully Paid
                            //05 - Processed
                            //07 - Paid
                            btnReverse.Visible = true;
                            btnResubmit.Visible = false;
                        }
                        else
                        {
                            btnReverse.Visible = false;
                            btnResubmit.Visible = false;
                        }
                    }
                    else
                    {
                        if (hfCLRespParty.Value == "01" && hfResultCode.Value == "03")
                        {
                            //01 - Patient // 03 - Rejected
                            //Patients rejected claims can be resubmitted.
                            btnReverse.Visible = false;
                            btnResubmit.Visible = true;
                        }
                        else
                        {
                            btnReverse.Visible = false;
                            btnResubmit.Visible = false;
                        }
                    }
                }

                // A ReversalAllowed value of exactly "False" overrides any earlier decision and
                // hides the reverse button.
                if (hfReversalAllowed.Value == "False")
                    btnReverse.Visible = false;

            }

            //Remove duplicate invoice numbers
            for (int i = rptClaimHistory.Items.Count - 2; i >= 0; i--)
            {
                RepeaterItem currItem = rptClaimHistory.Items[i];
                RepeaterItem nextItem = rptClaimHistory.Items[i + 1];
                Label currInvoiceNo = (Label)currItem.FindControl("lblInvoiceNo");
                Label nextInvoiceNo = (Label)nextItem.FindControl("lblInvoiceNo");
                Label currDateOfService = (Label)currItem.FindControl("lblDateOfService");
                Label nextDateOfService = (Label)nextItem.FindControl("lblDateOfService");
                Label currICD = (Label)currItem.FindControl("lblICD");
                Label nextICD = (Label)nextItem.FindControl("lblICD");
                LinkButton btnReverse = (LinkButton)nextItem.FindControl("btnClaimReverse");

                if (currInvoiceNo.Text == nextInvoiceNo.Text)
                {
                    nextInvoiceNo.Visible = false;
                    btnReverse.Visible = false;
                }
                if (currDateOfService.Text == nextDateOfService.Text)
                    nextDateOfService.Visible = false;

                if (currICD.Text == nextICD.Text)
                    nextICD.Visible = false;
            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The link's CommandArgument carries the claimLogId to reverse; both lists are rebound
    /// afterwards to show the new state.
    /// </summary>
    protected void btnClaimReverse_Click(object sender, EventArgs e)
    {
        try
        {

            if (mediswitch == null)
                mediswitch = new MediSwitch();

            LinkButton lb = (LinkButton)sender;
            string claimLogId = lb.CommandArgument;

            mediswitch.ReverseClaim(claimLogId);

            BindClaimHistory();
            BindClaimables();

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// ProcessDelayed takes nothing from the clicked row, then both claim lists are rebound.
    /// </summary>
    protected void btnClaimForceResponse_Click(object sender, EventArgs e)
    {
        try
        {

            if (mediswitch == null)
                mediswitch = new MediSwitch();

            mediswitch.ProcessDelayed();

            BindClaimHistory();
            BindClaimables();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Repeater.OnDataBinding raises this event before building its items, so a DataSource set here
    /// is used without a separate DataBind call. Eval reads from the parent history row.
    /// </summary>
    protected void rptClaimHistoryDetails_DataBinding(object sender, EventArgs e)
    {
        try
        {

            Repeater rp = (Repeater)sender;
            // The cast to int throws if invoiceNo is missing or not an int, which sends the user
            // to the error page.
            int invoiceNo = (int)Eval("invoiceNo");

            List<oDynamicParam> parms = new List<oDynamicParam>();
            oDynamicParam parm = new oDynamicParam();
            parm.paramDisplayName = "invoiceNo"; parm.paramObject = invoiceNo;
            parms.Add(parm);
            ArrayList claimlog = xData.GetTypedCollectionByProc("surfaceItemId", typeof(oAccountsClaimable), "sp_GetClaimResultDetails", parms, "v_", false);
            rp.DataSource = claimlog;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }

    }


    /// <summary>
    /// Adds a line break after each non-empty response label so stacked responses render on
    /// separate lines; empty labels get none, which avoids blank lines.
    /// </summary>
    protected void rptClaimHistoryDetails_PreRender(object sender, EventArgs e)
    {
        try
        {
            Repeater rptClaimHistoryDetails = (Repeater)sender;

            foreach (RepeaterItem ri in rptClaimHistoryDetails.Items)
            {
                Label lblResultCode = (Label)ri.FindControl("lblClaimResponse");

                if (lblResultCode.Text != "")
                    lblResultCode.Text += "<br/>";
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Rebinds the main accounts list and refreshes its panel so claim changes show once the modal
    /// closes.
    /// </summary>
    protected void btnCloseClaims_Click(object sender, EventArgs e)
    {
        rptAccounts.DataBind();
        upAccounts.Update();

    }


    /// <summary>
    /// Resubmits the claim whose invoice number is in CommandArgument. Unlike submission from the
    /// claimable list, the lookup does not filter on isVisible. Errors go to the clicked row, found
    /// through NamingContainer; on success both lists are rebound.
    /// </summary>
    protected void btnClaimResubmit_Click(object sender, EventArgs e)
    {
        try
        {
            if (mediswitch == null)
                mediswitch = new MediSwitch();

            LinkButton lb = (LinkButton)sender;
            string invoiceNo = lb.CommandArgument;


            oAccount oa = new oAccount();

            foreach (oAccount ia in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo", invoiceNo, "", "pal_", false))
            {
                oa = ia;
                break;
            }
            string ret = mediswitch.ClaimPatientDataSingle(oa, true);

            RepeaterItem ri = (RepeaterItem)lb.NamingContainer;
            if (!ret.Contains("|"))
            {//Error has occurred
                Label lblError = (Label)ri.FindControl("lblClaimHistoryError");
                lblError.Text = ret;
            }
            else
            {
                BindClaimHistory();
                BindClaimables();
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the response headers for the parent claim log ordered by recId descending and keeps
    /// only the first. Only the latest header is shown; with no headers the repeater is empty.
    /// </summary>
    protected void rptClaimResponseHeader_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater rp = (Repeater)sender;
            int claimLogId = (int)Eval("claimLogId");
            ArrayList claimresponseheader = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccountClaimResponseHeader), "claimLogId", claimLogId.ToString(), "recId DESC", "v_", false);
            ArrayList lh = new ArrayList();
            foreach (object i in claimresponseheader)
            {
                lh.Add(i);
                break;
            }
            rp.DataSource = lh;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the response detail lines for the parent header's responseId, in recId order.
    /// </summary>
    protected void rptClaimResponseDetail_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater rp = (Repeater)sender;
            int responseId = (int)Eval("responseId");
            ArrayList claimresponsedetail = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccountClaimResponseDetail), "responseId", responseId.ToString(), "recId", "v_", false);
            rp.DataSource = claimresponsedetail;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Selects error rows whose recId equals the parent detail row's recId.
    /// </summary>
    protected void rptCLaimResponseErrors_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater rp = (Repeater)sender;
            int detailId = (int)Eval("recId");
            ArrayList claimresponseerrors = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccountClaimResponseErrors), "recId", detailId.ToString(), "recId", "v_", false);
            rp.DataSource = claimresponseerrors;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only a successful PostBillingLine rebinds and clears the posting and closes the modifier
    /// modal; otherwise the modal stays open.
    /// </summary>
    protected void btnPostModifier_Click(object sender, EventArgs e)
    {
        try
        {
            if (PostBillingLine())
            {
                BindBillingLines();
                ClearPostings();

                txtBillingCode.Focus();
                upBilling.Update();
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "HideModModal", "$('#modModifiers').modal('hide')", true);
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the log entries for the parent row's invoice, newest claimLogId first.
    /// </summary>
    protected void rptClaimHistoryLog_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater rp = (Repeater)sender;
            int invoiceNo = (int)Eval("invoiceNo");
            ArrayList claimhistorylog = xData.GetTypedByCriteriaSpecific("claimLogId", typeof(oAccountClaimHistoryLog), "invoiceNo", invoiceNo.ToString(), "claimLogId DESC", "v_", false);
            rp.DataSource = claimhistorylog;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Totals the claimed, medical-liable and patient-liable amounts in the shared dTotal fields
    /// and writes them to the footer. Example: rows of 100.00 and 50.50 give a footer total of
    /// 150.50.
    /// </summary>
    protected void rptClaimResponseDetail_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            switch (e.Item.ItemType)
            {
                // Item and AlternatingItem run the same sums; separators and other item types fall
                // through the switch untouched.
                case ListItemType.Item:

                    var lblTreatmentClaimedAmount = (Label)e.Item.FindControl("lblTreatmentClaimedAmount");
                    if (lblTreatmentClaimedAmount != null)
                        dTotalAmount += Convert.ToDecimal(lblTreatmentClaimedAmount.Text);

                    var lblAuthAmountToProvider = (Label)e.Item.FindControl("lblAuthAmountToProvider");
                    if (lblAuthAmountToProvider != null)
                        dTotalMedicalLiable += Convert.ToDecimal(lblAuthAmountToProvider.Text);

                    var lblPatientLiableAmount = (Label)e.Item.FindControl("lblPatientLiableAmount");
                    if (lblPatientLiableAmount != null)
                        dTotalPatientLiable += Convert.ToDecimal(lblPatientLiableAmount.Text);

                    break;

                case ListItemType.AlternatingItem:

                    var lblTreatmentClaimedAmount1 = (Label)e.Item.FindControl("lblTreatmentClaimedAmount");
                    if (lblTreatmentClaimedAmount1 != null)
                        dTotalAmount += Convert.ToDecimal(lblTreatmentClaimedAmount1.Text);

                    var lblAuthAmountToProvider1 = (Label)e.Item.FindControl("lblAuthAmountToProvider");
                    if (lblAuthAmountToProvider1 != null)
                        dTotalMedicalLiable += Convert.ToDecimal(lblAuthAmountToProvider1.Text);

                    var lblPatientLiableAmount1 = (Label)e.Item.FindControl("lblPatientLiableAmount");
                    if (lblPatientLiableAmount1 != null)
                        dTotalPatientLiable += Convert.ToDecimal(lblPatientLiableAmount1.Text);

                    break;


                // The header resets the shared totals, so each nested detail repeater totals only
                // its own rows.
                case ListItemType.Header:
                    dTotalAmount = 0;
                    dTotalMedicalLiable = 0;
                    dTotalPatientLiable = 0;

                    break;

                case ListItemType.Footer:

                    Label Label1 = (Label)e.Item.FindControl("lblTotalAmount");
                    if (Label1 != null) Label1.Text = dTotalAmount.ToString();

                    Label Label2 = (Label)e.Item.FindControl("lblTotalMedicalLiable");
                    if (Label2 != null) Label2.Text = dTotalMedicalLiable.ToString();

                    Label Label3 = (Label)e.Item.FindControl("lblTotalPatientLiable");
                    if (Label3 != null) Label3.Text = dTotalPatientLiable.ToString();

                    break;
            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Fills the assistant registration and surname from the chosen item; the placeholder entry
    /// clears them.
    /// </summary>
    protected void ddModAssistant_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddModAssistant.SelectedItem.Text != "select an assistant...")
            {
                // The value is taken as prefix_registration and everything after the first
                // underscore is kept. For example, "12_MP123" gives "MP123"; with no underscore,
                // IndexOf returns -1 and the whole value is used.
                txtModAssistantRegistration.Text = ddModAssistant.SelectedValue.Substring((ddModAssistant.SelectedValue.IndexOf("_") + 1));
                txtModAssistantSurname.Text = ddModAssistant.SelectedItem.Text;
            }
            else
            {
                txtModAssistantRegistration.Text = "";
                txtModAssistantSurname.Text = "";
            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Same as the add-modifier assistant handler, but it fills the edit-modifier fields instead.
    /// </summary>
    protected void ddEditModAssistant_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddEditModAssistant.SelectedItem.Text != "select an assistant...")
            {
                txtEditModRegistration.Text = ddEditModAssistant.SelectedValue.Substring((ddEditModAssistant.SelectedValue.IndexOf("_") + 1));
                txtEditModSurname.Text = ddEditModAssistant.SelectedItem.Text;
            }
            else
            {
                txtEditModRegistration.Text = "";
                txtEditModSurname.Text = "";
            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

}
