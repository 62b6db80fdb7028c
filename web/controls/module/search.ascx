<%@ Control Language="C#" Inherits="controls_module_search" %>
<asp:UpdatePanel ID="upSearch" runat="server"><ContentTemplate>
    <div class="form-inline">
        <asp:TextBox ID="txbSearch" runat="server" CssClass="form-control" placeholder="Search" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txbSearch" ErrorMessage="Enter a word to search for" CssClass="text-danger" Display="Dynamic" ValidationGroup="search" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" CssClass="btn btn-primary" ValidationGroup="search" OnClick="btnSearch_Click" />
    </div>
    <h3><asp:Label ID="lblSearchResults" runat="server" /></h3>
    <h4>Pages <span class="badge"><asp:Label ID="lblPageCount" runat="server" Text="0" /></span></h4>
    <ul class="list-group">
        <asp:Repeater ID="rptPageResults" runat="server"><ItemTemplate>
            <li class="list-group-item"><a href="/pages/<%# Eval("name") %>"><%# Eval("display") %></a> <%# Eval("description") %></li>
        </ItemTemplate></asp:Repeater>
    </ul>
    <h4>Products <span class="badge"><asp:Label ID="lblProductCount" runat="server" Text="0" /></span></h4>
    <ul class="list-group">
        <asp:Repeater ID="rptProductResults" runat="server"><ItemTemplate>
            <li class="list-group-item"><a href="/product/<%# Eval("name") %>"><%# Eval("display") %></a> R <%# Eval("price", "{0:#,##0.00}") %></li>
        </ItemTemplate></asp:Repeater>
    </ul>
</ContentTemplate></asp:UpdatePanel>
