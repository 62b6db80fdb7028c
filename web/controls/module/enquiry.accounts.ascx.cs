/*
 * Drives the account grid, the payment and allocation modal, and the new and edit billing-line
 * forms of the enquiry control. As each grid row binds, it adds to a running balance kept in
 * Session["bal"], colours amounts and liabilities, and shows only the action links its line type
 * allows. PreRender then hides actions on lines whose newest claim response carries certain codes,
 * and hides move links on rows with no same-date neighbour. The credit note and reversal handlers
 * load one line by record id, save a mirrored line and rewrite the comma-separated allocation
 * references on linked lines before rebinding the account. The post-billing handlers change the
 * modifier panels, recalculate amounts and edit the pending lines held in Session["billingLines"].
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using framework_library;
using framework_business;

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    #region Billings

    /// <summary>
    /// Runs once for each repeater row as it binds; rows without an hfType field are skipped. The
    /// running balance is this row's amount plus the total left in Session["bal"], so it depends on
    /// rows binding in display order and on whatever total was in session before the first row. For
    /// example, a starting total of 100.00 and rows of 50.00 and -30.00 show 150.00 and then
    /// 120.00.
    /// </summary>
    protected void rptAccounts_ItemDataBound(Object sender, RepeaterItemEventArgs e)
    {
        try
        {
            var hfType = e.Item.FindControl("hfType") as HiddenField;
            if (hfType != null)
            {
                var lblAmount = (Label)e.Item.FindControl("lblAmount");
                decimal amount = 0;
                // TryParse leaves amount at 0 when the label is not numeric, so such a row adds
                // nothing to the balance and counts as non-negative in the PM and CJ cases.
                Decimal.TryParse(lblAmount.Text, out amount);

                decimal bal = 0;
                // With no saved total, the first row's balance equals its own amount.
                if (utils.verifySession("bal"))
                    Decimal.TryParse(Session["bal"].ToString(), out bal);
                var lblRunBal = (Label)e.Item.FindControl("lblRunBal");
                lblRunBal.Text = utils.returnFormattedDecimal(Convert.ToString(amount + bal), false);
                // Stored as a decimal object; the next row reads it back through ToString and
                // TryParse.
                Session["bal"] = amount + bal;

                var lnkCreditNote = (LinkButton)e.Item.FindControl("lnkCreditNote");
                var lnkReversal = (LinkButton)e.Item.FindControl("lnkReversal");
                var lnkEditFinal = (LinkButton)e.Item.FindControl("lnkEditFinal");
                var lnkAllocate = (LinkButton)e.Item.FindControl("lnkAllocate");

                Label lblLiablePatient = (Label)e.Item.FindControl("lblLiablePatient");
                Label lblLiableScheme = (Label)e.Item.FindControl("lblLiableScheme");
                Label lblAllocated = (Label)e.Item.FindControl("lblAllocated");
                HiddenField hfAllocRef = (HiddenField)e.Item.FindControl("hfAllocRef");

                // Links are reset and chosen only when the credit note, reversal and edit links
                // all exist in the row; each type case below then turns on its own links.
                if (lnkCreditNote != null && lnkReversal != null && lnkEditFinal != null)
                {
                    lnkCreditNote.Visible = false;
                    lnkReversal.Visible = false;
                    lnkEditFinal.Visible = false;

                    switch (hfType.Value)
                    {
                        case "TI":
                            // Convert.ToDecimal throws on empty or non-numeric label text, which
                            // ends in the catch block and the error redirect.
                            decimal liablePat = Convert.ToDecimal(lblLiablePatient.Text);
                            if (liablePat > 0) lblLiablePatient.ForeColor = System.Drawing.Color.Red;

                            decimal liableSch = Convert.ToDecimal(lblLiableScheme.Text);
                            if (liableSch > 0) lblLiableScheme.ForeColor = System.Drawing.Color.Red;

                            decimal allocated = Convert.ToDecimal(lblAllocated.Text);
                            // An allocation equal to the amount shows blue and a positive partial
                            // one shows orange, while zero or over-allocation keeps the template
                            // colour; e.g. 200 of 200 is blue and 50 of 200 is orange.
                            if (allocated > 0 && allocated == amount) lblAllocated.ForeColor = System.Drawing.Color.Blue;
                            else if (allocated > 0 && allocated < amount) lblAllocated.ForeColor = System.Drawing.Color.Orange;

                            lnkCreditNote.Visible = true;
                            lnkReversal.Visible = false;
                            lnkEditFinal.Visible = true;
                            lnkAllocate.Visible = false;
                            break;
                        case "PM":
                            // A negative PM line can be reversed. It also gets the allocate link
                            // and shows red while its allocation reference is empty, and shows
                            // blue once it has one. Zero or positive PM lines show purple and
                            // cannot be allocated.
                            if (amount < 0)
                            {
                                if (hfAllocRef.Value == string.Empty)
                                {
                                    lnkAllocate.Visible = true;
                                    lblAmount.ForeColor = System.Drawing.Color.Red;
                                }
                                else
                                {
                                    lnkAllocate.Visible = false;
                                    lblAmount.ForeColor = System.Drawing.Color.Blue;
                                }
                                lnkCreditNote.Visible = false;
                                lnkReversal.Visible = true;
                            }
                            else
                            {
                                lblAmount.ForeColor = System.Drawing.Color.Purple;
                                lnkAllocate.Visible = false;
                            }
                            break;
                        case "DJ":
                            // Uses the same blue and orange allocation colouring as TI lines,
                            // parsing the label again for each comparison.
                            if (Convert.ToDecimal(lblAllocated.Text) > 0 && Convert.ToDecimal(lblAllocated.Text) == amount)
                                lblAllocated.ForeColor = System.Drawing.Color.Blue;
                            else if (Convert.ToDecimal(lblAllocated.Text) > 0 && Convert.ToDecimal(lblAllocated.Text) < amount)
                                lblAllocated.ForeColor = System.Drawing.Color.Orange;
                            lnkAllocate.Visible = false;
                            // Unlike TI lines, DJ lines leave the edit link hidden by the reset
                            // above.
                            lnkCreditNote.Visible = true;
                            break;
                        case "CJ":
                            // Same rules as PM, except that the credit note link is not touched
                            // here and stays hidden from the reset.
                            if (amount < 0)
                            {
                                if (hfAllocRef.Value == string.Empty)
                                {
                                    lnkAllocate.Visible = true;
                                    lblAmount.ForeColor = System.Drawing.Color.Red;
                                }
                                else
                                {
                                    lnkAllocate.Visible = false;
                                    lblAmount.ForeColor = System.Drawing.Color.Blue;
                                }
                                lnkReversal.Visible = true;
                            }
                            else
                            {
                                //reversal
                                lblAmount.ForeColor = System.Drawing.Color.Purple;
                                lnkAllocate.Visible = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Every handler here logs the failure and redirects with endResponse false, so no
            // thread abort is raised and the rest of the page lifecycle still runs.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the account line whose record id is the link's CommandArgument, then rebinds the
    /// grid and form from Account. A non-numeric argument makes int.Parse throw before anything is
    /// deleted. When Account is null, the delete has already run and the user is sent home.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            // Only a sender whose runtime type is exactly LinkButton is handled; any other sender
            // does nothing.
            if (sender.GetType() == typeof(LinkButton))
            {
                var lnkButton = (LinkButton)sender;
                var recId = int.Parse(lnkButton.CommandArgument);
                xData.DeleteTyped("recId", recId.ToString(), typeof(oAccount), "pal_", false);
                if (Account != null)
                {
                    var oA = Account;
                    BindAccountData(oA);
                    PopulatePageFormValues(ref oA);
                    pnlResult.Visible = true;
                    lblResult.Text = "The line was removed successfully.";
                }
                else
                    Response.Redirect("/home", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Credits one TI or DJ line. A clone of it is saved as a hidden CN line with the amount
    /// negated, a new invoice number and a back-reference to the original. The original is then
    /// hidden, marked fully allocated to the credit, removed from linked lines' assist lists and
    /// cleared of both liabilities.
    /// </summary>
    protected void lnkCreditNote_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var lnkButton = (LinkButton)sender;
                var recId = int.Parse(lnkButton.CommandArgument);

                if (Account != null)
                {
                    var oA = Account;
                    // Runs on oA before its surfaceItemId and userId are read for the credit line
                    // below.
                    PopulatePageFormValues(ref oA);
                    foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                    {
                        // Only positive, still-visible TI or DJ lines qualify. Because a credited
                        // line is hidden below, a second click on the same line falls to the else
                        // branch.
                        if (o.amount > 0 && o.isVisible && (o.procedureType == "TI" || o.procedureType == "DJ"))
                        {
                            //Add The Credit line
                            oAccount oC = (oAccount)utils.CloneObject(o);
                            // recId is reset before saving, and the id returned by SaveTyped
                            // becomes the credit's key; a result of 0 or less leaves the original
                            // line untouched.
                            oC.recId = 0;
                            // A 350.00 line yields a -350.00 credit, so the pair nets to zero in
                            // the running balance.
                            oC.amount = oC.amount * -1;
                            oC.procedureType = "CN";
                            oC.dateOfCapture = DateTime.Now;
                            oC.procedureDescription = "Credit Note";
                            oC.invoiceNo = xData.GetInvoiceNo(oC.dateOfCapture, oA.surfaceItemId, o.placeOfService, o.icd1, false);
                            oC.isVisible = false;
                            oC.userId = oA.userId;
                            // The credit points back at the original, and after the save the
                            // original points forward at the credit through allocatedReference.
                            oC.allocatedReference = o.recId.ToString();
                            oC.recId = xData.SaveTyped("recId", typeof(oAccount), oC, "pal_", false);
                            if (oC.recId > 0)
                            {
                                o.isVisible = false;
                                o.allocated = o.amount;
                                o.allocatedReference = oC.recId.ToString();

                                // allocatedAssistReference holds comma-separated entries written
                                // as id or id:value. Each line named there has this line's id
                                // stripped from its own list, so the lines no longer refer to the
                                // credited line.
                                if (o.allocatedAssistReference != string.Empty)
                                {
                                    //transfer assist reference
                                    string[] allocatedReferences = o.allocatedAssistReference.Split(char.Parse(","));
                                    foreach (string alloc in allocatedReferences)
                                    {
                                        int id = 0;
                                        if (alloc.Contains(":"))
                                            int.TryParse(alloc.Substring(0, alloc.IndexOf(":")), out id);
                                        else
                                            int.TryParse(alloc, out id);
                                        if (id > 0)
                                        {
                                            foreach (oAccount assist in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", id.ToString(), "", "pal_", false))
                                            {
                                                string[] allocatedAssists = assist.allocatedAssistReference.Split(char.Parse(","));
                                                string builder = string.Empty;
                                                foreach (string assistRef in allocatedAssists)
                                                {
                                                    // Unlike the outer loop, int.Parse is used here, so
                                                    // a malformed entry on the linked line throws and
                                                    // goes to the error path.
                                                    int assistId = 0;
                                                    if (assistRef.Contains(":"))
                                                        assistId = int.Parse(assistRef.Substring(0, assistRef.IndexOf(":")));
                                                    else
                                                        assistId = int.Parse(assistRef);
                                                    // Entries are rebuilt in their order without this
                                                    // line's id; e.g. "12:50,40,41:20" with o.recId 40
                                                    // becomes "12:50,41:20".
                                                    if (assistId != o.recId)
                                                        if (builder == string.Empty)
                                                            builder = assistRef;
                                                        else
                                                            builder = builder + "," + assistRef;
                                                }
                                                assist.allocatedAssistReference = builder;
                                                xData.UpdateTyped("recId", assist.recId.ToString(), typeof(oAccount), assist, "pal_", false);
                                            }
                                        }
                                    }
                                }
                                o.liablePat = 0;
                                o.liableMed = 0;
                                // The success message and rebind happen only when the update of
                                // the original line reports success.
                                if (xData.UpdateTyped("recId", o.recId.ToString(), typeof(oAccount), o, "pal_", false))
                                {
                                    pnlResult.Visible = true;
                                    lblResult.Text = "The Credit Note was successfully applied.";
                                    PopulatePageFormValues(ref oA);
                                    BindAccountData(oA);
                                }
                            }
                        }
                        else
                        {
                            // This branch runs once per loaded record, so when no record matches
                            // the id, no message is shown at all.
                            pnlResult.Visible = true;
                            lblResult.Text = "A Credit could not be applied. It could be zero amount or the line has already been credited.";
                        }
                    }
                }
                else
                    Response.Redirect("/home", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Reverses one negative PM or CJ line. Each line it was allocated to gets back the part
    /// recorded against this payment. A hidden PM line titled Payment Reversal is then saved,
    /// referencing the original, and the original is hidden and pointed at the reversal.
    /// </summary>
    protected void lnkReversal_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var lnkButton = (LinkButton)sender;
                var recId = int.Parse(lnkButton.CommandArgument);

                if (Account != null)
                {
                    var oA = Account;
                    foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                    {
                        // Only negative, still-visible PM or CJ lines qualify; the original is
                        // hidden after a reversal, so it cannot be reversed twice.
                        if (o.amount < 0 && o.isVisible && (o.procedureType == "PM" || o.procedureType == "CJ"))
                        {
                            //Reverse the payment returning the money to the allocations
                            if (o.allocatedReference != string.Empty)
                            {
                                string[] allocatedReferences = o.allocatedReference.Split(char.Parse(","));
                                // Starts at the payment's absolute size and drops by each amount
                                // handed back to a line.
                                decimal allocAmount = Math.Abs(o.amount);
                                foreach (string alloc in allocatedReferences)
                                {
                                    int recId1 = 0;
                                    if (alloc.Contains(":"))
                                        int.TryParse(alloc.Substring(0, alloc.IndexOf(":")), out recId1);
                                    else
                                        int.TryParse(alloc, out recId1);
                                    // Each referenced line is loaded, and its own allocation list
                                    // is rebuilt without this payment's entry.
                                    foreach (oAccount a in xData.GetTypedByCriteriaSpecific("recId", typeof (oAccount), "recId", recId1.ToString(), "", "pal_", false))
                                    {
                                        string[] allocatedRef = a.allocatedReference.Split(char.Parse(","));
                                        string builder = string.Empty;
                                        // Entries without a colon carry no amount and are always
                                        // kept; an entry with a colon is dropped only when its id
                                        // is this payment's.
                                        foreach (string id in allocatedRef)
                                            if (id.Contains(":"))
                                            {
                                                var recNo = int.Parse(id.Substring(0, id.IndexOf(":")));
                                                // The matched amount goes back to the line. It is
                                                // taken off allocated and added to liableMed
                                                // together with the whole current liablePat, which
                                                // is then zeroed. E.g. entry "55:100" on a line with
                                                // liablePat 20 and liableMed 0 gives liableMed 120,
                                                // liablePat 0 and allocated lower by 100.
                                                if (recNo == o.recId)
                                                {
                                                    var amt = Convert.ToDecimal(id.Substring(id.IndexOf(":") + 1));
                                                    allocAmount -= amt;
                                                    a.liableMed += amt + a.liablePat;
                                                    a.liablePat = 0;
                                                    a.allocated -= amt;
                                                }
                                                else if (builder == string.Empty) builder = id;
                                                else builder = builder + "," + id;
                                            }
                                            else if (builder == string.Empty) builder = id;
                                            else builder = builder + "," + id;
                                        a.allocatedReference = builder;
                                        xData.UpdateTyped("recId", a.recId.ToString(), typeof(oAccount), a, "pal_", false);
                                    }
                                }
                            }
                            // The reversal is a clone with the sign flipped, so a -500.00 payment
                            // produces a +500.00 line that cancels it in the running balance. It
                            // gets a new receipt number, is marked fully allocated to its own
                            // amount and carries no liabilities.
                            oAccount oC = (oAccount)utils.CloneObject(o);
                            oC.recId = 0;
                            oC.amount = oC.amount * -1;
                            oC.procedureType = "PM";
                            oC.dateOfCapture = DateTime.Now;
                            oC.procedureDescription = "Payment Reversal";
                            oC.isVisible = false;
                            oC.userId = oA.userId;
                            oC.receiptNo = xData.GetNextRecNo(false);
                            oC.allocated = oC.amount;
                            oC.allocatedReference = recId.ToString();
                            oC.liableMed = 0;
                            oC.liablePat = 0;
                            oC.recId = xData.SaveTyped("recId", typeof(oAccount), oC, "pal_", false);
                            if (oC.recId > 0)
                            {
                                o.isVisible = false;
                                o.allocatedReference = oC.recId.ToString();
                                if (xData.UpdateTyped("recId", o.recId.ToString(), typeof(oAccount), o, "pal_", false))
                                {
                                    pnlResult.Visible = true;
                                    lblResult.Text = "The Reversal was successfully applied.";
                                    BindAccountData(oA);
                                    PopulatePageFormValues(ref oA);
                                    // Forces the accounts UpdatePanel to re-render on this
                                    // asynchronous postback.
                                    upAccounts.Update();
                                }
                            }
                        }
                        else
                        {
                            pnlResult.Visible = true;
                            lblResult.Text = "A Reversal could not be applied. It could be zero amount or the line has already been reversed.";
                        }
                    }
                }
                else
                    Response.Redirect("/home", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens the payment modal in allocation mode for one existing line. The transaction type is
    /// chosen from the line's procedure code, and date, doctor and amount are filled from the line
    /// and locked. The line object is held in Session["AllocPayment"].
    /// </summary>
    protected void lnkAllocate_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // Transaction types are bound first so that the Journal or Payment item can be
                // found and selected.
                BindTransactionTypes();
                var lnkButton = (LinkButton)sender;
                var recId = int.Parse(lnkButton.CommandArgument);
                if (Account != null)
                {
                    foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                    {
                        //focus on tranaction type and payment method
                        if (o.procedureCode == "CRED")
                        {
                            // Lines with code CRED select Journal and all others select Payment;
                            // if the wanted item is missing, the selection is left as bound.
                            if (ddTransactionType.Items.FindByText("Journal") != null)
                                ddTransactionType.SelectedIndex = ddTransactionType.Items.IndexOf(ddTransactionType.Items.FindByText("Journal"));
                        }
                        else
                        {
                            if (ddTransactionType.Items.FindByText("Payment") != null)
                                ddTransactionType.SelectedIndex = ddTransactionType.Items.IndexOf(ddTransactionType.Items.FindByText("Payment"));
                        }
                        // Payment methods depend on the selected type, so they are rebound after
                        // it is set, and this also sets the allocate-to panel's visibility.
                        BindPaymentMethods(ddTransactionType.SelectedValue);

                        txtPaymentDate.Disabled = true;
                        ddPaymentDoctor.Enabled = false;
                        txtPaymentAmount.Disabled = true;

                        Session["AllocPayment"] = o;
                        // The button and heading wording mark the modal as an allocation;
                        // btnTakePayment_Click reuses the heading in its result message.
                        btnTakePayment.Text = "Apply Allocation";
                        lblPaymentHeading.Text = "New Allocation";
                        txtPaymentDate.Value = o.dateOfService.ToString("dd/MM/yyyy");
                        // Setting SelectedValue to a doctor number not in the list throws, which
                        // goes to the error path, whereas the method code below is checked first.
                        ddPaymentDoctor.SelectedValue = o.doctorNo.ToString();
                        if (ddPaymentMethod.Items.FindByValue(o.procedureCode) != null)
                            ddPaymentMethod.SelectedValue = o.procedureCode;

                        // The amount is always shown positive; e.g. a -250 line fills 250 in the
                        // formatted form.
                        txtPaymentAmount.Value = utils.returnFormattedDecimal(Convert.ToString(Math.Abs(o.amount)), false);
                        BindBillingsToAllocate();
                        ddPaymentMethod.Focus();
                        pnlResultPayment.Visible = false;
                        upPayment.Update();
                        // Startup scripts run in the browser after this postback: the first opens
                        // the modal, and the others reattach the date picker and call
                        // setLoadOptions when the page defines it.
                        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myPaymentModal", "$('#modPayment').modal();", true);

                        //script to reinstate the dtaepicker on load
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "paymentPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
                    }
                }

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Runs after every row is bound. For each row whose claim was sent, it checks only the newest
    /// claim response, and if that response matches any of the listed party, delivery or result
    /// codes, all action links give way to the no-edit link. It then hides move links on rows that
    /// share their date of service with no neighbour.
    /// </summary>
    protected void rptAccounts_PreRender(Object sender, EventArgs e)
    {
        var rpt = (Repeater)sender;
        var numItems = 0;

        foreach (RepeaterItem rptItem in rptAccounts.Items)
        {
            var hfClaimSent = (HiddenField)rptItem.FindControl("hfClaimSent");
            var hfInvoice = (HiddenField)rptItem.FindControl("hfInvoice");

            var lnkEditFinal = (LinkButton)rptItem.FindControl("lnkEditFinal");
            var lnkNoEdit = (LinkButton)rptItem.FindControl("lnkNoEdit");
            var lnkCreditNote = (LinkButton)rptItem.FindControl("lnkCreditNote");
            var lnkReversal = (LinkButton)rptItem.FindControl("lnkReversal");
            var lnkAllocate = (LinkButton)rptItem.FindControl("lnkAllocate");
            // Only the exact text "True" counts as sent.
            if (hfClaimSent.Value == "True")
            {
                // Responses are ordered by recId descending, and the break below sits outside the
                // if, so only the newest response is ever tested.
                foreach (oMSClaimResponse o in xData.GetTypedByCriteriaSpecific("recId", typeof(oMSClaimResponse), "claimRefNo", hfInvoice.Value, "recId DESC", "pal_", false))
                {
                    if ((o.respondingParty == "02" || o.msDeliveryTypeInd == "03") || (o.responseResultCode == "01" || o.responseResultCode == "02"))
                    {
                        lnkEditFinal.Visible = false;
                        lnkCreditNote.Visible = false;
                        lnkReversal.Visible = false;
                        lnkAllocate.Visible = false;
                        lnkNoEdit.Visible = true;
                    }
                    break;
                }
            }
        }
        // Walks adjacent pairs from the last two rows back to the first, with numItems counting
        // consecutive same-date pairs. At a date change with no match, the later row is alone and
        // loses its move links, and row 0 loses its own when it differs from row 1. E.g. dates
        // A,B,B,C: C is hidden, the two Bs keep theirs, and A is hidden. With one row, the loop
        // never runs.
        for (int i = rpt.Items.Count - 2; i >= 0; i--)
        {
            RepeaterItem curr = rpt.Items[i];
            RepeaterItem next = rpt.Items[i + 1];
            var lblDateOfService1 = (Label)curr.FindControl("lblDateOfService");
            var lblDateOfService2 = (Label)next.FindControl("lblDateOfService");
            if (lblDateOfService1.Text == lblDateOfService2.Text)
                numItems++;
            else
            {
                if (numItems == 0)
                {
                    // When the first two rows differ and neither has a partner, row 0 is hidden
                    // here and again by the check below.
                    if (i == 0)
                    {
                        var lnkUp = (LinkButton)curr.FindControl("lnkMoveUp");
                        lnkUp.Visible = false;
                        var lnkDown = (LinkButton)curr.FindControl("lnkMoveDown");
                        lnkDown.Visible = false;
                    }
                    var lnkUp1 = (LinkButton)next.FindControl("lnkMoveUp");
                    lnkUp1.Visible = false;
                    var lnkDown1 = (LinkButton)next.FindControl("lnkMoveDown");
                    lnkDown1.Visible = false;
                }
                numItems = 0;
            }
            if (i == 0 && lblDateOfService1.Text != lblDateOfService2.Text)
            {
                var lnk3 = (LinkButton)curr.FindControl("lnkMoveUp");
                lnk3.Visible = false;
                var lnk4 = (LinkButton)curr.FindControl("lnkMoveDown");
                lnk4.Visible = false;
            }
        }
    }

    protected void ddTransactionType_SelectedIndexChanged(Object sender, EventArgs e)
    {
        BindPaymentMethods(ddTransactionType.SelectedValue);
    }

    /// <summary>
    /// Shows the allocate-to section when the chosen payment code's type allows allocations. With
    /// no matching type, the section keeps its current visibility; with several, the last one wins.
    /// </summary>
    protected void ddPaymentMethod_SelectedIndexChanged(Object sender, EventArgs e)
    {
        foreach (oPaymentType o in xData.GetTypedByCriteriaSpecific("recId", typeof(oPaymentType), "paymentCode", ddPaymentMethod.SelectedValue, "", "pal_", false))
        {
            divAllocateTo.Visible = o.allowAllocations;
        }
    }

    /// <summary>
    /// Fills the payment method list from the payment types of the given transaction type, with
    /// paymentType as text and paymentCode as value. The change handler is then called directly,
    /// because DataBind does not raise SelectedIndexChanged, so the allocate-to panel follows the
    /// first listed method.
    /// </summary>
    private void BindPaymentMethods(string transactionTypeId)
    {
        try
        {
            // Cleared first so that methods of a previously chosen type do not remain.
            ddPaymentMethod.Items.Clear();
            DataTable dt = new DataTable();
            dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oPaymentType), "transactionTypeId", transactionTypeId, "", "pal_", false);

            ddPaymentMethod.DataSource = dt;
            ddPaymentMethod.DataTextField = "paymentType";
            ddPaymentMethod.DataValueField = "paymentCode";
            ddPaymentMethod.DataBind();
            ddPaymentMethod_SelectedIndexChanged(ddPaymentMethod, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Posts through PostPaymentLine. Only when that returns true does it rebind the account,
    /// report under the current modal heading, reset the amount to 0.00 and unlock the fields
    /// lnkAllocate_Click disabled. A false result changes nothing here.
    /// </summary>
    protected void btnTakePayment_Click(Object sender, EventArgs e)
    {
        try
        {
            if (PostPaymentLine())
                if (Account != null)
                {
                    var oA = Account;

                    BindAccountData(oA);
                    PopulatePageFormValues(ref oA);
                    pnlResultPayment.Visible = true;
                    lblResultPayment.Text = lblPaymentHeading.Text + " was successfully posted.";
                    txtPaymentAmount.Value = "0.00";
                    ddPaymentMethod.Focus();
                    txtPaymentDate.Disabled = false;
                    ddPaymentDoctor.Enabled = true;
                    ddPaymentMethod.Enabled = true;
                    txtPaymentAmount.Disabled = false;
                }
                else
                    Response.Redirect("/home", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region Post Billing

    /// <summary>
    /// Shows the extra panel a modifier needs, on the edit-line form for ddEditLineModifier and on
    /// the new-billing form for any other sender. 0011 shows the minutes panel, 0018 the height and
    /// weight panel, and 0008 or 0009 the assistant panel; any other value hides all three. Fields
    /// in the panel being shown are cleared.
    /// </summary>
    protected void ddBillingModifier_SelectedIndexChanged(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(DropDownList))
            {
                DropDownList ddlb = (DropDownList)sender;
                string controlId = ddlb.ID;
                switch (controlId)
                {
                    case "ddEditLineModifier":
                        //no bmi or assistant
                        if (ddlb.SelectedValue == "0011")
                        {
                            divEditModBMI.Visible = false;
                            divEditModAssistant.Visible = false;
                            divEditModMinutes.Visible = true;
                            txtEditLineModMinutes.Text = "";
                        }
                        else if (ddlb.SelectedValue == "0018")
                        {
                            //no minutes or assistanr
                            divEditModBMI.Visible = true;
                            divEditModAssistant.Visible = false;
                            divEditModMinutes.Visible = false;
                            txtEditModHeight.Text = "";
                            txtEditModWeight.Text = "";
                        }
                        else if (ddlb.SelectedValue == "0008" || ddlb.SelectedValue == "0009")
                        {
                            //no bmi or minutes
                            BindAssistants(ddlb.SelectedValue == "0009" ? 1 : 2);
                            txtEditModSurname.Text = "";
                            txtEditModRegistration.Text = "";
                            divEditModBMI.Visible = false;
                            divEditModAssistant.Visible = true;
                            divEditModMinutes.Visible = false;
                            ddEditModAssistant.Focus();
                        }
                        else
                        {
                            divEditModBMI.Visible = false;
                            divEditModAssistant.Visible = false;
                            divEditModMinutes.Visible = false;
                        }
                        // Only the edit-line form recalculates its amount on a modifier change;
                        // the new-billing branch leaves the amount unchanged.
                        CalculateAmountEditLine(false);
                        break;
                    default:
                        if (ddlb.SelectedValue == "0011")
                        {
                            divModBMI.Visible = false;
                            divModAssistant.Visible = false;
                            divModMinutes.Visible = true;
                            txtModMinutes.Focus();
                        }
                        else if (ddlb.SelectedValue == "0018")
                        {
                            divModBMI.Visible = true;
                            divModAssistant.Visible = false;
                            divModMinutes.Visible = false;
                            txtModHeight.Text = "";
                            txtModWeight.Text = "";
                            txtModHeight.Focus();
                        }
                        else if (ddlb.SelectedValue == "0008" || ddlb.SelectedValue == "0009")
                        {
                            BindAssistants(ddlb.SelectedValue == "0009" ? 1 : 2);
                            txtModAssistantSurname.Text = "";
                            txtModAssistantRegistration.Text = "";
                            divModBMI.Visible = false;
                            divModAssistant.Visible = true;
                            divModMinutes.Visible = false;
                            ddModAssistant.Focus();
                        }
                        else
                        {
                            divModBMI.Visible = false;
                            divModAssistant.Visible = false;
                            divModMinutes.Visible = false;
                            // Only this branch clears the minutes value when every panel is
                            // hidden.
                            txtModMinutes.Value = "";
                        }
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Recalculates the edit line when the price comes from txtEditLineUnitPrice, and the new
    /// billing line otherwise. Price and quantity edits pass false, while tariff and description
    /// changes pass true.
    /// </summary>
    protected void txtBillingUnitPrice_TextChanged(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(TextBox))
            {
                TextBox txtBox = (TextBox)sender;
                string controlId = txtBox.ID;
                switch (controlId)
                {
                    case "txtEditLineUnitPrice":
                        CalculateAmountEditLine(false);
                        break;
                    default:
                        CalculateAmount(false);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Uses the same routing as the unit price handler, but also re-renders the billing UpdatePanel
    /// afterwards.
    /// </summary>
    protected void txtBillingQty_TextChanged(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(TextBox))
            {
                TextBox txtBox = (TextBox)sender;
                string controlId = txtBox.ID;
                switch (controlId)
                {
                    case "txtEditLineQty":
                        CalculateAmountEditLine(false);
                        break;
                    default:
                        CalculateAmount(false);
                        break;
                }
                upBilling.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A tariff change recalculates with true for the edit-line list and for any other list, then
    /// refreshes the billing UpdatePanel.
    /// </summary>
    protected void ddBillingTariff_SelectedIndexChanged(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(DropDownList))
            {
                DropDownList ddlb = (DropDownList)sender;
                string controlId = ddlb.ID;
                switch (controlId)
                {
                    case "ddEditLineDescription":
                        CalculateAmountEditLine(true);
                        break;
                    default:
                        CalculateAmount(true);
                        break;
                }
                upBilling.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// For the edit-line list, only the amount and the code box change. For any other list, the
    /// code box is set, diagnoses are filled for the code and the amount is recalculated. The
    /// modifier button is enabled for any value except "0", and its procedure label is built from
    /// txtBillingCode and ddBillingDescription.
    /// </summary>
    protected void ddDescription_SelectedIndexChanged(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(DropDownList))
            {
                DropDownList ddlb = (DropDownList)sender;
                string code = ddlb.SelectedValue;
                string controlId = ddlb.ID;
                switch (controlId)
                {
                    case "ddEditLineDescription":
                        CalculateAmountEditLine(true);
                        txtEditLineCode.Text = code;
                        break;
                    default:
                        txtBillingCode.Text = code;
                        PopulateDiagnosis(code);
                        CalculateAmount(true);
                        break;
                }

                if (ddlb.SelectedValue != "0")
                {
                    btnMods.Enabled = true;
                    lblModProcedure.Text = txtBillingCode.Text + " - " + ddBillingDescription.SelectedItem.Text;
                }
                else
                    btnMods.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Removes pending lines from Session["billingLines"] by procedure code rather than by
    /// position, so every line with that code goes. A new list replaces the session entry because
    /// an ArrayList cannot be changed while it is being enumerated. With no list in session,
    /// nothing happens.
    /// </summary>
    protected void lnkRemoveBilling_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var lnkButton = (LinkButton)sender;
                string code = lnkButton.CommandArgument;
                if (utils.verifySession("billingLines"))
                {
                    ArrayList all = (ArrayList)Session["billingLines"];
                    ArrayList list = new ArrayList();
                    foreach (oAccount o in all)
                        if (o.procedureCode != code)
                            list.Add(o);
                    Session["billingLines"] = list;
                    BindBillingLines();
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Codes shorter than two characters are ignored. From two characters on, fees are looked up
    /// with the typed text and an empty second argument, diagnoses are filled for it and the amount
    /// is recalculated.
    /// </summary>
    protected void txtBillingCode_TextChanged(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(TextBox))
            {
                TextBox txtBox = (TextBox)sender;
                if (txtBox.Text.Length >= 2)
                {
                    BindFees(txtBox.Text, "");
                    PopulateDiagnosis(txtBox.Text);
                    string controlId = txtBox.ID;
                    switch (controlId)
                    {
                        case "txtEditLineUnitPrice":
                            CalculateAmountEditLine(false);
                            break;
                        default:
                            CalculateAmount(true);
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
