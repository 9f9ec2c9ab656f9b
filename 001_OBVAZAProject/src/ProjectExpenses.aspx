<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProjectExpenses.aspx.cs" Inherits="OBVAZA.Project.ProjectExpenses" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Project Expenses</title><script type="text/javascript" src="Job.js"></script></head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="updatepanel1" runat="server">
<ContentTemplate>
<asp:Panel ID="pnlCost" runat="server">
<asp:GridView ID="gvExpenses" runat="server" AutoGenerateColumns="false" ShowFooter="true" OnRowCreated="gvTask_RowCreated" OnRowDeleting="gvTask_RowDeleting" OnRowDataBound="gvExpenses_RowDataBound">
<Columns>
<asp:TemplateField HeaderText="Resource"><ItemTemplate><asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Visible="false"></asp:LinkButton><%# Eval("Resource") %></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="Job" HeaderText="Job" />
<asp:BoundField DataField="JobDescription" HeaderText="Description" />
<asp:BoundField DataField="ExpenseId" HeaderText="Expense" />
<asp:BoundField DataField="Qty" HeaderText="Quantity" />
<asp:BoundField DataField="Cost" HeaderText="Cost" />
<asp:TemplateField HeaderText="Total"><ItemTemplate><asp:Label ID="lblTotal" runat="server" Text='<%# Eval("Total") %>'></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Notes"><ItemTemplate><%# Eval("link") %></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
</form>
</body>
</html>
