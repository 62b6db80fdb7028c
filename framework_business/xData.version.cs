using System;
using System.Collections.Generic;
using System.Text;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    public static partial class xData
    {
        /// <summary>a release file from the vendor's update server for a licensed install; empty when none is served</summary>
        public static byte[] GetVersion(string customerCode, string licenceKey, string versionNo, string fileName)
        {
            return licenceServer.Download(customerCode, licenceKey, versionNo, fileName) ?? new byte[0];
        }

        /// <summary>stores a release file on the vendor's update server; false when it is not stored</summary>
        public static bool SaveVersion(byte[] fileData, string versionNo, string fileName)
        {
            return licenceServer.Upload(fileData, versionNo, fileName);
        }

        /// <summary>runs a parameterless SQL script, statement by statement; false (and logged) at the first that fails</summary>
        public static bool RunCustomQuery(string script, bool central = false)
        {
            try
            {
                using (MySqlConnection conn = OpenConnection(central))
                {
                    foreach (string statement in SplitStatements(script))
                        using (MySqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = statement;
                            cmd.ExecuteNonQuery();
                        }
                }
                return true;
            }
            catch (MySqlException ex)
            {
                // the site's error log, in a request only: outside the site (the tests) waking Mono's System.Web takes over the configuration
                if (System.Web.HttpContext.Current != null)
                    exception.HandleException("xData:", "RunCustomQuery", ex.Message, null);
                return false;
            }
        }

        /// <summary>the statements of a script: split at the semicolons outside quotes and comments, empty ones left out</summary>
        public static List<string> SplitStatements(string script)
        {
            List<string> statements = new List<string>();
            StringBuilder current = new StringBuilder();
            string text = script ?? "";
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                char next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (quote != '\0')
                {
                    current.Append(c);
                    if (c == '\\' && quote != '`' && next != '\0') { current.Append(next); i++; }
                    else if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"' || c == '`') { quote = c; current.Append(c); }
                else if ((c == '-' && next == '-' && (i + 2 >= text.Length || char.IsWhiteSpace(text[i + 2]))) || c == '#')
                {
                    int end = text.IndexOf('\n', i);
                    i = end < 0 ? text.Length : end;
                    current.Append('\n');
                }
                else if (c == '/' && next == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + 1;
                    current.Append(' ');
                }
                else if (c == ';') { Add(statements, current); }
                else current.Append(c);
            }
            Add(statements, current);
            return statements;
        }

        private static void Add(List<string> statements, StringBuilder current)
        {
            string statement = current.ToString().Trim();
            if (statement != "") statements.Add(statement);
            current.Clear();
        }
    }
}
