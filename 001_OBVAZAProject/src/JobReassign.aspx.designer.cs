namespace OBVAZA.Project {
    
    
    public partial class JobReassign {
        
        /// <summary>
        /// ScriptManager1 control.
        /// </summary>
        protected global::AjaxControlToolkit.ToolkitScriptManager ScriptManager1;
        
        /// <summary>
        /// pnResults control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Panel pnResults;
        
        /// <summary>
        /// txtName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtName;
        
        /// <summary>
        /// txtScopeofWork control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtScopeofWork;
        
        /// <summary>
        /// qScheduleStart control.
        /// </summary>
        protected global::OBVAZA.Project.renretroDateTime qScheduleStart;
        
        /// <summary>
        /// qScheduleEnd control.
        /// </summary>
        protected global::OBVAZA.Project.renretroDateTime qScheduleEnd;
        
        /// <summary>
        /// pnl control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel pnl;
        
        /// <summary>
        /// lblConfirm control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblConfirm;
        
        /// <summary>
        /// UpdatePanel1 control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        
        /// <summary>
        /// btnYes control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnYes;
        
        /// <summary>
        /// btnNo control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnNo;
        
        /// <summary>
        /// UpdateProgress2 control.
        /// </summary>
        protected global::System.Web.UI.UpdateProgress UpdateProgress2;
    }
}
