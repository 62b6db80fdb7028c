<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Projects" Title="Projects" %>
<%@ Register Src="~/controls/admin/projects.ascx" TagName="projects" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:projects ID="projects1" runat="server" />
</asp:Content>
