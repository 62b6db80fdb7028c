/*
 * Admin editor for lookup categories. A repeater lists active categories sorted by name, and a
 * form panel creates or edits one category at a time. Session["category"] holds the category being
 * edited and decides how a save works: present means update, and absent means insert after a
 * duplicate-name check. Session["categoryId"] is kept in step with it: it is set to 0 when the
 * form is cleared and to the record id on edit or save. Each handler catches exceptions, logs them
 * and redirects to /error without ending the response.
 */
using System.Collections;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using framework_library;
using framework_business;

public partial class controls_admin_surfaceLookupCategories : System.Web.UI.UserControl
{
	#region Methods

	/// <summary>
	/// Shows only categories whose isActive is 1, ordered by lookupCategory. It runs on the first
	/// load and after a delete, cancel, save or category selection change.
	/// </summary>
	private void BindCategoryData()
	{
		try
		{
			ArrayList oInformationArray = new ArrayList();
			oInformationArray = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "isActive", "1", "lookupCategory", "pal_");
			rptPicklist.DataSource = oInformationArray;
			rptPicklist.DataBind();
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	/// <summary>
	/// Copies the record's name and active flag into the form. SavePageFormValues below does the
	/// reverse, and the edit and save handlers use the pair to read and write the record.
	/// </summary>
	private void PopulatePageFormValues(ref oSurfaceLookupCategory _lookup)
	{
		try
		{
			txtCategory.Value = _lookup.lookupCategory;
			chkActiveCategory.Checked = _lookup.isActive;
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}

	private void SavePageFormValues(ref oSurfaceLookupCategory _lookup)
	{
		try
		{
			_lookup.lookupCategory = txtCategory.Value;
			_lookup.isActive = chkActiveCategory.Checked;
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}

	/// <summary>
	/// Shows either the form or the list. An unknown name leaves both panels as they are, but the
	/// result message is always hidden.
	/// </summary>
	private void TogglePanels(string panelName)
	{
		switch (panelName)
		{
			case "pnlCategory":
				pnlCategory.Visible = true;
				pnlCategoryList.Visible = false;
				break;
			case "pnlCategoryList":
				pnlCategory.Visible = false;
				pnlCategoryList.Visible = true;
				break;
			default:
				break;
		}
		pnlResult.Visible = false;
	}

	#endregion

	#region EventHandlers

	protected void Page_Load(object sender, System.EventArgs e)
	{
		try
		{
			if (!this.Page.IsPostBack)
			{
				BindCategoryData();
			}
			else
			{
				// Here the client load script is registered only on postbacks; the first load just
				// binds the list.
				ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void btnNewCategory_Click(object sender, System.EventArgs e)
	{
		try
		{
			// A blank record fills the form with its defaults. Clearing the session entries makes
			// the next save insert a new row.
			TogglePanels("pnlCategory");
			Session["categoryId"] = 0;
			utils.disposeSession("category");
			oSurfaceLookupCategory oLookupCategory = new oSurfaceLookupCategory();
			PopulatePageFormValues(ref oLookupCategory);
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void lnkEdit_Click(object sender, System.EventArgs e)
	{
		oSurfaceLookupCategory oLookupCategory = new oSurfaceLookupCategory();
		ArrayList oInformationArray = new ArrayList();
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				// Only a LinkButton's CommandArgument supplies the id, and ids of 0 or less do
				// nothing. categoryId is set before the lookup, so it holds the id even if no row
				// comes back.
				int Id = int.Parse(((LinkButton)sender).CommandArgument);
				if (Id > 0)
				{
					Session["categoryId"] = Id;
					oInformationArray = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "recId", Id.ToString(), "", "pal_");
					// Only the first returned row fills the form and becomes the session record.
					// If no row is returned, the form opens with its previous contents.
					foreach (oSurfaceLookupCategory oLC in oInformationArray)
					{
						oLookupCategory = oLC;
						PopulatePageFormValues(ref oLookupCategory);
						Session["category"] = oLookupCategory;
						break;
					}
					TogglePanels("pnlCategory");
				}
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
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
				// Deletes by recId. When the delete reports false, the list and the message stay
				// as they were.
				bool boolResponse = xData.DeleteTyped("recId", Id.ToString(), typeof(oSurfaceLookupCategory), "pal_");
				if (boolResponse)
				{
					BindCategoryData();
					pnlResult.Visible = true;
					lblResult.Text = "the selected item was deleted successfully.";  
				}
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void btnCancel_Click(object sender, System.EventArgs e)
	{
		try
		{
			Session["categoryId"] = 0;
			utils.disposeSession("category");
			BindCategoryData();
			TogglePanels("pnlCategoryList");
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	protected void btnSave_Click(object sender, System.EventArgs e)
	{
		oSurfaceLookupCategory oLookupCategory = new oSurfaceLookupCategory();
		try
		{
			// When a record is in session, the form values are written onto it and its row is
			// updated. The session entries are refreshed only if the update succeeds.
			if (utils.verifySession("category"))
			{
				oLookupCategory = (oSurfaceLookupCategory)Session["category"];
				SavePageFormValues(ref oLookupCategory);
				bool boolResponse = xData.UpdateTyped("recId", oLookupCategory.recId.ToString(), typeof(oSurfaceLookupCategory), oLookupCategory, "pal_");
				if (boolResponse)
				{
					Session["categoryId"] = oLookupCategory.recId;
					Session["category"] = oLookupCategory;
					BindCategoryData();
					pnlResult.Visible = true;
					lblResult.Text = "your changes were updated successfully.";  
				}
			}
			else
			{
				// ensure that the category doesn't already exist
				if (!xData.VerifyExists("recId", typeof(oSurfaceLookupCategory), "lookupCategory", txtCategory.Value, "", "pal_"))
				{
					// This runs only when no row already has this category name. SaveTyped returns
					// the new recId; if it is above 0, the record is stored in both session
					// entries so further saves update it. A result of 0 or less shows no message.
					SavePageFormValues(ref oLookupCategory);
					oLookupCategory.recId = xData.SaveTyped("recId", typeof(oSurfaceLookupCategory), oLookupCategory, "pal_");
					if (oLookupCategory.recId > 0)
					{
						Session["categoryId"] = oLookupCategory.recId;
						Session["category"] = oLookupCategory;
						BindCategoryData();
						pnlResult.Visible = true;
						lblResult.Text = "your item was created successfully.";  
					}
				}
				else
				{
					pnlResult.Visible = true;
					lblResult.Text = "A item with this name already exists on the system";
				}
			}
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// BindCategoryData does not read the selected value, so this handler only refreshes the list
	/// of active categories.
	/// </summary>
	protected void ddCategorySelect_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		try
		{
			BindCategoryData();
		}
		catch (System.Exception ex)
		{
			exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
			Response.Redirect("/error", false);
		}
	}

	#endregion
}
