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

        internal virtual XmlElement ToXml(XmlDocument doc) { return Item(doc, "MenuItem", null, null); }

        // The element of a menu item, or of a button with its icon and offline flag.
        internal XmlElement Item(XmlDocument doc, string name, string icon, string availableOffline)
        {
            return Element(doc, name, "Text", "Icon", icon, "Url", Url, "PassParams", XmlEdit.Flag(PassParameters),
                "WinParams", WindowParameters, "WinMode", ((int)WindowLaunchMode).ToString(),
                "ValidForCreate", XmlEdit.Flag(ValidForCreate), "ValidForUpdate", XmlEdit.Flag(ValidForUpdate), "AvailableOffline", availableOffline);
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
            XmlElement e = Item(doc, "Button", Icon, XmlEdit.Flag(AvailableOffline));
            XmlEdit.Labels(e, "ToolTips", "ToolTip", "Text", toolTips);
            return e;
        }
    }
}
