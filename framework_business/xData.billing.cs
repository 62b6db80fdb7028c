using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace framework_business
{
    /// <summary>the patient ledger (pal_Account): balances and the invoice, receipt and sequence numbers of its lines</summary>
    public static partial class xData
    {
        /// <summary>
        /// the account's balance: the sum of its lines' amounts, hidden lines included (a credit note or reversal and the line
        /// it hides cancel out), less the assistants' lines (PA, CA), which are not the patient's debt
        /// </summary>
        public static decimal GetAccountBalance(int surfaceItemId, bool central)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COALESCE(SUM(`amount`),0) FROM `pal_Account` WHERE `surfaceItemId`=@id AND COALESCE(`procedureType`,'') NOT IN ('PA','CA')";
                cmd.Parameters.AddWithValue("@id", surfaceItemId);
                return Convert.ToDecimal(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// the invoice number of a bill: the lines of one patient on one date of service at one place of service for one
        /// primary diagnosis go on one invoice, so an invoice that already holds such a line gives its number; otherwise the
        /// next number of the invoice series
        /// </summary>
        public static int GetInvoiceNo(DateTime dateOfService, int surfaceItemId, int placeOfService, string icd1, bool central)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT `invoiceNo` FROM `pal_Account` WHERE `surfaceItemId`=@id AND DATE(`dateOfService`)=@date AND `placeOfService`=@pos"
                    + " AND COALESCE(`icd1`,'')=@icd AND `procedureType`='TI' AND `isVisible`=1 AND `invoiceNo`>0 ORDER BY `recId` DESC LIMIT 1";
                cmd.Parameters.AddWithValue("@id", surfaceItemId);
                cmd.Parameters.AddWithValue("@date", dateOfService.Date);
                cmd.Parameters.AddWithValue("@pos", placeOfService);
                cmd.Parameters.AddWithValue("@icd", icd1 ?? "");
                object found = cmd.ExecuteScalar();
                if (found != null && found != DBNull.Value) return Convert.ToInt32(found);
            }
            return NextNumber("invoice", central);
        }

        /// <summary>the next sequence of an account's lines on a date of service (1 for the first line of the date)</summary>
        public static int GetNextSequence(DateTime dateOfService, int surfaceItemId, bool central)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT COALESCE(MAX(`sequence`),0)+1 FROM `pal_Account` WHERE `surfaceItemId`=@id AND DATE(`dateOfService`)=@date";
                cmd.Parameters.AddWithValue("@id", surfaceItemId);
                cmd.Parameters.AddWithValue("@date", dateOfService.Date);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>the next receipt number (payments and credit journals)</summary>
        public static int GetNextRecNo(bool central)
        {
            return NextNumber("receipt", central);
        }

        /// <summary>the next number of the invoice series for a debit journal</summary>
        public static int GetNextInvNo(bool central)
        {
            return NextNumber("invoice", central);
        }

        /// <summary>takes the next number of a series in one statement, so that two requests never get the same one</summary>
        private static int NextNumber(string numberType, bool central)
        {
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "UPDATE `pal_AccountNumber` SET `lastNumberUsed`=LAST_INSERT_ID(`lastNumberUsed`+1) WHERE `numberType`=@type";
                cmd.Parameters.AddWithValue("@type", numberType);
                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = "SELECT LAST_INSERT_ID()";
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
                cmd.CommandText = "INSERT INTO `pal_AccountNumber` (`numberType`,`lastNumberUsed`) VALUES (@type,1)";
                cmd.ExecuteNonQuery();
                return 1;
            }
        }

        /// <summary>
        /// rows by criteria as a table whose values may be changed (for binding after rewriting a column); cols names the
        /// columns to read, null or empty for all
        /// </summary>
        public static DataTable GetDynamicByCriteriaSpecific(string keyField, Type type, string fields, string values, string orderBy, string prefix, List<string> cols = null, bool central = false)
        {
            DataTable table = Select(type, fields, values, orderBy, prefix, central, false);
            if (cols != null && cols.Count > 0)
                foreach (DataColumn c in table.Columns.Cast<DataColumn>().ToList())
                    if (!cols.Any(n => string.Equals(n.Trim(), c.ColumnName, StringComparison.OrdinalIgnoreCase)))
                        table.Columns.Remove(c);
            foreach (DataColumn c in table.Columns)
            {
                c.ReadOnly = false;
                c.AutoIncrement = false;
                if (c.DataType == typeof(string)) c.MaxLength = -1;
            }
            return table;
        }
    }
}
