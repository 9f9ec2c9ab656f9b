<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="OBVAZAExpired.aspx.cs" Inherits="OBVAZA.Project.Expired" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Q-Project</title></head>
<body>
<form id="form1" runat="server">
<asp:Panel ID="pnlExpired" runat="server">
<h3>Q-Project licence expired</h3>
<p>Your Q-Project trial or licence has expired. Enter a valid licence key in Q-Settings or contact your supplier.</p>
</asp:Panel>
<asp:Panel ID="pnlExpiredUsers" runat="server" Visible="false">
<h3>Q-Project user limit</h3>
<p><asp:Label ID="lblLimit" runat="server"></asp:Label></p>
</asp:Panel>
<input type="button" value="Close" onclick="window.close();" />
</form>
</body>
</html>
