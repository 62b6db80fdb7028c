/*
 * Plain serializable records for the surface engine: a surface is a form definition, its fields
 * form a tree through parentId, items are the records entered on it, and each field value of an
 * item is one oSurfaceFieldData row holding the value in the slot that suits the field's type.
 * Fields point to lookup categories whose lookups fill pick lists, and grid options set how a
 * surface's list of items is shown. The surface handler reads these to write a surface's control
 * and to import rows as items.
 */
using System;

/* the objects of the surface engine: surfaces, their fields and lookups, items and the field values of each item */

[Serializable]
public class oSurface
{
    public int recId { get; set; }
    public string surface { get; set; } = "";
    public string name { get; set; } = "";
    public bool isModal { get; set; }
    public bool isPublished { get; set; }
    public bool isDefaultToForm { get; set; }
    /// <summary>
    /// When set, the template writer gives each tab's controls their own validation group, so each
    /// tab validates apart from the others.
    /// </summary>
    public bool isWizzard { get; set; }
    public bool isActive { get; set; }
    public DateTime dateCreated { get; set; }
}

[Serializable]
public class oSurfaceField
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    /// <summary>
    /// The recId of the heading or group field this field sits under; 0 puts it at the top level,
    /// which the writer lays out only when the surface has no headings.
    /// </summary>
    public int parentId { get; set; }
    /// <summary>
    /// Holds a pNums.FieldType value; the template writer and the importer both switch on it.
    /// </summary>
    public int surfaceFieldTypeId { get; set; }
    public string surfaceFieldDisplay { get; set; } = "";
    /// <summary>
    /// Used unchanged as the control ID in the written markup and matched, ignoring case, against
    /// import column names, so it has to be unique within a surface and valid as an ID.
    /// </summary>
    public string surfaceFieldName { get; set; } = "";
    public int sequence { get; set; }
    public int colSequence { get; set; }
    /// <summary>
    /// Above 0 it becomes the text box's MaxLength; 0 or less sets no limit.
    /// </summary>
    public int length { get; set; }
    public string placeholder { get; set; } = "";
    /// <summary>
    /// The categoryId of the oSurfaceLookup rows that fill a pick list or radio list.
    /// </summary>
    public int lookupCategory { get; set; }
    /// <summary>
    /// When not empty, pick lists are written without lookup items, and the importer keeps the raw
    /// text instead of matching a lookup.
    /// </summary>
    public string relationalObject { get; set; } = "";
    public string relationalSurface { get; set; } = "";
    public string relationalFields { get; set; } = "";
    public int contentId { get; set; }
    public string controlledValue { get; set; } = "";
    /// <summary>
    /// Text of a checkbox; for buttons, the text used in place of surfaceFieldDisplay when not
    /// empty.
    /// </summary>
    public string controlText { get; set; } = "";
    public bool isControlled { get; set; }
    public bool defaultToCurrent { get; set; }
    public bool required { get; set; }
    public bool isUnique { get; set; }
    /// <summary>
    /// Grid columns are written only for fields that have this set and whose type holds data.
    /// </summary>
    public bool isGrid { get; set; }
    public bool isFilter { get; set; }
    public bool isHidden { get; set; }
    public bool isReadOnly { get; set; }
    /// <summary>
    /// Adds AutoPostBack to text boxes and checkboxes; pick lists and radio lists post back in any
    /// case.
    /// </summary>
    public bool isAutoPostback { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceFieldType
{
    public int recId { get; set; }
    public string surfaceFieldType { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceItem
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int createdBy { get; set; }
    public int updatedBy { get; set; }
    public DateTime dateCreated { get; set; }
    public DateTime dateUpdated { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceFieldData
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    /// <summary>
    /// The oSurfaceItem.recId the value belongs to; the importer sets it only after saving the
    /// item.
    /// </summary>
    public int surfaceItemId { get; set; }
    public int surfaceFieldID { get; set; }
    /// <summary>
    /// On import only the slot matching the field's type is filled: lookup-backed lists store the
    /// lookup's recId in surfaceFieldLookupID, and relational lists keep their text here.
    /// </summary>
    public string surfaceFieldValueChar { get; set; } = "";
    public int surfaceFieldValueNum { get; set; }
    public decimal surfaceFieldValueDecimal { get; set; }
    public DateTime surfaceFieldValueDate { get; set; }
    public bool surfaceFieldValueBool { get; set; }
    public int surfaceFieldLookupID { get; set; }
}

[Serializable]
public class oSurfaceLookupCategory
{
    public int recId { get; set; }
    public string lookupCategory { get; set; } = "";
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceLookup
{
    /// <summary>
    /// Written as each list item's Value; the importer matches display, ignoring case, within the
    /// field's category.
    /// </summary>
    public int recId { get; set; }
    public int categoryId { get; set; }
    public string display { get; set; } = "";
    public int sequence { get; set; }
    public bool wantsReason { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oSurfaceGridOptions
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceGridEditTypeId { get; set; }
    public int pagingCount { get; set; }
    public string viewIcon { get; set; } = "";
    public bool allowAdd { get; set; }
    public bool allowEdit { get; set; }
    public bool allowRemove { get; set; }
    public bool allowView { get; set; }
    public bool allowSort { get; set; }
    public bool allowFilter { get; set; }
    /// <summary>
    /// When a surface has several options rows, the writer takes isTabbed from the last one it
    /// reads; when set, it writes one grid per heading.
    /// </summary>
    public bool isTabbed { get; set; }
}

[Serializable]
public class oSurfaceGridEditType
{
    public int recId { get; set; }
    public string gridEditType { get; set; } = "";
    public bool isActive { get; set; }
}

/// <summary>an age in whole years, months and days</summary>
[Serializable]
public class oAge
{
    public int years { get; set; }
    public int months { get; set; }
    public int days { get; set; }
}
