/*
 * Runs a named stored procedure on the chosen connection and returns its rows, either as a table
 * or as objects of the type. Each parameter value passes through DbValue, so null and MinValue
 * dates become NULL and enums become integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using framework_library;
using MySqlConnector;

namespace framework_business
{
    public static partial class xData
    {
        /// <summary>the rows of a stored procedure, its parameters named by paramDisplayName</summary>
        public static DataTable GetTypedTableByProc(string keyField, Type type, string procName, List<oDynamicParam> parameters, string prefix, bool central = false)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = procName;
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (oDynamicParam p in parameters)
                    cmd.Parameters.AddWithValue("@" + p.paramDisplayName, DbValue(p.paramObject));
                // The rows are fully loaded before the connection closes.
                return Fill(cmd);
            }
        }

        public static ArrayList GetTypedCollectionByProc(string keyField, Type type, string procName, List<oDynamicParam> parameters, string prefix, bool central = false)
        {
            return ToObjects(GetTypedTableByProc(keyField, type, procName, parameters, prefix, central), type);
        }
    }
}
