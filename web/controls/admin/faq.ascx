<%@ Control Language="C#" Inherits="controls_admin_faq" %>
<asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-info"><asp:Label ID="lblResult" runat="server" /></asp:Panel>
<asp:Panel ID="pnlGrid" runat="server">
    <asp:Button ID="btnNewQuestion" runat="server" Text="New question" CssClass="btn btn-primary" OnClick="btnNewQuestion_Click" />
    <table class="table">
        <asp:Repeater ID="rptFaq" runat="server"><ItemTemplate>
            <tr><td><%# Eval("question") %></td><td><%# Eval("isActive") %></td>
                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkEdit_Click">Edit</asp:LinkButton>
                    <asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click">Delete</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
</asp:Panel>
<asp:Panel ID="pnlForm" runat="server" Visible="false">
    <asp:TextBox ID="txtQuestion" runat="server" CssClass="form-control" placeholder="Question" />
    <asp:TextBox ID="txtAnswer" runat="server" TextMode="MultiLine" CssClass="form-control" placeholder="Answer" />
    <asp:CheckBox ID="chkActive" runat="server" Text="Active" />
    Sequence <asp:DropDownList ID="ddSequence" runat="server" />
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-default" OnClick="btnCancel_Click" />
</asp:Panel>
