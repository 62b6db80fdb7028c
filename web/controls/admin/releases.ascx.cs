/*
 * Admin user control for software releases. A list panel shows every release sorted by version
 * number in descending order, and an edit panel holds the version number, availability flag and
 * release notes. The record under edit is held in Session["Release"]; when it is present, Save
 * updates instead of creating. Zip files sent through the Telerik upload control are written to a
 * folder named after the typed version number. After each successful save, UploadReleaseFiles
 * reads every zip in that folder and passes its bytes to xData.SaveVersion, so the version number
 * has to be entered before uploading and stay the same until saving.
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
using System.IO;
using System.Reflection;
using System.Configuration;

public partial class controls_admin_releases : System.Web.UI.UserControl
{
    #region Page Methods

    /// <summary>
    /// On the first request only the list is bound. Each postback registers a startup script that
    /// calls setLoadOptions directly, so the hosting page's script must define that function.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                BindReleaseData();

                if (utils.verifySession("release"))
                {
                    oRelease ReleaseId = (oRelease)Session["release"];
                }
            }
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "window.onload = setLoadOptions();", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNewRelease_Click(object sender, EventArgs e)
    {
        try
        {
            // Clearing ReleaseId and Session["Release"] sends the next save down the create
            // branch, and the form is reset from a fresh oRelease.
            TogglePanels("pnlReleasePage");

            //set the default the session
            Session["ReleaseId"] = 0;
            //reset the session if necesary
            utils.disposeSession("Release");
            //clear the form controls
            oRelease r = new oRelease();
            PopulatePageFormValues(ref r);
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        oRelease r = new oRelease();
        ArrayList rs = new ArrayList();
        

        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // The repeater row's CommandArgument supplies the recId. Only the first returned
                // record fills the form and is kept in session, and the edit panel opens even when
                // no record is found.
                int RecordId = int.Parse(((LinkButton)sender).CommandArgument);

                if (RecordId > 0)
                {
                    //store the record id
                    Session["ReleaseId"] = RecordId;

                    //get the record
                    rs = xData.GetTypedByCriteriaSpecific("recId", typeof(oRelease), "recId", RecordId.ToString(), "", "pal_", true);

                    foreach (oRelease item in rs)
                    {
                        r = item;
                        PopulatePageFormValues(ref r);

                        //store the record in a session
                        Session["Release"] = r;
                        break;
                    }

                    TogglePanels("pnlReleasePage");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int RecordId = int.Parse(((LinkButton)sender).CommandArgument);

                // The list is rebound only when DeleteTyped reports success; on false the page
                // shows no message.
                if (xData.DeleteTyped("recId", RecordId.ToString(), typeof(oRelease), "pal_", true))
                {
                    BindReleaseData();
                    
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Release was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            //set the default the session
            Session["ReleaseId"] = 0;
            //reset the session if necesary
            utils.disposeSession("Release");

            // The session is cleared before the list is rebound, so a later save creates a new
            // record rather than updating the old one.
            BindReleaseData();

            //back to the list
            TogglePanels("pnlReleaseList");
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        oRelease r = new oRelease();

        try
        {
            // A Release object in session means an existing release is being edited.
            if (utils.verifySession("Release"))
            {
                //update
                r = (oRelease)Session["Release"];
                SavePageFormValues(ref r);

                if (xData.UpdateTyped("recId", r.recId.ToString(), typeof(oRelease), r, "pal_", true))
                {
                    Session["ReleaseId"] = r.recId;
                    Session["Release"] = r;


                    // Files are sent only after the record update succeeds. UploadReleaseFiles
                    // reads the version number from the text box, which SavePageFormValues has
                    // just copied into the record, so both refer to the same version.
                    UploadReleaseFiles();
                    
                    // Unlike the create branch, the form is not refilled here; it already shows
                    // the values that were saved.
                    BindReleaseData();
                    //show the result
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                //check if a record already exists
                if (!xData.VerifyExists("recId", typeof(oRelease), "versionNo", txtVersionNo.Value, "", "pal_", false))
                {
                    //create
                    SavePageFormValues(ref r);

                    // Creation stamps both the save date and the version date with the current
                    // time. The duplicate check above compares only versionNo.
                    r.dateSaved = DateTime.Now;
                    r.versionDate = DateTime.Now;
                    // SaveTyped returns the new recId. Zero or less counts as failure: the file
                    // upload is skipped and no message is shown.
                    r.recId = xData.SaveTyped("recId", typeof(oRelease), r, "pal_", true);

                    if (r.recId > 0)
                    {
                        Session["ReleaseId"] = r.recId;
                        Session["Release"] = r;


                        UploadReleaseFiles();
                    
                        BindReleaseData();
                        PopulatePageFormValues(ref r);
                        //show the result
                        pnlResult.Visible = true;
                        lblResult.Text = "the Release was created successfully.";
                    }
                }
                else
                {
                    //show the result
                    pnlResult.Visible = true;
                    lblResult.Text = "A release with this version number already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Custom Methods
    /// <summary>
    /// Binds every release, with no filter, sorted by the versionNo column in descending order.
    /// </summary>
    private void BindReleaseData()
    {
        try
        {
            //execute the function
            ArrayList Releases = xData.GetTypedByCriteriaSpecific("recId", typeof(oRelease), "", "", "versionNo DESC", "pal_", false);
            rptReleases.DataSource = Releases;
            rptReleases.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Only availability, notes and version number are shown. The dates are set in code and are not
    /// edited on the form.
    /// </summary>
    private void PopulatePageFormValues(ref oRelease _Release)
    {
        try
        {
            chkAvailable.Checked = _Release.isAvailable;
            edReleaseNotes.Content = _Release.ReleaseNotes;
            txtVersionNo.Value = _Release.versionNo;
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    private void SavePageFormValues(ref oRelease _Release)
    {
        try
        {
            _Release.isAvailable = chkAvailable.Checked;
            // Root-relative image and file links in the editor content are made absolute with the
            // WebAddy app setting; for example, src="/upload/image/a.png" becomes
            // src="{WebAddy}/upload/image/a.png".
            _Release.ReleaseNotes = edReleaseNotes.Content.Replace("src=\"/upload/image/", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/upload/image/").Replace("href=\"/upload/file/", "href=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/upload/file/"); ;
            _Release.versionNo = txtVersionNo.Value;
            _Release.dateUpdated = DateTime.Now;
        }
        catch (Exception ex)
        {
            // Errors here are logged and a redirect is queued without rethrowing, so btnSave_Click
            // carries on with whatever fields were already copied.
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlReleasePage":
                pnlReleasePage.Visible = true;
                pnlReleaseList.Visible = false;
                break;
            case "pnlReleaseList":
                pnlReleasePage.Visible = false;
                pnlReleaseList.Visible = true;
                break;
        }

        //always hide the result panel
        pnlResult.Visible = false;
    }
    #endregion

    #region File Methods

    /// <summary>
    /// Returns true if SaveVersion accepted at least one zip; a missing folder, or one with no zip
    /// files, gives false. The folder name is built from the version number with Path.GetFileName
    /// and Trim('.'); for example, ../2.1 becomes 2.1. This keeps the folder under ~/upload/release
    /// and matches the folder used by the upload handler.
    /// </summary>
    private bool UploadReleaseFiles()
    {
        bool success = false;
        byte[] fileData = null;
        try
        {
            DirectoryInfo dir = new DirectoryInfo(Server.MapPath("~/upload/release/" + Path.GetFileName(txtVersionNo.Value).Trim('.') + "/"));
            if (dir.Exists)
            {

                foreach (FileInfo fi in dir.GetFiles("*.zip"))
                {
                    // Each zip is read fully into memory, then passed with the version number and
                    // file name to SaveVersion.
                    Stream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read);
                    fileData = new byte[fs.Length];
                    fs.Read(fileData, 0, fileData.Length);
                    fs.Close();

                    if (xData.SaveVersion(fileData, txtVersionNo.Value, fi.Name))
                        success = true;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
        finally
        {
            fileData = null;
        }
        return success;
    }

    #endregion File Methods

    /// <summary>
    /// Saves each uploaded file into the version folder, creating the folder through
    /// utils.validateFolder. Nothing is saved until a version number has been typed.
    /// Path.GetFileName drops any client-side path from the file name.
    /// </summary>
    protected void radReleaseFileUpload_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        try
        {
            if (txtVersionNo.Value != string.Empty)
            {
                String destinationDirectory = Server.MapPath("~/upload/release/" + Path.GetFileName(txtVersionNo.Value).Trim('.') + "/");
                Boolean isReady = utils.validateFolder(destinationDirectory);

                //if file exists, delete it, because we want to replace it now
                if (File.Exists(destinationDirectory + Path.GetFileName(e.File.FileName)))
                {
                    // An existing file with the same name is deleted first, so uploading again
                    // replaces it; SaveAs is also called with overwrite set.
                    File.Delete(destinationDirectory + Path.GetFileName(e.File.FileName));
                }

                e.File.SaveAs(destinationDirectory + Path.GetFileName(e.File.FileName), true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Releases:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["release"]);
            Response.Redirect("/error", false);
        }
    }
}
