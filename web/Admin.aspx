<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin" Title="Dashboard" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <h1>Dashboard</h1>
</asp:Content>
