// Stand-in for the commercial Telerik.Web.UI RadEditor control, written for this site with only the members the
// site calls: a plain <textarea> whose Content posts back to the server.
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadEditor : WebControl, IPostBackDataHandler
    {
        public RadEditor() : base(HtmlTextWriterTag.Textarea) { }

        // The editor's HTML, kept in ViewState.
        public string Content
        {
            get { return (string)ViewState["Content"] ?? string.Empty; }
            set { ViewState["Content"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // A browser drops one newline straight after <textarea>, so write one to keep a leading newline of Content;
            // written with the content, as WriteLine would have the writer indent what follows.
            writer.Write(writer.NewLine + HttpUtility.HtmlEncode(Content));
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || !IsEnabled) return false;
            Content = posted;
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }
}
