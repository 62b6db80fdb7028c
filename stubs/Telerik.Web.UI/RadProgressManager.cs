// Stand-in for the commercial Telerik.Web.UI RadProgressManager control, written for this site with only the members
// the site calls (none): the markup declares it beside an upload, and it renders nothing.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadProgressManager : Control
    {
        protected override void Render(HtmlTextWriter writer) { }
    }
}
