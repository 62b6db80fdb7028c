using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;
using ClosedXML.Excel;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>the rows of a table as objects of the type, members matched to columns by name</summary>
        public static ArrayList ConvertDataTableToList(DataTable table, Type type)
        {
            ArrayList list = new ArrayList();
            PropertyInfo[] members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();
            foreach (DataRow row in table.Rows)
            {
                object obj = Activator.CreateInstance(type);
                foreach (PropertyInfo p in members)
                {
                    if (!table.Columns.Contains(p.Name) || row[p.Name] == DBNull.Value) continue;
                    Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    object value = row[p.Name];
                    p.SetValue(obj, t.IsEnum ? Enum.ToObject(t, Convert.ToInt32(value)) : Convert.ChangeType(value, t, CultureInfo.InvariantCulture), null);
                }
                list.Add(obj);
            }
            return list;
        }

        /// <summary>a text or value as a decimal; empty or unreadable gives 0</summary>
        public static decimal DecimalParse(object value)
        {
            decimal amount;
            return decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out amount) ? amount : 0;
        }

        /// <summary>the age between a birth date and a date</summary>
        public static oAge FormatAge(DateTime birthDate, DateTime now)
        {
            oAge age = new oAge();
            if (birthDate == DateTime.MinValue || birthDate > now) return age;
            age.years = now.Year - birthDate.Year;
            if (now < birthDate.AddYears(age.years)) age.years--;
            DateTime since = birthDate.AddYears(age.years);
            while (since.AddMonths(age.months + 1) <= now) age.months++;
            age.days = (now - since.AddMonths(age.months)).Days;
            return age;
        }

        /// <summary>the birth date held in the first six digits (yyMMdd) of a South African ID number</summary>
        public static DateTime FormatBirthdayFromID(string idNumber)
        {
            DateTime date;
            if (idNumber == null || idNumber.Length < 6 || !DateTime.TryParseExact(idNumber.Substring(0, 6), "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return DateTime.MinValue;
            return date > DateTime.Today ? date.AddYears(-100) : date;
        }

        /* spreadsheets ------------------------ */
        /// <summary>
        /// writes the table to an .xlsx file: a header row of the column names, then a row a record, each value as its type
        /// (numbers and dates as such, text as text, so that a period "2024-03" or a number "0012" is not read as a date or number)
        /// </summary>
        public static void ExportDataTabletoExcel(DataTable table, string path)
        {
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.Worksheets.Add(string.IsNullOrEmpty(table.TableName) ? "Data" : table.TableName);
                for (int c = 0; c < table.Columns.Count; c++)
                    sheet.Cell(1, c + 1).Value = table.Columns[c].ColumnName;
                for (int r = 0; r < table.Rows.Count; r++)
                    for (int c = 0; c < table.Columns.Count; c++)
                        if (table.Rows[r][c] != DBNull.Value)
                            sheet.Cell(r + 2, c + 1).SetValue<object>(table.Rows[r][c]);
                book.SaveAs(path);
            }
        }

        /// <summary>the first sheet of an .xlsx file as a table: the first row names the columns</summary>
        public static DataTable getDataTableFromExcel(string path)
        {
            DataTable table = new DataTable();
            using (XLWorkbook book = new XLWorkbook(path))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                IXLRange used = sheet.RangeUsed();
                if (used == null) return table;
                foreach (IXLCell cell in used.FirstRow().Cells())
                    table.Columns.Add(cell.GetString());
                foreach (IXLRangeRow row in used.RowsUsed().Skip(1))
                    table.Rows.Add(row.Cells(1, table.Columns.Count).Select(cell => (object)cell.GetString()).ToArray());
            }
            return table;
        }
    }

    /// <summary>css class helpers of the web controls</summary>
    public static class controlExtensions
    {
        public static void AddCssClass(this WebControl control, string css)
        {
            if (!control.CssClass.Split(' ').Contains(css))
                control.CssClass = (control.CssClass + " " + css).Trim();
        }

        public static void RemoveCssClass(this WebControl control, string css)
        {
            control.CssClass = string.Join(" ", control.CssClass.Split(' ').Where(c => c != "" && c != css));
        }
    }
}
