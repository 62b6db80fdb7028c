<%@ Control Language="C#" Inherits="controls_module_navigation" %>
<ul class="nav navbar-nav">
    <asp:Repeater ID="rptNavigation" runat="server">
        <ItemTemplate><li><a href="/pages/<%# Eval("name") %>"><%# Eval("display") %></a></li></ItemTemplate>
    </asp:Repeater>
    <li><a href="/search"><span class="glyphicon glyphicon-search"></span> Search</a></li>
    <li><a href="/my-cart"><span class="glyphicon glyphicon-shopping-cart"></span> Cart <span class="badge"><asp:UpdatePanel ID="upCartCount" runat="server" RenderMode="Inline"><ContentTemplate><asp:Label ID="lblCartCount" runat="server" /></ContentTemplate></asp:UpdatePanel></span></a></li>
</ul>
