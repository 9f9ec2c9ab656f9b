<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Billings.aspx.cs" Inherits="OBVAZA.Project.Billings" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroHrsMins.ascx" TagName="renretroHrsMins" TagPrefix="uc1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Invoice Customers</title>
    <script type="text/javascript">
        function val(id) { var e = document.getElementById(id); return e ? parseFloat(e.value) || 0 : 0; }
        // Mode 1 is time (hours and minutes boxes, priced by the hour), mode 2 a quantity.
        function CalculateTotal(mode, hrsId, minsId, qtyId, priceId, totalId) {
            var qty = mode == '1' ? val(hrsId) + val(minsId) / 60 : val(qtyId);
            document.getElementById(totalId).innerHTML = (Math.round(qty * val(priceId) * 100) / 100).toFixed(2);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
    <ajaxToolkit:ToolkitScriptManager ID="ScriptManager1" runat="server" />
    <asp:UpdatePanel ID="updatePnlInfo" runat="server">
        <ContentTemplate>
            <asp:Panel ID="pnlBilling" runat="server">
                <asp:GridView ID="gvItems" runat="server" AutoGenerateColumns="false" OnRowCreated="gvItems_RowCreated" OnRowDataBound="gvItems_RowDataBound">
                    <Columns>
                        <asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbSelect" runat="server" /></ItemTemplate></asp:TemplateField>
                        <asp:BoundField HeaderText="Bill" DataField="Bill" />
                        <asp:BoundField HeaderText="Name" DataField="Name" />
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblType" runat="server" Text='<%# Eval("Type") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Description"><ItemTemplate><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Text='<%# Eval("Description") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Qty / Time"><ItemTemplate><asp:Label ID="lblQty" runat="server" Visible="false" Text='<%# Eval("Qty") %>' /><asp:TextBox ID="txtQty" runat="server" Columns="5" /><uc1:renretroHrsMins ID="qHours" runat="server" /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblQtyHour" runat="server" Text='<%# Eval("QtyHour") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblNonBill" runat="server" Text='<%# Eval("NonBill") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Price"><ItemTemplate><asp:TextBox ID="txtPrice" runat="server" Columns="8" Text='<%# Eval("Price") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField HeaderText="Total"><ItemTemplate><asp:Label ID="lblTotal" runat="server" Text='<%# Eval("Total") %>' /></ItemTemplate></asp:TemplateField>
                        <asp:TemplateField Visible="false"><ItemTemplate><asp:Label ID="lblID" runat="server" Text='<%# Eval("ID") %>' /><asp:Label ID="lblJobId" runat="server" Text='<%# Eval("JobId") %>' /><asp:Label ID="lblExpenseId" runat="server" Text='<%# Eval("ExpenseId") %>' /></ItemTemplate></asp:TemplateField>
                    </Columns>
                </asp:GridView>
                <p>
                    <asp:Button ID="btnPreview" runat="server" Text="Preview" OnClick="btnPreview_Click" />
                    <asp:Button ID="btnInvoice" runat="server" Text="Invoice" OnClick="btnInvoice_Click" />
                </p>
            </asp:Panel>
            <asp:Panel ID="pnlNoBill" runat="server" Visible="false">
                <p>The project cannot be invoiced until it is in implementation.</p>
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
    <asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatePnlInfo">
        <ProgressTemplate>Please wait...</ProgressTemplate>
    </asp:UpdateProgress>
    </form>
</body>
</html>
