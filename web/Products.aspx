<%@ Page Language="C#" MasterPageFile="~/Core.master" Inherits="Products" Title="Products" %>
<%@ Register Src="~/controls/module/products.ascx" TagName="products" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:products ID="products1" runat="server" />
</asp:Content>
