<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Chart.aspx.cs" Inherits="OBVAZA.Project.Chart" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Project Chart</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="txtXml" runat="server" />
<input type="hidden" id="txtWidth" runat="server" />
<input type="hidden" id="txtHeight" runat="server" />
<asp:HyperLink ID="refresh" runat="server" Text="Refresh"></asp:HyperLink>
<asp:HyperLink ID="openGantt" runat="server" Text="Open Gantt chart" Target="_blank"></asp:HyperLink>
<asp:Panel ID="pnlNoDisplay" runat="server" Visible="false"><p>There are no tasks to display for this project.</p></asp:Panel>
<div id="chartdiv"></div>
<script type="text/javascript">
// FusionCharts is not shipped: the chart is drawn only when its script is present on the page.
if (typeof FusionCharts != 'undefined' && document.getElementById('txtXml').value != '') {
    var chart = new FusionCharts('Gantt.swf', 'ganttChart', document.getElementById('txtWidth').value, document.getElementById('txtHeight').value, '0', '0');
    chart.setDataXML(document.getElementById('txtXml').value);
    chart.render('chartdiv');
}
</script>
</form>
</body>
</html>
