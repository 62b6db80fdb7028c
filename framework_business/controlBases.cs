using System;
using System.Reflection;
using System.Web.UI;

namespace framework_business
{
    /// <summary>a module control that a canvas hosts; CanvasContent is the canvas (oCanvas) it shows, set by its host</summary>
    public abstract class ICanvasBase : UserControl
    {
        public object CanvasContent { get; set; }
    }

    /// <summary>the control generated for a composite canvas; CompositeCanvas is set by the Canvas page on every request</summary>
    public abstract class ICompositeBase : UserControl
    {
        public oComposite CompositeCanvas { get; set; }
    }

    /// <summary>
    /// the control generated for a surface: SurfaceApp is set by its host on every request; the item, grid edit type and
    /// active tab chosen in one postback are kept in ViewState for the next
    /// </summary>
    public abstract class ISurfaceBase : UserControl
    {
        public oSurface SurfaceApp { get; set; }

        public oSurfaceItem SurfaceAppItem
        {
            get { return (oSurfaceItem)ViewState["SurfaceAppItem"]; }
            set { ViewState["SurfaceAppItem"] = value; }
        }

        public int SurfaceAppItemId
        {
            get { return ViewState["SurfaceAppItemId"] == null ? 0 : (int)ViewState["SurfaceAppItemId"]; }
            set { ViewState["SurfaceAppItemId"] = value; }
        }

        public int SurfaceAppGridEditTypeId
        {
            get { return ViewState["SurfaceAppGridEditTypeId"] == null ? 0 : (int)ViewState["SurfaceAppGridEditTypeId"]; }
            set { ViewState["SurfaceAppGridEditTypeId"] = value; }
        }

        public string ActiveTabPanel
        {
            get { return (string)ViewState["ActiveTabPanel"] ?? ""; }
            set { ViewState["ActiveTabPanel"] = value; }
        }

        /// <summary>
        /// the form's save, next and finish buttons: their handler ({button id}_Click) runs only when the page's validators
        /// pass, as the browser's own check lets the form be sent only then
        /// </summary>
        protected void SaveWhenValid(object sender, EventArgs e)
        {
            if (Page.IsValid)
                GetType().GetMethod(((Control)sender).ID + "_Click", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(this, new object[] { sender, e });
        }
    }
}
