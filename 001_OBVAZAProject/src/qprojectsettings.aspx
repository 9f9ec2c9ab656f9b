<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="qprojectsettings.aspx.cs" Inherits="OBVAZA.Project.qprojectsettings" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head runat="server">
<title>Q-Settings</title>
</head>
<body>
<form id="form1" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="ToolkitScriptManager1" runat="server"></ajaxToolkit:ToolkitScriptManager>
<asp:UpdatePanel ID="UpdatePanel2" runat="server">
<ContentTemplate>
<asp:ImageButton ID="imgbtnSave" runat="server" ImageUrl="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" AlternateText="" OnClick="imgbtnSave_Click" />
<asp:LinkButton ID="lnkbtnSave" runat="server" Text="Save" OnClick="lnkbtnSave_Click"></asp:LinkButton>
<asp:ImageButton ID="imgbtnQProject" runat="server" ImageUrl="data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7" AlternateText="" OnClick="imgbtnQProject_Click" />
<asp:LinkButton ID="lnkbtnQProject" runat="server" Text="RENRETRO Settings" OnClick="lnkbtnQProject_Click"></asp:LinkButton>
<asp:HyperLink ID="HyperLink1" runat="server" Text="Q-Project Settings"></asp:HyperLink>
<asp:HyperLink ID="HyperLink2" runat="server" Text="Close" NavigateUrl="javascript:window.close();"></asp:HyperLink>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<ajaxToolkit:TabContainer ID="TabContainer1" runat="server">
<ajaxToolkit:TabPanel ID="TabPanel1" runat="server" HeaderText="Company">
<ContentTemplate>
<table>
<tr><td>Business name</td><td><asp:TextBox ID="txtBusinessName" runat="server" MaxLength="100"></asp:TextBox></td></tr>
<tr><td>Registration number label</td><td><asp:TextBox ID="txtRegistrationNoLabel" runat="server" MaxLength="100"></asp:TextBox>
 <asp:Label ID="Label5" runat="server" Text="The label printed before the registration number, e.g. ABN."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="PopupControlExtender4" runat="server" TargetControlID="txtRegistrationNoLabel" PopupControlID="Label5"></ajaxToolkit:PopupControlExtender></td></tr>
<tr><td>Street</td><td><asp:TextBox ID="txtAddressStreet" runat="server" MaxLength="100"></asp:TextBox></td></tr>
<tr><td>City</td><td><asp:TextBox ID="txtAddressCity" runat="server" MaxLength="100"></asp:TextBox></td></tr>
<tr><td>State</td><td><asp:TextBox ID="txtAddressState" runat="server" MaxLength="100"></asp:TextBox></td></tr>
<tr><td>Postcode</td><td><asp:TextBox ID="txtAddressPostcode" runat="server" MaxLength="20"></asp:TextBox></td></tr>
<tr><td>Country</td><td><asp:TextBox ID="txtAddressCountry" runat="server" MaxLength="100"></asp:TextBox></td></tr>
<tr><td>Registration number</td><td><asp:TextBox ID="txtRegistrationNo" runat="server" MaxLength="100"></asp:TextBox>
 <asp:Label ID="Label4" runat="server" Text="The company registration number printed on invoices."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="PopupControlExtender3" runat="server" TargetControlID="txtRegistrationNo" PopupControlID="Label4"></ajaxToolkit:PopupControlExtender></td></tr>
<tr><td>Telephone</td><td><asp:TextBox ID="txtTelephone" runat="server" MaxLength="50"></asp:TextBox></td></tr>
<tr><td>Fax</td><td><asp:TextBox ID="txtFax" runat="server" MaxLength="50"></asp:TextBox></td></tr>
<tr><td>Logo URL</td><td><asp:TextBox ID="txtLogoUrl" runat="server" MaxLength="300"></asp:TextBox>
 <asp:Label ID="Label1" runat="server" Text="The address of the logo image printed on invoices."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="divLogoHelp_PopupControlExtender" runat="server" TargetControlID="txtLogoUrl" PopupControlID="Label1"></ajaxToolkit:PopupControlExtender>
 <asp:LinkButton ID="lnkLogoPreview" runat="server" Text="Preview" OnClick="lnkLogoPreview_Click"></asp:LinkButton><br />
 <asp:Image ID="imgLogoPreview" runat="server" Visible="false" /></td></tr>
<tr><td>Tax label</td><td><asp:TextBox ID="txtTaxlabel" runat="server" MaxLength="50"></asp:TextBox>
 <asp:Label ID="Label7" runat="server" Text="The name of the tax printed on invoices, e.g. GST."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="PopupControlExtender5" runat="server" TargetControlID="txtTaxlabel" PopupControlID="Label7"></ajaxToolkit:PopupControlExtender></td></tr>
<tr><td>Use the customer's tax rate</td><td><asp:RadioButtonList ID="rbolUseTaxRateFromAccCont" runat="server" RepeatDirection="Horizontal">
 <asp:ListItem Value="Yes">Yes</asp:ListItem><asp:ListItem Value="No" Selected="True">No</asp:ListItem></asp:RadioButtonList>
 <asp:Label ID="Label8" runat="server" Text="Yes takes the tax rate from the account or contact of the invoice."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="PopupControlExtender6" runat="server" TargetControlID="rbolUseTaxRateFromAccCont" PopupControlID="Label8"></ajaxToolkit:PopupControlExtender></td></tr>
<tr><td>Tax rate (%)</td><td><asp:TextBox ID="txtTaxRate" runat="server" MaxLength="10"></asp:TextBox>
 <asp:Label ID="Label9" runat="server" Text="The default tax rate in percent."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="PopupControlExtender7" runat="server" TargetControlID="txtTaxRate" PopupControlID="Label9"></ajaxToolkit:PopupControlExtender>
 <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender1" runat="server" TargetControlID="txtTaxRate" FilterType="Custom, Numbers" ValidChars="."></ajaxToolkit:FilteredTextBoxExtender></td></tr>
</table>
</ContentTemplate>
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="TabPanel3" runat="server" HeaderText="Invoice">
<ContentTemplate>
<table>
<tr><td>Invoice template</td><td><asp:DropDownList ID="drpTemplateCRMinvoice" runat="server"></asp:DropDownList></td></tr>
<tr><td>Invoice message</td><td><asp:TextBox ID="txtInvoiceMessage" runat="server" TextMode="MultiLine" Rows="4" Columns="50"></asp:TextBox></td></tr>
<tr><td>Banking details</td><td><asp:TextBox ID="txtBankingDetails" runat="server" TextMode="MultiLine" Rows="4" Columns="50"></asp:TextBox></td></tr>
</table>
</ContentTemplate>
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="TabPanel4" runat="server" HeaderText="Numbering">
<ContentTemplate>
<table>
<tr><th></th><th>Prefix</th><th>Current number</th></tr>
<tr><td>Project</td><td><asp:TextBox ID="txtPrefixPRJ" runat="server" MaxLength="10"></asp:TextBox></td><td><asp:TextBox ID="txtCurrentNumberPRJ" runat="server" MaxLength="9"></asp:TextBox>
 <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender3" runat="server" TargetControlID="txtCurrentNumberPRJ" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender></td></tr>
<tr><td>Task</td><td><asp:TextBox ID="txtPrefixTSK" runat="server" MaxLength="10"></asp:TextBox></td><td><asp:TextBox ID="txtCurrentNumberTSK" runat="server" MaxLength="9"></asp:TextBox>
 <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender4" runat="server" TargetControlID="txtCurrentNumberTSK" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender></td></tr>
<tr><td>Risk</td><td><asp:TextBox ID="txtPrefixRSK" runat="server" MaxLength="10"></asp:TextBox></td><td><asp:TextBox ID="txtCurrentNumberRSK" runat="server" MaxLength="9"></asp:TextBox>
 <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender5" runat="server" TargetControlID="txtCurrentNumberRSK" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender></td></tr>
<tr><td>Job</td><td><asp:TextBox ID="txtPrefixPJB" runat="server" MaxLength="10"></asp:TextBox></td><td><asp:TextBox ID="txtCurrentNumberPJB" runat="server" MaxLength="9"></asp:TextBox>
 <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender6" runat="server" TargetControlID="txtCurrentNumberPJB" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender></td></tr>
<tr><td>Invoice</td><td><asp:TextBox ID="txtPrefixINV" runat="server" MaxLength="10"></asp:TextBox></td><td><asp:TextBox ID="txtCurrentNumberINV" runat="server" MaxLength="9"></asp:TextBox>
 <ajaxToolkit:FilteredTextBoxExtender ID="FilteredTextBoxExtender8" runat="server" TargetControlID="txtCurrentNumberINV" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender></td></tr>
</table>
</ContentTemplate>
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="TabPanel9" runat="server" HeaderText="Accounting">
<ContentTemplate>
Accounting package
<asp:DropDownList ID="drpAccountingType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpAccountingType_SelectedIndexChanged">
 <asp:ListItem Value="0">None</asp:ListItem>
 <asp:ListItem Value="1">QuickBooks</asp:ListItem>
 <asp:ListItem Value="2">MYOB (AU)</asp:ListItem>
</asp:DropDownList>
<table id="tblMYOBAU" runat="server">
<tr id="Tr1" runat="server"><td id="Td1" runat="server">MYOB DSN</td><td id="Td2" runat="server"><asp:TextBox ID="txtMYOBDSN" runat="server"></asp:TextBox></td></tr>
<tr id="Tr2" runat="server"><td id="Td3" runat="server">Default product</td><td id="Td4" runat="server"><asp:TextBox ID="txtMYOBDefaultProduct" runat="server"></asp:TextBox></td></tr>
<tr id="Tr3" runat="server"><td id="Td5" runat="server">Unit group</td><td id="Td6" runat="server"><asp:DropDownList ID="dtpUnitGroup" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dtpUnitGroup_SelectedIndexChanged"></asp:DropDownList></td></tr>
<tr id="Tr4" runat="server"><td id="Td7" runat="server">Default unit</td><td id="Td8" runat="server"><asp:DropDownList ID="drpDefaultUnit" runat="server"></asp:DropDownList></td></tr>
<tr id="Tr5" runat="server"><td id="Td9" runat="server">Product decimal places</td><td id="Td10" runat="server"><asp:TextBox ID="TextBox1" runat="server" Width="40px">2</asp:TextBox>
 <ajaxToolkit:NumericUpDownExtender ID="TextBox1_NumericUpDownExtender" runat="server" TargetControlID="TextBox1" Minimum="0" Maximum="4"></ajaxToolkit:NumericUpDownExtender></td></tr>
</table>
<table id="tblQB2" runat="server">
<tr id="Tr6" runat="server"><td id="Td11" runat="server">QuickBooks
<table id="tblQB" runat="server">
<tr id="Tr7" runat="server"><td id="Td12" runat="server">QuickBooks connection</td><td id="Td13" runat="server"></td></tr>
<tr id="Tr8" runat="server"><td id="Td14" runat="server">Company file</td><td id="Td15" runat="server"><asp:TextBox ID="txtCompanyFile" runat="server"></asp:TextBox></td></tr>
<tr id="Tr9" runat="server"><td id="Td16" runat="server">URL</td><td id="Td17" runat="server"><asp:TextBox ID="txtURL" runat="server"></asp:TextBox></td></tr>
<tr id="Tr10" runat="server"><td id="Td18" runat="server">Port</td><td id="Td19" runat="server"><asp:TextBox ID="nudPort" runat="server" Width="60px"></asp:TextBox>
 <ajaxToolkit:NumericUpDownExtender ID="nudPort_NumericUpDownExtender" runat="server" TargetControlID="nudPort" Minimum="1" Maximum="65535"></ajaxToolkit:NumericUpDownExtender></td></tr>
<tr id="Tr11" runat="server"><td id="Td20" runat="server">Password</td><td id="Td21" runat="server"><asp:CheckBox ID="chkPassword" runat="server" AutoPostBack="true" OnCheckedChanged="chkPassword_CheckedChanged" /></td></tr>
<tr id="Tr12" runat="server"><td id="Td22" runat="server">User name</td><td id="Td23" runat="server"><asp:TextBox ID="txtUsername" runat="server"></asp:TextBox></td></tr>
<tr id="Tr13" runat="server"><td id="Td24" runat="server">Password</td><td id="Td25" runat="server"><asp:TextBox ID="txtPassword" runat="server" TextMode="Password"></asp:TextBox></td></tr>
<tr id="Tr14" runat="server"><td id="Td26" runat="server"></td><td id="Td27" runat="server"><asp:Label ID="lblQBServiceItem" runat="server" Text="Service item"></asp:Label></td></tr>
<tr id="Tr15" runat="server"><td id="Td28" runat="server"></td><td id="Td29" runat="server"><asp:DropDownList ID="drpQBServiceItem" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drpQBServiceItem_SelectedIndexChanged"><asp:ListItem Value="">(none)</asp:ListItem></asp:DropDownList></td></tr>
<tr id="Tr16" runat="server"><td id="Td30" runat="server"></td><td id="Td31" runat="server"><asp:Button ID="btnTest" runat="server" Text="Test" OnClick="btnTest_Click" /></td></tr>
<tr id="Tr17" runat="server"><td id="Td32" runat="server"></td><td id="Td33" runat="server"></td></tr>
</table>
</td></tr>
</table>
<asp:Panel ID="pnlMessage" runat="server" style="border:1px solid #999; background:#fff; padding:8px;">
<asp:Label ID="lblMessage" runat="server"></asp:Label><br />
<asp:Button ID="btnMessageOK" runat="server" Text="OK" OnClick="btnMessageOK_Click" />
</asp:Panel>
<asp:Button ID="Button1" runat="server" style="display:none;" />
<ajaxToolkit:ModalPopupExtender ID="pnlMessage_ModalPopupExtender" runat="server" TargetControlID="Button1" PopupControlID="pnlMessage"></ajaxToolkit:ModalPopupExtender>
</ContentTemplate>
</ajaxToolkit:TabPanel>
<ajaxToolkit:TabPanel ID="TabLicense" runat="server" HeaderText="Licence">
<ContentTemplate>
<table>
<tr><td>Licence key</td><td><asp:TextBox ID="txtKey" runat="server" TextMode="MultiLine" Rows="4" Columns="50" ReadOnly="true" BackColor="#EAF3FF"></asp:TextBox>
 <asp:Label ID="Label2" runat="server" Text="Click Edit Key, paste the licence key from your supplier and save."></asp:Label>
 <ajaxToolkit:PopupControlExtender ID="PopupControlExtender1" runat="server" TargetControlID="txtKey" PopupControlID="Label2"></ajaxToolkit:PopupControlExtender>
 <asp:Button ID="btnEditKey" runat="server" Text="Edit Key" OnClick="btnEditKey_Click" /></td></tr>
<tr><td>Do not show the licence message</td><td><asp:CheckBox ID="chkLicense" runat="server" /></td></tr>
<tr><td>Licensed users</td><td><asp:TextBox ID="txtLicense" runat="server" ReadOnly="true" Columns="50"></asp:TextBox></td></tr>
<tr><td>Licence start</td><td><asp:TextBox ID="txtLicenseStart" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
<tr><td>Current users</td><td><asp:TextBox ID="txtLicenseUsers" runat="server" ReadOnly="true" Columns="50"></asp:TextBox></td></tr>
<tr><td>Licence status</td><td><asp:TextBox ID="txtLicenseEnd" runat="server" ReadOnly="true"></asp:TextBox></td></tr>
</table>
</ContentTemplate>
</ajaxToolkit:TabPanel>
</ajaxToolkit:TabContainer>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="updateProgress1" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
<asp:UpdateProgress ID="updateProgress2" runat="server"><ProgressTemplate>Saving...</ProgressTemplate></asp:UpdateProgress>
</form>
</body>
</html>
