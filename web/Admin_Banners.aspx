<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Banners" Title="Banners" %>
<%@ Register Src="~/controls/admin/banners.ascx" TagName="banners" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:banners ID="banners1" runat="server" />
</asp:Content>
