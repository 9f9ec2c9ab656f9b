<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GanttChart.aspx.cs" Inherits="OBVAZA.Project.GanttChart" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Gantt Chart</title></head>
<body>
<form id="form1" runat="server">
<input type="hidden" id="txtXml" runat="server" />
<input type="hidden" id="txtWidth" runat="server" />
<input type="hidden" id="txtHeight" runat="server" />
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
