<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Setup" Title="Setup" %>
<%@ Register Src="~/controls/admin/setup.ascx" TagName="setup" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:setup ID="setup1" runat="server" />
</asp:Content>
