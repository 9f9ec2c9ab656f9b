namespace OBVAZA.Project
{
    public partial class TaskDependency
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updatePnlInfo;

        protected global::System.Web.UI.WebControls.Panel pnDisplay;

        protected global::System.Web.UI.WebControls.TextBox txtName;

        protected global::System.Web.UI.WebControls.TextBox txtDuration;

        protected global::System.Web.UI.UpdatePanel UpdatePanel8;

        protected global::System.Web.UI.WebControls.GridView gvTask;

        protected global::System.Web.UI.WebControls.Panel pnlDepButtons;

        protected global::System.Web.UI.WebControls.Button btnAdd;

        protected global::System.Web.UI.WebControls.Button btnDelete;

        protected global::System.Web.UI.UpdateProgress UpdateProgress2;

        protected global::System.Web.UI.WebControls.Panel pnlCloseButton;

        protected global::System.Web.UI.WebControls.Panel pnlCompleted;
    }
}
