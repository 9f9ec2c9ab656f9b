<%@ Page Language="C#" MasterPageFile="~/Job.Master" AutoEventWireup="true" CodeBehind="ProjectJob.aspx.cs" Inherits="OBVAZA.Project.ProjectJob" Title="Project Job" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="renretroDateTime.ascx" TagName="renretroDateTime" TagPrefix="uc1" %>
<%@ Register Src="renretroHrsMins.ascx" TagName="renretroHrsMins" TagPrefix="uc1" %>
<asp:Content ID="MainContentPart" ContentPlaceHolderID="MainContent" runat="server">
<ajaxToolkit:ToolkitScriptManager ID="theScriptManager" runat="server"></ajaxToolkit:ToolkitScriptManager>
<%-- No update panel sits inside a panel the code shows and hides: Mono's partial rendering cannot add one that was not on the page. --%>
<asp:UpdatePanel ID="UpdatePanel3" runat="server">
<ContentTemplate>
<input type="hidden" id="txtUser1" runat="server" /><input type="hidden" id="txtUserCode" runat="server" /><input type="hidden" id="txtOrgname" runat="server" />
<input type="hidden" id="txtEquipment1" runat="server" /><input type="hidden" id="txtEquipmentCode" runat="server" />
<input type="hidden" id="txtContact1" runat="server" /><input type="hidden" id="txtContactCode" runat="server" />
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdatePanel ID="updatePanel2" runat="server">
<ContentTemplate>
<div>
<asp:Button ID="btnCloseJob" runat="server" Text="Close Job" OnClick="btnCloseJob_Click" />
<asp:Button ID="btnNewJob" runat="server" Text="New Job" OnClick="btnNewJob_Click" />
<asp:Button ID="btnCost" runat="server" Text="Costs" OnClick="btnCost_Click" />
<asp:Label ID="lblHeader" runat="server"></asp:Label> <asp:Label ID="lblResponse" runat="server"></asp:Label>
</div>
<asp:Panel ID="pnlStart" runat="server">
<input type="hidden" id="txtProjectName" runat="server" />
<table>
<tr><td>Task</td><td><asp:TextBox ID="txtName" runat="server" ReadOnly="true" Width="300px"></asp:TextBox></td></tr>
<tr><td>Scope of work</td><td><asp:TextBox ID="txtScopeofWork" runat="server" ReadOnly="true" TextMode="MultiLine" Rows="4" Width="300px"></asp:TextBox></td></tr>
<tr><td>Task start</td><td><uc1:renretroDateTime ID="qScheduleStart" runat="server" /></td></tr>
<tr><td>Task end</td><td><uc1:renretroDateTime ID="qScheduleEnd" runat="server" /></td></tr>
</table>
</asp:Panel>
<asp:Panel ID="pnlSA" runat="server" Visible="false">
<table>
<tr><td>Job</td><td><asp:TextBox ID="txtSubject" runat="server" ReadOnly="true" Width="300px"></asp:TextBox></td></tr>
<tr><td>Resource</td><td><asp:Panel ID="pnlUser" runat="server"><input type="text" id="txtResource" runat="server" readonly="readonly" /></asp:Panel>
<asp:Panel ID="pnlEquipment" runat="server">Equipment <input type="text" id="txtEquipment" runat="server" readonly="readonly" /></asp:Panel>
<asp:Panel ID="pnlContact" runat="server">Contact <input type="text" id="txtContact" runat="server" readonly="readonly" /></asp:Panel></td></tr>
<tr><td>Actual start</td><td><uc1:renretroDateTime ID="renretroStartDate" runat="server" /></td></tr>
<tr><td>Actual end</td><td><uc1:renretroDateTime ID="renretroEndDate" runat="server" /></td></tr>
<tr><td>Duration</td><td><asp:Label ID="lblDuration" runat="server"></asp:Label> <asp:LinkButton ID="btnDuraton" runat="server" Text="Recalculate" OnClick="btnDuraton_Click"></asp:LinkButton></td></tr>
<tr><td>Work done</td><td><asp:TextBox ID="txtWorkDescription" runat="server" TextMode="MultiLine" Rows="4" Width="300px"></asp:TextBox></td></tr>
</table>
<h4>Progress projection and risks</h4>
<table>
<tr><td>Description</td><td colspan="3"><asp:TextBox ID="txtRiskDescription" runat="server" TextMode="MultiLine" Rows="3" Width="300px"></asp:TextBox></td></tr>
<tr><td>Schedule probability</td><td><asp:DropDownList ID="ddlRiskSchedule" runat="server"></asp:DropDownList></td><td>Delay (days)</td><td><asp:TextBox ID="txtDelay" runat="server" Width="60px"></asp:TextBox></td></tr>
<tr><td>Budget probability</td><td><asp:DropDownList ID="ddlRiskBudget" runat="server"></asp:DropDownList></td><td>Projected increase</td><td><asp:TextBox ID="txtBudget" runat="server" Width="80px"></asp:TextBox>
<ajaxToolkit:MaskedEditExtender ID="meeTxtBudget" runat="server" TargetControlID="txtBudget" Mask="9999999.99" MaskType="Number"></ajaxToolkit:MaskedEditExtender></td></tr>
<tr><td>Quality probability</td><td><asp:DropDownList ID="ddlQuality" runat="server"></asp:DropDownList></td><td>Quality impact</td><td><asp:DropDownList ID="ddlImpactQuality" runat="server"></asp:DropDownList></td></tr>
<tr><td>Overall probability</td><td><asp:DropDownList ID="ddlProbability" runat="server"></asp:DropDownList></td></tr>
</table>
<asp:Button ID="btnComplete" runat="server" Text="Complete Job" OnClick="btnComplete_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress1" runat="server" AssociatedUpdatePanelID="updatePanel2"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<Triggers><asp:PostBackTrigger ControlID="btnCostAdd" /></Triggers>
<ContentTemplate>
<asp:Panel ID="pnlCost" runat="server">
<h4>Costs</h4>
<table>
<tr><td>Type</td><td><asp:DropDownList ID="ddlType" runat="server" onchange="TypeDropdown(this.id);"><asp:ListItem Value="2" Text="Expense"></asp:ListItem><asp:ListItem Value="1" Text="Time"></asp:ListItem></asp:DropDownList></td></tr>
<tr id="rowQty"><td>Quantity</td><td><asp:TextBox ID="txtQty" runat="server" Width="60px" onchange="calculateTotal(this, null);"></asp:TextBox>
<ajaxToolkit:FilteredTextBoxExtender ID="ftb" runat="server" TargetControlID="txtQty" FilterType="Numbers"></ajaxToolkit:FilteredTextBoxExtender></td></tr>
<tr id="rowHours"><td>Hours : minutes</td><td><span onchange="calculateTotal(null, null);"><uc1:renretroHrsMins ID="qHours" runat="server" /></span></td></tr>
<tr><td>Description</td><td><asp:TextBox ID="txtDescription" runat="server" Width="300px"></asp:TextBox></td></tr>
<tr><td>Cost (<asp:Label ID="lblCurrency" runat="server"></asp:Label>)</td><td><asp:TextBox ID="txtCost" runat="server" Width="80px" onchange="calculateTotal(null, this);"></asp:TextBox>
<ajaxToolkit:MaskedEditExtender ID="MaskedEditExtender1" runat="server" TargetControlID="txtCost" Mask="9999999.99" MaskType="Number"></ajaxToolkit:MaskedEditExtender></td></tr>
<tr><td>Total (<asp:Label ID="lblCurrency2" runat="server"></asp:Label>)</td><td><input type="text" id="txtTotal" runat="server" readonly="readonly" /></td></tr>
<tr><td>Note</td><td><asp:TextBox ID="txtNotes" runat="server" TextMode="MultiLine" Rows="3" Width="300px"></asp:TextBox></td></tr>
<tr><td>Attachment</td><td><asp:FileUpload ID="UploadFile" runat="server" /></td></tr>
</table>
<asp:Button ID="btnCostAdd" runat="server" Text="Add Cost" OnClick="btnCostAdd_Click" />
<asp:GridView ID="gvExpenses" runat="server" AutoGenerateColumns="false">
<Columns>
<asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbSelect" runat="server" /><asp:Label ID="lblJobId" runat="server" Text='<%# Eval("JobId") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="Qty" HeaderText="Quantity" />
<asp:BoundField DataField="Description" HeaderText="Description" />
<asp:BoundField DataField="Cost" HeaderText="Cost" />
<asp:BoundField DataField="Total" HeaderText="Total" />
</Columns>
</asp:GridView>
<asp:Button ID="btnDelete" runat="server" Text="Delete Selected" OnClick="btnDelete_Click" />
<asp:Button ID="btnCancelCost" runat="server" Text="Close Costs" OnClick="btnCancelCost_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress3" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel8" runat="server">
<ContentTemplate>
<asp:Panel ID="PnlAddJob" runat="server" Visible="false">
<table>
<tr><td><asp:Label ID="lblResource" runat="server"></asp:Label></td><td><input type="text" id="txtResource2" runat="server" readonly="readonly" onclick="openLookup('txtUserCode', 'txtUser1', 'txtResource2');" /></td></tr>
<tr><td><asp:Label ID="lblEquipment" runat="server" Text="Equipment : "></asp:Label></td><td><input type="text" id="txtEquipment2" runat="server" readonly="readonly" onclick="openLookup('txtEquipmentCode', 'txtEquipment1', 'txtEquipment2');" /></td></tr>
<tr><td><asp:Label ID="lblContact" runat="server" Text="Contact : "></asp:Label></td><td><input type="text" id="txtContact2" runat="server" readonly="readonly" onclick="openLookup('txtContactCode', 'txtContact1', 'txtContact2');" /></td></tr>
</table>
<asp:GridView ID="gvTask" runat="server" AutoGenerateColumns="false" ShowFooter="true" OnRowDeleting="gvTask_RowDeleting">
<Columns>
<asp:TemplateField>
<ItemTemplate><asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false"></asp:LinkButton></ItemTemplate>
<FooterTemplate><asp:Button ID="ButtonAdd" runat="server" Text="Add Row" OnClick="ButtonAdd_Click" /></FooterTemplate>
</asp:TemplateField>
<asp:TemplateField HeaderText="Activity"><ItemTemplate><asp:TextBox ID="txtActivity" runat="server" Text='<%# Eval("Activity") %>' Width="200px"></asp:TextBox><asp:TextBox ID="txtDuration" runat="server" Text='<%# Eval("Duration") %>' Visible="false"></asp:TextBox>
<asp:Label ID="lblSAId" runat="server" Text='<%# Eval("SAId") %>' Visible="false"></asp:Label><asp:Label ID="lblProjectJobId" runat="server" Text='<%# Eval("ProjectJobId") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Start"><ItemTemplate><uc1:renretroDateTime ID="renretroStartDate" runat="server" /><asp:Label ID="lblDate" runat="server" Text='<%# Eval("StartDate") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="End"><ItemTemplate><uc1:renretroDateTime ID="renretroEndDate" runat="server" /><asp:Label ID="lblEndDate" runat="server" Text='<%# Eval("EndDate") %>' Visible="false"></asp:Label></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Button ID="btnAdd" runat="server" Text="Add Activity" OnClick="btnAdd_Click" />
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
<asp:Button ID="btnCancelAdd" runat="server" Text="Cancel" OnClick="btnCancelAdd_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
<asp:UpdateProgress ID="UpdateProgress2" runat="server" AssociatedUpdatePanelID="UpdatePanel8"><ProgressTemplate>Please wait...</ProgressTemplate></asp:UpdateProgress>
</asp:Content>
