namespace OBVAZA.Project
{
    public partial class Expired
    {
        protected global::System.Web.UI.WebControls.Panel pnlExpired;

        protected global::System.Web.UI.WebControls.Panel pnlExpiredUsers;

        protected global::System.Web.UI.WebControls.Label lblLimit;
    }
}
