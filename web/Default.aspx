<%@ Page Language="C#" MasterPageFile="~/Core.master" Inherits="_Default" %>
<%@ Register Src="~/controls/module/featuredProducts.ascx" TagName="featuredProducts" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <asp:UpdatePanel ID="upAddTask" runat="server"><ContentTemplate>
        <div id="divAddTask" runat="server"><asp:LinkButton ID="btnAddTask" runat="server" OnClick="btnAddTask_Click"><span class="glyphicon glyphicon-camera"></span> Add task</asp:LinkButton></div>
    </ContentTemplate></asp:UpdatePanel>
    <asp:Label ID="lblBanners" runat="server" />
    <asp:Label ID="lblHomeContent" runat="server" />
    <uc:featuredProducts ID="featuredProducts1" runat="server" />
</asp:Content>
