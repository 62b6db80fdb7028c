<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Support" Title="Support" %>
<%@ Register Src="~/controls/module/tasking.ascx" TagName="tasking" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:tasking ID="ucTask" runat="server" />
</asp:Content>
