<%@ Control Language="C#" Inherits="controls_admin_surfaceLookups" %>
<asp:UpdatePanel ID="upLookup" runat="server" UpdateMode="Conditional"><ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Label ID="lblCategorySelect" runat="server" Text="Picklist" />
<asp:DropDownList ID="ddCategorySelect" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddCategorySelect_SelectedIndexChanged" />
<asp:Button ID="btnManageCategories" runat="server" Text="Picklists" CssClass="btn btn-default" CausesValidation="false" OnClick="btnManageCategories_Click" />
<asp:Panel ID="pnlPicklistItems" runat="server">
    <asp:Button ID="btnNewPicklist" runat="server" Text="New item" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewPicklist_Click" />
    <table class="table">
        <asp:Repeater ID="rptPicklist" runat="server"><ItemTemplate>
            <tr><td><%# Eval("display") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlPicklist" runat="server" Visible="false">
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="lookup" />
    <asp:Label ID="lblCategory" runat="server" Text="Picklist" /> <asp:DropDownList ID="ddCategory" runat="server" />
    <input type="text" id="txtDisplay" runat="server" class="form-control" placeholder="Display" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtDisplay" ErrorMessage="Enter the display" ValidationGroup="lookup" Display="None" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" /> <asp:CheckBox ID="chkWantsReason" runat="server" Text="Asks for a reason" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="lookup" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
