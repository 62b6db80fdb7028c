<%@ Control Language="C#" Inherits="controls_admin_productCategories" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlCategoryList" runat="server">
    <h4><asp:Label ID="lblCatTypeLabel" runat="server" Text="Category" /></h4>
    <asp:Button ID="btnNewCategory" runat="server" Text="New" CssClass="btn btn-primary" OnClick="btnNewCategory_Click" />
    <asp:Button ID="btnBack" runat="server" Text="Back" CssClass="btn btn-default" OnClick="btnBack_Click" />
    <table class="table">
        <asp:Repeater ID="rptProductCategories" runat="server" OnItemDataBound="rptProductCategories_ItemDataBound"><ItemTemplate>
            <tr><td><%# Eval("category") %></td><td><%# Eval("caption") %></td><td>/products/<%# Eval("name") %></td>
                <td><asp:LinkButton ID="lnkParent" runat="server" CommandArgument='<%# Eval("parentId") %>' OnClick="lnkParent_Click"><span class="glyphicon glyphicon-arrow-up"></span></asp:LinkButton>
                    <asp:LinkButton ID="lnkChildren" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkChildren_Click" />
                    <asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlCategoryPage" runat="server" Visible="false">
    <input type="text" id="txtCategory" runat="server" class="form-control" placeholder="Category" />
    <input type="text" id="txtCaption" runat="server" class="form-control" placeholder="Caption" />
    Parent <asp:DropDownList ID="ddParent" runat="server" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
