/*
 * Defines the XML-serializable message classes for the CRM web service: abstract Request and
 * Response bases, one concrete pair per operation, the abstract targets some requests point at,
 * and the records a plug-in registration carries. Each concrete request and response class is
 * listed in an XmlInclude on its abstract base. That lets XmlSerializer write and read it wherever
 * only the base type is declared, tagging the element with xsi:type. Every request class has a
 * response class with the same stem, and all types share one XML namespace, so element names line
 * up with the service schema.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Xml.Serialization;

    // The requests and responses callers send through CrmService.Execute, with their targets and
    // the plug-in registration types.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [XmlInclude(typeof(WhoAmIRequest)), XmlInclude(typeof(RetrieveRequest)), XmlInclude(typeof(RetrieveMultipleRequest))]
    [XmlInclude(typeof(AssignRequest)), XmlInclude(typeof(AssociateEntitiesRequest)), XmlInclude(typeof(SetStateServiceAppointmentRequest))]
    [XmlInclude(typeof(SetStateOBVAZA_q_projectRequest)), XmlInclude(typeof(SetStateOBVAZA_q_projecttaskRequest))]
    [XmlInclude(typeof(SetStateOBVAZA_q_projectjobRequest)), XmlInclude(typeof(SetStateOBVAZA_q_projectexpenseRequest))]
    [XmlInclude(typeof(SetStateOBVAZA_q_projectbillingRequest)), XmlInclude(typeof(SetStateOBVAZA_q_projecttaskdependencyRequest))]
    [XmlInclude(typeof(SetStateOBVAZA_qprogressreportRequest)), XmlInclude(typeof(SetStateOBVAZA_qprojectriskRequest))]
    [XmlInclude(typeof(ExportXmlRequest)), XmlInclude(typeof(ExportCompressedAllXmlRequest)), XmlInclude(typeof(ImportAllXmlRequest))]
    [XmlInclude(typeof(ImportCompressedAllXmlRequest)), XmlInclude(typeof(PublishAllXmlRequest))]
    [XmlInclude(typeof(RegisterSolutionRequest)), XmlInclude(typeof(UnregisterSolutionRequest))]
    [Serializable]
    public abstract class Request
    {
    }

    /// <summary>
    /// Mirrors Request's include list, one response per request. A reply whose xsi:type names a
    /// class missing here cannot be deserialized, so a new operation needs entries on both bases.
    /// Response classes with no properties carry no data to read.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [XmlInclude(typeof(WhoAmIResponse)), XmlInclude(typeof(RetrieveResponse)), XmlInclude(typeof(RetrieveMultipleResponse))]
    [XmlInclude(typeof(AssignResponse)), XmlInclude(typeof(AssociateEntitiesResponse)), XmlInclude(typeof(SetStateServiceAppointmentResponse))]
    [XmlInclude(typeof(SetStateOBVAZA_q_projectResponse)), XmlInclude(typeof(SetStateOBVAZA_q_projecttaskResponse))]
    [XmlInclude(typeof(SetStateOBVAZA_q_projectjobResponse)), XmlInclude(typeof(SetStateOBVAZA_q_projectexpenseResponse))]
    [XmlInclude(typeof(SetStateOBVAZA_q_projectbillingResponse)), XmlInclude(typeof(SetStateOBVAZA_q_projecttaskdependencyResponse))]
    [XmlInclude(typeof(SetStateOBVAZA_qprogressreportResponse)), XmlInclude(typeof(SetStateOBVAZA_qprojectriskResponse))]
    [XmlInclude(typeof(ExportXmlResponse)), XmlInclude(typeof(ExportCompressedAllXmlResponse)), XmlInclude(typeof(ImportAllXmlResponse))]
    [XmlInclude(typeof(ImportCompressedAllXmlResponse)), XmlInclude(typeof(PublishAllXmlResponse))]
    [XmlInclude(typeof(RegisterSolutionResponse)), XmlInclude(typeof(UnregisterSolutionResponse))]
    [Serializable]
    public abstract class Response
    {
    }

    /// <summary>
    /// Abstract target for RetrieveRequest. Only TargetRetrieveOrganization is included, so it is
    /// the only target this code can serialize into RetrieveRequest.Target; another target needs
    /// its own subclass and XmlInclude here.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [XmlInclude(typeof(TargetRetrieveOrganization))]
    [Serializable]
    public abstract class TargetRetrieve
    {
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class TargetRetrieveOrganization : TargetRetrieve { public Guid EntityId { get; set; } }

    /// <summary>
    /// Abstract target for AssignRequest. Both subclasses carry just a Guid, so the subclass
    /// chosen, written as xsi:type, is the only part of the target that tells the two entity types
    /// apart.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [XmlInclude(typeof(TargetOwnedOBVAZA_q_projectjob)), XmlInclude(typeof(TargetOwnedServiceAppointment))]
    [Serializable]
    public abstract class TargetOwned
    {
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class TargetOwnedOBVAZA_q_projectjob : TargetOwned { public Guid EntityId { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class TargetOwnedServiceAppointment : TargetOwned { public Guid EntityId { get; set; } }

    /// <summary>
    /// Used as AssignRequest.Assignee. PrincipalId and Type are value types, so both are always
    /// written, even when left at their defaults.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public class SecurityPrincipal
    {
        public Guid PrincipalId { get; set; }
        public SecurityPrincipalType Type { get; set; }
    }

    /// <summary>
    /// Has no properties, so the request element carries only its xsi:type; the answer is read from
    /// WhoAmIResponse's two Guids.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class WhoAmIRequest : Request { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class WhoAmIResponse : Response
    {
        public Guid UserId { get; set; }
        public Guid OrganizationId { get; set; }
    }

    /// <summary>
    /// Target and ColumnSet are declared as abstract or base types, so their concrete subclasses
    /// travel with xsi:type and must be known to the serializer.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class RetrieveRequest : Request
    {
        public TargetRetrieve Target { get; set; }
        public ColumnSetBase ColumnSet { get; set; }
    }

    /// <summary>
    /// BusinessEntity is declared as the base, so the object created is whatever subclass the
    /// reply's xsi:type names, provided the serializer knows that subclass.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class RetrieveResponse : Response { public BusinessEntity BusinessEntity { get; set; } }

    /// <summary>
    /// Query is declared as QueryBase, so a concrete query subclass is sent with xsi:type.
    /// ReturnDynamicEntities is a bool, so it is always written, and it is false when not set.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class RetrieveMultipleRequest : Request
    {
        public QueryBase Query { get; set; }
        public bool ReturnDynamicEntities { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class RetrieveMultipleResponse : Response { public BusinessEntityCollection BusinessEntityCollection { get; set; } }

    /// <summary>
    /// Both properties are references. A null Assignee or Target is left out of the XML entirely
    /// rather than sent empty, because XmlSerializer omits null reference members that are not
    /// marked nullable.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class AssignRequest : Request
    {
        public SecurityPrincipal Assignee { get; set; }
        public TargetOwned Target { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class AssignResponse : Response { }

    /// <summary>
    /// RelationshipName is a string sent exactly as given, with no check here against the two
    /// monikers.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class AssociateEntitiesRequest : Request
    {
        public Moniker Moniker1 { get; set; }
        public Moniker Moniker2 { get; set; }
        public string RelationshipName { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class AssociateEntitiesResponse : Response { }

    /// <summary>
    /// The state is an enum, written by its member name, and the status is a plain int, written as
    /// its number. Nothing here checks that the two belong together.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateServiceAppointmentRequest : Request
    {
        public Guid EntityId { get; set; }
        public ServiceAppointmentState ServiceAppointmentState { get; set; }
        public int ServiceAppointmentStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateServiceAppointmentResponse : Response { }

    /// <summary>
    /// This class and the seven SetState classes after it follow the ServiceAppointment pattern,
    /// one per custom entity. The XML element names come from the property names, so renaming a
    /// property changes what is sent.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_q_projectState OBVAZA_q_projectState { get; set; }
        public int OBVAZA_q_projectStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projecttaskRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_q_projecttaskState OBVAZA_q_projecttaskState { get; set; }
        public int OBVAZA_q_projecttaskStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projecttaskResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectjobRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_q_projectjobState OBVAZA_q_projectjobState { get; set; }
        public int OBVAZA_q_projectjobStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectjobResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectexpenseRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_q_projectexpenseState OBVAZA_q_projectexpenseState { get; set; }
        public int OBVAZA_q_projectexpenseStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectexpenseResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectbillingRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_q_projectbillingState OBVAZA_q_projectbillingState { get; set; }
        public int OBVAZA_q_projectbillingStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projectbillingResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projecttaskdependencyRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_q_projecttaskdependencyState OBVAZA_q_projecttaskdependencyState { get; set; }
        public int OBVAZA_q_projecttaskdependencyStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_q_projecttaskdependencyResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_qprogressreportRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_qprogressreportState OBVAZA_qprogressreportState { get; set; }
        public int OBVAZA_qprogressreportStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_qprogressreportResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_qprojectriskRequest : Request
    {
        public Guid EntityId { get; set; }
        public OBVAZA_qprojectriskState OBVAZA_qprojectriskState { get; set; }
        public int OBVAZA_qprojectriskStatus { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class SetStateOBVAZA_qprojectriskResponse : Response { }

    /// <summary>
    /// ParameterXml is a string, so any XML it holds is escaped as text inside one element, not
    /// embedded as child elements. ExportXmlResponse returns its result the same way.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ExportXmlRequest : Request { public string ParameterXml { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ExportXmlResponse : Response { public string ExportXml { get; set; } }

    /// <summary>
    /// The reply's ExportCompressedXml is a byte array, which XmlSerializer writes and reads as
    /// base64 text.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ExportCompressedAllXmlRequest : Request { public string EmbeddedFileName { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ExportCompressedAllXmlResponse : Response { public byte[] ExportCompressedXml { get; set; } }

    /// <summary>
    /// CustomizationXml is escaped as text like ParameterXml. ImportCompressedAllXmlRequest takes
    /// its content as a byte array instead, sent as base64.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ImportAllXmlRequest : Request { public string CustomizationXml { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ImportAllXmlResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ImportCompressedAllXmlRequest : Request { public byte[] CompressedCustomizationXml { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class ImportCompressedAllXmlResponse : Response { }

    /// <summary>
    /// Carries no properties; it and its response are bare markers whose xsi:type alone selects the
    /// operation.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class PublishAllXmlRequest : Request { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class PublishAllXmlResponse : Response { }

    /// <summary>
    /// Nests three levels: the pluginassembly, its steps, and each step's images.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class RegisterSolutionRequest : Request
    {
        public pluginassembly PluginAssembly { get; set; }
        /// <summary>
        /// IsNullable = false on the items means a null entry in Steps is left out rather than
        /// written as an xsi:nil element.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public SdkMessageProcessingStepRegistration[] Steps { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class RegisterSolutionResponse : Response { }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class UnregisterSolutionRequest : Request { public Guid PluginAssemblyId { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public class UnregisterSolutionResponse : Response { }

    /// <summary>
    /// The string fields are sent as given, and Stage, SupportedDeployment and Mode as bare ints
    /// with no enum or range check. A value the service rejects therefore shows up only when the
    /// request is executed.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public class SdkMessageProcessingStepRegistration
    {
        public string MessageName { get; set; }
        public string PrimaryEntityName { get; set; }
        public string PluginTypeName { get; set; }
        public string PluginTypeFriendlyName { get; set; }
        public string Description { get; set; }
        public int Stage { get; set; }
        public int SupportedDeployment { get; set; }
        public int Mode { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public SdkMessageProcessingStepImageRegistration[] Images { get; set; }
    }

    /// <summary>
    /// ImageType is a bare int like the step's numeric fields; EntityAlias and MessagePropertyName
    /// are sent as given.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public class SdkMessageProcessingStepImageRegistration
    {
        public int ImageType { get; set; }
        public string EntityAlias { get; set; }
        /// <summary>
        /// Each name is written as an element called Attribute inside the Attributes wrapper, in
        /// place of the default item name string.
        /// </summary>
        [XmlArrayItem("Attribute", IsNullable = false)]
        public string[] Attributes { get; set; }
        public string MessagePropertyName { get; set; }
    }
}
