/*
 * Manages tariff plans through the list-and-form flow, keyed by plan code, and beneath a saved
 * plan its oTariffRate rows, each keyed by plan code and procedure code. Rates are tied to a plan
 * only by its code, so RecordSaved moves them to a changed code and RecordDeleted removes them
 * with their plan. The rate handlers work on the plan held in the session, so they do nothing
 * until a plan has been edited or saved.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI.WebControls;
using framework_library;
using framework_business;

/// <summary>
/// the tariff plans (who is liable, whether lines are claimed) with their rates: one oTariffRate a procedure code,
/// the flat rate and the in-hospital and out-of-hospital rates
/// </summary>
public class controls_debtors_tariffs : debtorsListControl<oTariffPlan>
{
	protected TextBox txtCode;
	protected TextBox txtName;
	protected DropDownList ddLiableIndicator;
	protected CheckBox chkClaimActivated;
	protected Panel pnlRates;
	protected Repeater rptRates;
	protected TextBox txtRateProcedureCode;
	protected TextBox txtRate;
	protected TextBox txtIHRate;
	protected TextBox txtOHRate;

	protected override string Title { get { return "tariff plan"; } }
	protected override string CodeField { get { return "code"; } }
	protected override string CodeName { get { return "code"; } }
	protected override string OrderBy { get { return "name"; } }

	#region Methods

	protected override string FormCode()
	{
		return txtCode.Text;
	}

	protected override void PopulateFormValues(oTariffPlan plan)
	{
		txtCode.Text = plan.code;
		txtName.Text = plan.name;
		SelectValue(ddLiableIndicator, plan.liableIndicator.ToString());
		chkClaimActivated.Checked = plan.claimActivated;
		BindRates(plan.code);
	}

	protected override void SaveFormValues(oTariffPlan plan)
	{
		plan.code = txtCode.Text.Trim();
		plan.name = txtName.Text;
		plan.liableIndicator = int.Parse(ddLiableIndicator.SelectedValue);
		plan.claimActivated = chkClaimActivated.Checked;
	}

	private ArrayList Rates(string planCode)
	{
		// Returns the rates of one plan code, ordered by procedure code.
		return xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffRate), "planCode", planCode, "procedureCode", "pal_");
	}

	/// <summary>the rates of a saved plan; a new plan gets its rates once it is saved</summary>
	private void BindRates(string planCode)
	{
		// A plan with an empty code, such as a new one, shows no rates panel and binds an empty
		// list.
		pnlRates.Visible = planCode != "";
		rptRates.DataSource = planCode != "" ? Rates(planCode) : new ArrayList();
		rptRates.DataBind();
	}

	/// <summary>the rates follow their plan's code</summary>
	protected override void RecordSaved(oTariffPlan plan, string previousCode)
	{
		// Only a changed code of an existing plan moves rates. After a create, previousCode is "",
		// so nothing moves and the rates panel appears for the new code.
		if (previousCode != "" && previousCode != plan.code)
		{
			ArrayList rates = Rates(previousCode);
			foreach (oTariffRate rate in rates)
				rate.planCode = plan.code;
			// The moved rates are written back in one collection update.
			xData.UpdateTypedCollection("recId", typeof(oTariffRate), rates, "pal_");
		}
		BindRates(plan.code);
	}

	protected override void RecordDeleted(oTariffPlan plan)
	{
		// Runs after the plan itself is deleted; its rates are found by the code the plan had.
		foreach (oTariffRate rate in Rates(plan.code))
			xData.DeleteTyped("recId", rate.recId.ToString(), typeof(oTariffRate), "pal_");
	}

	#endregion

	#region EventHandlers

	/// <summary>adds the rate of a procedure code to the plan being edited, or changes the one it has</summary>
	protected void btnSaveRate_Click(object sender, EventArgs e)
	{
		try
		{
			// Without a plan in the session there is nothing to attach a rate to.
			if (!utils.verifySession(SessionKey)) return;
			oTariffPlan plan = (oTariffPlan)Session[SessionKey];
			string procedureCode = txtRateProcedureCode.Text.Trim();
			// The lookup below passes its two criteria as one comma-joined string, so a comma in
			// the procedure code would split it.
			if (procedureCode == "" || procedureCode.Contains(","))
			{
				ShowResult("Enter the procedure code of the rate, without commas.");
				return;
			}
			oTariffRate rate = new oTariffRate { planCode = plan.code, procedureCode = procedureCode };
			// An existing rate for the same plan and procedure code is updated in place; otherwise
			// the new rate is inserted.
			foreach (oTariffRate existing in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffRate), "planCode,procedureCode", plan.code + "," + procedureCode, "", "pal_"))
				rate = existing;
			rate.rate = ParseDecimal(txtRate.Text);
			rate.iHRate = ParseDecimal(txtIHRate.Text);
			rate.oHRate = ParseDecimal(txtOHRate.Text);
			bool saved = rate.recId > 0 ? xData.UpdateTyped("recId", rate.recId.ToString(), typeof(oTariffRate), rate, "pal_") : xData.SaveTyped("recId", typeof(oTariffRate), rate, "pal_") > 0;
			if (saved)
			{
				// The inputs are cleared only after a successful save, so a failed save keeps what
				// was typed.
				txtRateProcedureCode.Text = txtRate.Text = txtIHRate.Text = txtOHRate.Text = "";
				BindRates(plan.code);
				ShowResult("the rate of " + procedureCode + " was saved successfully.");
			}
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	protected void lnkRemoveRate_Click(object sender, EventArgs e)
	{
		try
		{
			if (utils.verifySession(SessionKey) && sender.GetType() == typeof(LinkButton))
			{
				if (xData.DeleteTyped("recId", ((LinkButton)sender).CommandArgument, typeof(oTariffRate), "pal_"))
				{
					// The list is rebound from the code of the plan held in the session.
					BindRates(((oTariffPlan)Session[SessionKey]).code);
					ShowResult("the selected rate was deleted successfully.");
				}
			}
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	#endregion
}
