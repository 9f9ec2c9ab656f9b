// Stands in for the Microsoft Dynamics CRM 4.0 SDK type proxy (microsoft.crm.sdktypeproxy.dll):
// the CrmService web service client, its messages and the typed entities the plug-ins name, with
// the XML names of CRM's 2007 web service. The metadata namespaces hold one placeholder type each.
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Win32;

namespace Microsoft.Crm.Sdk
{
    /// <summary>The SOAP header naming the organization a call is for.</summary>
    [XmlType(Namespace = Ns.Core)]
    [XmlRoot(Namespace = Ns.Core, IsNullable = false)]
    public class CrmAuthenticationToken : SoapHeader
    {
        /// <summary>
        /// Only OrganizationName here; the SDK's token also carries AuthenticationType and
        /// CallerId.
        /// </summary>
        public string OrganizationName { get; set; }
    }
}

namespace Microsoft.Crm.Sdk.Metadata
{
    public enum EntityItems
    {
        /// <summary>
        /// Only EntityOnly here; the SDK's EntityItems has other members as well, such as All.
        /// </summary>
        EntityOnly
    }
}

namespace Microsoft.Crm.SdkTypeProxy.Metadata
{
    public abstract class MetadataServiceRequest
    {
    }
}

namespace Microsoft.Crm.SdkTypeProxy
{
    /// <summary>
    /// The SDK's ICrmService also has RetrieveMultiple and Fetch; here queries go through Execute
    /// with a RetrieveMultipleRequest.
    /// </summary>
    public interface ICrmService
    {
        Response Execute(Request request);
        Guid Create(BusinessEntity entity);
        void Update(BusinessEntity entity);
        void Delete(string entityName, Guid id);
        BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet);
    }

    /// <summary>Client of CRM's 2007/CrmService.asmx; its Url is ServerUrl from HKLM\Software\Microsoft\MSCRM.</summary>
    [WebServiceBinding(Name = "CrmServiceSoap", Namespace = Ns.Service)]
    public class CrmService : SoapHttpClientProtocol, ICrmService
    {
        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        public CrmService()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM");
            if (key != null) Url = key.GetValue("ServerUrl") + "/2007/CrmService.asmx";
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns.Service + "/Execute", RequestNamespace = Ns.Service, ResponseNamespace = Ns.Service, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Response Execute(Request request)
        {
            return (Response)Invoke("Execute", new object[] { request })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns.Service + "/Create", RequestNamespace = Ns.Service, ResponseNamespace = Ns.Service, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid Create(BusinessEntity entity)
        {
            return (Guid)Invoke("Create", new object[] { entity })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns.Service + "/Update", RequestNamespace = Ns.Service, ResponseNamespace = Ns.Service, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Update(BusinessEntity entity)
        {
            Invoke("Update", new object[] { entity });
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns.Service + "/Delete", RequestNamespace = Ns.Service, ResponseNamespace = Ns.Service, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Delete(string entityName, Guid id)
        {
            Invoke("Delete", new object[] { entityName, id });
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns.Service + "/Retrieve", RequestNamespace = Ns.Service, ResponseNamespace = Ns.Service, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet)
        {
            return (BusinessEntity)Invoke("Retrieve", new object[] { entityName, id, columnSet })[0];
        }
    }

    /// <summary>
    /// Only the Retrieve, RetrieveMultiple and WhoAmI messages here, of the many the SDK defines.
    /// </summary>
    [XmlType(Namespace = Ns.Service)]
    [XmlInclude(typeof(RetrieveRequest)), XmlInclude(typeof(RetrieveMultipleRequest)), XmlInclude(typeof(WhoAmIRequest))]
    public abstract class Request
    {
    }

    [XmlType(Namespace = Ns.Service)]
    [XmlInclude(typeof(RetrieveResponse)), XmlInclude(typeof(RetrieveMultipleResponse)), XmlInclude(typeof(WhoAmIResponse))]
    public abstract class Response
    {
    }

    [XmlType(Namespace = Ns.Service)]
    [XmlInclude(typeof(TargetRetrieveDynamic)), XmlInclude(typeof(TargetRetrieveOrganization))]
    public abstract class TargetRetrieve
    {
    }

    [XmlType(Namespace = Ns.Service)]
    public class TargetRetrieveDynamic : TargetRetrieve
    {
        public string EntityName { get; set; }
        public Guid EntityId { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class TargetRetrieveOrganization : TargetRetrieve
    {
        public Guid EntityId { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class RetrieveRequest : Request
    {
        public TargetRetrieve Target { get; set; }
        public ColumnSetBase ColumnSet { get; set; }
        public bool ReturnDynamicEntities { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class RetrieveResponse : Response
    {
        public BusinessEntity BusinessEntity { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class RetrieveMultipleRequest : Request
    {
        public QueryBase Query { get; set; }
        public bool ReturnDynamicEntities { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class RetrieveMultipleResponse : Response
    {
        public BusinessEntityCollection BusinessEntityCollection { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class WhoAmIRequest : Request
    {
    }

    [XmlType(Namespace = Ns.Service)]
    public class WhoAmIResponse : Response
    {
        /// <summary>
        /// Only OrganizationId here; the SDK's WhoAmIResponse also returns UserId and
        /// BusinessUnitId.
        /// </summary>
        public Guid OrganizationId { get; set; }
    }

    public enum EntityName
    {
        /// <summary>
        /// Only seven names here; the SDK's EntityName lists every system entity.
        /// </summary>
        calendar, invoice, invoicedetail, quote, quotedetail, salesorder, salesorderdetail
    }

    [XmlType(Namespace = Ns.Service)]
    public class organization : BusinessEntity
    {
        public UniqueIdentifier businessclosurecalendarid { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class calendar : BusinessEntity
    {
        [XmlArrayItem(IsNullable = false)]
        public calendarrule[] calendarrules { get; set; }
    }

    [XmlType(Namespace = Ns.Service)]
    public class calendarrule : BusinessEntity
    {
        public CrmNumber duration { get; set; }
        public string name { get; set; }
        public CrmDateTime starttime { get; set; }
    }
}
