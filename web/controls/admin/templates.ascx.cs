/*
 * Admin user control for templates that switches between a repeater of all templates and an edit
 * form holding a name box, a type drop-down and a Telerik RadEditor. PopulatePageFormValues and
 * SavePageFormValues copy between an oTemplate and those controls. The template being edited lives
 * in Session["Template"], with its id in Session["TemplateId"]. btnSave_Click updates the stored
 * object when present and otherwise inserts a new one if no template has the same name. Errors go
 * through HandleException and are followed by a redirect with endResponse false.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


    public class controls_admin_templates : UserControl
    {
        #region properties
        /// <summary>
        /// Protected fields that ASP.NET wires by ID to this control's server controls, including
        /// the RadEditor that holds the template body.
        /// </summary>
        protected LinkButton btnNewTemplate;
        protected Repeater rptTemplatePages;
        protected Panel pnlTemplateList;
        protected ValidationSummary ValidationSummary6;
        protected Label lblResult;
        protected Panel pnlResult;
        protected HtmlInputText txtTemplateName;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected DropDownList ddTemplateTypes;
        protected Telerik.Web.UI.RadEditor edTemplate;
        protected Button btnSave;
        protected Button btnCancel;
        protected Panel pnlTemplatePage;
        protected UpdatePanel upTemplate;
        #endregion


        #region methods
            /// <summary>
            /// An empty criteria field and value ask for every oTemplate, with "templateName"
            /// passed in the slot where the products control passes "sequence".
            /// </summary>
            private void BindTemplateData()
            {
                try
                {
                    ArrayList _templates = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "", "", "templateName", "pal_",false);
                    rptTemplatePages.DataSource = _templates;
                    rptTemplatePages.DataBind();
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Binds active template types. No placeholder is inserted, so whenever the list has
            /// items one of them is selected and SavePageFormValues stores its id.
            /// </summary>
            private void BindTemplateTypes()
            {
                ArrayList _templates = new ArrayList();
                try
                {
                    _templates = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplateType), "isActive", "1","sequence","pal_",false);
                    ddTemplateTypes.DataSource = _templates;
                    ddTemplateTypes.DataTextField = "templateType";
                    ddTemplateTypes.DataValueField = "recId";
                    ddTemplateTypes.DataBind();
                }
                catch (System.Exception ex)
                {
                    // Reports under "Admin:" and redirects to Error.aspx, while the other methods
                    // in this control use "Template:" and "/error".
                    framework_library.exception.HandleException("Admin:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("Error.aspx", false);
                }
            }
            private void PopulatePageFormValues(ref oTemplate _Template)
            {
                try
                {
                    txtTemplateName.Value = _Template.templateName;
                    // A type id of 0 or below leaves the drop-down's current selection as it is.
                    if (_Template.templateTypeId > 0) ddTemplateTypes.SelectedValue = _Template.templateTypeId.ToString();
                    // The RadEditor content is set straight from templateContent.
                    edTemplate.Content = _Template.templateContent;
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("/error", false);
                }
            }
            
            /// <summary>
            /// Writes the name, type and editor content onto the given oTemplate; btnSave_Click
            /// passes either the session copy or a new object.
            /// </summary>
            private void SavePageFormValues(ref oTemplate _Template)
            {
                try
                {
                    _Template.templateName = txtTemplateName.Value;
                    // An empty selected value, which occurs only when the list is empty, keeps the
                    // type id already on the object.
                    if (ddTemplateTypes.SelectedValue != string.Empty)_Template.templateTypeId = int.Parse(ddTemplateTypes.SelectedValue);
                    _Template.templateContent = edTemplate.Content;
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Same panel switch as the products control, but no client script is registered; an
            /// unknown name only hides the result message.
            /// </summary>
            private void TogglePanels(string panelName)
            {
                switch (panelName)
                {
                    case "pnlTemplatePage":
                        pnlTemplatePage.Visible = true;
                        pnlTemplateList.Visible = false; break;
                    case "pnlTemplateList":
                        pnlTemplatePage.Visible = false;
                        pnlTemplateList.Visible = true; break;
                }
                pnlResult.Visible = false;
            }

        #endregion


        #region events
        /// <summary>
        /// First load binds the list and the type drop-down; every postback registers the client
        /// script that calls setLoadOptions if the page defines it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    BindTemplateData();
                    BindTemplateTypes();
                }
                else
                    ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
            }
            catch (System.Exception ex)
            {
                framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                Response.Redirect("/error", false);
            }
        }
        



        /// <summary>
        /// Opens a blank form and clears the session id and object, so the next save inserts a new
        /// template.
        /// </summary>
        protected void btnNewTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                TogglePanels("pnlTemplatePage");
                Session["TemplateId"] = 0;
                framework_library.utils.disposeSession("Template");
                oTemplate _Template = new oTemplate();
                PopulatePageFormValues(ref _Template);
            }
            catch (System.Exception ex)
            {
                framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Loads the template whose id is in the edit LinkButton's CommandArgument into the form
        /// and session. Ids of 0 or below, and senders that are not LinkButtons, are ignored.
        /// </summary>
        protected void lnkEdit_Click(object sender, EventArgs e)
        {
            oTemplate p = new oTemplate();
            ArrayList _templates = new ArrayList();            
            try
            {
                if (sender.GetType() == typeof(System.Web.UI.WebControls.LinkButton))
                {
                    int _TemplateId = int.Parse(((LinkButton)sender).CommandArgument.ToString());
                    if (_TemplateId > 0)
                    {
                        Session["TemplateId"] = _TemplateId;
                        _templates = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "recId", _TemplateId.ToString(), "", "pal_",false);
                        foreach (oTemplate _Template in _templates)
                        {
                            p = _Template;
                            PopulatePageFormValues(ref p);
                            Session["Template"] = p;
                            // Only the first matching row is used.
                            break;
                        }
                        TogglePanels("pnlTemplatePage");
                    }
                }
            }
            catch (System.Exception ex)
            {
                framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                Response.Redirect("/error", false);
            }
        }     
       
        /// <summary>
        /// Deletes by the CommandArgument id and rebinds the list only when DeleteTyped returns
        /// true; the panels are left unchanged.
        /// </summary>
        protected void lnkRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender.GetType() == typeof(System.Web.UI.WebControls.LinkButton))
                {
                    int _TemplateId = int.Parse(((LinkButton)sender).CommandArgument.ToString());
                    if (framework_business.xData.DeleteTyped("recId", _TemplateId.ToString(), typeof(oTemplate), "pal_",false))
                    {
                        BindTemplateData();
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected Template was deleted successfully.";
                    }
                }
            }
            catch (System.Exception ex)
            {
                framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                Response.Redirect("/error", false);
            }
        }
        /// <summary>
        /// Abandons the edit: the session id and object are cleared, and the list is rebound and
        /// shown.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                Session["TemplateId"] = 0;
                framework_library.utils.disposeSession("Template");
                BindTemplateData();
                TogglePanels("pnlTemplateList");
            }
            catch (System.Exception ex)
            {
                framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Update-or-insert like SaveChanges in the products control, but the form is not refilled
        /// afterwards and no success value is returned.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            oTemplate _Template = new oTemplate();
            try
            {
                if(framework_library.utils.verifySession("Template"))
                { 
                    _Template = (oTemplate)Session["Template"];
                    SavePageFormValues(ref _Template);
                    // The update is keyed on the recId of the session copy. On false, no message
                    // is shown.
                    if (framework_business.xData.UpdateTyped("recId", _Template.recId.ToString(), typeof(oTemplate), _Template, "pal_",false))
                    {
                        Session["TemplateId"] = _Template.recId;
                        Session["Template"] = _Template;
                        BindTemplateData();
                        pnlResult.Visible = true;
                        lblResult.Text = "your changes were updated successfully.";
                    }

                }
                else
                { 
                    // Checks templateName against the text exactly as typed. No key is derived, as
                    // products derive one, so the checked value is the stored value.
                    if(!framework_business.xData.VerifyExists("recId", typeof(oTemplate), "templateName",txtTemplateName.Value, "","pal_",false))
                    {           
                        SavePageFormValues(ref _Template);               
                        // SaveTyped's return becomes the recId; a value of 0 or below is treated
                        // as failure and nothing is shown.
                        _Template.recId = framework_business.xData.SaveTyped("recId", typeof(oTemplate), _Template,"pal_",false);                  
                        if (_Template.recId > 0)
                        {                         
                            Session["TemplateId"] = _Template.recId;
                            Session["Template"] = _Template;
                            BindTemplateData();
                            pnlResult.Visible = true;
                            lblResult.Text = "your Template was created successfully.";
                        }
                    }
                    else
                    {
                        pnlResult.Visible = true;
                        lblResult.Text = "A Template with this name already exists on the system";
                    }
                }
            }
            catch (System.Exception ex)
            {
                framework_library.exception.HandleException("Template:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                Response.Redirect("/error", false);
            }
        }

      
        
        
        #endregion
    }
