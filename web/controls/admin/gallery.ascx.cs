/*
 * Runs the admin screen for gallery records: a repeater lists every gallery, and a form panel
 * edits one. On the first request, Page_Load binds the list and the sequence, picture type and
 * category dropdowns, which must be filled before PopulatePageFormValues sets their selected
 * values. The edit and new buttons switch to the form. Save copies the form into an oGallery,
 * stores any uploaded image with a thumbnail under a folder named for its picture type, and then
 * updates or inserts. Session "Gallery" holds the record being edited; its presence makes save
 * update instead of insert.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

public partial class controls_admin_gallery : System.Web.UI.UserControl
{
    /* form data sources ------------------------ */
    private void BindGalleryData()
    {
        try
        {
            // Loads every gallery in sequence order. This runs on the first load and again after
            // each save, delete or cancel, so the repeater shows current data.
            ArrayList galleryList = xData.GetTypedCollection("recId", typeof(oGallery), "sequence", "pal_", false);
            rptGallerys.DataSource = galleryList;
            rptGallerys.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            // Passing false means the redirect does not end the response with a thread abort, so
            // the method returns normally after logging.
            Response.Redirect("/error", false);
        }
    }
    private void BindGalleryCategories()
    {
        ArrayList _galleryCategories = new ArrayList();

        try
        {
            // Only active categories are listed, in sequence order.
            _galleryCategories = xData.GetTypedByCriteriaSpecific("recId", typeof(oGalleryCategory), "isActive", "1", "sequence", "pal_", false);
            ddGalleryCategories.DataSource = _galleryCategories;
            ddGalleryCategories.DataTextField = "category";
            ddGalleryCategories.DataValueField = "recId";
            ddGalleryCategories.DataBind();
            // The placeholder has value "0". If no category is chosen, SavePageFormValues parses
            // it and saves catId 0.
            ddGalleryCategories.Items.Insert(0, new ListItem("Select Category", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
    private void BindPictureTypes()
    {
        ArrayList _pictureType = new ArrayList();

        try
        {
            // No placeholder is inserted, so a new gallery defaults to the first picture type
            // listed.
            _pictureType = xData.GetTypedCollection("recId", typeof(oPictureType), "", "pal_", false);
            ddGalleryTypes.DataSource = _pictureType;
            ddGalleryTypes.DataTextField = "type";
            ddGalleryTypes.DataValueField = "recId";
            ddGalleryTypes.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("Error.aspx", false);
        }
    }
    private void BindSequence()
    {
        try
        {
            // Offers sequence values 0 to 19. A stored sequence outside this range makes the
            // SelectedValue assignment in PopulatePageFormValues throw, and that method's catch
            // handles it.
            for (int i = 0; i < 20; i++)
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /* crud manipulators ------------------------ */
    private void PopulatePageFormValues(ref oGallery _gallery)
    {
        try
        {
            txtTitle.Value = _gallery.title;
            txtDescription.Value = _gallery.description;
            chkActive.Checked = _gallery.isActive;

            // A sequence of 0 clears the selection, which leaves the first item, "0", showing.
            if (_gallery.sequence > 0)
                ddSequence.SelectedValue = _gallery.sequence.ToString();
            else
                ddSequence.ClearSelection();
            // Type and category are selected only for positive ids. A zero id leaves the
            // dropdown's current selection as it is.
            if (_gallery.pictureTypeId > 0)
                ddGalleryTypes.SelectedValue = _gallery.pictureTypeId.ToString();
            if (_gallery.catId > 0)
                ddGalleryCategories.SelectedValue = _gallery.catId.ToString();
            
            if (_gallery.fileName != string.Empty)
            {
                // The label holds the stored file name with spaces removed. SavePageFormValues
                // reads it back as the file name when nothing new is uploaded, so the label
                // carries state across postbacks. "Current: none" marks that there is no file.
                lblCurrentGallery.Text = _gallery.fileName.Replace(" ", "");

                // Looks up the gallery's picture type by id, because the type's name is the folder
                // holding its thumbnail.
                foreach (oPictureType _cat in xData.GetTypedByCriteriaSpecific("recId", typeof(oPictureType), "recId", _gallery.pictureTypeId.ToString(), "", "pal_", false))
                {
                    imgGalleryPreview.Visible = true;
                    // For type "events" and file "ab12cd34e.jpg", the URL becomes
                    // "~/upload/gallery/thumb/events/ab12cd34e.jpg".
                    imgGalleryPreview.ImageUrl = "~/upload/gallery/thumb/" + _cat.type + "/" + _gallery.fileName;
                }
            }
            else
            {
                imgGalleryPreview.Visible = false;
                lblCurrentGallery.Text = "Current: none";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Writes the form values into the passed gallery before any file work, so the picture type id
    /// is already set when the upload folder is chosen.
    /// </summary>
    private void SavePageFormValues(ref oGallery _gallery)
    {
        try
        {
            _gallery.title = txtTitle.Value;
            // The parses expect numeric values, which the bind methods supply from the ids and the
            // 0 to 19 range.
            _gallery.sequence = Int32.Parse(ddSequence.SelectedValue);
            _gallery.isActive = chkActive.Checked;
            _gallery.description = txtDescription.Value;
            _gallery.pictureTypeId = int.Parse(ddGalleryTypes.SelectedValue.ToString());
            _gallery.catId = int.Parse(ddGalleryCategories.SelectedValue.ToString());
            _gallery.dateSaved = DateTime.Now;

            // save function
            if (fuGallery.FileContent.Length > 0)
            {
                string _extension = Path.GetExtension(fuGallery.FileName);
                // Both checks use only the uploaded file's name: it must have an extension, and
                // that extension must map to an image/ MIME type. The content itself is not
                // inspected.
                if (string.IsNullOrEmpty(_extension) || !MimeMapping.GetMimeMapping(fuGallery.FileName).StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("The uploaded file is not a supported image type.");

                // The stored name is a generated 9-character string from utils.RandomString plus
                // the original extension, so it does not depend on the uploaded name.
                _gallery.fileName = utils.RandomString(9, true) + _extension;


                foreach (oPictureType _type in xData.GetTypedByCriteriaSpecific("recId", typeof(oPictureType), "recId", _gallery.pictureTypeId.ToString(), "", "pal_", false))
                {
                    // utils.validateFolder is called for the image folder and the thumbnail folder
                    // of this picture type before anything is saved.
                    utils.validateFolder(Server.MapPath("upload/gallery/image/" + _type.type + "/"));
                    utils.validateFolder(Server.MapPath("upload/gallery/thumb/" + _type.type + "/"));

                    string fileImage = Server.MapPath("upload/gallery/image/" + _type.type + "/");
                    string thumbImage = Server.MapPath("upload/gallery/thumb/" + _type.type + "/");

                    // The full image is saved first, because the thumbnail is produced from that
                    // saved file at 383 by 264. The break handles only the first matching type.
                    fuGallery.SaveAs(fileImage + _gallery.fileName);
                    utils.ResizeCropImagePrecise(fileImage + _gallery.fileName, thumbImage, _gallery.fileName, 383, 264, false);
                    break;
                }
            }
            else if (lblCurrentGallery.Text != "Current: none")
                _gallery.fileName = lblCurrentGallery.Text;
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            // Rethrowing stops btnSave_Click before it updates or inserts; its own catch logs the
            // error and redirects.
            throw;
        }
    }
    /* control toggling ------------------------ */
    private void TogglePanels(string panelName)
    {
        // An unknown panel name changes neither panel, but the result panel is still hidden and
        // the script is still registered.
        switch (panelName)
        {
            case "pnlGalleryPage":
                pnlGalleryPage.Visible = true;
                pnlGalleryList.Visible = false;
                break;
            case "pnlGalleryList":
                pnlGalleryPage.Visible = false;
                pnlGalleryList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
        // Registers a startup script that calls setLoadOptions on window load, if the page defines
        // that function.
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
    }
    /* events ------------------------ */
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The list and dropdowns are bound only on the first request; postbacks do not rebind
            // them here.
            if (!Page.IsPostBack)
            {
                BindGalleryData();
                BindSequence();
                BindPictureTypes();
                BindGalleryCategories();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnNewGallery_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlGalleryPage");
            // Clearing the id and the session gallery makes the next save take the insert path.
            Session["GalleryId"] = 0;
            utils.disposeSession("Gallery");

            oGallery _page = new oGallery();
            // Populating from a new oGallery resets the form fields and hides the preview.
            PopulatePageFormValues(ref _page);
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oGallery _gallery = new oGallery();
        ArrayList _canvas = new ArrayList();

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // The repeater's link carries the gallery's recId in CommandArgument. Ids of 0 or
                // less are ignored.
                int _galleryId = Int32.Parse(((LinkButton)sender).CommandArgument);
                if (_galleryId > 0)
                {
                    Session["GalleryId"] = _galleryId;
                    _canvas = xData.GetTypedByCriteriaSpecific("recId", typeof(oGallery), "recId", _galleryId.ToString(), "", "pal_", false);

                    // Only the first matching record is used. It is stored in session so that
                    // btnSave_Click updates it.
                    foreach (oGallery _result in _canvas)
                    {
                        _gallery = _result;
                        PopulatePageFormValues(ref _gallery);
                        Session["Gallery"] = _gallery;
                        break;
                    }
                    // The form panel opens even if no record matched the id.
                    TogglePanels("pnlGalleryPage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int _galleryId = Int32.Parse(((LinkButton)sender).CommandArgument);
                // The list is rebound and a message shown only when the delete reports success.
                if (xData.DeleteTyped("recId", _galleryId.ToString(), typeof(oGallery), "pal_", false))
                {
                    BindGalleryData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Gallery was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["GalleryId"] = 0;
            utils.disposeSession("Gallery");
            BindGalleryData();
            TogglePanels("pnlGalleryList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oGallery _gallery = new oGallery();
        try
        {
            // A gallery in session means an edit, so the session object itself is modified and
            // then updated by recId.
            if (utils.verifySession("Gallery"))
            {
                _gallery = (oGallery)Session["Gallery"];
                SavePageFormValues(ref _gallery);
                if (xData.UpdateTyped("recId", _gallery.recId.ToString(), typeof(oGallery), _gallery, "pal_", false))
                {
                    Session["GalleryId"] = _gallery.recId;
                    Session["Gallery"] = _gallery;
                    BindGalleryData();
                    PopulatePageFormValues(ref _gallery);
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else if (xData.VerifyExists("recId", typeof(oGallery), "title", txtTitle.Value, "", "pal_", false) == false)
            {
                SavePageFormValues(ref _gallery);
                // SaveTyped returns the new recId, and a value above 0 is treated as success. That
                // id is put in session so a later save updates this record.
                _gallery.recId = xData.SaveTyped("recId", typeof(oGallery), _gallery, "pal_", false);
                if (_gallery.recId > 0)
                {
                    Session["GalleryId"] = _gallery.recId;
                    Session["Gallery"] = _gallery;
                    BindGalleryData();
                    PopulatePageFormValues(ref _gallery);
                    pnlResult.Visible = true;
                    lblResult.Text = "your Gallery was created successfully.";
                }
            }
            else
            {
                pnlResult.Visible = true;
                // No record is written; the form keeps what was entered.
                lblResult.Text = "A Gallery with this title already exists on the system";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Galleries:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
}
