/*
 * Admin editor for FAQ records. A repeater lists every record sorted by sequence, and a form panel
 * creates or edits one record at a time. Session["FAQ"] holds the record being edited and decides
 * how a save works: if it is present the save updates that record, and if it is absent the save
 * inserts a new one after a duplicate-question check. The new-question and cancel buttons clear
 * it, edit sets it, and a successful insert sets it so later saves update the new row. Every
 * handler catches any exception, logs it and redirects to /error.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_library;
using framework_business;

public partial class controls_admin_faq : System.Web.UI.UserControl
{
	#region Methods

	/// <summary>
	/// Loads every FAQ row ordered by the sequence column and rebinds the repeater. It runs on the
	/// first load and again after each delete, cancel or successful save, so the list shows current
	/// data.
	/// </summary>
	private void BindGrid()
	{
		try
		{
			ArrayList oInformationArray = xData.GetTypedCollection("recId", typeof(oFAQ), "sequence", "pal_");
			rptFaq.DataSource = oInformationArray;
			rptFaq.DataBind();
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			// Passing false to Redirect does not end the response, so the rest of the page
			// lifecycle still runs after this call.
			Response.Redirect("/error", false);
		}
	}

	private void BindSequence()
	{
		try
		{
			// Fills the sequence list with 20 items whose text and value are both 0 through 19.
			// Page_Load calls this only on the first request, so the items are not added again on
			// postbacks.
			for (int i = 0; i < 20; i++)
			{
				ddSequence.Items.Add(new ListItem(i.ToString(),i.ToString()));
			}
		}
		catch (System.Exception ez)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ez.Message, 0);
			Response.Redirect("/error", false);
		}
	}

	/// <summary>
	/// Shows one of the form and grid panels and hides the other; any other name leaves both as
	/// they are. The result message is hidden in every case, so an old status does not linger after
	/// the view switches.
	/// </summary>
	private void TogglePanels(string panelName)
	{
		switch (panelName)
		{
			case "pnlForm":
				pnlForm.Visible = true;
				pnlGrid.Visible = false;
				break;
			case "pnlGrid":
				pnlForm.Visible = false;
				pnlGrid.Visible = true;
				break;
			default:
				break;
		}
		pnlResult.Visible = false;
	}

	private void PopulateFormValues(oFAQ faq)
	{
		try
		{			
			txtQuestion.Text = faq.question;
			txtAnswer.Text = faq.answer;
			chkActive.Checked = faq.isActive;
			// Clearing first stops a previous selection from staying set alongside the new one. If
			// the record's sequence is not among the listed values 0 to 19, nothing ends up
			// selected.
			ddSequence.ClearSelection();
			if(ddSequence.Items.FindByValue(faq.sequence.ToString()) != null)
				ddSequence.Items.FindByValue(faq.sequence.ToString()).Selected = true;
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Copies the form fields onto the given record. The sequence comes from the selected item's
	/// value, so a value that int.Parse rejects lands in the catch and redirects.
	/// </summary>
	private void SaveFormValues(ref oFAQ faq)
	{
		try
		{			
			faq.answer = txtAnswer.Text;
			faq.isActive = chkActive.Checked;
			faq.question = txtQuestion.Text;
			faq.sequence = int.Parse(ddSequence.SelectedItem.Value);

		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	#endregion

	#region EventHandlers

	protected void Page_Load(object sender, System.EventArgs e)
	{
		try
		{
			if (!this.Page.IsPostBack)
			{
				BindGrid();
				BindSequence();
			}
			// This is registered on every request. The typeof guard keeps the script from failing
			// on pages that do not define setLoadOptions.
			ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void btnNewQuestion_Click(object sender, System.EventArgs e)
	{
		try
		{
			// Removing the session record makes the next save take the insert path.
			utils.disposeSession("FAQ");
			oFAQ oFaq = new oFAQ();
			PopulateFormValues(oFaq);			
			TogglePanels("pnlForm");
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void lnkEdit_Click(object sender, System.EventArgs e)
	{
		try
		{
			oFAQ oFaq = new oFAQ();
			ArrayList oInformationArray = new ArrayList();
			// Only a LinkButton sender is handled, and its CommandArgument carries the record id.
			// Ids of 0 or less do nothing.
			if (sender.GetType() == typeof(LinkButton))
			{
				int Id = int.Parse(((LinkButton)sender).CommandArgument);
				if (Id > 0)
				{
					oInformationArray = xData.GetTypedByCriteriaSpecific("recId", typeof(oFAQ), "recId", Id.ToString(), "", "pal_");
					// Only the first matching record is used. Storing it in session puts btnSave
					// on the update path. If no row matches, the form still opens and shows
					// whatever its fields last held.
					foreach (oFAQ faq in oInformationArray)
					{
						oFaq = faq;
						PopulateFormValues(oFaq);
						Session["FAQ"] = oFaq;
						break;
					}
					TogglePanels("pnlForm");
				}
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void lnkRemove_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				int Id = int.Parse(((LinkButton)sender).CommandArgument);
				// When the delete returns false, the list and the message are left unchanged.
				bool boolResponse = xData.DeleteTyped("recId", Id.ToString(), typeof(oFAQ), "pal_");
				if (boolResponse)
				{
					BindGrid();
					pnlResult.Visible = true;
					lblResult.Text = "the selected FAQ was deleted successfully.";  
				}
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void btnCancel_Click(object sender, System.EventArgs e)
	{
		try
		{
			utils.disposeSession("FAQ");
			BindGrid();
			TogglePanels("pnlGrid");
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void btnSave_Click(object sender, System.EventArgs e)
	{
		try
		{
			oFAQ oFaq = new oFAQ();
			// A record in session means edit mode: the form values are written onto it and the row
			// with its recId is updated.
			if (utils.verifySession("FAQ")) // update
			{
				oFaq = (oFAQ)Session["FAQ"];
				SaveFormValues(ref oFaq);
				bool boolResponse = xData.UpdateTyped("recId", oFaq.recId.ToString(), typeof(oFAQ), oFaq, "pal_");
				if (boolResponse)
				{
					Session["Brand"] = oFaq;
					BindGrid();
					pnlResult.Visible = true;
					lblResult.Text = "your changes were updated successfully.";
				}
			}
			else
			{
				// ensure that the faq dosn't already exist
				if (!xData.VerifyExists("recId", typeof(oFAQ), "Question", txtQuestion.Text, "", "pal_"))
				{
					// This runs only when no row has this question text. SaveTyped returns the new
					// recId; a value above 0 means the insert worked, and storing the record in
					// session turns later saves into updates of it. A value of 0 or less shows no
					// message.
					SaveFormValues(ref oFaq);
					oFaq.recId = xData.SaveTyped("recId", typeof(oFAQ), oFaq, "pal_");
					if (oFaq.recId > 0)
					{
						Session["FAQ"] = oFaq;
						BindGrid();
						pnlResult.Visible = true;
						lblResult.Text = "your FAQ was created successfully.";
					}
				}
				else
				{
					pnlResult.Visible = true;
					lblResult.Text = "A FAQ with this question already exists on the system";
				}
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("faq:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	#endregion
}
