<%@ Control Language="C#" Inherits="controls_admin_gallery" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGalleryList" runat="server">
    <asp:Button ID="btnNewGallery" runat="server" Text="New picture" CssClass="btn btn-primary" OnClick="btnNewGallery_Click" />
    <table class="table">
        <asp:Repeater ID="rptGallerys" runat="server"><ItemTemplate>
            <tr><td><%# Eval("title") %></td><td><%# Eval("fileName") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlGalleryPage" runat="server" Visible="false">
    <input type="text" id="txtTitle" runat="server" class="form-control" placeholder="Title" />
    <textarea id="txtDescription" runat="server" class="form-control" placeholder="Description"></textarea>
    Type <asp:DropDownList ID="ddGalleryTypes" runat="server" />
    Category <asp:DropDownList ID="ddGalleryCategories" runat="server" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    <asp:FileUpload ID="fuGallery" runat="server" /> <asp:Label ID="lblCurrentGallery" runat="server" />
    <asp:Image ID="imgGalleryPreview" runat="server" Visible="false" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
