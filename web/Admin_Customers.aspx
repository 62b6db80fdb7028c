<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Customers" Title="Customers" %>
<%@ Register Src="~/controls/admin/customers.ascx" TagName="customers" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:customers ID="customers1" runat="server" />
</asp:Content>
