<%@ Control Language="C#" Inherits="controls_debtors_doctors" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGrid" runat="server">
    <asp:Button ID="btnNew" runat="server" Text="New doctor" CssClass="btn btn-primary" OnClick="btnNew_Click" />
    <table class="table">
        <asp:Repeater ID="rptList" runat="server"><ItemTemplate>
            <tr><td><%# Eval("surname") %></td><td><%# Eval("title") %></td><td><%# Eval("initials") %></td><td><%# Eval("BHFRegNo") %></td><td><%# Eval("practiceId") %></td><td><%# Eval("isMember") %></td><td><%# Eval("isAssistant") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlForm" runat="server" Visible="false">
    <asp:TextBox ID="txtTitle" runat="server" CssClass="form-control" placeholder="Title" />
    <asp:TextBox ID="txtInitials" runat="server" CssClass="form-control" placeholder="Initials" />
    <asp:TextBox ID="txtSurname" runat="server" CssClass="form-control" placeholder="Surname" />
    <asp:TextBox ID="txtBHFRegNo" runat="server" CssClass="form-control" placeholder="BHF registration number" />
    Practice <asp:DropDownList ID="ddPractice" runat="server" CssClass="form-control" />
    <asp:CheckBox ID="chkMember" runat="server" Text="Bills as a member" />
    <asp:CheckBox ID="chkAssistant" runat="server" Text="Assistant" />
    Assistant type <asp:DropDownList ID="ddAssistantType" runat="server" CssClass="form-control">
        <asp:ListItem Value="0">none</asp:ListItem>
        <asp:ListItem Value="1">1 (modifier 0009)</asp:ListItem>
        <asp:ListItem Value="2">2 (modifier 0008)</asp:ListItem>
    </asp:DropDownList>
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
