/*
 * Admin user control that lists active projects and creates or edits one project at a time in a
 * form panel, scoped by customer. The code of the first oSetup record decides the scope. One
 * hard-coded code sees every active project and may pick any customer; any other code sees only
 * its own projects, with the customer dropdown locked to it. Session["Project"] holds the record
 * being edited and decides between update and insert in btnSave_Click. New project codes are built
 * from an uppercase name prefix and a counter stored per customer and prefix in oProjectNumber
 * records.
 */
using System;
using System.Collections;
using Telerik.Web.UI;
using ASP;
using System.Reflection;
using framework_business;
using framework_library;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class controls_admin_projects : System.Web.UI.UserControl
{
	#region Private Functions
	/// <summary>
	/// Binds active customers sorted by name, with the customer code as each item's value. It then
	/// preselects the customer named by the first setup record, or by a blank oSetup when none is
	/// returned.
	/// </summary>
	private void BindCustomers()
	{

		ArrayList oCustomers = new ArrayList();
		try
		{
            //	-- the customer where the database resides will be the one having access to all projects
            oSetup theSetup = new oSetup();
            foreach (oSetup oS in xData.GetTypedCollection("recId", typeof(oSetup),"","pal_",false))
            {
                theSetup = oS;
                break;
            }
            oCustomers = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "isActive", "1","customer","pal_",true);
			ddCustomer.DataSource = oCustomers;
			ddCustomer.DataTextField = "customer";
			ddCustomer.DataValueField = "code";
			ddCustomer.DataBind();
            // The setup's code must match one of the bound customer codes; otherwise this
            // assignment throws and the catch redirects.
            ddCustomer.SelectedValue = theSetup.code;
            // The dropdown stays enabled only for the hard-coded setup code. For that code,
            // btnNewProject_Click re-enables it after lnkEdit_Click has disabled it.
            if (theSetup.code != "FENLENIA-1")
                ddCustomer.Enabled = false;
		}
		catch (Exception ex)
		{
			exception.HandleException("Users:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["profileId"]);
			Response.Redirect("/error", false);
		}
	}
	private void BindProjectData()
	{
		try
		{
			ArrayList projectPages = new ArrayList();
            oSetup theSetup = new oSetup();
            foreach (oSetup oS in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            {
                theSetup = oS;
                break;
            }
            // The column and value lists are comma-separated and paired in order. For example,
            // setup code ABC gives columns "isActive,customerCode" and values "1,ABC", which
            // limits the list to that customer's active projects.
            if (theSetup.code == "FENLENIA-1")
                projectPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oProject), "isActive", "1", "name", "pal_", true);
            else
                projectPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oProject), "isActive,customerCode", "1," + theSetup.code, "name", "pal_", true);

			rptProjects.DataSource = projectPages;
			rptProjects.DataBind();
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// The customer is selected only when the project carries a non-empty customer code; otherwise
	/// the current selection is kept. txtCode is display only, because SavePageFormValues never
	/// reads it back.
	/// </summary>
	private void PopulatePageFormValues(ref oProject _Project)
	{
		try
		{
            if (_Project.customerCode != string.Empty)
    			ddCustomer.SelectedValue = _Project.customerCode;
			txtCode.Value = _Project.projectCode;
			txtName.Value = _Project.name;
			txtDescription.Value = _Project.description;
			chkActive.Checked = _Project.isActive;
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Copies back only the name, description and active flag. The customer code and project code
	/// of an existing project therefore cannot be changed from the form; btnSave_Click sets both
	/// for new projects.
	/// </summary>
	private void SavePageFormValues(ref oProject _Project)
	{
		try
		{
            _Project.name = txtName.Value;
			_Project.description = txtDescription.Value;
			_Project.isActive = chkActive.Checked;
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Shows one of the two panels, leaving both unchanged for any other name, and always hides the
	/// result message.
	/// </summary>
	private void TogglePanels(string panelName)
	{
		switch (panelName)
		{
			case "pnlProjectPage":
				this.pnlProjectPage.Visible = true;
				this.pnlProjectList.Visible = false;
				break;
			case "pnlProjectList":
				this.pnlProjectPage.Visible = false;
				this.pnlProjectList.Visible = true;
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
			if (!this.Page.IsPostBack)
			{
                this.BindCustomers();
				this.BindProjectData();
			    if (utils.verifySession("project")) 
			    { 
			    	oProject theProject = (oProject)Session["project"];
			    }
			}
			else
			    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "window.onload = setLoadOptions();", true);
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Clears Session["Project"] so that save inserts, then loads a blank project into the form.
	/// The customer dropdown is re-enabled only for the hard-coded setup code, which undoes the
	/// lock applied when editing.
	/// </summary>
	protected void btnNewProject_Click(object sender, System.EventArgs e)
	{
	            try
	        {
	            #region - toggle pages
			    this.TogglePanels("pnlProjectPage");
			    Session["ProjectId"] = 0;
			    utils.disposeSession("Project");
                #endregion

                #region - initialize a project
			    oProject theProject = new oProject();
			    this.PopulatePageFormValues(ref theProject);

                oSetup theSetup = new oSetup();
                foreach (oSetup oS in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
                {
                    theSetup = oS;
                    break;
                }
                if(theSetup.code == "FENLENIA-1")
                    ddCustomer.Enabled = true;
                #endregion
			}
			catch (Exception ex)
			{
				exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
				Response.Redirect("/error", false);
			}

	}
	/// <summary>
	/// Loads the first project matching the row's id into the form and session. The customer
	/// dropdown is locked because an existing project's customer code is never written again.
	/// </summary>
	protected void lnkEdit_Click(object sender, System.EventArgs e)
	{
		oProject theProject = new oProject();
		ArrayList aProjectPages = new ArrayList();
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				int nProjectId = int.Parse(((LinkButton)sender).CommandArgument);
				if (nProjectId > 0)
				{
                    #region - toggle pages and SESSION

					Session["ProjectId"] = nProjectId;
					aProjectPages = xData.GetTypedByCriteriaSpecific("recId", typeof(oProject), "recId", nProjectId.ToString(), "", "pal_",true);
					foreach (oProject rd in aProjectPages)
					{
						theProject = rd;
                        this.PopulatePageFormValues(ref theProject);
                        ddCustomer.Enabled = false;
						Session["Project"] = theProject;
						break;
					}
					this.TogglePanels("pnlProjectPage");
                    #endregion
				}
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// After a successful delete, the list is rebound and a confirmation message is shown; on
	/// failure, nothing changes.
	/// </summary>
	protected void lnkRemove_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (sender.GetType() == typeof(LinkButton))
			{
				int nProjectId = int.Parse(((LinkButton)sender).CommandArgument);
                if (xData.DeleteTyped("recId", nProjectId.ToString(), typeof(oProject),"pal_",true))
                {
	                this.BindProjectData();
                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "the selected Project was deleted successfully.";
                }
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// Clears the edit state and returns to a refreshed project list.
	/// </summary>
	protected void btnCancel_Click(object sender, System.EventArgs e)
	{
		try
		{
			Session["ProjectId"] = 0;
			utils.disposeSession("Project");
	        this.BindProjectData();
			this.TogglePanels("pnlProjectList");
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
			Response.Redirect("/error", false);
		}
	}
	/// <summary>
	/// The update branch saves the session copy with dateUpdated set to the current time. The
	/// insert branch generates a project code, checks that the code is unique for the customer,
	/// stores the counter and then inserts the project.
	/// </summary>
	protected void btnSave_Click(object sender, System.EventArgs e)
	{
		oProject theProject = new oProject();
		try
		{
			if (utils.verifySession("Project"))
			{
				theProject = (oProject)Session["Project"];
				SavePageFormValues(ref theProject);
                theProject.dateUpdated = System.DateTime.Now;
                if (xData.UpdateTyped("recId", theProject.recId.ToString(), typeof(oProject), theProject, "pal_",true))
				{
					Session["ProjectId"] = theProject.recId;
					Session["Project"] = theProject;
	                this.BindProjectData();
                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "your changes were updated successfully.";
				}
			}
			else
			{
                SavePageFormValues(ref theProject);
                theProject.customerCode = ddCustomer.SelectedValue;
                // get the first four characters of the project name, used as the prefix of the project code
                string prefix = string.Empty;
                // The prefix is the first four characters of the name, or the whole name when it
                // is shorter. For example, "Harbor Works" gives "Harb" and "Pi" gives "Pi".
                if (theProject.name.Length > 3)
                    prefix = theProject.name.Substring(0,4);
                else
                    prefix = theProject.name;
                // Takes the first counter row for this customer and prefix. When none exists, a
                // new oProjectNumber is used and counting starts from its default lastNumberUsed.
                // For example, a stored count of 7 for prefix "Harb" produces the code "HARB-8".
                oProjectNumber numberForCustomerAndPrefix = new oProjectNumber();
                foreach (oProjectNumber anumber in xData.GetTypedByCriteriaSpecific("recId", typeof(oProjectNumber), "custCode,prefix", theProject.customerCode + "," + prefix, "prefix", "pal_", true))
                {
                    numberForCustomerAndPrefix = anumber;
                    break;
                }
                numberForCustomerAndPrefix.prefix = prefix.ToUpper();
                numberForCustomerAndPrefix.lastNumberUsed = numberForCustomerAndPrefix.lastNumberUsed + 1;
                numberForCustomerAndPrefix.custCode = theProject.customerCode;
                theProject.projectCode = numberForCustomerAndPrefix.prefix + "-" + numberForCustomerAndPrefix.lastNumberUsed;
                // The generated code must not already exist for the same customer. The counter row
                // is written only after this check passes, and an existing row (recId above 0) is
                // updated instead of inserted.
                if (!xData.VerifyExists("recId", typeof(oProject), "customerCode,projectCode", theProject.customerCode +","+ theProject.projectCode,"","pal_",true))
				{
                    if(numberForCustomerAndPrefix.recId > 0)
                        xData.UpdateTyped("recId",numberForCustomerAndPrefix.recId.ToString(),typeof(oProjectNumber),numberForCustomerAndPrefix,"pal_",true);
                    else
                        numberForCustomerAndPrefix.recId = xData.SaveTyped("recId", typeof(oProjectNumber), numberForCustomerAndPrefix,"pal_",true);
                    theProject.dateCreated = System.DateTime.Now;
					theProject.recId = xData.SaveTyped("recId", typeof(oProject), theProject,"pal_",true);
					// After a successful insert, the form is refilled so that the generated
					// project code appears in txtCode.
					if (theProject.recId > 0)
					{
						Session["ProjectId"] = theProject.recId;
						Session["Project"] = theProject;
	                    this.BindProjectData();
                        this.PopulatePageFormValues(ref theProject);
                        this.pnlResult.Visible = true;
                        this.lblResult.Text = "the Project was created successfully.";
                    }
				}
				else
				{
                    this.pnlResult.Visible = true;
                    this.lblResult.Text = "An project with this code already exists on the system";
                }
			}
		}
		catch (Exception ex)
		{
			exception.HandleException("Projects:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["project"]);
			Response.Redirect("/error", false);
		}
	}
	#endregion
}
