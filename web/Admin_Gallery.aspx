<%@ Page Language="C#" MasterPageFile="~/Admin.master" Inherits="Admin_Gallery" Title="Gallery" %>
<%@ Register Src="~/controls/admin/gallery.ascx" TagName="gallery" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <uc:gallery ID="gallery1" runat="server" />
</asp:Content>
