using System;

/* the objects of patient billing */

/// <summary>
/// a line of a patient's account ledger (also the account header the surface hands the enquiry): who is liable and the
/// patient's details, taken from the patient's surface item, then the line itself. procedureType: TI invoice line, PM payment,
/// CJ credit journal, DJ debit journal, CN credit note, PA assistant payment, CA assistant credit. A bill line's
/// allocatedReference holds "paymentId:amount,..."; a payment line's holds "billId[:amount],...".
/// </summary>
[Serializable]
public class oAccount
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int userId { get; set; }
    public string title { get; set; } = "";
    public string name { get; set; } = "";
    public string surname { get; set; } = "";
    public string initials { get; set; } = "";
    public string idNumber { get; set; } = "";
    public string gender { get; set; } = "";
    public string postalAddress { get; set; } = "";
    public string email { get; set; } = "";
    public DateTime birthDate { get; set; }
    public int patientNumber { get; set; }
    public string patientTitle { get; set; } = "";
    public string patientName { get; set; } = "";
    public string patientSurname { get; set; } = "";
    public string patientInitials { get; set; } = "";
    public string patientCode { get; set; } = "";
    public string medAidNumber { get; set; } = "";
    public string medCode { get; set; } = "";
    public string medAidName { get; set; } = "";
    public bool isIOD { get; set; }
    public string iodEmployerName { get; set; } = "";
    public string iodEmployerRegNo { get; set; } = "";
    public string iodEmployeeNo { get; set; } = "";
    public string iodRefNo { get; set; } = "";
    public DateTime iodDate { get; set; }
    public int sequence { get; set; }
    public DateTime dateOfService { get; set; }
    public DateTime dateOfCapture { get; set; }
    public int invoiceNo { get; set; }
    public int receiptNo { get; set; }
    public string procedureType { get; set; } = "";
    public string procedureCode { get; set; } = "";
    public string procedureDescription { get; set; } = "";
    public string procedureNAPPI { get; set; } = "";
    public string consumableCode { get; set; } = "";
    public string icd1 { get; set; } = "";
    public string icd2 { get; set; } = "";
    public string icd3 { get; set; } = "";
    public string icd4 { get; set; } = "";
    public string icd5 { get; set; } = "";
    public string externalCause { get; set; } = "";
    public string modifier1 { get; set; } = "";
    public string modifier2 { get; set; } = "";
    public string modifier3 { get; set; } = "";
    public string modifier4 { get; set; } = "";
    public decimal qty { get; set; }
    public decimal unitFee { get; set; }
    public decimal amount { get; set; }
    public decimal runningBal { get; set; }
    public decimal liableMed { get; set; }
    public decimal liablePat { get; set; }
    public decimal allocated { get; set; }
    public string allocatedReference { get; set; } = "";
    public decimal allocatedAssist { get; set; }
    public string allocatedAssistReference { get; set; } = "";
    public bool isVisible { get; set; }
    public bool claimSend { get; set; }
    public bool claimSent { get; set; }
    public string planCode { get; set; } = "";
    public int placeOfService { get; set; }
    public decimal vatRate { get; set; }
    public string serviceType { get; set; } = "";
    public bool inHospital { get; set; }
    public int category { get; set; }
    public string authorisationNo { get; set; } = "";
    public string referringDocNo { get; set; } = "";
    public string referringDoctor { get; set; } = "";
    public string doctor { get; set; } = "";
    public int doctorNo { get; set; }
    public int practiceNo { get; set; }
}

/// <summary>the last number used of a ledger number series ("invoice": invoice and debit note numbers; "receipt")</summary>
[Serializable]
public class oAccountNumber
{
    public int recId { get; set; }
    public string numberType { get; set; } = "";
    public int lastNumberUsed { get; set; }
}

/// <summary>a place of service: its claim indicator (11 = consulting rooms) and whether the in- (IH) or out-of-hospital (OH) rate applies</summary>
[Serializable]
public class oPlaceOfService
{
    public int recId { get; set; }
    public string indicator { get; set; } = "";
    public string display { get; set; } = "";
    public string rateType { get; set; } = "";
    public bool isActive { get; set; }
}

/// <summary>a kind of ledger transaction the payment form offers ("Payment", "Journal")</summary>
[Serializable]
public class oTransactionType
{
    public int recId { get; set; }
    public string transactionType { get; set; } = "";
}

/// <summary>a payment method of a transaction type; paymentCode CRED posts a credit journal, DEB a debit journal, others a payment</summary>
[Serializable]
public class oPaymentType
{
    public int recId { get; set; }
    public int transactionTypeId { get; set; }
    public string paymentType { get; set; } = "";
    public string paymentCode { get; set; } = "";
    public bool allowAllocations { get; set; }
}

/// <summary>what a user may do on accounts: without allowCredit, no journals</summary>
[Serializable]
public class oUserAccess
{
    public int recId { get; set; }
    public int userId { get; set; }
    public bool allowCredit { get; set; }
}

/* the claims switch's records, which the MediSwitch client keeps; the billing code reads them to lock lines that have a
   final response */

/// <summary>a claim or reversal sent to the switch, with the request, the answer and what it came to</summary>
[Serializable]
public class oMSClaimLog
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int invoiceNo { get; set; }
    public string transactionType { get; set; } = "";
    public string claimResponse { get; set; } = "";
    public bool isQueued { get; set; }
    public string requestText { get; set; } = "";
    public string responseText { get; set; } = "";
    public DateTime dateSent { get; set; }
    public int userId { get; set; }
}

/// <summary>a response of the claims switch to a claim (claimRefNo = the invoice number); its recId is the responseId</summary>
[Serializable]
public class oMSClaimResponse
{
    public int recId { get; set; }
    public int claimLogId { get; set; }
    public string claimRefNo { get; set; } = "";
    public string respondingParty { get; set; } = "";
    public string msDeliveryTypeInd { get; set; } = "";
    public string responseResultCode { get; set; } = "";
    public bool reversalAllowed { get; set; }
    public DateTime dateReceived { get; set; }
}

/// <summary>a line of a claim's response: what was claimed for a ledger line and who pays it</summary>
[Serializable]
public class oMSClaimResponseDetail
{
    public int recId { get; set; }
    public int responseId { get; set; }
    public int accountId { get; set; }
    public decimal treatmentClaimedAmount { get; set; }
    public decimal authAmountToProvider { get; set; }
    public decimal patientLiableAmount { get; set; }
}

/// <summary>an error the switch gave for a line of a claim</summary>
[Serializable]
public class oMSClaimResponseError
{
    public int recId { get; set; }
    public int detailId { get; set; }
    public string errorCode { get; set; } = "";
    public string errorDescription { get; set; } = "";
}

/// <summary>a membership verification (MSV) asked of the switch</summary>
[Serializable]
public class oMSVLog
{
    public int recId { get; set; }
    public string destinationCode { get; set; } = "";
    public string memberNo { get; set; } = "";
    public bool isFound { get; set; }
    public string responseText { get; set; } = "";
    public DateTime dateSent { get; set; }
}

/// <summary>a claimable invoice of an account (view v_AccountsClaimable; also the rows of sp_GetClaimResultDetails)</summary>
[Serializable]
public class oAccountsClaimable
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public int invoiceNo { get; set; }
    public DateTime dateOfService { get; set; }
    public string icd1 { get; set; } = "";
    public decimal amount { get; set; }
    public string claimResponse { get; set; } = "";
}

/// <summary>a claim sent for an account (view v_AccountClaimHistory)</summary>
[Serializable]
public class oAccountClaimHistory
{
    public int surfaceItemId { get; set; }
    public int claimLogId { get; set; }
    public int invoiceNo { get; set; }
    public DateTime dateOfService { get; set; }
    public string icd1 { get; set; } = "";
    public string claimResponse { get; set; } = "";
    public string responseResultCode { get; set; } = "";
    public string respondingParty { get; set; } = "";
    public bool reversalAllowed { get; set; }
}

/// <summary>a membership verification (MSV) done for an account (view v_AccountsVerifiedMSV)</summary>
[Serializable]
public class oAccountsVerifiedMSV
{
    public int surfaceItemId { get; set; }
}

/// <summary>the header of a claim's response (view v_AccountClaimResponseHeader)</summary>
[Serializable]
public class oAccountClaimResponseHeader
{
    public int recId { get; set; }
    public int claimLogId { get; set; }
    public int responseId { get; set; }
}

/// <summary>a line of a claim's response (view v_AccountClaimResponseDetail)</summary>
[Serializable]
public class oAccountClaimResponseDetail
{
    public int recId { get; set; }
    public int responseId { get; set; }
    public decimal treatmentClaimedAmount { get; set; }
    public decimal authAmountToProvider { get; set; }
    public decimal patientLiableAmount { get; set; }
}

/// <summary>an error of a claim's response line (view v_AccountClaimResponseErrors)</summary>
[Serializable]
public class oAccountClaimResponseErrors
{
    public int recId { get; set; }
    public string errorDescription { get; set; } = "";
}

/// <summary>the log of a claim (view v_AccountClaimHistoryLog)</summary>
[Serializable]
public class oAccountClaimHistoryLog
{
    public int claimLogId { get; set; }
    public int invoiceNo { get; set; }
    public string claimResponse { get; set; } = "";
}


