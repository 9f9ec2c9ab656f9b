// Stand-in for the CRM 4.0 ISV readiness toolkit (Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig):
// an entity menu item and a toolbar button of CRM 4.0's ISV config, written as <MenuItem> and <Button>.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.IsvConfig
{
    public class MenuItem : TitledItem
    {
        public string Url, WindowParameters;
        public ConfigurationBoolean PassParameters, ValidForCreate, ValidForUpdate;
        public WindowMode WindowLaunchMode;

        internal virtual XmlElement ToXml(XmlDocument doc)
        {
            XmlElement e = XmlEdit.Create(doc, "MenuItem", "Url", Url, "PassParams", XmlEdit.Flag(PassParameters),
                "WinParams", WindowParameters, "WinMode", ((int)WindowLaunchMode).ToString(),
                "ValidForCreate", XmlEdit.Flag(ValidForCreate), "ValidForUpdate", XmlEdit.Flag(ValidForUpdate));
            XmlEdit.Labels(e, "Titles", "Title", "Text", Titles);
            return e;
        }
    }

    public class ToolBarButton : MenuItem
    {
        public string Icon;
        public ConfigurationBoolean AvailableOffline;
        readonly List<LocalizedLabel> toolTips = new List<LocalizedLabel>();

        public void AddToolTip(string toolTip, int lcid) { toolTips.Add(new LocalizedLabel(toolTip, lcid)); }

        internal override XmlElement ToXml(XmlDocument doc)
        {
            XmlElement e = XmlEdit.Create(doc, "Button", "Icon", Icon, "Url", Url, "PassParams", XmlEdit.Flag(PassParameters),
                "WinParams", WindowParameters, "WinMode", ((int)WindowLaunchMode).ToString(),
                "ValidForCreate", XmlEdit.Flag(ValidForCreate), "ValidForUpdate", XmlEdit.Flag(ValidForUpdate),
                "AvailableOffline", XmlEdit.Flag(AvailableOffline));
            XmlEdit.Labels(e, "Titles", "Title", "Text", Titles);
            XmlEdit.Labels(e, "ToolTips", "ToolTip", "Text", toolTips);
            return e;
        }
    }
}
