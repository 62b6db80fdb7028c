/*
 * Gives tests direct access to what the site stores outside the browser. Db.Scalar runs one
 * parameterised statement against the site's database, and Mail returns the newest matching
 * message from the web folder's mail pickup directory, unfolded and decoded. The assembly
 * attribute runs tests one at a time, since they share that database and folder and Mail.To picks
 * messages by age.
 */
using System.Configuration;
using System.Linq;
using MySqlConnector;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace palette.tests
{
    /// <summary>reads and writes the test database directly</summary>
    public static class Db
    {
        public static object Scalar(string sql, params object[] args)
        {
            // Each call opens a fresh connection from the "site" connection string. Arguments are
            // bound by position as @0, @1 and so on. It returns the first column of the first row,
            // or null when no row comes back; the gallery test relies on that null.
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["site"].ConnectionString))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}

namespace palette.tests
{
    /// <summary>the e-mails the site wrote to its pickup folder</summary>
    public static class Mail
    {
        public static string Folder
        {
            get
            {
                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
                while (!System.IO.Directory.Exists(System.IO.Path.Combine(dir.FullName, "web"))) dir = dir.Parent;
                return System.IO.Path.Combine(dir.FullName, "web", "App_Data", "mail");
            }
        }

        /// <summary>the text of the newest message to the address, quoted-printable and line folding undone</summary>
        public static string To(string address, string containing = "")
        {
            foreach (System.IO.FileInfo f in new System.IO.DirectoryInfo(Folder).GetFiles("*.eml").OrderByDescending(f => f.LastWriteTimeUtc))
            {
                string text = System.IO.File.ReadAllText(f.FullName);
                // The To header is matched in the raw text, while the containing filter is applied
                // to the decoded text; an empty filter accepts any message to the address.
                if (System.Text.RegularExpressions.Regex.IsMatch(text, "^To: .*" + System.Text.RegularExpressions.Regex.Escape(address), System.Text.RegularExpressions.RegexOptions.Multiline)
                    && Decode(text).Contains(containing))
                    return Decode(text);
            }
            return null;
        }

        private static string Decode(string text)
        {
            if (text.IndexOf("transfer-encoding: quoted-printable", System.StringComparison.OrdinalIgnoreCase) < 0) return text; // "q=B3..." is no escape
            // Soft line breaks, an equals sign at a line end, are removed first, so an escape
            // split across lines joins up. Then each =XX with upper-case hex becomes the character
            // with that code.
            text = text.Replace("=\r\n", "").Replace("=\n", "");
            return System.Text.RegularExpressions.Regex.Replace(text, "=([0-9A-F]{2})", m => ((char)System.Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }
    }
}
