<%@ Control Language="C#" Inherits="controls_debtors_tariffs" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGrid" runat="server">
    <asp:Button ID="btnNew" runat="server" Text="New tariff plan" CssClass="btn btn-primary" OnClick="btnNew_Click" />
    <table class="table">
        <asp:Repeater ID="rptList" runat="server"><ItemTemplate>
            <tr><td><%# Eval("code") %></td><td><%# Eval("name") %></td><td><%# Eval("liableIndicator") %></td><td><%# Eval("claimActivated") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlForm" runat="server" Visible="false">
    <asp:TextBox ID="txtCode" runat="server" CssClass="form-control" placeholder="Code" />
    <asp:TextBox ID="txtName" runat="server" CssClass="form-control" placeholder="Name" />
    Liable <asp:DropDownList ID="ddLiableIndicator" runat="server" CssClass="form-control">
        <asp:ListItem Value="0">the scheme</asp:ListItem>
        <asp:ListItem Value="1">the patient</asp:ListItem>
    </asp:DropDownList>
    <asp:CheckBox ID="chkClaimActivated" runat="server" Text="Claim the lines" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
<asp:Panel ID="pnlRates" runat="server" Visible="false">
    <h4>Rates</h4>
    <table class="table">
        <tr><th>Procedure</th><th>Rate</th><th>In hospital</th><th>Out of hospital</th><th></th></tr>
        <asp:Repeater ID="rptRates" runat="server"><ItemTemplate>
            <tr><td><%# Eval("procedureCode") %></td><td><%# Eval("rate") %></td><td><%# Eval("iHRate") %></td><td><%# Eval("oHRate") %></td>
                <td><asp:LinkButton ID="lnkRemoveRate" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemoveRate_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
    <asp:TextBox ID="txtRateProcedureCode" runat="server" CssClass="form-control" placeholder="Procedure code" />
    <asp:TextBox ID="txtRate" runat="server" CssClass="form-control" placeholder="Rate" />
    <asp:TextBox ID="txtIHRate" runat="server" CssClass="form-control" placeholder="In-hospital rate" />
    <asp:TextBox ID="txtOHRate" runat="server" CssClass="form-control" placeholder="Out-of-hospital rate" />
    <asp:Button ID="btnSaveRate" runat="server" Text="Save rate" CssClass="btn btn-default" OnClick="btnSaveRate_Click" />
</asp:Panel>
</asp:Panel>
