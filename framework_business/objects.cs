using System;

/* the site's business objects: one a table (prefix + name less the leading "o"), members named as the columns */

[Serializable]
public class oUser
{
    public int recId { get; set; }
    public string name { get; set; } = "";
    public string surname { get; set; } = "";
    public string email { get; set; } = "";
    public string password { get; set; } = "";
    public string tel { get; set; } = "";
    public string company { get; set; } = "";
    public string addressCompany { get; set; } = "";
    public string addressPhysical { get; set; } = "";
    public string addressPostal { get; set; } = "";
    public string idNumber { get; set; } = "";
    public string vatNum { get; set; } = "";
    public int userType { get; set; }
    public string customerCode { get; set; } = "";
    public string modules { get; set; } = "";
    public string cookieId { get; set; } = "";
    public string resetCode { get; set; } = "";
    public bool isActive { get; set; }
    public bool isSetup { get; set; }
    public bool isTermsAccepted { get; set; }
    public bool isReset { get; set; }
    public DateTime birthDate { get; set; }
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
    public DateTime dateLoggedOn { get; set; }
}

[Serializable]
public class oSetup
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string customer { get; set; } = "";
    public string name { get; set; } = "";
    public string surname { get; set; } = "";
    public string email { get; set; } = "";
    public string tel { get; set; } = "";
    public string licenceKey { get; set; } = "";
    public DateTime licenceDate { get; set; }
    public string versionNo { get; set; } = "";
    public DateTime versionDate { get; set; }
    public bool isActive { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oModule
{
    public int recId { get; set; }
    public string module { get; set; } = "";
    public string control { get; set; } = "";
    public string path { get; set; } = "";
    public string objectName { get; set; } = "";
    public string valueField { get; set; } = "";
    public string displayField { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}
