<%@ Page Language="VB" AutoEventWireup="false" CodeFile="Default.aspx.vb" Inherits="_Default" %>

<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>Hello Web</title>
</head>
<body>
    <form id="MainForm" runat="server">
        <div>
            Your name: <asp:TextBox ID="NameBox" runat="server" />
            <asp:Button ID="GreetButton" runat="server" Text="Greet" />
            <p><asp:Label ID="GreetingLabel" runat="server" /></p>
        </div>
    </form>
</body>
</html>
