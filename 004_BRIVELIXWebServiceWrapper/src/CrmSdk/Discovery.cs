/*
 * SOAP client of the CRM discovery service: a caller sends a RetrieveOrganizationsRequest through
 * Execute and casts the result to RetrieveOrganizationsResponse to read the organizations. No SOAP
 * header is declared, unlike CrmService, and Url is left to the caller. The abstract Request and
 * Response each carry XmlInclude for their one subclass, so the concrete types travel under
 * xsi:type.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk.Discovery
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    // The CRM 2007 discovery service client (AD), which lists the organizations of the server.

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "CrmDiscoveryServiceSoap", Namespace = CrmDiscoveryService.Ns)]
    public class CrmDiscoveryService : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/crm/2007/CrmDiscoveryService";

        [SoapDocumentMethod(Ns + "/Execute", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Response Execute(Request request)
        {
            // Invoke's first result is the response, typed only as the abstract Response.
            return (Response)this.Invoke("Execute", new object[] { request })[0];
        }
    }

    [XmlType(Namespace = CrmDiscoveryService.Ns)]
    [XmlInclude(typeof(RetrieveOrganizationsRequest))]
    [Serializable]
    public abstract class Request
    {
    }

    [XmlType(Namespace = CrmDiscoveryService.Ns)]
    [XmlInclude(typeof(RetrieveOrganizationsResponse))]
    [Serializable]
    public abstract class Response
    {
    }

    [XmlType(Namespace = CrmDiscoveryService.Ns)]
    public class RetrieveOrganizationsRequest : Request { }

    [XmlType(Namespace = CrmDiscoveryService.Ns)]
    public class RetrieveOrganizationsResponse : Response
    {
        /// <summary>
        /// Each organization is one OrganizationDetail element inside OrganizationDetails.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public OrganizationDetail[] OrganizationDetails { get; set; }
    }

    [XmlType(Namespace = CrmDiscoveryService.Ns)]
    [Serializable]
    public class OrganizationDetail
    {
        /// <summary>
        /// CrmServiceUrl is the address a CrmService proxy for that organization takes as Url, and
        /// OrganizationName is the value for its token's OrganizationName; FriendlyName is the
        /// display name.
        /// </summary>
        public Guid OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public string FriendlyName { get; set; }
        public string CrmServiceUrl { get; set; }
        public string CrmMetadataServiceUrl { get; set; }
    }
}
