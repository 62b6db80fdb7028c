/*
 * Builds the debtors, assisted, invoice, receipt, debit note, credit note and recon reports, shows
 * them in repeaters or streams them as Excel downloads. The report type dropdown decides which
 * date fields and buttons appear, and btnGenerate_Click and lnkExportToExcel_Click both switch on
 * its selected value to call a grid binder or an export method. Grid binders and exports share the
 * same table builders, so a report shows the same rows on screen and in Excel. Export methods
 * write an .xlsx under ~/upload/documents, send it as an attachment and end the request so no page
 * markup follows the file. Failures are logged and the user is sent to /error.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ASP;
using System.Web.Security;
using System.Web.Profile;
using framework_business;
using framework_library;


public partial class controls_module_debtorsReports : System.Web.UI.UserControl
{
    /// <summary>
    /// Returns the aged debtors table with one extra totals row appended, or a new column-less
    /// DataTable when the age report has no rows. Any exception is logged and rethrown with its
    /// stack intact, so the calling grid or export method's own handler also logs it and redirects.
    /// </summary>
    private DataTable CreateDebtorsReport()
    {
        DataTable oDataTable = new DataTable();
        try
        {
            // The rows of this table are only checked for count here; the rows shown come from the
            // CreateDebtorsAgeReportResult call that follows.
            DataTable dt = xData.CreateDebtorsAgeReport(DateTime.Now, 4, false);
            if (dt.Rows.Count > 0)
            {
                // Fetch debtors age report result into a table
                DataTable oResultTable = xData.CreateDebtorsAgeReportResult(false);
                // Calculate totals
                var list = oResultTable.Rows.Cast<DataRow>();
                // Every sum runs eagerly over the live Rows collection before the totals row is
                // added, so the totals never include themselves. Moving these after Rows.Add would
                // count the totals row too.
                decimal totLiableP = list.Select(r => utils.DecimalParse(r["LiableP"])).Sum();
                decimal totLiableS = list.Select(r => utils.DecimalParse(r["LiableS"])).Sum();
                decimal totUnallocated = list.Select(r => utils.DecimalParse(r["Unallocated"])).Sum();
                decimal totInvoiced = list.Select(r => utils.DecimalParse(r["Invoiced"])).Sum();
                decimal totPaid = list.Select(r => utils.DecimalParse(r["Paid"])).Sum();
                decimal totDue = list.Select(r => utils.DecimalParse(r["Due"])).Sum();
                decimal totcurrent = list.Select(r => utils.DecimalParse(r["Current"])).Sum();
                decimal totd30 = list.Select(r => utils.DecimalParse(r["d30"])).Sum();
                decimal totd60 = list.Select(r => utils.DecimalParse(r["d60"])).Sum();
                decimal totd90 = list.Select(r => utils.DecimalParse(r["d90"])).Sum();
                // The value is the number of data rows, not a sum of patient numbers: with 12 rows
                // the label reads "Patients: 12".
                int patientNumbers = list.Select(r => utils.DecimalParse(r["PatientNum"])).Count();
                // Add totals
                DataRow oTotalsRow = oResultTable.NewRow();
                // Name and MedicalAid hold the labels, and "Totals:" in MedicalAid is what
                // rptDebtorsAgeReport_ItemDataBound looks for to bold this row. Columns not set
                // here stay empty in the totals row.
                oTotalsRow["Name"] = "Patients: " + patientNumbers;
                oTotalsRow["MedicalAid"] = "Totals:";
                oTotalsRow["LiableP"] = totLiableP;
                oTotalsRow["LiableS"] = totLiableS;
                oTotalsRow["Unallocated"] = totUnallocated;
                oTotalsRow["Invoiced"] = totInvoiced;
                oTotalsRow["Paid"] = totPaid;
                oTotalsRow["Due"] = totDue;
                oTotalsRow["Current"] = totcurrent;
                oTotalsRow["d30"] = totd30;
                oTotalsRow["d60"] = totd60;
                oTotalsRow["d90"] = totd90;
                
                // Appended last so the totals appear as the final row in both the grid and the
                // Excel file.
                oResultTable.Rows.Add(oTotalsRow);
                oDataTable = oResultTable;

            }

        } catch (Exception Ex)
        {
            // The method name from reflection tags the log entry with CreateDebtorsReport.
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            throw;
        }
        return oDataTable;
    }
    /// <summary>
    /// Same pattern as CreateDebtorsReport, but for the assisted report columns. The age report is
    /// still what gates it: with no age report rows an empty table is returned even if the assisted
    /// result would have rows.
    /// </summary>
    private DataTable CreateAssistedReport()
    {
        DataTable oDataTable = new DataTable();
        try
        {
            DataTable dt = xData.CreateDebtorsAgeReport(DateTime.Now, 4, false);
            if (dt.Rows.Count > 0)
            {
                // Fetch debtors age report result into a table
                DataTable oResultTable = xData.CreateDebtorsAssistedReportResult(false);
                // Calculate totals
                var list = oResultTable.Rows.Cast<DataRow>();
                // The sums run before the totals row is added, so the totals row is not counted in
                // them.
                decimal totalDue = list.Select(r => utils.DecimalParse(r["Due"])).Sum();
                decimal totalDueAssistant = list.Select(r => utils.DecimalParse(r["DueAssistant"])).Sum();
                decimal totalPayAssistant = list.Select(r => utils.DecimalParse(r["PayAssistant"])).Sum();
                decimal totalDueSpecialist = list.Select(r => utils.DecimalParse(r["DueSpecialist"])).Sum();
                decimal totalPaySpecialist = list.Select(r => utils.DecimalParse(r["PaySpecialist"])).Sum();
                // Math.Abs does not change the result: this is still just the number of rows.
                int patientNumbers = list.Select(r => Math.Abs(utils.DecimalParse(r["PatientNum"]))).Count();
                // Add totals
                DataRow oTotalsRow = oResultTable.NewRow();
                // The assisted totals row puts both labels in MainMember. Because the word "total"
                // is not in a MedicalAid column here, the bolding handler for the age repeater
                // does not apply.
                oTotalsRow["MainMember"] = "Patients: " + patientNumbers + " Totals:";
                oTotalsRow["Due"] = totalDue;
                oTotalsRow["DueAssistant"] = totalDueAssistant;
                oTotalsRow["PayAssistant"] = totalPayAssistant;
                oTotalsRow["DueSpecialist"] = totalDueSpecialist;
                oTotalsRow["PaySpecialist"] = totalPaySpecialist;

                oResultTable.Rows.Add(oTotalsRow);
                oDataTable = oResultTable;
            }

        }
        catch (Exception Ex)
        {
            // Rethrown after logging so DebtorsAssistedReportToGrid or
            // DebtorsAssistedReportToExcel handle it as well.
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            throw;
        }
        return oDataTable;
    }
    /// <summary>
    /// Writes the debtors age report to a new .xlsx file and streams it back as a download.
    /// </summary>
    private void DebtorsAgeReportToExcel()
    {
        try
        {
            // The millisecond timestamp keeps two exports from taking the same file name, for
            // example "DebtorsAgeReport_" plus the current time down to milliseconds plus ".xlsx".
            string newReport = "DebtorsAgeReport_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            // The file must exist on disk before TransmitFile below reads it.
            utils.ExportDataTabletoExcel(CreateDebtorsReport(), fileName);

            // Clearing first drops any buffered page output so the response body is only the
            // workbook.
            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            // SuppressContent and CompleteRequest together skip the rest of the page lifecycle, so
            // no HTML is appended after the file.
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            // Passing false keeps Response.Redirect from ending the thread with a
            // ThreadAbortException inside this catch.
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the debtors age report to its repeater and makes that repeater the only one visible.
    /// </summary>
    private void DebtorsAgeReportToGrid()
    {

        try
        {
            rptDebtorsAgeReport.DataSource = CreateDebtorsReport();
            rptDebtorsAgeReport.DataBind();
            // Passing the repeater's own ID keeps the string match in SetVisibleRepeater in step
            // with the control name.
            SetVisibleRepeater(rptDebtorsAgeReport.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds invoices for the chosen date range and shows only that repeater; any parse or database
    /// error goes to /error.
    /// </summary>
    private void BindInvoiceListings()
    {
        try
        {
            rptInvoicingListings.DataSource = GetInvoiceListings();
            rptInvoicingListings.DataBind();
            SetVisibleRepeater(rptInvoicingListings.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds receipts for the chosen date range and shows only the receipt repeater.
    /// </summary>
    private void BindReceiptListings()
    {
        try
        {
            rptReceiptListings.DataSource = GetReceiptListings();
            rptReceiptListings.DataBind();
            SetVisibleRepeater(rptReceiptListings.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the recon report, which takes no date range, and shows only its repeater.
    /// </summary>
    private void BindRecon()
    {
        try
        {
            rptRecon.DataSource = GetRecon();
            rptRecon.DataBind();
            SetVisibleRepeater(rptRecon.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds debit notes for the chosen date range and shows only the debit repeater.
    /// </summary>
    private void BindDebitNoteListings()
    {
        try
        {
            rptDebitListings.DataSource = GetDebitListings();
            rptDebitListings.DataBind();
            SetVisibleRepeater(rptDebitListings.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds credit notes for the chosen date range and shows only the credit repeater.
    /// </summary>
    private void BindCreditNoteListings()
    {
        try
        {

            rptCreditListings.DataSource = GetCreditListings();
            rptCreditListings.DataBind();
            SetVisibleRepeater(rptCreditListings.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Runs sp_InvoiceListingByDate with the dates from the two text boxes. There is no try/catch
    /// here, so a bad date or query failure goes up to the Bind or Export caller's handler.
    /// </summary>
    private DataTable GetInvoiceListings()
    {
        DataTable oDataTable = new DataTable();
        // The text boxes are filled as dd/MM/yyyy by ddReportType_SelectedIndexChanged; whatever
        // the user types is parsed here by utils.formatStringToDate.
        DateTime fromDate = utils.formatStringToDate(txtFromDate.Value);
        DateTime toDate = utils.formatStringToDate(txtToDate.Value);
        List<oDynamicParam> lstParams = new List<oDynamicParam>();
        oDynamicParam oParam = new oDynamicParam();
        // The display names dateFrom and dateTo are the parameter names passed with the procedure
        // call; the other listing methods use the same two names.
        oParam.paramDisplayName = "dateFrom";
        oParam.paramObject = fromDate;
        lstParams.Add(oParam);
        oDynamicParam oParam1 = new oDynamicParam();
        oParam1.paramDisplayName = "dateTo";
        oParam1.paramObject = toDate;
        lstParams.Add(oParam1);
        // The "v_" prefix and the oInvoiceListing type are passed along with the procedure name;
        // the recon query passes "pal_" instead.
        oDataTable = xData.GetTypedTableByProc("InvoiceNumber", typeof(oInvoiceListing), "sp_InvoiceListingByDate", lstParams, "v_", false);
        return oDataTable;
    }
    /// <summary>
    /// Same shape as GetInvoiceListings, using sp_ReceiptListingByDate and the oReceiptListing
    /// type.
    /// </summary>
    private DataTable GetReceiptListings()
    {
        DataTable oDataTable = new DataTable();
        DateTime fromDate = utils.formatStringToDate(txtFromDate.Value);
        DateTime toDate = utils.formatStringToDate(txtToDate.Value);
        List<oDynamicParam> lstParams = new List<oDynamicParam>();
        oDynamicParam oParam = new oDynamicParam();
        oParam.paramDisplayName = "dateFrom";
        oParam.paramObject = fromDate;
        lstParams.Add(oParam);
        oDynamicParam oParam1 = new oDynamicParam();
        oParam1.paramDisplayName = "dateTo";
        oParam1.paramObject = toDate;
        lstParams.Add(oParam1);
        oDataTable = xData.GetTypedTableByProc("ReceiptNumber", typeof(oReceiptListing), "sp_ReceiptListingByDate", lstParams, "v_", false);
        return oDataTable;
    }
    /// <summary>
    /// Recon takes no parameters, so an empty list is passed and the date fields have no effect on
    /// it.
    /// </summary>
    private DataTable GetRecon()
    {
        DataTable oDataTable = new DataTable();
        List<oDynamicParam> lstParams = new List<oDynamicParam>();
        oDataTable = xData.GetTypedTableByProc("FiscalPeriod", typeof(oAccountRecon), "sp_ReconByFiscalPeriod", lstParams, "pal_", false);
        return oDataTable;
    }
    /// <summary>
    /// Same shape as GetInvoiceListings, using sp_DebitListingByDate and the oDebitListing type.
    /// </summary>
    private DataTable GetDebitListings()
    {
        DataTable oDataTable = new DataTable();
        DateTime fromDate = utils.formatStringToDate(txtFromDate.Value);
        DateTime toDate = utils.formatStringToDate(txtToDate.Value);
        List<oDynamicParam> lstParams = new List<oDynamicParam>();
        oDynamicParam oParam = new oDynamicParam();
        oParam.paramDisplayName = "dateFrom";
        oParam.paramObject = fromDate;
        lstParams.Add(oParam);
        oDynamicParam oParam1 = new oDynamicParam();
        oParam1.paramDisplayName = "dateTo";
        oParam1.paramObject = toDate;
        lstParams.Add(oParam1);
        oDataTable = xData.GetTypedTableByProc("DebitNoteNumber", typeof(oDebitListing), "sp_DebitListingByDate", lstParams, "v_", false);
        return oDataTable;
    }
    /// <summary>
    /// Same shape as GetInvoiceListings, using sp_CreditListingByDate and the oCreditListing type.
    /// </summary>
    private DataTable GetCreditListings()
    {
        DataTable oDataTable = new DataTable();
        DateTime fromDate = utils.formatStringToDate(txtFromDate.Value);
        DateTime toDate = utils.formatStringToDate(txtToDate.Value);
        List<oDynamicParam> lstParams = new List<oDynamicParam>();
        oDynamicParam oParam = new oDynamicParam();
        oParam.paramDisplayName = "dateFrom";
        oParam.paramObject = fromDate;
        lstParams.Add(oParam);
        oDynamicParam oParam1 = new oDynamicParam();
        oParam1.paramDisplayName = "dateTo";
        oParam1.paramObject = toDate;
        lstParams.Add(oParam1);
        oDataTable = xData.GetTypedTableByProc("CreditNoteNumber", typeof(oCreditListing), "sp_CreditListingByDate", lstParams, "v_", false);
        return oDataTable;
    }
    /// <summary>
    /// Shows only the repeater whose ID matches repeaterName and hides the other six. An empty name
    /// hides all seven and the export link; any other name, even one that matches no repeater,
    /// shows the export link.
    /// </summary>
    private void SetVisibleRepeater(string repeaterName)
    {
        try
        {
            // Each comparison is an exact, case-sensitive match against the control ID, so
            // renaming a repeater in the markup without changing this string leaves it hidden.
            rptCreditListings.Visible = repeaterName == "rptCreditListings" ? true : false;
            rptDebitListings.Visible = repeaterName == "rptDebitListings" ? true : false;
            rptDebtorsAgeReport.Visible = repeaterName == "rptDebtorsAgeReport" ? true : false;
            rptDebtorsAssistedReport.Visible = repeaterName == "rptDebtorsAssistedReport" ? true : false;
            rptInvoicingListings.Visible = repeaterName == "rptInvoicingListings" ? true : false;
            rptReceiptListings.Visible = repeaterName == "rptReceiptListings" ? true : false;
            rptRecon.Visible = repeaterName == "rptRecon" ? true : false;
            // Runs on every call, so callers that need a different export link state must set it
            // after calling this, as ddReportType_SelectedIndexChanged does.
            lnkExportToExcel.Visible = repeaterName != string.Empty ? true : false;
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Exports the receipt listing for the current date range; it queries the database again rather
    /// than reading the bound repeater.
    /// </summary>
    private void ExportReceiptListings()
    {
        try
        {
            string newReport = "ReceiptListings_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            // GetReceiptListings reads the text boxes at export time, so editing the dates after
            // generating the grid changes what is exported.
            utils.ExportDataTabletoExcel(GetReceiptListings(), fileName);

            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Exports the recon table using the same write, send and end steps as the other exports.
    /// </summary>
    private void ExportRecon()
    {
        try
        {
            string newReport = "Recon_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            utils.ExportDataTabletoExcel(GetRecon(), fileName);

            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Exports credit notes for the current date range as a timestamped workbook.
    /// </summary>
    private void ExportCreditNoteListings()
    {
        try
        {
            string newReport = "CreditNoteListings_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            utils.ExportDataTabletoExcel(GetCreditListings(), fileName);

            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Exports debit notes for the current date range as a timestamped workbook.
    /// </summary>
    private void ExportDebitNoteListings()
    {
        try
        {
            string newReport = "DebitNoteListings_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            utils.ExportDataTabletoExcel(GetDebitListings(), fileName);

            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Exports invoices for the current date range as a timestamped workbook.
    /// </summary>
    private void ExportInvoiceListings()
    {
        try
        {
            string newReport = "InvoiceListings_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            utils.ExportDataTabletoExcel(GetInvoiceListings(), fileName);

            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the assisted report to its repeater and shows only that repeater.
    /// </summary>
    private void DebtorsAssistedReportToGrid()
    {

        try
        {
            rptDebtorsAssistedReport.DataSource = CreateAssistedReport();
            rptDebtorsAssistedReport.DataBind();
            SetVisibleRepeater(rptDebtorsAssistedReport.ID);
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds the assisted report and streams it as an .xlsx download, ending the request
    /// afterwards.
    /// </summary>
    private void DebtorsAssistedReportToExcel()
    {
        try
        {
            string newReport = "DebtorsAssistedReport_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/" + newReport);
            utils.ExportDataTabletoExcel(CreateAssistedReport(), fileName);
            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds one row for each Statement_* file in the upload folder, adding the patient's account
    /// balance and medical aid details, then exports the table to Excel and streams it.
    /// </summary>
    private void CreateStatementHistory()
    {
        try
        {
            // This name only goes down to minutes, so two exports in the same minute use the same
            // file path.
            string newReport = "StatementReport_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".xlsx";
            string fileName = Server.MapPath("~/upload/documents/");
            // Called on the folder before it is listed and before the workbook is written to it.
            utils.validateFolder(fileName);

            DataTable resultTable = new DataTable();
            // DateCreated is the only typed column; the rest are strings, so the balance is stored
            // as already formatted text.
            resultTable.Columns.Add("DateCreated", typeof(DateTime));
            resultTable.Columns.Add("PatientNumber");
            resultTable.Columns.Add("PatientName");
            resultTable.Columns.Add("PatientSurname");
            resultTable.Columns.Add("CurrentBalance");
            resultTable.Columns.Add("MedicalAid");
            resultTable.Columns.Add("MedicalAidNo");
            var directory = new DirectoryInfo(fileName);

            // Only files in this folder whose names start with "Statement_" are read; an empty
            // folder gives a workbook with headers and no rows.
            var fileInfos = directory.GetFiles("Statement_*");

            foreach (var fileInfo in fileInfos)
            {
                // The patient number is the text between the first and second underscore, so
                // "Statement_1234_a.pdf" gives "1234". A name with no second underscore keeps its
                // extension, so "Statement_1234.pdf" gives "1234.pdf", and a name with no
                // underscore at all would throw and go to /error.
                var patientNumber = fileInfo.Name.Split('_')[1];
                decimal currentBal = 0;
                string patientName = string.Empty;
                string patientSurname = string.Empty;
                string MedicalAid = string.Empty;
                string MedicalAidNo = string.Empty;
                // Loads every account line whose surfaceItemId matches the patient number, ordered
                // by DateOfService then sequence.
                ArrayList lstAccounts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", patientNumber, "DateOfService,sequence", "pal_", false);
                foreach (oAccount oAccount in lstAccounts)
                {
                    // Lines of type PA or CA are left out of the balance; all other lines add
                    // their amount, so balances of 100 and 50 plus a PA line give 150.
                    if (oAccount.procedureType == "PA" || oAccount.procedureType == "CA") continue;
                    currentBal += oAccount.amount;
                    // Patient and medical aid details come only from TI lines, and because the
                    // list is ordered, the last TI line wins. With no TI line these fields stay
                    // empty strings.
                    if (oAccount.procedureType == "TI")
                    {
                        patientName = oAccount.patientName;
                        patientSurname = oAccount.patientSurname;
                        MedicalAid = oAccount.medAidName;
                        MedicalAidNo = oAccount.medAidNumber;
                    }

                }


                // The file's last write time fills DateCreated, so the date shows when the
                // statement file last changed and not when an account line was made.
                resultTable.Rows.Add(fileInfo.LastWriteTime, patientNumber, patientName, patientSurname, utils.returnFormattedDecimal(Convert.ToString(currentBal), false), MedicalAid, MedicalAidNo);

            }
            // The directory path and the file name are joined as plain strings; this works because
            // the mapped folder path given to MapPath ended with a slash.
            utils.ExportDataTabletoExcel(resultTable, fileName + newReport);

            Response.Clear();
            Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            Response.AppendHeader("Content-Disposition", "attachment; filename=" + newReport);
            Response.TransmitFile(fileName + newReport);
            Response.Flush();
            Response.SuppressContent = true;
            ApplicationInstance.CompleteRequest();

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// On the first GET the method returns without doing anything. On every postback it registers a
    /// startup script that calls the client function setLoadOptions if the page defines one.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
            return;
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
    }
    /// <summary>
    /// Sends the debtors age report straight to Excel without binding the grid first.
    /// </summary>
    protected void btnDebtorsAgeReport_Click(object sender, EventArgs e)
    {
        DebtorsAgeReportToExcel();
    }

    /// <summary>
    /// Shows the debtors age report in the grid.
    /// </summary>
    protected void lnkDebtorsAgeReportToGrid_Click(object sender, EventArgs e)
    {
        DebtorsAgeReportToGrid();
    }
    /// <summary>
    /// Shows the assisted report in the grid.
    /// </summary>
    protected void lnkDebtorsAssistedReportToGrid_Click(object sender, EventArgs e)
    {
        DebtorsAssistedReportToGrid();
    }
    /// <summary>
    /// Sends the assisted report straight to Excel.
    /// </summary>
    protected void lnkDebtorsAssistedReportToFile_Click(object sender, EventArgs e)
    {
        DebtorsAssistedReportToExcel();
    }
    /// <summary>
    /// Makes the totals row of the debtors age repeater bold. It finds that row by the word "total"
    /// in its MedicalAid label, matched without regard to case.
    /// </summary>
    protected void rptDebtorsAgeReport_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // Header and footer items have no lblMedicalAid, so the null check skips them.
            Label lblMedicalAid = (Label)e.Item.FindControl("lblMedicalAid");
            if (lblMedicalAid != null && lblMedicalAid.Text.ToLower().Contains("total"))
            {
                // For a totals row, every one of these labels must exist in the item template; if
                // one is missing, the Font access below throws and the user is sent to /error.
                Label lblName = (Label)e.Item.FindControl("lblPatientName");
                Label lblSurname = (Label)e.Item.FindControl("lblPatientSurname");
                Label lblInvoiced = (Label)e.Item.FindControl("Invoiced");
                Label lblPaid = (Label)e.Item.FindControl("Paid");
                Label lblDue = (Label)e.Item.FindControl("Due");
                Label lblCurrent = (Label)e.Item.FindControl("Current");
                Label lblD30 = (Label)e.Item.FindControl("d30");
                Label lblD60 = (Label)e.Item.FindControl("d60");
                Label lblD90 = (Label)e.Item.FindControl("d90");
                Label lblDateInvoiced = (Label)e.Item.FindControl("lblDateInvoiced");
                Label lblDatePaid = (Label)e.Item.FindControl("lblDatePaid");
                lblMedicalAid.Font.Bold = true;
                lblName.Font.Bold = true;
                lblSurname.Font.Bold = true;
                lblInvoiced.Font.Bold = true;
                lblPaid.Font.Bold = true;
                lblDue.Font.Bold = true;
                lblCurrent.Font.Bold = true;
                lblD30.Font.Bold = true;
                lblD60.Font.Bold = true;
                lblD90.Font.Bold = true;
                lblDateInvoiced.Font.Bold = true;
                lblDatePaid.Font.Bold = true;
            }

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Builds the statement history workbook straight away; there is no grid view for it.
    /// </summary>
    protected void lnkStatementHistory_Click(object sender, EventArgs e)
    {
        CreateStatementHistory();
    }
    /// <summary>
    /// Shows the date range fields only for the four listing reports and resets them to the last
    /// three months each time one of those reports is chosen, which overwrites any dates typed
    /// before. Statement History hides Generate and shows only the export link; every other choice
    /// shows Generate and hides the export link until a report is bound.
    /// </summary>
    protected void ddReportType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddReportType.SelectedValue == "Invoicing Listings" ||
                ddReportType.SelectedValue == "Debit Notes Listings" ||
                ddReportType.SelectedValue == "Credit Notes Listings" ||
                ddReportType.SelectedValue == "Receipts Listings")
            {
                divFromDate.Visible = true;
                // The dd/MM/yyyy format here must match what utils.formatStringToDate expects when
                // the listing queries read the text boxes.
                txtFromDate.Value = DateTime.Now.AddMonths(-3).ToString("dd/MM/yyyy");
                divToDate.Visible = true;
                txtToDate.Value = DateTime.Now.ToString("dd/MM/yyyy");

            }
            else
            {
                divFromDate.Visible = false;
                divToDate.Visible = false;
            }
            btnGenerate.Visible = ddReportType.SelectedValue != "Statement History" ? true : false;
            // Clears any earlier report from view. It must run before the next line, because it
            // hides the export link and that line then shows it again for Statement History.
            SetVisibleRepeater(string.Empty);
            lnkExportToExcel.Visible = ddReportType.SelectedValue == "Statement History" ? true : false;
        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Sends the selected report to its grid binder. Statement History and any unknown value reach
    /// the default branch and change nothing.
    /// </summary>
    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        try
        {
            // These case strings must match the dropdown values exactly; a value that differs even
            // in spacing or case falls through to default.
            switch (ddReportType.SelectedValue)
            {
                case "Debtors Age Report":
                    DebtorsAgeReportToGrid();
                    break;
                case "Assisted Report":
                    DebtorsAssistedReportToGrid();
                    break;
                case "Invoicing Listings":
                    BindInvoiceListings();
                    break;
                case "Debit Notes Listings":
                    BindDebitNoteListings();
                    break;
                case "Credit Notes Listings":
                    BindCreditNoteListings();
                    break;
                case "Receipts Listings":
                    BindReceiptListings();
                    break;
                case "Recon":
                    BindRecon();
                    break;
                default:
                    break;
            }

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Sends the selected report to its Excel export. This is the only place Statement History is
    /// reachable from the dropdown, and the case strings must match those in btnGenerate_Click.
    /// </summary>
    protected void lnkExportToExcel_Click(object sender, EventArgs e)
    {
        try
        {
            switch (ddReportType.SelectedValue)
            {
                case "Debtors Age Report":
                    DebtorsAgeReportToExcel();
                    break;
                case "Assisted Report":
                    DebtorsAssistedReportToExcel();
                    break;
                case "Statement History":
                    CreateStatementHistory();
                    break;
                case "Invoicing Listings":
                    ExportInvoiceListings();
                    break;
                case "Debit Notes Listings":
                    ExportDebitNoteListings();
                    break;
                case "Credit Notes Listings":
                    ExportCreditNoteListings();
                    break;
                case "Receipts Listings":
                    ExportReceiptListings();
                    break;
                case "Recon":
                    ExportRecon();
                    break;
                default:
                    break;
            }

        }
        catch (Exception Ex)
        {
            exception.HandleException("debtors Reports:", MethodBase.GetCurrentMethod().Name, Ex.Message, 0);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Hides the base Profile with the site's typed DefaultProfile by casting Context.Profile; the
    /// cast throws if the profile is of another type.
    /// </summary>
    protected new DefaultProfile Profile
    {

        get { return (DefaultProfile)this.Context.Profile; }
    }

    /// <summary>
    /// Hides the base ApplicationInstance with the typed global_asax; the export methods call
    /// CompleteRequest through this property.
    /// </summary>
    protected new global_asax ApplicationInstance
    {
        get { return (global_asax)this.Context.ApplicationInstance; }
    }
}
