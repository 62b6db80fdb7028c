<%@ Control Language="C#" Inherits="controls_debtors_procedures" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGrid" runat="server">
    <asp:Button ID="btnNew" runat="server" Text="New procedure" CssClass="btn btn-primary" OnClick="btnNew_Click" />
    <table class="table">
        <asp:Repeater ID="rptList" runat="server"><ItemTemplate>
            <tr><td><%# Eval("code") %></td><td><%# Eval("description") %></td><td><%# Eval("codeType") %></td><td><%# Eval("modifier") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlForm" runat="server" Visible="false">
    <asp:TextBox ID="txtCode" runat="server" CssClass="form-control" placeholder="Code" />
    <asp:TextBox ID="txtDescription" runat="server" CssClass="form-control" placeholder="Description" />
    Type <asp:DropDownList ID="ddCodeType" runat="server" CssClass="form-control">
        <asp:ListItem Value="0">Procedure</asp:ListItem>
        <asp:ListItem Value="2">Modifier</asp:ListItem>
    </asp:DropDownList>
    <asp:TextBox ID="txtConsumableCode" runat="server" CssClass="form-control" placeholder="Consumable code" />
    <asp:TextBox ID="txtNappi" runat="server" CssClass="form-control" placeholder="NAPPI code" />
    <asp:TextBox ID="txtNappiSuffix" runat="server" CssClass="form-control" placeholder="NAPPI suffix" />
    <asp:CheckBox ID="chkNonSurgical" runat="server" Text="Non-surgical" />
    <asp:TextBox ID="txtModifier" runat="server" CssClass="form-control" placeholder="Modifier percentage" />
    <asp:TextBox ID="txtIcd1" runat="server" CssClass="form-control" placeholder="Default ICD-10 code" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
