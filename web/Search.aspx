<%@ Page Language="C#" MasterPageFile="~/Core.master" Inherits="Search" Title="Search" %>
<%@ Register Src="~/controls/module/search.ascx" TagName="search" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:search ID="search1" runat="server" />
</asp:Content>
