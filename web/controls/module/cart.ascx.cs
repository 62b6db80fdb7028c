/*
 * Shows the current visitor's cart, keeps its total in step with its item rows, and emails a quote
 * request for it. Page_Load first makes sure the session holds a user, found by anonymous ID and
 * setup code or newly created. On first load it finds or creates that user's unsent order,
 * refreshes it and prefills the contact form. The quantity and remove handlers change one item row
 * and then call RefreshOrder, which recomputes the total, puts the order in Session["order"] and
 * rebinds the repeater through BindProducts. Submit saves the contact fields, emails the item
 * table to the admin and then to the customer, and marks the order sent; every method logs
 * exceptions through exception.HandleException and redirects to /error without ending the
 * response.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Collections;
using framework_library;
using framework_business;
using System.Text;

public partial class controls_module_cart : System.Web.UI.UserControl
{

    /// <summary>
    /// Looks up the order by recId, so the loop body runs once per match and not at all when
    /// nothing matches. An unsent order gets its total recomputed, saved and shown, and is then
    /// rebound. A sent order is shown as an empty cart.
    /// </summary>
    private void RefreshOrder(int orderId)
    {
        try
        {
            foreach (oOrder order in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "recId", orderId.ToString(), "", "pal_", false))
            {
                if (!order.orderSent)
                {
                    decimal total = 0;
                    foreach (oOrderItems item in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "orderId", orderId.ToString(), "", "pal_", false))
                    {
                        // The total is the sum of unitPrice times qty over the order's item rows,
                        // so items 2 x 10.50 and 1 x 4.00 give 25.00, which is then stored on the
                        // order.
                        total += item.unitPrice * item.qty;
                    }
                    order.orderTotal = total;
                    xData.UpdateTyped("recId", order.recId.ToString(), typeof(oOrder), order, "pal_", false);

                    lblTotal.Text = utils.returnFormattedDecimal(Convert.ToString(total), false);
                    // This must come before BindProducts, because BindProducts reads the order
                    // back from this session key.
                    Session["order"] = order;
                    BindProducts();
                }
                else
                {
                    // Once an order is sent, it no longer belongs in the cart, so the repeater is
                    // cleared and the total reset.
                    rptOrder.DataSource = null;
                    rptOrder.DataBind();
                    lblTotal.Text = "0.00";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the repeater with the product rows of the order held in Session["order"]. When
    /// utils.verifySession reports no order there, the repeater is left as it was.
    /// </summary>
    private void BindProducts()
    {
        try
        {
            if (utils.verifySession("order"))
            {
                oOrder order = (oOrder)Session["order"];

                rptOrder.DataSource = xData.FetchProductOrderItems(order.recId, false);
                rptOrder.DataBind();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the stored contact details into the form so a returning visitor need not retype them.
    /// </summary>
    private void PopulateUserValues(ref oUser _user)
    {
        try
        {
            txbCartEmail.Text = _user.email;
            txbCartLastName.Text = _user.surname;
            txbCartName.Text = _user.name;
            txbCartTelephone.Text = _user.tel;
            // Any cookieId other than the empty string counts as "remember me" having been chosen
            // earlier.
            if (_user.cookieId != string.Empty)
                chkCartRememberMe.Checked = true;
            // This mirrors chkTerms_CheckedChanged, so a user who has already accepted the terms
            // can submit straight away.
            if (_user.isTermsAccepted)
            {
                chkTerms.Checked = true;
                btnSubmit.Enabled = true;
                btnSubmit.CssClass = "btn btn-success";
                
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Writes the form fields onto the passed user object only; the caller has to persist it, as
    /// btnSubmit_Click does with UpdateTyped.
    /// </summary>
    private void SaveUserValues(ref oUser _user)
    {
        try
        {
            _user.email = txbCartEmail.Text;
            _user.surname = txbCartLastName.Text;
            _user.name = txbCartName.Text;
            _user.tel = txbCartTelephone.Text;
            // cookieId is only ever set here, never cleared, so unticking the box leaves a
            // previously stored cookieId in place.
            if (chkCartRememberMe.Checked)
                _user.cookieId = Request.AnonymousID;
            _user.isTermsAccepted = chkTerms.Checked;
            
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    #region events
    
    /// <summary>
    /// Every request makes sure a session user exists. Only the first, non-postback load sets up
    /// the order and the form.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        oUser _user = new oUser();

        try
        {
            // Rebuilds the session user from the anonymous ID when the session has none, for
            // example after the session expires.
            if (!utils.verifySession("user") && Request.AnonymousID != null)
            {
                oSetup setup = new oSetup();
                // Only the first setup record is used. If there is none, the empty oSetup created
                // above supplies the code.
                foreach (oSetup set in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
                {
                    setup = set;
                    break;
                }

                string cookieid = Request.AnonymousID;

                // The field list and the value list are both comma-joined and paired by position,
                // so cookieId "abc" with code "X1" is searched as "abc,X1".
                foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "cookieId,customerCode", cookieid + "," + setup.code, "", "pal_", true))
                {
                    _user = user;
                    break;
                }
                // A recId of 0 means no stored user matched, so a new one is saved and given the
                // id that SaveTyped returns.
                if (_user.recId == 0)
                {
                    _user.cookieId = cookieid;
                    _user.dateCreated = DateTime.Now;
                    _user.customerCode = setup.code;
                    _user.recId = xData.SaveTyped("recId", typeof(oUser), _user, "pal_", true);
                }
                Session["user"] = _user;
            }

            if (!Page.IsPostBack)
            {
                // Remembers where the visitor came from so btnContinue_Click can send them back.
                // The cart's own URL is skipped so that reloading the cart does not overwrite it.
                if (Request.UrlReferrer != null && Request.UrlReferrer.AbsoluteUri != Request.Url.AbsoluteUri)
                    Session["page"] = Request.UrlReferrer;

                if (Request.UrlReferrer != null && Request.UrlReferrer.AbsoluteUri != Request.Url.AbsoluteUri)
                    Session["page"] = Request.UrlReferrer;

                if (utils.verifySession("user"))
                {
                    _user = (oUser)Session["user"];

                    // Only a persisted user can own an order row.
                    if (_user.recId > 0)
                    {
                        oOrder _order = new oOrder();

                        // Passing orderSent as 0 restricts the search to this user's open order,
                        // and the first match is taken.
                        foreach (oOrder order in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "userId,orderSent", _user.recId + ",0", "", "pal_", false))
                        {
                            _order = order;
                            break;
                        }
                        // When no open order exists, one is created so the cart always has an
                        // order to show.
                        if (_order.recId == 0)
                        {
                            _order.userId = _user.recId;
                            _order.recId = xData.SaveTyped("recId", typeof(oOrder), _order, "pal_", false);
                        }

                        // When the save returned 0, no refresh is attempted and the repeater stays
                        // unbound.
                        if (_order.recId > 0)
                            RefreshOrder(_order.recId);

                        PopulateUserValues(ref _user);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// CommandArgument carries the order item's recId. It also identifies the repeater row whose
    /// txbQty holds the new quantity.
    /// </summary>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        int qty = 1;
        TextBox tb = new TextBox();
        oOrderItems _item = new oOrderItems();
        try
        {
            int _id = int.Parse(((Button)sender).CommandArgument);
            if (_id > 0)
            {
                foreach (RepeaterItem item in rptOrder.Items)
                {
                    Button btn = (Button)item.FindControl("btnUpdate");
                    if (_id == int.Parse(btn.CommandArgument))
                    {
                        tb = (TextBox)item.FindControl("txbQty");
                        // A non-integer entry makes TryParse set qty to 0, so the starting value
                        // of 1 survives only when no row matches.
                        int.TryParse(tb.Text, out qty);

                        break;
                    }
                }
                // Reloads the item from storage so that only its qty changes and the other stored
                // fields are kept.
                foreach (oOrderItems item in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "recId", _id.ToString(), "", "pal_", false))
                {
                    _item = item;
                    break;
                }

                _item.qty = qty;

                // The total and the partial-update panel are refreshed only when the update
                // succeeded.
                if (xData.UpdateTyped("recId", _item.recId.ToString(), typeof(oOrderItems), _item, "pal_", false))
                {
                    RefreshOrder(_item.orderId);
                    upCart.Update();
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
        
    }
    /// <summary>
    /// Deletes the item named by the link's CommandArgument, recomputes the order, then redirects
    /// to /my-cart. The link is registered for a full postback, so the whole page reloads.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        oOrderItems _item = new oOrderItems();

        try
        {
            int _id = int.Parse(((LinkButton)sender).CommandArgument);
            if (_id > 0)
            {
                foreach (oOrderItems item in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrderItems), "recId", _id.ToString(), "", "pal_", false))
                {
                    _item = item;
                    break;
                }

                // The item is fetched first so its orderId is still known for the refresh after
                // the row is gone.
                if (xData.DeleteTyped("recId", _item.recId.ToString(), typeof(oOrderItems), "pal_", false))
                {
                    RefreshOrder(_item.orderId);
                    upCart.Update();
                    Response.Redirect("/my-cart", false);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    

    /// <summary>
    /// Returns to the page stored in Session["page"], which is a Uri whose ToString gives the URL,
    /// or to /home when none is stored.
    /// </summary>
    protected void btnContinue_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("page"))
                Response.Redirect(Session["page"].ToString(), false);
            else
                Response.Redirect("/home", false);
        }
        catch (Exception ex)
        {
             exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
             Response.Redirect("/error", false);
        }
        
    }

    /// <summary>
    /// Runs for each bound row. The update button goes through an async postback, so only the
    /// update panel refreshes, while the remove link forces a full postback to match its redirect.
    /// </summary>
    protected void rptOrder_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            ScriptManager scriptMgr = ScriptManager.GetCurrent(Page);
            Repeater rpt = (Repeater)sender;
            RepeaterItem item = e.Item;

            Button lnkUpdate = e.Item.FindControl("lnkUpdate") as Button;
            LinkButton lnkRemove = e.Item.FindControl("lnkRemove") as LinkButton;
            if (lnkUpdate != null)
            {
                // The handler is attached here as well as through the button's CommandArgument, so
                // clicks on lnkUpdate reach btnUpdate_Click, which casts the sender to Button.
                lnkUpdate.Click += new EventHandler(this.btnUpdate_Click);
                scriptMgr.RegisterAsyncPostBackControl(lnkUpdate);
            }
            if (lnkRemove != null)
            {
                lnkRemove.Click += new EventHandler(this.lnkRemove_Click);
                scriptMgr.RegisterPostBackControl(lnkRemove);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Sends the quote request. It needs a session user, a successful user save and at least one
    /// item, and the order is marked sent only after the admin email succeeds.
    /// </summary>
    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        oUser _user = new oUser();
        StringBuilder order = new StringBuilder();
        bool saveUser = false;

        try
        {
            if (utils.verifySession("user"))
            {
                _user = (oUser)Session["user"];
                SaveUserValues(ref _user);

                if (xData.UpdateTyped("recId", _user.recId.ToString(), typeof(oUser), _user, "pal_", true))
                {
                    string code = string.Empty;

                    // Takes the first active setup's code for the reference and the subject, and
                    // the code stays empty when none is active.
                    foreach (oSetup item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "isActive", "1","", "pal_", false))
                    {
                        code = item.code;
                        break;
                    }

                    oOrder _order = new oOrder();

                    foreach (oOrder item in xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "userId,orderSent", _user.recId + ",0", "", "pal_", false))
                    {
                        _order = item;
                        break;
                    }

                    // The reference is code:date.userId.n, where n is the number of this user's
                    // orders plus one. Code "AB", user 7 and two existing orders give
                    // "AB:<yyyy-MM-dd>.7.3". It is stored only by the update at the end.
                    _order.orderRef = code + ":" + DateTime.Now.ToString("yyyy-MM-dd") + "." + _user.recId.ToString() + "." + (xData.GetTypedByCriteriaSpecific("recId", typeof(oOrder), "userId", _user.recId.ToString(), "", "pal_", false).Count + 1).ToString();

                    ArrayList items = xData.FetchProductOrderItems(_order.recId, false);

                    // An empty cart gets a message instead of any email.
                    if (items.Count > 0)
                    {
                        order.Append("<table cellpadding=\"5\" cellspacing=\"0\" border=\"0\" width=\"100%\">");
                        order.Append("<thead><tr>");
                        order.Append("<th></th>");
                        order.Append("<th>Name</th>");
                        order.Append("<th>Price</th>");
                        order.Append("<th>Qty</th>");
                        order.Append("<th>Total</th>");
                        order.Append("</tr></thead>");

                        foreach (oProductOrder item in items)
                        {
                            order.Append("<tr>");
                            // The {WebAddress} placeholder in the image source is replaced later
                            // by the same pass that handles the template.
                            order.Append("<td><img src='{WebAddress}/upload/products/thumb/" + item.fileName + "' width=\"100\" height=\"69\" /></td>");
                            order.Append("<td>" + item.name + "</td>");
                            order.Append("<td>" + item.priceDisplay + "</td>");
                            order.Append("<td>" + item.qty + "</td>");
                            order.Append("<td>" + item.totalDisplay + "</td>");
                            order.Append("</tr>");
                        }
                        order.Append("</table>");

                        oEmail email = new oEmail();
                        string data = string.Empty;
                        string subject = string.Empty;

                        // Uses the first admin-defined template whose name contains "quote" in any
                        // letter case.
                        foreach (oTemplate item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", pNums.TemplateType.AdminDefined.GetHashCode().ToString(), "", "pal_", false))
                        {
                            if (item.templateName.ToLower().Contains("quote"))
                            {
                                data = item.templateContent;
                                subject = item.templateName;
                                break;
                            }
                        }

                        // Fills the template's field codes from the user first and then from the
                        // order, before the item table is inserted.
                        utils.MergeHTMData(ref data, utils.BuildFieldCodeList((object)_user, false));
                        utils.MergeHTMData(ref data, utils.BuildFieldCodeList((object)_order, false));

                        data = data.Replace("{orderItems}", order.ToString());

                        // Makes relative image and upload paths absolute with the WebAddy setting,
                        // so pictures load inside an email client.
                        data = data.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
                        data = data.Replace("src=\"/upload", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/upload");
                        data = data.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

                        email = new oEmail();
                        email.fromAddress = ConfigurationManager.AppSettings["from"];
                        email.bccAddress = ConfigurationManager.AppSettings["bcc"];
                        email.toAddress = ConfigurationManager.AppSettings["admin"];
                        email.Subject = code + "- Quote Request [" + _order.orderRef + "]";
                        email.Body = data;

                        // The customer copy is only prepared after the admin email succeeds, and a
                        // failure shows a message instead.
                        if (communication.SendAnEmail(email))
                        {
                            email = new oEmail();
                            data = string.Empty;
                            subject = string.Empty;

                            // The customer copy uses a default-contact template chosen by the same
                            // "quote" name test.
                            foreach (oTemplate item in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", pNums.TemplateType.DefaultContact.GetHashCode().ToString(), "", "pal_", false))
                            {
                                if (item.templateName.ToLower().Contains("quote"))
                                {
                                    data = item.templateContent;
                                    subject = item.templateName;
                                    break;
                                }
                            }

                            utils.MergeHTMData(ref data, utils.BuildFieldCodeList((object)_user, false));
                            utils.MergeHTMData(ref data, utils.BuildFieldCodeList((object)_order, false));

                            data = data.Replace("{orderItems}", order.ToString());

                            data = data.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
                            data = data.Replace("src=\"/upload", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/upload");
                            data = data.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

                            email.fromAddress = ConfigurationManager.AppSettings["from"];
                            email.bccAddress = ConfigurationManager.AppSettings["bcc"];
                            email.toAddress = _user.email;
                            email.Subject = code + "- Quote Request [" + _order.orderRef + "]";
                            email.Body = data;

                            // The result of this send is not checked, so the order is marked sent
                            // even if the customer email fails.
                            communication.SendAnEmail(email);

                            _order.orderSent = true;
                            _order.dateSent = DateTime.Now;

                            // Once the order is saved as sent, RefreshOrder shows the cart as
                            // empty, and the result panel is displayed.
                            if (xData.UpdateTyped("recId", _order.recId.ToString(), typeof(oOrder), _order, "pal_", false))
                            {
                                RefreshOrder(_order.recId);
                                upCart.Update();
                                pnlResultOrder.Visible = true;
                                upCart.Update();
                            }
                        }
                        else
                        {
                            lblCartResult.Visible = true;
                            lblCartResult.Text = "Quote Request failed to email.";
                        }
                    }
                    else
                    {
                        lblCartResult.Visible = true;
                        lblCartResult.Text = "You need items in your cart to request a quote.";
                    }
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Enables submit only while the terms box is ticked, using the same styles as
    /// PopulateUserValues.
    /// </summary>
    protected void chkTerms_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            if (chkTerms.Checked)
            {
                btnSubmit.Enabled = true;
                btnSubmit.CssClass = "btn btn-success";
            }
            else
            {
                btnSubmit.Enabled = false;
                btnSubmit.CssClass = "btn";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("cart:", MethodInfo.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    #endregion
}
