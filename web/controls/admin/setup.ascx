<%@ Control Language="C#" Inherits="controls_admin_setup" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<div class="form-horizontal">
    Customer <input type="text" id="txtCustomer" runat="server" class="form-control" readonly="readonly" />
    Name <input type="text" id="txtName" runat="server" class="form-control" />
    Surname <input type="text" id="txtSurname" runat="server" class="form-control" />
    Telephone <input type="text" id="txtTel" runat="server" class="form-control" />
    E-mail <input type="text" id="txtEmail" runat="server" class="form-control" />
    Licensed <input type="text" id="txtLicensedDate" runat="server" class="form-control" readonly="readonly" />
    Version <input type="text" id="txtVersion" runat="server" class="form-control" readonly="readonly" />
    Version date <input type="text" id="txtversionDate" runat="server" class="form-control" readonly="readonly" />
    Latest version <input type="text" id="txtLatestVersion" runat="server" class="form-control" readonly="readonly" />
    Versions <asp:DropDownList ID="ddVersions" runat="server" CssClass="form-control" />
    <asp:Button ID="btnReleaseNotes" runat="server" Text="Release notes" CssClass="btn btn-default" OnClick="btnReleaseNotes_Click" />
    <asp:Button ID="btnGetVersion" runat="server" Text="Get version" CssClass="btn btn-warning" OnClick="btnGetVersion_Click" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCustomers" runat="server" Text="Customers" CssClass="btn btn-default" OnClick="btnCustomers_Click" />
    <asp:LinkButton ID="lnkReleases" runat="server" CssClass="btn btn-default" OnClick="lnkReleases_Click">Releases</asp:LinkButton>
</div>
<div class="modal fade" id="modReleaseNotes" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
    <asp:UpdatePanel ID="upReleaseNotes" runat="server" UpdateMode="Conditional"><ContentTemplate>
        <div class="modal-header"><h4><asp:Label ID="lblReleasNotesHeading" runat="server" /></h4></div>
        <div class="modal-body"><asp:Label ID="lblReleaseNotes" runat="server" /></div>
    </ContentTemplate></asp:UpdatePanel>
</div></div></div>
