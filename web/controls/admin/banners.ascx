<%@ Control Language="C#" Inherits="controls_admin_banners" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlBannerList" runat="server">
    <asp:Button ID="btnNewBanner" runat="server" Text="New banner" CssClass="btn btn-primary" OnClick="btnNewBanner_Click" />
    <table class="table">
        <asp:Repeater ID="rptBanners" runat="server"><ItemTemplate>
            <tr><td><%# Eval("title") %></td><td><%# Eval("fileName") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlBannerPage" runat="server" Visible="false">
    <input type="text" id="txtBanner" runat="server" class="form-control" placeholder="Title" />
    <input type="text" id="txtCaption" runat="server" class="form-control" placeholder="Caption" />
    <input type="text" id="txtBannerURL" runat="server" class="form-control" placeholder="Link" />
    Type <asp:DropDownList ID="ddBannerTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddBannerTypes_SelectedIndexChanged" /> <asp:Label ID="lblDimensions" runat="server" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    From <asp:TextBox ID="txbStartDate" runat="server" CssClass="form-control datepicker" placeholder="dd/mm/yyyy" />
    To <asp:TextBox ID="txbEndDate" runat="server" CssClass="form-control datepicker" placeholder="dd/mm/yyyy" />
    <asp:CheckBox ID="chkHideTitle" runat="server" Text="Hide the title" />
    <asp:CheckBox ID="chkHideCaption" runat="server" Text="Hide the caption" />
    <asp:FileUpload ID="fuBanner" runat="server" /> <asp:Label ID="lblCurrentBanner" runat="server" />
    <asp:Image ID="imgBannerPreview" runat="server" Visible="false" CssClass="img-responsive" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
