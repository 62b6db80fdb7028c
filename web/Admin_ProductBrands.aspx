<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_ProductBrands" Title="Product brands" %>
<%@ Register Src="~/controls/admin/productBrands.ascx" TagName="productBrands" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:productBrands ID="productBrands1" runat="server" />
</asp:Content>
