/*
 * Gives the debtors reference-data controls one generic list-and-form flow over a type T. The grid
 * lists every T ordered by OrderBy. New and Edit fill the form through PopulateFormValues, and
 * Save copies the form back through SaveFormValues before inserting or updating. The record being
 * edited lives in the session under SessionKey: New and Cancel clear it, Edit and Save set it, and
 * Save treats a record with recId above 0 as an update. recId and the CodeField member are read
 * through reflection, so T must have them as properties. Every handler sends its exceptions to
 * Fail.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_library;
using framework_business;

/// <summary>
/// the list-and-form flow that the seven debtors reference-data controls share, as controls_admin_faq has it:
/// list, new, edit, delete, save with its duplicate check on the record's code, cancel.
/// A control names its object, its code member and its form; the record being edited is kept in the session.
/// </summary>
public abstract class debtorsListControl<T> : System.Web.UI.UserControl where T : new()
{
	protected Panel pnlResult;
	protected Label lblResult;
	protected Panel pnlGrid;
	protected Repeater rptList;
	protected Panel pnlForm;

	/// <summary>what the messages call a record, e.g. "doctor"</summary>
	protected abstract string Title { get; }
	/// <summary>the member that no two records may share, and what the messages call it</summary>
	protected abstract string CodeField { get; }
	protected abstract string CodeName { get; }
	protected abstract string OrderBy { get; }

	protected abstract string FormCode();
	protected abstract void PopulateFormValues(T record);
	protected abstract void SaveFormValues(T record);
	protected virtual void RecordSaved(T record, string previousCode) { }
	protected virtual void RecordDeleted(T record) { }

	#region Methods

	/// <summary>
	/// Each record type gets its own key, e.g. "debtorsoDoctor" for oDoctor, so the controls don't
	/// share an edited record.
	/// </summary>
	protected string SessionKey { get { return "debtors" + typeof(T).Name; } }

	private static int RecId(T record)
	{
		// Casts to int, so T's recId must be an int property.
		return (int)typeof(T).GetProperty("recId").GetValue(record, null);
	}

	private string CodeOf(T record)
	{
		// Convert.ToString turns a null code into "", so a record with no code compares as an
		// empty string.
		return Convert.ToString(typeof(T).GetProperty(CodeField).GetValue(record, null));
	}

	protected void ShowResult(string text)
	{
		pnlResult.Visible = true;
		lblResult.Text = text;
	}

	protected void Fail(System.Exception ex, string method)
	{
		// Logged against the admin in the session; passing false to the redirect means the
		// response is not ended with a thread abort.
		exception.HandleException(Title + ":", method, ex.Message, Session["admin"]);
		Response.Redirect("/error", false);
	}

	private void BindGrid()
	{
		rptList.DataSource = xData.GetTypedCollection("recId", typeof(T), OrderBy, "pal_");
		rptList.DataBind();
	}

	private void TogglePanels(string panelName)
	{
		// Showing one panel hides the other panel and any earlier result message.
		pnlForm.Visible = panelName == "pnlForm";
		pnlGrid.Visible = panelName == "pnlGrid";
		pnlResult.Visible = false;
	}

	/// <summary>a drop-down of other reference records, with a first item for none, selecting the given value</summary>
	protected static void BindList(DropDownList list, IEnumerable source, string textField, string valueField, string none, string selected)
	{
		list.Items.Clear();
		list.DataSource = source;
		list.DataTextField = textField;
		list.DataValueField = valueField;
		list.DataBind();
		// The none item's value is "0" when the list holds record ids, so int.Parse of the
		// selection still works, and "" when it holds codes; e.g. the doctors' practice list saves
		// 0 for no practice.
		list.Items.Insert(0, new ListItem(none, valueField == "recId" ? "0" : ""));
		SelectValue(list, selected);
	}

	protected static void SelectValue(DropDownList list, string value)
	{
		list.ClearSelection();
		// A value missing from the list leaves nothing selected, so the first item shows.
		if (list.Items.FindByValue(value) != null)
			list.Items.FindByValue(value).Selected = true;
	}

	protected static decimal ParseDecimal(string text)
	{
		decimal value = 0;
		// A comma is read as the decimal point, e.g. "15,5" becomes 15.5; text that still won't
		// parse gives 0, because TryParse sets the out value to 0 on failure.
		decimal.TryParse(text.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
		return value;
	}

	protected static string FormatDecimal(decimal value)
	{
		// Always two decimals with a point, e.g. 15.5 becomes "15.50", a form that ParseDecimal
		// reads back.
		return value.ToString("0.00", CultureInfo.InvariantCulture);
	}

	#endregion

	#region EventHandlers

	protected void Page_Load(object sender, EventArgs e)
	{
		try
		{
			// The grid is bound only on first load; the startup script, which runs the page's
			// setLoadOptions if it defines one, is registered on every request.
			if (!this.Page.IsPostBack)
				BindGrid();
			ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	protected void btnNew_Click(object sender, EventArgs e)
	{
		try
		{
			// Clearing the session record makes the next Save insert a new record instead of
			// updating the last one edited.
			utils.disposeSession(SessionKey);
			PopulateFormValues(new T());
			TogglePanels("pnlForm");
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	protected void lnkEdit_Click(object sender, EventArgs e)
	{
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				string id = ((LinkButton)sender).CommandArgument;
				// CommandArgument carries the row's recId; only the first match is loaded.
				foreach (T record in xData.GetTypedByCriteriaSpecific("recId", typeof(T), "recId", id, "", "pal_"))
				{
					PopulateFormValues(record);
					Session[SessionKey] = record;
					TogglePanels("pnlForm");
					break;
				}
			}
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	protected void lnkRemove_Click(object sender, EventArgs e)
	{
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				string id = ((LinkButton)sender).CommandArgument;
				foreach (T record in xData.GetTypedByCriteriaSpecific("recId", typeof(T), "recId", id, "", "pal_"))
					if (xData.DeleteTyped("recId", id, typeof(T), "pal_"))
					{
						// The record was read before the delete, so RecordDeleted still gets its
						// values, e.g. the tariff plan's code.
						RecordDeleted(record);
						BindGrid();
						ShowResult("the selected " + Title + " was deleted successfully.");
					}
			}
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	protected void btnCancel_Click(object sender, EventArgs e)
	{
		try
		{
			utils.disposeSession(SessionKey);
			BindGrid();
			TogglePanels("pnlGrid");
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	protected void btnSave_Click(object sender, EventArgs e)
	{
		try
		{
			// Without a record in the session, Save creates a new T.
			T record = utils.verifySession(SessionKey) ? (T)Session[SessionKey] : new T();
			int id = RecId(record);
			// Taken before SaveFormValues changes the record, so RecordSaved receives the code
			// that was stored before.
			string previousCode = CodeOf(record);
			// Trimmed just as the SaveFormValues overrides trim their code, so the code that is
			// checked is the code that is saved.
			string code = FormCode().Trim();
			// ensure that a new record's code, or an edited record's new code, doesn't already exist
			if ((id == 0 || code != previousCode) && code != "" && xData.VerifyExists("recId", typeof(T), CodeField, code, "", "pal_"))
				ShowResult("The " + CodeName + " " + code + " already exists on the system");
			else
			{
				// Reached when the duplicate check passes. For example, keeping code A1 on an edit
				// skips the lookup, changing it to B2 looks B2 up, and an empty code is never
				// looked up, so several records may leave it empty.
				SaveFormValues(record);
				bool saved;
				if (id > 0)
					saved = xData.UpdateTyped("recId", id.ToString(), typeof(T), record, "pal_");
				else
				{
					// SaveTyped's return is stored as the new recId through reflection, and a
					// value above 0 counts as saved.
					typeof(T).GetProperty("recId").SetValue(record, xData.SaveTyped("recId", typeof(T), record, "pal_"), null);
					saved = RecId(record) > 0;
				}
				if (saved)
				{
					// Keeping the saved record in the session makes a second Save an update of it,
					// not another insert.
					Session[SessionKey] = record;
					RecordSaved(record, previousCode);
					BindGrid();
					ShowResult(id > 0 ? "your changes were updated successfully." : "your " + Title + " was created successfully.");
				}
			}
		}
		catch (System.Exception ex) { Fail(ex, MethodBase.GetCurrentMethod().Name); }
	}

	#endregion
}
