// Stand-in for the Microsoft Dynamics CRM 4.0 server's metadata and customization import/export: one
// ImportExportXml document (system entities, site map and ISV config from Defaults.xml, merged with every import)
// answers the metadata requests and the exports.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;

namespace CrmServer
{
    /// <summary>
    /// Each call runs XPath over the single document in Store.Custom, so the next request sees an
    /// Import or relationship update, which is written back through Store.Save. Names passed in
    /// must already be lower-case, because only the stored entity names and PhysicalNames are
    /// lower-cased; relationships match their Name exactly. An unknown entity, attribute or
    /// relationship fails through Store.Fault.
    /// </summary>
    public static class Metadata
    {
        static XmlElement Root
        {
            get { return Store.Custom.DocumentElement; }
        }

        static IEnumerable<XmlElement> Select(XmlNode node, string xpath)
        {
            return node.SelectNodes(xpath).Cast<XmlElement>();
        }

        static string Text(XmlElement e, string child)
        {
            return e[child] == null ? null : e[child].InnerText.Trim();
        }

        static XmlElement Child(XmlElement parent, string name)
        {
            return parent[name] ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        static XmlElement Entity(string name)
        {
            return Select(Root, "Entities/Entity").FirstOrDefault(e => Text(e, "Name").ToLowerInvariant() == name);
        }

        static IEnumerable<XmlElement> Attributes(XmlElement entity)
        {
            return Select(entity, "EntityInfo/entity/attributes/attribute");
        }

        static XmlElement Attribute(string entity, string name)
        {
            XmlElement e = Entity(entity);
            return e == null ? null : Attributes(e).FirstOrDefault(a => a.GetAttribute("PhysicalName").ToLowerInvariant() == name);
        }

        static IEnumerable<XmlElement> Relationships
        {
            get { return Select(Root, "EntityRelationships/EntityRelationship"); }
        }

        public static XmlElement Relationship(string name)
        {
            XmlElement r = Relationships.FirstOrDefault(x => x.GetAttribute("Name") == name);
            if (r == null) throw Store.Fault("The relationship with a name = '" + name + "' was not found in the MetadataCache.");
            return r;
        }

        /// <summary>Fails as CRM fails for an entity that is neither a system entity, imported, nor the intersect entity of a relationship.</summary>
        public static void Require(string entity)
        {
            if (entity == null || Entity(entity) == null && !Relationships.Any(r => Text(r, "IntersectEntityName") == entity)) throw Store.Fault("The entity with a name = '" + entity + "' was not found in the MetadataCache.");
        }

        public static string PrimaryKey(string entity)
        {
            XmlElement e = Entity(entity);
            XmlElement key = e == null ? null : Attributes(e).FirstOrDefault(a => Text(a, "Type") == "primarykey");
            return key != null ? key.GetAttribute("PhysicalName").ToLowerInvariant() : entity + "id";
        }

        public static IEnumerable<string> AttributesOfType(string entity, string type)
        {
            return Attributes(Entity(entity)).Where(a => Text(a, "Type") == type).Select(a => a.GetAttribute("PhysicalName").ToLowerInvariant());
        }

        public static string OptionLabel(string entity, string attribute, int value)
        {
            XmlElement a = Attribute(entity, attribute);
            XmlElement label = a == null ? null : (XmlElement)a.SelectSingleNode("options/option[@value='" + value + "']/labels/label");
            return label == null ? null : label.GetAttribute("description");
        }

        /// <summary>Merges customizations: new entities are added, attributes of known ones added or replaced,
        /// relationships replaced by name, a site map or ISV config replaces the held one.</summary>
        public static void Import(string xml)
        {
            // An imported customization takes effect at once here, with no publish step, unlike
            // CRM, where it stays unpublished until a publish request.
            XmlDocument d = new XmlDocument { XmlResolver = null };
            d.LoadXml(xml);
            foreach (XmlElement e in Select(d.DocumentElement, "Entities/Entity"))
            {
                string name = Text(e, "Name").ToLowerInvariant();
                XmlElement held = Entity(name);
                if (held == null)
                {
                    Child(Root, "Entities").AppendChild(Store.Custom.ImportNode(e, true));
                    continue;
                }
                XmlElement info = Child(Child(held, "EntityInfo"), "entity");
                info.SetAttribute("Name", name);
                foreach (XmlElement a in Attributes(e))
                {
                    XmlElement old = Attribute(name, a.GetAttribute("PhysicalName").ToLowerInvariant());
                    XmlNode added = Store.Custom.ImportNode(a, true);
                    if (old == null) Child(info, "attributes").AppendChild(added);
                    else old.ParentNode.ReplaceChild(added, old);
                }
            }
            foreach (XmlElement r in Select(d.DocumentElement, "EntityRelationships/EntityRelationship"))
            {
                XmlElement old = Relationships.FirstOrDefault(x => x.GetAttribute("Name") == r.GetAttribute("Name"));
                if (old != null) old.ParentNode.RemoveChild(old);
                Child(Root, "EntityRelationships").AppendChild(Store.Custom.ImportNode(r, true));
            }
            foreach (string node in new[] { "SiteMap", "IsvConfig" })
                if (d.DocumentElement[node] != null) Root.ReplaceChild(Store.Custom.ImportNode(d.DocumentElement[node], true), Child(Root, node));
            Store.Save();
        }

        public static void ImportCompressed(byte[] zip)
        {
            using (ZipArchive z = new ZipArchive(new MemoryStream(zip)))
            using (StreamReader r = new StreamReader(z.Entries.First(e => e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).Open()))
                Import(r.ReadToEnd());
        }

        /// <summary>ExportXml: the entities and nodes (sitemap, isvconfig) the parameter XML names.</summary>
        public static string Export(string parameterXml)
        {
            XmlDocument p = new XmlDocument { XmlResolver = null };
            p.LoadXml(parameterXml);
            List<string> entities = Select(p, "//entities/entity").Select(e => e.InnerText.Trim()).ToList();
            List<string> nodes = Select(p, "//nodes/node").Select(e => e.InnerText.Trim().ToLowerInvariant()).ToList();
            entities.ForEach(Require);
            return Export(entities, nodes.Contains("sitemap"), nodes.Contains("isvconfig"));
        }

        public static byte[] ExportCompressedAll(string fileName)
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (ZipArchive z = new ZipArchive(m, ZipArchiveMode.Create, true))
                using (StreamWriter w = new StreamWriter(z.CreateEntry(fileName).Open()))
                    w.Write(Export(null, true, true));
                return m.ToArray();
            }
        }

        // Without an XML declaration: the installer walks the exported document from its FirstChild.
        static string Export(List<string> entities, bool siteMap, bool isvConfig)
        {
            XmlDocument d = new XmlDocument();
            XmlElement root = (XmlElement)d.AppendChild(d.ImportNode(Root, false));
            XmlElement list = (XmlElement)root.AppendChild(d.CreateElement("Entities"));
            foreach (XmlElement e in Select(Root, "Entities/Entity"))
                if (entities == null || entities.Contains(Text(e, "Name").ToLowerInvariant())) list.AppendChild(d.ImportNode(e, true));
            list = (XmlElement)root.AppendChild(d.CreateElement("EntityRelationships"));
            foreach (XmlElement r in Relationships)
                if (entities == null || new[] { "ReferencingEntityName", "ReferencedEntityName", "FirstEntityName", "SecondEntityName" }.Any(n => entities.Contains(Text(r, n))))
                    list.AppendChild(d.ImportNode(r, true));
            if (siteMap) root.AppendChild(d.ImportNode(Root["SiteMap"], true));
            if (isvConfig) root.AppendChild(d.ImportNode(Root["IsvConfig"], true));
            return root.OuterXml;
        }

        public static MetadataServiceResponse Execute(MetadataServiceRequest request)
        {
            RetrieveEntityRequest re = request as RetrieveEntityRequest;
            // Only ObjectTypeCode and, on request, relationships are filled in. CRM's
            // RetrieveEntity also returns the entity's other properties, and its attributes when
            // they are asked for.
            if (re != null) return new RetrieveEntityResponse { EntityMetadata = EntityMetadata(re.LogicalName, re.EntityItems == EntityItems.IncludeRelationships) };
            RetrieveAttributeRequest ra = request as RetrieveAttributeRequest;
            if (ra != null) return new RetrieveAttributeResponse { AttributeMetadata = AttributeMetadata(ra.EntityLogicalName, ra.LogicalName) };
            // A request other than RetrieveEntity or RetrieveAttribute is cast to
            // UpdateRelationshipRequest and throws InvalidCastException if it is not one, whereas
            // CRM's MetadataService serves more request types.
            UpdateRelationship(((UpdateRelationshipRequest)request).Relationship);
            return new UpdateRelationshipResponse();
        }

        static EntityMetadata EntityMetadata(string name, bool relationships)
        {
            Require(name);
            EntityMetadata m = new EntityMetadata { LogicalName = name, ObjectTypeCode = new CrmNumber(int.Parse(Text(Entity(name), "ObjectTypeCode"))) };
            if (!relationships) return m;
            List<XmlElement> all = Relationships.ToList();
            Func<XmlElement, bool> oneToMany = r => Text(r, "EntityRelationshipType") == "OneToMany";
            m.OneToManyRelationships = all.Where(r => oneToMany(r) && Text(r, "ReferencedEntityName") == name).Select(OneToMany).ToArray();
            m.ManyToOneRelationships = all.Where(r => oneToMany(r) && Text(r, "ReferencingEntityName") == name).Select(OneToMany).ToArray();
            m.ManyToManyRelationships = all.Where(r => !oneToMany(r) && (Text(r, "FirstEntityName") == name || Text(r, "SecondEntityName") == name))
                .Select(r => new ManyToManyMetadata
                {
                    SchemaName = r.GetAttribute("Name"), IsCustomRelationship = new CrmBoolean(true), IntersectEntityName = Text(r, "IntersectEntityName"),
                    Entity1LogicalName = Text(r, "FirstEntityName"), Entity2LogicalName = Text(r, "SecondEntityName"),
                    Entity1AssociatedMenuBehavior = Behavior(r, "Entity1AssociatedMenuBehavior"), Entity2AssociatedMenuBehavior = Behavior(r, "Entity2AssociatedMenuBehavior")
                }).ToArray();
            return m;
        }

        // Every relationship the stand-in holds came from an imported customization, so each is custom.
        static OneToManyMetadata OneToMany(XmlElement r)
        {
            return new OneToManyMetadata
            {
                SchemaName = r.GetAttribute("Name"), IsCustomRelationship = new CrmBoolean(true), AssociatedMenuBehavior = Behavior(r, "AssociatedMenuBehavior"),
                ReferencedEntity = Text(r, "ReferencedEntityName"), ReferencingEntity = Text(r, "ReferencingEntityName"), ReferencingAttribute = Text(r, "ReferencingAttributeName")
            };
        }

        static CrmAssociatedMenuBehavior Behavior(XmlElement r, string element)
        {
            string v = Text(r, element);
            return new CrmAssociatedMenuBehavior { Value = v == null ? AssociatedMenuBehavior.UseCollectionName : (AssociatedMenuBehavior)Enum.Parse(typeof(AssociatedMenuBehavior), v) };
        }

        static AttributeMetadata AttributeMetadata(string entity, string name)
        {
            Require(entity);
            XmlElement a = Attribute(entity, name);
            if (a == null) throw Store.Fault("Attribute " + name + " of entity " + entity + " was not found in the MetadataCache.");
            // Any attribute other than a picklist comes back as a bare AttributeMetadata with only
            // LogicalName set. CRM returns the type's own metadata class, with AttributeType and
            // its other properties.
            if (Text(a, "Type") != "picklist") return new AttributeMetadata { LogicalName = name };
            return new PicklistAttributeMetadata
            {
                LogicalName = name,
                Options = Select(a, "options/option").Select(o => new Option
                {
                    Value = new CrmNumber(int.Parse(o.GetAttribute("value"))),
                    Label = new CrmLabel { LocLabels = Select(o, "labels/label").Select(l => new LocLabel { Label = l.GetAttribute("description") }).ToArray() }
                }).ToArray()
            };
        }

        // Stores the menu behaviour of the relationship the request names (the one thing callers update).
        static void UpdateRelationship(RelationshipMetadata relationship)
        {
            XmlElement r = Relationship(relationship.SchemaName);
            OneToManyMetadata o = relationship as OneToManyMetadata;
            ManyToManyMetadata m = relationship as ManyToManyMetadata;
            if (o != null && o.AssociatedMenuBehavior != null) Child(r, "AssociatedMenuBehavior").InnerText = o.AssociatedMenuBehavior.Value.ToString();
            if (m != null && m.Entity1AssociatedMenuBehavior != null) Child(r, "Entity1AssociatedMenuBehavior").InnerText = m.Entity1AssociatedMenuBehavior.Value.ToString();
            if (m != null && m.Entity2AssociatedMenuBehavior != null) Child(r, "Entity2AssociatedMenuBehavior").InnerText = m.Entity2AssociatedMenuBehavior.Value.ToString();
            Store.Save();
        }
    }
}
