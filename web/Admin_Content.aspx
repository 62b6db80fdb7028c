<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Content" Title="Content" %>
<%@ Register Src="~/controls/admin/content.ascx" TagName="content" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:content ID="content4" runat="server" />
</asp:Content>
