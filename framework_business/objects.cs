/*
 * plain serializable data holders for the site's users, setup, pages, content, shop, tasks,
 * projects and customers. Each class is only auto-properties with no behaviour, so the code that
 * reads or writes its table fills and reads the members directly. Every string member starts as
 * "", every number as zero, every bool as false and every DateTime as DateTime.MinValue, so a
 * freshly built object has no null strings and an unassigned date reads as MinValue rather than
 * null. No member has another class as its type; apart from oTaskHistory inheriting oTask, the
 * classes are tied only by integer ids and code strings, and nothing here checks that such an id
 * or code exists.
 */
using System;

/* the site's business objects: one a table (prefix + name less the leading "o"), members named as the columns */

[Serializable]
public class oUser
{
    /// <summary>
    /// recId stays 0 until something assigns it; the class never generates keys.
    /// </summary>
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
    /// <summary>
    /// modules is kept as one string, and the class puts no format or check on what it holds.
    /// </summary>
    public string modules { get; set; } = "";
    public string cookieId { get; set; } = "";
    public string resetCode { get; set; } = "";
    /// <summary>
    /// the four flags start false, so a new oUser() is inactive, not set up, without accepted terms
    /// and not reset until they are set.
    /// </summary>
    public bool isActive { get; set; }
    public bool isSetup { get; set; }
    public bool isTermsAccepted { get; set; }
    public bool isReset { get; set; }
    /// <summary>
    /// each of these dates reads as DateTime.MinValue until assigned, so a user whose dateLoggedOn
    /// was never written shows MinValue there, not null.
    /// </summary>
    public DateTime birthDate { get; set; }
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
    public DateTime dateLoggedOn { get; set; }
}

/// <summary>
/// customer, licenceKey, licenceDate and code have the types licenceHandler.ValidateLicence takes
/// for its customer, key, date and customerCode.
/// </summary>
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

/// <summary>
/// isCanvas and isPicklist are independent flags, so a module may have both, one or neither set;
/// valueField and displayField are plain strings the class does not check.
/// </summary>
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
    public bool isCanvas { get; set; }
    public bool isPicklist { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oContent
{
    public int recId { get; set; }
    public string title { get; set; } = "";
    public string contentHTML { get; set; } = "";
    /// <summary>
    /// sequence is a plain int with no uniqueness rule here; two rows may share a value, and any
    /// ordering by it is left to the reader.
    /// </summary>
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTemplate
{
    public int recId { get; set; }
    public int templateTypeId { get; set; }
    public string templateName { get; set; } = "";
    public string templateContent { get; set; } = "";
}

[Serializable]
public class oSubscriber
{
    public int recId { get; set; }
    public string email { get; set; } = "";
    public string name { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oBanner
{
    public int recId { get; set; }
    public int bannerTypeId { get; set; }
    public string title { get; set; } = "";
    public string caption { get; set; } = "";
    public string path { get; set; } = "";
    public string fileName { get; set; } = "";
    public int sequence { get; set; }
    public bool hideTitle { get; set; }
    public bool hideCaption { get; set; }
    /// <summary>
    /// startDate and endDate are independent: the class does not require startDate to precede
    /// endDate, and an unset one is DateTime.MinValue, which sorts before any real date.
    /// </summary>
    public DateTime startDate { get; set; }
    public DateTime endDate { get; set; }
    public DateTime dateSaved { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oBannerType
{
    public int recId { get; set; }
    public string bannerType { get; set; } = "";
    public int width { get; set; }
    public int height { get; set; }
}

[Serializable]
public class oGallery
{
    public int recId { get; set; }
    public int pictureTypeId { get; set; }
    public int catId { get; set; }
    public string title { get; set; } = "";
    public string description { get; set; } = "";
    public string fileName { get; set; } = "";
    public int sequence { get; set; }
    public DateTime dateSaved { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCanvas
{
    public int recId { get; set; }
    /// <summary>
    /// parentId is 0 when unset, and nothing here stops it naming the canvas's own recId.
    /// </summary>
    public int parentId { get; set; }
    public string name { get; set; } = "";
    public string display { get; set; } = "";
    public string description { get; set; } = "";
    public string externalPath { get; set; } = "";
    /// <summary>
    /// userTypes is one string, while oUser.userType is an int; the class does not say how the two
    /// are matched.
    /// </summary>
    public string userTypes { get; set; } = "";
    public string seoTitle { get; set; } = "";
    public string seoKeywords { get; set; } = "";
    public string seoDescription { get; set; } = "";
    public string seoAnalyticsCode { get; set; } = "";
    public int sequence { get; set; }
    /// <summary>
    /// isActive, isVisible and the other flags below all start false on a new oCanvas().
    /// </summary>
    public bool isActive { get; set; }
    public bool isVisible { get; set; }
    public bool isVisibleFooter { get; set; }
    public bool isAccessible { get; set; }
    public bool isRestricted { get; set; }
    public bool isExternal { get; set; }
    public bool isComposite { get; set; }
    public bool isPanelShown { get; set; }
    public bool isDefaultToForm { get; set; }
    public bool isRightAligned { get; set; }
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oProduct
{
    public int recId { get; set; }
    public int catId { get; set; }
    public int typeId { get; set; }
    public int brandId { get; set; }
    public string name { get; set; } = "";
    public string display { get; set; } = "";
    public string description { get; set; } = "";
    public string specifications { get; set; } = "";
    public string size { get; set; } = "";
    /// <summary>
    /// price is a decimal, so an amount such as 19.99 keeps its exact cents, which a double would
    /// not.
    /// </summary>
    public decimal price { get; set; }
    public string fileName { get; set; } = "";
    public int sequence { get; set; }
    public bool isFeatured { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oProductCategory
{
    public int recId { get; set; }
    public int parentId { get; set; }
    public string name { get; set; } = "";
    public string category { get; set; } = "";
    public string caption { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oOrder
{
    public int recId { get; set; }
    public int userId { get; set; }
    public string orderRef { get; set; } = "";
    /// <summary>
    /// orderTotal is stored, not summed from oOrderItems: one item of qty 2 at unitPrice 10.50
    /// totals 21.00 only if whoever builds the order sets it so.
    /// </summary>
    public decimal orderTotal { get; set; }
    /// <summary>
    /// orderSent and dateSent are not tied together; a new order has false and DateTime.MinValue.
    /// </summary>
    public bool orderSent { get; set; }
    public DateTime dateSent { get; set; }
}

[Serializable]
public class oOrderItems
{
    public int recId { get; set; }
    public int orderId { get; set; }
    public int productId { get; set; }
    /// <summary>
    /// qty is an int, so an order item takes whole counts only, unlike oAccount.qty, which is
    /// decimal.
    /// </summary>
    public int qty { get; set; }
    public decimal unitPrice { get; set; }
}

[Serializable]
public class oCanvasMetaData
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    /// <summary>
    /// moduleId plus entityId is the same pair of ints that oAttachment and oNote carry.
    /// </summary>
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oComposite
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    public string name { get; set; } = "";
    public string composite { get; set; } = "";
    public DateTime dateCreated { get; set; }
}

[Serializable]
public class oUserType
{
    public int recId { get; set; }
    public string userType { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oFAQ
{
    public int recId { get; set; }
    public string question { get; set; } = "";
    public string answer { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTask
{
    public int recId { get; set; }
    /// <summary>
    /// customerCode and projectCode are strings, unlike the integer ids beside them, and match the
    /// string members of the same names on oProject.
    /// </summary>
    public string customerCode { get; set; } = "";
    public string projectCode { get; set; } = "";
    /// <summary>
    /// taskNumber is a string, while oTaskNumber keeps a prefix and an int lastNumberUsed; the
    /// class does not form one from the other.
    /// </summary>
    public string taskNumber { get; set; } = "";
    public string name { get; set; } = "";
    public string description { get; set; } = "";
    public int taskCategoryId { get; set; }
    public int taskTypeId { get; set; }
    public int taskStatusId { get; set; }
    public int taskPriorityId { get; set; }
    public int initiatorUserId { get; set; }
    public int assigneeUserId { get; set; }
    public int canvasId { get; set; }
    public int taskSnapshotId { get; set; }
    public int taskSnapshotPosX { get; set; }
    public int taskSnapshotPosY { get; set; }
    public DateTime createdDate { get; set; }
    public DateTime updatedDate { get; set; }
    /// <summary>
    /// dueDate is DateTime.MinValue when none is set, which sorts before every real date.
    /// </summary>
    public DateTime dueDate { get; set; }
}

/// <summary>a task as it stood after one change</summary>
[Serializable]
public class oTaskHistory : oTask
{
    /// <summary>
    /// the class carries its own [Serializable] because that attribute is not inherited from oTask.
    /// A history row holds every oTask member, including an inherited recId, so taskId is a second
    /// integer key beside it, and copying a task in means setting every inherited member too.
    /// </summary>
    public int taskId { get; set; }
    /// <summary>
    /// changeNum is a plain int; nothing here assigns or increments it.
    /// </summary>
    public int changeNum { get; set; }
    public string changeType { get; set; } = "";
    public DateTime changeDate { get; set; }
    public int userId { get; set; }
}

[Serializable]
public class oTaskCategory
{
    public int recId { get; set; }
    public string taskCategory { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskType
{
    public int recId { get; set; }
    public int taskCategoryId { get; set; }
    public string taskType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskStatus
{
    public int recId { get; set; }
    public string taskStatus { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskPriority
{
    public int recId { get; set; }
    public string taskPriority { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oTaskNumber
{
    public int recId { get; set; }
    public string custCode { get; set; } = "";
    public string projCode { get; set; } = "";
    public string prefix { get; set; } = "";
    /// <summary>
    /// lastNumberUsed holds the last number handed out, not the next one, and the class does no
    /// incrementing; custCode and projCode are spelled differently from oTask's customerCode and
    /// projectCode.
    /// </summary>
    public int lastNumberUsed { get; set; }
}

[Serializable]
public class oTaskSnapshot
{
    public int recId { get; set; }
    public int canvasId { get; set; }
    public string customerCode { get; set; } = "";
    public int version { get; set; }
    public string fileName { get; set; } = "";
    public string sourcePath { get; set; } = "";
    public int createdByUserId { get; set; }
    public DateTime dateCreated { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCustomer
{
    public int recId { get; set; }
    public string code { get; set; } = "";
    public string customer { get; set; } = "";
    public string name { get; set; } = "";
    public string surname { get; set; } = "";
    public string email { get; set; } = "";
    public string tel { get; set; } = "";
    /// <summary>
    /// oCustomer carries the same licence and version members as oSetup, plus isPublished and
    /// dateCreated; the two share no base type, so a member added to one must be added to the other
    /// by hand to keep them alike.
    /// </summary>
    public string licenceKey { get; set; } = "";
    public DateTime licenceDate { get; set; }
    public string versionNo { get; set; } = "";
    public DateTime versionDate { get; set; }
    public bool isPublished { get; set; }
    public bool isActive { get; set; }
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oProject
{
    public int recId { get; set; }
    public string customerCode { get; set; } = "";
    public string projectCode { get; set; } = "";
    public string name { get; set; } = "";
    public string description { get; set; } = "";
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oProjectNumber
{
    public int recId { get; set; }
    public string custCode { get; set; } = "";
    /// <summary>
    /// the series is kept by custCode and prefix alone, with no project code, unlike oTaskNumber.
    /// </summary>
    public string prefix { get; set; } = "";
    public int lastNumberUsed { get; set; }
}

[Serializable]
public class oAttachment
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public int typeId { get; set; }
    public string display { get; set; } = "";
    public string fileName { get; set; } = "";
    public string folderName { get; set; } = "";
    public string sourcePath { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
    public DateTime dateSaved { get; set; }
    public DateTime dateUpdated { get; set; }
    /// <summary>
    /// the saving and last updating user are kept apart, as are dateSaved and dateUpdated, so the
    /// first save stays recorded after later changes.
    /// </summary>
    public int userIdSaved { get; set; }
    public int userIdUpdated { get; set; }
}

[Serializable]
public class oNote
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public int typeId { get; set; }
    public string title { get; set; } = "";
    public string caption { get; set; } = "";
    public bool isActive { get; set; }
    public DateTime dateSaved { get; set; }
    public DateTime dateUpdated { get; set; }
    public int userIdSaved { get; set; }
    public int userIdUpdated { get; set; }
}

[Serializable]
public class oPictureType
{
    public int recId { get; set; }
    public string type { get; set; } = "";
}

[Serializable]
public class oGalleryCategory
{
    public int recId { get; set; }
    public string category { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oTemplateType
{
    public int recId { get; set; }
    public string templateType { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oNoteType
{
    public int recId { get; set; }
    public string noteType { get; set; } = "";
    public bool isActive { get; set; }
}
