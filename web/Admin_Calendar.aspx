<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Calendar" Title="Calendar" %>
<%@ Register Src="~/controls/module/calendar.ascx" TagName="calendar" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:calendar ID="calendar1" runat="server" />
</asp:Content>
