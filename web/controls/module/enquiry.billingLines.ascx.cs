/*
 * Builds and maintains billing lines for an account in a web user control. PostBillingLine turns
 * the billing form into a new line held in the session list "billingLines", and AddModifierLines
 * appends extra lines for the modifiers stored in the session list "modList".
 * ApplyModifier5toBillings reprices a set of lines when a 0005 entry is present. The edit-line
 * methods copy a stored line into the edit form and read the form back onto the same object,
 * moving its running balance by the change in amount. Binding methods fill the allocation list
 * boxes, and two maintenance methods rewrite stored running balances and per-day sequence numbers.
 * Most methods catch any exception, log it, and redirect to /error without ending the response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net.Sockets;
using framework_business;
using framework_library;

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    #region mods
    /// <summary>
    /// Reprices base lines when the session modifier list holds an entry starting 0005, ranking
    /// surgical lines by unit fee, then recomputes each dependent modifier line from its repriced
    /// base. billings is replaced only when at least one line was produced; otherwise the caller
    /// keeps the same list.
    /// </summary>
    private void ApplyModifier5toBillings(ref ArrayList billings)
    {
        try
        {
            if (billings.Count > 0)
            {
                ArrayList modBillings = new ArrayList();
                List<string> modList = new List<string>();
                // modList entries are compared by their first four characters; an entry shorter
                // than four characters makes Substring throw, which lands in the catch below.
                if (utils.verifySession("modList")) modList = (List<string>)Session["modList"];
                modList.Sort();

                if (modList.Any(r => r.Substring(0, 4) == "0005"))
                {
                    //Sort the billings by fee descendingly
                    int sequence = 0;
                    foreach (oAccount cAcc in billings)
                    {
                        sequence++;
                        cAcc.sequence = sequence;
                    }
                    DataTable dtBillings = new DataTable();
                    // The list goes through a DataTable so that DataView sorting can be used.
                    dtBillings = utils.ConvertListToDataTable(billings);
                    DataView view = dtBillings.DefaultView;
                    // Descending unit fee decides which surgical line counts as first, second and
                    // so on.
                    view.Sort = "unitFee DESC";
                    DataTable sortedDT = view.ToTable();
                    ArrayList sortedBillings = utils.ConvertDataTableToList(sortedDT, typeof(oAccount));
                    // Counts surgical base lines in fee order across the whole list, so the
                    // discount depends on a line's rank, not on its procedure.
                    int modOver = 0;
                    foreach (oAccount cAcc in sortedBillings)
                    {
                        // Only lines without modifier1 are treated as base lines; modifier lines
                        // are handled below through the base line that shares their procedure
                        // code. Lines not reached this way, and base lines whose code matches no
                        // procedure, never enter modBillings and so are absent from the result.
                        if (cAcc.modifier1 == string.Empty)
                        {
                            // Each matching procedure record yields one base line plus copies of
                            // its modifier lines, so the output holds one such set per record
                            // returned.
                            foreach (oProcedure trackCode in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", cAcc.procedureCode))
                            {
                                decimal percentage = 0;
                                decimal amountDec = 0;
                                // codeType 0 and not nonSurgical marks a line that takes the 0005
                                // ranking; any other line gets an empty modifier4 and stays at
                                // full fee.
                                if (trackCode.codeType == 0 && ! trackCode.nonSurgical)
                                {
                                    cAcc.modifier4 = "0005";
                                    modOver++;
                                    // Rank 1 keeps 100%, rank 2 gets 75%, rank 3 gets 50%, and
                                    // rank 4 and beyond get 25%.
                                    switch (modOver)
                                    {
                                        case 1:
                                            percentage = 100;
                                            break;
                                        case 2:
                                            percentage = 75;
                                            break;
                                        case 3:
                                            percentage = 50;
                                            break;
                                        default:
                                            percentage = 25;
                                            break;
                                    }
                                }
                                else
                                {
                                    cAcc.modifier4 = string.Empty;
                                    percentage = 100;
                                }
                                // The percentage becomes a negative adjustment on unitFee, not on
                                // qty times fee: unitFee 200 at rank 2 gives (75 - 100) / 100 =
                                // -0.25, amountDec = -50 and amount = 150.
                                amountDec = cAcc.unitFee * ((percentage - 100) / 100);
                                cAcc.amount = cAcc.unitFee + amountDec;
                                var account = (oAccount)utils.CloneObject(cAcc);
                                SetupModifedLine(ref account);
                                modBillings.Add(account);

                                // Modifier lines are found by matching procedureCode with a
                                // non-empty modifier1, and are priced from cAcc.amount as just
                                // computed, so they follow the rank discount of their base line.
                                foreach (oAccount modAcc in sortedBillings)
                                {
                                    if (modAcc.procedureCode == cAcc.procedureCode && modAcc.modifier1 != string.Empty)
                                    {
                                        // 0011 lines are priced by time as minutes / 30 * 12 *
                                        // 16.998, so 45 minutes gives 1.5 * 203.976 = 305.964.
                                        // Convert.ToDecimal throws on non-numeric minutes, which
                                        // reaches the catch.
                                        if (modAcc.modifier1 == "0011" && modAcc.modifier2 != string.Empty)
                                        {
                                            decimal unitCost = 16.998M;
                                            decimal _minutes = Convert.ToDecimal(modAcc.modifier2);
                                            amountDec = _minutes / 30 * (12 * unitCost);
                                            modAcc.amount = amountDec;
                                        }
                                        else
                                        {
                                            // Other modifiers look up their own code as a
                                            // procedure; a positive modifier value is a percentage
                                            // of the base amount, so base 150 with modifier 20
                                            // gives 150 + 150 * -0.8 = 30. Without a positive
                                            // modifier the line keeps the amount it already had.
                                            foreach (oProcedure _procedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", modAcc.modifier1))
                                                if (_procedure.modifier > 0)
                                                {
                                                    amountDec = cAcc.amount * ((_procedure.modifier - 100) / 100);
                                                    modAcc.amount = cAcc.amount + amountDec;
                                                }

                                        }
                                        var modAccount = (oAccount)utils.CloneObject(modAcc);
                                        SetupModifedLine(ref modAccount);
                                        modBillings.Add(modAccount);
                                    }
                                }
                            }
                        }
                    }
                    // Sorting by sequence puts base and modifier lines back in the order numbered
                    // above, with each modifier line carrying the sequence it had in the input.
                    if (modBillings.Count > 0)
                    {
                        dtBillings = new DataTable();
                        dtBillings = utils.ConvertListToDataTable(modBillings);
                        view = dtBillings.DefaultView;
                        view.Sort = "sequence";
                        sortedDT = view.ToTable();
                        billings = utils.ConvertDataTableToList(sortedDT, typeof(oAccount));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logs the method name and message, then redirects with false so the response is not
            // ended and execution returns normally to the caller.
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region cosmetics
    /// <summary>
    /// Fills lstBillings with the account's visible lines that still have an outstanding amount,
    /// each labelled with date, code and amount and valued by recId.
    /// </summary>
    private void BindBillingsToAllocate()
    {
        try
        {
            if (Account != null)
            {
                // Criteria fields and values are passed as parallel comma-separated strings, here
                // surfaceItemId and 1 for isVisible, ordered by dateOfService then sequence.
                ArrayList accts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible", Account.surfaceItemId + ",1", "dateOfService,sequence");
                ArrayList billings = new ArrayList();
                // A line qualifies when its amount is positive and above allocated: amount 300
                // with 100 allocated is listed, while 300 with 300 allocated is not. TI labels
                // include modifier1, DJ labels omit it, and other types keep their stored
                // description.
                foreach (oAccount acct in accts)
                    if (acct.amount > 0 && acct.amount > acct.allocated)
                    {
                        if (acct.procedureType == "TI")
                            acct.procedureDescription = "d:" + acct.dateOfService.ToString("dd/MM/yyyy") + "-p:" + acct.procedureCode + "-m:" + acct.modifier1 + "- R" + utils.returnFormattedDecimal(Convert.ToString(acct.amount), false);
                        if (acct.procedureType == "DJ")
                            acct.procedureDescription = "d:" + acct.dateOfService.ToString("dd/MM/yyyy") + "-p:" + acct.procedureCode + "- R" + utils.returnFormattedDecimal(Convert.ToString(acct.amount), false);
                        billings.Add(acct);
                    }
                lstBillings.DataSource = billings;
                lstBillings.DataTextField = "procedureDescription";
                lstBillings.DataValueField = "recId";
                lstBillings.DataBind();

            }

        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Works like BindBillingsToAllocate but fills lstBillingsAssist, keeping only TI lines with
    /// modifier 0008 or 0009 whose amount exceeds allocatedAssist, and adds modifier3 to the label.
    /// </summary>
    private void BindAssistedBillingsToAllocate()
    {
        try
        {
            if (Account != null)
            {
                ArrayList accts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible", Account.surfaceItemId + ",1", "dateOfService,sequence");
                ArrayList billings = new ArrayList();
                foreach (oAccount acct in accts)
                    if (acct.amount > 0 && acct.amount > acct.allocatedAssist && acct.procedureType == "TI")
                        if (acct.modifier1 == "0008" || acct.modifier1 == "0009")
                        {
                            acct.procedureDescription = "d:" + acct.dateOfService.ToString("dd/MM/yyyy") + "-p:" + acct.procedureCode + "-m:" + acct.modifier1 + " " + acct.modifier3 + "- R" + utils.returnFormattedDecimal(Convert.ToString(acct.amount), false);
                            billings.Add(acct);
                        }
                lstBillingsAssist.DataSource = billings;
                lstBillingsAssist.DataTextField = "procedureDescription";
                lstBillingsAssist.DataValueField = "recId";
                lstBillingsAssist.DataBind();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the account holder's name fields and current balance, and writes the balance onto the
    /// passed account, which the caller shares by ref.
    /// </summary>
    private void PopulatePageFormValues(ref oAccount _Account)
    {
        try
        {
            txtTitle.Value = _Account.title;
            txtInitials.Value = _Account.initials;
            txtName.Value = _Account.name;
            txtSurname.Value = _Account.surname;
            //compute running balance
            _Account.runningBal = xData.GetAccountBalance(_Account.surfaceItemId, false);

            // runningBal comes from GetAccountBalance rather than from the stored lines; when the
            // object passed is Account, PostBillingLine's clones start from this balance.
            txtAccBalance.Value = utils.returnFormattedDecimal(Convert.ToString(_Account.runningBal), false);
            // The back link is shown only when the session loadType is "Redirected".
            if (utils.verifySession("loadType") && Session["loadType"].ToString() == "Redirected") lnkBack.Visible = true;
            else lnkBack.Visible = false;
            // Refreshes the upAccounts update panel so the new values reach the browser on a
            // partial postback.
            upAccounts.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies a stored line into the edit-line form, sets which modifier section is visible, and
    /// finishes by recalculating the displayed total.
    /// </summary>
    private void PopulateEditLineValues(ref oAccount _Account)
    {
        try
        {
            pnlResultEditLine.Visible = false;

            txtEditLineDate.Value = _Account.dateOfService.ToString("dd/MM/yyyy");
            txtEditLineCode.Text = _Account.procedureCode;
            // Selections are made only when the value exists in the list, because setting
            // SelectedValue to a value the list lacks throws.
            if (ddEditLineDescription.Items.FindByValue(_Account.procedureCode) != null) ddEditLineDescription.SelectedValue = _Account.procedureCode;
            if (_Account.doctorNo > 0) ddEditLineDoctor.SelectedValue = _Account.doctorNo.ToString();
            if (ddEditLineICD10.Items.FindByValue(_Account.icd1) != null) ddEditLineICD10.SelectedValue = _Account.icd1;
            // icd2 holds comma-separated codes, so this whole-string match succeeds only for a
            // single code; the loop below marks each listed code in the multi-select list.
            if (lstEditLineICD10.Items.FindByValue(_Account.icd2) != null)
                lstEditLineICD10.SelectedValue = _Account.icd2;
            txtEditLineExternalCause.Text = _Account.externalCause;
            // A stored external cause reveals its section and enables its required validator; an
            // empty one leaves both as they were.
            if (txtEditLineExternalCause.Text != "")
            {
                divEditLineExternalCause.Visible = true;
                reqtxtEditLineExternalCause.Enabled = true;
            }
            txtEditLineAuthNo.Text = _Account.authorisationNo;
            txtEditLineRefDocName.Text = _Account.referringDoctor;
            txtEditLineRefDocNo.Text = _Account.referringDocNo;
            txtEditLineQty.Text = utils.returnFormattedDecimal(Convert.ToString(_Account.qty), false);
            if (_Account.planCode != string.Empty) ddEditLineTariff.SelectedValue = _Account.planCode;
            txtEditLineUnitPrice.Text = utils.returnFormattedDecimal(Convert.ToString(_Account.unitFee), false);
            string[] s2 = _Account.icd2.Split(char.Parse(","));
            foreach (string p in s2)
            {
                foreach (ListItem itm2 in lstEditLineICD10.Items)
                {
                    if (p == itm2.Value)
                    {
                        itm2.Selected = true;
                        break;
                    }
                }
            }
            if (_Account.placeOfService > 0) ddEditLineServiceSite.SelectedValue = _Account.placeOfService.ToString();
            // 0005 is stored in modifier4 while other modifiers use modifier1, so the dropdown
            // falls back to modifier4 when modifier1 is empty.
            ddEditLineModifier.SelectedValue = _Account.modifier1 == string.Empty ? _Account.modifier4 : _Account.modifier1;
            // Only the section matching modifier1 is shown: 0011 uses minutes in modifier2, 0018
            // uses height and weight in modifier2 and modifier3, and 0008 or 0009 use assistant
            // registration and surname in modifier2 and modifier3.
            switch (_Account.modifier1)
            {
                case "0011":
                    divEditModBMI.Visible = false;
                    divEditModAssistant.Visible = false;
                    divEditModMinutes.Visible = true;
                    txtEditLineModMinutes.Text = _Account.modifier2;
                    break;
                case "0018":
                    divEditModBMI.Visible = true;
                    divEditModAssistant.Visible = false;
                    divEditModMinutes.Visible = false;
                    txtEditModHeight.Text = _Account.modifier2;
                    txtEditModWeight.Text = _Account.modifier3;
                    break;
                case "0008":
                case "0009":
                    // 0009 binds assistants with 1, and 0008 with 2.
                    BindAssistants((_Account.modifier1 == "0009") ? 1 : 2);
                    txtEditModRegistration.Text = _Account.modifier2;
                    txtEditModSurname.Text = _Account.modifier3;
                    divEditModBMI.Visible = false;
                    divEditModAssistant.Visible = true;
                    divEditModMinutes.Visible = false;
                    break;
                default:
                    divEditModBMI.Visible = false;
                    divEditModAssistant.Visible = false;
                    divEditModMinutes.Visible = false;
                    break;
            }
            // Called last so the calculation sees every value just loaded.
            CalculateAmountEditLine(false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Reads the edit-line form back onto _Account in place, without storing it. Nothing changes
    /// unless the procedure found for the entered code has a non-empty code.
    /// </summary>
    private void SaveEditLineValues(ref oAccount _Account)
    {
        try
        {
            //get the procedure code and description
            oProcedure _procedure = new oProcedure();
            // Each lookup keeps only the first match; when there is none, the freshly constructed
            // object is used, so the tariff and doctor fields fall back to its defaults.
            foreach (oProcedure proc in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", txtEditLineCode.Text))
            {
                _procedure = proc;
                break;
            }

            //get the Tariff Data
            oTariffPlan tplan = new oTariffPlan();
            foreach (oTariffPlan tarif in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", ddEditLineTariff.SelectedValue))
            {
                tplan = tarif;
                break;
            }

            //get the doctor
            oDoctor doc = new oDoctor();
            foreach (oDoctor _doc in xData.GetTypedByCriteriaSpecific("recId", typeof(oDoctor), "recId", ddEditLineDoctor.SelectedValue))
            {
                doc = _doc;
                break;
            }

            if (_procedure.code != string.Empty)
            {
                _Account.procedureCode = _procedure.code;
                _Account.procedureDescription = _procedure.description;
                _Account.consumableCode = _procedure.consumableCode;
                _Account.procedureNAPPI = _procedure.nappi + _procedure.nappiSuffix;
                _Account.icd1 = ddEditLineICD10.SelectedValue;
                _Account.icd2 = string.Empty;
                // icd2 is rebuilt from scratch as the selected codes joined by commas, so
                // selecting A1 and B2 gives "A1,B2".
                foreach (ListItem itm in lstEditLineICD10.Items)
                    if (itm.Selected)
                        if (_Account.icd2 == string.Empty) _Account.icd2 = itm.Value;
                        else _Account.icd2 += "," + itm.Value;
                _Account.externalCause = txtEditLineExternalCause.Text;
                _Account.procedureType = "TI";
                //get the qty
                decimal qtyDec = 0;
                decimal.TryParse(txtEditLineQty.Text, out qtyDec);
                // A quantity that fails to parse, or is zero or less, becomes 1; an unparsable
                // unit price becomes 0.
                if (qtyDec > 0) _Account.qty = qtyDec;
                else _Account.qty = 1;

                //get the unit fee and calculate total
                decimal unitDec = 0;
                decimal.TryParse(txtEditLineUnitPrice.Text, out unitDec);
                _Account.unitFee = unitDec;
                //clear everything
                _Account.modifier1 = "";
                _Account.modifier2 = "";
                _Account.modifier3 = "";
                _Account.modifier4 = "";

                // All four modifier fields are cleared first so that switching modifiers leaves no
                // stale values. 0005 goes to modifier4 and any other choice goes to modifier1; the
                // switch then reads only the fields that modifier uses, so 0005 stores nothing
                // more.
                if (ddEditLineModifier.SelectedValue != null)
                {
                    if (ddEditLineModifier.SelectedValue == "0005") _Account.modifier4 = ddEditLineModifier.SelectedValue;
                    else _Account.modifier1 = ddEditLineModifier.SelectedValue;
                    switch (_Account.modifier1)
                    {
                        case "0008":
                        case "0009":
                            // Registration is passed through utils.stripCharacters, while surname
                            // is only trimmed.
                            _Account.modifier2 = utils.stripCharacters(txtEditModRegistration.Text.Trim());
                            _Account.modifier3 = txtEditModSurname.Text.Trim();
                            break;
                        case "0011":
                            _Account.modifier2 = txtEditLineModMinutes.Text;
                            break;
                        case "0018":
                            _Account.modifier2 = txtEditModHeight.Text;
                            _Account.modifier3 = txtEditModWeight.Text;
                            break;
                    }
                }

                _Account.dateOfService = utils.formatStringToDate(txtEditLineDate.Value);
                // Place of service is set only when a value is selected; int.Parse throws on a
                // non-numeric value, which reaches the catch.
                if (ddEditLineServiceSite.SelectedValue != null && ddEditLineServiceSite.SelectedValue != string.Empty) _Account.placeOfService = int.Parse(ddEditLineServiceSite.SelectedValue);
                // VAT rate, service type, in-hospital flag and category are fixed values that
                // overwrite whatever the line held.
                _Account.vatRate = 14;
                _Account.serviceType = "T";
                _Account.inHospital = false;
                _Account.category = 0;
                _Account.authorisationNo = txtEditLineAuthNo.Text;
                _Account.referringDocNo = txtEditLineRefDocNo.Text;
                _Account.referringDoctor = txtEditLineRefDocName.Text;
                _Account.dateOfCapture = DateTime.Now;
                //get the amount and calculate the for the runningBalance
                decimal amtDec = 0;
                decimal.TryParse(txtEditLineTotal.Value, out amtDec);
                // The running balance moves by the change in amount: a stored 100 edited to 130
                // adds 30, and 130 edited to 100 subtracts 30. An unparsable total reads as 0 and
                // subtracts the whole old amount. The compound assignment nested in the assignment
                // applies the adjustment once.
                if (amtDec > _Account.amount)
                    _Account.runningBal = _Account.runningBal += (amtDec - _Account.amount);
                else if (amtDec < _Account.amount)
                    _Account.runningBal = _Account.runningBal -= (_Account.amount - amtDec);
                _Account.amount = amtDec;
                //get the liable amounts
                decimal liablePatDec = 0;
                decimal.TryParse(txtEditLineLiablePat.Text, out liablePatDec);
                _Account.liablePat = liablePatDec;
                // liableMed is whatever remains after the patient's part, so amount 500 with
                // liablePat 120 gives 380.
                _Account.liableMed = _Account.amount - _Account.liablePat;
                _Account.planCode = tplan.code;
                _Account.claimSend = tplan.claimActivated;
                // Doctor text is formatted as "surname, title initials"; with no doctor match it
                // is built from the default object's fields.
                _Account.doctor = doc.surname + ", " + doc.title + " " + doc.initials;
                _Account.doctorNo = doc.recId;
                _Account.practiceNo = doc.practiceId;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Whatever panelName is, the only effect is hiding pnlResult, because both named cases do
    /// nothing.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlAccountPage":
                break;
            case "pnlAccountList":
                break;
        }
        pnlResult.Visible = false;
    }
    #endregion

    #region action
    /// <summary>
    /// Builds a new TI line from the billing form, appends it and any modifier lines to the session
    /// list "billingLines", and returns true only when that happened. With no Account it redirects
    /// to /home and returns false; an invalid code shows a message and also returns false.
    /// </summary>
    private bool PostBillingLine()
    {
        bool result = false;
        ArrayList billings = new ArrayList();
        try
        {
            if (Account != null)
            {
                oAccount _Account = Account;
                //retrieve the current set in the session
                if (utils.verifySession("billingLines")) billings = (ArrayList)Session["billingLines"];

                // The new line starts as a clone of Account, so it inherits fields the form does
                // not set, such as surfaceItemId, runningBal and any icd2 already on Account.
                var account = (oAccount)utils.CloneObject(_Account);
                //get the procedure code and description
                oProcedure _procedure = new oProcedure();
                foreach (oProcedure proc in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", txtBillingCode.Text))
                {
                    _procedure = proc;
                    break;
                }
                //get the Tariff Data
                oTariffPlan tplan = new oTariffPlan();
                foreach (oTariffPlan tarif in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", ddBillingTariff.SelectedValue))
                {
                    tplan = tarif;
                    break;
                }
                //get the doctor
                oDoctor doc = new oDoctor();
                foreach (oDoctor _doc in xData.GetTypedByCriteriaSpecific("recId", typeof(oDoctor), "recId", ddBillingDoctor.SelectedValue))
                {
                    doc = _doc;
                    break;
                }

                if (_procedure.code != string.Empty)
                {
                    account.procedureCode = _procedure.code;
                    account.procedureDescription = _procedure.description;
                    account.consumableCode = _procedure.consumableCode;
                    account.procedureNAPPI = _procedure.nappi + _procedure.nappiSuffix;
                    account.icd1 = ddBillingICD10.SelectedValue;
                    // Selected secondary codes are appended, comma-separated, to the icd2
                    // inherited from the clone.
                    foreach (ListItem itm in lstBillingICd10.Items)
                        if (itm.Selected)
                            if (account.icd2 == string.Empty) account.icd2 = itm.Value;
                            else account.icd2 += "," + itm.Value;
                    account.externalCause = txtExternalCause.Text;
                    account.procedureType = "TI";
                    //get the qty
                    decimal qtyDec = 0;
                    decimal.TryParse(txtBillingQty.Text, out qtyDec);
                    // Same defaults as the edit form: quantity 1 when missing or not positive, and
                    // unit fee 0 when unparsable.
                    if (qtyDec > 0) account.qty = qtyDec;
                    else account.qty = 1;
                    //get the unit fee and calculate total
                    decimal unitDec = 0;
                    decimal.TryParse(txtBillingUnitPrice.Text, out unitDec);
                    account.unitFee = unitDec;

                    account.dateOfService = utils.formatStringToDate(txtBillingDate.Value);
                    if (ddPlaceOfservice.SelectedValue != null && ddPlaceOfservice.SelectedValue != string.Empty) account.placeOfService = int.Parse(ddPlaceOfservice.SelectedValue);
                    account.vatRate = 14;
                    account.serviceType = "T";
                    account.inHospital = false;
                    account.category = 0;
                    account.authorisationNo = txtAuthNo.Text;
                    account.referringDocNo = txtRefDocNo.Text;
                    account.referringDoctor = txtRefDocName.Text;
                    account.dateOfCapture = DateTime.Now;

                    //get the amount and calculate the for the runningBalance
                    decimal amtDec = 0;
                    decimal.TryParse(txtBillingTotal.Value, out amtDec);
                    // amount is taken from the form's total field; it is not computed here from
                    // qty and unit fee.
                    account.amount = amtDec;

                    //get the liable amounts
                    decimal liablePatDec = 0;
                    decimal.TryParse(txtBillingLiablePat.Text, out liablePatDec);
                    account.liablePat = liablePatDec;
                    account.liableMed = account.amount - account.liablePat;

                    account.isVisible = true;
                    account.planCode = tplan.code;
                    account.claimSend = tplan.claimActivated;

                    decimal total = 0;

                    // The running balance adds this line and every line already waiting in the
                    // session to the balance inherited from Account: inherited 500, pending 100
                    // and 50, and a new 200 give 850.
                    foreach (oAccount _acc in billings) total += _acc.amount;

                    account.runningBal += (account.amount + total);

                    account.doctor = doc.surname + ", " + doc.title + " " + doc.initials;
                    account.doctorNo = doc.recId;
                    account.practiceNo = doc.practiceId;
                    billings.Add(account);
                    // Modifier lines are added only for surgical procedures, and after the base
                    // line so that their sequences follow it.
                    if (!_procedure.nonSurgical) AddModifierLines(account, ref billings);
                    // Writing the list back matters when the session held no list, since a new
                    // ArrayList was created above.
                    Session["billingLines"] = billings;
                    result = true;
                }
                else
                {
                    pnlResultBilling.Visible = true;
                    lblResultBilling.Text = "Please provide a valid code";
                }
            }
            else Response.Redirect("/home", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
        return result;
    }
    /// <summary>
    /// Appends one line per recognised session modifier after accBilling, checked in the order
    /// 0011, 0018, 0008, 0009. Each is a clone with its own modifier fields, amount and liability
    /// split, numbered upward from accBilling.sequence. Entries are "code;value;value" strings
    /// matched by their first four characters.
    /// </summary>
    private void AddModifierLines(oAccount accBilling, ref ArrayList billings)
    {
        List<string> mods = new List<string>();
        if (utils.verifySession("modList")) mods = (List<string>)Session["modList"];
        mods.Sort();
        string modifier = "";
        string modCode = "";
        decimal minutes = 0;
        decimal runningAmount = accBilling.amount;
        decimal amount = 0;
        int sequence = accBilling.sequence;
        var account = (oAccount)utils.CloneObject(accBilling);

        //now running through the mods and get the values
        if (mods.Any(r => r.Substring(0, 4) == "0011"))
        {
            // Single throws if two entries share the prefix; with no try here, the exception
            // reaches PostBillingLine's handler.
            modifier = mods.Single(r => r.Substring(0, 4) == "0011");
            modCode = modifier.Split(';')[0];
            if (modCode.Length > 0)
            {
                //number of minutes in modifier, passed in 
                if (modifier.Contains(';')) minutes = Convert.ToDecimal(modifier.Split(';')[1]);
                // Without a ';' the minutes stay 0 and the line amount is 0; 60 minutes gives 60 /
                // 30 * 12 * 16.998 = 407.952.
                decimal unitCost = 16.998M;
                amount = minutes / 30 * (12 * unitCost);
                account = (oAccount)utils.CloneObject(accBilling);
                account.modifier1 = modCode;
                account.modifier2 = minutes.ToString();
                account.amount = amount;
                // The amount starts as liableMed; a matching tariff plan with liableIndicator 0
                // keeps it there, while any other indicator moves all of it to liablePat.
                account.liableMed = amount;
                account.liablePat = 0;
                foreach (oTariffPlan _plan in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", accBilling.planCode))
                    if (_plan.liableIndicator == 0)
                    {
                        account.liableMed = amount;
                        account.liablePat = 0;
                    }
                    else
                    {
                        account.liableMed = 0;
                        account.liablePat = amount;
                    }
                sequence += 1;
                account.sequence = sequence;
                // runningAmount collects the base amount plus the 0011 and 0018 line amounts and
                // is what the assistant modifiers are priced from, so those blocks must run first.
                runningAmount += account.amount;
                billings.Add(account);
            }
        }
        if (mods.Any(r => r.Substring(0, 4) == "0018"))
        {
            modifier = mods.Single(r => r.Substring(0, 4) == "0018");
            modCode = modifier.Split(';')[0];
            // Height and weight are the second and third segments; an entry with fewer segments
            // throws IndexOutOfRangeException.
            string Height = modifier.Split(';')[1];
            string Weight = modifier.Split(';')[2];
            if (modCode.Length > 0)
            {
                account = (oAccount)utils.CloneObject(accBilling);
                account.modifier1 = modCode;
                account.modifier2 = Height;
                account.modifier3 = Weight;
                amount = 0;
                // The modifier's procedure percentage applies to the base amount alone, so base
                // 200 with modifier 50 gives 200 + 200 * -0.5 = 100. With no positive modifier,
                // amount stays 0 and the line repeats the base amount.
                foreach (oProcedure _procedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", modCode))
                    if (_procedure.modifier > 0)
                        amount = accBilling.amount * ((_procedure.modifier - 100) / 100);
                account.amount = accBilling.amount + amount;
                account.liableMed = accBilling.amount + amount;
                account.liablePat = 0;
                foreach (oTariffPlan _plan in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", accBilling.planCode))
                    if (_plan.liableIndicator == 0)
                    {
                        account.liableMed = accBilling.amount + amount;
                        account.liablePat = 0;
                    }
                    else
                    {
                        account.liableMed = 0;
                        account.liablePat = accBilling.amount + amount;
                    }

                sequence += 1;
                account.sequence = sequence;
                runningAmount += account.amount;
                billings.Add(account);
            }
        }
        if (mods.Any(r => r.Substring(0, 4) == "0008"))
        {
            modifier = mods.Single(r => r.Substring(0, 4) == "0008");
            modCode = modifier.Split(';')[0];
            string registration = modifier.Split(';')[1];
            string surname = modifier.Split(';')[2];
            if (modCode.Length > 0)
            {
                account = (oAccount)utils.CloneObject(accBilling);
                account.modifier1 = modCode;
                account.modifier2 = registration;
                account.modifier3 = surname;
                amount = 0;
                // Priced from runningAmount: a base of 200 plus a 407.952 line gives 607.952, and
                // modifier 20 then yields 121.5904.
                foreach (oProcedure _procedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", modCode))
                    if (_procedure.modifier > 0)
                        amount = runningAmount * ((_procedure.modifier - 100) / 100);
                account.amount = runningAmount + amount;
                account.liableMed = runningAmount + amount;
                account.liablePat = 0;
                foreach (oTariffPlan _plan in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", accBilling.planCode))
                    if (_plan.liableIndicator == 0)
                    {
                        account.liableMed = runningAmount + amount;
                        account.liablePat = 0;
                    }
                    else
                    {
                        account.liableMed = 0;
                        account.liablePat = runningAmount + amount;
                    }

                sequence += 1;
                account.sequence = sequence;
                // The 0008 line is not added to runningAmount, so 0009 is priced from the same
                // total.
                billings.Add(account);
            }
        }
        if (mods.Any(r => r.Substring(0, 4) == "0009"))
        {
            modifier = mods.Single(r => r.Substring(0, 4) == "0009");
            modCode = modifier.Split(';')[0];
            string registration = modifier.Split(';')[1];
            string surname = modifier.Split(';')[2];
            if (modCode.Length > 0)
            {
                account = (oAccount)utils.CloneObject(accBilling);
                account.modifier1 = modCode;
                account.modifier2 = registration;
                account.modifier3 = surname;
                amount = 0;
                // Same pricing as 0008, applied to the same runningAmount.
                foreach (oProcedure _procedure in xData.GetTypedByCriteriaSpecific("recId", typeof(oProcedure), "code", modCode))
                    if (_procedure.modifier > 0)
                        amount = runningAmount * ((_procedure.modifier - 100) / 100);
                account.amount = runningAmount + amount;
                account.liableMed = runningAmount + amount;
                account.liablePat = 0;
                foreach (oTariffPlan _plan in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", accBilling.planCode))
                    if (_plan.liableIndicator == 0)
                    {
                        account.liableMed = runningAmount + amount;
                        account.liablePat = 0;
                    }
                    else
                    {
                        account.liableMed = 0;
                        account.liablePat = runningAmount + amount;
                    }

                sequence += 1;
                account.sequence = sequence;
                billings.Add(account);
            }
        }
    }
    /// <summary>
    /// Recomputes and stores the cumulative balance for every stored line of acc's surfaceItemId,
    /// with no isVisible filter, in date then sequence order: amounts 100, -30 and 50 store 100, 70
    /// and 120. Each line is written with its own update.
    /// </summary>
    private void UpdateRunningTotals(oAccount acc)
    {
        decimal runningTotal = 0;
        foreach (oAccount _acc in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", acc.surfaceItemId.ToString(), "dateOfService,sequence"))
        {
            runningTotal += _acc.amount;
            _acc.runningBal = runningTotal;
            xData.UpdateTyped("recId", _acc.recId.ToString(), typeof(oAccount), _acc);
        }
    }
    /// <summary>
    /// Renumbers stored lines so that sequence restarts at 1 for each surfaceItemId and
    /// dateOfService pair, ordered by recId within the pair; two lines on one day get 1 and 2, and
    /// the next day's line gets 1. The query passes empty criteria, and every returned line is
    /// written back.
    /// </summary>
    private void ResetSequences()
    {
        int sequence = 0;
        int currentId = 0;
        // The starting values of 0 and 1900-01-01 only serve to make the first row begin a new
        // group.
        DateTime currentDate = utils.formatStringToDate("1900-01-01");
        foreach (oAccount acc in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "", "", "surfaceItemId,dateOfService,recId"))
        {
            if (currentId != acc.surfaceItemId || currentDate != acc.dateOfService) sequence = 0;
            currentId = acc.surfaceItemId;
            currentDate = acc.dateOfService;
            sequence += 1;
            acc.sequence = sequence;
            xData.UpdateTyped("recId", acc.recId.ToString(), typeof(oAccount), acc);
        }
    }
    #endregion
}
