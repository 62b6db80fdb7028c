using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// the debtors age and assisted reports: per account (patient), figures from its ledger lines (pal_Account) as at a date.
    /// A line counts from its dateOfService, the date the ledger orders it by (a credit note or a reversal carries the date of the
    /// line it cancels). Signs as the ledger holds them: bills (TI), debit journals (DJ) and reversals positive; payments (PM),
    /// credit journals (CJ) and credit notes (CN) negative. The assistants' lines (PA payment, CA credit) are not the patient's
    /// debt and count only in the assisted report, as in GetAccountBalance.
    /// </summary>
    public static partial class xData
    {
        /// <summary>the last report made on each connection, which the result methods read</summary>
        private static readonly Dictionary<bool, DataTable> debtorsReports = new Dictionary<bool, DataTable>();

        private static readonly string[] ageReportColumns = { "Name", "Surname", "MedicalAid", "PatientNum", "LiableP", "LiableS", "Unallocated", "Invoiced",
            "Paid", "Due", "Current", "d30", "d60", "d90", "DateInvoiced", "DatePaid" };
        private static readonly string[] assistedReportColumns = { "MainMember", "Due", "DueAssistant", "PayAssistant", "DueSpecialist", "PaySpecialist", "PatientNum" };

        /// <summary>a ledger line, as much of it as the reports read</summary>
        private class ReportLine
        {
            public int recId, surfaceItemId, patientNumber;
            public string type, modifier, allocatedReference, allocatedAssistReference, name, surname, patientName, patientSurname, medicalAid;
            public decimal amount, allocated, allocatedAssist, liablePat, liableMed;
            public bool isVisible;
            public DateTime date;
        }

        /// <summary>
        /// makes the debtors report as at a date and keeps it for CreateDebtorsAgeReportResult and CreateDebtorsAssistedReportResult:
        /// a row an account that owes or is owed (Due or Unallocated not 0) or has assistants' lines. Per account:
        /// Due = the sum of its lines (less PA, CA), as GetAccountBalance gives it; Paid = what payments and credit journals took off,
        /// less their reversals; Invoiced = Due + Paid (bills and debit journals less credit notes). Each bill or other debit line
        /// still owes its amount less what was allocated to it by the date (allocatedReference "creditId:amount", an entry without
        /// an amount standing for the whole), put in the bucket of its age in 30-day steps (Current, d30, d60, d90; periods 1 to 4
        /// buckets, the last taking the older); Unallocated = Due less the buckets (credit not set against a line, negative).
        /// LiableP / LiableS = the patient's and scheme's share of the visible debit lines as the ledger holds them.
        /// Assistants' lines are the bills with modifier 0009 (assistant) and 0008 (specialist): Pay = what was allocated to them
        /// from assistant payments by the date (allocatedAssistReference), Due = their amount less that.
        /// </summary>
        public static DataTable CreateDebtorsAgeReport(DateTime asAt, int periods, bool central)
        {
            periods = Math.Max(1, Math.Min(4, periods));
            DateTime day = asAt.Date;
            List<ReportLine> lines = ReadReportLines(central);
            Dictionary<int, ReportLine> byId = lines.ToDictionary(l => l.recId);

            DataTable report = new DataTable("DebtorsReport");
            report.Columns.Add("AccountId", typeof(int));
            foreach (string c in ageReportColumns.Concat(assistedReportColumns).Distinct())
                report.Columns.Add(c, c == "PatientNum" ? typeof(int) : c.StartsWith("Date") ? typeof(DateTime) : c == "Name" || c == "Surname" || c == "MedicalAid" || c == "MainMember" ? typeof(string) : typeof(decimal));
            report.Columns.Add("IsAssisted", typeof(bool));

            foreach (IGrouping<int, ReportLine> account in lines.Where(l => l.date.Date <= day).GroupBy(l => l.surfaceItemId))
            {
                List<ReportLine> own = account.Where(l => l.type != "PA" && l.type != "CA").ToList();
                decimal due = own.Sum(l => l.amount);
                decimal paid = -own.Where(l => l.type == "PM" || l.type == "CJ").Sum(l => l.amount);
                decimal[] buckets = new decimal[4];
                decimal liableP = 0, liableS = 0;
                foreach (ReportLine l in own.Where(l => l.amount > 0))
                {
                    decimal owing = Math.Max(0, Math.Min(l.amount, l.amount - AllocatedAsAt(l.allocated, l.allocatedReference, byId, day)));
                    buckets[Math.Min((day - l.date.Date).Days / 30, periods - 1)] += owing;
                    if (l.isVisible) { liableP += l.liablePat; liableS += l.liableMed; }
                }
                decimal unallocated = due - buckets.Sum();

                decimal[] assist = new decimal[4];
                foreach (ReportLine l in own.Where(l => l.type == "TI" && l.isVisible && (l.modifier == "0009" || l.modifier == "0008")))
                {
                    decimal pay = Math.Max(0, Math.Min(l.amount, AllocatedAsAt(l.allocatedAssist, l.allocatedAssistReference, byId, day)));
                    int at = l.modifier == "0009" ? 0 : 2;
                    assist[at] += l.amount - pay;
                    assist[at + 1] += pay;
                }
                bool isAssisted = assist.Any(a => a != 0) || account.Any(l => l.type == "PA" || l.type == "CA");
                if (due == 0 && unallocated == 0 && !isAssisted) continue;

                ReportLine who = account.OrderByDescending(l => l.patientSurname != "" || l.surname != "").ThenByDescending(l => l.recId).First();
                DataRow row = report.NewRow();
                row["AccountId"] = account.Key;
                row["Name"] = who.patientName != "" || who.patientSurname != "" ? who.patientName : who.name;
                row["Surname"] = who.patientName != "" || who.patientSurname != "" ? who.patientSurname : who.surname;
                row["MainMember"] = (who.name + " " + who.surname).Trim();
                row["MedicalAid"] = who.medicalAid;
                row["PatientNum"] = who.patientNumber;
                row["LiableP"] = liableP;
                row["LiableS"] = liableS;
                row["Unallocated"] = unallocated;
                row["Invoiced"] = due + paid;
                row["Paid"] = paid;
                row["Due"] = due;
                row["Current"] = buckets[0];
                row["d30"] = buckets[1];
                row["d60"] = buckets[2];
                row["d90"] = buckets[3];
                row["DateInvoiced"] = LastDate(own.Where(l => l.type == "TI" || l.type == "DJ"));
                row["DatePaid"] = LastDate(own.Where(l => l.type == "PM" && l.amount < 0));
                row["DueAssistant"] = assist[0];
                row["PayAssistant"] = assist[1];
                row["DueSpecialist"] = assist[2];
                row["PaySpecialist"] = assist[3];
                row["IsAssisted"] = isAssisted;
                report.Rows.Add(row);
            }
            report.DefaultView.Sort = "Surname, Name, AccountId";
            report = report.DefaultView.ToTable();
            lock (debtorsReports) debtorsReports[central] = report;
            return report.Copy();
        }

        /// <summary>the accounts of the last debtors report that owe or are owed, with the age report's columns</summary>
        public static DataTable CreateDebtorsAgeReportResult(bool central)
        {
            return DebtorsReportPart(central, "Due <> 0 OR Unallocated <> 0", ageReportColumns);
        }

        /// <summary>the accounts of the last debtors report that have assistants' lines, with the assisted report's columns</summary>
        public static DataTable CreateDebtorsAssistedReportResult(bool central)
        {
            return DebtorsReportPart(central, "IsAssisted = true", assistedReportColumns);
        }

        private static DataTable DebtorsReportPart(bool central, string filter, string[] columns)
        {
            DataTable report;
            lock (debtorsReports)
            {
                if (!debtorsReports.TryGetValue(central, out report))
                    report = CreateDebtorsAgeReport(DateTime.Now, 4, central);
                return new DataView(report, filter, "", DataViewRowState.CurrentRows).ToTable(report.TableName, false, columns);
            }
        }

        /// <summary>the amount allocated to a line less the entries of its reference from credits dated after the day</summary>
        private static decimal AllocatedAsAt(decimal allocated, string reference, Dictionary<int, ReportLine> byId, DateTime day)
        {
            decimal later = 0;
            foreach (string entry in (reference ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] part = entry.Split(':');
                int id;
                ReportLine credit;
                if (!int.TryParse(part[0].Trim(), out id) || !byId.TryGetValue(id, out credit) || credit.date.Date <= day) continue;
                decimal amount;
                later += part.Length > 1 && decimal.TryParse(part[1], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) ? amount : allocated;
            }
            return allocated - later;
        }

        private static object LastDate(IEnumerable<ReportLine> lines)
        {
            return lines.Any() ? (object)lines.Max(l => l.date) : DBNull.Value;
        }

        private static List<ReportLine> ReadReportLines(bool central)
        {
            List<ReportLine> lines = new List<ReportLine>();
            using (MySqlConnection conn = OpenConnection(central))
            using (MySqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT `recId`,`surfaceItemId`,`patientNumber`,COALESCE(`procedureType`,''),COALESCE(`modifier1`,''),COALESCE(`allocatedReference`,''),"
                    + "COALESCE(`allocatedAssistReference`,''),COALESCE(`name`,''),COALESCE(`surname`,''),COALESCE(`patientName`,''),COALESCE(`patientSurname`,''),"
                    + "COALESCE(NULLIF(`medAidName`,''),`medCode`,''),`amount`,`allocated`,`allocatedAssist`,`liablePat`,`liableMed`,`isVisible`,`dateOfService` FROM `pal_Account`";
                using (MySqlDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                        lines.Add(new ReportLine
                        {
                            recId = r.GetInt32(0), surfaceItemId = r.GetInt32(1), patientNumber = r.GetInt32(2), type = r.GetString(3), modifier = r.GetString(4),
                            allocatedReference = r.GetString(5), allocatedAssistReference = r.GetString(6), name = r.GetString(7), surname = r.GetString(8),
                            patientName = r.GetString(9), patientSurname = r.GetString(10), medicalAid = r.GetString(11), amount = r.GetDecimal(12),
                            allocated = r.GetDecimal(13), allocatedAssist = r.GetDecimal(14), liablePat = r.GetDecimal(15), liableMed = r.GetDecimal(16),
                            isVisible = r.GetBoolean(17), date = r.IsDBNull(18) ? DateTime.MinValue : r.GetDateTime(18)
                        });
            }
            return lines;
        }
    }
}
