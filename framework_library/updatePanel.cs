using System.Web.UI;

namespace framework_library
{
    /// <summary>
    /// the site's UpdatePanel: web.config maps every asp:UpdatePanel to it, so that nested panels behave under Mono as
    /// under ASP.NET. A panel inside one that refreshes is written within it (Mono would refuse it or send it twice), and
    /// one that refreshes inside a panel that does not is sent on its own (Mono would drop it)
    /// </summary>
    public class updatePanel : UpdatePanel
    {
        protected override bool RequiresUpdate
        {
            get
            {
                for (Control parent = Parent; parent != null; parent = parent.Parent)
                    if (parent is updatePanel && ((updatePanel)parent).Refreshes) return false;
                return base.RequiresUpdate;
            }
        }

        /// <summary>the panel refreshes of itself: always, updated, triggered, or named by the page's script</summary>
        private bool Refreshes
        {
            get { return base.RequiresUpdate || (Page.Request.Form[ScriptManager.GetCurrent(Page).UniqueID] ?? "").Split('|')[0] == UniqueID; }
        }

        /// <summary>
        /// a panel that the page's script names inside one that refreshes is written within it: Mono would look for the
        /// refreshing panel only just above it, and fail when a panel between them does not refresh
        /// </summary>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            for (Control parent = Parent; IsInPartialRendering && parent != null; parent = parent.Parent)
                if (parent is updatePanel && ((updatePanel)parent).IsInPartialRendering)
                {
                    foreach (Control child in Controls) child.RenderControl(writer);
                    return;
                }
            base.RenderChildren(writer);
        }

        /// <summary>Mono writes a refreshing child within its parent's HTML when the parent takes its children as triggers, else on its own</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            bool childrenAsTriggers = ChildrenAsTriggers;
            ChildrenAsTriggers = IsInPartialRendering;
            base.Render(writer);
            ChildrenAsTriggers = childrenAsTriggers;
        }
    }
}
