/*
 * Edits oICD10 records through the list-and-form flow, ordered by code, with icdCode as the code
 * no two records may share; the form holds the code, its description and the external and active
 * flags.
 */
using System;
using System.Web.UI.WebControls;

/// <summary>
/// the ICD-10 codes the billing offers (isActive); an external-cause code (isExternal) asks for the cause on the bill
/// </summary>
public class controls_debtors_icd10 : debtorsListControl<oICD10>
{
	protected TextBox txtIcdCode;
	protected TextBox txtIcdDescription;
	protected CheckBox chkExternal;
	protected CheckBox chkActive;

	protected override string Title { get { return "ICD-10 code"; } }
	protected override string CodeField { get { return "icdCode"; } }
	protected override string CodeName { get { return "code"; } }
	protected override string OrderBy { get { return "icdCode"; } }

	protected override string FormCode()
	{
		return txtIcdCode.Text;
	}

	protected override void PopulateFormValues(oICD10 icd)
	{
		txtIcdCode.Text = icd.icdCode;
		txtIcdDescription.Text = icd.icdDescription;
		chkExternal.Checked = icd.isExternal;
		chkActive.Checked = icd.isActive;
	}

	protected override void SaveFormValues(oICD10 icd)
	{
		// Trimmed so the saved code matches the one the duplicate check looked up.
		icd.icdCode = txtIcdCode.Text.Trim();
		icd.icdDescription = txtIcdDescription.Text;
		icd.isExternal = chkExternal.Checked;
		icd.isActive = chkActive.Checked;
	}
}
