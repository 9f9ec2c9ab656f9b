<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="NewProject.aspx.cs" Inherits="OBVAZA.Project.NewProject" %>
<!DOCTYPE html>
<html>
<head runat="server">
<title>New Project</title>
<script type="text/javascript">
function goto(url) { window.location.href = url; }
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager runat="server"></asp:ScriptManager>
<asp:Panel ID="pnlDisplay" runat="server">
<asp:Label ID="lblMessage" runat="server" Text="Checking the Q-Project licence..."></asp:Label>
</asp:Panel>
<asp:Panel ID="pnlUserLimit" runat="server" Visible="false">
<h3>Q-Project user limit</h3>
<p><asp:Label ID="lblLimit" runat="server"></asp:Label></p>
<asp:Button ID="btnExpired" runat="server" Text="OK" OnClick="btnExpired_Click" />
</asp:Panel>
<asp:Panel ID="pnlMaintenance" runat="server" Visible="false">
<h3>Q-Project maintenance</h3>
<p><asp:Label ID="lblMessage2" runat="server" Text="Your Q-Project maintenance has expired. Renew it to receive updates and support."></asp:Label></p>
<p><asp:CheckBox ID="chkMessage" runat="server" Text="Do not show this message again" /></p>
<asp:Button ID="btnExpiredOK" runat="server" Text="OK" OnClick="btnExpiredOK_Click" />
</asp:Panel>
</form>
</body>
</html>
