<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Debtors_Tariffs" Title="Tariffs" %>
<%@ Register Src="~/controls/debtors/tariffs.ascx" TagName="tariffs" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:tariffs ID="tariffs1" runat="server" />
</asp:Content>
