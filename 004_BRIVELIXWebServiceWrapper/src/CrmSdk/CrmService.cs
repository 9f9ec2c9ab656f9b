/*
 * SOAP client for the CRM 2007 CrmService: each public method wraps one web method, hands its
 * arguments to Invoke and casts the first returned value. Every method sends the
 * CrmAuthenticationTokenValue field as a SOAP header, so the caller fills that token, and sets
 * Url, which nothing here sets, before any call. Requests use the wrapped document/literal style,
 * so each call is an element named after the method holding one element per parameter.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    // The CRM 2007 CrmService SOAP client (document/literal) and its authentication header.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/CoreTypes")]
    [XmlRoot(Namespace = "http://schemas.microsoft.com/crm/2007/CoreTypes", IsNullable = false)]
    public class CrmAuthenticationToken : SoapHeader
    {
        /// <summary>
        /// Both go out as child elements of the header in the CoreTypes namespace, and the header
        /// is written with every call below.
        /// </summary>
        public int AuthenticationType { get; set; }
        public string OrganizationName { get; set; }
    }

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "CrmServiceSoap", Namespace = CrmService.Ns)]
    public class CrmService : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/crm/2007/WebServices";

        /// <summary>
        /// The SoapHeader attributes below refer to this field by its name as a string, so renaming
        /// it breaks the binding; whatever it holds at call time is what is sent.
        /// </summary>
        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/Execute", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Response Execute(Request request)
        {
            // With the wrapped style each parameter becomes an element named after it, so renaming
            // a parameter such as request, entityName, id, columnSet, query or entity changes the
            // XML sent; Invoke returns the result values in an array whose first item is the
            // return value.
            return (Response)this.Invoke("Execute", new object[] { request })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/Retrieve", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet)
        {
            // The record comes back as whichever BusinessEntity subclass the response's xsi:type
            // names, so the caller casts it, e.g. to obvaza_q_project.
            return (BusinessEntity)this.Invoke("Retrieve", new object[] { entityName, id, columnSet })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/RetrieveMultiple", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public BusinessEntityCollection RetrieveMultiple(QueryBase query)
        {
            // The result's BusinessEntities hold the matched records, each typed by its own
            // xsi:type.
            return (BusinessEntityCollection)this.Invoke("RetrieveMultiple", new object[] { query })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/Create", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid Create(BusinessEntity entity)
        {
            // Returns the Guid CRM gives the new record.
            return (Guid)this.Invoke("Create", new object[] { entity })[0];
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/Update", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Update(BusinessEntity entity)
        {
            // Update and Delete return nothing, so a fault from the server reaches the caller only
            // as the SoapException Invoke throws.
            this.Invoke("Update", new object[] { entity });
        }

        [SoapHeader("CrmAuthenticationTokenValue")]
        [SoapDocumentMethod(Ns + "/Delete", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Delete(string entityName, Guid id)
        {
            this.Invoke("Delete", new object[] { entityName, id });
        }
    }
}
