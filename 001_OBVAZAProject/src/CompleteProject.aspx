<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CompleteProject.aspx.cs" Inherits="OBVAZA.Project.CompleteProject" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Close Project</title></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="updatePnlInfo" runat="server">
<ContentTemplate>
<asp:Panel ID="pnlClose" runat="server">
<p>Close the project? The project, its tasks, jobs, expenses, risks, dependencies, billings and progress reports become inactive.</p>
<asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" />
<input type="button" value="No" onclick="window.close();" />
<asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatePnlInfo"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
<asp:Panel ID="pnlTemplate" runat="server" Visible="false">
<p>Project summary</p>
<asp:TextBox ID="txtProjectSummary" runat="server" TextMode="MultiLine" Rows="8" Columns="70"></asp:TextBox><br />
<asp:Button ID="btnClose" runat="server" Text="Close Project" OnClick="btnClose_Click" />
<input type="button" value="Cancel" onclick="window.close();" />
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="updatePnlInfo"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
<asp:Panel ID="pnlComplete" runat="server" Visible="false">
<p>This project is already closed.</p>
<input type="button" value="Close" onclick="window.close();" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
