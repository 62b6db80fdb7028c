using System;

/* the objects of patient billing */

/// <summary>a patient's account: who is liable and the patient's details, taken from the patient's surface item</summary>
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
}

