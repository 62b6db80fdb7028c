// Stand-in for the commercial Telerik.Web.UI FileUploadedEventArgs (and its handler delegate), written for this site
// with only the members the site calls: the file that RadAsyncUpload received.
using System;

namespace Telerik.Web.UI
{
    public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

    public class FileUploadedEventArgs : EventArgs
    {
        public FileUploadedEventArgs(UploadedFile file)
        {
            File = file;
        }

        public UploadedFile File { get; private set; }
    }
}
