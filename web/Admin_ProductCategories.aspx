<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_ProductCategories" Title="Product categories" %>
<%@ Register Src="~/controls/admin/productCategories.ascx" TagName="productCategories" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:productCategories ID="productCategories1" runat="server" />
</asp:Content>
