<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ResourceCalculation.aspx.cs" Inherits="OBVAZA.Project.ResourceCalculation" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Recalculate Project Parameters</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager runat="server"></asp:ScriptManager>
<asp:TextBox ID="TextBox1" runat="server" Visible="false"></asp:TextBox>
</form>
</body>
</html>
