namespace OBVAZA.Project
{
    public partial class ImplementProject
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updatePnlInfo;

        protected global::System.Web.UI.WebControls.Panel pnlImplement;

        protected global::System.Web.UI.WebControls.Button btnYes;

        protected global::AjaxControlToolkit.ConfirmButtonExtender cbeYes;

        protected global::System.Web.UI.UpdateProgress UpdateProgress1;

        protected global::System.Web.UI.WebControls.Panel pnlCancel;

        protected global::System.Web.UI.WebControls.Label lblDescription;

        protected global::System.Web.UI.UpdateProgress UpdateProgress2;
    }
}
