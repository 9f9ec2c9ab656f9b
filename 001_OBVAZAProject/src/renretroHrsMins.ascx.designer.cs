namespace OBVAZA.Project
{
    public partial class renretroHrsMins
    {
        protected global::System.Web.UI.WebControls.TextBox txtHours;

        protected global::System.Web.UI.WebControls.TextBox txtMins;

        protected global::AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtendertxtHours;

        protected global::AjaxControlToolkit.TextBoxWatermarkExtender TextBoxWatermarkExtendertxtHours;

        protected global::AjaxControlToolkit.FilteredTextBoxExtender FilteredTextBoxExtendertxtMins;

        protected global::AjaxControlToolkit.TextBoxWatermarkExtender TextBoxWatermarkExtendertxtMins;
    }
}
