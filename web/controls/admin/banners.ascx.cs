/*
 * Admin user control for managing banners. A list panel shows active banners ordered by sequence,
 * and an edit panel holds the form for creating or updating one. The record being edited is
 * carried between postbacks in Session["Banner"]. When that object is present, btnSave updates a
 * record instead of creating one, so New and Cancel clear it and Edit sets it.
 * PopulatePageFormValues and SavePageFormValues copy values between an oBanner and the form. An
 * uploaded image is resized to the width and height of the chosen banner type and stored in a
 * folder named after that type.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using framework_business;
using framework_library;

public partial class controls_admin_banners : System.Web.UI.UserControl
{
    /// <summary>
    /// On the first request the lists are bound in dependency order: the banner type list must be
    /// bound before its selected value is read to show dimensions. On postbacks nothing is rebound;
    /// only a startup script is registered, which calls setLoadOptions if the page defines it as a
    /// function.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                BindBannerData();
                // BindSequence appends items without clearing the list, so it runs only on the
                // first request.
                BindSequence();
                BindBannerTypes();
                // An empty selected value means no banner types were returned, so there is no type
                // to look up.
                if (ddBannerTypes.SelectedValue != String.Empty)
                    PopulateBannerDimensions(int.Parse(ddBannerTypes.SelectedValue.ToString()));
            }
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
            }
        }
        catch (Exception ex)
        {
            // Each handler logs through HandleException and then redirects with endResponse false,
            // which lets the current request run to the end instead of aborting it.
            framework_library.exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNewBanner_Click(object sender, EventArgs e)
    {
        try
        {
            // Switching panels also hides any earlier result message.
            TogglePanels("pnlBannerPage");

            //set the default the session
            Session["BannerId"] = 0;
            //reset the session if necesary
            utils.disposeSession("Banner");
            //clear the form controls
            oBanner oBnner = new oBanner();
            // Filling the form from a new oBanner resets the fields to that object's defaults.
            // With Session["Banner"] removed, the next save takes the create branch.
            PopulatePageFormValues(ref oBnner);
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oBanner oBnner = new oBanner();
        ArrayList rs = new ArrayList();
        

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // CommandArgument carries the banner's recId from the repeater row. A non-numeric
                // value throws here and ends in the error redirect.
                int RecordId = int.Parse(((LinkButton)sender).CommandArgument);

                if (RecordId > 0)
                {
                    //store the record id
                    Session["BannerId"] = RecordId;

                    //get the record
                    rs = xData.GetTypedByCriteriaSpecific("recId", typeof(oBanner), "recId", RecordId.ToString(), "", "pal_", false);

                    // Only the first matching record is used. If none is found, the form is not
                    // refilled and Session["Banner"] is not set by this call, yet the edit panel
                    // still opens below.
                    foreach (oBanner item in rs)
                    {
                        oBnner = item;
                        PopulatePageFormValues(ref oBnner);

                        //store the record in a session
                        Session["Banner"] = oBnner;
                        break;
                    }

                    TogglePanels("pnlBannerPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // No positive-id check is made before deleting. If DeleteTyped returns false, the
                // list and the result panel are left untouched.
                int RecordId = int.Parse(((LinkButton)sender).CommandArgument);

                if (xData.DeleteTyped("recId", RecordId.ToString(), typeof(oBanner), "pal_", false))
                {
                    BindBannerData();
                    //show the result
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Banner was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            //set the default the session
            Session["BannerId"] = 0;
            //reset the session if necesary
            utils.disposeSession("Banner");

            // The list is rebound before it is shown again, so it reflects any saves made while
            // editing.
            BindBannerData();

            //back to the list
            TogglePanels("pnlBannerList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        oBanner b = new oBanner();

        try
        {
            // A Banner object in session means an existing record is being edited; otherwise the
            // form is treated as a new banner.
            if (utils.verifySession("Banner"))
            {
                //update
                b = (oBanner)Session["Banner"];
                // The session object is overwritten with form values before the update. On success
                // it is stored back and the form is refilled from it, so the form then shows
                // normalised values such as the space-free file name.
                SavePageFormValues(ref b);
                if (xData.UpdateTyped("recId", b.recId.ToString(), typeof(oBanner), b, "pal_", false))
                {
                    Session["BannerId"] = b.recId;
                    Session["Banner"] = b;

                    BindBannerData();
                    PopulatePageFormValues(ref b);
                    //show the result
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                //check if a record already exists
                if (!xData.VerifyExists("recId", typeof(oBanner), "title", txtBanner.Value, "", "pal_", false))
                {
                    // New banners are marked active because BindBannerData lists only records with
                    // isActive equal to 1.
                    b.isActive = true;
                    //create
                    SavePageFormValues(ref b);
                    // SaveTyped returns the new recId. A value of zero or less is treated as
                    // failure, and no message is shown.
                    b.recId = xData.SaveTyped("recId", typeof(oBanner), b, "pal_", false);

                    if (b.recId > 0)
                    {
                        Session["BannerId"] = b.recId;
                        Session["Banner"] = b;

                        BindBannerData();
                        PopulatePageFormValues(ref b);
                        //show the result
                        pnlResult.Visible = true;
                        lblResult.Text = "your Banner was created successfully.";
                    }
                }
                else
                {
                    //show the result
                    pnlResult.Visible = true;
                    lblResult.Text = "A Banner with this name already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            // SavePageFormValues rethrows its errors, so a failed upload or parse lands here
            // before UpdateTyped or SaveTyped runs, and nothing is written.
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    protected void ddBannerTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Checks that the type list is not empty before reading SelectedValue.
            if(ddBannerTypes.Items.Count > 0)
                PopulateBannerDimensions(int.Parse(ddBannerTypes.SelectedValue.ToString()));
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Binds the repeater to active banners only (isActive equal to 1), sorted by the sequence
    /// column.
    /// </summary>
    private void BindBannerData()
    {
        try
        {
            //execute the function
            ArrayList banners = xData.GetTypedByCriteriaSpecific("recId", typeof(oBanner), "isActive", "1", "sequence", "pal_", false);
            rptBanners.DataSource = banners;
            rptBanners.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    private void BindBannerTypes()
    {
        ArrayList bannerTypes = new ArrayList();
        try
        {
            // The dropdown shows each type's bannerType text and posts its recId.
            // SavePageFormValues parses that recId into bannerTypeId, and the dimension and folder
            // lookups use it.
            bannerTypes = xData.GetTypedCollection("recId", typeof(oBannerType), "", "pal_", false);
            //bind the banner types
            ddBannerTypes.DataSource = bannerTypes;
            ddBannerTypes.DataTextField = "bannerType";
            ddBannerTypes.DataValueField = "recId";
            ddBannerTypes.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
    /// <summary>
    /// Offers sequence values 0 through 19, with text and value equal; for example, picking 7
    /// stores sequence 7.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int i = 0; i < 20; i++)
            {
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies an oBanner into the form, treating zero or default values as unset. Sequence 0 clears
    /// the dropdown selection instead of choosing 0. A bannerTypeId of 0 leaves the current type
    /// choice as it is. A date in year 1901 or earlier leaves its text box unchanged.
    /// </summary>
    private void PopulatePageFormValues(ref oBanner _banner)
    {
        try
        {
            txtBanner.Value = _banner.title;
            txtCaption.Value = _banner.caption;
            if (_banner.path == string.Empty)
                txtBannerURL.Value = "";
            else
                txtBannerURL.Value = _banner.path;
            if (_banner.sequence > 0)
                ddSequence.SelectedValue = _banner.sequence.ToString();
            else
                ddSequence.ClearSelection();
            if (_banner.bannerTypeId > 0)
                ddBannerTypes.SelectedValue = _banner.bannerTypeId.ToString();
            chkHideTitle.Checked = _banner.hideTitle;
            chkHideCaption.Checked = _banner.hideCaption;
            //image property
            if (_banner.fileName != string.Empty)
            {
                // The label also holds state. SavePageFormValues reads it back as the file name
                // when no new file is posted, and the text Current: none marks that there is no
                // image.
                lblCurrentBanner.Text = _banner.fileName.Replace(" ", "");
                foreach (oBannerType item in xData.GetTypedByCriteriaSpecific("recId", typeof(oBannerType), "recId", _banner.bannerTypeId.ToString(), "", "pal_", false))
                {
                    imgBannerPreview.Visible = true;
                    // The preview path uses the type's bannerType text as a folder name; for
                    // example, type text header and file a.jpg give ~/upload/banner/header/a.jpg.
                    imgBannerPreview.ImageUrl = "~/upload/banner/" + item.bannerType + "/" + _banner.fileName;
                }
            }
            else
            {
                //hide the preview control
                imgBannerPreview.Visible = false;
                lblCurrentBanner.Text = "Current: none";
            }
            if (_banner.startDate.Year > 1901)
                txbStartDate.Text = _banner.startDate.ToString("dd/MM/yyyy");
            if (_banner.endDate.Year > 1901)
                txbEndDate.Text = _banner.endDate.ToString("dd/MM/yyyy");
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies form values into an oBanner and, when a file was posted, stores the image. Unlike the
    /// other helpers it rethrows after logging, so btnSave_Click stops before writing to the
    /// database.
    /// </summary>
    private void SavePageFormValues(ref oBanner _banner)
    {
        try
        {
            _banner.title = txtBanner.Value;
            _banner.sequence = int.Parse(ddSequence.SelectedValue);
            _banner.caption = txtCaption.Value;
            _banner.path = txtBannerURL.Value;
            _banner.sequence = int.Parse(ddSequence.SelectedValue);
            // Parsing the selected type throws if the type list is empty, which aborts the save.
            _banner.bannerTypeId = int.Parse(ddBannerTypes.SelectedValue.ToString());

            _banner.hideTitle = chkHideTitle.Checked;
            _banner.hideCaption = chkHideCaption.Checked;

            _banner.dateSaved = DateTime.Now;
            _banner.startDate = utils.formatStringToDate(txbStartDate.Text);
            _banner.endDate = utils.formatStringToDate(txbEndDate.Text);

            //image property
            if (fuBanner.FileContent.Length > 0)
            {
                // A posted file replaces the current one. Spaces are removed from its name, so my
                // banner.jpg becomes mybanner.jpg, and the same name is used for the saved files
                // and the stored record.
                _banner.fileName = fuBanner.FileName.Replace(" ", "");

                foreach (oBannerType item in xData.GetTypedByCriteriaSpecific("recId", typeof(oBannerType), "recId", _banner.bannerTypeId.ToString(), "", "pal_", false))
                {
                    string tempPath = Server.MapPath("upload/temp/") + _banner.fileName;
                    string uploadPath = Server.MapPath("upload/banner/" + item.bannerType + "/");
                    utils.validateFolder(Server.MapPath("upload/temp/"));
                    utils.validateFolder(uploadPath);
                    // The upload is first written whole to the temp folder. ResizeCropImagePrecise
                    // then writes a copy sized to the type's width and height into the type
                    // folder. If no type record matches, the file name on the record still changes
                    // but no image is written.
                    fuBanner.SaveAs(tempPath);
                    utils.ResizeCropImagePrecise(tempPath, uploadPath, _banner.fileName, item.width, item.height, true);
                    break;
                }
            }
            else if (lblCurrentBanner.Text != "Current: none")
                 _banner.fileName = lblCurrentBanner.Text;
        }
        catch (Exception ex)
        {
            exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            throw;
        }
    }
    /// <summary>
    /// Shows exactly one of the two panels; any other name changes neither. The result panel is
    /// hidden in every case, so callers set pnlResult only after calling this.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlBannerPage":
                pnlBannerPage.Visible = true;
                pnlBannerList.Visible = false;
                break;
            case "pnlBannerList":
                pnlBannerPage.Visible = false;
                pnlBannerList.Visible = true;
                break;
        }

        //always hide the result panel
        pnlResult.Visible = false;
    }
    /// <summary>
    /// Shows the first matching type's size; for example, width 728 and height 90 give (Width: 728
    /// by Height: 90). When no type matches, the label keeps its previous text.
    /// </summary>
    private void PopulateBannerDimensions(int bannerTypeId)
    {
        ArrayList rs = new ArrayList();
        try
        {
            //get the banner type
            foreach (oBannerType bt in xData.GetTypedByCriteriaSpecific("recId", typeof(oBannerType), "recId", bannerTypeId.ToString(), "", "pal_", false))
            {
                lblDimensions.Text = "(Width: " + bt.width + " by Height: " + bt.height + ")";
                break;
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Banners:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
}
