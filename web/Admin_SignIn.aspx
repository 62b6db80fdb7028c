<%@ Page Language="C#" Inherits="Admin_SignIn" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Palette admin sign in</title>
    <link rel="stylesheet" href="/lib/node_modules/bootstrap/dist/css/bootstrap.min.css" />
</head>
<body>
    <form id="form1" runat="server" class="container" style="max-width:400px">
        <h2>Sign in</h2>
        <input type="text" id="txtEmail" runat="server" class="form-control" placeholder="E-mail" />
        <input type="password" id="txtPassword" runat="server" class="form-control" placeholder="Password" />
        <asp:Button ID="btnLogin" runat="server" Text="Sign in" CssClass="btn btn-primary" OnClick="btnLogin_Click" />
        <asp:Panel ID="pnlResult" runat="server" Visible="false" CssClass="alert alert-danger">The e-mail or password is incorrect.</asp:Panel>
    </form>
</body>
</html>
