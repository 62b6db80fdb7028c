public partial class controls_module_debtorsReports
{
    protected global::System.Web.UI.WebControls.DropDownList ddReportType;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFromDate;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtFromDate;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divToDate;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtToDate;
    protected global::System.Web.UI.WebControls.Button btnGenerate;
    protected global::System.Web.UI.WebControls.LinkButton lnkExportToExcel;
    protected global::System.Web.UI.WebControls.Repeater rptDebtorsAgeReport;
    protected global::System.Web.UI.WebControls.Repeater rptDebtorsAssistedReport;
    protected global::System.Web.UI.WebControls.Repeater rptInvoicingListings;
    protected global::System.Web.UI.WebControls.Repeater rptDebitListings;
    protected global::System.Web.UI.WebControls.Repeater rptCreditListings;
    protected global::System.Web.UI.WebControls.Repeater rptReceiptListings;
    protected global::System.Web.UI.WebControls.Repeater rptRecon;
}
