/*
 * Edits oMedicalScheme records through the list-and-form flow, ordered by name and keyed by code.
 * The administrator and tariff plan lists are rebuilt from their tables each time a scheme is
 * shown, and they store codes, not record ids.
 */
using System;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>
/// the medical schemes an account names by code: the default tariff plan, the administrator's destination code for claims and MSV, and the e-mail for statements
/// </summary>
public class controls_debtors_schemes : debtorsListControl<oMedicalScheme>
{
	protected TextBox txtCode;
	protected TextBox txtName;
	protected DropDownList ddDestinationCode;
	protected DropDownList ddPlanCode;
	protected TextBox txtEmail;

	protected override string Title { get { return "medical scheme"; } }
	protected override string CodeField { get { return "code"; } }
	protected override string CodeName { get { return "code"; } }
	protected override string OrderBy { get { return "name"; } }

	protected override string FormCode()
	{
		return txtCode.Text;
	}

	protected override void PopulateFormValues(oMedicalScheme scheme)
	{
		txtCode.Text = scheme.code;
		txtName.Text = scheme.name;
		// Shows the scheme name and stores the destination code; the none item's value is "".
		BindList(ddDestinationCode, xData.GetTypedCollection("recId", typeof(oMedicalAdministrator), "medSchemeName", "pal_"), "medSchemeName", "msDestinationCode", "no administrator", scheme.msDestinationCode);
		BindList(ddPlanCode, xData.GetTypedCollection("recId", typeof(oTariffPlan), "name", "pal_"), "name", "code", "no tariff plan", scheme.planCode);
		txtEmail.Text = scheme.email;
	}

	protected override void SaveFormValues(oMedicalScheme scheme)
	{
		scheme.code = txtCode.Text.Trim();
		scheme.name = txtName.Text;
		// Choosing "no administrator" or "no tariff plan" saves an empty code.
		scheme.msDestinationCode = ddDestinationCode.SelectedValue;
		scheme.planCode = ddPlanCode.SelectedValue;
		scheme.email = txtEmail.Text.Trim();
	}
}
