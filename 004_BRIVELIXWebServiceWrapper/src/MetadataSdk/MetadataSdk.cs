/*
 * Defines a SOAP client for the metadata Execute operation and the XML types it exchanges. Execute
 * takes a MetadataServiceRequest subclass, sends it with the CrmAuthenticationTokenValue header,
 * and returns the MetadataServiceResponse subclass the reply names. CrmWrapper sets the Url, the
 * token and UseDefaultCredentials right after construction; a client built any other way needs the
 * same three before Execute. Request and response wrappers use the Ns namespace, while the
 * metadata records inside them use MetaNs.
 */
namespace BRIVELIX.WebServiceWrapper.MetadataSdk
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using BRIVELIX.WebServiceWrapper.CrmSdk;

    // The CRM 2007 MetadataService client and the metadata types callers read; numbers and flags
    // are CrmSdk's CrmNumber and CrmBoolean.

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "MetadataServiceSoap", Namespace = MetadataService.Ns)]
    public class MetadataService : SoapHttpClientProtocol
    {
        /// <summary>
        /// These are const because attribute arguments must be compile-time constants. Ns also
        /// forms the SOAP action, Ns plus /Execute.
        /// </summary>
        internal const string Ns = "http://schemas.microsoft.com/crm/2007/WebServices";
        internal const string MetaNs = "http://schemas.microsoft.com/crm/2007/Metadata";

        /// <summary>
        /// The SoapHeader attribute on Execute names this field, so whatever token it holds at call
        /// time goes into that call's header. Changing it between calls changes the organization
        /// sent.
        /// </summary>
        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/Execute", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public MetadataServiceResponse Execute(MetadataServiceRequest request)
        {
            // Invoke finds this method's SOAP attributes by the name Execute, serializes the
            // request, and returns the reply's outputs as an array whose first item is the return
            // value. A SOAP fault is raised as an exception instead.
            return (MetadataServiceResponse)this.Invoke("Execute", new object[] { request })[0];
        }
    }

    /// <summary>
    /// Only the three listed subclasses can be passed to Execute; the response base below follows
    /// the same rule.
    /// </summary>
    [XmlType(Namespace = MetadataService.Ns)]
    [XmlInclude(typeof(RetrieveEntityRequest)), XmlInclude(typeof(RetrieveAttributeRequest)), XmlInclude(typeof(UpdateRelationshipRequest))]
    [Serializable]
    public abstract class MetadataServiceRequest
    {
    }

    [XmlType(Namespace = MetadataService.Ns)]
    [XmlInclude(typeof(RetrieveEntityResponse)), XmlInclude(typeof(RetrieveAttributeResponse)), XmlInclude(typeof(UpdateRelationshipResponse))]
    [Serializable]
    public abstract class MetadataServiceResponse
    {
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class RetrieveEntityRequest : MetadataServiceRequest
    {
        public string LogicalName { get; set; }
        public bool RetrieveAsIfPublished { get; set; }
        public EntityItems EntityItems { get; set; }
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class RetrieveEntityResponse : MetadataServiceResponse { public EntityMetadata EntityMetadata { get; set; } }

    [XmlType(Namespace = MetadataService.Ns)]
    public class RetrieveAttributeRequest : MetadataServiceRequest
    {
        public string EntityLogicalName { get; set; }
        public string LogicalName { get; set; }
        public bool RetrieveAsIfPublished { get; set; }
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class RetrieveAttributeResponse : MetadataServiceResponse { public AttributeMetadata AttributeMetadata { get; set; } }

    [XmlType(Namespace = MetadataService.Ns)]
    public class UpdateRelationshipRequest : MetadataServiceRequest
    {
        public RelationshipMetadata Relationship { get; set; }
        public bool MergeLabels { get; set; }
    }

    [XmlType(Namespace = MetadataService.Ns)]
    public class UpdateRelationshipResponse : MetadataServiceResponse { }

    [XmlType(Namespace = MetadataService.Ns)]
    public enum EntityItems { EntityOnly, IncludeRelationships }

    [XmlType(Namespace = MetadataService.MetaNs)]
    [Serializable]
    public class EntityMetadata
    {
        public string LogicalName { get; set; }
        public CrmNumber ObjectTypeCode { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public OneToManyMetadata[] OneToManyRelationships { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public OneToManyMetadata[] ManyToOneRelationships { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public ManyToManyMetadata[] ManyToManyRelationships { get; set; }
    }

    /// <summary>
    /// Not abstract. A reply without xsi:type yields a plain AttributeMetadata with only
    /// LogicalName. One marked as a picklist yields PicklistAttributeMetadata, which callers must
    /// cast to in order to reach Options.
    /// </summary>
    [XmlType(Namespace = MetadataService.MetaNs)]
    [XmlInclude(typeof(PicklistAttributeMetadata))]
    [Serializable]
    public class AttributeMetadata
    {
        public string LogicalName { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    public class PicklistAttributeMetadata : AttributeMetadata
    {
        [XmlArrayItem(IsNullable = false)]
        public Option[] Options { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    [Serializable]
    public class Option
    {
        public CrmLabel Label { get; set; }
        public CrmNumber Value { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    [Serializable]
    public class CrmLabel
    {
        [XmlArrayItem(IsNullable = false)]
        public LocLabel[] LocLabels { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    [Serializable]
    public class LocLabel
    {
        public string Label { get; set; }
    }

    /// <summary>
    /// UpdateRelationshipRequest declares this base, so the subclass chosen goes out as xsi:type.
    /// IsCustomRelationship is a CrmBoolean reference and is omitted when null.
    /// </summary>
    [XmlType(Namespace = MetadataService.MetaNs)]
    [XmlInclude(typeof(OneToManyMetadata)), XmlInclude(typeof(ManyToManyMetadata))]
    [Serializable]
    public abstract class RelationshipMetadata
    {
        public string SchemaName { get; set; }
        public CrmBoolean IsCustomRelationship { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    public class OneToManyMetadata : RelationshipMetadata
    {
        public CrmAssociatedMenuBehavior AssociatedMenuBehavior { get; set; }
        public string ReferencedEntity { get; set; }
        public string ReferencingEntity { get; set; }
        public string ReferencingAttribute { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    public class ManyToManyMetadata : RelationshipMetadata
    {
        public CrmAssociatedMenuBehavior Entity1AssociatedMenuBehavior { get; set; }
        public CrmAssociatedMenuBehavior Entity2AssociatedMenuBehavior { get; set; }
        public string Entity1LogicalName { get; set; }
        public string Entity2LogicalName { get; set; }
        public string IntersectEntityName { get; set; }
    }

    /// <summary>
    /// Wrapping the enum in a class lets a null reference leave the element out. A bare enum
    /// property would always be written, defaulting to UseCollectionName.
    /// </summary>
    [XmlType(Namespace = MetadataService.MetaNs)]
    [Serializable]
    public class CrmAssociatedMenuBehavior
    {
        /// <summary>
        /// XmlText writes the enum member name, for example DoNotDisplay, as the element's text.
        /// </summary>
        [XmlText]
        public AssociatedMenuBehavior Value { get; set; }
    }

    [XmlType(Namespace = MetadataService.MetaNs)]
    public enum AssociatedMenuBehavior { UseCollectionName, DoNotDisplay }
}
