/*
 * Edits the grid options of the surface held in Session["surface"]. The options cover whether add,
 * edit, remove and view actions appear, plus sorting, filtering, tabs, page size, edit type and
 * view icon. SetCheckBoxValues builds a working options object in Session["SurfaceGridOptions"],
 * loads the stored options over it, and mirrors them into the controls and the grid preview
 * repeaters. Each control handler changes only that session object and the visible columns;
 * nothing reaches storage until btnSave. The handlers register setDT again so the client-side
 * table setup reruns after each postback.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Reflection;
using framework_library;
using framework_business;

public partial class controls_admin_surfaceGrids : System.Web.UI.UserControl, IControlBase
{
	#region Interface

	/// <summary>
	/// Interface entry point that refreshes the control from session. It reapplies the stored
	/// options when a surface is present, and it always registers the client table script again.
	/// </summary>
	public void ReloadControl()
	{
		try
		{
			if (utils.verifySession("surface"))
			{
				oSurface _surface = (oSurface)Session["surface"];
				SetCheckBoxValues(_surface);
			}
			SetGridAsDataTable();
		}
		catch (System.Exception ex)
		{
			exception.HandleException("SurfaceGrids:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}

	#endregion

	#region Methods

	private void BindRepeater(oSurface surface)
	{
		
		Repeater rptHeader = rptSurfaceFieldsHeaders;
		Repeater rptContent = rptSurfaceFields;		
		// Fetches this surface's fields that are flagged as grid columns, ordered by colSequence.
		// Columns and values are passed as parallel comma-separated lists, so surface 7 gives
		// "7,1" for surfaceId and isGrid.
		ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isGrid", surface.recId.ToString() + ",1", "colSequence", "pal_");
		// FieldsCopy refers to the same ArrayList, so the header and content repeaters are bound
		// to one shared list of fields.
		ArrayList FieldsCopy = surfaceFields;
		rptContent.DataSource = surfaceFields;

		rptHeader.DataSource = FieldsCopy;
		rptSurfaceFieldsHeaders.DataBind();
		rptSurfaceFields.DataBind();
	}

	private void SetCheckBoxValues(oSurface surface)
	{
		// Starts from defaults of edit type 1 and 10 rows per page. These stay in effect when the
		// surface has no stored options.
		Session["SurfaceGridOptions"] = new oSurfaceGridOptions();
		((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).surfaceGridEditTypeId = 1;
		((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).pagingCount = 10;
		// Each stored options row for the surface replaces the session object, so when there are
		// several rows the last one returned wins.
		foreach (oSurfaceGridOptions sgOptions in xData.GetTypedByCriteriaSpecific("recID", typeof(oSurfaceGridOptions), "surfaceId", surface.recId.ToString(), "", "pal_"))
			Session["SurfaceGridOptions"] = sgOptions;

		chkAllowAdd.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowAdd;
		btnNewField.Visible = chkAllowAdd.Checked;
		chkAllowEdit.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowEdit;	
		// The edit column header, its cell, and the edit type list with its label are shown only
		// when editing is allowed. The remove and view columns below follow the same pattern.
		thEdit.Visible = tdEdit.Visible =  ddlEditTypes.Visible = lblddlEditTypes.Visible = chkAllowEdit.Checked;	
		chkAllowRemove.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowRemove;
		thRemove.Visible = tdRemove.Visible = chkAllowRemove.Checked;
		chkAllowView.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowView;
		thView.Visible = tdView.Visible = chkAllowView.Checked;
		chkAllowSort.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowSort;
		chkAllowFilter.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowFilter;
		chkIsTabbed.Checked = ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).isTabbed;
		// FindByValue returns null when the page count is not in the list. IndexOf then returns
		// -1, and setting that index clears the selection.
		ddlPaging.SelectedIndex = ddlPaging.Items.IndexOf(ddlPaging.Items.FindByValue(((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).pagingCount.ToString()));
		// The client script setPaging runs after the page renders and applies the chosen page
		// size.
		ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setPaging", "setPaging();", true);
		// Edit types must be bound before their selection is set, because the list items come from
		// this data bind.
		BindEditTypes();
		ddlEditTypes.SelectedIndex = ddlEditTypes.Items.IndexOf(ddlEditTypes.Items.FindByValue(((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).surfaceGridEditTypeId.ToString()));
		BindRepeater(surface);
	}
	private void BindEditTypes()
	{
		try
		{			
			ArrayList oInformationArray = new ArrayList();
			// Lists only active edit types. Each item shows gridEditType and uses recId as its
			// value, which is matched against surfaceGridEditTypeId.
			oInformationArray = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridEditType), "isActive", "1", "", "pal_");
			ddlEditTypes.DataSource = oInformationArray;
			ddlEditTypes.DataTextField = "gridEditType";
			ddlEditTypes.DataValueField = "recId";
			ddlEditTypes.DataBind();
		}
		catch (System.Exception ex)
		{
			exception.HandleException("SurfaceGrids:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("Error.aspx", false);
		}
	}


	private void SetGridAsDataTable()
	{
		// The script is registered under one key, so repeated calls in one request add it only
		// once. The client table setup runs after the response renders.
		ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setDT", "setDT();", true);
	}

	#endregion

	#region EventHandlers

	protected void Page_Load(object sender, System.EventArgs e)
	{
		if (!IsPostBack)
		{
			// If there is no surface in session, the first load binds nothing and the controls
			// keep their markup defaults.
			if (!utils.verifySession("surface"))
			{
				return;
			}
			else
			{
				oSurface _surface = (oSurface)Session["surface"];
				SetCheckBoxValues(_surface);
			}
		}
		else
			ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
	}

	/// <summary>
	/// The checkbox handlers below all follow one pattern. Each hides the old result message,
	/// copies the new value into the session options if they exist, adjusts any linked columns, and
	/// reruns the client table setup. No change is saved until btnSave.
	/// </summary>
	protected void chkAllowAdd_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowAdd = chkAllowAdd.Checked;
		btnNewField.Visible = chkAllowAdd.Checked;
		SetGridAsDataTable();
	}

	protected void chkAllowEdit_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowEdit = chkAllowEdit.Checked;
		thEdit.Visible = tdEdit.Visible = ddlEditTypes.Visible = lblddlEditTypes.Visible  = chkAllowEdit.Checked;	
		SetGridAsDataTable();
	}

	protected void chkAllowRemove_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowRemove = chkAllowRemove.Checked;
		thRemove.Visible = tdRemove.Visible = chkAllowRemove.Checked;
		SetGridAsDataTable();
	}

	protected void chkAllowView_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowView = chkAllowView.Checked;
		thView.Visible = tdView.Visible = chkAllowView.Checked;
		SetGridAsDataTable();
	}

	protected void chkAllowSort_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowSort = chkAllowSort.Checked;
		SetGridAsDataTable();
	}

	protected void chkAllowFilter_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).allowFilter = chkAllowFilter.Checked;
		SetGridAsDataTable();
	}

	protected void chkIsTabbed_CheckedChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).isTabbed = chkIsTabbed.Checked;
		SetGridAsDataTable();
	}

	protected void ddlPaging_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		pnlResult.Visible = false;
		if (utils.verifySession("SurfaceGridOptions"))
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).pagingCount = Convert.ToInt32(ddlPaging.SelectedValue);
		SetGridAsDataTable();
	}

	protected void btnSave_Click(object sender, System.EventArgs e)
	{
		// Both the surface and the working options must be in session; otherwise the user is sent
		// to /admin.
		if (utils.verifySession("surface") && utils.verifySession("SurfaceGridOptions")) // update
		{
			oSurface _surface = (oSurface)Session["surface"];
			// The stored row is looked up again and its recId is copied onto the session object.
			// As a result, the save updates the existing row even when the session object started
			// as defaults, and a second save after an insert updates that same row.
			foreach (oSurfaceGridOptions sgOptions in xData.GetTypedByCriteriaSpecific("recID", typeof(oSurfaceGridOptions), "surfaceId", _surface.recId.ToString(), "", "pal_"))
				((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).recId = sgOptions.recId;
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).surfaceId = _surface.recId;
			((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).viewIcon = ddlViewIcon.Text;
			bool saved;
			// A recId above 0 updates the stored row. Otherwise a new row is inserted, which
			// counts as saved when SaveTyped returns an id above 0.
			if (((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).recId > 0)
				saved = xData.UpdateTyped("recId", ((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).recId.ToString(), typeof(oSurfaceGridOptions), (oSurfaceGridOptions)(Session["SurfaceGridOptions"]), "pal_");
			else
				saved = xData.SaveTyped("recId", typeof(oSurfaceGridOptions), (oSurfaceGridOptions)(Session["SurfaceGridOptions"]), "pal_") > 0;
			pnlResult.Visible = true;
			lblResult.Text = saved ? "your changes were updated successfully." : "your changes were not saved.";
			return;
		}
		Response.Redirect("/admin", false);
	}

	protected void ddlEditTypes_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		try
		{
			pnlResult.Visible = false;
			if (utils.verifySession("SurfaceGridOptions"))
				((oSurfaceGridOptions)(Session["SurfaceGridOptions"])).surfaceGridEditTypeId = Convert.ToInt32(ddlEditTypes.SelectedValue);
		}
		catch (System.Exception ex)
		{
			exception.HandleException("SurfaceGrids:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("Error.aspx", false);
		}
	}

	#endregion
}
