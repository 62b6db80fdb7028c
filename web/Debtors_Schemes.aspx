<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_Schemes" Title="Medical Schemes" %>
<%@ Register Src="~/controls/debtors/schemes.ascx" TagName="schemes" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:schemes ID="schemes1" runat="server" />
</asp:Content>
