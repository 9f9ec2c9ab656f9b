namespace OBVAZA.Project
{
    public partial class TaskSchedule
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Panel pnlUser;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtProjectName;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::System.Web.UI.WebControls.TextBox txtScopeofWork;
        protected renretroDateTime qScheduleStart;
        protected renretroDateTime qScheduleEnd;
        protected global::System.Web.UI.WebControls.DropDownList ddlResource;
        protected global::System.Web.UI.WebControls.Panel pnlUserSelect;
        protected global::System.Web.UI.WebControls.Label lblUser;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txtUser;
        protected global::System.Web.UI.HtmlControls.HtmlImage Img3;
        protected global::System.Web.UI.HtmlControls.HtmlInputImage imgUserCal;
        protected global::System.Web.UI.WebControls.Panel pnlEquipmentSelect;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txtEquipment;
        protected global::System.Web.UI.HtmlControls.HtmlImage Img4;
        protected global::System.Web.UI.HtmlControls.HtmlInputImage IMAGE2;
        protected global::System.Web.UI.WebControls.Panel pnlContactSelect;
        protected global::System.Web.UI.HtmlControls.HtmlInputText txtContact;
        protected global::System.Web.UI.HtmlControls.HtmlImage Img1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtUser1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtUser2;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtUserCode;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtOrgname;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtEquipment1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtEquipment2;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtEquipmentCode;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtContact1;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtContact2;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtContactCode;
        protected global::System.Web.UI.UpdatePanel updatePnlInfo;
        protected global::System.Web.UI.WebControls.Panel pnDisplay;
        protected global::System.Web.UI.UpdatePanel UpdatePanel8;
        protected global::System.Web.UI.WebControls.GridView gvTask;
        protected global::System.Web.UI.WebControls.Button btnAdd;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.UpdateProgress UpdateProgress2;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::System.Web.UI.WebControls.Panel pnlNoAdd;
        protected global::System.Web.UI.WebControls.Panel pnlCompleted;
    }
}
