using System;
using System.Web.UI.WebControls;

/// <summary>
/// the practices a doctor bills under (its number is the record's id); the statement prints the VAT number and splits the VAT at the rate
/// </summary>
public class controls_debtors_practices : debtorsListControl<oPractice>
{
	protected TextBox txtVatNum;
	protected TextBox txtVatRate;

	protected override string Title { get { return "practice"; } }
	protected override string CodeField { get { return "vatNum"; } }
	protected override string CodeName { get { return "VAT number"; } }
	protected override string OrderBy { get { return "recId"; } }
	// a practice that is not registered for VAT has none (the statement prints N/A)

	protected override string FormCode()
	{
		return txtVatNum.Text;
	}

	protected override void PopulateFormValues(oPractice practice)
	{
		txtVatNum.Text = practice.vatNum;
		txtVatRate.Text = FormatDecimal(practice.vatRate);
	}

	protected override void SaveFormValues(oPractice practice)
	{
		practice.vatNum = txtVatNum.Text.Trim();
		practice.vatRate = ParseDecimal(txtVatRate.Text);
	}
}
