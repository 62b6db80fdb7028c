<%@ Control Language="C#" Inherits="controls_debtors_icd10" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGrid" runat="server">
    <asp:Button ID="btnNew" runat="server" Text="New ICD-10 code" CssClass="btn btn-primary" OnClick="btnNew_Click" />
    <table class="table">
        <asp:Repeater ID="rptList" runat="server"><ItemTemplate>
            <tr><td><%# Eval("icdCode") %></td><td><%# Eval("icdDescription") %></td><td><%# Eval("isExternal") %></td><td><%# Eval("isActive") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlForm" runat="server" Visible="false">
    <asp:TextBox ID="txtIcdCode" runat="server" CssClass="form-control" placeholder="Code" />
    <asp:TextBox ID="txtIcdDescription" runat="server" CssClass="form-control" placeholder="Description" />
    <asp:CheckBox ID="chkExternal" runat="server" Text="External cause (asks for the cause)" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
