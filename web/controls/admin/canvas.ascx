<%@ Control Language="C#" Inherits="controls_admin_canvas" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlCanvasList" runat="server">
    <asp:Button ID="btnNewCanvas" runat="server" Text="New page" CssClass="btn btn-primary" OnClick="btnNewCanvas_Click" />
    <table class="table">
        <asp:Repeater ID="rptCanvasPages" runat="server" OnItemDataBound="rptCanvasPages_ItemDataBound"><ItemTemplate>
            <tr><td><%# Eval("display") %></td><td>/pages/<%# Eval("name") %></td>
                <td><asp:LinkButton ID="lnkParent" runat="server" CommandArgument='<%# Eval("parentId") %>' OnClick="lnkParent_Click"><span class="glyphicon glyphicon-arrow-up"></span></asp:LinkButton>
                    <asp:LinkButton ID="lnkChildren" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkChildren_Click" />
                    <asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlCanvasPage" runat="server" Visible="false">
    <input type="text" id="txtName" runat="server" class="form-control" placeholder="Name" />
    <textarea id="txtDescription" runat="server" class="form-control" placeholder="Description"></textarea>
    Parent <asp:DropDownList ID="ddParent" runat="server" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    Module <asp:DropDownList ID="ddCanvasType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddCanvasType_SelectedIndexChanged" />
    <asp:Panel ID="pnlSelectContentPage" runat="server" Visible="false">Content <asp:DropDownList ID="ddContentPages" runat="server" /></asp:Panel>
    <asp:Panel ID="pnlSelectSurface" runat="server" Visible="false">Surface <asp:DropDownList ID="ddSurfaceApps" runat="server" /></asp:Panel>
    User types <asp:ListBox ID="lstUserTypes" runat="server" SelectionMode="Multiple" />
    <input type="text" id="txtExternal" runat="server" class="form-control" placeholder="External path" />
    <input type="text" id="txtSeoTitle" runat="server" class="form-control" placeholder="SEO title" />
    <input type="text" id="txtSeoKeywords" runat="server" class="form-control" placeholder="SEO keywords" />
    <textarea id="txtSeoDescription" runat="server" class="form-control" placeholder="SEO description"></textarea>
    <textarea id="txtAnalyticsCode" runat="server" class="form-control" placeholder="Analytics code"></textarea>
    <asp:CheckBox ID="chkVisible" runat="server" Text="Visible in the menu" />
    <asp:CheckBox ID="chkVisibleFooter" runat="server" Text="Visible in the footer" />
    <asp:CheckBox ID="chkIsExternal" runat="server" Text="External" />
    <asp:CheckBox ID="chkIsComposite" runat="server" Text="Composite" />
    <asp:CheckBox ID="chkIsDefaultToForm" runat="server" Text="Open surfaces on the form" />
    <asp:CheckBox ID="chkIsRightAligned" runat="server" Text="Right aligned" />
    <asp:CheckBox ID="chkIsAccessible" runat="server" Text="Accessible" />
    <asp:CheckBox ID="chklPanelShown" runat="server" Text="Show the panel" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
