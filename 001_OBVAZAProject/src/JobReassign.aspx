<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="JobReassign.aspx.cs" Inherits="OBVAZA.Project.JobReassign" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroDateTime.ascx" TagName="renretroDateTime" TagPrefix="uc1" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Reassign Job</title><script type="text/javascript" src="Job.js"></script></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:Panel ID="pnResults" runat="server">
<table>
<tr><td>Task</td><td><asp:TextBox ID="txtName" runat="server" ReadOnly="true" Width="300px"></asp:TextBox></td></tr>
<tr><td>Scope of work</td><td><asp:TextBox ID="txtScopeofWork" runat="server" ReadOnly="true" TextMode="MultiLine" Rows="4" Width="300px"></asp:TextBox></td></tr>
<tr><td>Task start</td><td><uc1:renretroDateTime ID="qScheduleStart" runat="server" /></td></tr>
<tr><td>Task end</td><td><uc1:renretroDateTime ID="qScheduleEnd" runat="server" /></td></tr>
</table>
</asp:Panel>
<asp:UpdatePanel ID="pnl" runat="server">
<ContentTemplate>
<p><asp:Label ID="lblConfirm" runat="server"></asp:Label></p>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnOk_Click" />
<asp:Button ID="btnNo" runat="server" Text="No" OnClick="btnNo_Click" />
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="pnl"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
