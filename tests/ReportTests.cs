/*
 * Drives the debtors reports module through a browser over a ledger built on the account enquiry
 * page or written straight into pal_Account, then checks each report's shown rows, its .xlsx
 * export and the figures xData's report methods return. Bill and Transaction post procedures,
 * payments and journals for an account opened by BillingTests.Open, and LineId finds the line ids
 * they are allocated to. ReportsPage makes a canvas page carrying the module, Show picks and
 * generates a report there, and Rows and Export read it back as cell texts or a DataTable that
 * Figures flattens into a "|"-joined string. The age-bucket test skips the pages, saving lines
 * with Line and Allocate and calling CreateDebtorsAgeReport directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using framework_business;
using framework_library;
using Xunit;

namespace palette.tests
{
    /// <summary>the debtors reports module on a canvas page, over the ledger the account enquiry writes</summary>
    public class ReportTests
    {
        /// <summary>
        /// borrows BillingTests' field-dictionary builder so form posts are built the same way in
        /// both test classes.
        /// </summary>
        private static Dictionary<string, string> F(params string[] pairs) { return BillingTests.F(pairs); }

        private static object Q(string sql, params object[] args) { return Db.Scalar(sql, args); }

        /// <summary>
        /// dates are typed into the pages as day/month/year, e.g. 5 March 2001 goes as 05/03/2001.
        /// </summary>
        private static string D(DateTime date) { return date.ToString("dd/MM/yyyy"); }

        /// <summary>
        /// the newest line of the patient's account that meets the condition, taken as the highest
        /// recId; the condition is pasted into the SQL as text, so it must be a valid fragment such
        /// as procedureCode='A' plus the tag.
        /// </summary>
        private static int LineId(BillingTests.Patient p, string where)
        {
            return Convert.ToInt32(Q("SELECT MAX(recId) FROM pal_Account WHERE surfaceItemId=@0 AND " + where, p.item));
        }

        /// <summary>a bill of one procedure (with the specialist assistant's modifier 0008 if asked) finalised on the account page</summary>
        private static void Bill(BillingTests.Patient p, string procedure, DateTime date, bool assisted = false)
        {
            Browser b = p.b;
            b.Get("/pages/enquiry");
            b.Click("btnNewBilling");
            // the code is posted with the test's tag appended, so procedure A is stored as A plus
            // the tag, which is what LineId later searches for.
            b.PostBack("txtBillingCode", "", F("txtBillingCode", procedure + p.t, "txtBillingDate", D(date)));
            // with assistance, modifier 0008 and the assistant (the patient's assistant, _AS and
            // the tag) are added first, and the line is posted through btnPostModifier instead of
            // btnPost.
            if (assisted)
            {
                b.Click("btnMods");
                b.PostBack("ddBillingModifier", "", F("ddBillingModifier", "0008"));
                b.PostBack("ddModAssistant", "", F("ddModAssistant", p.assistant + "_AS" + p.t));
                b.Click("btnAddModifier");
                b.Click("btnPostModifier", F("txtBillingDate", D(date), "ddBillingDoctor", p.doctor.ToString()));
            }
            else
                b.Click("btnPost", F("txtBillingDate", D(date), "ddBillingDoctor", p.doctor.ToString()));
            // the date is sent again on finalising; asserting the success text stops the test at a
            // bill that failed.
            b.Click("btnFinaliseBill", F("txtBillingDate", D(date)));
            Assert.Contains("Billing was successfully finalised.", b.Html);
        }

        /// <summary>a payment (method EFT, CASH...) or a journal (CRED, DEB) posted on the account page, allocated to a line if given</summary>
        private static void Transaction(BillingTests.Patient p, string method, decimal amount, DateTime date, int allocateTo = 0)
        {
            Browser b = p.b;
            b.Get("/pages/enquiry");
            b.PostBack("lnkNewPayment");
            // journals first switch the transaction type to 2 by postback; payments keep the
            // page's default type.
            if (method == "CRED" || method == "DEB") b.PostBack("ddTransactionType", "", F("ddTransactionType", "2"));
            Dictionary<string, string> fields = F("ddPaymentMethod", method, "txtPaymentAmount", amount.ToString("0.00"), "txtPaymentDate", D(date), "ddPaymentDoctor", p.doctor.ToString());
            // only a positive id allocates; 0 leaves the amount unallocated on the account.
            if (allocateTo > 0) fields["lstBillings"] = allocateTo.ToString();
            b.Click("btnTakePayment", fields);
            Assert.Contains("New Transaction was successfully posted.", b.Html);
        }

        private static void LedgerLink(BillingTests.Patient p, string rowText, string link)
        {
            // reloads the enquiry page so the ledger grid is current, then posts back the link
            // CanvasTests.RowLink finds in the row holding rowText.
            p.b.Get("/pages/enquiry");
            p.b.PostBack(CanvasTests.RowLink(p.b, rowText, link));
        }

        /// <summary>a canvas page holding the debtors reports module (its page's address)</summary>
        private static string ReportsPage(string t)
        {
            // the canvas name reports~tag is the address returned below; the metadata row links
            // module 28 to it at sequence 1.
            int canvas = xData.SaveTyped("recId", typeof(oCanvas), new oCanvas { name = "reports~" + t, display = "Reports " + t, isActive = true, isPanelShown = true });
            xData.SaveTyped("recId", typeof(oCanvasMetaData), new oCanvasMetaData { canvasId = canvas, moduleId = 28, isActive = true, sequence = 1 });
            return "/pages/reports~" + t;
        }

        /// <summary>a report chosen on the page and shown (the statement history is only exported)</summary>
        private static void Show(Browser b, string page, string report, Dictionary<string, string> dates = null)
        {
            b.Get(page);
            // the age report is the page's default, so only the other reports are chosen by
            // postback on ddReportType.
            if (report != "Debtors Age Report") b.PostBack("ddReportType", "", F("ddReportType", report));
            // dates, if given, go with the generate click as the From and To fields.
            if (report != "Statement History") b.Click("btnGenerate", dates);
        }

        /// <summary>the shown report exported: the .xlsx it downloads, as a table</summary>
        private static DataTable Export(Browser b, Dictionary<string, string> dates = null)
        {
            // the export link runs as an asynchronous postback of the upReports panel, with the
            // same dates the report was generated with.
            b.Async("upReports", "lnkExportToExcel", dates);
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", b.ContentType.ToLower());
            // getDataTableFromExcel reads from a path, so the body goes to a uniquely named temp
            // file that finally deletes even when reading throws.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            File.WriteAllBytes(file, b.Body);
            try { return utils.getDataTableFromExcel(file); }
            finally { File.Delete(file); }
        }

        /// <summary>the cells' texts of the table rows that hold the text</summary>
        private static List<string[]> Rows(Browser b, string text)
        {
            // takes each <tr>...</tr> span lazily and keeps those whose raw HTML contains text, so
            // text may hold markup such as a whole <td> cell; each <td> then has its tags
            // stripped, entities decoded and spaces trimmed, e.g. <td><b>1&amp;2</b></td> gives
            // 1&2.
            return Regex.Matches(b.Html, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Where(r => r.Value.Contains(text))
                .Select(r => Regex.Matches(r.Value, "<td>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()).ToArray()).ToList();
        }

        private static string Figures(DataRow row, params string[] columns)
        {
            // each named column parsed and written with two decimals, joined by "|"; e.g. 50 and
            // 144 give 50.00|144.00.
            return string.Join("|", columns.Select(c => utils.DecimalParse(row[c]).ToString("0.00")));
        }

        /// <summary>
        /// sums every account's lines except types PA and CA, so it is compared with totals the
        /// reports take over the whole ledger, not this patient alone.
        /// </summary>
        private static decimal LedgerTotal() { return Convert.ToDecimal(Q("SELECT COALESCE(SUM(amount),0) FROM pal_Account WHERE COALESCE(procedureType,'') NOT IN ('PA','CA')")); }

        [Fact]
        public void AgeAndAssistedReportsAndStatementHistoryShowAndExportTheLedgersFigures()
        {
            BillingTests.Patient p = BillingTests.Open();
            string t = p.t;
            DateTime today = DateTime.Today;
            // A 100 (100 days old), B 120 with its specialist assistant's 0008 line 24 (45 days), C 80 (today), credited
            Bill(p, "A", today.AddDays(-100));
            Bill(p, "B", today.AddDays(-45), true);
            Bill(p, "C", today);
            // EFT 50 is allocated to A's line, the CASH 30 is left unallocated, and the debit
            // journal of 40 is dated 70 days back.
            Transaction(p, "EFT", 50, today.AddDays(-10), LineId(p, "procedureCode='A" + t + "'"));
            Transaction(p, "CASH", 30, today);
            Transaction(p, "DEB", 40, today.AddDays(-70));
            // the credit note takes C's 80 back from its ledger row.
            LedgerLink(p, "C-procedure " + t, "lnkCreditNote");
            Assert.Contains("The Credit Note was successfully applied.", p.b.Html);
            // from the assisted billings list 10 is paid to the assistant and allocated to the
            // line carrying modifier 0008.
            p.b.PostBack("lnkAssistedBillings");
            p.b.PostBack(CanvasTests.RowLink(p.b, "Assist" + t, "lnkPayAssisted"));
            p.b.Click("btnTakePaymentAssist", F("ddPaymentAssistMethod", "EFT", "txtPaymentAssistAmount", "10.00", "txtPaymentAssistDate", D(today),
                "lstBillingsAssist", LineId(p, "modifier1='0008'").ToString(), "ddPaymentAssistDoctor", p.doctor.ToString()));
            Assert.Contains("New Assistant Payment was successfully posted.", p.b.Html);
            p.b.Get("/pages/enquiry");
            // the statement made here is the one the Statement History check at the end finds.
            p.b.Click("btnCreateStatement");
            Assert.Equal(204m, xData.GetAccountBalance(p.item, false));

            // due 204 = invoiced 284 (100 + 144 + 80 - 80 + 40) less paid 80; A owes 50 (90 days), B 144 (30), the debit note 40 (60),
            // and the cash is unallocated; the patient owes A's 50, the scheme B's 144
            Browser b = p.b;
            string page = ReportsPage(t), day = D(today);
            Show(b, page, "Debtors Age Report");
            // cells in order: names and scheme, liable by patient and by scheme, unallocated,
            // invoiced, paid, due, the current, 30, 60 and 90 day buckets, then two dates equal to
            // today.
            Assert.Equal(new[] { "Thandi", "Nkosi" + t, "Scheme " + t, "50.00", "144.00", "-30.00", "284.00", "80.00", "204.00", "0.00", "144.00", "40.00", "50.00", day, day },
                Rows(b, "Nkosi" + t).Single());
            // the totals row, matched without crossing a closing </tr>, is styled bold.
            Assert.Contains("font-weight:bold", Regex.Match(b.Html, "<tr>(?:(?!</tr>).)*Totals:.*?</tr>", RegexOptions.Singleline).Value);
            // its ninth cell, where the patient row holds due 204, equals the whole ledger's sum.
            Assert.Equal(LedgerTotal(), decimal.Parse(Rows(b, "Totals:").Single()[8]));
            DataTable sheet = Export(b);
            Assert.Equal("50.00|144.00|-30.00|284.00|80.00|204.00|0.00|144.00|40.00|50.00",
                Figures(sheet.Select("Surname='Nkosi" + t + "'").Single(), "LiableP", "LiableS", "Unallocated", "Invoiced", "Paid", "Due", "Current", "d30", "d60", "d90"));
            // the sheet ends in a summary row whose Name starts with "Patients: ".
            Assert.StartsWith("Patients: ", Convert.ToString(sheet.Rows[sheet.Rows.Count - 1]["Name"]));

            // the specialist assistant's line: 24 billed, 10 paid to the assistant
            Show(b, page, "Assisted Report");
            // due 204 as on the age report; the specialist's 14 is the 24 billed less the 10 paid.
            Assert.Equal(new[] { "Sipho Nkosi" + t, "204.00", "0.00", "0.00", "14.00", "10.00" }, Rows(b, "Nkosi" + t).Single());
            Assert.Equal("204.00|0.00|0.00|14.00|10.00", Figures(Export(b).Select("MainMember='Sipho Nkosi" + t + "'").Single(), "Due", "DueAssistant", "PayAssistant", "DueSpecialist", "PaySpecialist"));

            // the statement made above, with the account's balance
            Show(b, page, "Statement History");
            // this report shows no generate button, so its rows are read from the export only.
            Assert.DoesNotContain("btnGenerate", b.Html);
            // this account's export row, matched by its patient number, carries the balance the
            // statement was made with.
            DataRow statement = Export(b).Select("PatientNumber='" + p.item + "'").Single();
            Assert.Equal("Nkosi" + t + "|204.00", statement["PatientSurname"] + "|" + utils.DecimalParse(statement["CurrentBalance"]).ToString("0.00"));
        }

        [Fact]
        public void ListingsBetweenTwoDatesAndTheReconByFiscalPeriodShowAndExportTheLedgersDocuments()
        {
            BillingTests.Patient p = BillingTests.Open();
            string t = p.t;
            // a month of the last century that no other account has lines in
            DateTime month = new DateTime(1901, 1, 1).AddMonths(new Random().Next(1188));
            Bill(p, "A", month.AddDays(2));
            Bill(p, "C", month.AddDays(4));
            int a = LineId(p, "procedureCode='A" + t + "'"), c = LineId(p, "procedureCode='C" + t + "'");
            Transaction(p, "EFT", 60, month.AddDays(9), a);
            Transaction(p, "DEB", 40, month.AddDays(11));
            // the 25 credit journal is allocated to the debit journal's line.
            Transaction(p, "CRED", 25, month.AddDays(14), LineId(p, "procedureType='DJ'"));
            LedgerLink(p, "C-procedure " + t, "lnkCreditNote");
            // reversing the credit journal adds a positive PM line, read below as the payment
            // reversal.
            LedgerLink(p, "Credit - Credit journal", "lnkReversal");
            Assert.Contains("The Reversal was successfully applied.", p.b.Html);
            // first value of the field on this account's line meeting the condition; both strings
            // are pasted into the SQL.
            Func<string, string, object> no = (field, where) => Q("SELECT " + field + " FROM pal_Account WHERE surfaceItemId=@0 AND " + where, p.item);
            string invA = no("invoiceNo", "recId=" + a).ToString(), invC = no("invoiceNo", "recId=" + c).ToString();

            Browser b = p.b;
            string page = ReportsPage(t);
            // From is the month's first day and To its last, e.g. January runs 01/01 to 31/01.
            Dictionary<string, string> dates = F("txtFromDate", D(month), "txtToDate", D(month.AddMonths(1).AddDays(-1)));
            string who = "|Thandi Nkosi" + t + "|Scheme " + t + "|", dr = "|Doc" + t + ", Dr D|";
            // each entry holds the report to choose, its expected rows for this patient with cells
            // joined by "|", and the export's Amount column joined the same way.
            var listings = new[] {
                Tuple.Create("Invoicing Listings", new[] { invA + "|" + D(month.AddDays(2)) + who + "M" + t + dr + "1|0.00|100.00",
                    invC + "|" + D(month.AddDays(4)) + who + "M" + t + dr + "1|80.00|80.00" }, "100.00|80.00"),
                Tuple.Create("Debit Notes Listings", new[] { no("invoiceNo", "procedureType='DJ'") + "|" + D(month.AddDays(11)) + who + "Debit - Debit journal" + dr + "40.00" }, "40.00"),
                Tuple.Create("Credit Notes Listings", new[] { no("invoiceNo", "procedureType='CN'") + "|" + D(month.AddDays(4)) + "|CN" + who + "Credit Note" + dr + invC + "|-80.00",
                    no("receiptNo", "procedureType='CJ'") + "|" + D(month.AddDays(14)) + "|CJ" + who + "Credit - Credit journal -DEB" + dr + "0|-25.00",
                    no("receiptNo", "procedureType='PM' AND amount>0") + "|" + D(month.AddDays(14)) + "|CJ" + who + "Payment Reversal" + dr + "0|25.00" }, "-80.00|-25.00|25.00"),
                Tuple.Create("Receipts Listings", new[] { no("receiptNo", "procedureType='PM' AND amount<0") + "|" + D(month.AddDays(9)) + who + "EFT|Payment - EFT -A" + t + dr + "-60.00" }, "-60.00") };
            foreach (var listing in listings)
            {
                b.Get(page);
                b.PostBack("ddReportType", "", F("ddReportType", listing.Item1));
                // a newly chosen listing's To date defaults to today until the month's dates are
                // posted.
                Assert.Equal(D(DateTime.Today), b.Value("txtToDate"));
                b.Click("btnGenerate", dates);
                Assert.Equal(listing.Item2, Rows(b, "Nkosi" + t).Select(r => string.Join("|", r)).ToArray());
                Assert.Equal(listing.Item3, string.Join("|", Export(b, dates).Select("PatientSurname='Nkosi" + t + "'").Select(r => Figures(r, "Amount"))));
            }

            // the month: 180 invoiced, 40 debited, 80 credited (the journal and its reversal cancel), 60 received; the account's balance
            Show(b, page, "Recon");
            // the month's row, found by a cell holding exactly the yyyy-MM period.
            string[] recon = Rows(b, "<td>" + month.ToString("yyyy-MM") + "</td>").Single();
            // cells three to seven: invoices 180, debit notes 40, credit notes -80, receipts -60
            // and their sum 80 (180 + 40 - 80 - 60).
            Assert.Equal("180.00|40.00|-80.00|-60.00|80.00", string.Join("|", recon.Skip(2).Take(5)));
            // the seventh cell equals this account's balance.
            Assert.Equal(xData.GetAccountBalance(p.item, false), decimal.Parse(recon[6]));
            // the eighth cell is the second plus the month's net 80.
            Assert.Equal(decimal.Parse(recon[1]) + 80m, decimal.Parse(recon[7]));
            DataTable periods = Export(b);
            Assert.Equal("180.00|40.00|-80.00|-60.00", Figures(periods.Select("FiscalPeriod='" + month.ToString("yyyy-MM") + "'").Single(), "Invoices", "DebitNotes", "CreditNotes", "Receipts"));
            // the export's last row closes at the whole ledger's sum.
            Assert.Equal(LedgerTotal(), utils.DecimalParse(periods.Rows[periods.Rows.Count - 1]["Closing"]));
        }

        /// <summary>a ledger line (payments negative, a payment's allocatedReference its bill) and the allocation a bill then holds</summary>
        private static int Line(int item, string type, decimal amount, DateTime date, string reference = "")
        {
            // saves a visible line straight into the ledger, surnamed Age plus the account id so
            // CreateDebtorsAgeReportResult rows can be picked by surname; returns the line's
            // recId.
            return xData.SaveTyped("recId", typeof(oAccount), new oAccount { surfaceItemId = item, procedureType = type, amount = amount, dateOfService = date,
                isVisible = true, allocatedReference = reference, patientSurname = "Age" + item });
        }

        private static void Allocate(int bill, int payment, decimal amount)
        {
            // sets the bill's allocated amount and records payment:amount, e.g. 150 from payment
            // 812 is stored as 812:150.
            Q("UPDATE pal_Account SET allocated=@1, allocatedReference=@2 WHERE recId=@0", bill, amount, payment + ":" + amount);
        }

        [Fact]
        public void AgeBucketsAreThirtyDayStepsOfWhatEachLineStillOwesAsAtTheDate()
        {
            // a random account id from 700000000 to 799999999 for every line of this test.
            int item = 700000000 + new Random().Next(100000000);
            DateTime day = new DateTime(2000, 6, 30);
            Line(item, "TI", 100, day.AddDays(-29));
            Line(item, "TI", 200, day.AddDays(-30));
            Line(item, "TI", 300, day.AddDays(-59));
            int b400 = Line(item, "TI", 400, day.AddDays(-60)), b500 = Line(item, "TI", 500, day.AddDays(-90));
            // dated a day after the report date, so it counts only once the date moves on.
            Line(item, "TI", 50, day.AddDays(1));
            // 150 paid ten days before the date against the 500 bill leaves it owing 350.
            Allocate(b500, Line(item, "PM", -150, day.AddDays(-10), b500.ToString()), 150);
            Allocate(b400, Line(item, "PM", -70, day.AddDays(5), b400.ToString()), 70);
            // an unallocated -25; the PA line of -30 counts in neither Paid nor Unallocated.
            Line(item, "PM", -25, day.AddDays(-1));
            Line(item, "PA", -30, day.AddDays(-1));

            // the age report at a date with a number of periods, read for this account only.
            Func<DateTime, int, string> report = (at, periods) => Figures(xData.CreateDebtorsAgeReport(at, periods, false).Select("AccountId=" + item).Single(),
                "Current", "d30", "d60", "d90", "Unallocated", "Invoiced", "Paid", "Due");
            // 29 days is current, 30 and 59 days 30, 60 days 60, 90 days 90; the payment 5 days later is not yet taken off the 400
            Assert.Equal("100.00|500.00|400.00|350.00|-25.00|1500.00|175.00|1325.00", report(day, 4));
            Assert.Equal("100.00|1250.00|0.00|0.00|-25.00|1500.00|175.00|1325.00", report(day, 2));
            // five days on, the 100 and 200 bills reach the 30-day bucket, the 300 and the 400
            // less its now-dated 70 the 60-day one (300 + 330 = 630), the 50 bill is current,
            // Invoiced is 1550 and Paid 245 = 150 + 70 + 25.
            Assert.Equal("50.00|300.00|630.00|350.00|-25.00|1550.00|245.00|1305.00", report(day.AddDays(5), 4));
            // the result form's Due for this account matches the account balance.
            Assert.Equal(xData.GetAccountBalance(item, false), utils.DecimalParse(xData.CreateDebtorsAgeReportResult(false).Select("Surname='Age" + item + "'").Single()["Due"]));
        }
    }
}
