<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="InvoiceSelect.aspx.cs" Inherits="OBVAZA.Project.InvoiceSelect" %>
<!DOCTYPE html>
<html>
<head>
    <title>Select Invoices</title>
    <script type="text/javascript">
        // Takes the invoices selected in the CRM grid that opened the window, when there is one.
        function selectedInvoices() {
            try {
                var rows = top.opener.document.getElementById('crmGrid').InnerGrid.SelectedRecords, ids = [];
                for (var i = 0; i < rows.length; i++) ids.push(rows[i][0]);
                return ids.join(',');
            } catch (e) { return ''; }
        }
        window.onload = function () {
            var f = document.getElementById('frmSelect'), ids = selectedInvoices();
            if (ids != '') { f.txtValues.value = ids; f.submit(); }
        };
    </script>
</head>
<body>
    <form id="frmSelect" method="post" action="CreateInvoice.aspx?orgname=<%= HttpUtility.UrlEncode(orgname) %>">
        <p>Invoice ids (comma separated):</p>
        <textarea id="txtValues" name="txtValues" rows="4" cols="80"></textarea>
        <p><input type="submit" value="Show invoices" /></p>
    </form>
</body>
</html>
