// Stands in for the AJAX Control Toolkit's TabContainer and TabPanel: a row of links switching the
// panels in the browser, the active index posted back in a hidden field.
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    /// <summary>
    /// The link script hides every panel but the clicked one and stores its index in a hidden field
    /// named by UniqueID, so postback reaches LoadPostData.
    /// </summary>
    [ParseChildren(typeof(TabPanel))]
    public class TabContainer : WebControl, IPostBackDataHandler
    {
        public int ActiveTabIndex { get { return (int?)ViewState["ActiveTabIndex"] ?? 0; } set { ViewState["ActiveTabIndex"] = value; } }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void RenderContents(HtmlTextWriter w)
        {
            TabPanel[] tabs = Controls.OfType<TabPanel>().ToArray();
            string ids = string.Join(",", tabs.Select(t => "'" + t.ClientID + "'"));
            w.Write("<input type=\"hidden\" name=\"{0}\" id=\"{1}_ActiveTabIndex\" value=\"{2}\" /><div>", UniqueID, ClientID, ActiveTabIndex);
            for (int i = 0; i < tabs.Length; i++)
                w.Write("<a href=\"#\" onclick=\"var t=[{0}];for(var j=0;j<t.length;j++){{document.getElementById(t[j]).style.display=j=={1}?'':'none';}}" +
                    "document.getElementById('{2}_ActiveTabIndex').value={1};return false;\">{3}</a> ", ids, i, ClientID, HttpUtility.HtmlEncode(tabs[i].HeaderText));
            w.Write("</div>");
            for (int i = 0; i < tabs.Length; i++)
            {
                if (i == ActiveTabIndex) tabs[i].Style.Remove("display"); else tabs[i].Style["display"] = "none";
                tabs[i].RenderControl(w);
            }
        }

        bool IPostBackDataHandler.LoadPostData(string key, NameValueCollection posted)
        {
            int i;
            if (int.TryParse(posted[key], out i)) ActiveTabIndex = i;
            // Returning false means no change event follows, unlike the toolkit's TabContainer,
            // which raises ActiveTabChanged when the posted index differs.
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class TabPanel : WebControl
    {
        public string HeaderText { get { return (string)ViewState["HeaderText"] ?? ""; } set { ViewState["HeaderText"] = value; } }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single)]
        public ITemplate ContentTemplate { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(this);
        }
    }
}
