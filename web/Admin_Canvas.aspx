<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Canvas" Title="Pages" %>
<%@ Register Src="~/controls/admin/canvas.ascx" TagName="canvas" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:canvas ID="canvas1" runat="server" />
</asp:Content>
