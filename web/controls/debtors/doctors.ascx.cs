/*
 * Edits oDoctor records through the list-and-form flow, ordered by surname, with the BHF
 * registration number as the code that no two doctors may share. The practice list is rebound from
 * every oPractice each time a doctor is shown, with "no practice" as value 0.
 */
using System;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>
/// the doctors that bill (isMember) and the assistants the billing's modifiers 0008/0009 pick (isAssistant, assistantType 2/1)
/// </summary>
public class controls_debtors_doctors : debtorsListControl<oDoctor>
{
	protected TextBox txtTitle;
	protected TextBox txtInitials;
	protected TextBox txtSurname;
	protected TextBox txtBHFRegNo;
	protected DropDownList ddPractice;
	protected CheckBox chkMember;
	protected CheckBox chkAssistant;
	protected DropDownList ddAssistantType;

	protected override string Title { get { return "doctor"; } }
	protected override string CodeField { get { return "BHFRegNo"; } }
	protected override string CodeName { get { return "BHF registration number"; } }
	protected override string OrderBy { get { return "surname"; } }

	protected override string FormCode()
	{
		return txtBHFRegNo.Text;
	}

	protected override void PopulateFormValues(oDoctor doctor)
	{
		txtTitle.Text = doctor.title;
		txtInitials.Text = doctor.initials;
		txtSurname.Text = doctor.surname;
		txtBHFRegNo.Text = doctor.BHFRegNo;
		// Practices are shown and stored by recId, since a practice's number is its record id.
		BindList(ddPractice, xData.GetTypedCollection("recId", typeof(oPractice), "recId", "pal_"), "recId", "recId", "no practice", doctor.practiceId.ToString());
		chkMember.Checked = doctor.isMember;
		chkAssistant.Checked = doctor.isAssistant;
		SelectValue(ddAssistantType, doctor.assistantType.ToString());
	}

	protected override void SaveFormValues(oDoctor doctor)
	{
		doctor.title = txtTitle.Text;
		doctor.initials = txtInitials.Text;
		doctor.surname = txtSurname.Text;
		doctor.BHFRegNo = txtBHFRegNo.Text.Trim();
		// "no practice" parses to 0.
		doctor.practiceId = int.Parse(ddPractice.SelectedValue);
		doctor.isMember = chkMember.Checked;
		doctor.isAssistant = chkAssistant.Checked;
		doctor.assistantType = int.Parse(ddAssistantType.SelectedValue);
	}
}
