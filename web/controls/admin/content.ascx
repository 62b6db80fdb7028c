<%@ Control Language="C#" Inherits="controls_admin_content" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlContentList" runat="server">
    <asp:Button ID="btnNewContent" runat="server" Text="New content" CssClass="btn btn-primary" OnClick="btnNewContent_Click" />
    <table class="table">
        <asp:Repeater ID="rptContentPages" runat="server"><ItemTemplate>
            <tr><td><%# Eval("title") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlContentPage" runat="server" Visible="false">
    <input type="text" id="txtTitle" runat="server" class="form-control" placeholder="Title" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    Template <asp:DropDownList ID="ddTemplates" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddTemplates_SelectedIndexChanged" />
    <telerik:RadEditor ID="edContent" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
