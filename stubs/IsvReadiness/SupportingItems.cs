// Stand-in for the CRM 4.0 ISV readiness toolkit (Microsoft.Crm.Sdk.IsvReadiness.SupportingItems): the
// labels and option values of the site map and ISV config items the customizers write.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Crm.Sdk.IsvReadiness.SupportingItems
{
    public class LocalizedLabel
    {
        public LocalizedLabel(string label, int lcid) { Label = label; LanguageCode = lcid; }
        public string Label { get; private set; }
        public int LanguageCode { get; private set; }
    }

    // Default leaves the attribute out; True and False are written as "1" and "0".
    public enum ConfigurationBoolean { Default, True, False }

    // The WinMode attribute of ISV config items: 0 opens a window, 1 a dialog the user can size.
    public enum WindowMode { Window = 0, SizableWindow = 1 }

    public enum PassParamsType { None, Entity }

    public enum PrivilegeTypes { Read }

    public abstract class TitledItem
    {
        readonly List<LocalizedLabel> titles = new List<LocalizedLabel>();

        public void AddTitle(string title, int lcid) { titles.Add(new LocalizedLabel(title, lcid)); }

        // The item's element with its attributes and titles (text attribute Title in the site map, Text in the ISV config).
        internal XmlElement Element(XmlDocument doc, string name, string textAttribute, params string[] attributes)
        {
            XmlElement e = XmlEdit.Create(doc, name, attributes);
            XmlEdit.Labels(e, "Titles", "Title", textAttribute, titles);
            return e;
        }
    }
}
