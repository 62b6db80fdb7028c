// Stand-in for the commercial Telerik.Web.UI RadAsyncUpload control, written for this site with only the members the
// site calls: a plain multiple file input; on the postback that carries files it raises FileUploaded once a file,
// before the click event of the button that posted.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadAsyncUpload : WebControl, IPostBackDataHandler
    {
        private readonly List<UploadedFile> received = new List<UploadedFile>();

        public RadAsyncUpload() : base(HtmlTextWriterTag.Input) { }

        // A folder the page chooses; the site sets it and saves with e.File.SaveAs itself.
        public string TargetFolder { get; set; }

        public event FileUploadedEventHandler FileUploaded;

        // The form tag is written only on a full page load, so it posts files even where the upload appears later, in a panel.
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            if (Page != null && Page.Form != null) Page.Form.Enctype = "multipart/form-data";
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null) return;
            // Files are not in Request.Form, so ask to be called on the next postback whatever it carries.
            Page.RegisterRequiresPostBack(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute("multiple", "multiple");
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            received.Clear();
            if (!IsEnabled) return false;
            HttpFileCollection files = Page.Request.Files;
            for (int i = 0; i < files.Count; i++)
            {
                if (files.GetKey(i) != UniqueID) continue;
                HttpPostedFile file = files.Get(i);
                // An input left empty still posts a part with no file name.
                if (file == null || string.IsNullOrEmpty(file.FileName)) continue;
                received.Add(new UploadedFile(file));
            }
            return received.Count > 0;
        }

        public void RaisePostDataChangedEvent()
        {
            foreach (UploadedFile file in received)
            {
                if (FileUploaded != null) FileUploaded(this, new FileUploadedEventArgs(file));
            }
        }
    }
}
