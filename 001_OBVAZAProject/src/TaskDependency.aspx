<%@ Page Language="C#" MasterPageFile="~/Job.Master" AutoEventWireup="true" CodeBehind="TaskDependency.aspx.cs" Inherits="OBVAZA.Project.TaskDependency" Title="Task Dependency" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroDateTime.ascx" TagName="renretroDateTime" TagPrefix="uc1" %>
<asp:Content ID="MainContentPart" ContentPlaceHolderID="MainContent" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="updatePnlInfo" runat="server">
<ContentTemplate>
<asp:Panel ID="pnDisplay" runat="server">
<table>
<tr><td>Task</td><td><asp:TextBox ID="txtName" runat="server" Width="300px"></asp:TextBox></td></tr>
<tr><td>Duration (days)</td><td><asp:TextBox ID="txtDuration" runat="server" Width="60px"></asp:TextBox></td></tr>
</table>
<asp:UpdatePanel ID="UpdatePanel8" runat="server">
<ContentTemplate>
<asp:GridView ID="gvTask" runat="server" AutoGenerateColumns="false" ShowFooter="true" OnRowCreated="gvTask_RowCreated" OnRowDeleting="gvTask_RowDeleting" OnRowDataBound="gvTask_RowDataBound">
<Columns>
<asp:TemplateField>
<ItemTemplate><asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false"></asp:LinkButton></ItemTemplate>
<FooterTemplate><asp:Button ID="ButtonAdd" runat="server" Text="Add Row" OnClick="ButtonAdd_Click" /></FooterTemplate>
</asp:TemplateField>
<asp:TemplateField HeaderText="Depends on"><ItemTemplate><asp:DropDownList ID="ddlTask" runat="server"></asp:DropDownList><asp:Label ID="lblTaskId" runat="server" Text='<%# Eval("TaskId") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Type"><ItemTemplate><asp:DropDownList ID="ddlType" runat="server"></asp:DropDownList><asp:Label ID="lblTypeId" runat="server" Text='<%# Eval("TypeId") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Lag (days)"><ItemTemplate><asp:TextBox ID="txtLag" runat="server" Text='<%# Eval("Lag") %>' Width="40px"></asp:TextBox></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Date"><ItemTemplate><uc1:renretroDateTime ID="renretroDate" runat="server" /><asp:Label ID="lblDate" runat="server" Text='<%# Eval("Date") %>' Visible="false"></asp:Label><asp:Label ID="lblId" runat="server" Text='<%# Eval("Id") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<script type="text/javascript">
// Each row's date shows only for the type that takes one.
(function () { var s = document.querySelectorAll('select[id$="_ddlType"]'); for (var i = 0; i < s.length; i++) if (s[i].onchange) s[i].onchange(); })();
</script>
<asp:Panel ID="pnlDepButtons" runat="server">
<asp:Button ID="btnAdd" runat="server" Text="Add Dependency" OnClick="btnAdd_Click" />
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
<asp:Button ID="btnDelete" runat="server" Text="Delete" Visible="false" />
<input type="button" value="Cancel" onclick="parent.window.close();" />
</asp:Panel>
<asp:Panel ID="pnlCloseButton" runat="server" Visible="false">
<p>Dependencies can be changed only while the project is in the New stage.</p>
<asp:Button ID="btnCancel" runat="server" Text="Close" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="UpdatePanel8"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Panel>
<asp:Panel ID="pnlCompleted" runat="server" Visible="false"><p>This task is closed.</p><input type="button" value="Close" onclick="parent.window.close();" /></asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</asp:Content>
