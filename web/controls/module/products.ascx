<%@ Control Language="C#" Inherits="controls_module_products" %>
<%-- the panels hold the Panels that switch (rather than sit in them), so that both are on the page when Back refreshes them --%>
<asp:UpdatePanel ID="upProducts" runat="server"><ContentTemplate>
    <asp:Panel ID="pnlProducts" runat="server">
        <h2><asp:Label ID="lblCatHeading" runat="server" /></h2>
        <div class="form-inline">
            <asp:DropDownList ID="ddCategories" runat="server" CssClass="form-control" />
            <asp:DropDownList ID="ddBrands" runat="server" CssClass="form-control" />
            <input type="text" id="txtKeyword" runat="server" class="form-control" placeholder="Keyword" />
            <asp:Button ID="btnFilter" runat="server" Text="Filter" CssClass="btn btn-default" OnClick="btnFilter_Click" />
        </div>
        <div class="row">
            <asp:Repeater ID="rptProducts" runat="server" OnItemCreated="rptProducts_ItemDataBound"><ItemTemplate>
                <div class="col-sm-3 product">
                    <img class="img-responsive" src="/upload/products/thumb/<%# Eval("fileName") %>" alt="" />
                    <h4><asp:LinkButton ID="lnkViewProduct" runat="server" CommandArgument='<%# Eval("recId") %>'><%# Eval("display") %></asp:LinkButton></h4>
                    <p>R <%# Eval("price", "{0:#,##0.00}") %></p>
                    <asp:LinkButton ID="lnkAddtoCart" runat="server" CommandArgument='<%# Eval("recId") %>' CssClass="btn btn-success"><span class="glyphicon glyphicon-shopping-cart"></span> Add to cart</asp:LinkButton>
                </div>
            </ItemTemplate></asp:Repeater>
        </div>
    </asp:Panel>
</ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="upProduct" runat="server"><ContentTemplate>
    <asp:Panel ID="pnlProduct" runat="server" Visible="false">
        <asp:LinkButton ID="lnkBack" runat="server" OnClick="lnkBack_Click"><span class="glyphicon glyphicon-arrow-left"></span> Back</asp:LinkButton>
        <h2><asp:Label ID="lblProductDisplay" runat="server" /></h2>
        <div class="row">
            <div class="col-sm-6"><asp:Image ID="imgProduct" runat="server" CssClass="img-responsive" /></div>
            <div class="col-sm-6">
                <h3><asp:Label ID="lblProductPrice" runat="server" /></h3>
                <asp:LinkButton ID="lnkAddItemToCart" runat="server" CssClass="btn btn-success" OnClick="lnkAddItemToCart_Click"><span class="glyphicon glyphicon-shopping-cart"></span> Add to cart</asp:LinkButton>
                <p>Category: <asp:Label ID="lblCategory" runat="server" /></p>
                <p>Brand: <asp:Label ID="lblBrand" runat="server" /></p>
                <p>Size: <asp:Label ID="lblSize" runat="server" /></p>
                <p><asp:Label ID="lblDescription" runat="server" /></p>
                <p><asp:Label ID="lblSpecs" runat="server" /></p>
                <asp:Label ID="lblDocs" runat="server" />
            </div>
        </div>
        <div class="row"><asp:Label ID="lblThumbnailGallery" runat="server" /></div>
    </asp:Panel>
</ContentTemplate></asp:UpdatePanel>
<div class="modal fade" id="image-gallery" tabindex="-1" role="dialog"><div class="modal-dialog"><div class="modal-content">
    <div class="modal-header"><h4 class="modal-title" id="image-gallery-title"></h4></div>
    <div class="modal-body"><img id="image-gallery-image" class="img-responsive" src="" alt="" /><p id="image-gallery-caption"></p></div>
</div></div></div>
<script>
    $(document).on('show.bs.modal', '#image-gallery', function (e) {
        var a = $(e.relatedTarget);
        $('#image-gallery-title').text(a.data('title'));
        $('#image-gallery-caption').text(a.data('caption'));
        $('#image-gallery-image').attr('src', a.data('image'));
    });
</script>
