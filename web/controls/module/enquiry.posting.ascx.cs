/*
 * Posts billing, payment and assistant-payment lines to a patient's account and works out billing
 * amounts for the billing and edit-line forms. Every read and write goes through xData against
 * "pal_" records, most of them oAccount lines keyed by recId. FinaliseBilling takes billing lines
 * staged in the session, numbers them and saves them as one invoice. PostPaymentLine and
 * PostPaymentAssistLine each build or load a single negative or positive line and then spread its
 * value over the billing lines ticked in a list box. The two CalculateAmount methods only fill
 * form fields, and PopulateDiagnosis preselects an ICD-10 code from the procedure table.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Reflection;
using System.Timers;

using System.Net.Mail;

using framework_business;
using framework_library;
using Telerik.Web.UI;

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    //PRIVATE
    private bool FinaliseBilling()
    {
        // Stays false unless the lines were saved and the current Account was found and refreshed.
        // A missing session list, a null Account or an exception all leave it false.
        bool returnValue = false;
        System.Collections.ArrayList newAccounts = new ArrayList();

        try
        {
            // If nothing is staged under "billingLines" the method does nothing and returns false.
            if (utils.verifySession("billingLines"))
            {
                //get procedures
                newAccounts = (System.Collections.ArrayList)Session["billingLines"];

                // The first line fetches the invoice number and the starting sequence for the
                // billing date. Every later line reuses that invoice number and takes the next
                // consecutive sequence. The branch keys on sequence being 0, so the starting
                // sequence must be non-zero for all lines to share one invoice.
                int sequence = 0;
                int invoiceNo = 0;
                bool isTI = false;
                foreach (oAccount newAccount in newAccounts)
                {
                    if (sequence == 0)
                    {
                        // The invoice number is chosen from the first staged line's surfaceItemId,
                        // placeOfService and icd1, so the order of the session list matters.
                        invoiceNo = xData.GetInvoiceNo(utils.formatStringToDate(txtBillingDate.Value), newAccount.surfaceItemId, newAccount.placeOfService, newAccount.icd1, false);
                        newAccount.invoiceNo = invoiceNo;

                        sequence = xData.GetNextSequence(utils.formatStringToDate(txtBillingDate.Value), newAccount.surfaceItemId, false);
                        newAccount.sequence = sequence;
                    }
                    else
                    {
                        newAccount.invoiceNo = invoiceNo;

                        // For example, a starting sequence of 7 gives 7, 8, 9 for three lines.
                        sequence += 1;
                        newAccount.sequence = sequence;
                    }

                    // The flag is set if any staged line carries modifier4 "0005". It triggers the
                    // TI adjustment below.
                    if (newAccount.modifier4 == "0005")
                        isTI = true;
                }

                // The whole list is saved before Account is checked, so the lines persist even
                // when the method later redirects home.
                xData.SaveTypedCollection("recId", typeof(oAccount), newAccounts, "pal_", false);


                //modifier 5 to adjust accounts
                if (Account != null)
                {
                    oAccount account = Account; 

                    if (isTI)
                    {
                        // Re-reads the visible "TI" lines of this surface item and invoice number,
                        // ordered by sequence, so that ApplyModifier5toBillings sees the saved
                        // rows. Each changed row is then written back one at a time.
                        System.Collections.ArrayList existingAccounts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount)
                            , "surfaceItemId,invoiceNo,procedureType,isVisible", account.surfaceItemId + "," + invoiceNo + ",TI,1", "sequence", "pal_", false);

                        ApplyModifier5toBillings(ref existingAccounts);
                        foreach (oAccount existingAccount in existingAccounts)
                            xData.UpdateTyped("recId", existingAccount.recId.ToString(), typeof(oAccount), existingAccount, "pal_", false);
                    }

                    //update tree
                    UpdateRunningTotals(account);

                    //refresh
                    PopulatePageFormValues(ref account);
                    // The running totals are updated before the form is repopulated and rebound,
                    // so the refreshed view shows the new balances.
                    BindAccountData(account);

                    returnValue = true;
                }
                else
                    Response.Redirect("/home", false);
            }
        }
        catch (Exception exception)
        {
            // Redirect with false does not end the response, so control falls through and the
            // method returns false.
            framework_library.exception.HandleException("enquiry:", MethodInfo.GetCurrentMethod().Name, exception.Message, 0);
            Response.Redirect("/error", false);
        }

        return returnValue;
    }

    /// <summary>
    /// Records a payment, credit or debit line and allocates its value to the billing lines ticked
    /// in lstBillings. It returns true once a line with a positive recId has been allocated and the
    /// "AllocPayment" session entry cleared.
    /// </summary>
    private bool PostPaymentLine()
    {
        bool returnValue = false;
        // recId 0 marks "no note created". The session path never creates a note, so the caption
        // update in the allocated branch only runs for a line built here.
        oNote note = new oNote();
        note.recId = 0;

        try
        {
            if (Account != null)
            {
                oAccount account = Account;
                oAccount newAccount = new oAccount();

                //received through the enquiry module, so already present
                if (utils.verifySession("AllocPayment"))
                {
                    // A line staged in the session is used as it stands. Only its description
                    // prefix changes when the user has switched the method to credit.
                    newAccount = (oAccount)Session["AllocPayment"];

                    if (ddPaymentMethod.SelectedValue == "CRED")
                        newAccount.procedureDescription = newAccount.procedureDescription.Replace("Payment - ", "Credit - ");
                }

                //new payment/credit
                else
                {
                    //copy over lookups
                    newAccount = (oAccount)utils.CloneObject(account);

                    //inherited procedure values
                    oDoctor doctor = new oDoctor();
                    // Takes the first doctor whose recId matches the dropdown. If none matches,
                    // the empty oDoctor leaves the name, number and practice fields blank or
                    // default.
                    foreach (oDoctor dr in xData.GetTypedByCriteriaSpecific("recId", typeof(oDoctor), "recId", ddPaymentDoctor.SelectedValue, "", "pal_", false))
                    {
                        doctor = dr;
                        break;
                    }

                    if (ddPaymentMethod.SelectedValue != null && ddPaymentMethod.SelectedValue != string.Empty)
                    {
                        decimal paymentAmount = 0;
                        // An unparsable amount becomes 0, and the box is rewritten in the
                        // formatted form so the user sees the value actually posted.
                        decimal.TryParse(txtPaymentAmount.Value, out paymentAmount);
                        txtPaymentAmount.Value = utils.returnFormattedDecimal(Convert.ToString(paymentAmount));

                        newAccount.procedureCode = ddPaymentMethod.SelectedValue;

                        // The payment and credit captions are built from the negated amount, the
                        // debit caption from the positive amount.
                        string caption = "A payment was receipted to the value of R " + utils.returnFormattedDecimal((paymentAmount * (-1)).ToString());

                        // Payments (PM) and credits (CJ) are stored negative and take a receipt
                        // number. Debits (DJ) stay positive and take an invoice number. For
                        // example, 250 entered as a payment is saved as -250.
                        switch (ddPaymentMethod.SelectedValue)
                        {
                            case "CRED":
                                newAccount.procedureDescription = "Credit - " + ddPaymentMethod.SelectedItem.Text;
                                newAccount.procedureType = "CJ";
                                newAccount.amount = paymentAmount * (-1);
                                newAccount.receiptNo = xData.GetNextRecNo(false);
                                caption = "A credit note was captured to the value of R " + utils.returnFormattedDecimal((paymentAmount * (-1)).ToString());
                                break;

                            case "DEB":
                                newAccount.procedureDescription = "Debit - " + ddPaymentMethod.SelectedItem.Text;
                                newAccount.procedureType = "DJ";
                                newAccount.amount = paymentAmount;
                                newAccount.invoiceNo = xData.GetNextInvNo(false);
                                caption = "A debit note was captured to the value of R " + utils.returnFormattedDecimal(paymentAmount.ToString());
                                break;

                            default:
                                newAccount.procedureDescription = "Payment - " + ddPaymentMethod.SelectedItem.Text;
                                newAccount.procedureType = "PM";
                                newAccount.amount = paymentAmount * (-1);
                                newAccount.receiptNo = xData.GetNextRecNo(false);
                                break;
                        }

                        newAccount.qty = 1;
                        newAccount.dateOfService = utils.formatStringToDate(txtPaymentDate.Value);
                        newAccount.vatRate = 14;
                        newAccount.serviceType = "T";
                        newAccount.placeOfService = 11;
                        newAccount.inHospital = false;
                        newAccount.category = 0;
                        newAccount.authorisationNo = "";
                        newAccount.referringDocNo = "";
                        newAccount.referringDoctor = "";
                        newAccount.dateOfCapture = System.DateTime.Now;
                        newAccount.liablePat = 0;
                        newAccount.liableMed = 0;
                        newAccount.isVisible = true;
                        newAccount.planCode = "";
                        // runningBal comes from the cloned account, so the new line carries the
                        // prior balance plus its own amount. For example, 1000 plus a -300 payment
                        // gives 700.
                        newAccount.runningBal += newAccount.amount;
                        // The sequence is taken for the payment date, not the billing date, so the
                        // line is ordered among that day's entries.
                        newAccount.sequence = xData.GetNextSequence(utils.formatStringToDate(txtPaymentDate.Value), newAccount.surfaceItemId, false);
                        newAccount.doctor = doctor.surname + ", " + doctor.title + " " + doctor.initials;
                        newAccount.doctorNo = doctor.recId;
                        newAccount.practiceNo = doctor.practiceId;

                        newAccount.recId = xData.SaveTyped("recId", typeof(oAccount), newAccount, "pal_", false);
                        
                        //note
                        oNote newNote = new oNote();
                        // The enum members are converted to their underlying integer values
                        // through GetHashCode.
                        newNote.moduleId = pNums.Module.Claim.GetHashCode();
                        newNote.typeId = pNums.NoteType.Account.GetHashCode();
                        newNote.entityId = account.surfaceItemId;
                        newNote.title = newAccount.procedureDescription;
                        newNote.caption = caption;
                        newNote.dateSaved = System.DateTime.Now;
                        // Casting Session["user"] throws if no user is stored. The catch block
                        // below handles that like any other failure.
                        newNote.userIdSaved = ((oUser)Session["user"]).recId;
                        newNote.isActive = true;
                        newNote.recId = xData.SaveTyped("recId", typeof(oNote), newNote, "pal_", false);

                        note = newNote;
                    }
                    else
                    {
                        // No line is saved here. The allocation below is still gated only on
                        // newAccount's recId.
                        pnlResultPayment.Visible = true;
                        lblResultPayment.Text = "Please provide a payment method";
                    }
                }

                // Allocation runs only when newAccount carries a positive recId.
                if (newAccount.recId > 0)
                {
                    //allocation
                    bool allocated = false;
                    // Allocation works on the absolute value, so a negative payment and a positive
                    // debit consume outstanding amounts in the same way.
                    decimal remainingAmount = Math.Abs(newAccount.amount);
                    foreach (ListItem item in lstBillings.Items)
                    {
                        // Once remainingAmount reaches zero, any later ticked items are skipped.
                        if (item.Selected && remainingAmount > 0)
                        {
                            int accountRecId = int.Parse(item.Value.ToString());

                            if (accountRecId > 0)
                            {
                                System.Collections.ArrayList signatureAccs = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", accountRecId.ToString()
                                    , "dateOfService,sequence", "pal_", false);

                                // Each matched billing line's procedure code is appended to the
                                // new line's description, for example "Payment - Cash -0190". The
                                // allocated branch later uses this to build the note caption.
                                foreach (oAccount signatureAcc in signatureAccs)
                                {
                                    newAccount.procedureDescription += " -" + signatureAcc.procedureCode;

                                    // The outstanding amount is what is still unpaid on the
                                    // billing line. Three cases follow: an exact match, the line
                                    // owing more than is left, or more being left than the line
                                    // owes.
                                    decimal outstanding = (signatureAcc.amount - signatureAcc.allocated);
                                    if (outstanding == remainingAmount)
                                    {
                                        signatureAcc.allocated = signatureAcc.amount;
                                        signatureAcc.liableMed = 0;
                                        signatureAcc.liablePat = 0;

                                        // Each allocation is appended to the billing line's
                                        // allocatedReference as "paymentRecId:amount",
                                        // comma-separated. A line can therefore be paid by several
                                        // postings.
                                        if (signatureAcc.allocatedReference == string.Empty)
                                            signatureAcc.allocatedReference = newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);
                                        else
                                            signatureAcc.allocatedReference += "," + newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);

                                        // Only a successful update records the link on the new
                                        // line and consumes the amount. A failed update leaves
                                        // remainingAmount unchanged for the next ticked line.
                                        if (xData.UpdateTyped("recId", signatureAcc.recId.ToString(), typeof(oAccount), signatureAcc, "pal_", false))
                                        {
                                            if (newAccount.allocatedReference == string.Empty)
                                                newAccount.allocatedReference = signatureAcc.recId.ToString();
                                            else
                                                newAccount.allocatedReference += "," + signatureAcc.recId.ToString() + ":" + Convert.ToString(outstanding);

                                            remainingAmount = 0;
                                        }
                                    }
                                    else if (outstanding > remainingAmount)
                                    {
                                        // This is a partial allocation. The billing line keeps the
                                        // unpaid part as patient liability. For example, amount
                                        // 400 with 0 allocated and 200 remaining gives allocated
                                        // 200 and liablePat 200.
                                        signatureAcc.allocated += remainingAmount;
                                        signatureAcc.liableMed = 0;
                                        signatureAcc.liablePat = signatureAcc.amount - signatureAcc.allocated;

                                        if (signatureAcc.allocatedReference == string.Empty)
                                            signatureAcc.allocatedReference = newAccount.recId.ToString() + ":" + Convert.ToString(remainingAmount);
                                        else
                                            signatureAcc.allocatedReference += "," + newAccount.recId.ToString() + ":" + Convert.ToString(remainingAmount);

                                        if (xData.UpdateTyped("recId", signatureAcc.recId.ToString(), typeof(oAccount), signatureAcc, "pal_", false))
                                        {
                                            if (newAccount.allocatedReference == string.Empty)
                                                newAccount.allocatedReference = signatureAcc.recId.ToString();
                                            else
                                                newAccount.allocatedReference += "," + signatureAcc.recId.ToString();

                                            remainingAmount = 0;
                                        }
                                    }
                                    else if (remainingAmount > outstanding)
                                    {
                                        // The billing line is closed in full and only its
                                        // outstanding part is taken from the payment. For example,
                                        // 500 remaining against 300 outstanding closes the line
                                        // and leaves 200 for the next ticked line.
                                        signatureAcc.allocated = signatureAcc.amount;
                                        signatureAcc.liableMed = 0;
                                        signatureAcc.liablePat = 0;

                                        if (signatureAcc.allocatedReference == string.Empty)
                                            signatureAcc.allocatedReference = newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);
                                        else
                                            signatureAcc.allocatedReference += "," + newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);

                                        if (xData.UpdateTyped("recId", signatureAcc.recId.ToString(), typeof(oAccount), signatureAcc, "pal_", false))
                                        {
                                            if (newAccount.allocatedReference == string.Empty)
                                                newAccount.allocatedReference = signatureAcc.recId.ToString();
                                            else
                                                newAccount.allocatedReference += "," + signatureAcc.recId.ToString();

                                            remainingAmount -= outstanding;
                                        }
                                    }
                                }

                                // Set for every ticked item with a positive value, even if the
                                // lookup returned no rows. It decides between the split and
                                // plain-update paths below.
                                allocated = true;
                            }
                        }
                    }

                    //un-allocated
                    if (remainingAmount > 0 && allocated != false)
                    {
                        if (ddPaymentMethod.SelectedValue == "CRED")
                            newAccount.procedureType = "CJ";

                        // Debits keep a positive sign and everything else is negative. For
                        // example, a 500 payment with 200 left over becomes -300 here, and the
                        // remainder line below carries -200.
                        newAccount.amount = (Math.Abs(newAccount.amount) - remainingAmount) * (newAccount.procedureType == "DJ" ? 1 : -1);

                        if (xData.UpdateTyped("recId", newAccount.recId.ToString(), typeof(oAccount), newAccount, "pal_", false))
                        {
                            //save remainder
                            oAccount newAccountRemainder = (oAccount)utils.CloneObject(newAccount);

                            // recId 0 makes SaveTyped insert a new row instead of overwriting the
                            // allocated line. Clearing the reference keeps the remainder marked as
                            // unallocated.
                            newAccountRemainder.recId = 0;
                            newAccountRemainder.allocatedReference = "";
                            newAccountRemainder.amount = remainingAmount * (newAccount.procedureType == "DJ" ? 1 : -1);
                            // The remainder takes the sequence right after the allocated line so
                            // it lists directly beneath it.
                            newAccountRemainder.sequence += 1;

                            newAccountRemainder.recId = xData.SaveTyped("recId", typeof(oAccount), newAccountRemainder, "pal_", false);

                            //note
                            oNote newNote = new oNote();
                            newNote.moduleId = pNums.Module.Claim.GetHashCode();
                            newNote.typeId = pNums.NoteType.Account.GetHashCode();
                            newNote.entityId = account.surfaceItemId;
                            newNote.title = newAccount.procedureDescription;
                            // The caption uses newAccount.amount, which by now holds only the
                            // allocated part.
                            newNote.caption = "A payment was receipted to the value of R " + utils.returnFormattedDecimal((newAccount.amount * (-1)).ToString());
                            newNote.dateSaved = System.DateTime.Now;
                            newNote.userIdSaved = ((oUser)Session["user"]).recId;
                            newNote.isActive = true;
                            newNote.recId = xData.SaveTyped("recId", typeof(oNote), newNote, "pal_", false);
                        }
                    }

                    //allocated
                    else if (xData.UpdateTyped("recId", newAccount.recId.ToString(), typeof(oAccount), newAccount, "pal_", false) && note.recId > 0)
                    {
                        // The note title is stripped from the extended description, so only the
                        // appended procedure codes are added. For example, "Payment - Cash -0190
                        // -0191" with title "Payment - Cash" adds " -0190 -0191".
                        note.caption = note.caption + "<br/>Procedures " + newAccount.procedureDescription.Replace(note.title, "");
                        xData.UpdateTyped("recId", note.recId.ToString(), typeof(oNote), note, "pal_", false);
                    }
                    
                    //dispose
                    returnValue = true;
                    // The staged session line is cleared only after a successful pass. Earlier
                    // exits leave it in place for a retry.
                    utils.disposeSession("AllocPayment");
                }
            }
            else
                Response.Redirect("/home", false);
        }
        catch (Exception exception)
        {
            framework_library.exception.HandleException("enquiry:", MethodInfo.GetCurrentMethod().Name, exception.Message, 0);
            Response.Redirect("/error", false);
        }

        return returnValue;
    }

    /// <summary>
    /// Works like PostPaymentLine but for assistant payments. It stores lines as type "PA" with no
    /// VAT and no receipt number, and tracks allocations in allocatedAssist and
    /// allocatedAssistReference rather than allocated and allocatedReference. It writes no notes,
    /// leaves the running balance untouched and clears "AllocPaymentAssist" on success.
    /// </summary>
    private bool PostPaymentAssistLine()
    {
        bool returnValue = false;
        
        try
        {
            if (Account != null)
            {
                oAccount account = Account;
                oAccount newAccount = new oAccount();

                //received through the enquiry module, so already present
                if (utils.verifySession("AllocPaymentAssist"))
                {
                    // A line staged in the session is reused. Only its description prefix is
                    // switched when the method is now credit.
                    newAccount = (oAccount)Session["AllocPaymentAssist"];

                    if (ddPaymentAssistMethod.SelectedValue == "CRED")
                        newAccount.procedureDescription = newAccount.procedureDescription.Replace("Assistant Payment - ", "Assistant Credit - ");
                }

                //new payment/credit
                else
                {
                    //copy over lookups
                    newAccount = (oAccount)utils.CloneObject(account);

                    //inherited procedure values
                    oDoctor doctor = new oDoctor();
                    // Takes the first doctor whose recId matches the dropdown. If none matches,
                    // the doctor fields stay at their defaults.
                    foreach (oDoctor dr in xData.GetTypedByCriteriaSpecific("recId", typeof(oDoctor), "recId", ddPaymentAssistDoctor.SelectedValue, "", "pal_", false))
                    {
                        doctor = dr;
                        break;
                    }
                    
                    if (ddPaymentAssistMethod.SelectedValue != null && ddPaymentAssistMethod.SelectedValue != string.Empty)
                    {
                        newAccount.procedureCode = ddPaymentAssistMethod.SelectedValue;

                        if (ddPaymentAssistMethod.SelectedValue == "CRED")
                            newAccount.procedureDescription = "Assistant Credit - " + ddPaymentAssistMethod.SelectedItem.Text;
                        else
                            newAccount.procedureDescription = "Assistant Payment - " + ddPaymentAssistMethod.SelectedItem.Text;
                        
                        // Credits and payments are both saved as "PA" at first. A credit only
                        // becomes "CA" when a leftover split occurs below.
                        newAccount.procedureType = "PA";
                        newAccount.qty = 1;

                        decimal paymentAmount = 0;
                        decimal.TryParse(txtPaymentAssistAmount.Value, out paymentAmount);
                        txtPaymentAssistAmount.Value = utils.returnFormattedDecimal(Convert.ToString(paymentAmount));

                        newAccount.dateOfService = utils.formatStringToDate(txtPaymentAssistDate.Value);
                        newAccount.vatRate = 0;
                        newAccount.serviceType = "T";
                        newAccount.placeOfService = 11;
                        newAccount.inHospital = false;
                        newAccount.category = 0;
                        newAccount.authorisationNo = "";
                        newAccount.referringDocNo = "";
                        newAccount.referringDoctor = "";
                        newAccount.dateOfCapture = System.DateTime.Now;
                        // The assistant amount is always stored as negative, whatever method is
                        // chosen.
                        newAccount.amount = paymentAmount * (-1);
                        newAccount.liablePat = 0;
                        newAccount.liableMed = 0;
                        newAccount.isVisible = true;
                        newAccount.planCode = "";
                        newAccount.receiptNo = 0;
                        newAccount.sequence = xData.GetNextSequence(utils.formatStringToDate(txtPaymentAssistDate.Value), newAccount.surfaceItemId, false);
                        newAccount.doctor = doctor.surname + ", " + doctor.title + " " + doctor.initials;
                        newAccount.doctorNo = doctor.recId;
                        newAccount.practiceNo = doctor.practiceId;

                        newAccount.recId = xData.SaveTyped("recId", typeof(oAccount), newAccount, "pal_", false);
                    }
                    else
                    {
                        pnlResultPaymentAssist.Visible = true;
                        lblResultPaymentAssist.Text = "Please provide a payment method";
                    }
                }

                if (newAccount.recId > 0)
                {
                    //allocation
                    bool allocated = false;
                    // This queue uses lstBillingsAssist and the assistant allocation fields, so it
                    // runs independently of the ordinary payment allocation on the same billing
                    // line.
                    decimal remainingAmount = Math.Abs(newAccount.amount);
                    foreach (ListItem item in lstBillingsAssist.Items)
                    {
                        if (item.Selected && remainingAmount > 0)
                        {
                            int accountRecId = int.Parse(item.Value.ToString());

                            if (accountRecId > 0)
                            {
                                System.Collections.ArrayList signatureAccs =  xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", accountRecId.ToString()
                                    , "dateOfService,sequence", "pal_", false);

                                foreach (oAccount signatureAcc in signatureAccs)
                                {
                                    newAccount.procedureDescription += " -" + signatureAcc.procedureCode;

                                    // The outstanding amount is measured against allocatedAssist
                                    // only. The billing line's liablePat and liableMed are not
                                    // touched in any of the three cases.
                                    decimal outstanding = (signatureAcc.amount - signatureAcc.allocatedAssist);
                                    if (outstanding == remainingAmount)
                                    {
                                        signatureAcc.allocatedAssist = signatureAcc.amount;

                                        if (signatureAcc.allocatedAssistReference == string.Empty)
                                            signatureAcc.allocatedAssistReference = newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);
                                        else
                                            signatureAcc.allocatedAssistReference += "," + newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);
                                        
                                        if (xData.UpdateTyped("recId", signatureAcc.recId.ToString(), typeof(oAccount), signatureAcc, "pal_", false))
                                        {
                                            if (newAccount.allocatedAssistReference == string.Empty)
                                                newAccount.allocatedAssistReference = signatureAcc.recId.ToString();
                                            else
                                                newAccount.allocatedAssistReference += "," + signatureAcc.recId.ToString() + ":" + Convert.ToString(outstanding);

                                            remainingAmount = 0;
                                        }
                                    }
                                    else if (outstanding > remainingAmount)
                                    {
                                        // This is a partial allocation. For example, an amount of
                                        // 400 with 100 assisted and 150 remaining raises
                                        // allocatedAssist to 250 and uses up the remainder.
                                        signatureAcc.allocatedAssist += remainingAmount;

                                        if (signatureAcc.allocatedAssistReference == string.Empty)
                                            signatureAcc.allocatedAssistReference = newAccount.recId.ToString() + ":" + Convert.ToString(remainingAmount);
                                        else
                                            signatureAcc.allocatedAssistReference += "," + newAccount.recId.ToString() + ":" + Convert.ToString(remainingAmount);
                                        
                                        if (xData.UpdateTyped("recId", signatureAcc.recId.ToString(), typeof(oAccount), signatureAcc, "pal_", false))
                                        {
                                            if (newAccount.allocatedAssistReference == string.Empty)
                                                newAccount.allocatedAssistReference = signatureAcc.recId.ToString();
                                            else
                                                newAccount.allocatedAssistReference += "," + signatureAcc.recId.ToString();

                                            remainingAmount = 0;
                                        }
                                    }
                                    else if (remainingAmount > outstanding)
                                    {
                                        // The line's assistant share is closed and only the
                                        // outstanding part is taken. For example, 500 remaining
                                        // against 300 outstanding leaves 200 for the next ticked
                                        // item.
                                        signatureAcc.allocatedAssist = signatureAcc.amount;

                                        if (signatureAcc.allocatedAssistReference == string.Empty)
                                            signatureAcc.allocatedAssistReference = newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);
                                        else
                                            signatureAcc.allocatedAssistReference += "," + newAccount.recId.ToString() + ":" + Convert.ToString(outstanding);

                                        if (xData.UpdateTyped("recId", signatureAcc.recId.ToString(), typeof(oAccount), signatureAcc, "pal_", false))
                                        {
                                            if (newAccount.allocatedAssistReference == string.Empty)
                                                newAccount.allocatedAssistReference = signatureAcc.recId.ToString();
                                            else
                                                newAccount.allocatedAssistReference += "," + signatureAcc.recId.ToString();

                                            remainingAmount -= outstanding;
                                        }
                                    }
                                }

                                // Set for every ticked item with a positive value. The split below
                                // only happens if at least one such item was processed.
                                allocated = true;
                            }
                        }
                    }

                    //un-allocated
                    if (remainingAmount > 0 && allocated != false)
                    {
                        if (ddPaymentAssistMethod.SelectedValue == "CRED")
                            newAccount.procedureType = "CA";

                        // Always negative here. For example, a 500 assistant payment with 200
                        // unused is cut to -300, and a -200 remainder line is saved.
                        newAccount.amount = (Math.Abs(newAccount.amount) - remainingAmount) * (-1);

                        if (xData.UpdateTyped("recId", newAccount.recId.ToString(), typeof(oAccount), newAccount, "pal_", false))
                        {
                            //save remainder
                            oAccount newAccountRemainder = (oAccount)utils.CloneObject(newAccount);

                            // recId 0 forces an insert for the remainder. Its cleared reference
                            // marks it as unallocated.
                            newAccountRemainder.recId = 0;
                            newAccountRemainder.allocatedAssistReference = "";
                            newAccountRemainder.amount = remainingAmount * (-1);
                            newAccountRemainder.sequence += 1;

                            newAccountRemainder.recId = xData.SaveTyped("recId", typeof(oAccount), newAccountRemainder, "pal_", false);
                        }
                    }
                    
                    //allocated
                    else
                        xData.UpdateTyped("recId", newAccount.recId.ToString(), typeof(oAccount), newAccount, "pal_", false);
                    
                    //dispose
                    returnValue = true;
                    // The staged entry is cleared only after a line with a positive recId has been
                    // handled.
                    utils.disposeSession("AllocPaymentAssist");
                }
            }
            else
                Response.Redirect("/home", false);
        }
        catch (Exception exception)
        {
            framework_library.exception.HandleException("enquiry:", MethodInfo.GetCurrentMethod().Name, exception.Message, 0);
            Response.Redirect("/error", false);
        }

        return returnValue;
    }

    /// <summary>
    /// Fills the billing form's unit price, total and liability fields. With includeTrf true it
    /// looks the price up from the tariff tables, otherwise it reads the unit price the user typed.
    /// </summary>
    private void CalculateAmount(bool includeTrf)
    {
        decimal qty = 0;
        // An unparsable quantity becomes 0, which the total logic below treats as a quantity of 1.
        decimal.TryParse(txtBillingQty.Text, out qty);

        decimal unitPrice = 0;
        if (includeTrf)
        {
            // Only the first tariff rate for the plan and procedure code is used, because the loop
            // breaks after it.
            foreach (oTariffRate tariffRate in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffRate)
                , "planCode,procedureCode", ddBillingTariff.SelectedValue + "," + txtBillingCode.Text, "", "pal_", false))
            {
                // Codes "C2" and "3602" take the flat rate. Other codes take the in-hospital or
                // out-of-hospital rate of the selected place of service. A rate type that is
                // neither leaves the price at its previous value, which starts at 0.
                foreach (oPlaceOfService pos in xData.GetTypedByCriteriaSpecific("recId", typeof(oPlaceOfService)
                    , "indicator", ddPlaceOfservice.SelectedValue.ToString(), "", "pal_", false))
                {
                    if (tariffRate.procedureCode == "C2" || tariffRate.procedureCode == "3602")
                        unitPrice = tariffRate.rate;
                    else
                    {
                        if (pos.rateType == "IH")
                            unitPrice = tariffRate.iHRate;

                        if (pos.rateType == "OH")
                            unitPrice = tariffRate.oHRate;
                    }
                }

                // The looked-up price is written back, so a later call with includeTrf false picks
                // it up from the box.
                txtBillingUnitPrice.Text = utils.returnFormattedDecimal(Convert.ToString(unitPrice));

                break;
            }
        }
        else
            decimal.TryParse(txtBillingUnitPrice.Text, out unitPrice);

        //assistant modifier
        decimal totalAmount = 0;
        decimal assistantModifier = 0;
        if (ddBillingModifier.SelectedValue != null && ddBillingModifier.SelectedValue != "")
        {
            // The adjustment is unitPrice × (modifier − 100) / 100, so adding it gives unitPrice ×
            // modifier / 100. If several procedures share the code, the last positive modifier
            // wins. A modifier of 0 or below leaves the price unchanged.
            foreach (oProcedure modifierprocedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure)
                , "code", ddBillingModifier.SelectedValue, "", "pal_", false))
                if (modifierprocedure.modifier > 0)
                    assistantModifier = unitPrice * ((modifierprocedure.modifier - 100) / 100);

            if (assistantModifier != 0)
                unitPrice += assistantModifier;
        }

        // A quantity of 0 or below, including an unparsable entry, prices a single unit and resets
        // the box to "1".
        if (qty > 0)
            totalAmount = unitPrice * qty;
        else
        {
            totalAmount = unitPrice;
            txtBillingQty.Text = "1";
        }

        txtBillingTotal.Value = utils.returnFormattedDecimal(Convert.ToString(totalAmount));

        oTariffPlan tariffPlan = new oTariffPlan();
        // Only the first plan with the selected code decides liability. An indicator of 0 puts the
        // whole total on the scheme, and any other value puts it on the patient. If no plan
        // matches, both liability fields keep their old text.
        foreach (oTariffPlan tariffPlanTmp in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan)
                    , "code", ddBillingTariff.SelectedValue, "", "pal_", false))
        {
            if (tariffPlanTmp.liableIndicator == 0)
            {
                txtBillingLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(totalAmount));
                txtBillingLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(0));
            }
            else
            {
                txtBillingLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(0));
                txtBillingLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(totalAmount));
            }

            break;
        }
    }

    /// <summary>
    /// Does the same calculation as CalculateAmount for the edit-line form. It also handles
    /// modifier "0011", which replaces the unit price with a time-based figure.
    /// </summary>
    private void CalculateAmountEditLine(bool includeTrf)
    {
        decimal qty = 0;
        decimal.TryParse(txtEditLineQty.Text, out qty);

        decimal unitPrice = 0;
        if (includeTrf)
        {
            foreach (oTariffRate tariffRate in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffRate)
                , "planCode,procedureCode", ddEditLineTariff.SelectedValue + "," + txtEditLineCode.Text, "", "pal_", false))
            {
                // This uses the edit-line service site dropdown, with the same flat-rate codes and
                // IH/OH choice as the billing form.
                foreach (oPlaceOfService pos in xData.GetTypedByCriteriaSpecific("recId", typeof(oPlaceOfService)
                    , "indicator", ddEditLineServiceSite.SelectedValue.ToString(), "", "pal_", false))
                {
                    if (tariffRate.procedureCode == "C2" || tariffRate.procedureCode == "3602")
                        unitPrice = tariffRate.rate;
                    else
                    {
                        if (pos.rateType == "IH")
                            unitPrice = tariffRate.iHRate;

                        if (pos.rateType == "OH")
                            unitPrice = tariffRate.oHRate;
                    }
                }

                // Written back so that a later manual recalculation starts from the looked-up
                // price.
                txtEditLineUnitPrice.Text = utils.returnFormattedDecimal(Convert.ToString(unitPrice));

                break;
            }
        }
        else
            decimal.TryParse(txtEditLineUnitPrice.Text, out unitPrice);

        //modifier
        decimal totalAmount = 0;
        decimal assistantModifier = 0;
        if (ddEditLineModifier.SelectedValue != null && ddEditLineModifier.SelectedValue != "")
        {
            // For "0011" the tariff price is discarded. The price becomes minutes / 30 × 12 ×
            // 16.998, so 60 minutes gives 2 × 203.976 = 407.952. The minutes box must hold a
            // number: an empty box counts as 0, but other text makes Convert.ToDecimal throw, and
            // nothing here catches it.
            if (ddEditLineModifier.SelectedValue == "0011")
            {  
                //anaesthetist modifier
                 decimal anaesthModifier = 16.998M;
                 unitPrice = (Convert.ToDecimal(txtEditLineModMinutes.Text == "" ? "0" : txtEditLineModMinutes.Text) / 30) * (12 * anaesthModifier);
            }
            else
            { 
                // For any other modifier the percentage adjustment is the same as in
                // CalculateAmount. Because assistantModifier stays 0 for "0011", the time-based
                // price is not adjusted again.
                foreach (oProcedure modifierprocedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure)
                    , "code", ddEditLineModifier.SelectedValue, "", "pal_", false))
                    if (modifierprocedure.modifier > 0)
                        assistantModifier = unitPrice * ((modifierprocedure.modifier - 100) / 100);
            }

            if (assistantModifier != 0)
                unitPrice += assistantModifier;
        }
        

        // A quantity of 0 or below is treated as 1 and the box is reset to match.
        if (qty > 0)
            totalAmount = unitPrice * qty;
        else
        {
            totalAmount = unitPrice;
            txtEditLineQty.Text = "1";
        }

        txtEditLineTotal.Value = utils.returnFormattedDecimal(Convert.ToString(totalAmount));

        oTariffPlan tariffPlan = new oTariffPlan();
        // The first matching plan sets scheme or patient liability, just as in CalculateAmount.
        foreach (oTariffPlan tariffPlanTmp in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan)
                    , "code", ddEditLineTariff.SelectedValue, "", "pal_", false))
        {
            if (tariffPlanTmp.liableIndicator == 0)
            {
                txtEditLineLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(totalAmount));
                txtEditLineLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(0));
            }
            else
            {
                txtEditLineLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(0));
                txtEditLineLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(totalAmount));
            }

            break;
        }
    }

    /// <summary>
    /// Preselects the ICD-10 code of the given procedure in both the billing and the edit-line
    /// dropdowns.
    /// </summary>
    private void PopulateDiagnosis(string code)
    {
        try
        {
            // Procedures with an empty icd1 are skipped, and the first one that has a code ends
            // the search.
            foreach (oProcedure procedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", code, "", "pal_", false))
                if (procedure.icd1 != string.Empty)
                {
                    // Each dropdown is set only when the code is in its list. Setting
                    // SelectedValue to an absent value throws in ASP.NET list controls.
                    if (ddBillingICD10.Items.FindByValue(procedure.icd1) != null)
                        ddBillingICD10.SelectedValue = procedure.icd1;

                    if (ddEditLineICD10.Items.FindByValue(procedure.icd1) != null)
                        ddEditLineICD10.SelectedValue = procedure.icd1;

                    break;
                }
        }
        catch (Exception exception)
        {
            // Unlike the other handlers here, this one passes Session["user"] instead of 0 as the
            // last argument.
            framework_library.exception.HandleException("enquiry:", MethodInfo.GetCurrentMethod().Name, exception.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}    
