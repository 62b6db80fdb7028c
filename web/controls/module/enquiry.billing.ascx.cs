/*
 * Event handlers of a billing enquiry control that edit two kinds of billing line: unsaved lines
 * kept in session, and saved account lines read and written through xData with the "pal_" prefix.
 * The patient and scheme liability boxes are kept in step so that together they equal the line
 * total. Modifiers are kept in Session["modList"], unsaved lines in Session["billingLines"] and
 * the line being edited in Session["accountEdit"], and the posting, edit, save and finalise
 * handlers read, replace and clear these keys in turn. Payment-assist lines can be paid, allocated
 * or reversed through one shared modal, and saved lines can be moved up in sequence. Most handlers
 * log failures through exception.HandleException and redirect to /error.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Reflection;

using framework_business;
using framework_library;

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    /// <summary>
    /// Recomputes the scheme share after the patient share is typed, first clamping the patient
    /// share into the range 0 to total. With a total of 500, typing 200 gives a scheme share of
    /// 300. Typing 600 becomes patient 500 and scheme 0. Typing -50 becomes patient 0 and scheme
    /// 500.
    /// </summary>
    protected void txtBillingLiablePat_TextChanged(object sender, EventArgs e)
    {
        try
        {
            decimal toScheme = 0;
            decimal toPat = 0; decimal tot = 0;
            // A failed parse leaves 0 in the variable, and the branches below then treat it as a
            // real amount. So text that is not a number gives the scheme the whole total.
            decimal.TryParse(txtBillingLiablePat.Text, out toPat);
            decimal.TryParse(txtBillingTotal.Value, out tot);

            // This first branch also takes a zero total with a zero entry, which gives 0 and 0.
            if (toPat >= tot) {
                toPat = tot;
                toScheme = 0;
            }
            else if (toPat >= 0) {
                toScheme = (tot - toPat);
            }
            else {
                toPat = 0;
                toScheme = tot;
            }
            // Both boxes are rewritten, so the patient box shows the clamped value instead of what
            // was typed.
            txtBillingLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(toPat), false);
            txtBillingLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(toScheme), false);

        }
        catch (Exception ex)
        {
            // Logs the error under this method's own name, then redirects with endResponse false,
            // so the rest of the page lifecycle still runs after the redirect is set.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Mirror of the patient handler with the roles swapped. The scheme share is clamped into the
    /// range 0 to total and the patient takes the rest, so a total of 500 with a scheme share of
    /// 120 gives the patient 380.
    /// </summary>
    protected void txtBillingLiableScheme_TextChanged(object sender, EventArgs e)
    {
        try
        {
            decimal toScheme = 0;
            decimal toPat = 0; decimal tot = 0;
            decimal.TryParse(txtBillingLiableScheme.Text, out toScheme);
            decimal.TryParse(txtBillingTotal.Value, out tot);

            if (toScheme >= tot)
            {
                toScheme = tot;
                toPat = 0;
            }
            else if (toScheme >= 0)
            {
                toPat = (tot - toScheme);
            }
            else
            {
                toScheme = 0;
                toPat = tot;
            }

            txtBillingLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(toPat), false);
            txtBillingLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(toScheme), false);

        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    protected void btnMods_Click(object sender, EventArgs e)
    {
        try
        {
             // Opens the modifiers modal on the client by registering a startup script that calls
             // jQuery's modal() on #modModifiers once the postback response loads.
             ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModifierModal", "$('#modModifiers').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    protected void btnPost_Click(object sender, EventArgs e)
    {
        try
        {
            // The grid rebind, field clear and refocus only happen when PostBillingLine returns
            // true. On false, the entered values stay on screen for correction.
            if (PostBillingLine())
            {
                BindBillingLines();
                ClearPostings();
                txtBillingCode.Focus();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    protected void btnFinaliseBill_Click(object sender, EventArgs e)
    {
        try
        {
            // After a successful finalise, the session lists of unsaved lines and modifiers are
            // dropped. Each bound view is then rebuilt from that empty state, so the next line
            // starts clean.
            if (FinaliseBilling())
            {
                pnlResultBilling.Visible = true;
                lblResultBilling.Text = "Billing was successfully finalised.";

                Session["billingLines"] = null;
                Session["modList"] = null;
                // The modifiers button stays disabled until ddBillingICD10_SelectedIndexChanged
                // finds a procedure description selected again.
                BindModList(); btnMods.Enabled = false;
                BindBillingLines();
                txtBillingCode.Text = string.Empty;
                // The unit price is reset before CalculateAmount runs, so the amount is recomputed
                // from the cleared price.
                txtBillingUnitPrice.Text = "0.00";
                CalculateAmount(false);
                BindFees("", "");
                txtBillingCode.Focus();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds the chosen modifier to the session list as a semicolon-joined string. Its extra fields
    /// depend on the code: "0011;15" for 15 x-ray minutes, or "0018;170;80" for a height of 170 and
    /// a weight of 80.
    /// </summary>
    protected void btnAddModifier_Click(object sender, EventArgs e)
    {
        List<String> mods = new List<String>();
        if (utils.verifySession("modList")) mods = (List<string>)Session["modList"];

        string mod = ddBillingModifier.SelectedValue;
        string assistnat = txtModAssistantRegistration.Text.Trim();
        // Only the stripped registration goes into the stored entry; the trimmed raw text is not
        // used again.
        string expression = utils.stripCharacters(assistnat);
        string assistnatSurname = txtModAssistantSurname.Text.Trim();

        string xrayMinutes = txtModMinutes.Value;
        string patientHeightCM = txtModHeight.Text;
        string patientWeightKG = txtModWeight.Text;

        // A code is added only when no stored entry contains it as a substring. This also counts
        // matches inside another entry's extra fields.
        if (mods.Any(x => x.Contains(mod)) == false)
        {
            switch (mod)
            {
                case "0008":
                case "0009":
                    // Codes 0008 and 0009 store the stripped assistant registration and the
                    // surname after the code.
                    mods.Add(mod + ";" + expression + ";" + assistnatSurname);
                    break;
                case "0011":
                    mods.Add(mod + ";" + xrayMinutes);
                    break;
                case "0018":
                    mods.Add(mod + ";" + patientHeightCM + ";" + patientWeightKG);
                    break;
                default:
                    mods.Add(mod);
                    break;
            }            
        }

        // The list is written back and the grid rebound even when nothing was added.
        Session["modList"] = mods;
        BindModList();

        // The dropdown is reset to its first item and its change handler is called directly. This
        // makes the dependent input fields follow the reset, because a server-side reset fires no
        // change event of its own.
        ddBillingModifier.ClearSelection();
        if (ddBillingModifier.Items.Count > 0) ddBillingModifier.Items[0].Selected = true;
        ddBillingModifier_SelectedIndexChanged(ddBillingModifier, new System.EventArgs());
    }
    /// <summary>
    /// Removes the modifier whose stored string starts with the button's CommandArgument code.
    /// Single throws when no entry or more than one entry matches.
    /// </summary>
    protected void lnkModRemove_Click(object sender, EventArgs e)
    {
        List<String> mods = new List<String>();
        if (utils.verifySession("modList")) mods = (List<string>)Session["modList"];

        LinkButton lnkMod = (LinkButton)sender;
        string modToRemove = lnkMod.CommandArgument;
        string theMod = mods.Single(x => x.StartsWith(modToRemove));

        mods.Remove(theMod);
        Session["modList"] = mods;
        BindModList();
    }
    /// <summary>
    /// Shows the external-cause field, and enables its validator, when any selected ICD-10 code has
    /// a record flagged isExternal. It also enables the modifiers button once a procedure
    /// description is chosen.
    /// </summary>
    protected void ddBillingICD10_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Everything is reset first, so deselecting the last external code hides the field and
        // turns off its validator.
        divExternalCause.Visible = false;
        reqtxtExternalCause.Enabled = false;
        txtExternalCause.Text = "";
        foreach (ListItem li in ddBillingICD10.Items)
        {
            if (li.Selected)
            {                
                // Each selected code is looked up in the ICD-10 records. The break only leaves
                // this inner loop, so later selected items are still checked, and they can only
                // set the same visible state.
                foreach (oICD10 o in xData.GetTypedByCriteriaSpecific("recId", typeof(oICD10), "icdCode", li.Value, "", "pal_", false))
                {
                    if (o.isExternal)
                    {
                        divExternalCause.Visible = true;
                        reqtxtExternalCause.Enabled = true;
                        txtExternalCause.Focus();
                        break;
                    }
                }
            }
        }
        // "0" is the placeholder value. Any other choice enables modifiers and labels the modal as
        // "code - description", taken from the billing code box and the chosen item.
        if (ddBillingDescription.SelectedValue != "0")
        {
            btnMods.Enabled = true;
            lblModProcedure.Text = txtBillingCode.Text + " - " + ddBillingDescription.SelectedItem.Text;
        }
        else
            btnMods.Enabled = false;

        // The billing update panel is refreshed explicitly so the visibility changes reach the
        // client on this postback.
        upBilling.Update();
    }
    protected void lstBillingICd10_SelectedIndexChanged(object sender, EventArgs e)
    {
       
    }
    protected void ddPlaceOfservice_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A new place of service triggers a recalculation of the amount, and the billing panel is
        // refreshed to show it.
        CalculateAmount(true);
        upBilling.Update();
    }
    /// <summary>
    /// For each row of the assisted accounts list, hides all three action links, then shows and
    /// colours them by the row type held in hfType. Rows without hfType are left as bound.
    /// </summary>
    protected void rptAccountsAssisted_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            HiddenField hfRef = e.Item.FindControl("hfType") as HiddenField;
            if (hfRef != null)
            {
                Label lblAmount = (Label)e.Item.FindControl("lblAmount");
                decimal amount = 0;
                decimal.TryParse(lblAmount.Text, out amount);

                LinkButton lnkPayAssisted = (LinkButton)e.Item.FindControl("lnkPayAssisted");
                LinkButton lnkASTReversal = (LinkButton)e.Item.FindControl("lnkASTReversal");
                LinkButton lnkASTAllocate = (LinkButton)e.Item.FindControl("lnkASTAllocate");

                Label lblAllocated = (Label)e.Item.FindControl("lblAllocated");
                HiddenField hfAllocRef = e.Item.FindControl("hfAllocRef") as HiddenField;

                if (lnkPayAssisted != null && lnkASTReversal != null && lnkASTAllocate != null)
                {
                    lnkPayAssisted.Visible = false; lnkASTReversal.Visible = false; lnkASTAllocate.Visible = false;
                    // Row types other than TI and PA keep all three links hidden.
                    switch (hfRef.Value)
                    {
                        case "TI": //Procedure
                            // On a procedure row, the allocated amount is compared with the row
                            // amount. Fully allocated shows blue, partly allocated shows orange,
                            // and zero keeps the default colour; only the pay link is shown.
                            // Allocated text that is not a number throws into the catch below.
                            decimal iTallocated = Convert.ToDecimal(lblAllocated.Text);
                            decimal iTamount = Convert.ToDecimal(lblAmount.Text);
                            if (iTallocated > 0 && iTallocated == amount) lblAllocated.ForeColor = Color.Blue;
                            if (iTallocated > 0 && iTallocated < amount) lblAllocated.ForeColor = Color.Orange;
                            lnkPayAssisted.Visible = true; lnkASTReversal.Visible = false; lnkASTAllocate.Visible = false;
                            break;
                        case "PA": //Payment Assist
                            // A negative PA row is a payment. Without an allocation reference it
                            // can be allocated or reversed and shows red; with one it can only be
                            // reversed and shows blue. A non-negative PA row shows purple with no
                            // links.
                            if (amount < 0)
                            {
                                if (hfAllocRef.Value == string.Empty)
                                {
                                    lnkASTAllocate.Visible = true;
                                    lnkASTReversal.Visible = true; lnkPayAssisted.Visible = false;
                                    lblAmount.ForeColor = Color.Red;
                                }
                                else
                                {
                                    lnkASTAllocate.Visible = false;
                                    lnkASTReversal.Visible = true;
                                    lnkPayAssisted.Visible = false;
                                    lblAmount.ForeColor = Color.Blue;
                                }
                            }
                            else
                            {
                                lblAmount.ForeColor = Color.Purple;
                                lnkASTAllocate.Visible = false;
                            }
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
    /// <summary>
    /// Reverses a visible, negative payment-assist line. It first unwinds any allocations the
    /// payment made on other lines, then saves a hidden counter-line and hides the original.
    /// </summary>
    protected void lnkASTReversal_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnkASTReversal = (LinkButton)sender;
                // CommandArgument holds the line's recId. int.Parse throws on any other text,
                // which ends in the catch.
                int recId = int.Parse(lnkASTReversal.CommandArgument);

                if (Account != null)
                {
                    oAccount acc = Account;
                    foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                    {
                        // Only negative, visible PA lines qualify. A line already reversed has
                        // been hidden, so it falls through to the message branch.
                        if (o.amount < 0 && o.procedureType == "PA" && o.isVisible == true)
                        {
                            if (o.allocatedAssistReference != "")//Reverse amounts if the Payment Assist was allocated
                            {
                                // The reference is a comma list whose entries are either "recId"
                                // or "recId:amount". Only the recId part is used here, to fetch
                                // the other line.
                                string[] refs = o.allocatedAssistReference.Split(char.Parse(","));
                                decimal total = Math.Abs(o.amount);
                                foreach (string r in refs)
                                {
                                    int opRecId = 0;
                                    if (r.Contains(":")) int.TryParse(r.Substring(0, r.IndexOf(":")), out opRecId); else int.TryParse(r, out opRecId);
                                    foreach (oAccount oOp in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", opRecId.ToString(), "", "pal_", false))
                                    {//Reverse amounts on the referenced operations
                                        // The other line keeps its own list of "recId:amount"
                                        // entries. Entries naming this payment are dropped and
                                        // their amounts are subtracted from allocatedAssist; the
                                        // remaining colon entries are rejoined. With this payment
                                        // as recId 22 and the other line holding "22:60,31:40"
                                        // with allocatedAssist 100, the result is "31:40" and 40.
                                        // Entries without a colon are not carried over.
                                        string[] opRefs = oOp.allocatedAssistReference.Split(char.Parse(","));
                                        string stringValue = string.Empty;
                                        foreach (string opRef in opRefs)
                                            if (opRef.Contains(":"))
                                            {
                                                int pArecRecId = int.Parse(opRef.Substring(0, opRef.IndexOf(":")));
                                                if (pArecRecId == o.recId)
                                                {
                                                    decimal patRecAmount = Convert.ToDecimal(opRef.Substring(opRef.IndexOf(":") + 1));
                                                    total = total - patRecAmount;
                                                    oOp.allocatedAssist = oOp.allocatedAssist - patRecAmount;
                                                }
                                                else
                                                    if (stringValue == string.Empty) stringValue = opRef; else stringValue = stringValue + "," + opRef;
                                            }
                                        oOp.allocatedAssistReference = stringValue;
                                        xData.UpdateTyped("recId", oOp.recId.ToString(), typeof(oAccount), oOp, "pal_");
                                    }
                                }
                            }

                            // The counter-line is a copy of the payment with a negated amount, so
                            // -100 becomes 100. It is hidden, fully allocated to its own amount,
                            // linked back to the payment's recId, and carries zero receipt number
                            // and zero liabilities.
                            oAccount oRv = (oAccount)utils.CloneObject(o);
                            oRv.recId = 0;
                            oRv.amount = oRv.amount * -1;
                            oRv.procedureType = "PA";
                            oRv.dateOfCapture = DateTime.Now;
                            oRv.procedureDescription = "Payment Assistant Reversal";
                            oRv.isVisible = false;
                            oRv.userId = acc.userId;
                            oRv.receiptNo = 0;
                            oRv.allocatedAssist = oRv.amount;
                            oRv.allocatedAssistReference = recId.ToString();
                            oRv.liableMed = 0; oRv.liablePat = 0;

                            // The id returned by SaveTyped replaces the zeroed one. The original
                            // line is only changed when that id is above 0.
                            oRv.recId = xData.SaveTyped("recId", typeof(oAccount), oRv, "pal_");
                            if (oRv.recId > 0)
                            {
                                // The original is hidden, and its reference now points to the
                                // counter-line, so the two rows reference each other.
                                o.isVisible = false;
                                o.allocatedAssistReference = oRv.recId.ToString();
                                if (xData.UpdateTyped("recId", o.recId.ToString(), typeof(oAccount), o, "pal_"))
                                {
                                    pnlResult.Visible = true;
                                    lblResult.Text = "The Assisted Reversal was successfully applied.";
                                    BindAccountData(acc);
                                    PopulatePageFormValues(ref acc);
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
                else Response.Redirect("/home", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the payment-assist modal in allocation mode for an existing PA line. Date, doctor and
    /// amount are locked to the line's values, and the line is kept in
    /// Session["AllocPaymentAssist"]. lnkPayAssisted sets that key to null and unlocks the fields,
    /// so the two handlers leave the shared modal in different states.
    /// </summary>
    protected void lnkASTAllocate_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnkASTAllocate = (LinkButton)sender;
                int recId = int.Parse(lnkASTAllocate.CommandArgument);

                if (Account != null)
                {
                    oAccount acc = Account;
                    foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                    {
                        txtPaymentAssistDate.Disabled = true;
                        ddPaymentAssistDoctor.Enabled = false;
                        txtPaymentAssistAmount.Disabled = true;

                        Session["AllocPaymentAssist"] = o;

                        btnTakePaymentAssist.Text = "Apply Allocation";
                        lblPaymentAssistedHeading.Text = "New Assistant Allocation";

                        txtPaymentAssistDate.Value = o.dateOfService.ToString("dd/MM/yyyy");
                        ddPaymentAssistDoctor.SelectedValue = o.doctorNo.ToString();
                        ddPaymentAssistMethod.SelectedValue = o.procedureCode;
                        // The amount is shown as a positive figure, so a line of -100 displays as
                        // 100.00.
                        txtPaymentAssistAmount.Value = utils.returnFormattedDecimal(Convert.ToString(Math.Abs(o.amount)), false);
                        BindAssistedBillingsToAllocate();
                        ddPaymentAssistMethod.Focus();
                        pnlResultPaymentAssist.Visible = false;
                        upPaymentAssist.Update();
                        // Three startup scripts open the modal, attach dd/mm/yyyy datepickers to
                        // the refreshed markup, and call setLoadOptions when the page defines it.
                        // Scripts are keyed by page type and name, so each key is registered once
                        // per request.
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myAllocateAssistModal", "$('#modPaymentAssist').modal();", true);
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "AllocateAssistPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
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
    /// Resets the shared modal for a new payment: it clears the allocation line from session,
    /// unlocks every field and zeroes the amount.
    /// </summary>
    protected void lnkPayAssisted_Click(object sender, EventArgs e)
    {
        try
        {
            BindAssistedBillingsToAllocate();
            ddPaymentAssistMethod.Focus();
            pnlResultPaymentAssist.Visible = false;
            txtPaymentAssistAmount.Value = "0.00";

            Session["AllocPaymentAssist"] = null;

            txtPaymentAssistDate.Disabled = false;
            ddPaymentAssistDoctor.Enabled = true;
            ddPaymentAssistMethod.Enabled = true;
            txtPaymentAssistAmount.Disabled = false;

            btnTakePaymentAssist.Text = "Take Payment";
            lblPaymentAssistedHeading.Text = "New Assistant Payment";

            upPaymentAssist.Update();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPaymentAssistModal", "$('#modPaymentAssist').modal();", true);
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "PaymentAssistPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Posts through PostPaymentAssistLine and, on success, refreshes the account view and leaves
    /// the modal ready for another entry. The result text is built from the current heading, so it
    /// names either a payment or an allocation.
    /// </summary>
    protected void btnTakePaymentAssist_Click(object sender, EventArgs e)
    {
        if (PostPaymentAssistLine())
        {
            if (Account != null)
            {
                oAccount acc = Account;
                BindAccountData(acc);
                PopulatePageFormValues(ref acc);
                pnlResultPaymentAssist.Visible = true;
                lblResultPaymentAssist.Text = lblPaymentAssistedHeading.Text + " was successfully posted.";
                txtPaymentAssistAmount.Value = "0.00";
                ddPaymentAssistMethod.Focus();
                txtPaymentAssistDate.Disabled = false;
                ddPaymentAssistDoctor.Enabled = true;
                ddPaymentAssistMethod.Enabled = true;
                txtPaymentAssistAmount.Disabled = false;
            }
            else Response.Redirect("/home", false);
        }
    }
    /// <summary>
    /// Loads a saved line by recId into Session["accountEdit"] and opens the edit modal filled from
    /// it. The break means only the first match is used.
    /// </summary>
    protected void lnkEditFinal_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton linkEdit = (LinkButton)sender;
                int recId = int.Parse(linkEdit.CommandArgument);

                foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                {
                    oAccount oItem = o;
                    Session["accountEdit"] = oItem;
                    PopulateEditLineValues(ref oItem);
                    upEdit.Update();
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditFinalModal", "$('#modEdit').modal();", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "editFinalPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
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
    /// Builds the edit copy of an unsaved line from its repeater row. The copy starts as a clone of
    /// the session Account, then takes date, invoice, procedure, ICD-10, quantity and unit fee from
    /// the row's labels. The row index goes into Session["editIndex"] so that btnSaveEdit can
    /// replace the same entry in Session["billingLines"].
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton linkEdit = (LinkButton)sender;

                // Only buttons whose direct parent is a RepeaterItem are handled; any other sender
                // does nothing.
                if(linkEdit.Parent.GetType() == typeof(RepeaterItem))//coming from billing repeater
                {
                    RepeaterItem ritm = (RepeaterItem)linkEdit.Parent;
                if (Account != null)
                {
                    Session["editIndex"] = ritm.ItemIndex;
                    oAccount acc = Account;
                    oAccount oItem = (oAccount)utils.CloneObject(acc);

                    Label lblDateOfService = (Label)(ritm.FindControl("lblDateOfService"));
                    if (lblDateOfService != null) oItem.dateOfService = utils.formatStringToDate(lblDateOfService.Text);
                    Label lblInvoiceNo = (Label)(ritm.FindControl("lblInvoiceNo"));
                    // int.Parse and decimal.Parse throw on label text that is not a number, which
                    // sends the user to /error.
                    if (lblInvoiceNo != null) oItem.invoiceNo = int.Parse(lblInvoiceNo.Text);
                    Label lblProcedureCode = (Label)(ritm.FindControl("lblProcedureCode"));
                    if (lblProcedureCode != null) oItem.procedureCode = lblProcedureCode.Text;
                    Label lblICD10 = (Label)(ritm.FindControl("lblICD10"));
                    if (lblICD10 != null) oItem.icd1 = lblICD10.Text;
                    Label lblQty = (Label)(ritm.FindControl("lblQty"));
                    if (lblQty != null) oItem.qty = decimal.Parse(lblQty.Text);
                    Label lblUnitFee = (Label)(ritm.FindControl("lblUnitFee"));
                    if (lblUnitFee != null) oItem.unitFee = decimal.Parse(lblUnitFee.Text);

                    Session["accountEdit"] = oItem;
                    PopulateEditLineValues(ref oItem);
                    upEdit.Update();
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditLineModal", "$('#modEdit').modal();", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "editLinePicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
                }
                else
                    Response.Redirect("/home", false);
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
    /// The same patient/scheme split as the billing boxes, applied to the edit modal. With a total
    /// of 300, a patient share of 350 becomes patient 300 and scheme 0.
    /// </summary>
    protected void txtEditLineLiablePat_TextChanged(object sender, EventArgs e)
    {
        try
        {
            decimal toScheme = 0;
            decimal toPat = 0; decimal tot = 0;
            decimal.TryParse(txtEditLineLiablePat.Text, out toPat);
            decimal.TryParse(txtEditLineTotal.Value, out tot);

            if (toPat >= tot)
            {
                toPat = tot;
                toScheme = 0;
            }
            else if (toPat >= 0)
            {
                toScheme = (tot - toPat);
            }
            else
            {
                toPat = 0;
                toScheme = tot;
            }

            txtEditLineLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(toPat), false);
            txtEditLineLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(toScheme), false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Scheme-side counterpart in the edit modal. A total of 300 with a scheme share of 75 leaves
    /// the patient 225.
    /// </summary>
    protected void txtEditLineLiableScheme_TextChanged(object sender, EventArgs e)
    {
        try
        {
            decimal toScheme = 0;
            decimal toPat = 0; decimal tot = 0;
            decimal.TryParse(txtEditLineLiableScheme.Text, out toScheme);
            decimal.TryParse(txtEditLineTotal.Value, out tot);

            if (toScheme >= tot)
            {
                toScheme = tot;
                toPat = 0;
            }
            else if (toScheme >= 0)
            {
                toPat = (tot - toScheme);
            }
            else
            {
                toScheme = 0;
                toPat = tot;
            }

            txtEditLineLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(toPat), false);
            txtEditLineLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(toScheme), false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Applies the edit modal to the line in Session["accountEdit"]. A line with recId above 0 is
    /// updated in the store; any other line replaces the entry at Session["editIndex"] in the
    /// unsaved list.
    /// </summary>
    protected void btnSaveEdit_Click(object sender, EventArgs e)
    {
        ArrayList billings = new ArrayList();
        try
        {
            if (Account != null)
            {
                oAccount acc = Account;
                if (utils.verifySession("accountEdit"))
                {
                    oAccount oEditAcc = (oAccount)Session["accountEdit"];
                    SaveEditLineValues(ref oEditAcc);

                    // When modifier 4 is 0005, "0005" is also added to the session modifier list,
                    // provided no entry contains it yet.
                    if (oEditAcc.modifier4 == "0005")
                    {
                        List<String> mods = new List<String>();
                        if (utils.verifySession("modList")) mods = (List<string>)Session["modList"];

                        string mod = "0005";
                        string xrayMinutes = "";

                        if (mods.Any(x => x.Contains(mod)) == false)
                        {
                            if (xrayMinutes.Length > 0)
                                mods.Add(mod + ";" + xrayMinutes);
                            else
                                mods.Add(mod);
                        }

                        Session["modList"] = mods;
                    }

                    if (oEditAcc.recId > 0)//Final billing line
                    {
                        if (xData.UpdateTyped("recId", oEditAcc.recId.ToString(), typeof(oAccount), oEditAcc, "pal_"))
                        {
                            
                            #region Re-Set Modifier 5 Based on Modifier 4=0005 : X-Ray Factor and Procedure Units, Check Time Modifiers
                            // After a 0005 change, every visible TI line of the same surface item
                            // and invoice is reloaded in sequence order. ApplyModifier5toBillings
                            // is then applied across the whole set by reference, and each line is
                            // saved back.
                            if (oEditAcc.modifier4 == "0005")//X-Ray Factor and Procedure Units, Check Time Modifiers
                            {
                                // The criteria are comma lists that pair field names with values,
                                // with "1" meaning visible, ordered by sequence.
                                ArrayList mod5Accounts = 
                                    xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,invoiceNo,procedureType,isVisible", oEditAcc.surfaceItemId + "," + oEditAcc.invoiceNo + ",TI,1", "sequence", "pal_");
                                ApplyModifier5toBillings(ref mod5Accounts);
                                foreach(oAccount oMod5Acc in mod5Accounts)
                                    xData.UpdateTyped("recId", oMod5Acc.recId.ToString(), typeof(oAccount), oMod5Acc, "pal_");
                            }
                            #endregion


                            BindAccountData(acc);
                        }
                    }
                    else //Unfinalised billing lines
                    {
                        if (utils.verifySession("billingLines")) billings = (ArrayList)Session["billingLines"];

                        if (utils.verifySession("editIndex"))
                        {
                            // Rebuilds the unsaved list, swapping in the edited object at the
                            // stored index: lines A, B, C with editIndex 1 become A, edited, C.
                            // The edited line is forced visible. Without an editIndex, nothing is
                            // replaced.
                            int index = int.Parse(Session["editIndex"].ToString());
                            int counter = 0;
                            ArrayList newBillings = new ArrayList();
                            foreach (oAccount o in billings)
                            {
                                if (index == counter)//The item we want to edit, so add from session value
                                {
                                    oEditAcc.isVisible = true;
                                    newBillings.Add(oEditAcc);
                                }
                                else
                                    newBillings.Add(o);

                                counter++;
                            }
                            Session["billingLines"] = newBillings;
                            BindBillingLines();
                            upBilling.Update();
                        }
                    }

                    // The edited object goes back into session, so a further save from the open
                    // modal starts from it.
                    Session["accountEdit"] = oEditAcc;
                    pnlResultEditLine.Visible = true;
                    lblResultEditLine.Text = "The edit has been applied successfully.";
                }
            }
            else Response.Redirect("/home", false);

        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Swaps a saved line's sequence with the next lower sequence among visible lines of the same
    /// surface item and date of service. CommandArgument carries recId, surfaceItemId, date and
    /// sequence, separated by commas.
    /// </summary>
    protected void lnkMoveUp_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnkMoveUp = (LinkButton)sender;

                string[] values = lnkMoveUp.CommandArgument.ToString().Split(new Char[] { ',' });
                int recId = int.Parse(values[0]);
                int surfaceItemId = int.Parse(values[1]);
                string dateOfSevice = values[2];
                int sequence = int.Parse(values[3]);
                int sequenceAbove = 0; int sequenceBelow = 0;

                bool usePrevious = false;
                // Lines arrive in descending sequence. Once the target is found, and only if its
                // sequence is above 1, the next line in the loop holds the next lower number, and
                // the two swap. With sequences 3, 2, 1 and the target at 3, the line at 2 becomes
                // 3 and the target becomes 2. A target at 1, or one with no line after it, changes
                // nothing.
                foreach (oAccount o in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,dateOfService,isVisible", surfaceItemId.ToString() + "," + dateOfSevice.ToString() + ",1", "sequence desc", "pal_", false))
                {
                    if (usePrevious)//Item below the one to move up
                    {
                        sequenceBelow = o.sequence; 
                        o.sequence = sequenceAbove;
                        xData.UpdateTyped("recId", o.recId.ToString(), typeof(oAccount), o, "pal_");

                        // The target is reloaded by recId and saved with the lower number taken
                        // from the line it swapped with.
                        foreach (oAccount oResq in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", recId.ToString(), "", "pal_", false))
                        {
                            oResq.sequence = sequenceBelow;
                            xData.UpdateTyped("recId", recId.ToString(), typeof(oAccount), oResq, "pal_");
                        }
                        break;
                    }
                    else
                    {
                        if (recId == o.recId && o.sequence > 1)
                        {
                            usePrevious = true; 
                            sequenceAbove = o.sequence;//previous item
                        }
                    }
                }
                if (Account != null)
                {
                    // UpdateRunningTotals runs before the rebind, so the view shows totals
                    // computed after the swap.
                    oAccount acc = Account; UpdateRunningTotals(acc);
                    BindAccountData(acc);
                    PopulatePageFormValues(ref acc);
                }
                else Response.Redirect("/home", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

}
