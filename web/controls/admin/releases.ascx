<%@ Control Language="C#" Inherits="controls_admin_releases" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlReleaseList" runat="server">
    <asp:Button ID="btnNewRelease" runat="server" Text="New release" CssClass="btn btn-primary" OnClick="btnNewRelease_Click" />
    <table class="table">
        <asp:Repeater ID="rptReleases" runat="server"><ItemTemplate>
            <tr><td><%# Eval("versionNo") %></td><td><%# Eval("versionDate", "{0:yyyy-MM-dd}") %></td><td><%# Eval("isAvailable") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlReleasePage" runat="server" Visible="false">
    Version <input type="text" id="txtVersionNo" runat="server" class="form-control" />
    <asp:CheckBox ID="chkAvailable" runat="server" Text="Available" />
    <telerik:RadEditor ID="edReleaseNotes" runat="server" />
    Release zips <telerik:RadAsyncUpload ID="radReleaseFileUpload" runat="server" OnFileUploaded="radReleaseFileUpload_FileUploaded" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
