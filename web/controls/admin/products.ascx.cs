/*
 * Admin user control that switches between a repeater listing active products and a single-product
 * edit form, all inside an update panel. List and drop-down data come from
 * framework_business.xData queries. PopulatePageFormValues copies an oProduct into the form, and
 * SavePageFormValues copies the form back onto one. The product being edited is held in
 * Session["Product"], with its id in Session["ProductId"]. SaveChanges updates that stored object
 * when one is present; otherwise it inserts a new product after a name check. Handlers catch
 * exceptions, report them through framework_library.exception.HandleException and redirect to an
 * error page with endResponse false, so the rest of the request still runs.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

    public class controls_admin_products : UserControl
    {
        #region properties
            /// <summary>
            /// Protected fields that ASP.NET wires by ID to the server controls of this user
            /// control; renaming one without renaming its control breaks that wiring.
            /// </summary>
            protected LinkButton btnNewProduct;
            protected Repeater rptProducts;
            protected Panel pnlProductList;
            protected ValidationSummary ValidationSummary6;
            protected Label lblResult;
            protected Panel pnlResult;
            protected HtmlInputText txtName;
            protected RequiredFieldValidator RequiredFieldValidator2;
            protected DropDownList ddCategories;
            protected DropDownList ddTypes;
            protected DropDownList ddBrands;
            protected DropDownList ddSequence;
            protected HtmlInputText txtPrice;
            protected CheckBox chkFeatured;
            protected CheckBox chkActive;
            protected HtmlTextArea txtDescription;
            protected HtmlInputText txtSize;
            protected HtmlTextArea txtSpecifications;
            protected Label lblCurrentFile;
            protected Button btnUploadImage;
            protected Button btnSave;
            protected Button btnCancel;
            protected Image imgProductPreview;
            protected Panel pnlProductPage;
            protected UpdatePanel upProducts;
            /// <summary>
            /// Attachments child control; btnUploadImage_Click reaches it through
            /// FindControl("attachments") rather than through this field.
            /// </summary>
            protected controls_admin_attachments attachments;
        #endregion
        
        #region methods
            /// <summary>
            /// Fetches oProduct rows whose isActive criterion is "1" and binds them to the
            /// repeater. It is called again after each save or delete so the list shows the change.
            /// </summary>
            private void BindProductData()
            {
                try
                {
                    ArrayList _products = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "isActive", "1", "sequence", "pal_", false);
                    rptProducts.DataSource = _products;
                    rptProducts.DataBind();
                }
                catch (System.Exception ex)
                {
                    // Passes the admin session value as the last argument; the drop-down bind
                    // helpers pass 0 in that position instead.
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Fills the category list with top-level categories: the field list
            /// "isActive,parentId" pairs with the value list "1,0", so it asks for active rows
            /// whose parentId is 0.
            /// </summary>
            private void BindProductCategories()
            {
                ArrayList _Products = new ArrayList();
                try
                {
                    _Products = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "isActive,parentId", "1,0","sequence","pal_",false);
                    ddCategories.DataSource = _Products;
                    ddCategories.DataTextField = "category";
                    ddCategories.DataValueField = "recId";
                    ddCategories.DataBind();
                    // Placeholder at index 0 with value "0". SavePageFormValues treats "0" as no
                    // choice and leaves catId as it was.
                    ddCategories.Items.Insert(0, new ListItem("Select a Category", "0"));
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("Error.aspx", false);
                }
            }
            /// <summary>
            /// Fills the type list with the children of the selected category, reusing
            /// oProductCategory with parentId set to that category's recId.
            /// </summary>
            private void BindProductTypes()
            {
                ArrayList _Products = new ArrayList();
                try
                {
                    int _catId = 0;
                    // An empty or non-numeric value, or the "0" placeholder, leaves _catId at 0.
                    // The branch is then skipped and ddTypes keeps whatever items it already had.
                    int.TryParse(ddCategories.SelectedValue, out _catId);
                    if(_catId>0)
                    { 
                        // For a selected category with recId 7, the value list becomes "1,7",
                        // asking for isActive 1 and parentId 7.
                        _Products = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "isActive,parentId", "1," + _catId, "sequence","pal_",false);
                        ddTypes.DataSource = _Products;
                        ddTypes.DataTextField = "category";
                        ddTypes.DataValueField = "recId";
                        ddTypes.DataBind();
                        ddTypes.Items.Insert(0, new ListItem("Select a Type", "0"));
                    }
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("Error.aspx", false);
                }
            }
            /// <summary>
            /// Fills the brand list with active oProductBrand rows, showing the brand field and
            /// using recId as the value.
            /// </summary>
            private void BindProductBrands()
            {
                ArrayList _Products = new ArrayList();
                try
                {
                    _Products = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProductBrand), "isActive", "1","sequence","pal_",false);
                    ddBrands.DataSource = _Products;
                    ddBrands.DataTextField = "brand";
                    ddBrands.DataValueField = "recId";
                    ddBrands.DataBind();
                    ddBrands.Items.Insert(0, new ListItem("Select a Brand", "0"));
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("Error.aspx", false);
                }
            }
            /// <summary>
            /// Adds the fixed choices 0 to 19. Items are appended, not replaced, and in this
            /// control it is called only on the first load in Page_Load.
            /// </summary>
            private void BindSequence()
            {
                try
                {
                    for (int i = 0; i < 20; i++) ddSequence.Items.Add(new ListItem(i.ToString(),i.ToString())); 
                    
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Copies an oProduct into the form controls and the image preview; the ref parameter
            /// is only read here.
            /// </summary>
            private void PopulatePageFormValues(ref oProduct _product)
            {
                try
                {
                    txtName.Value = _product.display;
                    txtDescription.Value = _product.description;
                    chkActive.Checked = _product.isActive;
                    chkFeatured.Checked = _product.isFeatured;
                    // A sequence, category, type or brand id of 0 or below clears the list
                    // selection instead of selecting an item.
                    if (_product.sequence > 0) ddSequence.Text = _product.sequence.ToString(); else ddSequence.ClearSelection();
                    if (_product.catId > 0) ddCategories.SelectedValue = _product.catId.ToString(); else ddCategories.ClearSelection();
                    // Must run after the category is selected and before typeId is applied, so
                    // that ddTypes holds that category's children when SelectedValue is set.
                    BindProductTypes();
                    if (_product.typeId > 0) ddTypes.SelectedValue = _product.typeId.ToString(); else ddTypes.ClearSelection();
                    if (_product.brandId > 0) ddBrands.SelectedValue = _product.brandId.ToString(); else ddBrands.ClearSelection();
                    // A price of 0 or below shows as an empty box. A positive price is passed as a
                    // string through returnFormattedDecimal with false as its second argument.
                    if(_product.price > 0)txtPrice.Value = framework_library.utils.returnFormattedDecimal(Convert.ToString(_product.price),false); else txtPrice.Value = string.Empty;
                    txtSpecifications.Value = _product.specifications;
                    txtSize.Value = _product.size;
                    // With a file name, the preview points at ~/upload/products/image/ plus that
                    // name, so "chair.jpg" gives "~/upload/products/image/chair.jpg". Otherwise
                    // the preview is hidden and the label reads "none".
                    if (_product.fileName != string.Empty)
                    { 
                        lblCurrentFile.Text = _product.fileName;
                        imgProductPreview.Visible = true;
                        imgProductPreview.ImageUrl = "~/upload/products/image/" + _product.fileName;
                    }
                    else
                    {
                        imgProductPreview.Visible = false;
                        lblCurrentFile.Text = "none";
                    }
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("/error", false);
                }
            }
            
            /// <summary>
            /// Copies form values onto an oProduct. SaveChanges uses it both on the session copy
            /// for updates and on a fresh object for inserts.
            /// </summary>
            private void SavePageFormValues(ref oProduct _product)
            {
                try
                {
                    // name is a key derived from the title: the output of stripCharacters with
                    // each space turned into "~". SaveChanges builds the same key for its
                    // duplicate check before inserting.
                    _product.name = framework_library.utils.stripCharacters(txtName.Value).Replace(" ", "~");
                    _product.display = txtName.Value;
                    _product.description = txtDescription.Value;
                    _product.specifications = txtSpecifications.Value;
                    _product.isActive = chkActive.Checked;
                    _product.isFeatured = chkFeatured.Checked;
                    // The items come from BindSequence, so the text is one of the numbers 0 to 19.
                    _product.sequence = int.Parse(ddSequence.Text);
                    // The empty or "0" placeholder value leaves the id already on the object, so
                    // an edited product keeps its category, type or brand when none is chosen.
                    if (ddCategories.SelectedValue != string.Empty && ddCategories.SelectedValue != "0") _product.catId = int.Parse(ddCategories.SelectedValue);
                    if (ddTypes.SelectedValue != string.Empty && ddTypes.SelectedValue != "0") _product.typeId = int.Parse(ddTypes.SelectedValue);
                    if (ddBrands.SelectedValue != string.Empty && ddBrands.SelectedValue != "0") _product.brandId = int.Parse(ddBrands.SelectedValue);
                    decimal _price = 0;
                    // Empty or unparsable text leaves _price at 0, which PopulatePageFormValues
                    // later shows as an empty box.
                    decimal.TryParse(txtPrice.Value,out _price);
                    _product.price = _price;
                    _product.size = txtSize.Value;
                   
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Shows either the edit form or the list. Any other name changes neither panel, but
            /// the result message is still hidden and the script is still registered.
            /// </summary>
            private void TogglePanels(string panelName)
            {
                switch (panelName)
                {
                    case "pnlProductPage":
                        pnlProductPage.Visible = true;
                        pnlProductList.Visible = false; break;
                    case "pnlProductList":
                        pnlProductPage.Visible = false;
                        pnlProductList.Visible = true; break;
                }
                pnlResult.Visible = false;
                // The registered client script calls setLoadOptions only if the page defines it as
                // a function, and assigns its return value to window.onload. Page_Load registers
                // the same key on postbacks.
                ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true); 
            }
           /// <summary>
           /// Returns true only when an update or an insert succeeded; btnUploadImage_Click uses
           /// this to decide whether to open the attachments dialog.
           /// </summary>
           private bool SaveChanges()
            {
                bool _saved = false;
                oProduct _Product = new oProduct();
                try
                {
                    
                    // A Product object in session selects the update path. btnNewProduct_Click and
                    // btnCancel_Click dispose it so the next save takes the insert path.
                    if (framework_library.utils.verifySession("Product"))
                    {
                        _Product = (oProduct)Session["Product"];
                        SavePageFormValues(ref _Product);
                        // The update is keyed on the recId carried by the session copy. When it
                        // returns false, no message is set and false is returned.
                        if(framework_business.xData.UpdateTyped("recId", _Product.recId.ToString(), typeof(oProduct), _Product, "pal_",false))
                        {
                            Session["ProductId"] = _Product.recId;
                            Session["Product"] = _Product;
                            BindProductData();
                            // Refills the form from the stored object so the display matches what
                            // was saved; for example, a price of 0 comes back as a blank box.
                            PopulatePageFormValues(ref _Product);
                            pnlResult.Visible = true;
                            _saved = true;
                            lblResult.Text = "your changes were updated successfully.";
                        }
                            
                    }
                    else
                    {
                        // Builds the name key exactly as SavePageFormValues does, so the existence
                        // check compares against the value that would be stored.
                        if (!framework_business.xData.VerifyExists("recId", typeof(oProduct), "name", framework_library.utils.stripCharacters(txtName.Value).Replace(" ", "~"), "","pal_",false))
                        {
                            _Product.isActive = true;
                            SavePageFormValues(ref _Product);
                            // SaveTyped's return becomes the new recId. A value of 0 or below
                            // counts as failure: nothing is shown and false is returned.
                            _Product.recId = framework_business.xData.SaveTyped("recId", typeof(oProduct), _Product,"pal_",false);
                            if (_Product.recId > 0)
                            {
                                Session["ProductId"] = _Product.recId;
                                Session["Product"] = _Product;
                                BindProductData();
                                PopulatePageFormValues(ref _Product);
                                pnlResult.Visible = true;
                                _saved = true;
                                lblResult.Text = "your Product was created successfully.";
                            }
                        }
                        else
                        {
                            pnlResult.Visible = true;
                            lblResult.Text = "A Product with this name already exists on the system";
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, including one raised inside the data calls, leaves _saved
                    // false and sends the user to the error page.
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
                return _saved;
            }
        #endregion
        
        #region events
            /// <summary>
            /// On first load, fills the list and every drop-down, then opens a product for editing
            /// when the session check passes. Postbacks only re-register the client load script.
            /// </summary>
            protected void Page_Load(object sender, EventArgs e)
            {
                try
                {
                    if (!Page.IsPostBack)
                    {
                        BindProductData();
                        BindProductCategories();
                        BindProductTypes();
                        BindProductBrands();
                        BindSequence();
                        if(framework_library.utils.verifySession("productId"))
                        { 
                            oProduct _product = new oProduct();  
                            ArrayList _products = new ArrayList();                                          
                            // int.Parse throws on a missing or non-numeric session value; the
                            // catch below turns that into the error redirect.
                            int _ProductId = int.Parse(Session["ProductId"].ToString());
                            _products = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "recId", _ProductId.ToString(), "","pal_",false);
                            // Each returned row is written to the form and to Session["Product"],
                            // and the form panel is shown; a match on a single recId runs the body
                            // once.
                            foreach (oProduct _Product in _products)
                            {
                                _product = _Product;
                                PopulatePageFormValues(ref _product);
                                Session["Product"] = _product;
                                TogglePanels("pnlProductPage");
                            }
                        }
                    }
                    else
                        ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true); 
                    
                    
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Starts a blank product: the id is reset to 0 and the session copy removed, so the
            /// next SaveChanges takes the insert path.
            /// </summary>
            protected void btnNewProduct_Click(object sender, EventArgs e)
            {
                try
                {
                    TogglePanels("pnlProductPage");
                    Session["ProductId"] = 0;
                    framework_library.utils.disposeSession("Product");
                    oProduct _Product = new oProduct();                   
                    PopulatePageFormValues(ref _Product);
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Edit-link handler. The product id comes from the LinkButton's CommandArgument, and a
            /// sender of any other type is ignored.
            /// </summary>
            protected void lnkEdit_Click(object sender, EventArgs e)
            {
                oProduct p = new oProduct();
                ArrayList _products = new ArrayList();
                try
                {
                    if (sender.GetType() == typeof(System.Web.UI.WebControls.LinkButton))
                    {
                        int _ProductId = int.Parse(((LinkButton)sender).CommandArgument.ToString());
                        // An id of 0 or below loads nothing and leaves the list panel shown.
                        if (_ProductId > 0)
                        {
                            Session["ProductId"] = _ProductId;                            
                            _products = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "recId", _ProductId.ToString(), "","pal_",false);
                            foreach (oProduct _Product in _products)
                            {
                                p = _Product;
                                PopulatePageFormValues(ref p);
                                Session["Product"] = p;
                                // Only the first matching row is loaded.
                                break;
                            }
                            TogglePanels("pnlProductPage");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Deletes the product whose id is in CommandArgument. The list is rebound and a
            /// message shown only when DeleteTyped returns true; the panels are not toggled.
            /// </summary>
            protected void lnkRemove_Click(object sender, EventArgs e)
            {
                try
                {
                    if (sender.GetType() == typeof(System.Web.UI.WebControls.LinkButton))
                    {
                        int _ProductId = int.Parse(((LinkButton)sender).CommandArgument.ToString());
                        if (framework_business.xData.DeleteTyped("recId", _ProductId.ToString(), typeof(oProduct), "pal_",false))
                        {
                            BindProductData();
                            pnlResult.Visible = true;
                            lblResult.Text = "the selected Product was deleted successfully.";
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
            /// <summary>
            /// Abandons the edit: the session id and object are cleared, so a later save inserts
            /// rather than updates, and the list is rebound and shown.
            /// </summary>
            protected void btnCancel_Click(object sender, EventArgs e)
            {
                try
                {
                    Session["ProductId"] = 0;
                    framework_library.utils.disposeSession("Product");
                    BindProductData();
                    TogglePanels("pnlProductList");
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }

            /// <summary>
            /// The bool from SaveChanges is discarded here, because the result label already
            /// reports the outcome.
            /// </summary>
            protected void btnSave_Click(object sender, EventArgs e) => SaveChanges();

            /// <summary>
            /// Saves first so the product has a recId, then passes the module and entity ids to the
            /// attachments control through session, reloads it and opens the modAttachments modal
            /// on the client. This handler has no try/catch of its own, but SaveChanges catches
            /// errors raised inside it.
            /// </summary>
            protected void btnUploadImage_Click(object sender, EventArgs e)
            {
                if(SaveChanges())
                {
                    Session["moduleId"] = (int)framework_business.pNums.Module.products;
                    Session["entityId"] = Session["ProductId"];
                    // The cast to dynamic resolves ReloadControl at run time, so a control without
                    // that method throws a RuntimeBinderException here.
                    object personalized_control = this.FindControl("attachments");
                    ((dynamic)personalized_control).ReloadControl();
                    ScriptManager.RegisterStartupScript(Page, this.Page.GetType(), "myModal", "$('#modAttachments').modal();", true);
                
                   
                }
            }
            /// <summary>
            /// Rebinds the type list for the newly chosen category. Choosing the placeholder leaves
            /// the previous type list in place, because BindProductTypes skips an id of 0.
            /// </summary>
            protected void ddCategories_SelectedIndexChanged(object sender, EventArgs e)
            {
                try
                {
                    BindProductTypes();
                }
                catch (System.Exception ex)
                {
                    framework_library.exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
                    Response.Redirect("/error", false);
                }
            }
        #endregion
    }
