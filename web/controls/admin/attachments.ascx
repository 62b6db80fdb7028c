<%@ Control Language="C#" Inherits="controls_admin_attachments" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<div id="divPanelPrimary" runat="server" class="panel panel-primary">
    <div id="divPanelHeading" runat="server" class="panel-heading"><asp:Label ID="lblAttachmentsFor" runat="server" Text="Attachments for: " /><asp:Label ID="lblEntityName" runat="server" /></div>
    <div id="divPanelBody" runat="server" class="panel-body">
        <asp:UpdatePanel ID="upAttachments" runat="server" UpdateMode="Conditional"><ContentTemplate>
            <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
            <asp:Panel ID="pnlAttachmentList" runat="server">
                <asp:Button ID="btnNewAttachment" runat="server" Text="New attachment" CssClass="btn btn-primary" OnClick="btnNewAttachment_Click" />
                <asp:Button ID="btnBackToNotes" runat="server" Text="Back" CssClass="btn btn-default" OnClick="btnBackToNotes_Click" />
                <table class="table">
                    <asp:Repeater ID="rptAttachments" runat="server" OnItemDataBound="rptAttachments_ItemDataBound" OnItemCreated="rptAttachments_ItemCreated"><ItemTemplate>
                        <tr><td><img src='<%# GetImage(Eval("sourcePath"), Eval("folderName"), Eval("fileName"), Eval("typeId")) %>' width="80" alt="" /></td>
                            <td><%# Eval("display") %></td>
                            <td><asp:HiddenField ID="hfType" runat="server" Value='<%# Eval("typeId") %>' /><asp:Label ID="lblType" runat="server" /></td>
                            <td><asp:Label ID="lblFileName" runat="server" Text='<%# Eval("fileName") %>' /></td>
                            <td><%# Eval("isActive") %></td>
                            <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                                <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
                    </ItemTemplate></asp:Repeater>
                </table>
            </asp:Panel>
            <asp:Panel ID="pnlAttachmentPage" runat="server" Visible="false">
                <input type="text" id="txtName" runat="server" class="form-control" placeholder="Name" />
                Type <asp:DropDownList ID="ddAttachmentType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddAttachmentType_SelectedIndexChanged" />
                Sequence <asp:DropDownList ID="ddSequence" runat="server" />
                <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
                <asp:CheckBox ID="chkPrimary" runat="server" Text="Primary image" />
                <asp:Panel ID="pnlUploadImage" runat="server">Image <telerik:RadAsyncUpload ID="radImageUpload" runat="server" OnFileUploaded="radImageUpload_FileUploaded" /></asp:Panel>
                <asp:Panel ID="pnlUploadDocument" runat="server" Visible="false">Document <telerik:RadAsyncUpload ID="radDocUpload" runat="server" OnFileUploaded="radDocUpload_FileUploaded" /></asp:Panel>
                Current file: <asp:Label ID="lblCurrentFile" runat="server" />
                <asp:Image ID="imgAttachmentPreview" runat="server" Visible="false" CssClass="img-responsive" />
                <asp:LinkButton ID="lnkPrviewDocument" runat="server" Visible="false" OnClick="lnkPrviewDocument_Click">Download</asp:LinkButton>
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-info" OnClick="btnSave_Click" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
            </asp:Panel>
        </ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnSave" /></Triggers></asp:UpdatePanel>
    </div>
</div>
<%-- Save posts the whole page for its file (the upload's stand-in cannot send it in the background): the window that the
     attachments sit in opens again with the updated list, as it stays open with the real upload --%>
<% if (Request.Form[btnSave.UniqueID] != null) { %><script>$(function () { $('#<%= divPanelPrimary.ClientID %>').closest('.modal').modal('show'); });</script><% } %>
