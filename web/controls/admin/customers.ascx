<%@ Control Language="C#" Inherits="controls_admin_customers" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlCustomerList" runat="server">
    <asp:Button ID="btnNewCustomer" runat="server" Text="New customer" CssClass="btn btn-primary" OnClick="btnNewCustomer_Click" />
    <table class="table">
        <asp:Repeater ID="rptCustomers" runat="server"><ItemTemplate>
            <tr><td><%# Eval("code") %></td><td><%# Eval("customer") %></td><td><%# Eval("name") %> <%# Eval("surname") %></td><td><%# Eval("versionNo") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlCustomerPage" runat="server" Visible="false">
    Code <input type="text" id="txtCode" runat="server" class="form-control" readonly="readonly" />
    Customer <input type="text" id="txtCustomer" runat="server" class="form-control" />
    Name <input type="text" id="txtName" runat="server" class="form-control" />
    Surname <input type="text" id="txtSurname" runat="server" class="form-control" />
    E-mail <input type="text" id="txtEmail" runat="server" class="form-control" />
    Telephone <input type="text" id="txtTel" runat="server" class="form-control" />
    Licensed <input type="text" id="txtLicensedDate" runat="server" class="form-control" readonly="readonly" />
    Version <input type="text" id="txtVersion" runat="server" class="form-control" readonly="readonly" />
    Version date <input type="text" id="txtversionDate" runat="server" class="form-control" readonly="readonly" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <asp:CheckBox ID="chkIsPublished" runat="server" Text="Published" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
