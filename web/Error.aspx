<%@ Page Language="C#" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error</title></head>
<body>
    <form id="form1" runat="server">
        <h1>Something went wrong</h1>
        <p>The request could not be completed. <a href="/home">Back to the home page</a></p>
    </form>
</body>
</html>
