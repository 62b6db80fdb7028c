<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_Practices" Title="Practices" %>
<%@ Register Src="~/controls/debtors/practices.ascx" TagName="practices" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:practices ID="practices1" runat="server" />
</asp:Content>
