<%@ Page Language="C#" MasterPageFile="~/Core.master" Inherits="Cart" Title="My cart" %>
<%@ Register Src="~/controls/module/cart.ascx" TagName="cart" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:cart ID="cart1" runat="server" />
</asp:Content>
