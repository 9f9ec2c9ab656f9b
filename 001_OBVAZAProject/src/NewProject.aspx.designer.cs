namespace OBVAZA.Project
{
    public partial class NewProject
    {
        /// <summary>
        /// pnlDisplay control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Panel pnlDisplay;

        /// <summary>
        /// lblMessage control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblMessage;

        /// <summary>
        /// pnlUserLimit control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Panel pnlUserLimit;

        /// <summary>
        /// lblLimit control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblLimit;

        /// <summary>
        /// btnExpired control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnExpired;

        /// <summary>
        /// pnlMaintenance control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Panel pnlMaintenance;

        /// <summary>
        /// lblMessage2 control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblMessage2;

        /// <summary>
        /// chkMessage control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox chkMessage;

        /// <summary>
        /// btnExpiredOK control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnExpiredOK;
    }
}
