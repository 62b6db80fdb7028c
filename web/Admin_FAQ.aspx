<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_FAQ" Title="FAQ" %>
<%@ Register Src="~/controls/admin/faq.ascx" TagName="faq" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:faq ID="faq1" runat="server" />
</asp:Content>
