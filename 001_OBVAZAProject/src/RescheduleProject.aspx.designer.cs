namespace OBVAZA.Project
{
    public partial class RescheduleProject
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updatePnlInfo;

        protected global::System.Web.UI.WebControls.Panel pnDisplay;

        protected renretroDateTime renretroProjectDate;

        protected global::System.Web.UI.WebControls.TextBox txtDays;

        protected global::System.Web.UI.WebControls.CheckBox chkObserve;

        protected global::System.Web.UI.UpdatePanel UpdatePanel8;

        protected global::System.Web.UI.WebControls.Label lblMessage;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::AjaxControlToolkit.ConfirmButtonExtender cbeSave;

        protected global::System.Web.UI.UpdateProgress UpdateProgress2;

        protected global::System.Web.UI.WebControls.Panel pnlNoReschedule;
    }
}
