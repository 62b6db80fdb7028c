using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace palette.tests
{
    /// <summary>
    /// posts the site's forms the way a browser does: keeps cookies, the hidden fields and the values of the last page
    /// </summary>
    public class Browser
    {
        public const string Site = "http://127.0.0.1:8080";
        private readonly CookieContainer cookies = new CookieContainer();
        private bool asyncPost;
        private string page = "";
        public string Html { get; private set; } = "";
        public string Url { get; private set; } = "";
        public int Status { get; private set; }
        public byte[] Body { get; private set; } = new byte[0];
        public string ContentType { get; private set; } = "";
        /// <summary>every address the last request went through, redirects included</summary>
        public List<string> Trail { get; } = new List<string>();

        public string Get(string path)
        {
            return Send(path.StartsWith("http") ? path : Site + path, null, null);
        }

        /// <summary>posts the page's form with the given fields set; a button is named by its name, a LinkButton through __EVENTTARGET</summary>
        public string Post(IDictionary<string, string> fields)
        {
            return Post(fields, null);
        }

        /// <summary>posts the form as multipart/form-data when files are given (field id, file name, content)</summary>
        public string Post(IDictionary<string, string> fields, Tuple<string, string, byte[]> file)
        {
            Dictionary<string, string> form = FormValues();
            foreach (KeyValuePair<string, string> f in fields)
                form[Name(f.Key)] = f.Value;
            // a form the page did not write as multipart posts the file's name only, as the browser does
            if (file != null && !Regex.Match(Html, "<form[^>]*>").Value.Contains("multipart/form-data"))
            {
                form[Name(file.Item1)] = file.Item2;
                file = null;
            }
            Match action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"");
            string target = action.Success ? new Uri(new Uri(Url), WebUtility.HtmlDecode(action.Groups[1].Value)).ToString() : Url;
            if (file == null)
                return Send(target, Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)))), "application/x-www-form-urlencoded");

            string boundary = "----palette" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
            foreach (KeyValuePair<string, string> f in form)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + Name(file.Item1) + "\"; filename=\"" + file.Item2 + "\"\r\nContent-Type: " + FileType(file.Item2) + "\r\n\r\n");
            body.Write(file.Item3, 0, file.Item3.Length);
            write("\r\n--" + boundary + "--\r\n");
            return Send(target, body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>the type a browser sends with a file: an image's by its extension, anything else as bytes</summary>
        private static string FileType(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower().TrimStart('.');
            return ext == "png" || ext == "gif" ? "image/" + ext : ext == "jpg" || ext == "jpeg" ? "image/jpeg" : "application/octet-stream";
        }

        /// <summary>clicks a button with a file chosen in a file input</summary>
        public string Upload(string button, IDictionary<string, string> fields, string fileInput, string fileName, byte[] content)
        {
            Dictionary<string, string> all = new Dictionary<string, string>(fields);
            all[Name(button)] = Value(button);
            return Post(all, Tuple.Create(fileInput, fileName, content));
        }

        /// <summary>the client ids of the panels that the last partial postback returned, and its answer as sent</summary>
        public List<string> Panels { get; } = new List<string>();
        public string Delta { get; private set; } = "";

        /// <summary>a partial postback as the page's script sends it: the ScriptManager field naming the panel and the control
        /// (a button by its name, else through __EVENTTARGET), __ASYNCPOST and the Delta header; the panels, hidden fields and
        /// control lists of the answer are put into the page, and a redirect is followed. A control that the page posts in full
        /// is posted in full</summary>
        public string Async(string panel, string control, IDictionary<string, string> fields = null)
        {
            Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
            string target = Target(control);
            bool button = Regex.IsMatch(Html, "<input[^>]*type=\"submit\"[^>]*name=\"" + Regex.Escape(target) + "\"");
            if (Controls().Groups[3].Value.Contains("'" + target + "'"))
                return button ? Click(target, fields) : PostBack(target, "", fields);
            if (!Html.Contains("id=\"" + target.Replace('$', '_') + "\""))
                throw new InvalidOperationException("no element with the id of " + target + ": the page's script posts it back in full");
            if (button) all[target] = Value(target);
            else { all["__EVENTTARGET"] = target; all["__EVENTARGUMENT"] = ""; }
            string manager = Regex.Match(Html, "PageRequestManager._initialize\\('([^']*)'").Groups[1].Value;
            all[manager] = Regex.Match(Controls().Groups[1].Value, "'[tf]([^']*" + Regex.Escape(panel) + ")'").Groups[1].Value + "|" + target;
            all["__ASYNCPOST"] = "true";
            asyncPost = true;
            try { Delta = Post(all); }
            finally { asyncPost = false; }
            Html = page;
            Panels.Clear();
            for (int i = 0; i < Delta.Length;)
            {
                string[] head = Delta.Substring(i).Split(new[] { '|' }, 4);
                int length = int.Parse(head[0]);
                string content = head[3].Substring(0, length);
                i += head[0].Length + head[1].Length + head[2].Length + 3 + length + 1;
                if (head[1] == "updatePanel") { Panels.Add(head[2]); Html = Replace(Html, head[2], content); }
                else if (head[1] == "hiddenField") Html = Regex.Replace(Html, "(<input[^>]*name=\"" + Regex.Escape(head[2]) + "\"[^>]*value=\")[^\"]*", m => m.Groups[1].Value + WebUtility.HtmlEncode(content));
                else if (Lists.Contains(head[1]))
                {
                    Group list = Controls().Groups[Array.IndexOf(Lists, head[1]) + 1];
                    Html = Html.Substring(0, list.Index) + string.Join(",", content.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => "'" + id + "'")) + Html.Substring(list.Index + list.Length);
                }
                else if (head[1] == "panelsToRefreshIDs" && content.Split(',').FirstOrDefault(id => id != "" && !page.Contains("id=\"" + id.Replace('$', '_') + "\"")) is string missing)
                    throw new InvalidOperationException("Could not find UpdatePanel with ID '" + missing.Replace('$', '_') + "'");
                else if (head[1] == "pageRedirect") return Get(WebUtility.UrlDecode(content));
            }
            return Html;
        }

        /// <summary>the lists that the page's script keeps: update panels, controls that post back in part, and in full</summary>
        private static readonly string[] Lists = { "updatePanelIDs", "asyncPostBackControlIDs", "postBackControlIDs" };

        private Match Controls()
        {
            return Regex.Match(Html, "_updateControls\\(\\[([^\\]]*)\\], \\[([^\\]]*)\\], \\[([^\\]]*)\\]");
        }

        /// <summary>the page with the inner HTML of the element of the given id replaced</summary>
        private static string Replace(string html, string id, string content)
        {
            Match open = Regex.Match(html, "<(div|span)[^>]*\\sid=\"" + Regex.Escape(id) + "\"[^>]*>");
            if (!open.Success) throw new InvalidOperationException("Could not find UpdatePanel with ID '" + id + "'");
            int start = open.Index + open.Length, depth = 1;
            string name = open.Groups[1].Value;
            Match tag = Regex.Match(html.Substring(start), "<" + name + "[\\s>]|</" + name + ">");
            for (; tag.Success; tag = tag.NextMatch())
                if ((depth += tag.Value.StartsWith("</") ? -1 : 1) == 0) break;
            return html.Substring(0, start) + content + html.Substring(start + tag.Index);
        }

        public string Click(string button, IDictionary<string, string> fields = null)
        {
            Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
            all[Name(button)] = Value(button);
            return Post(all);
        }

        /// <summary>a LinkButton or an AutoPostBack field: __EVENTTARGET with its argument</summary>
        public string PostBack(string control, string argument = "", IDictionary<string, string> fields = null)
        {
            Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
            all["__EVENTTARGET"] = Target(control);
            all["__EVENTARGUMENT"] = argument;
            return Post(all);
        }

        /// <summary>the postback target of a LinkButton or AutoPostBack field whose id ends with the given id</summary>
        public string Target(string control)
        {
            Match m = Regex.Match(Html, "__doPostBack\\(&#39;([^&]*" + Regex.Escape(control) + ")&#39;");
            if (!m.Success) m = Regex.Match(Html, "__doPostBack\\('([^']*" + Regex.Escape(control) + ")'");
            return m.Success ? m.Groups[1].Value : Name(control);
        }

        /// <summary>the full form name of a control whose id ends with the given id</summary>
        public string Name(string id)
        {
            if (id.StartsWith("__")) return id;
            Match m = Regex.Match(Html, "name=\"([^\"]*\\$" + Regex.Escape(id) + "|" + Regex.Escape(id) + ")\"");
            return m.Success ? m.Groups[1].Value : id;
        }

        public string Value(string id)
        {
            Match m = Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(Name(id)) + "\"[^>]*>");
            Match v = Regex.Match(m.Value, "value=\"([^\"]*)\"");
            return v.Success ? WebUtility.HtmlDecode(v.Groups[1].Value) : "";
        }

        private Dictionary<string, string> FormValues()
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string tag = input.Value;
                string name = Attr(tag, "name"), type = Attr(tag, "type").ToLower();
                if (name == "" || type == "submit" || type == "button" || type == "image" || type == "file") continue;
                if ((type == "checkbox" || type == "radio") && !tag.Contains("checked")) continue;
                form[name] = Attr(tag, "value") == "" && type == "checkbox" ? "on" : Attr(tag, "value");
            }
            foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                form[area.Groups[1].Value] = WebUtility.HtmlDecode(Regex.Replace(area.Groups[2].Value, "^\r?\n", "")); // a browser drops the newline after <textarea>
            foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success && !select.Value.Contains("multiple")) option = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (option.Success) form[select.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value + option.Groups[2].Value);
            }
            form.Remove("__EVENTTARGET");
            form.Remove("__EVENTARGUMENT");
            return form;
        }

        private static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : "";
        }

        private string Send(string url, byte[] body, string contentType)
        {
            Trail.Clear();
            for (int hop = 0; hop < 10; hop++)
            {
                Trail.Add(url);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = cookies;
                request.AllowAutoRedirect = false;
                if (asyncPost) request.Headers["X-MicrosoftAjax"] = "Delta=true";
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = contentType;
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
                using (response)
                {
                    Status = (int)response.StatusCode;
                    if (Status >= 300 && Status < 400)
                    {
                        url = new Uri(new Uri(url), response.Headers["Location"]).ToString();
                        body = null;
                        continue;
                    }
                    Url = url;
                    ContentType = response.ContentType ?? "";
                    using (MemoryStream bytes = new MemoryStream())
                    {
                        response.GetResponseStream().CopyTo(bytes);
                        Body = bytes.ToArray();
                    }
                    page = Html;
                    Html = Encoding.UTF8.GetString(Body);
                    return Html;
                }
            }
            throw new InvalidOperationException("too many redirects");
        }
    }
}
