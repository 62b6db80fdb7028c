/*
 * Drives the account enquiry screen for one patient account. ReloadControl puts the session
 * account into ViewState, then passes it to PopulatePageFormValues and SetupControl. The Bind
 * methods fill repeaters and dropdowns from xData lookups, often binding one table to both a
 * billing control and an edit-line control so the two forms offer the same choices. Session["bal"]
 * and Session["billingLines"] are shared with the rest of the class. SetupModifedLine reprices a
 * billing line from its tariff plan and removes that line from the allocations recorded on its
 * payment lines.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using framework_business;
using framework_library;
#endregion

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    private MediSwitch mediswitch;
    #region Account Properties
    /// <summary>
    /// Kept in ViewState so the account survives postbacks; the getter returns null until something
    /// has been stored, and the cast needs the stored object to be an oAccount.
    /// </summary>
    public oAccount Account
    {
        get { if (ViewState["account"] == null) { return null; } else { return (oAccount)ViewState["account"]; } }
        set { ViewState["account"] = value; }
    }
    #endregion
    #region My Attributes
    /// <summary>
    /// As plain fields these start at zero on every request, unlike Account, which is carried in
    /// ViewState.
    /// </summary>
    decimal dTotalAmount, dTotalMedicalLiable, dTotalPatientLiable;
    #endregion

    #region Reload this control
    public void ReloadControl()
    {
        try
        {
            //Check if a user is actually logged in....
            if (utils.verifySession("account")) { Account = (oAccount)Session["account"]; }
            // When the session has no account, the ViewState copy from an earlier request is used,
            // and it may be null. PopulatePageFormValues takes acc by ref and may replace it;
            // SetupControl gets that result, but Account is not updated with it.
            oAccount acc = (oAccount)Account;
            PopulatePageFormValues(ref acc);
            SetupControl(acc);
        }
        catch (Exception ex)
        {
            // Redirect with false does not end the response, so the rest of the page lifecycle
            // still runs after the error is logged.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }

    }
    #endregion

    #region Bind Patient Verification
    private void BindAccountData(oAccount acc)
    {
        try
        {
            // The balance in session is reset before rebinding; BindBillingLines resets it the
            // same way.
            Session["bal"] = 0;

            #region Bind Patient Accounts
            //################# Load history by surace item
            ArrayList oAccounts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible", acc.surfaceItemId.ToString() + ",1", "dateOfService,sequence", "pal_", false);

            // Visible rows for the same surface item arrive ordered by dateOfService, then
            // sequence, and are split into two lists. A row goes to the main list unless its
            // procedureType is PA or CA. It goes to the assisted list if modifier1 is 0008 or
            // 0009, or procedureType is PA or CA. So a row with modifier1 0008 and procedureType
            // empty appears in both lists.
            ArrayList rptAccountsources = new ArrayList();
            ArrayList rptAccountsAssisted = new ArrayList();
            foreach (oAccount held in oAccounts)
            {
                if (held.procedureType != "PA" && held.procedureType != "CA")
                {
                    rptAccountsources.Add(held);
                }
                if (held.modifier1 == "0008" || held.modifier1 == "0009" || held.procedureType == "PA" || held.procedureType == "CA")
                {
                    rptAccountsAssisted.Add(held);
                }
                // Every account row triggers its own scheme lookup. The claim button is only ever
                // switched on here, never off, so it keeps its earlier state when no scheme has a
                // destination code.
                foreach (oMedicalScheme medscheme in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme), "code", held.medCode, "", "pal_", false))
                    if (medscheme.msDestinationCode.Length > 0)
                    {
                        btnNewClaim.Visible = true; //Claiming acessible via account main page for those schemes that have a destination code available....
                    }
            }

            // Rows keep the date and sequence order of the query in both repeaters.
            rptAccounts.DataSource = rptAccountsources;
            rptAccounts.DataBind();

            this.rptAccountsAssisted.DataSource = rptAccountsAssisted;
            this.rptAccountsAssisted.DataBind();
            // Called after both repeaters are bound so that the accounts area is re-rendered with
            // the new data.
            upAccounts.Update();
            #endregion
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, Account);
            Response.Redirect("/error", false);
        }
    }

    private void BindTariffs(oAccount acc)
    {
        try
        {
            // All tariff plans, ordered by name, with code as each item's value. The same table
            // backs both tariff dropdowns.
            DataTable tariffs = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTariffPlan), "", "", "name", "pal_", false);
            ddBillingTariff.DataSource = tariffs;
            ddBillingTariff.DataTextField = "name";
            ddBillingTariff.DataValueField = "code";
            ddBillingTariff.DataBind();

            ddEditLineTariff.DataSource = tariffs;
            ddEditLineTariff.DataTextField = "name";
            ddEditLineTariff.DataValueField = "code";
            ddEditLineTariff.DataBind();


            // The first scheme with a plan code selects that tariff in both dropdowns, and break
            // stops the loop. If that code is not among the bound items, the SelectedValue setter
            // throws and the catch sends the user to /error.
            foreach (oMedicalScheme ms in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme), "code", acc.medCode, "", "pal_", false))
                if (ms.planCode != string.Empty)
                {
                    ddBillingTariff.SelectedValue = ms.planCode;
                    ddEditLineTariff.SelectedValue = ms.planCode; break;
                }
        }
        catch (Exception ex)
        {
            // Unlike ReloadControl, this handler logs 0 instead of the account.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    private void BindFees(string feeCode, string description)
    {
        try
        {
            DataTable fees = new DataTable();
            // The filters are tried in order: code first, then description, and with neither every
            // procedure is returned. Each is a begins-with match, so a feeCode of "01" returns
            // every code starting with "01" and any description is ignored.
            if (feeCode != string.Empty)
            {
                fees = xData.GetTypedByCriteriaBeginsTable("recId", typeof(oProcedure), "code", feeCode, "description", "pal_", false);
            }
            else
                if (description != string.Empty)
            {
                fees = xData.GetTypedByCriteriaBeginsTable("recId", typeof(oProcedure), "description", description, "description", "pal_", false);
            }
            else
            {
                fees = xData.GetTypedByCriteriaBeginsTable("recId", typeof(oProcedure), "", "", "description", "pal_", false);
            }

            if (fees.Rows.Count == 0)
            {
                // On no match both code boxes show red "Invalid Code" and the method returns
                // early. The description dropdowns keep their earlier items, and the modifier
                // button and label are left as they were.
                this.txtBillingCode.Text = "Invalid Code";
                this.txtBillingCode.ForeColor = System.Drawing.Color.Red;

                this.txtEditLineCode.Text = "Invalid Code";
                this.txtEditLineCode.ForeColor = System.Drawing.Color.Red;
                return;
            }
            else
            {
                // Resets the colour set by an earlier failed lookup.
                this.txtBillingCode.ForeColor = System.Drawing.Color.Black;
                this.txtEditLineCode.ForeColor = System.Drawing.Color.Black;
            }

            ddEditLineDescription.DataSource = fees;
            ddEditLineDescription.DataTextField = "description";
            ddEditLineDescription.DataValueField = "code";
            ddEditLineDescription.DataBind();

            // With no filter, an empty-valued placeholder is put first so nothing is chosen. With
            // a filter, the first match stays selected and the edit-line amount is recalculated
            // from it.
            if (description == string.Empty && feeCode == string.Empty)
            {
                ddEditLineDescription.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select a procedure..", ""));
            }
            else
            {
                // This runs before ddBillingDescription is rebound below, so at this point that
                // dropdown still holds its earlier items.
                CalculateAmountEditLine(true);
            }
            ddBillingDescription.DataSource = fees;
            ddBillingDescription.DataTextField = "description";
            ddBillingDescription.DataValueField = "code";
            ddBillingDescription.DataBind();

            if (description == string.Empty && feeCode == string.Empty)
            {
                ddBillingDescription.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select a procedure..", ""));
                btnMods.Enabled = false;
            }
            else
            {
                // Runs only after the billing description dropdown has been rebound, so the amount
                // is worked out from the first matching procedure.
                CalculateAmount(true);
                btnMods.Enabled = true;
                // SelectedItem is the first bound row here, because a filtered search inserts no
                // placeholder.
                lblModProcedure.Text = txtBillingCode.Text + " - " + ddBillingDescription.SelectedItem.Text;
            }



        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    private void BindModifiers()
    {
        try
        {
            DataTable modifiers = new DataTable();
            // Modifiers are procedures whose codeType is "2", ordered by description. Both
            // dropdowns start on a placeholder with an empty value.
            modifiers = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oProcedure), "codeType", "2", "description", "pal_", false);

            ddBillingModifier.DataSource = modifiers;
            ddBillingModifier.DataTextField = "description";
            ddBillingModifier.DataValueField = "code";
            ddBillingModifier.DataBind();
            ddBillingModifier.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select a modifier..", ""));

            ddEditLineModifier.DataSource = modifiers;
            ddEditLineModifier.DataTextField = "description";
            ddEditLineModifier.DataValueField = "code";
            ddEditLineModifier.DataBind();
            ddEditLineModifier.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select a modifier..", ""));

        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    private void BindTransactionTypes()
    {
        try
        {
            DataTable trans = new DataTable();
            // All transaction types with no filter or sort. recId is the value, so a selection
            // identifies a transaction type by its record id.
            trans = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oTransactionType), "", "", "", "pal_", false);

            ddTransactionType.DataSource = trans;
            ddTransactionType.DataTextField = "transactionType";
            ddTransactionType.DataValueField = "recId";
            ddTransactionType.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    private void BindServiceSites()
    {
        try
        {
            DataTable placeOfService = new DataTable();
            // Only active places of service, ordered by display text, with indicator as each
            // value.
            placeOfService = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oPlaceOfService), "isActive", "1", "display", "pal_", false);

            ddPlaceOfservice.DataSource = placeOfService;
            ddPlaceOfservice.DataTextField = "display";
            ddPlaceOfservice.DataValueField = "indicator";
            ddPlaceOfservice.DataBind();

            ddEditLineServiceSite.DataSource = placeOfService;
            ddEditLineServiceSite.DataTextField = "display";
            ddEditLineServiceSite.DataValueField = "indicator";
            ddEditLineServiceSite.DataBind();

            // Both dropdowns default to the "11" indicator. If no active row has that indicator,
            // the setter throws and the catch redirects.
            ddPlaceOfservice.SelectedValue = "11";
            ddEditLineServiceSite.SelectedValue = "11";


        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    private void BindAssistants(int assistantType)
    {
        try
        {
            // Doctors flagged as assistants of the given assistantType, ordered by surname.
            DataTable assistants = xData.GetDynamicByCriteriaSpecific("recId", typeof(oDoctor), "isAssistant,assistantType", "1," + assistantType.ToString(), "surname", "pal_", (List<string>)null, false);

            foreach (DataRow asist in assistants.Rows)
            {
                // Each value becomes "recId_BHFRegNo", so recId 42 with BHFRegNo "123" gives
                // "42_123". The value then carries both the record id and the registration number.
                asist["BHFRegNo"] = asist["recId"].ToString() + "_" + asist["BHFRegNo"].ToString();
            }
            // Clearing first leaves only the bound assistants plus the placeholder with value "0".
            ddModAssistant.Items.Clear();
            ddModAssistant.DataSource = assistants;
            ddModAssistant.DataTextField = "surname";
            ddModAssistant.DataValueField = "BHFRegNo";
            ddModAssistant.DataBind();
            ddModAssistant.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select an assistant...", "0"));

            ddEditModAssistant.Items.Clear();
            ddEditModAssistant.DataSource = assistants;
            ddEditModAssistant.DataTextField = "surname";
            ddEditModAssistant.DataValueField = "BHFRegNo";
            ddEditModAssistant.DataBind();
            ddEditModAssistant.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select an assistant...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    private void BindDoctors()
    {
        try
        {
            DataTable allDoctors = new DataTable();
            allDoctors = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oDoctor), "isMember", "1", "surname", "pal_", false);
            // Assistants are dropped, and a row whose isAssistant is null counts as a
            // non-assistant. Only members are loaded, ordered by surname.
            IEnumerable<DataRow> query = from doc in allDoctors.AsEnumerable()
                                         where !(doc.Field<Nullable<bool>>("isAssistant").HasValue && doc.Field<bool>("isAssistant") == true)
                                         select doc;

            DataTable doctors = new DataTable();

            // CopyToDataTable throws on an empty sequence, so an empty result falls back to Clone,
            // which keeps the columns with no rows. The query is enumerated once for Count and
            // again for the copy.
            if (query.Count() > 0) { doctors = query.CopyToDataTable(); } else { doctors = allDoctors.Clone(); }

            // No placeholder is inserted into any of the four doctor dropdowns, so each preselects
            // the first doctor by surname.
            ddBillingDoctor.DataSource = doctors;
            ddBillingDoctor.DataTextField = "surname";
            ddBillingDoctor.DataValueField = "recId";
            ddBillingDoctor.DataBind();

            ddEditLineDoctor.DataSource = doctors;
            ddEditLineDoctor.DataTextField = "surname";
            ddEditLineDoctor.DataValueField = "recId";
            ddEditLineDoctor.DataBind();

            ddPaymentDoctor.DataSource = doctors;
            ddPaymentDoctor.DataTextField = "surname";
            ddPaymentDoctor.DataValueField = "recId";
            ddPaymentDoctor.DataBind();

            ddPaymentAssistDoctor.DataSource = doctors;
            ddPaymentAssistDoctor.DataTextField = "surname";
            ddPaymentAssistDoctor.DataValueField = "recId";
            ddPaymentAssistDoctor.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    private void BindICD10s()
    {
        try
        {
            DataTable icd10 = new DataTable();
            // Active ICD-10 rows ordered by icdCode, loaded through the begins-with lookup on
            // isActive "1".
            icd10 = xData.GetTypedByCriteriaBeginsTable("recId", typeof(oICD10), "isActive", "1", "icdCode", "pal_", false);
            // An expression column, so icdCode "A01" with description "Example" displays as "A01 -
            // Example" while the value stays the bare code.
            icd10.Columns.Add("CodeDescription", typeof(string), "icdCode + ' - ' + icdDescription");
            ddBillingICD10.DataSource = icd10;
            ddBillingICD10.DataTextField = "CodeDescription";
            ddBillingICD10.DataValueField = "icdCode";
            ddBillingICD10.DataBind();
            // The single-select dropdowns get a placeholder with value "0"; the list boxes below
            // get none.
            ddBillingICD10.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select a code..", "0"));


            lstBillingICd10.DataSource = icd10;
            lstBillingICd10.DataTextField = "CodeDescription";
            lstBillingICd10.DataValueField = "icdCode";
            lstBillingICd10.DataBind();

            ddEditLineICD10.DataSource = icd10;
            ddEditLineICD10.DataTextField = "CodeDescription";
            ddEditLineICD10.DataValueField = "icdCode";
            ddEditLineICD10.DataBind();
            ddEditLineICD10.Items.Insert(0, new System.Web.UI.WebControls.ListItem("select a code..", "0"));


            lstEditLineICD10.DataSource = icd10;
            lstEditLineICD10.DataTextField = "CodeDescription";
            lstEditLineICD10.DataValueField = "icdCode";
            lstEditLineICD10.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    private void BindBillingLines()
    {
        ArrayList billingLines = new ArrayList();
        try
        {
            // Lines held in session are adjusted by ApplyModifier5toBillings, which takes them by
            // ref, then written back so later reads see the change. With no session lines an empty
            // list is bound, which clears the repeater.
            if (utils.verifySession("billingLines"))
            {
                billingLines = (ArrayList)Session["billingLines"];
                ApplyModifier5toBillings(ref billingLines);
                Session["billingLines"] = billingLines;
            }

            // Reset before binding, as in BindAccountData.
            Session["bal"] = 0;
            rptBillingAccounts.DataSource = billingLines;
            rptBillingAccounts.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    #endregion



    private void SetupModifedLine(ref oAccount billing)
    {

        // The line is changed in place: amount 100 with qty 3 becomes 300, and qty 0 or 1 leaves
        // it alone. Calling this again on the same object multiplies again.
        if (billing.qty > 1) { billing.amount = billing.amount * billing.qty; };

        // By default the whole amount is liable to the medical scheme, which is what stays when no
        // tariff plan matches planCode.
        billing.liableMed = billing.amount; billing.liablePat = 0;

        foreach (oTariffPlan tar in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", billing.planCode, "", "pal_", false))
        {
            // liableIndicator 0 puts the full amount on the medical scheme and any other value
            // puts it on the patient. With several matching plans, the last one wins.
            if (tar.liableIndicator == 0) { billing.liableMed = billing.amount; billing.liablePat = 0; } else { billing.liableMed = 0; billing.liablePat = billing.amount; };
        }
        //clear existing allocations....
        if (billing.allocated > 0)
        {
            string[] allocRefs = billing.allocatedReference.Split(char.Parse(","));
            foreach (String ar in allocRefs)
            {
                int lineclear = 0; if (ar.Contains(":")) { int.TryParse(ar.Substring(0, ar.IndexOf(":")), out lineclear); } else { int.TryParse(ar, out lineclear); }
                if (lineclear > 0)
                {
                    // Each referenced payment line is loaded by recId, and its own
                    // allocatedReference is rebuilt from the entries that do not point at this
                    // billing line, in their original order.
                    foreach (oAccount pmtLine in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", lineclear.ToString(), "", "pal_", false))
                    {
                        string[] allAllocRefs = pmtLine.allocatedReference.Split(char.Parse(","));
                        pmtLine.allocatedReference = string.Empty;
                        foreach (String allAR in allAllocRefs)
                        {
                            int paymentLine = 0; if (allAR.Contains(":")) { int.TryParse(allAR.Substring(0, allAR.IndexOf(":")), out paymentLine); } else { int.TryParse(allAR, out paymentLine); }
                            // With billing.recId 12, "12:50,15:30" becomes "15:30". Entries that
                            // parse to 0 are dropped from the payment line too.
                            if (paymentLine > 0 && paymentLine != billing.recId)
                                if (pmtLine.allocatedReference == string.Empty) pmtLine.allocatedReference = allAR;
                                else pmtLine.allocatedReference = pmtLine.allocatedReference + "," + allAR;
                        }
                        // Each payment line is saved here, one by one as it is rebuilt.
                        xData.UpdateTyped("recId", pmtLine.recId.ToString(), typeof(oAccount), pmtLine, "pal_", false);
                    }
                }
            }
            // The billing line's allocation is only cleared on the object passed in; this method
            // does not save it, so the caller must persist it.
            billing.allocated = 0;
            billing.allocatedReference = "";
        }
    }

}
