namespace OBVAZA.Project
{
    public partial class Job
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm theTimer;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ToolbarContent;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder SideMenuContent;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder StatusBarContent;
    }
}
