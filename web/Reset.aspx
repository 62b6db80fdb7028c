<%@ Page Language="C#" MasterPageFile="~/Core.master" Inherits="Reset" Title="Reset password" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
    <asp:UpdatePanel ID="upReset" runat="server"><ContentTemplate>
        <asp:Panel ID="pnlResetPassword" runat="server" Visible="false">
            <h2>Choose a new password</h2>
            <asp:ValidationSummary ID="ValidationSummary6" runat="server" ValidationGroup="reset" />
            <asp:TextBox ID="txbResetPassword" runat="server" TextMode="Password" CssClass="form-control" placeholder="New password" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator6" runat="server" ControlToValidate="txbResetPassword" ErrorMessage="Enter a password" ValidationGroup="reset" Display="None" />
            <asp:TextBox ID="txbResetConfirmPassword" runat="server" TextMode="Password" CssClass="form-control" placeholder="Confirm the password" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator7" runat="server" ControlToValidate="txbResetConfirmPassword" ErrorMessage="Confirm the password" ValidationGroup="reset" Display="None" />
            <asp:CompareValidator ID="compPassword" runat="server" ControlToValidate="txbResetConfirmPassword" ControlToCompare="txbResetPassword" ErrorMessage="The passwords differ" ValidationGroup="reset" Display="None" />
            <asp:Button ID="btnReset" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="reset" OnClick="btnReset_Click" />
            <asp:Label ID="lblResult" runat="server" />
        </asp:Panel>
        <asp:Panel ID="pnlResetExpired" runat="server" Visible="false">
            <h2>This reset link has expired</h2>
            <p>Ask for a new one from the log-in form.</p>
        </asp:Panel>
    </ContentTemplate></asp:UpdatePanel>
</asp:Content>
