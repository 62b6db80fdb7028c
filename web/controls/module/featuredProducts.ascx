<%@ Control Language="C#" Inherits="controls_module_featuredProducts" %>
<div class="row">
    <asp:Repeater ID="rptFeaturedProducts" runat="server">
        <ItemTemplate>
            <div class="col-sm-3">
                <img class="img-responsive" src="/upload/products/image/<%# Eval("fileName") %>" alt="" />
                <h4><asp:LinkButton ID="lnkViewProduct" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkViewProduct_Click"><%# Eval("display") %></asp:LinkButton></h4>
                <asp:LinkButton ID="lnkViewRange" runat="server" CommandArgument='<%# Eval("catId") %>' OnClick="lnkViewRange_Click">View the range</asp:LinkButton>
            </div>
        </ItemTemplate>
    </asp:Repeater>
</div>
