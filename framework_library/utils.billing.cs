using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace framework_library
{
    public static partial class utils
    {
        /* lists and tables ------------------------ */
        /// <summary>a list of objects of one type as a table: a column a public member (typed as the member), a row an object</summary>
        public static DataTable ConvertListToDataTable(ArrayList list)
        {
            DataTable table = new DataTable();
            if (list == null || list.Count == 0) return table;
            PropertyInfo[] members = list[0].GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            foreach (PropertyInfo p in members)
                table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (object obj in list)
                table.Rows.Add(members.Select(p => p.GetValue(obj, null) ?? (object)DBNull.Value).ToArray());
            return table;
        }

        /* text ------------------------ */
        /// <summary>a text safe to put into a statement's HTML: markup and control characters taken out, the rest HTML-encoded</summary>
        public static string stripSpecialCharacters(string text)
        {
            string plain = Regex.Replace(text ?? "", "<[^>]*>", "");
            plain = Regex.Replace(plain, "[\\x00-\\x1F\\x7F]", " ");
            return HttpUtility.HtmlEncode(plain.Trim());
        }

        /// <summary>whether a text is one e-mail address (name@domain.tld)</summary>
        public static bool validateEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), "^[^@\\s;,]+@[^@\\s;,]+\\.[A-Za-z]{2,}$");
        }

        /* PDF ------------------------ */
        /// <summary>
        /// writes an HTML document to a PDF file with Debian's weasyprint (installed by scripts/serve): the header is repeated at
        /// the top of every page and the footer at the bottom; landscape turns the A4 pages. Images under the site root
        /// ("/images/...", "/upload/...") are read from the site's folder. True when the file was written.
        /// </summary>
        public static bool ConvertHTMLToPDFFile(string bodyHtml, string pdfPath, bool landscape, string headerHtml, string footerHtml)
        {
            string html = null;
            try
            {
                StringBuilder doc = new StringBuilder();
                doc.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><style>");
                doc.Append("@page { size: A4" + (landscape ? " landscape" : "") + "; margin: 12mm 10mm;");
                if (!string.IsNullOrEmpty(headerHtml)) doc.Append(" margin-top: 45mm; @top-center { content: element(pageHeader); width: 100%; vertical-align: top; }");
                if (!string.IsNullOrEmpty(footerHtml)) doc.Append(" margin-bottom: 25mm; @bottom-center { content: element(pageFooter); width: 100%; vertical-align: bottom; }");
                doc.Append(" } body { font-family: sans-serif; font-size: 9pt; }");
                doc.Append(" #pageHeader { position: running(pageHeader); } #pageFooter { position: running(pageFooter); }");
                doc.Append("</style></head><body>");
                if (!string.IsNullOrEmpty(headerHtml)) doc.Append("<div id=\"pageHeader\">" + headerHtml + "</div>");
                if (!string.IsNullOrEmpty(footerHtml)) doc.Append("<div id=\"pageFooter\">" + footerHtml + "</div>");
                doc.Append(bodyHtml ?? "");
                doc.Append("</body></html>");

                string root = HttpRuntime.AppDomainAppPath;
                string content = doc.ToString();
                if (!string.IsNullOrEmpty(root))
                    content = Regex.Replace(content, "(src=[\"'])/(?!/)", "$1" + new Uri(root).AbsoluteUri.TrimEnd('/') + "/");

                html = Path.Combine(Path.GetTempPath(), "palette-pdf-" + Guid.NewGuid().ToString("N") + ".html");
                File.WriteAllText(html, content, new UTF8Encoding(false));
                if (File.Exists(pdfPath)) File.Delete(pdfPath);

                ProcessStartInfo start = new ProcessStartInfo("weasyprint", "-q \"" + html + "\" \"" + pdfPath + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(start))
                {
                    var errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException("weasyprint took too long"); }
                    if (process.ExitCode != 0) throw new InvalidOperationException("weasyprint: " + errors.Result.Trim());
                }
                return File.Exists(pdfPath) && new FileInfo(pdfPath).Length > 0;
            }
            catch (Exception ex)
            {
                exception.HandleException("utils:", "ConvertHTMLToPDFFile", ex.Message, pdfPath);
                return false;
            }
            finally
            {
                if (html != null && File.Exists(html)) File.Delete(html);
            }
        }
    }
}
