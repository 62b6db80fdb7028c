<%@ Control Language="C#" Inherits="controls_admin_productBrands" %>
<asp:UpdatePanel ID="upProductBrand" runat="server"><ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlBrandList" runat="server">
    <asp:LinkButton ID="btnNewBrand" runat="server" CssClass="btn btn-primary" OnClick="btnNewBrand_Click">New brand</asp:LinkButton>
    <table class="table">
        <asp:Repeater ID="rptProductBrands" runat="server"><ItemTemplate>
            <tr><td><%# Eval("brand") %></td><td><%# Eval("sequence") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlBrandPage" runat="server" Visible="false">
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="brand" CssClass="text-danger" />
    <input type="text" id="txtBrand" runat="server" class="form-control" placeholder="Brand" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtBrand" ErrorMessage="A brand is required" Display="None" ValidationGroup="brand" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="brand" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
