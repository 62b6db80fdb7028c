/*
 * reference records for doctors, medical administrators and schemes, tariff plans and rates,
 * ICD-10 codes, practices and procedures, each an auto-property bag with no behaviour whose
 * strings start as "", numbers at zero and bools at false. No member has another class as its
 * type; they are tied only by ids such as practiceId and codes such as planCode.
 */
using System;

/* the debtors reference data that the billing (controls_module_enquiry) and MSV (controls_module_mediswitchMSV) code reads;
   members are exactly the ones that code uses, plus the key */

[Serializable]
public class oDoctor
{
    public int recId { get; set; }
    public string title { get; set; } = "";
    public string initials { get; set; } = "";
    public string surname { get; set; } = "";
    public string BHFRegNo { get; set; } = "";
    public int practiceId { get; set; }
    public bool isMember { get; set; }
    public bool isAssistant { get; set; }
    /// <summary>
    /// isAssistant and assistantType are separate, so a row may carry an assistantType while
    /// isAssistant is false; the class does not reconcile them.
    /// </summary>
    public int assistantType { get; set; }
}

[Serializable]
public class oMedicalAdministrator
{
    public int recId { get; set; }
    public string medSchemeName { get; set; } = "";
    public string msDestinationCode { get; set; } = "";
    public bool msMSVAllowed { get; set; }
}

[Serializable]
public class oTariffPlan
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string name { get; set; } = "";
    public int liableIndicator { get; set; }
    public bool claimActivated { get; set; }
}

[Serializable]
public class oTariffRate
{
    public int recId { get; set; }
    /// <summary>
    /// planCode and procedureCode are the same two strings an oAccount line carries. rate, iHRate
    /// and oHRate are three separate decimals, and oPlaceOfService.rateType (IH or OH) says which
    /// of the last two applies.
    /// </summary>
    public string planCode { get; set; } = "";
    public string procedureCode { get; set; } = "";
    public decimal rate { get; set; }
    public decimal iHRate { get; set; }
    public decimal oHRate { get; set; }
}

[Serializable]
public class oICD10
{
    public int recId { get; set; }
    public string icdCode { get; set; } = "";
    public string icdDescription { get; set; } = "";
    public bool isExternal { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oPractice
{
    public int recId { get; set; }
    public string vatNum { get; set; } = "";
    public decimal vatRate { get; set; }
}

[Serializable]
public class oProcedure
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string description { get; set; } = "";
    public int codeType { get; set; }
    public string consumableCode { get; set; } = "";
    public string nappi { get; set; } = "";
    public string nappiSuffix { get; set; } = "";
    public bool nonSurgical { get; set; }
    /// <summary>
    /// modifier here is a decimal, while an oAccount line keeps its modifiers as the strings
    /// modifier1 to modifier4.
    /// </summary>
    public decimal modifier { get; set; }
    public string icd1 { get; set; } = "";
}

[Serializable]
public class oMedicalScheme
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string name { get; set; } = "";
    public string msDestinationCode { get; set; } = "";
    public string planCode { get; set; } = "";
    public string email { get; set; } = "";
}
