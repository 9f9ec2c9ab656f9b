using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace OBVAZA.Project
{
    /// <summary>
    /// Mono writes the page's indentation into a multi-line text box's text, and a browser posts it back
    /// as typed; web.config maps every TextBox to this one, which writes the text as it is.
    /// </summary>
    public class MultiLineTextBox : TextBox
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.TextMode != TextBoxMode.MultiLine)
            {
                base.Render(writer);
                return;
            }
            this.RenderBeginTag(writer);
            int indent = writer.Indent;
            writer.Indent = 0;
            writer.WriteLine();
            writer.Write(HttpUtility.HtmlEncode(this.Text));
            writer.Indent = indent;
            this.RenderEndTag(writer);
        }
    }
}
