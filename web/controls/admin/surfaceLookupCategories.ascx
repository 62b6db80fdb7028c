<%@ Control Language="C#" Inherits="controls_admin_surfaceLookupCategories" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlCategoryList" runat="server">
    <asp:Button ID="btnNewCategory" runat="server" Text="New picklist" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewCategory_Click" />
    <table class="table">
        <asp:Repeater ID="rptPicklist" runat="server"><ItemTemplate>
            <tr><td><%# Eval("lookupCategory") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlCategory" runat="server" Visible="false">
    <input type="text" id="txtCategory" runat="server" class="form-control" placeholder="Picklist name" />
    <asp:CheckBox ID="chkActiveCategory" runat="server" Text="Active" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
