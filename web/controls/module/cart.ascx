<%@ Control Language="C#" Inherits="controls_module_cart" %>
<asp:UpdatePanel ID="upCart" runat="server" UpdateMode="Conditional"><ContentTemplate>
    <h2>My cart</h2>
    <table class="table">
        <thead><tr><th></th><th>Product</th><th>Price</th><th>Qty</th><th>Total</th><th></th></tr></thead>
        <asp:Repeater ID="rptOrder" runat="server" OnItemDataBound="rptOrder_ItemDataBound"><ItemTemplate>
            <tr><td><img src="/upload/products/thumb/<%# Eval("fileName") %>" width="100" alt="" /></td>
                <td><%# Eval("name") %></td>
                <td><%# Eval("priceDisplay") %></td>
                <td><asp:TextBox ID="txbQty" runat="server" Text='<%# Eval("qty") %>' CssClass="form-control" Width="70" />
                    <asp:Button ID="btnUpdate" runat="server" Text="Update" CssClass="btn btn-default btn-xs" CommandArgument='<%# Eval("recId") %>' OnClick="btnUpdate_Click" /></td>
                <td><%# Eval("totalDisplay") %></td>
                <td><asp:LinkButton ID="lnkRemove" runat="server" CommandArgument='<%# Eval("recId") %>' OnClick="lnkRemove_Click"><span class="glyphicon glyphicon-trash"></span> Remove</asp:LinkButton></td></tr>
        </ItemTemplate></asp:Repeater>
    </table>
    <h4>Total: R <asp:Label ID="lblTotal" runat="server" Text="0.00" /></h4>
    <asp:Button ID="btnContinue" runat="server" Text="Continue shopping" CssClass="btn btn-default" OnClick="btnContinue_Click" />
</ContentTemplate></asp:UpdatePanel>
<asp:UpdatePanel ID="upQuote" runat="server"><ContentTemplate>
    <asp:Panel ID="pnlResultOrder" runat="server" Visible="false" CssClass="alert alert-success">Thank you, your quote request was sent.</asp:Panel>
    <h3>Request a quote</h3>
    <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="quote" CssClass="text-danger" />
    <asp:TextBox ID="txbCartName" runat="server" CssClass="form-control" placeholder="Name" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txbCartName" ErrorMessage="Your name is required" Display="None" ValidationGroup="quote" />
    <asp:TextBox ID="txbCartLastName" runat="server" CssClass="form-control" placeholder="Surname" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txbCartLastName" ErrorMessage="Your surname is required" Display="None" ValidationGroup="quote" />
    <asp:TextBox ID="txbCartTelephone" runat="server" CssClass="form-control" placeholder="Telephone" />
    <asp:TextBox ID="txbCartEmail" runat="server" CssClass="form-control" placeholder="E-mail" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator5" runat="server" ControlToValidate="txbCartEmail" ErrorMessage="Your e-mail is required" Display="None" ValidationGroup="quote" />
    <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="txbCartEmail" ErrorMessage="The e-mail is not valid" Display="None" ValidationGroup="quote"
        ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" />
    <asp:CheckBox ID="chkCartRememberMe" runat="server" Text="Remember me" />
    <asp:CheckBox ID="chkTerms" runat="server" Text="I accept the terms and conditions" AutoPostBack="true" OnCheckedChanged="chkTerms_CheckedChanged" />
    <asp:Button ID="btnSubmit" runat="server" Text="Request a quote" CssClass="btn" Enabled="false" ValidationGroup="quote" OnClick="btnSubmit_Click" />
    <asp:Label ID="lblCartResult" runat="server" Visible="false" CssClass="text-danger" />
</ContentTemplate></asp:UpdatePanel>
