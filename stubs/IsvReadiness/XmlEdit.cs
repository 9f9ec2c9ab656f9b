// Part of the stand-in for the CRM 4.0 ISV readiness toolkit (Microsoft.Crm.Sdk.IsvReadiness): the element
// helpers the customizers and items share to edit the exported ImportExportXml.
using System.Collections.Generic;
using System.Xml;
using Microsoft.Crm.Sdk.IsvReadiness.SupportingItems;

namespace Microsoft.Crm.Sdk.IsvReadiness
{
    internal static class XmlEdit
    {
        // An element with the given attribute name/value pairs; null or empty values are left out.
        internal static XmlElement Create(XmlDocument doc, string name, params string[] attributes)
        {
            XmlElement e = doc.CreateElement(name);
            for (int i = 0; i < attributes.Length; i += 2)
                if (!string.IsNullOrEmpty(attributes[i + 1])) e.SetAttribute(attributes[i], attributes[i + 1]);
            return e;
        }

        // The first child element of that name, appended when missing.
        internal static XmlElement Child(XmlElement parent, string name)
        {
            return parent[name] ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        // The first child element of that name whose attribute has the value, or null.
        internal static XmlElement Find(XmlNode parent, string name, string attribute, string value)
        {
            foreach (XmlNode n in parent.ChildNodes)
                if (n.Name == name && ((XmlElement)n).GetAttribute(attribute) == value) return (XmlElement)n;
            return null;
        }

        internal static string Flag(ConfigurationBoolean value)
        {
            return value == ConfigurationBoolean.True ? "1" : value == ConfigurationBoolean.False ? "0" : null;
        }

        // <Titles><Title LCID="1033" Text="..."/></Titles> (the site map names the text attribute Title).
        internal static void Labels(XmlElement e, string list, string item, string attribute, List<LocalizedLabel> labels)
        {
            if (labels.Count == 0) return;
            XmlElement l = (XmlElement)e.AppendChild(e.OwnerDocument.CreateElement(list));
            foreach (LocalizedLabel label in labels)
                l.AppendChild(Create(e.OwnerDocument, item, "LCID", label.LanguageCode.ToString(), attribute, label.Label));
        }
    }
}
