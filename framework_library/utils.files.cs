using System;
using System.IO;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>the text of a file (an HTML template or a script); "" when there is no such file</summary>
        public static string ConvertHTMLFiletoString(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }
}
