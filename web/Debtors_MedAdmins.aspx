<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_MedAdmins" Title="Medical Administrators" %>
<%@ Register Src="~/controls/debtors/medadmins.ascx" TagName="medadmins" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:medadmins ID="medAdmins" runat="server" />
</asp:Content>
