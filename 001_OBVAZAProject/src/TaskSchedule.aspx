<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TaskSchedule.aspx.cs" Inherits="OBVAZA.Project.TaskSchedule" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroDateTime.ascx" TagName="renretroDateTime" TagPrefix="uc1" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Job Assignment</title><script type="text/javascript" src="Job.js"></script></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:Panel ID="pnlUser" runat="server">
<asp:UpdatePanel ID="UpdatePanel1" runat="server" OnLoad="UpdatePanel1_Load">
<ContentTemplate>
<input type="hidden" id="txtProjectName" runat="server" />
<table>
<tr><td>Task</td><td><asp:TextBox ID="txtName" runat="server" ReadOnly="true" Width="300px"></asp:TextBox></td></tr>
<tr><td>Scope of work</td><td><asp:TextBox ID="txtScopeofWork" runat="server" ReadOnly="true" TextMode="MultiLine" Rows="3" Width="300px"></asp:TextBox></td></tr>
<tr><td>Task start</td><td><uc1:renretroDateTime ID="qScheduleStart" runat="server" /></td></tr>
<tr><td>Task end</td><td><uc1:renretroDateTime ID="qScheduleEnd" runat="server" /></td></tr>
<tr><td>Resource</td><td><asp:DropDownList ID="ddlResource" runat="server" onchange="ResourcePanel();"><asp:ListItem Value="user" Text="User"></asp:ListItem><asp:ListItem Value="equipment" Text="User and equipment"></asp:ListItem><asp:ListItem Value="contact" Text="User and contact"></asp:ListItem></asp:DropDownList></td></tr>
</table>
<asp:Panel ID="pnlUserSelect" runat="server"><asp:Label ID="lblUser" runat="server" Text="User "></asp:Label><input type="text" id="txtUser" runat="server" readonly="readonly" onclick="openLookup('txtUserCode', 'txtUser1', 'txtUser', 'txtUser2');" />
<img id="Img3" runat="server" alt="Look up" src="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" width="16" height="16" onclick="openLookup('txtUserCode', 'txtUser1', 'txtUser', 'txtUser2');" />
<input type="image" id="imgUserCal" runat="server" alt="Look up" src="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" width="16" height="16" onclick="return openLookup('txtUserCode', 'txtUser1', 'txtUser', 'txtUser2');" /></asp:Panel>
<asp:Panel ID="pnlEquipmentSelect" runat="server">Equipment <input type="text" id="txtEquipment" runat="server" readonly="readonly" onclick="openLookup('txtEquipmentCode', 'txtEquipment1', 'txtEquipment', 'txtEquipment2');" />
<img id="Img4" runat="server" alt="Look up" src="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" width="16" height="16" onclick="openLookup('txtEquipmentCode', 'txtEquipment1', 'txtEquipment', 'txtEquipment2');" />
<input type="image" id="IMAGE2" runat="server" alt="Look up" src="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" width="16" height="16" onclick="return openLookup('txtEquipmentCode', 'txtEquipment1', 'txtEquipment', 'txtEquipment2');" /></asp:Panel>
<asp:Panel ID="pnlContactSelect" runat="server">Contact <input type="text" id="txtContact" runat="server" readonly="readonly" onclick="openLookup('txtContactCode', 'txtContact1', 'txtContact', 'txtContact2');" />
<img id="Img1" runat="server" alt="Look up" src="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" width="16" height="16" onclick="openLookup('txtContactCode', 'txtContact1', 'txtContact', 'txtContact2');" /></asp:Panel>
<input type="hidden" id="txtUser1" runat="server" /><input type="hidden" id="txtUser2" runat="server" /><input type="hidden" id="txtUserCode" runat="server" /><input type="hidden" id="txtOrgname" runat="server" />
<input type="hidden" id="txtEquipment1" runat="server" /><input type="hidden" id="txtEquipment2" runat="server" /><input type="hidden" id="txtEquipmentCode" runat="server" />
<input type="hidden" id="txtContact1" runat="server" /><input type="hidden" id="txtContact2" runat="server" /><input type="hidden" id="txtContactCode" runat="server" />
</ContentTemplate>
</asp:UpdatePanel>
</asp:Panel>
<asp:UpdatePanel ID="updatePnlInfo" runat="server">
<ContentTemplate>
<asp:Panel ID="pnDisplay" runat="server">
<asp:UpdatePanel ID="UpdatePanel8" runat="server">
<ContentTemplate>
<asp:GridView ID="gvTask" runat="server" AutoGenerateColumns="false" ShowFooter="true" OnRowCreated="gvTask_RowCreated" OnRowDeleting="gvTask_RowDeleting">
<Columns>
<asp:TemplateField>
<ItemTemplate><asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false"></asp:LinkButton></ItemTemplate>
<FooterTemplate><asp:Button ID="ButtonAdd" runat="server" Text="Add Row" OnClick="ButtonAdd_Click" /></FooterTemplate>
</asp:TemplateField>
<asp:TemplateField HeaderText="Activity"><ItemTemplate><asp:TextBox ID="txtActivity" runat="server" Text='<%# Eval("Activity") %>' Width="200px"></asp:TextBox><asp:TextBox ID="txtDuration" runat="server" Text='<%# Eval("Duration") %>' Visible="false"></asp:TextBox>
<asp:Label ID="lblSAId" runat="server" Text='<%# Eval("SAId") %>' Visible="false"></asp:Label><asp:Label ID="lblProjectJobId" runat="server" Text='<%# Eval("ProjectJobId") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Start"><ItemTemplate><uc1:renretroDateTime ID="renretroStartDate" runat="server" /><asp:Label ID="lblDate" runat="server" Text='<%# Eval("StartDate") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="End"><ItemTemplate><uc1:renretroDateTime ID="renretroEndDate" runat="server" /><asp:Label ID="lblEndDate" runat="server" Text='<%# Eval("EndDate") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Button ID="btnAdd" runat="server" Text="Add Activity" OnClick="btnAdd_Click" />
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" OnClientClick="parent.window.close(); return false;" />
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="UpdatePanel8"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
<asp:Label ID="lblMessage" runat="server"></asp:Label>
<asp:Panel ID="pnlNoAdd" runat="server" Visible="false"><p>Jobs can be assigned once the project is in implementation.</p><input type="button" value="Close" onclick="parent.window.close();" /></asp:Panel>
<asp:Panel ID="pnlCompleted" runat="server" Visible="false"><p>This task is closed.</p><input type="button" value="Close" onclick="parent.window.close();" /></asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
