// Stand-in for Microsoft.Crm.Sdk.IsvReadiness.SiteMapCustomizer (CRM 4.0 ISV readiness toolkit): adds and
// removes areas, groups and sub-areas in the <SiteMap> of an exported ImportExportXml document. An item
// whose Id is already there is replaced, as site map Ids are unique.
using System;
using System.Xml;
using Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap;

namespace Microsoft.Crm.Sdk.IsvReadiness
{
    public class SiteMapCustomizer
    {
        public SiteMapCustomizer(XmlDocument importExportXml) { Xml = importExportXml; }

        public XmlDocument Xml { get; private set; }

        public void AddArea(Area area, bool showGroups)
        {
            XmlElement e = area.ToXml(Xml);
            e.SetAttribute("ShowGroups", showGroups ? "true" : "false");
            Put(SiteMap(), "Area", area.Id, e);
        }

        public void AddGroup(string areaId, Group group)
        {
            Put(Get(SiteMap(), "Area", areaId), "Group", group.Id, group.ToXml(Xml));
        }

        public void AddSubArea(string areaId, string groupId, SubArea subArea)
        {
            Put(Get(Get(SiteMap(), "Area", areaId), "Group", groupId), "SubArea", subArea.Id, subArea.ToXml(Xml));
        }

        public void RemoveArea(string areaId)
        {
            Remove(XmlEdit.Find(SiteMap(), "Area", "Id", areaId));
        }

        public void RemoveSubArea(string areaId, string groupId, string subAreaId)
        {
            XmlElement area = XmlEdit.Find(SiteMap(), "Area", "Id", areaId);
            XmlElement group = area == null ? null : XmlEdit.Find(area, "Group", "Id", groupId);
            if (group != null) Remove(XmlEdit.Find(group, "SubArea", "Id", subAreaId));
        }

        // The innermost <SiteMap> (the export wraps the site map's own <SiteMap> in another one).
        XmlElement SiteMap()
        {
            return (XmlElement)Xml.SelectSingleNode("//SiteMap[not(SiteMap)]")
                ?? throw new InvalidOperationException("The customization XML holds no site map.");
        }

        static XmlElement Get(XmlElement parent, string name, string id)
        {
            return XmlEdit.Find(parent, name, "Id", id)
                ?? throw new InvalidOperationException("The site map has no " + name + " with Id '" + id + "'.");
        }

        static void Put(XmlElement parent, string name, string id, XmlElement e)
        {
            XmlElement old = XmlEdit.Find(parent, name, "Id", id);
            if (old == null) parent.AppendChild(e);
            else parent.ReplaceChild(e, old);
        }

        static void Remove(XmlNode node)
        {
            if (node != null) node.ParentNode.RemoveChild(node);
        }
    }
}
