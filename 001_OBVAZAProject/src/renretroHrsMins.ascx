<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="renretroHrsMins.ascx.cs" Inherits="OBVAZA.Project.renretroHrsMins" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<script type="text/javascript">
// Carries minutes of sixty and more into the hours of the control with this client id prefix, as txtMins_TextChanged does.
function processHrsMins(p) {
    var h = document.getElementById(p + '_txtHours'), m = document.getElementById(p + '_txtMins');
    var mins = parseInt(m.value, 10), hrs = parseInt(h.value, 10) || 0;
    if (isNaN(mins)) return;
    hrs += Math.floor(mins / 60); mins %= 60;
    h.value = (hrs < 10 ? '0' : '') + hrs; m.value = (mins < 10 ? '0' : '') + mins;
}
</script>
<asp:TextBox ID="txtHours" runat="server" Width="30px"></asp:TextBox>:<asp:TextBox ID="txtMins" runat="server" Width="30px" OnTextChanged="txtMins_TextChanged"></asp:TextBox>
<ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtendertxtHours" runat="server" TargetControlID="txtHours" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender>
<ajaxToolkit:TextBoxWatermarkExtender ID="TextBoxWatermarkExtendertxtHours" runat="server" TargetControlID="txtHours" WatermarkText="hh"></ajaxToolkit:TextBoxWatermarkExtender>
<ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtendertxtMins" runat="server" TargetControlID="txtMins" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender>
<ajaxToolkit:TextBoxWatermarkExtender ID="TextBoxWatermarkExtendertxtMins" runat="server" TargetControlID="txtMins" WatermarkText="mm"></ajaxToolkit:TextBoxWatermarkExtender>
