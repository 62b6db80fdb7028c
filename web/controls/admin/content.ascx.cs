/*
 * Admin user control that lists content pages in a repeater and edits one page at a time in a form
 * panel with a rich HTML editor. TogglePanels swaps between the list panel and the form panel.
 * Session["Content"] holds the record being edited and Session["ContentId"] holds its id.
 * btnSave_Click checks whether Session["Content"] exists to choose between an update and an
 * insert. The first load binds the list, the sequence dropdown and the template dropdown;
 * postbacks only register a client startup script. Each event handler catches any exception,
 * passes it to exception.HandleException and redirects to an error page.
 */
using System;
using System.Collections;
using ASP;
using System.Reflection;
using System.Web;
using framework_business;
using framework_library;
using Telerik.Web.UI;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class controls_admin_content : System.Web.UI.UserControl
{
	#region Private Functions
	/// <summary>
	/// Queries content records with empty filter arguments and "sequence" as the sort column, then
	/// rebinds the repeater. It is called after each save, delete and cancel so the list matches
	/// the stored data.
	/// </summary>
	private void BindContentData()
	{
		try
		{
            ArrayList contentPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent),"","","sequence","pal_",false);
			rptContentPages.DataSource = contentPages;
			rptContentPages.DataBind();
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			// Passing false to Redirect lets the current request finish instead of aborting the
			// thread at this point.
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Fills the template dropdown with templates whose templateTypeId is 2, sorted by name. Each
	/// item shows templateName and posts recId as its value.
	/// </summary>
	private void BindTemplates()
	{
		ArrayList templates = new ArrayList();
		try
		{
			templates = xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", "2", "templateName","pal_",false);
			ddTemplates.DataSource = templates;
			ddTemplates.DataTextField = "templateName";
			ddTemplates.DataValueField = "recId";
			ddTemplates.DataBind();
			// The "None Selected" entry is inserted after DataBind, because binding replaces the
			// items. Its value "0" is what ddTemplates_SelectedIndexChanged treats as no template.
			ddTemplates.Items.Insert(0, new ListItem("None Selected", "0"));
		}
		catch (Exception ex)
		{
			exception.HandleException("Admin:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("Error.aspx", false);
		}
	}
	private void BindSequence()
	{
		try
		{
			// Builds items "0" through "19". Items.Add appends, so this must run only on the first
			// load, and view state keeps the items across postbacks.
			for (int nCtr = 0; nCtr < 20; nCtr++)
				ddSequence.Items.Add(new ListItem(nCtr.ToString(), nCtr.ToString()));
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Copies a record into the form. A sequence of 0 or less clears the selection instead of
	/// selecting an item. A stored sequence above 19 has no matching item, so setting SelectedValue
	/// throws and the catch redirects.
	/// </summary>
	private void PopulatePageFormValues(ref oContent _Content)
	{
		try
		{
			txtTitle.Value = _Content.title;
			chkActive.Checked = _Content.isActive;
			if (_Content.sequence > 0)
				ddSequence.SelectedValue = _Content.sequence.ToString();
			else
				ddSequence.ClearSelection();
			edContent.Content = _Content.contentHTML;
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Writes the form back into the object passed in, which btnSave_Click then persists. int.Parse
	/// here only receives the integer strings produced by BindSequence.
	/// </summary>
	private void SavePageFormValues(ref oContent _Content)
	{
		try
		{
			_Content.title = txtTitle.Value;
			_Content.isActive = chkActive.Checked;
			_Content.sequence = int.Parse(ddSequence.SelectedValue);
			_Content.contentHTML = edContent.Content;
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Shows one of the two panels; any other name leaves both panels as they were. The result
	/// panel is always hidden so that an earlier message does not carry over.
	/// </summary>
	private void TogglePanels(string panelName)
	{
		switch (panelName)
		{
			case "pnlContentPage":
				this.pnlContentPage.Visible = true;
				this.pnlContentList.Visible = false;
				break;
			case "pnlContentList":
				this.pnlContentPage.Visible = false;
				this.pnlContentList.Visible = true;
				break;
		}
		this.pnlResult.Visible = false;
	}
	#endregion

	#region Protected Functions
	protected void Page_Load(object sender, System.EventArgs e)
	{
		try
		{
			// Lists are bound only on the first request. On postbacks, view state keeps their
			// items and selections, and binding again would reset both.
			if (!this.Page.IsPostBack)
			{
				BindContentData();
				BindSequence();
				BindTemplates();
			}
			else
				ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Clears Session["Content"] before showing a blank form, so the next save takes the insert
	/// branch of btnSave_Click.
	/// </summary>
	protected void btnNewContent_Click(object sender, System.EventArgs e)
	{
		try
		{
			this.TogglePanels("pnlContentPage");
			Session["ContentId"] = 0;
			utils.disposeSession("Content");
			oContent theContent = new oContent();
			this.PopulatePageFormValues(ref theContent);
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// CommandArgument carries the row's record id, and ids of 0 or less are ignored. Only the
	/// first matching record is loaded and stored in session. If nothing matches, the panel still
	/// switches and Session["Content"] keeps whatever it held before.
	/// </summary>
	protected void lnkEdit_Click(object sender, System.EventArgs e)
	{
		oContent theContent = new oContent();
		ArrayList aContentPages = new ArrayList();
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				int nContentId = int.Parse(((LinkButton)sender).CommandArgument);
				if (nContentId > 0)
				{
					Session["ContentId"] = nContentId;
					aContentPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "recId", nContentId.ToString(), "","pal_",false);
					foreach (oContent rd in aContentPages)
					{
						theContent = rd;
						PopulatePageFormValues(ref theContent);
						Session["Content"] = theContent;
						break;
					}
					this.TogglePanels("pnlContentPage");
				}
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// The list is rebound and the message shown only when DeleteTyped reports success; otherwise
	/// the page stays as it was.
	/// </summary>
	protected void lnkRemove_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				int nContentId = int.Parse(((LinkButton)sender).CommandArgument);
                 if (xData.DeleteTyped("recId", nContentId.ToString(), typeof(oContent), "pal_",false))
                 {
                    BindContentData();
                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "the selected Content was deleted successfully.";
                }
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Clears the edit state so the next save from a new form inserts, then shows a refreshed list.
	/// </summary>
	protected void btnCancel_Click(object sender, System.EventArgs e)
	{
		try
		{
			Session["ContentId"] = 0;
			utils.disposeSession("Content");
			BindContentData();
			this.TogglePanels("pnlContentList");
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// With a record in session, the form values are copied onto that object and it is updated by
	/// its recId. Without one, a record is inserted only if no existing record has the same title.
	/// After either success the saved record stays in session, so pressing Save again updates it
	/// instead of inserting a duplicate.
	/// </summary>
	protected void btnSave_Click(object sender, System.EventArgs e)
	{
		oContent theContent = new oContent();
		try
		{
			if (utils.verifySession("Content"))
			{
				theContent = (oContent)Session["Content"];
				SavePageFormValues(ref theContent);
                if (xData.UpdateTyped("recId", theContent.recId.ToString(), typeof(oContent), theContent,"pal_",false))	
				{
					Session["ContentId"] = theContent.recId;
					Session["Content"] = theContent;
					BindContentData();
					this.pnlResult.Visible = true;
					this.lblResult.Text = "your changes were updated successfully.";
				}
			}
			else
			{
                if (!xData.VerifyExists("recId", typeof(oContent), "title", txtTitle.Value,"","pal_",false))
                {
                    theContent.isActive = true;
                    SavePageFormValues(ref theContent);
					// SaveTyped returns the new id. A result of 0 or less is treated as failure,
					// and no message is shown.
					theContent.recId = xData.SaveTyped("recId", typeof(oContent), theContent,"pal_",false);
					if (theContent.recId > 0)
					{
						Session["ContentId"] = theContent.recId;
						Session["Content"] = theContent;
						BindContentData();
						this.pnlResult.Visible = true;
						this.lblResult.Text = "your Content Page was created successfully.";
					}
				}
				else
				{
					this.pnlResult.Visible = true;
					this.lblResult.Text = "A content page with this title already exists on the system";
				}
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	/// <summary>
	/// Choosing a template replaces the whole editor body with the template's content, and "0"
	/// leaves the editor untouched. If several rows came back, the loop would leave the last one's
	/// content in the editor.
	/// </summary>
	protected void ddTemplates_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		try
		{
			if (this.ddTemplates.SelectedValue != "0")
			{
				ArrayList templates = new ArrayList();
				templates = xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "recId", ddTemplates.SelectedValue, "","pal_",false);
				foreach (oTemplate ot in templates)
					edContent.Content = ot.templateContent;
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("Error.aspx", false);
		}
	}

	#endregion
}
