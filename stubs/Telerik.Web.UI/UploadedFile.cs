// Stand-in for the commercial Telerik.Web.UI UploadedFile, written for this site with only the members the site
// calls: one posted file of a RadAsyncUpload, wrapping the HttpPostedFile.
using System.IO;
using System.Web;

namespace Telerik.Web.UI
{
    public class UploadedFile
    {
        private readonly HttpPostedFile posted;

        public UploadedFile(HttpPostedFile posted)
        {
            this.posted = posted;
        }

        // The file's name without any client folder (some browsers send a full Windows path).
        public string FileName
        {
            get
            {
                string name = posted.FileName ?? string.Empty;
                return name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            }
        }

        public string ContentType
        {
            get { return posted.ContentType ?? string.Empty; }
        }

        // Writes the file to path, replacing a file already there.
        public void SaveAs(string path)
        {
            SaveAs(path, true);
        }

        // Writes the file to path; with overwrite false an existing file is an IOException.
        public void SaveAs(string path, bool overwrite)
        {
            Stream input = posted.InputStream;
            input.Position = 0;
            using (FileStream output = new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                input.CopyTo(output);
            }
        }
    }
}
