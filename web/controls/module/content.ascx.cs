/*
 * Renders one content item's HTML into lblContent for a canvas. The canvas comes from
 * CanvasContent when a parent binds one, or else from the routed "canvas-title". The canvas's
 * metadata rows lead to the content item. Its HTML then has the {WebAddress} token and numbered
 * gallery image tokens filled before display. Any exception is logged and the browser is sent to
 * /error.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using framework_business;
using framework_library;


public class controls_module_content : ICanvasBase
{
    private const string imagePath = "../upload/gallery/image/";
    protected Label lblContent;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }
    #region events
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
           
            string content = "";
            string title = "";
            oCanvas canvas = new oCanvas();
            //DATA BOUND like when via a content manager
            if (CanvasContent != null)
            {
                canvas = (oCanvas)CanvasContent;
            }
            else
            { 
                //via the URL
                string cnvTitle = handler.GetRoutedData("canvas-title");
                // There is no break, so when several canvases share the name, the last one
                // returned wins.
                foreach (oCanvas can in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name", cnvTitle, "", "pal_"))
                {
                    canvas = (oCanvas)can;
                }
            }
            foreach (oCanvasMetaData cmd in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId", canvas.recId.ToString(), "", "pal_"))
            {
                // GetHashCode on an int returns the int itself, so this compares against the
                // CONTENT enum value. The break keeps only the first CONTENT row, but inside it
                // the last content row returned wins.
                if (cmd.moduleId == ((int)pNums.Module.CONTENT).GetHashCode())
                {
                    foreach (oContent con in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "recId", cmd.entityId.ToString(), "", "pal_"))
                    {
                        content = con.contentHTML;
                        title = con.title;
                    }
                    break;
                }
            }


            //Replace any web address placeholders with the web address value

            content = content.Replace("{WebAddress}", ConfigurationManager.AppSettings["WebAddy"]);
           
            //find any images in the string and fill them
            int i = 1;
            bool moreImages = true;
            // The loop stops at the first number with no active gallery match, so a gap such as a
            // missing image 3 leaves tokens 4 and up unfilled.
            do
            {
                moreImages = false;
                // Example: title "About & Us" with i = 2 searches gallery title "About & Us 2";
                // after " &" is stripped below, it fills the token {About Us 2}.
                string pictToFind = title + " " + i.ToString();
                ArrayList arrImages = xData.GetTypedByCriteriaSpecific("recId", typeof(oGallery), "title,isActive", pictToFind + ",1", "", "pal_");
                if (arrImages != null && arrImages.Count > 0)
                {
                    moreImages = true;
                    oGallery img = (oGallery)arrImages[0];
                    string strPictureName = "";
                    foreach (pNums.PictureType picType in Enum.GetValues(typeof(pNums.PictureType)))
                    {
                        if ((int)picType == img.pictureTypeId)
                        {
                            // If no PictureType equals pictureTypeId, the name stays empty and the
                            // URL gets a double slash, as in ../upload/gallery/image//a.jpg.
                            strPictureName = picType.ToString();
                        }
                    }
                    content = content.Replace("{" + pictToFind.Replace(" &", "") + "}", imagePath + strPictureName + "/" + img.fileName);
                }

                i++;
                // Caps the search at 100 lookups: after i = 100 is handled, i becomes 101 and the
                // loop ends.
                if(i > 100)
                    moreImages = false;
            }
            while (moreImages != false);
            lblContent.Text = content;
        }
        catch (Exception ex)
        {
            exception.HandleException("content:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
