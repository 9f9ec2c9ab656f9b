<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="renretroDateTime.ascx.cs" Inherits="OBVAZA.Project.renretroDateTime" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:TextBox ID="txtDate" runat="server" Width="80px"></asp:TextBox><asp:ImageButton ID="imgDate" runat="server" AlternateText="..." ImageUrl="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" Width="16px" Height="16px" CausesValidation="false" />
<asp:TextBox ID="txtTime" runat="server" Width="65px"></asp:TextBox>
<ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender3" runat="server" TargetControlID="txtTime" Mask="99:99" MaskType="Time" AcceptAMPM="true"></ajaxToolkit:MaskedEditExtender>
<ajaxToolkit:MaskedEditValidator ID="MaskedEditValidator3" runat="server" ControlExtender="MaskedEditExtender3" ControlToValidate="txtTime" IsValidEmpty="true" Display="Dynamic"></ajaxToolkit:MaskedEditValidator>
<ajaxToolkit:CalendarExtender ID="CalendarExtender1" runat="server" TargetControlID="txtDate" PopupButtonID="imgDate"></ajaxToolkit:CalendarExtender>
