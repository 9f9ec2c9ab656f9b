<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BillTask.aspx.cs" Inherits="OBVAZA.Project.BillTask" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroHrsMins.ascx" TagName="renretroHrsMins" TagPrefix="uc1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Bill Task</title>
    <script type="text/javascript">
        function val(id) { var e = document.getElementById(id); return e ? parseFloat(e.value) || 0 : 0; }
        function show(id, on) { var e = document.getElementById(id); if (e) e.style.display = on ? '' : 'none'; }
        function setTotal(id, t) { var e = document.getElementById(id); if (e) e.innerHTML = t.toFixed(2); }
        // Type "1" is a quantity (txtQty), any other type is time (the qHours boxes).
        function BillType(ddlType, txtQty, qHours, lblTotal) {
            var qty = document.getElementById(ddlType).value == '1';
            show(txtQty, qty); show(qHours + '_txtHours', !qty); show(qHours + '_txtMins', !qty);
            if (lblTotal) setTotal(lblTotal, 0);
        }
        function CalculateBillable(ddlBill, ddlType, txtQty, qHours, txtPrice, lblTotal) {
            var qty = document.getElementById(ddlType).value == '1' ? val(txtQty) : val(qHours + '_txtHours') + val(qHours + '_txtMins') / 60;
            setTotal(lblTotal, document.getElementById(ddlBill).value == '1' ? Math.round(qty * 100) / 100 * val(txtPrice) : 0);
        }
        function CalculateJob(txtPrice, lblTotal, hours) {
            setTotal(lblTotal, Math.round(parseFloat(hours) * 100) / 100 * val(txtPrice));
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server" />
    <asp:UpdatePanel ID="updatePnlInfo" runat="server">
        <ContentTemplate>
            <asp:Panel ID="pnlBilling" runat="server">
                <h3>Completed jobs</h3>
                <asp:GridView ID="gvJob" runat="server" AutoGenerateColumns="false" OnRowCreated="gvJob_RowCreated" OnRowDataBound="gvJob_RowDataBound">
                    <Columns>
                        <asp:TemplateField HeaderText="Bill"><ItemTemplate><asp:CheckBox ID="chkBill" runat="server" /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Billable"><ItemTemplate><asp:DropDownList ID="ddlBill" runat="server"><asp:ListItem Value="1" Text="Billable" /><asp:ListItem Value="0" Text="Non Billable" /></asp:DropDownList></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Job"><ItemTemplate><asp:Label ID="lblJob" runat="server" Text='<%# Eval("Job") %>' /><asp:Label ID="lblJobId" runat="server" Visible="false" Text='<%# Eval("JobId") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Description"><ItemTemplate><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Text='<%# Eval("Description") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Hours"><ItemTemplate><asp:TextBox ID="txtQty" runat="server" ReadOnly="true" Columns="5" Text='<%# Eval("Hours") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblQtyHour" runat="server" Text='<%# Eval("QtyHour") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Price"><ItemTemplate><asp:TextBox ID="txtPrice" runat="server" Columns="8" Text='<%# Eval("Price") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Total"><ItemTemplate><asp:Label ID="lblTotal" runat="server" Text='<%# Eval("Total") %>' /></ItemTemplate></asp:TemplateField>
                    </Columns>
                    <EmptyDataTemplate>No completed jobs to bill.</EmptyDataTemplate>
                </asp:GridView>
                <h3>Expenses</h3>
                <asp:GridView ID="gvExpense" runat="server" AutoGenerateColumns="false" OnRowCreated="gvExpense_RowCreated">
                    <Columns>
                        <asp:TemplateField HeaderText="Bill"><ItemTemplate><asp:CheckBox ID="chkBill" runat="server" /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Billable"><ItemTemplate><asp:DropDownList ID="ddlBill" runat="server"><asp:ListItem Value="1" Text="Billable" /><asp:ListItem Value="0" Text="Non Billable" /></asp:DropDownList></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblExpenseType" runat="server" Text='<%# Eval("ExpenseType") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Expense"><ItemTemplate><asp:Label ID="lblName" runat="server" Text='<%# Eval("Name") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Description"><ItemTemplate><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Text='<%# Eval("Description") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:BoundField HeaderText="Qty" DataField="Qty" />
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblQtyHour" runat="server" Text='<%# Eval("QtyHour") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Price"><ItemTemplate><asp:Label ID="lblPrice" runat="server" Text='<%# Eval("Price") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Total"><ItemTemplate><asp:Label ID="lblTotal" runat="server" Text='<%# Eval("Total") %>' /><asp:Label ID="lblExpenseId" runat="server" Visible="false" Text='<%# Eval("ExpenseId") %>' /></ItemTemplate></asp:TemplateField>
                    </Columns>
                    <EmptyDataTemplate>No expenses to bill.</EmptyDataTemplate>
                </asp:GridView>
                <h3>Write in</h3>
                <asp:GridView ID="gvWriteIn" runat="server" AutoGenerateColumns="false" OnRowCreated="gvWriteIn_RowCreated" OnRowDataBound="gvWriteIn_RowDataBound">
                    <Columns>
                        <asp:TemplateField HeaderText="Billable"><ItemTemplate><asp:DropDownList ID="ddlBill" runat="server"><asp:ListItem Value="1" Text="Billable" /><asp:ListItem Value="0" Text="Non Billable" /></asp:DropDownList></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Type"><ItemTemplate><asp:DropDownList ID="ddlType" runat="server"><asp:ListItem Value="1" Text="Quantity" /><asp:ListItem Value="2" Text="Time" /></asp:DropDownList></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Qty / Time"><ItemTemplate><asp:TextBox ID="txtQty" runat="server" Columns="5" Text='<%# Eval("Qty") %>' /><uc1:renretroHrsMins ID="qHours" runat="server" /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Description"><ItemTemplate><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Text='<%# Eval("Description") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Price"><ItemTemplate><asp:TextBox ID="txtPrice" runat="server" Columns="8" Text='<%# Eval("Price") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Total"><ItemTemplate><asp:Label ID="lblTotal" runat="server" Text='<%# Eval("Total") %>' /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <p><asp:Button ID="btnBillJob" runat="server" Text="Bill" OnClick="btnBillJob_Click" /></p>
            </asp:Panel>
            <asp:Panel ID="pnlRebill" runat="server">
                <h3>Billed, not invoiced</h3>
                <asp:GridView ID="gvItems" runat="server" AutoGenerateColumns="false" OnRowCreated="gvItems_RowCreated">
                    <Columns>
                        <asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                        <asp:BoundField HeaderText="Bill" DataField="Bill" />
                        <asp:BoundField HeaderText="Name" DataField="Name" />
                        <asp:BoundField HeaderText="Description" DataField="Description" />
                        <asp:BoundField HeaderText="Qty" DataField="Qty" />
                        <asp:BoundField HeaderText="Price" DataField="Price" />
                        <asp:BoundField HeaderText="Total" DataField="Total" />
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblID" runat="server" Text='<%# Eval("ID") %>' /><asp:Label ID="lblJobId" runat="server" Text='<%# Eval("JobId") %>' /><asp:Label ID="lblExpenseId" runat="server" Text='<%# Eval("ExpenseId") %>' /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <p>
                    <asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
                    <ajaxToolkit:ConfirmButtonExtender ID="cbe" runat="server" TargetControlID="btnDelete" ConfirmText="Delete the selected billing lines?" />
                    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClientClick="window.close();return false;" />
                </p>
            </asp:Panel>
            <asp:Panel ID="pnlNoBill" runat="server" Visible="false">
                <p>The task cannot be billed until its project is in implementation.</p>
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatePnlInfo">
        <ProgressTemplate>Please wait...</ProgressTemplate>
    </asp:UpdateProgress>
    </form>
</body>
</html>
