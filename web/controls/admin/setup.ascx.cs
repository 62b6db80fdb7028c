/*
 * Runs the system setup page for a signed-in admin. It shows the first setup record with its
 * licence and version details, saves contact changes to that record and to the matching active
 * customer records, and applies upgrades. An upgrade validates the licence, then for each customer
 * with the setup's code that is active, downloads the chosen release's scripts.zip and runs its
 * SQL files. Only if every script succeeds does it extract files.zip over the site root and record
 * the new version; a failing script is mailed to support instead. The setup object is loaded into
 * Session["Setup"] on the first request, and the save and upgrade handlers read it back from
 * there.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.IO;
using System.Reflection;
using System.Collections;
using framework_library;
using framework_business;
using ICSharpCode.SharpZipLib.Zip;


public partial class controls_admin_setup : System.Web.UI.UserControl
{
    #region Initialise Page

    
    /// <summary>
    /// Without an admin in session, the request is redirected to /admin and nothing else runs.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
			if (utils.verifySession("admin"))
			{
				oUser _user = (oUser)Session["admin"];

				if (!Page.IsPostBack)
				{
                    // Versions are bound before the form is populated, because
                    // PopulatePageFormValues selects the newest one in the drop-down.
                    BindVersions();

					oSetup _Setup = new oSetup();

					// Only the first setup record is used. With none, the defaults of a new oSetup
					// are shown and stored.
					foreach (oSetup setup in xData.GetTypedCollection("recId", typeof(oSetup), String.Empty, "pal_", false))
					{
						_Setup = setup;
						break;
					}

                    PopulatePageFormValues(ref _Setup);
					Session["Setup"] = _Setup;

					// The customer and release links appear only when three things hold: the setup
					// code is "EVOL-1", the user has isSetup, and the licence returned for the key
					// reports that same customer code. In the "EVOL-1" case the get-version button
					// is also disabled, whatever the licence says.
					if (_Setup.code == "EVOL-1" && _user.isSetup)
					{
						oLicence licence = licenceHandler.GetLicence(_Setup.licenceKey);

						if (licence.customerCode == _Setup.code)
						{
							btnCustomers.Visible = true;
							lnkReleases.Visible = true;
						}
						else
						{
							btnCustomers.Visible = false;
							lnkReleases.Visible = false;
						}

						btnGetVersion.Enabled = false;
						btnGetVersion.CssClass = "btn btn-default";
					}
					
                    else
					{
						btnCustomers.Visible = false;
						lnkReleases.Visible = false;
					}
				}
				else
				{
					// On postbacks only, setLoadOptions is run through a startup script.
					ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "window.onload = setLoadOptions();", true);
				}
			}
			else
			{
				Response.Redirect("/admin", false);
			}

        }

        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists available releases in descending versionNo order, using the version number as both
    /// text and value.
    /// </summary>
    private void BindVersions()
    {
        try
        {
            ArrayList arList = xData.GetTypedByCriteriaSpecific("recId", typeof(oRelease), "isAvailable", "1", "versionNo DESC", "pal_", true);
            ddVersions.DataSource = arList;
            ddVersions.DataTextField = "versionNo";
            ddVersions.DataValueField = "versionNo";
            ddVersions.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    #endregion


    #region Populate Form Fields

    private void PopulatePageFormValues(ref oSetup _Setup)
    {
        try
        {
            txtCustomer.Value = _Setup.customer;
            txtName.Value = _Setup.name;
            txtSurname.Value = _Setup.surname;
            txtTel.Value = _Setup.tel;
            txtEmail.Value = _Setup.email;
            // Dates are formatted as yyyy-MM-dd for the text inputs.
            txtLicensedDate.Value = _Setup.licenceDate.ToString("yyyy-MM-dd");

            txtVersion.Value = _Setup.versionNo;
            txtversionDate.Value = _Setup.versionDate.ToString("yyyy-MM-dd");

            // Repeats BindVersions' query. Its first row, the top versionNo, fills the
            // latest-version field and becomes the selected upgrade target.
            ArrayList arVersions = xData.GetTypedByCriteriaSpecific("recId", typeof(oRelease), "isAvailable", "1", "versionNo DESC", "pal_", true);
            foreach (oRelease rel in arVersions)
            {
                txtLatestVersion.Value = rel.versionNo.ToString();
                ddVersions.SelectedValue = rel.versionNo.ToString();
                break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only the contact fields are taken from the form. Customer, licence and version values keep
    /// what was loaded, and dateUpdated is stamped with the server's local time.
    /// </summary>
    private void SavePageFormValues(ref oSetup _Setup)
    {
        try
        {
            _Setup.name = txtName.Value;
            _Setup.surname = txtSurname.Value;
            _Setup.email = txtEmail.Value;
            _Setup.tel = txtTel.Value;
            _Setup.dateUpdated = DateTime.Now;
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    
    #region Control Events



    protected void btnCustomers_Click(object sender, EventArgs e)
    {
        try
        {
            // Redirect with false lets the page finish its lifecycle instead of ending the
            // response here.
            Response.Redirect("/Admin_Customers.aspx", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }


    protected void lnkReleases_Click(object sender, EventArgs e)
    {
        try
        {
            Response.Redirect("/Admin_Releases.aspx", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves contact details to the session setup record. After a successful update, it copies them
    /// onto each active customer record with the same code and licence key.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oSetup _Setup = new oSetup();

        try
        {
            if (utils.verifySession("Setup"))
            {
                _Setup = (oSetup)Session["Setup"];
                SavePageFormValues(ref _Setup);

                if (xData.UpdateTyped("recId", _Setup.recId.ToString(), typeof(oSetup), _Setup, "pal_", false))
                {
                    Session["Setup"] = _Setup;

                    // Criteria are parallel comma-separated strings, so code ABC with key K sends
                    // the values "ABC,K,1".
                    ArrayList arCustomers = xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "code,licenceKey,isActive", _Setup.code + "," + _Setup.licenceKey + ",1", "code", "pal_", true);
                    foreach (oCustomer cus in arCustomers)
                    {
                        cus.name = _Setup.name;
                        cus.surname = _Setup.surname;
                        cus.email = _Setup.email;
                        cus.tel = _Setup.tel;
                        cus.dateUpdated = DateTime.Now;

                        // The result of each customer update is not checked, so the success
                        // message depends only on the setup update.
                        xData.UpdateTyped("recId", cus.recId.ToString(), typeof(oCustomer), cus, "pal_", true);
                    }

                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }

    protected void btnGetVersion_Click(object sender, EventArgs e)
    {
        try
        {
            // lets download and update the system

            if (utils.verifySession("Setup"))
            {
                oSetup _setup = (oSetup)Session["Setup"];

                // An invalid licence only shows a message; nothing is downloaded.
                if (licenceHandler.ValidateLicence(_setup.customer, _setup.licenceKey, _setup.licenceDate, _setup.code).successful)
                {
                    // The upgrade runs once for each customer record with the setup's code, so
                    // every active match repeats the download and the scripts.
                    foreach (oCustomer customer in xData.GetTypedByCriteriaSpecific("recId", typeof(oCustomer), "code", _setup.code, "customer", "pal_", true))
                    {
                        if (customer.isActive)
                        {
                            Stream fsLocal = new MemoryStream();
                            string strNewVersion = ddVersions.SelectedValue;

                            // Files for a version are kept under ~/release/<version>/; for
                            // example, version 2.1 goes to release/2.1/.
                            utils.validateFolder(Server.MapPath("~/release/" + strNewVersion + "/"));
                            string downloadPath = Server.MapPath("~/release/" + strNewVersion + "/");
                            
                            #region download scripts

                            // The scripts archive arrives as bytes, is written to disk, and is
                            // extracted into the same folder.
                            byte[] fileContent = xData.GetVersion(_setup.code, _setup.licenceKey, strNewVersion, "scripts.zip");

                            fsLocal = new FileStream(downloadPath + "scripts.zip", FileMode.Create, FileAccess.Write);
                            fsLocal.Write(fileContent, 0, fileContent.Length);
                            fsLocal.Close();

                            FastZip zip = new FastZip();
                            zip.ExtractZip(downloadPath + "scripts.zip", downloadPath, string.Empty);
                            DirectoryInfo dir = new DirectoryInfo(downloadPath);

                            bool isSuccessful = true;
                            oEmail mapError = new oEmail();

                            // Each .sql file is run after removing lines that hold only GO, a
                            // batch separator understood by SQL client tools rather than by the
                            // server. The first failing script stops the loop and is attached to
                            // the error mail. Scripts that ran are deleted, so the failed one and
                            // any not yet run stay in the folder.
                            foreach (var fileUp in dir.GetFiles("*.sql"))
                            {
                                string strScript = utils.ConvertHTMLFiletoString(fileUp.FullName);
                                if (!xData.RunCustomQuery(System.Text.RegularExpressions.Regex.Replace(strScript, @"^\s*GO\s*$", "", System.Text.RegularExpressions.RegexOptions.Multiline), false))
                                {
                                    isSuccessful = false;
                                    mapError.Attachments.Add(fileUp.FullName);
                                    break;
                                }
                                fileUp.Delete();
                            }
                            #endregion

                            // Site files are laid down only when every script has run.
                            if (isSuccessful)
                            {
                                #region download files
                                fileContent = xData.GetVersion(_setup.code, _setup.licenceKey, strNewVersion, "files.zip");

                                fsLocal = new FileStream(downloadPath + "files.zip", FileMode.Create, FileAccess.Write);
                                fsLocal.Write(fileContent, 0, fileContent.Length);
                                fsLocal.Close();

                                // files.zip is extracted over the application root, replacing site
                                // files with those from the release.
                                zip.ExtractZip(downloadPath + "files.zip", Server.MapPath("~"), string.Empty);
                                #endregion

                                // The setup and the customer record both get the new version and
                                // the same timestamp. The success message needs both updates to
                                // succeed.
                                _setup.versionNo = strNewVersion;
                                _setup.versionDate = DateTime.Now;

                                customer.versionDate = _setup.versionDate;
                                customer.versionNo = _setup.versionNo;

                                if (xData.UpdateTyped("recId", _setup.recId.ToString(), typeof(oSetup), _setup, "pal_", false))
                                {
                                    if (xData.UpdateTyped("recId", customer.recId.ToString(), typeof(oCustomer), customer, "pal_", true))
                                    {
                                        pnlResult.Visible = true;
                                        lblResult.Text = "The upgrade was applied successfully.";
                                    }
                                }

                            }
                            else
                            {
                                // The failure mail is built from an HTML template merged with the
                                // setup's field codes. Relative image paths and the {WebAddress}
                                // token are rewritten with the WebAddy setting so they resolve
                                // outside the site.
                                string strHTML = utils.ConvertHTMLFiletoString(Server.MapPath("~/templates/internal/UpgradeFailed.html"));
                                utils.MergeHTMData(ref strHTML, utils.BuildFieldCodeList(_setup, false));
                                strHTML = strHTML.Replace("src=\"/images", "src=\"" + ConfigurationManager.AppSettings["WebAddy"] + "/images");
                                strHTML = strHTML.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

                                mapError.Subject = "Upgrade Failed - Script Error " + ConfigurationManager.AppSettings["website"];
                                mapError.toAddress = ConfigurationManager.AppSettings["support"];
                                mapError.fromAddress = ConfigurationManager.AppSettings["from"];
                                mapError.Body = strHTML;

                                // Support is sent the mail, and the user sees only a general
                                // message.
                                communication.SendAnEmail(mapError);

                                pnlResult.Visible = true;
                                lblResult.Text = "The upgrade was not successful, our team have been notified of this, we will be in touch promptly";
                            }
                        }
                        else
                        {
                            pnlResult.Visible = true;
                            lblResult.Text = "Your upgrade cannot be downloaded as your customer account is inactive, please contact our support desk for further assistance.";
                        }
                    }
                }
                else
                {
                    pnlResult.Visible = true;
                    lblResult.Text = "Your upgrade cannot be downloaded as your licence is not valid, please contact our support desk for further assistance.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Shows the notes of the selected version in a modal. upReleaseNotes is refreshed so its
    /// labels are re-rendered, then a startup script opens #modReleaseNotes. If no available
    /// release matches the selection, nothing is shown.
    /// </summary>
    protected void btnReleaseNotes_Click(object sender, EventArgs e)
    {
        try
        {
            string versionNo = ddVersions.SelectedValue;
            ArrayList arVersions = xData.GetTypedByCriteriaSpecific("recId", typeof(oRelease), "isAvailable,versionNo", "1," + versionNo, "versionNo DESC", "pal_", true);
            foreach (oRelease rel in arVersions)
            {
                lblReleasNotesHeading.Text = "Version " + versionNo + " Released: " + rel.versionDate.ToString("yyyy-MM-dd");
                lblReleaseNotes.Text = rel.ReleaseNotes;

                upReleaseNotes.Update();
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myReleaseNotes", "$('#modReleaseNotes').modal();", true);
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Setup:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["admin"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
