/*
 * Builds the carousel markup as a string from the banners of one type. The type record supplies
 * the upload folder, and the date filter picks the slides. Indicators, slides and controls all
 * refer to the carousel by name, and nothing is written when no banner qualifies.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;

namespace framework_business
{
    public static partial class handler
    {
        /// <summary>
        /// the bootstrap carousel of the active banners of a type whose dates hold today, in their sequence
        /// </summary>
        public static string ReturnBannerCarousel(int bannerTypeId, string name, bool showIndicators, bool showControls, bool showCaptions)
        {
            string folder = "";
            // The folder stays empty when no type matches the id.
            foreach (oBannerType type in xData.GetTypedByCriteriaSpecific("recId", typeof(oBannerType), "recId", bannerTypeId.ToString(), "", "pal_", false))
                folder = type.bannerType;

            ArrayList banners = new ArrayList();
            foreach (oBanner banner in xData.GetTypedByCriteriaSpecific("recId", typeof(oBanner), "bannerTypeId,isActive", bannerTypeId + ",1", "sequence", "pal_", false))
                if ((banner.startDate == DateTime.MinValue || banner.startDate <= DateTime.Now) && (banner.endDate == DateTime.MinValue || banner.endDate.Date >= DateTime.Today))
                    banners.Add(banner);
            // With no banners the caller gets "" and no empty carousel.
            if (banners.Count == 0) return "";

            StringBuilder html = new StringBuilder();
            html.Append("<div id=\"" + name + "\" class=\"carousel slide\" data-ride=\"carousel\">");
            if (showIndicators)
            {
                html.Append("<ol class=\"carousel-indicators\">");
                for (int i = 0; i < banners.Count; i++)
                    html.Append("<li data-target=\"#" + name + "\" data-slide-to=\"" + i + "\"" + (i == 0 ? " class=\"active\"" : "") + "></li>");
                html.Append("</ol>");
            }
            html.Append("<div class=\"carousel-inner\" role=\"listbox\">");
            for (int i = 0; i < banners.Count; i++)
            {
                oBanner banner = (oBanner)banners[i];
                // The carousel needs one active item to show at first, and it is the first banner.
                html.Append("<div class=\"item" + (i == 0 ? " active" : "") + "\">");
                // The image path joins the type's folder and the banner's file name under
                // /upload/banner/.
                string image = "<img src=\"/upload/banner/" + folder + "/" + banner.fileName + "\" alt=\"" + HttpUtility.HtmlAttributeEncode(banner.title) + "\" />";
                // A banner with an empty path shows its image without a link.
                html.Append(banner.path != "" ? "<a href=\"" + banner.path + "\">" + image + "</a>" : image);
                // The caption box is left out when both title and caption are hidden, so no empty
                // box appears.
                if (showCaptions && !(banner.hideTitle && banner.hideCaption))
                {
                    html.Append("<div class=\"carousel-caption\">");
                    if (!banner.hideTitle) html.Append("<h3>" + HttpUtility.HtmlEncode(banner.title) + "</h3>");
                    if (!banner.hideCaption) html.Append("<p>" + HttpUtility.HtmlEncode(banner.caption) + "</p>");
                    html.Append("</div>");
                }
                html.Append("</div>");
            }
            html.Append("</div>");
            // The prev and next links target the carousel by its name, as the indicators do, so
            // the name must be unique on the page.
            if (showControls)
                html.Append("<a class=\"left carousel-control\" href=\"#" + name + "\" role=\"button\" data-slide=\"prev\"><span class=\"glyphicon glyphicon-chevron-left\"></span></a>" +
                            "<a class=\"right carousel-control\" href=\"#" + name + "\" role=\"button\" data-slide=\"next\"><span class=\"glyphicon glyphicon-chevron-right\"></span></a>");
            html.Append("</div>");
            return html.ToString();
        }
    }
}
