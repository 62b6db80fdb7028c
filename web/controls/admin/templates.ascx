<%@ Control Language="C#" Inherits="controls_admin_templates" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<asp:UpdatePanel ID="upTemplate" runat="server"><ContentTemplate>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlTemplateList" runat="server">
    <asp:LinkButton ID="btnNewTemplate" runat="server" CssClass="btn btn-primary" OnClick="btnNewTemplate_Click">New template</asp:LinkButton>
    <table class="table">
        <asp:Repeater ID="rptTemplatePages" runat="server"><ItemTemplate>
            <tr><td><%# Eval("templateName") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlTemplatePage" runat="server" Visible="false">
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="template" />
    <input type="text" id="txtTemplateName" runat="server" class="form-control" placeholder="Name" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtTemplateName" ErrorMessage="Enter a name" ValidationGroup="template" Display="None" />
    Type <asp:DropDownList ID="ddTemplateTypes" runat="server" />
    <telerik:RadEditor ID="edTemplate" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="template" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate></asp:UpdatePanel>
