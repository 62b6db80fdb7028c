<%@ Control Language="C#" Inherits="controls_admin_products" %>
<%@ Register Src="~/controls/admin/attachments.ascx" TagName="attachments" TagPrefix="uc" %>
<asp:UpdatePanel ID="upProducts" runat="server"><ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlProductList" runat="server">
    <asp:LinkButton ID="btnNewProduct" runat="server" CssClass="btn btn-primary" OnClick="btnNewProduct_Click">New product</asp:LinkButton>
    <table class="table">
        <asp:Repeater ID="rptProducts" runat="server"><ItemTemplate>
            <tr><td><%# Eval("display") %></td><td><%# Eval("price") %></td><td><%# Eval("isFeatured") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlProductPage" runat="server" Visible="false">
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="product" CssClass="text-danger" />
    <input type="text" id="txtName" runat="server" class="form-control" placeholder="Name" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtName" ErrorMessage="A name is required" Display="None" ValidationGroup="product" />
    Category <asp:DropDownList ID="ddCategories" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddCategories_SelectedIndexChanged" />
    Type <asp:DropDownList ID="ddTypes" runat="server" />
    Brand <asp:DropDownList ID="ddBrands" runat="server" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    <input type="text" id="txtPrice" runat="server" class="form-control" placeholder="Price" />
    <asp:CheckBox ID="chkFeatured" runat="server" Text="Featured" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <textarea id="txtDescription" runat="server" class="form-control" placeholder="Description"></textarea>
    <input type="text" id="txtSize" runat="server" class="form-control" placeholder="Size" />
    <textarea id="txtSpecifications" runat="server" class="form-control" placeholder="Specifications"></textarea>
    Primary image: <asp:Label ID="lblCurrentFile" runat="server" />
    <asp:Image ID="imgProductPreview" runat="server" Visible="false" CssClass="img-responsive" />
    <asp:Button ID="btnUploadImage" runat="server" Text="Images and documents" CssClass="btn btn-info" ValidationGroup="product" OnClick="btnUploadImage_Click" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="product" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnUploadImage" /></Triggers></asp:UpdatePanel>

<div class="modal fade" id="modAttachments" tabindex="-1" role="dialog"><div class="modal-dialog modal-lg"><div class="modal-content"><div class="modal-body">
    <uc:attachments ID="attachments" runat="server" />
</div></div></div></div>
