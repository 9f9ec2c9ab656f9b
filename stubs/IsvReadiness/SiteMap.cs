// Stand-in for the CRM 4.0 ISV readiness toolkit (Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap):
// the area, group and sub-area of a CRM 4.0 site map, written as its <Area>, <Group> and <SubArea> elements.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Crm.Sdk.IsvReadiness.SupportingItems.SiteMap
{
    public class Area : TitledItem
    {
        public string Id, Icon;

        internal XmlElement ToXml(XmlDocument doc) { return Element(doc, "Area", "Title", "Id", Id, "Icon", Icon); }
    }

    public class Group : TitledItem
    {
        public string Id, ResourceId;

        internal XmlElement ToXml(XmlDocument doc) { return Element(doc, "Group", "Title", "Id", Id, "ResourceId", ResourceId); }
    }

    public class SubArea : TitledItem
    {
        public string Id, Entity, Url, Icon;
        public PassParamsType PassParams;
        readonly List<KeyValuePair<string, PrivilegeTypes>> privileges = new List<KeyValuePair<string, PrivilegeTypes>>();

        public void AddPrivileges(string entityName, PrivilegeTypes privilege)
        {
            privileges.Add(new KeyValuePair<string, PrivilegeTypes>(entityName, privilege));
        }

        internal XmlElement ToXml(XmlDocument doc)
        {
            XmlElement e = Element(doc, "SubArea", "Title", "Id", Id, "Entity", Entity, "Url", Url, "Icon", Icon,
                "PassParams", PassParams == PassParamsType.None ? null : "1");
            foreach (KeyValuePair<string, PrivilegeTypes> p in privileges)
                e.AppendChild(XmlEdit.Create(doc, "Privilege", "Entity", p.Key, "Privilege", p.Value.ToString()));
            return e;
        }
    }
}
