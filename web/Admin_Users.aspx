<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Users" Title="Users" %>
<%@ Register Src="~/controls/admin/users.ascx" TagName="users" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:users ID="users1" runat="server" />
</asp:Content>
