namespace BRIVELIX.AJAXWeb
{
    public partial class Tab
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::AjaxControlToolkit.ToolkitScriptManager theScriptManager;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder Main;
    }
}
