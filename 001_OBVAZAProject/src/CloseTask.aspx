<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CloseTask.aspx.cs" Inherits="OBVAZA.Project.CloseTask" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Close Task</title><script type="text/javascript" src="Job.js"></script></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="updatePnlInfo" runat="server">
<ContentTemplate>
<asp:Panel ID="pnDisplay" runat="server">
<input type="hidden" id="txtName" runat="server" />
<p>Summary of completed works</p>
<asp:TextBox ID="txtSummary" runat="server" TextMode="MultiLine" Rows="8" Width="600px"></asp:TextBox>
</asp:Panel>
<asp:Panel ID="pnlConfirm" runat="server">
<p><asp:Label ID="lblMessage" runat="server" ForeColor="Red"></asp:Label> <asp:Label ID="lblText" runat="server"></asp:Label></p>
<asp:Button ID="btnYes" runat="server" Text="Close Task" OnClick="btnYes_Click" />
<input type="button" value="Cancel" onclick="parent.window.close();" />
<ajaxToolkit:ConfirmButtonExtender ID="cbeBill" runat="server" TargetControlID="btnYes" Enabled="false"></ajaxToolkit:ConfirmButtonExtender>
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="updatePnlInfo"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
<asp:Panel ID="pnlNoTask" runat="server" Visible="false"><p>The project's opportunity is lost: its tasks cannot be closed.</p><input type="button" value="Close" onclick="parent.window.close();" /></asp:Panel>
<asp:Panel ID="pnlCompleted" runat="server" Visible="false"><p>This task is already closed.</p><input type="button" value="Close" onclick="parent.window.close();" /></asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
