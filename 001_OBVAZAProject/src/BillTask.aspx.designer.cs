namespace OBVAZA.Project
{
    public partial class BillTask
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updatePnlInfo;

        protected global::System.Web.UI.WebControls.Panel pnlBilling;

        protected global::System.Web.UI.WebControls.GridView gvJob;

        protected global::System.Web.UI.WebControls.GridView gvExpense;

        protected global::System.Web.UI.WebControls.GridView gvWriteIn;

        protected global::System.Web.UI.WebControls.Button btnBillJob;

        protected global::System.Web.UI.WebControls.Panel pnlRebill;

        protected global::System.Web.UI.WebControls.GridView gvItems;

        protected global::System.Web.UI.WebControls.Button btnDelete;

        protected global::System.Web.UI.WebControls.Button btnCancel;

        protected global::AjaxControlToolkit.ConfirmButtonExtender cbe;

        protected global::System.Web.UI.UpdateProgress UpdateProgress1;

        protected global::System.Web.UI.WebControls.Panel pnlNoBill;
    }
}
