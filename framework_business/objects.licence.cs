using System;

/* the install's licence and releases: licences are issued by the vendor's licence server, releases and customer codes are central */

[Serializable]
public class oLicence
{
    public string customerName { get; set; } = "";
    public string customerCode { get; set; } = "";
    public string licenceKey { get; set; } = "";
    public DateTime licenceDate { get; set; }
}

/// <summary>the licence server's answer to a validation: successful, or not with the reason</summary>
[Serializable]
public class oLicenceResult
{
    public bool successful { get; set; }
    public string message { get; set; } = "";
}

[Serializable]
public class oRelease
{
    public int recId { get; set; }
    public string versionNo { get; set; } = "";
    public string ReleaseNotes { get; set; } = "";
    public bool isAvailable { get; set; }
    public DateTime versionDate { get; set; }
    public DateTime dateSaved { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oCustomerCode
{
    public int recId { get; set; }
    public string prefix { get; set; } = "";
    public int lastNumberUsed { get; set; }
}
