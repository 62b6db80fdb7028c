<%@ Page Language="C#" MasterPageFile="~/Core.master" Inherits="Canvas" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <asp:UpdatePanel ID="upAddTask" runat="server"><ContentTemplate>
        <div id="divAddTask" runat="server" visible="false"><asp:LinkButton ID="btnAddTask" runat="server" OnClick="btnAddTask_Click"><span class="glyphicon glyphicon-camera"></span> Add task</asp:LinkButton></div>
    </ContentTemplate></asp:UpdatePanel>
    <asp:Panel ID="pnlCanvas" runat="server">
        <div id="divCanvas" runat="server" class="panel panel-default">
            <div id="divCanvanHeading" runat="server" class="panel-heading"><asp:Label ID="lblCanvasHeading" runat="server" /></div>
            <div id="divCanvasBody" runat="server" class="panel-body">
                <asp:UpdatePanel ID="upCanvas" runat="server" UpdateMode="Conditional"><ContentTemplate><asp:PlaceHolder ID="plcCanvas" runat="server" /></ContentTemplate></asp:UpdatePanel>
            </div>
        </div>
    </asp:Panel>
    <asp:Panel ID="pnlSurface" runat="server" Visible="false">
        <asp:UpdatePanel ID="upCanvasSurface" runat="server" UpdateMode="Conditional"><ContentTemplate><asp:PlaceHolder ID="plcSurface" runat="server" /></ContentTemplate></asp:UpdatePanel>
    </asp:Panel>
    <asp:Panel ID="pnlComposite" runat="server" Visible="false">
        <asp:UpdatePanel ID="upCanvasComposite" runat="server" UpdateMode="Conditional"><ContentTemplate><asp:PlaceHolder ID="plcComposite" runat="server" /></ContentTemplate></asp:UpdatePanel>
    </asp:Panel>
    <asp:Panel ID="pnlTaskOverlay" runat="server" Visible="false">
        <asp:UpdatePanel ID="upCanvasTask" runat="server" UpdateMode="Conditional"><ContentTemplate><asp:PlaceHolder ID="plcCanvasTask" runat="server" /></ContentTemplate></asp:UpdatePanel>
    </asp:Panel>
</asp:Content>
