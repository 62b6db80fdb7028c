<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Surface" Title="Surfaces" %>
<%@ Register Src="~/controls/admin/surface.ascx" TagName="surface" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:surface ID="surface1" runat="server" />
</asp:Content>
