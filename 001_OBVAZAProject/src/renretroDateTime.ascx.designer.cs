namespace OBVAZA.Project {
    
    
    public partial class renretroDateTime {
        
        /// <summary>
        /// txtDate control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtDate;
        
        /// <summary>
        /// imgDate control.
        /// </summary>
        protected global::System.Web.UI.WebControls.ImageButton imgDate;
        
        /// <summary>
        /// txtTime control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtTime;
        
        /// <summary>
        /// MaskedEditValidator3 control.
        /// </summary>
        protected global::AjaxControlToolkit.MaskedEditValidator MaskedEditValidator3;
        
        /// <summary>
        /// MaskedEditExtender3 control.
        /// </summary>
        protected global::AjaxControlToolkit.MaskedEditExtender MaskedEditExtender3;
        
        /// <summary>
        /// CalendarExtender1 control.
        /// </summary>
        protected global::AjaxControlToolkit.CalendarExtender CalendarExtender1;
    }
}
