/*
 * Maps typed objects to MySQL tables by reflection. A type named oX lives in the table prefix + X,
 * its public read-write properties are the columns, and the member named by keyField is the key.
 * Reads build a SELECT from comma-separated field and value lists through Where and OrderBy, then
 * turn the rows into objects through utils.ConvertDataTableToList. Writes build INSERT or UPDATE
 * statements over every member but the key. Values travel as parameters, while column names pass
 * Column's identifier check. Reads and writes open a connection per call; only the collection
 * methods share one transaction over many rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// the data layer: typed objects in and out of the tables named prefix + type name less its leading "o"
    /// </summary>
    public static partial class xData
    {
        /* connections ------------------------ */
        public static MySqlConnection OpenConnection(bool central)
        {
            // central picks the central connection string, else the site one. The connection is
            // returned open, and the caller disposes it.
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings[central ? "central" : "site"].ConnectionString);
            conn.Open();
            return conn;
        }

        public static string TableName(Type type, string prefix)
        {
            // Only a leading lowercase o is dropped: oSurfaceItem with prefix pal_ gives
            // `pal_SurfaceItem`.
            string name = type.Name.StartsWith("o") ? type.Name.Substring(1) : type.Name;
            return "`" + prefix + name + "`";
        }

        /* members ------------------------ */
        public static List<PropertyInfo> Members(Type type)
        {
            // Columns are the public instance properties with both getter and setter and no index
            // parameters; read-only properties are never written.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToList();
        }

        private static PropertyInfo Member(Type type, string name)
        {
            // Names match regardless of case and with spaces trimmed, so criteria and sort fields
            // can be written in any case.
            return Members(type).FirstOrDefault(p => string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static string Column(Type type, string name)
        {
            // A name that matches a member takes the member's own spelling. Any other name is used
            // as given, but it must still be a plain identifier or ArgumentException is thrown.
            PropertyInfo p = Member(type, name);
            string col = p != null ? p.Name : name.Trim();
            if (!Regex.IsMatch(col, "^[A-Za-z_][A-Za-z0-9_]*$")) throw new ArgumentException("invalid field " + name);
            return "`" + col + "`";
        }

        /// <summary>a value for the database from a member's value</summary>
        public static object DbValue(object value)
        {
            // Null and DateTime.MinValue both become NULL, so an unset date is stored empty; enums
            // are stored as their int.
            if (value == null) return DBNull.Value;
            if (value is DateTime && (DateTime)value == DateTime.MinValue) return DBNull.Value;
            if (value.GetType().IsEnum) return Convert.ToInt32(value);
            return value;
        }

        /// <summary>a criterion's text as the member's type</summary>
        private static object TypedValue(Type type, string field, string value)
        {
            // Unknown fields keep the text; a nullable member converts to its underlying type.
            PropertyInfo p = Member(type, field);
            if (p == null) return value;
            Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            if (t == typeof(string)) return value;
            // Bool criteria are true only for 1 or true. This is checked before the empty case, so
            // an empty value means false, not NULL.
            if (t == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            // An empty value for any other non-string type becomes NULL, which an = comparison
            // matches in no row.
            if (value == "") return DBNull.Value;
            if (t == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.InvariantCulture);
            if (t.IsEnum) return int.Parse(value);
            try { return Convert.ChangeType(value, t, CultureInfo.InvariantCulture); }
            catch (FormatException) { return DBNull.Value; } // a text that is no number finds no row, as the database would say
        }

        /* criteria: "f1,f2" matched by position with "v1,v2"; "~<>" not equal, "~>" greater than; begins uses LIKE 'v%' */
        private static string Where(Type type, string fields, string values, bool begins, MySqlCommand cmd)
        {
            // No fields means no WHERE, so every row is read.
            if (string.IsNullOrEmpty(fields) || fields.Trim() == "") return "";
            string[] f = fields.Split(',');
            // E.g. fields invoiceNo,isVisible,procedureType with values 123,1,TI give three
            // conditions, and field code with values a,b compares code to a,b. A field without a
            // value gets an empty one.
            string[] v = (values ?? "").Split(new[] { ',' }, f.Length); // the last field takes the rest, commas and all
            List<string> parts = new List<string>();
            for (int i = 0; i < f.Length; i++)
            {
                string value = i < v.Length ? v[i] : "";
                string op = "=";
                // ~<>5 gives <> 5 and ~>5 gives > 5; these prefixes win over begins. Otherwise
                // begins makes a LIKE on the value plus %.
                if (value.StartsWith("~<>")) { op = "<>"; value = value.Substring(3); }
                else if (value.StartsWith("~>")) { op = ">"; value = value.Substring(2); }
                else if (begins) { op = "LIKE"; value = value + "%"; }
                // Parameters are numbered by position, @p0, @p1 and so on, so the same field may
                // appear twice.
                string param = "@p" + i;
                parts.Add(Column(type, f[i]) + " " + op + " " + param);
                // LIKE values are bound as text; the rest are converted to the member's type by
                // TypedValue.
                cmd.Parameters.AddWithValue(param, op == "LIKE" ? value : TypedValue(type, f[i], value));
            }
            return " WHERE " + string.Join(" AND ", parts);
        }

        private static string OrderBy(Type type, string orderBy)
        {
            if (string.IsNullOrEmpty(orderBy) || orderBy.Trim() == "") return "";
            List<string> parts = new List<string>();
            foreach (string item in orderBy.Split(','))
            {
                // Each item is a field, optionally followed by desc; any other second word, such
                // as asc, sorts ascending.
                string[] words = item.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string dir = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? " DESC" : "";
                parts.Add(Column(type, words[0]) + dir);
            }
            return " ORDER BY " + string.Join(",", parts);
        }

        private static DataTable Select(Type type, string fields, string values, string orderBy, string prefix, bool central, bool begins)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                // Where adds its parameters to this command, so the filter and its values belong
                // to the same command.
                string where = Where(type, fields, values, begins, cmd);
                cmd.CommandText = "SELECT * FROM " + TableName(type, prefix) + where + OrderBy(type, orderBy);
                return Fill(cmd);
            }
        }

        public static DataTable Fill(MySqlCommand cmd)
        {
            DataTable table = new DataTable();
            // Load reads every row before the reader closes; the connection stays with the caller.
            using (MySqlDataReader reader = cmd.ExecuteReader())
                table.Load(reader);
            foreach (DataColumn c in table.Columns) c.AllowDBNull = true; // the NOT NULL rules stay in the database: a caller may add rows
            return table;
        }

        /// <summary>the rows of a table as objects of the type, members matched to columns by name</summary>
        public static ArrayList ToObjects(DataTable table, Type type)
        {
            return utils.ConvertDataTableToList(table, type);
        }

        /* reads ------------------------ */
        public static ArrayList GetTypedCollection(string keyField, Type type, string orderBy, string prefix, bool central = false)
        {
            return ToObjects(Select(type, "", "", orderBy, prefix, central, false), type);
        }

        public static ArrayList GetTypedByCriteriaSpecific(string keyField, Type type, string fields, string values, string orderBy = "", string prefix = "pal_", bool central = false)
        {
            return ToObjects(Select(type, fields, values, orderBy, prefix, central, false), type);
        }

        public static DataTable GetTypedByCriteriaSpecificTable(string keyField, Type type, string fields, string values, string orderBy = "", string prefix = "pal_", bool central = false)
        {
            return Select(type, fields, values, orderBy, prefix, central, false);
        }

        public static ArrayList GetTypedByCriteriaBegins(string keyField, Type type, string fields, string values, string orderBy, string prefix, bool central = false)
        {
            return ToObjects(Select(type, fields, values, orderBy, prefix, central, true), type);
        }

        public static DataTable GetTypedByCriteriaBeginsTable(string keyField, Type type, string fields, string values, string orderBy, string prefix, bool central = false)
        {
            return Select(type, fields, values, orderBy, prefix, central, true);
        }

        public static bool VerifyExists(string keyField, Type type, string fields, string values, string orderBy, string prefix, bool central = false)
        {
            // Counts the rows of the full select; orderBy does not change the answer.
            return Select(type, fields, values, orderBy, prefix, central, false).Rows.Count > 0;
        }

        /* writes ------------------------ */
        private static int Insert(MySqlConnection conn, MySqlTransaction tx, string keyField, Type type, object obj, string prefix)
        {
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                List<string> cols = new List<string>();
                // Every member but the key is inserted, so the database assigns the key; parameter
                // names are the member names.
                foreach (PropertyInfo p in Members(type).Where(m => !m.Name.Equals(keyField, StringComparison.OrdinalIgnoreCase)))
                {
                    cols.Add(p.Name);
                    cmd.Parameters.AddWithValue("@" + p.Name, DbValue(p.GetValue(obj, null)));
                }
                cmd.CommandText = "INSERT INTO " + TableName(type, prefix) + " (`" + string.Join("`,`", cols) + "`) VALUES (@" + string.Join(",@", cols) + ")";
                cmd.ExecuteNonQuery();
                // The new auto-increment id, narrowed to int.
                return (int)cmd.LastInsertedId;
            }
        }

        private static bool Update(MySqlConnection conn, MySqlTransaction tx, string keyField, string keyValue, Type type, object obj, string prefix)
        {
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.Transaction = tx;
                List<string> sets = new List<string>();
                foreach (PropertyInfo p in Members(type).Where(m => !m.Name.Equals(keyField, StringComparison.OrdinalIgnoreCase)))
                {
                    // Every member but the key is set, so a member left unset on the object
                    // overwrites the stored value with its default, or NULL for null and unset
                    // dates.
                    sets.Add("`" + p.Name + "`=@" + p.Name);
                    cmd.Parameters.AddWithValue("@" + p.Name, DbValue(p.GetValue(obj, null)));
                }
                // The key's parameter name is kept apart from the member parameters, which are
                // named after members.
                cmd.Parameters.AddWithValue("@key__", TypedValue(type, keyField, keyValue));
                cmd.CommandText = "UPDATE " + TableName(type, prefix) + " SET " + string.Join(",", sets) + " WHERE " + Column(type, keyField) + "=@key__";
                // True when the update affected a row.
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        public static int SaveTyped(string keyField, Type type, object obj, string prefix = "pal_", bool central = false)
        {
            // Returns the new row's id, which callers set back as recId.
            using (MySqlConnection conn = OpenConnection(central))
                return Insert(conn, null, keyField, type, obj, prefix);
        }

        public static bool UpdateTyped(string keyField, string keyValue, Type type, object obj, string prefix = "pal_", bool central = false)
        {
            using (MySqlConnection conn = OpenConnection(central))
                return Update(conn, null, keyField, keyValue, type, obj, prefix);
        }

        /// <summary>deletes the rows whose key field holds the value; true once the delete has run, whether or not rows matched</summary>
        public static bool DeleteTyped(string keyField, string keyValue, Type type, string prefix = "pal_", bool central = false)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                // Every row whose key field holds the value is deleted.
                cmd.CommandText = "DELETE FROM " + TableName(type, prefix) + " WHERE " + Column(type, keyField) + "=@key";
                cmd.Parameters.AddWithValue("@key", TypedValue(type, keyField, keyValue));
                cmd.ExecuteNonQuery();
                return true;
            }
        }

        /// <summary>saves every object of the collection in one transaction</summary>
        public static bool SaveTypedCollection(string keyField, Type type, IEnumerable objects, string prefix = "pal_", bool central = false)
        {
            return InTransaction(central, (conn, tx) => { foreach (object obj in objects) Insert(conn, tx, keyField, type, obj, prefix); });
        }

        /// <summary>updates every object of the collection, by its key, in one transaction</summary>
        public static bool UpdateTypedCollection(string keyField, Type type, IEnumerable objects, string prefix = "pal_", bool central = false)
        {
            PropertyInfo key = Member(type, keyField);
            // Each object's key is read from its key member and turned into invariant text, which
            // Update parses back to the member's type.
            return InTransaction(central, (conn, tx) => { foreach (object obj in objects) Update(conn, tx, keyField, Convert.ToString(key.GetValue(obj, null), CultureInfo.InvariantCulture), type, obj, prefix); });
        }

        /// <summary>
        /// An exception from work skips Commit, and disposing the uncommitted transaction rolls it
        /// back, so a failed collection call keeps none of its rows.
        /// </summary>
        private static bool InTransaction(bool central, Action<MySqlConnection, MySqlTransaction> work)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlTransaction tx = conn.BeginTransaction())
            {
                work(conn, tx);
                tx.Commit();
                return true;
            }
        }
    }
}
