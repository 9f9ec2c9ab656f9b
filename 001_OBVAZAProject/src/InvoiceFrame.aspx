<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InvoiceFrame.aspx.cs" Inherits="OBVAZA.Project.InvoiceFrame" %>
<!DOCTYPE html>
<html>
<head>
    <title>Print Project Invoice</title>
</head>
<body style="margin:0">
    <div style="padding:4px"><input type="button" value="Print" onclick="window.frames['invoice'].focus(); window.frames['invoice'].print();" /></div>
    <%-- From an invoice form the id is passed; from the invoice grid there is none, so the invoices are chosen first. --%>
    <iframe id="invoice" name="invoice" style="width:100%;height:90%;border:0" src="<%= string.IsNullOrEmpty(invoiceId) ? "InvoiceSelect.aspx?orgname=" + HttpUtility.UrlEncode(orgname) : "CreateInvoice.aspx?orgname=" + HttpUtility.UrlEncode(orgname) + "&amp;id=" + HttpUtility.UrlEncode(invoiceId) %>"></iframe>
</body>
</html>
