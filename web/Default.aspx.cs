/*
 * Home page code-behind. On first load it fills lblBanners from handler.ReturnBannerCarousel and
 * builds lblHomeContent by joining the active content records whose title contains "home", then
 * replacing {WebAddress} and four image tokens. On every load, a signed-in practice manager or
 * collaborator sees the add-task panel when the first "Tasks" module is active. btnAddTask_Click
 * saves a snapshot name and canvas id in session and starts a browser script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_library;
using framework_business;
using System.Drawing;
using System.Collections;
using System.Configuration;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Web.SessionState;
using System.Reflection;

public partial class _Default : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Has no leading slash or tilde, so the browser resolves the image URLs built from it against
    /// the current page address.
    /// </summary>
    const string imagePath = "upload/gallery/image/";
    const string taskImagePath = "~/upload/tasks/";

    protected LinkButton btnAddTask;
    protected UpdatePanel upAddTask;
    protected HtmlGenericControl divAddTask;
    protected Label lblBanners;
    protected Label lblHomeContent;
    protected controls_module_featuredProducts featuredProducts1;

    /// <summary>
    /// Gets the default profile.
    /// </summary>
    /// <value>The profile.</value>
    protected new System.Web.Profile.DefaultProfile Profile
    { get { return (System.Web.Profile.DefaultProfile)Context.Profile; } }
    /// <summary>
    /// Gets the global application.
    /// </summary>
    /// <value>The application instance.</value>
    protected new ASP.global_asax ApplicationInstance
    { get { return (ASP.global_asax)Context.ApplicationInstance; } }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Banners and content are built only on first load; on postback the labels keep their
            // text through view state.
            if (!Page.IsPostBack)
            {
                // Hidden by default, so only the role and module check further down can show it.
                divAddTask.Visible = false;
                btnAddTask.CssClass = "btn btn-warning top-right";

                string strData = "";
                //banners
                lblBanners.Text = handler.ReturnBannerCarousel(pNums.BannerType.Slider.GetHashCode(), "Slider", true, true, true);

                foreach (oContent content in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "sequence", "pal_", false))
                {
                    // ToLower plus Contains matches "home" anywhere and in any case, so "Home
                    // Intro" and "Our homepage" both count. A null title throws and ends at
                    // /error.
                    if (content.title.ToLower().Contains("home"))
                        strData += content.contentHTML;
                }

                // A missing WebAddy setting gives a null replacement, which removes every
                // {WebAddress} token instead of failing.
                strData = strData.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);

                //images
                ArrayList images = xData.GetTypedByCriteriaSpecific("recId", typeof(oGallery), "isActive", "1", "", "pal_", false);
                string strHomeImage1 = "";
                string strHomeImage2 = "";
                string strHomeImage3 = "";
                string strHomeImage4 = "";

                foreach (oGallery image in images)
                {
                    string strType = "";
                    // Finds the PictureType member whose value equals pictureTypeId and uses its
                    // name as the folder. With no match, strType stays empty and the path holds a
                    // double slash.
                    foreach (pNums.PictureType type in Enum.GetValues(typeof(pNums.PictureType)))
                    {
                        if ((int)type == image.pictureTypeId)
                            strType = type.ToString();
                    }
                    // Titles must match exactly, case included. When two images share a title the
                    // later one overwrites the earlier, and a token with no matching image becomes
                    // an empty string.
                    if (image.title == "Home Pre Post Operative Care")
                        strHomeImage1 = imagePath + strType + "/" + image.fileName;
                    else if (image.title == "Home Shoulder Conditions")
                        strHomeImage2 = imagePath + strType + "/" + image.fileName;
                    else if (image.title == "Home Ask Dr Miller")
                        strHomeImage3 = imagePath + strType + "/" + image.fileName;
                    else if (image.title == "Home Publications Testimonials")
                        strHomeImage4 = imagePath + strType + "/" + image.fileName;
                }

                strData = strData.Replace("{Image Pre Post Operative Care}", strHomeImage1);
                strData = strData.Replace("{Image Shoulder Conditions}", strHomeImage2);
                strData = strData.Replace("{Image Ask Dr Miller}", strHomeImage3);
                strData = strData.Replace("{Image Publications Testimonials}", strHomeImage4);

                //add to page
                lblHomeContent.Text = strData;

            }

            //Add Task Button
            if (utils.verifySession("user"))
            {
                oUser user = (oUser)Session["user"];

                // Runs on postbacks too; only these two user types can reveal the panel.
                if (user.userType == (int)pNums.UserType.Practice_Manager || user.userType == (int)pNums.UserType.Practice_Collaborator)
                {
                    // Only the first module whose name begins with "Tasks" decides, through its
                    // isActive flag.
                    ArrayList modules = xData.GetTypedByCriteriaBegins("recId", typeof(oModule), "module", "Tasks", "", "pal_", false);

                    if (modules != null && modules.Count > 0)
                    {
                        oModule task = (oModule)modules[0];
                        if (task.isActive)
                        {
                            divAddTask.Visible = true;
                        }
                    }
                }
            }


        }
        catch (Exception ex)
        {
            exception.HandleException("Default:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
            return;
        }
    }
    protected void btnAddTask_Click(object sender, EventArgs e)
    {
        try
        {
            // Fixed at -1 here, so every name begins "canvas-1_tmp".
            int canvasId = -1;
            // hh is a 12-hour hour with no AM/PM, so 01:30 and 13:30 give the same hour digits; ff
            // adds hundredths of a second.
            string snapshotName = "canvas" + canvasId + "_tmp" + DateTime.Now.ToString("yyyyMMddhhmmssff");

            // Save in session for overlay
            Session["overlaySnapshotName"] = snapshotName;
            // Each click overwrites both values, so only the latest snapshot name and id are kept.
            Session["overlayCanvasId"] = canvasId;

            // Trigger overlay popup after snapshot
            ScriptManager.RegisterStartupScript(
                this.Page,
                this.Page.GetType(),
                "myHomeSnap",
                "CaptureSnapshot('" + snapshotName + "');",
                true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Home:", MethodBase.GetCurrentMethod().Name, ex.Message, Session["user"]);
            Response.Redirect("/error", false);
            return;
        }
    }
}
