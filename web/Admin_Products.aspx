<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Products" Title="Products" %>
<%@ Register Src="~/controls/admin/products.ascx" TagName="products" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:products ID="products1" runat="server" />
</asp:Content>
