using System;

/* the debtors reports' listings of the ledger (pal_Account): the rows of the v_ views and of the procedures that select from
   them between two dates. A line is dated by its dateOfService, and amounts keep the ledger's signs (bills and debit notes
   positive, payments and credits negative). */

/// <summary>what every listing row gives: the account (its surface item) and patient, the doctor and the ledger amount</summary>
[Serializable]
public abstract class oLedgerListing
{
    public int AccountId { get; set; }
    public int PatientNumber { get; set; }
    public string PatientName { get; set; } = "";
    public string PatientSurname { get; set; } = "";
    public string MedicalAid { get; set; } = "";
    public string Doctor { get; set; } = "";
    public decimal Amount { get; set; }
}

/// <summary>an invoice: the bill lines (TI) of one invoice number of an account (view v_InvoiceListing, sp_InvoiceListingByDate); Credited = its lines a credit note cancelled</summary>
[Serializable]
public class oInvoiceListing : oLedgerListing
{
    public int InvoiceNumber { get; set; }
    public DateTime InvoiceDate { get; set; }
    public string MedicalAidNo { get; set; } = "";
    public int Lines { get; set; }
    public decimal Credited { get; set; }
}

/// <summary>a receipt: a payment line (PM) or the reversal of one, by its receipt number (view v_ReceiptListing, sp_ReceiptListingByDate)</summary>
[Serializable]
public class oReceiptListing : oLedgerListing
{
    public int ReceiptNumber { get; set; }
    public DateTime ReceiptDate { get; set; }
    public string Method { get; set; } = "";
    public string Description { get; set; } = "";
}

/// <summary>a debit note: a debit journal line (DJ), numbered from the invoice series (view v_DebitListing, sp_DebitListingByDate)</summary>
[Serializable]
public class oDebitListing : oLedgerListing
{
    public int DebitNoteNumber { get; set; }
    public DateTime DebitDate { get; set; }
    public string Description { get; set; } = "";
}

/// <summary>
/// a credit: a credit note on a bill (CreditType CN, numbered by its invoiceNo, InvoiceNumber = the credited line's invoice) or a
/// credit journal (CJ, numbered by its receiptNo) or the reversal of one (view v_CreditListing, sp_CreditListingByDate)
/// </summary>
[Serializable]
public class oCreditListing : oLedgerListing
{
    public int CreditNoteNumber { get; set; }
    public DateTime CreditDate { get; set; }
    public string CreditType { get; set; } = "";
    public string Description { get; set; } = "";
    public int InvoiceNumber { get; set; }
}

/// <summary>
/// the ledger of a fiscal period (month "yyyy-MM", sp_ReconByFiscalPeriod): Opening + Invoices + DebitNotes + CreditNotes + Receipts
/// = Closing; Movement is all the period's lines less the assistants' (PA, CA), as the account balance counts them
/// </summary>
[Serializable]
public class oAccountRecon
{
    public string FiscalPeriod { get; set; } = "";
    public decimal Opening { get; set; }
    public decimal Invoices { get; set; }
    public decimal DebitNotes { get; set; }
    public decimal CreditNotes { get; set; }
    public decimal Receipts { get; set; }
    public decimal Movement { get; set; }
    public decimal Closing { get; set; }
}
