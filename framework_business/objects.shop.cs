using System;

/* the catalogue and shop objects: brands, attachment types and the cart's order lines */

[Serializable]
public class oProductBrand
{
    public int recId { get; set; }
    public string brand { get; set; } = "";
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oAttachmentType
{
    public int recId { get; set; }
    public string attachmentType { get; set; } = "";
    public bool isActive { get; set; }
}

/// <summary>one line of an order with its product, as the cart and the quote e-mail show it (read, not a table)</summary>
[Serializable]
public class oProductOrder
{
    public int recId { get; set; }
    public string name { get; set; } = "";
    public string fileName { get; set; } = "";
    public int qty { get; set; }
    public decimal unitPrice { get; set; }
    public decimal total { get; set; }
    public string priceDisplay { get; set; } = "";
    public string totalDisplay { get; set; } = "";
}
