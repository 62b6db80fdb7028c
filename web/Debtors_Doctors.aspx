<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_Doctors" Title="Doctors" %>
<%@ Register Src="~/controls/debtors/doctors.ascx" TagName="doctors" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:doctors ID="doctors1" runat="server" />
</asp:Content>
