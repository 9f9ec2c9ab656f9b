<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RescheduleProject.aspx.cs" Inherits="OBVAZA.Project.RescheduleProject" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroDateTime.ascx" TagName="renretroDateTime" TagPrefix="uc1" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Reschedule Project</title></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="updatePnlInfo" runat="server">
<ContentTemplate>
<asp:Panel ID="pnDisplay" runat="server">
<table>
<tr><td>Project start date</td><td><uc1:renretroDateTime ID="renretroProjectDate" runat="server" DateOnly="true" /></td></tr>
<tr><td>Working days per week</td><td><asp:TextBox ID="txtDays" runat="server" Width="40px"></asp:TextBox></td></tr>
<tr><td>Observe business closures</td><td><asp:CheckBox ID="chkObserve" runat="server" /></td></tr>
</table>
<asp:UpdatePanel ID="UpdatePanel8" runat="server">
<ContentTemplate>
<asp:Label ID="lblMessage" runat="server"></asp:Label>
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
<input type="button" value="Cancel" onclick="window.close();" />
<ajaxToolkit:ConfirmButtonExtender ID="cbeSave" runat="server" TargetControlID="btnSave" ConfirmText="Reschedule the project and all its tasks?"></ajaxToolkit:ConfirmButtonExtender>
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="UpdatePanel8"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</ContentTemplate>
</asp:UpdatePanel>
</asp:Panel>
<asp:Panel ID="pnlNoReschedule" runat="server" Visible="false">
<p>Only a project in the New stage can be rescheduled.</p>
<input type="button" value="Close" onclick="window.close();" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
