<%@ Control Language="C#" Inherits="controls_admin_users" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlUserList" runat="server">
    <asp:Button ID="btnNewUser" runat="server" Text="New user" CssClass="btn btn-primary" OnClick="btnNewUser_Click" />
    <table class="table">
        <asp:Repeater ID="rptUsers" runat="server"><ItemTemplate>
            <tr><td><%# Eval("name") %> <%# Eval("surname") %></td><td><%# Eval("email") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlUserPage" runat="server" Visible="false">
    <input type="text" id="txtName" runat="server" class="form-control" placeholder="Name" />
    <input type="text" id="txtSurname" runat="server" class="form-control" placeholder="Surname" />
    <input type="text" id="txtEmail" runat="server" class="form-control" placeholder="E-mail" />
    <input type="text" id="txtPassword" runat="server" class="form-control" placeholder="Password" />
    <input type="text" id="txtTel" runat="server" class="form-control" placeholder="Telephone" />
    <input type="text" id="txtIDNumber" runat="server" class="form-control" placeholder="ID number" />
    <asp:TextBox ID="txbBirthDate" runat="server" CssClass="form-control datepicker" placeholder="Birth date dd/mm/yyyy" />
    <input type="text" id="txtCompanyName" runat="server" class="form-control" placeholder="Company" />
    <input type="text" id="txtVATNumber" runat="server" class="form-control" placeholder="VAT number" />
    <input type="text" id="txtCompanyAddress" runat="server" class="form-control" placeholder="Company address" />
    <input type="text" id="txtPhysical" runat="server" class="form-control" placeholder="Physical address" />
    <input type="text" id="txtPostal" runat="server" class="form-control" placeholder="Postal address" />
    Customer <asp:DropDownList ID="ddCustomer" runat="server" />
    User type <asp:DropDownList ID="ddUserType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddUserType_SelectedIndexChanged" />
    <div id="divModules" runat="server">Modules <asp:ListBox ID="lstModules" runat="server" SelectionMode="Multiple" /></div>
    <asp:CheckBox ID="chkIsSetup" runat="server" Text="Setup user" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <asp:CheckBox ID="chkTerms" runat="server" Text="Terms accepted" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
