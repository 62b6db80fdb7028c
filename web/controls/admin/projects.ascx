<%@ Control Language="C#" Inherits="controls_admin_projects" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlProjectList" runat="server">
    <asp:Button ID="btnNewProject" runat="server" Text="New project" CssClass="btn btn-primary" OnClick="btnNewProject_Click" />
    <table class="table">
        <asp:Repeater ID="rptProjects" runat="server"><ItemTemplate>
            <tr><td><%# Eval("projectCode") %></td><td><%# Eval("name") %></td><td><%# Eval("customerCode") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlProjectPage" runat="server" Visible="false">
    Customer <asp:DropDownList ID="ddCustomer" runat="server" CssClass="form-control" />
    Code <input type="text" id="txtCode" runat="server" class="form-control" readonly="readonly" />
    Name <input type="text" id="txtName" runat="server" class="form-control" />
    Description <textarea id="txtDescription" runat="server" class="form-control"></textarea>
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
