<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ImplementProject.aspx.cs" Inherits="OBVAZA.Project.ImplementProject" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Implement Project</title></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="updatePnlInfo" runat="server">
<ContentTemplate>
<asp:Panel ID="pnlImplement" runat="server">
<p>Move the project into the Implementation stage? Its tasks become active and jobs can be assigned.</p>
<asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" />
<input type="button" value="No" onclick="window.close();" />
<ajaxToolkit:ConfirmButtonExtender ID="cbeYes" runat="server" TargetControlID="btnYes"></ajaxToolkit:ConfirmButtonExtender>
<asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatePnlInfo"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
<asp:Panel ID="pnlCancel" runat="server" Visible="false">
<p><asp:Label ID="lblDescription" runat="server"></asp:Label></p>
<input type="button" value="Close" onclick="window.close();" />
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="updatePnlInfo"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
