namespace OBVAZA.Project
{
    public partial class ResourceCalculation
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox TextBox1;
    }
}
