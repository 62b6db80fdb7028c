/*
 * Edits oMedicalAdministrator records through the list-and-form flow, listed by scheme name, with
 * msDestinationCode as the code no two records may share. Medical schemes pick an administrator by
 * this destination code, from a list whose text is the scheme name.
 */
using System;
using System.Web.UI.WebControls;

/// <summary>
/// the medical administrators: the MediSwitch destination codes that the MSV lookup lists when msMSVAllowed
/// </summary>
public class controls_debtors_medadmins : debtorsListControl<oMedicalAdministrator>
{
	protected TextBox txtMedSchemeName;
	protected TextBox txtDestinationCode;
	protected CheckBox chkMSVAllowed;

	protected override string Title { get { return "medical administrator"; } }
	protected override string CodeField { get { return "msDestinationCode"; } }
	protected override string CodeName { get { return "destination code"; } }
	protected override string OrderBy { get { return "medSchemeName"; } }

	protected override string FormCode()
	{
		return txtDestinationCode.Text;
	}

	protected override void PopulateFormValues(oMedicalAdministrator administrator)
	{
		txtMedSchemeName.Text = administrator.medSchemeName;
		txtDestinationCode.Text = administrator.msDestinationCode;
		chkMSVAllowed.Checked = administrator.msMSVAllowed;
	}

	protected override void SaveFormValues(oMedicalAdministrator administrator)
	{
		administrator.medSchemeName = txtMedSchemeName.Text;
		// Trimmed so the stored code matches the one that was checked for duplicates.
		administrator.msDestinationCode = txtDestinationCode.Text.Trim();
		administrator.msMSVAllowed = chkMSVAllowed.Checked;
	}
}
