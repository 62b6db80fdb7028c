<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Templates" Title="Templates" %>
<%@ Register Src="~/controls/admin/templates.ascx" TagName="templates" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:templates ID="templates1" runat="server" />
</asp:Content>
