<%@ Control Language="C#" Inherits="controls_module_mediswitchMSV" %>
<h4>Membership check <asp:Label ID="globe" runat="server" CssClass="glyphicon glyphicon-globe" /></h4>
<asp:DropDownList ID="ddMedicalAids" runat="server" CssClass="form-control" />
<input type="text" id="txtMemberNo" runat="server" class="form-control" placeholder="Member number" />
<asp:Button ID="btnSearch" runat="server" Text="Check" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSearch_Click" />
<p>Main scheme: <asp:Label ID="lblMainMedScheme" runat="server" /> &middot; <asp:Label ID="lblValidationMethod" runat="server" /></p>
<p class="small"><asp:Label ID="lblDisclaimer" runat="server" /></p>
<asp:Label ID="lblNotFound" runat="server" Visible="false" CssClass="text-danger" />
<div id="divImport" runat="server" visible="false">
    <asp:DropDownList ID="ddPatientDetails" runat="server" CssClass="form-control" AutoPostBack="true" OnSelectedIndexChanged="ddPatientDetails_SelectedIndexChanged" />
    <div id="changeTable" runat="server" visible="false">
        <table class="table table-condensed">
            <tr><th></th><th>Current</th><th>From the scheme</th></tr>
            <tr><td><asp:CheckBox ID="chkDependantCode" runat="server" Text="Dependant code" /></td><td><asp:Label ID="lblCurrentDependantCode" runat="server" /></td><td><asp:Label ID="lblNewDependantCode" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkMedAidNo" runat="server" Text="Member number" /></td><td><asp:Label ID="lblCurrentMedAidNo" runat="server" /></td><td><asp:Label ID="lblNewMedAidNo" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkSurname" runat="server" Text="Surname" /></td><td><asp:Label ID="lblCurrentSurname" runat="server" /></td><td><asp:Label ID="lblNewSurname" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkFullName" runat="server" Text="First names" /></td><td><asp:Label ID="lblCurrentFullName" runat="server" /></td><td><asp:Label ID="lblNewFullName" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkInitials" runat="server" Text="Initials" /></td><td><asp:Label ID="lblCurrentInitials" runat="server" /></td><td><asp:Label ID="lblNewInitials" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkDoB" runat="server" Text="Date of birth" /></td><td><asp:Label ID="lblCurrentDoB" runat="server" /></td><td><asp:Label ID="lblNewDoB" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkID" runat="server" Text="ID number" /></td><td><asp:Label ID="lblCurrentID" runat="server" /></td><td><asp:Label ID="lblNewID" runat="server" /></td></tr>
            <tr><td><asp:CheckBox ID="chkGender" runat="server" Text="Gender" /></td><td><asp:Label ID="lblCurrentGender" runat="server" /></td><td><asp:Label ID="lblNewGender" runat="server" /></td></tr>
        </table>
        <p>Status <asp:Label ID="lblStatus" runat="server" />, effective <asp:Label ID="lblEffectiveDate" runat="server" /> <asp:Label ID="lblTerminationDate" runat="server" /></p>
    </div>
    <asp:Button ID="btnImport" runat="server" Text="Import" CssClass="btn btn-success" Enabled="false" CausesValidation="false" OnClick="btnImport_Click" />
</div>
