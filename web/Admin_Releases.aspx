<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Releases" Title="Releases" %>
<%@ Register Src="~/controls/admin/releases.ascx" TagName="releases" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:releases ID="releases1" runat="server" />
</asp:Content>
