<%@ Control Language="C#" Inherits="controls_admin_notes" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Src="~/controls/admin/attachments.ascx" TagName="attachments" TagPrefix="uc" %>
<asp:UpdatePanel ID="upNotes" runat="server" UpdateMode="Conditional"><ContentTemplate>
<h4><asp:Label ID="lblNoteHeading" runat="server" Text="History" /></h4>
<asp:LinkButton ID="btnNewNote" runat="server" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnNewNote_Click">New note</asp:LinkButton>
<asp:LinkButton ID="btnAttachments" runat="server" CssClass="btn btn-default" CausesValidation="false" OnClick="btnAttachments_Click">Files</asp:LinkButton>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlNoteList" runat="server">
    <div id="accordion" runat="server">
    <table class="table">
        <asp:Repeater ID="rptNotes" runat="server" OnItemDataBound="rptNotes_ItemDataBound" OnItemCreated="rptNotes_ItemCreated"><ItemTemplate>
            <tr><td><strong><%# Eval("title") %></strong> <%# Eval("dateSaved", "{0:dd/MM/yyyy HH:mm}") %>
                    <asp:HiddenField ID="hfType" runat="server" Value='<%# Eval("typeId") %>' />
                    <asp:Label ID="lblCaption" runat="server" Visible="false" Text='<%# Eval("caption") %>' />
                    <telerik:RadEditor ID="edTemplate" runat="server" Enabled="false" /></td>
                <td id="tdAttachments" runat="server"><asp:LinkButton ID="lnkAttachments" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkAttachments_Click">Files</asp:LinkButton></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' CausesValidation="false" OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
    </div>
</asp:Panel>
<asp:Panel ID="pnlNotePage" runat="server" Visible="false">
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="note" />
    <input type="text" id="txtTitle" runat="server" class="form-control" placeholder="Title" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtTitle" ErrorMessage="Enter a title" ValidationGroup="note" Display="None" />
    <textarea id="txtCaption" runat="server" class="form-control" placeholder="Note"></textarea>
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtCaption" ErrorMessage="Enter the note" ValidationGroup="note" Display="None" />
    Type <asp:DropDownList ID="ddNoteType" runat="server" />
    <div id="divEditNoteFiles" runat="server"></div>
    Files <telerik:RadAsyncUpload ID="radUploadNotes" runat="server" OnFileUploaded="radUploadNotes_FileUploaded" /><telerik:RadProgressManager ID="radProgressNotes" runat="server" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="note" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" CausesValidation="false" OnClick="btnCancel_Click" />
</asp:Panel>
<asp:Panel ID="pnlNoteAttachments" runat="server" Visible="false">
    <uc:attachments ID="noteAttachments" runat="server" />
    <asp:Button ID="btnClose" runat="server" Text="Close" CssClass="btn btn-default" CausesValidation="false" OnClick="btnClose_Click" />
</asp:Panel>
</ContentTemplate><Triggers><asp:PostBackTrigger ControlID="btnSave" /></Triggers></asp:UpdatePanel>
<%-- Save posts the whole page for its files (the upload's stand-in cannot send them in the background): the window that the
     notes sit in opens again, as it stays open with the real upload --%>
<% if (Request.Form[btnSave.UniqueID] != null) { %><script>$(function () { $('#<%= upNotes.ClientID %>').closest('.modal').modal('show'); });</script><% } %>
