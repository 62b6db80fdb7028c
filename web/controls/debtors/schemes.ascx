<%@ Control Language="C#" Inherits="controls_debtors_schemes" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGrid" runat="server">
    <asp:Button ID="btnNew" runat="server" Text="New medical scheme" CssClass="btn btn-primary" OnClick="btnNew_Click" />
    <table class="table">
        <asp:Repeater ID="rptList" runat="server"><ItemTemplate>
            <tr><td><%# Eval("code") %></td><td><%# Eval("name") %></td><td><%# Eval("msDestinationCode") %></td><td><%# Eval("planCode") %></td><td><%# Eval("email") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlForm" runat="server" Visible="false">
    <asp:TextBox ID="txtCode" runat="server" CssClass="form-control" placeholder="Code" />
    <asp:TextBox ID="txtName" runat="server" CssClass="form-control" placeholder="Name" />
    Administrator <asp:DropDownList ID="ddDestinationCode" runat="server" CssClass="form-control" />
    Tariff plan <asp:DropDownList ID="ddPlanCode" runat="server" CssClass="form-control" />
    <asp:TextBox ID="txtEmail" runat="server" CssClass="form-control" placeholder="E-mail for statements" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
