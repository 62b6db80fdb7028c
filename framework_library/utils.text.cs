using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace framework_library
{
    public static partial class utils
    {
        private static readonly Random random = new Random();

        /// <summary>a random string of letters and digits; upper case only when asked</summary>
        public static string RandomString(int length, bool upperCase)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder sb = new StringBuilder();
            lock (random)
                for (int i = 0; i < length; i++)
                    sb.Append(chars[random.Next(chars.Length)]);
            return upperCase ? sb.ToString().ToUpper() : sb.ToString();
        }

        /// <summary>
        /// the {member} codes of an object's public members with their values; prefixed: {Type.member}, Type less its leading "o"
        /// </summary>
        public static Dictionary<string, string> BuildFieldCodeList(object obj, bool prefixed)
        {
            Dictionary<string, string> codes = new Dictionary<string, string>();
            string type = obj.GetType().Name.StartsWith("o") ? obj.GetType().Name.Substring(1) : obj.GetType().Name;
            foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0) continue;
                object value = p.GetValue(obj, null);
                string text = value is DateTime ? ((DateTime)value).ToString("yyyy/MM/dd")
                    : value is decimal ? ((decimal)value).ToString("0.00", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                codes["{" + (prefixed ? type + "." : "") + p.Name + "}"] = text;
            }
            return codes;
        }

        /// <summary>fills the codes of a template (case-insensitively) with their values</summary>
        public static void MergeHTMData(ref string html, Dictionary<string, string> codes)
        {
            foreach (KeyValuePair<string, string> code in codes)
                html = Regex.Replace(html, Regex.Escape(code.Key), m => code.Value, RegexOptions.IgnoreCase);
        }
    
        /* dates ------------------------ */
        /// <summary>a date as the site shows it: dd/MM/yyyy HH:mm</summary>
        public static string fixDate(DateTime date)
        {
            return date.ToString("dd/MM/yyyy HH:mm");
        }

        /// <summary>a dd/MM/yyyy text as a date; an empty or unreadable text gives DateTime.MinValue</summary>
        public static DateTime formatStringToDate(string text)
        {
            DateTime date;
            string[] formats = { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm", "yyyy-MM-dd", "yyyy/MM/dd" };
            return DateTime.TryParseExact((text ?? "").Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}
