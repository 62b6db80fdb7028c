/*
 * Edits oProcedure records through the list-and-form flow, ordered and keyed by code. The form
 * holds the code type from a drop-down, the consumable and NAPPI codes, the non-surgical flag, an
 * ICD code and a modifier shown with two decimals.
 */
using System;
using System.Web.UI.WebControls;

/// <summary>
/// the procedure codes the billing looks up, and the modifiers (codeType 2) with their percentage
/// </summary>
public class controls_debtors_procedures : debtorsListControl<oProcedure>
{
	protected TextBox txtCode;
	protected TextBox txtDescription;
	protected DropDownList ddCodeType;
	protected TextBox txtConsumableCode;
	protected TextBox txtNappi;
	protected TextBox txtNappiSuffix;
	protected CheckBox chkNonSurgical;
	protected TextBox txtModifier;
	protected TextBox txtIcd1;

	protected override string Title { get { return "procedure"; } }
	protected override string CodeField { get { return "code"; } }
	protected override string CodeName { get { return "code"; } }
	protected override string OrderBy { get { return "code"; } }

	protected override string FormCode()
	{
		return txtCode.Text;
	}

	protected override void PopulateFormValues(oProcedure procedure)
	{
		txtCode.Text = procedure.code;
		txtDescription.Text = procedure.description;
		// A code type that is not in the drop-down leaves its first item showing, and Save would
		// then store that item's value.
		SelectValue(ddCodeType, procedure.codeType.ToString());
		txtConsumableCode.Text = procedure.consumableCode;
		txtNappi.Text = procedure.nappi;
		txtNappiSuffix.Text = procedure.nappiSuffix;
		chkNonSurgical.Checked = procedure.nonSurgical;
		txtModifier.Text = FormatDecimal(procedure.modifier);
		txtIcd1.Text = procedure.icd1;
	}

	protected override void SaveFormValues(oProcedure procedure)
	{
		procedure.code = txtCode.Text.Trim();
		procedure.description = txtDescription.Text;
		procedure.codeType = int.Parse(ddCodeType.SelectedValue);
		procedure.consumableCode = txtConsumableCode.Text;
		procedure.nappi = txtNappi.Text;
		procedure.nappiSuffix = txtNappiSuffix.Text;
		procedure.nonSurgical = chkNonSurgical.Checked;
		// Read with either a comma or a point as the decimal separator; text that won't parse
		// saves 0.
		procedure.modifier = ParseDecimal(txtModifier.Text);
		procedure.icd1 = txtIcd1.Text.Trim();
	}
}
