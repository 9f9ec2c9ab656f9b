namespace OBVAZA.Project
{
    public partial class CloseTask
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updatePnlInfo;

        protected global::System.Web.UI.WebControls.Panel pnDisplay;

        protected global::System.Web.UI.WebControls.TextBox txtSummary;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtName;

        protected global::System.Web.UI.WebControls.Panel pnlConfirm;

        protected global::System.Web.UI.WebControls.Label lblMessage;

        protected global::System.Web.UI.WebControls.Label lblText;

        protected global::System.Web.UI.WebControls.Button btnYes;

        protected global::AjaxControlToolkit.ConfirmButtonExtender cbeBill;

        protected global::System.Web.UI.UpdateProgress UpdateProgress2;

        protected global::System.Web.UI.WebControls.Panel pnlNoTask;

        protected global::System.Web.UI.WebControls.Panel pnlCompleted;
    }
}
