namespace OBVAZA.Project
{
    public partial class Billings
    {
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updatePnlInfo;

        protected global::System.Web.UI.WebControls.Panel pnlBilling;

        protected global::System.Web.UI.WebControls.GridView gvItems;

        protected global::System.Web.UI.WebControls.Button btnPreview;

        protected global::System.Web.UI.WebControls.Button btnInvoice;

        protected global::System.Web.UI.UpdateProgress UpdateProgress1;

        protected global::System.Web.UI.WebControls.Panel pnlNoBill;
    }
}
