/*
 * Shows a product catalogue: a list filtered by the routed category, dropdowns and a keyword, plus
 * a detail panel for one product. On the first request, Page_Load binds the dropdowns, decides
 * from the route whether to show detail or the list, and binds the list. The shown product is kept
 * in Session["product"] so postbacks can refill the detail panel. Both add-to-cart handlers
 * resolve a user from the session, or by anonymous cookie, creating one if needed. They then find
 * or create the open order, add one to the product's line, recompute the order total and reload
 * the master page's navigation1 control. Every step logs failures and redirects to an error page.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using framework_business;
using framework_library;
using System.Text;

public class controls_module_products : System.Web.UI.UserControl
{
    protected LinkButton lnkAddtoCart;
    protected Label lblCatHeading;
    protected DropDownList ddCategories;
    protected DropDownList ddBrands;
    protected HtmlInputText txtKeyword;
    protected Button btnFilter;
    protected Repeater rptProducts;
    protected UpdatePanel upProducts;
    protected Panel pnlProducts;
    protected LinkButton lnkBack;
    protected Label lblProductDisplay;
    protected Image imgProduct;
    protected Label lblProductPrice;
    protected LinkButton lnkAddItemToCart;
    protected UpdatePanel upProduct;
    protected Label lblCategory;
    protected Label lblBrand;
    protected Label lblSize;
    protected Label lblDescription;
    protected Label lblSpecs;
    protected Label lblDocs;
    protected Label lblThumbnailGallery;
    protected Panel pnlProduct;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }
    #region functions
    /// <summary>
    /// Fills the type dropdown with the active child categories of the routed category, ordered by
    /// sequence.
    /// </summary>
    private void BindProductCategories()
    {
        ArrayList arrProdCategories = new ArrayList();
        try
        {
            int parentId = GetActiveCategoryID();

            // Field names and values are passed as parallel comma-separated lists, so parentId 7
            // gives the values "1,7". With no routed category, parentId is 0.
            arrProdCategories = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "isActive,parentId", "1," + parentId, "sequence", "pal_");

            ddCategories.DataSource = arrProdCategories;
            ddCategories.DataTextField = "category";
            ddCategories.DataValueField = "recId";
            ddCategories.DataBind();
            // The placeholder's value "0" lets BindProducts parse SelectedValue to 0 when no type
            // is chosen.
            ddCategories.Items.Insert(0, new ListItem("Select a type", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
    private void BindProductBrands()
    {
        ArrayList arrProdBrands = new ArrayList();
        try
        {
            arrProdBrands = xData.GetTypedByCriteriaSpecific("recId", typeof(oProductBrand), "isActive", "1", "sequence", "pal_");
            ddBrands.DataSource = arrProdBrands;
            ddBrands.DataTextField = "brand";
            ddBrands.DataValueField = "recId";
            ddBrands.DataBind();
            ddBrands.Items.Insert(0, new ListItem("Select a brand", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
    /// <summary>
    /// When filtered is true, the list comes from SearchProducts using the route category, the type
    /// and brand dropdowns and the keyword box. Otherwise it shows every active product in the
    /// routed category.
    /// </summary>
    private void BindProducts(bool filtered)
    {
        ArrayList arrProducts = new ArrayList();
        try
        {
            if (filtered)
            {
                int catId = GetActiveCategoryID();
                // Both dropdowns carry a "0" placeholder at index 0, so these parse to 0 when
                // nothing is picked.
                int inType = int.Parse(ddCategories.SelectedValue);
                int brandId = int.Parse(ddBrands.SelectedValue);
                string keyword = txtKeyword.Value;

                arrProducts = xData.SearchProducts(keyword, catId, inType, brandId, "sequence");
            }
            else
            {
                int catId = GetActiveCategoryID();
                arrProducts = xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "isActive,catId", "1," + catId, "sequence", "pal_");
            }
            rptProducts.DataSource = arrProducts;
            rptProducts.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// With a routed "product-name", the detail panel replaces the list and the first product of
    /// that name is stored in Session["product"] and displayed. This lookup has no isActive filter.
    /// If no product matches, the detail panel is shown with nothing filled in.
    /// </summary>
    private void HandleProductDisplay()
    {
        try
        {
            string productName = handler.GetRoutedData("product-name");
            if(productName != string.Empty)
            {
                pnlProduct.Visible = true;
                pnlProducts.Visible = false;
                foreach (oProduct product in xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "name", productName, "", "pal_"))
                {
                    Session["product"] = product;
                    PopulateProductValues(product);
                    break;
                }
            }
            else
            {
                pnlProduct.Visible = false;
                pnlProducts.Visible = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Products:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
    /// <summary>
    /// Fills the detail panel from a product, looking up its category and brand names by id; with
    /// several matches the last one wins.
    /// </summary>
    private void PopulateProductValues(oProduct prod)
    {
        try
        {
            // With an empty file name, the image keeps whatever URL it already had.
            if (prod.fileName != string.Empty)
                imgProduct.ImageUrl = "~/upload/products/image/" + prod.fileName;
            lblProductDisplay.Text = prod.display;
            // The price is shown with an "R " prefix before the value formatted by
            // utils.returnFormattedDecimal.
            lblProductPrice.Text = "R " + utils.returnFormattedDecimal(prod.price.ToString(), false);
            foreach (oProductCategory cat in xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "recId", prod.catId.ToString(), "", "pal_"))
                lblCategory.Text = cat.category;

            foreach (oProductBrand brand in xData.GetTypedByCriteriaSpecific("recId", typeof(oProductBrand), "recId", prod.brandId.ToString(), "", "pal_"))
                lblBrand.Text = brand.brand;

            lblSize.Text = prod.size;
            lblDescription.Text = prod.description;
            lblSpecs.Text = prod.specifications;

            //handle product gallery
            lblThumbnailGallery.Text = BuildGalleryData(prod.recId); 
            lblDocs.Text = BuildDocData(prod.recId);
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds a list-group of links to the product's active DOCUMENT attachments, ordered by
    /// sequence. For prodId 12 the criteria values read "&lt;module&gt;,12,1,&lt;type&gt;". It
    /// returns an empty string when there are none, or when an error has been logged and
    /// redirected.
    /// </summary>
    private string BuildDocData(int prodId)
    {
        string html = string.Empty;
        try
        {
            ArrayList arrAttachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,isActive,typeId",
                     ((int)pNums.Module.PRODUCTS).GetHashCode() + "," + prodId + ",1," + ((int)pNums.AttachmentType.DOCUMENT).GetHashCode(), "sequence", "pal_");
            //INFO: Galleries are built based on a div with div class="list-group" containing
            //multiple anchor links eg: <a href="#" target="_blank" class="list-group-item">BlahDi</a>
            StringBuilder sb = new StringBuilder();
            // The wrapper div is only written when at least one document exists, so an empty list
            // adds no markup.
            if (arrAttachments.Count > 0)
            {
                sb.Append("<div class=\"list-group\">");
                foreach (oAttachment att in arrAttachments)
                    sb.Append("<a href=\"/upload/" + att.folderName + "/" + att.fileName + "\" " +
                               "target=\"_blank\" class=\"list-group-item\">" + att.display + "</a>");
                sb.Append("</div>");
            }
            html = sb.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
        return html;
    }
    /// <summary>
    /// Builds one Bootstrap thumbnail cell per active PICTURE attachment of the product. Each
    /// anchor carries the data attributes a modal with id image-gallery reads.
    /// </summary>
    private string BuildGalleryData(int prodId)
    {
        string html = string.Empty;
        try
        {
            ArrayList arrAttachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,isActive,typeId", 
                     ((int)pNums.Module.PRODUCTS).GetHashCode() + "," + prodId + ",1," + ((int)pNums.AttachmentType.PICTURE).GetHashCode(), "sequence", "pal_");
            //INFO: Galleries are built based on the div col-lg-3 col-md-4 col-xs-6 thumb followed by containing
            //the anchor links containing the image and the associated data.

            StringBuilder sb = new StringBuilder();
            // For folderName "products" and file "a.jpg", the modal image is
            // /upload/products/image/a.jpg and the thumbnail is /upload/products/thumb/a.jpg.
            foreach (oAttachment att in arrAttachments)
            {
                sb.Append("<div class=\"col-lg-3 col-md-4 col-xs-6 thumb\">");
                sb.Append("<a class=\"thumbnail\" href=\"#\" data-image-id=\"\" data-toggle=\"modal\" data-title=\"" + lblProductDisplay.Text + "\" " +
                          "data-caption=\"" + att.display + "\" data-image=\"/upload/" + att.folderName + "/image/" + att.fileName + "\" " +
                           "data-target=\"#image-gallery\">");
                sb.Append("<img class=\"img-responsive\" src=\"/upload/" + att.folderName + "/thumb/" + att.fileName + "\" " +
                          "alt=\"" + att.display + "\">");
                sb.Append("</a>");
                sb.Append("</div>");
            }
            html = sb.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
        return html;
    }
    /// <summary>
    /// Resolves the category id from the route and returns 0 when none is found. A routed category
    /// name takes priority. Only when it is empty does a routed product name supply its product's
    /// catId. As a side effect, the category branch sets the list heading. It is called from
    /// several binders, so its lookups run once per call.
    /// </summary>
    private int GetActiveCategoryID()
    {
        int catId = 0;
        try
        {
            string prodName = handler.GetRoutedData("product-name");
            string catName = handler.GetRoutedData("product-category");
            // A category name that matches nothing returns 0 without falling back to the product
            // route.
            if (catName != string.Empty)
            {
                foreach (oProductCategory prodCat in xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "isActive,name", "1," + catName, "", "pal_"))
                {
                    catId = prodCat.recId;
                    lblCatHeading.Text = prodCat.category;
                    break;
                }
            }
            else
            {
                if (prodName != string.Empty)
                {
                    foreach (oProduct prod in xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "isActive,name", "1," + prodName, "", "pal_"))
                    {
                        catId = prod.catId;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
        return catId;
    }
    #endregion
    #region events
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // On the first request the dropdowns are bound before the route decides which panel
            // shows.
            if (!this.Page.IsPostBack)
            {
                BindProductCategories();
                BindProductBrands();

                //determines if product has been clicked on and routed to this page from the home page
                HandleProductDisplay();   
                //bound once: on postbacks the items come back from ViewState, their links wired on ItemCreated,
                //so the item clicked in a filtered list is the one that acts
                BindProducts(false);
            }
            else
            {
                //keeps product info on partial post backs
                if (utils.verifySession("product"))
                {
                    // The detail panel is rebuilt from the stored product, which reruns its
                    // category, brand, gallery and document lookups on each postback.
                    oProduct prod = (oProduct)Session["product"];
                    PopulateProductValues(prod);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }            
    }
    /// <summary>
    /// Rebinds the repeater from the current dropdowns and keyword.
    /// </summary>
    protected void btnFilter_Click(object sender, EventArgs e)
    {
        try
        {
            BindProducts(true);
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Shows the detail panel for the product whose recId is in the clicked link's CommandArgument,
    /// and stores that product in the session for later postbacks. The type check is exact, so a
    /// LinkButton subclass is ignored.
    /// </summary>
    protected void lnkViewProduct_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int prodId = int.Parse(((LinkButton)sender).CommandArgument);
                foreach (oProduct product in xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "recId", prodId.ToString(), "", "pal_"))
                {
                    Session["product"] = product;
                    PopulateProductValues(product);
                    pnlProduct.Visible = true;
                    pnlProducts.Visible = false;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds one unit of the repeater row's product, whose recId is in CommandArgument, to the
    /// visitor's open order.
    /// </summary>
    protected void lnkAddtoCart_Click(object sender, EventArgs e)
    {
        // A fresh user with recId 0 means "not resolved yet"; nothing is written to the cart
        // unless a positive recId is obtained below.
        oUser user = new oUser();
        bool bProceed = false;
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int prodId = int.Parse(((LinkButton)sender).CommandArgument);
                foreach (oProduct prod in xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "recId", prodId.ToString(), "", "pal_"))
                {

                    if (utils.verifySession("user"))
                        user = (oUser)Session["user"];
                    else
                    {
                        //get the user who is visiting the web site
                        //a cookie is written if the user does not exist
                        if (this.Request.AnonymousID != null)
                        {
                            // The first setup row supplies the customer code that, with the
                            // anonymous cookie id, identifies an anonymous user.
                            oSetup objSetup = new oSetup();
                            foreach (oSetup objS in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_"))
                            {
                                objSetup = objS;
                                break;
                            }
                            user.cookieId = this.Request.AnonymousID;
                            user.customerCode = objSetup.code;
                            foreach (oUser sysUser in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "cookieId,customerCode", user.cookieId + "," + user.customerCode, "", "pal_", true))
                            {
                                user = sysUser;
                                Session["user"] = (oUser)sysUser;
                                break;
                            }
                        }
                        //create the anonymous user if it does not exist
                        if (user.recId == 0 && user.cookieId != string.Empty)
                        {
                            user.dateCreated = DateTime.Now;
                            user.isActive = true;
                            user.userType = ((int)pNums.UserType.ANONYMOUS).GetHashCode();
                            user.recId = xData.SaveTyped("recId", typeof(oUser), user, "pal_", true);
                        }
                    }
                    if (user.recId > 0)
                    {
                        Session["user"] = user; //assign the user to the session
                        //check to see if an outstanding order exists
                        oOrder order = new oOrder();
                        // An order with orderSent 0 counts as the open cart; only the first one
                        // returned is used.
                        foreach (oOrder existingOrder in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "userId,orderSent", (user.recId + ",0"), "", "pal_"))
                        {
                            order = existingOrder;
                            break;
                        }
                        //create a new order if one does not exist
                        if (order.recId == 0)
                        {
                            order.userId = user.recId;
                            order.recId = xData.SaveTyped("recId", typeof(oOrder), order, "pal_", false);
                        }
                        if (order.recId > 0)
                        {
                            oOrderItems orderItem = new oOrderItems();
                            // Reuses the existing line for this product so repeated clicks raise
                            // its quantity instead of adding rows.
                            foreach (oOrderItems existingOrderItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "orderId,productId", (order.recId + "," + prod.recId), "", "pal_"))
                            {
                                orderItem = existingOrderItem;
                                break;
                            }
                            // The unit price is overwritten with the product's current price on
                            // each add. An existing line with qty 2 becomes 3.
                            orderItem.unitPrice = prod.price;
                            orderItem.orderId = order.recId;
                            orderItem.productId = prod.recId;
                            orderItem.qty = (orderItem.qty + 1);
                            if (orderItem.recId > 0)
                            {
                                if (xData.UpdateTyped("recId", orderItem.recId.ToString(), typeof(oOrderItems), orderItem, "pal_", false))
                                    bProceed = true;
                            }
                            else
                            {
                                orderItem.recId = xData.SaveTyped("recId", typeof(oOrderItems), orderItem, "pal_", false);
                                if (orderItem.recId > 0)
                                    bProceed = true;
                            }
                            if (bProceed)
                            {
                                //calculate the order total and update the order
                                foreach (oOrder ord in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "recId", order.recId.ToString(), "", "pal_"))
                                {
                                    decimal total = 0;
                                    foreach (oOrderItems odItems in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "orderId", ord.recId.ToString(), "", "pal_"))
                                        total += odItems.unitPrice * odItems.qty;
                                    ord.orderTotal = total;
                                    xData.UpdateTyped("recId", order.recId.ToString(), typeof(oOrder), ord, "pal_", false);

                                }
                                //refresh the cart
                                dynamic navigation = this.Page.Master.FindControl("navigation1");
                                navigation.ReloadControl();
                            }
                        }
                    }
                    // Only the first product with that recId is processed.
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Runs the same cart steps as lnkAddtoCart_Click, but takes the product from
    /// Session["product"] as shown in the detail panel. It does nothing when no product is stored.
    /// </summary>
    protected void lnkAddItemToCart_Click(object sender, EventArgs e)
    {
        oUser user = new oUser();
        bool bProceed = false;
        try
        {
            if (utils.verifySession("product"))
            {
                oProduct prod = (oProduct)Session["product"];
                if (utils.verifySession("user"))
                    user = (oUser)Session["user"];
                else
                {
                    //get the user who is visiting the web site
                    //a cookie is written if the user does not exist
                    if (this.Request.AnonymousID != null)
                    {
                        oSetup objSetup = new oSetup();
                        foreach (oSetup objS in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_"))
                        {
                            objSetup = objS;
                            break;
                        }
                        user.customerCode = objSetup.code;
                        user.cookieId = this.Request.AnonymousID;
                        foreach (oUser sysUser in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "cookieId,customerCode", user.cookieId + "," + user.customerCode, "", "pal_", true))
                        {
                            user = sysUser;
                            break;
                        }
                        //create the anonymous user if it does not exist
                        if (user.recId == 0 && user.cookieId != string.Empty)
                        {
                            user.dateCreated = DateTime.Now;
                            user.isActive = true;
                            user.userType = ((int)pNums.UserType.ANONYMOUS).GetHashCode();
                            user.recId = xData.SaveTyped("recId", typeof(oUser), user, "pal_", true);
                        }
                    }
                }
                if (user.recId > 0)
                {
                    // An anonymous user found or created above is stored in the session here, so
                    // later adds skip the cookie lookup.
                    Session["user"] = user;
                    //check to see if an outstanding order exists
                    oOrder order = new oOrder();
                    foreach (oOrder existingOrder in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "userId,orderSent", (user.recId + ",0"), "", "pal_"))
                    {
                        order = existingOrder;
                        break;
                    }
                    //create a new order if one does not exist
                    if (order.recId == 0)
                    {
                        order.userId = user.recId;
                        order.recId = xData.SaveTyped("recId", typeof(oOrder), order, "pal_", false);
                    }
                    if (order.recId > 0)
                    {
                        oOrderItems orderItem = new oOrderItems();
                        foreach (oOrderItems existingOrderItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "orderId,productId", (order.recId + "," + prod.recId), "", "pal_"))
                        {
                            orderItem = existingOrderItem;
                            break;
                        }
                        orderItem.unitPrice = prod.price;
                        orderItem.orderId = order.recId;
                        orderItem.productId = prod.recId;
                        orderItem.qty = (orderItem.qty + 1);
                        if (orderItem.recId > 0)
                        {
                            if (xData.UpdateTyped("recId", orderItem.recId.ToString(), typeof(oOrderItems), orderItem, "pal_", false))
                                bProceed = true;
                        }
                        else
                        {
                            orderItem.recId = xData.SaveTyped("recId", typeof(oOrderItems), orderItem, "pal_", false);
                            if (orderItem.recId > 0)
                                bProceed = true;
                        }
                        if (bProceed)
                        {
                            //calculate the order total and update the order
                            foreach (oOrder ord in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "recId", order.recId.ToString(), "", "pal_"))
                            {
                                decimal total = 0;
                                foreach (oOrderItems odItems in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "orderId", ord.recId.ToString(), "", "pal_"))
                                    total += odItems.unitPrice * odItems.qty;
                                ord.orderTotal = total;
                                xData.UpdateTyped("recId", order.recId.ToString(), typeof(oOrder), ord, "pal_", false);

                            }
                            //refresh the cart
                            dynamic navigation = this.Page.Master.FindControl("navigation1");
                            navigation.ReloadControl();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkBack_Click(object sender, EventArgs e)
    {
        try
        {
            // Clearing the stored product stops Page_Load from refilling the detail panel on later
            // postbacks.
            Session["product"] = null;
            pnlProducts.Visible = true;
            pnlProduct.Visible = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Wires each bound row's two links to their handlers. The add-to-cart link is registered for
    /// asynchronous postback, so it refreshes only its UpdatePanel. The view link is registered for
    /// a full postback, so the panel switch renders the whole control.
    /// </summary>
    protected void rptProducts_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
            //resolves issue with postback controls in repeaters
            LinkButton lnk = e.Item.FindControl("lnkAddtoCart") as LinkButton;
            LinkButton lnk2 = e.Item.FindControl("lnkViewProduct") as LinkButton;
            if (lnk != null)
            {
                lnk.Click += new System.EventHandler(lnkAddtoCart_Click);
                scriptManager.RegisterAsyncPostBackControl(lnk);
            }
            if (lnk2 != null)
            {
                lnk2.Click += new System.EventHandler(lnkViewProduct_Click);
                scriptManager.RegisterPostBackControl(lnk2);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("products", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
