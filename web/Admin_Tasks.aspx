<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Tasks" Title="Tasks" %>
<%@ Register Src="~/controls/module/task.ascx" TagName="task" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:task ID="ucTask" runat="server" />
</asp:Content>
