using System;
using System.Linq.Expressions;
using Microsoft.Win32;
using BRIVELIX.WebServiceWrapper.ClientService;
using BRIVELIX.WebServiceWrapper.Common;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.CrmSdk.Discovery;
using BRIVELIX.WebServiceWrapper.MetadataSdk;

namespace BRIVELIX.WebServiceWrapper
{
    /// <summary>
    /// The CRM services of one organization, at the ServerUrl of HKLM\Software\Microsoft\MSCRM,
    /// called with the process's Windows (AD) credentials.
    /// </summary>
    public class CrmWrapper
    {
        private CrmService _crmService;
        private MetadataService _metaService;

        public CrmService crmService
        {
            get { return this._crmService; }
        }

        public MetadataService metaService
        {
            get { return this._metaService; }
        }

        public BeyondClientService clientService { get; set; }

        public CrmWrapper(string orgName)
        {
            string serverUrl = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM").GetValue("ServerUrl").ToString();
            CrmAuthenticationToken token = new CrmAuthenticationToken();
            token.AuthenticationType = AuthenticationType.AD;
            token.OrganizationName = orgName;

            this._crmService = new CrmService();
            this._crmService.Url = serverUrl + CrmServicePaths.CrmService;
            this._crmService.CrmAuthenticationTokenValue = token;
            this._crmService.UseDefaultCredentials = true;

            this._metaService = new MetadataService();
            this._metaService.Url = serverUrl + CrmServicePaths.MetadataService;
            this._metaService.CrmAuthenticationTokenValue = token;
            this._metaService.UseDefaultCredentials = true;
        }

        /// <summary>The organizations the discovery service at discoveryUrl lists for this user.</summary>
        public static OrganizationDetail[] GetOrgs(string discoveryUrl)
        {
            CrmDiscoveryService discovery = new CrmDiscoveryService();
            discovery.Url = discoveryUrl;
            discovery.UseDefaultCredentials = true;
            RetrieveOrganizationsResponse response = (RetrieveOrganizationsResponse)discovery.Execute(new RetrieveOrganizationsRequest());
            return response.OrganizationDetails;
        }
    }

    public static class CrmCommon
    {
        /// <summary>
        /// The attribute logical name a property lambda names (p =&gt; p.obvaza_name gives
        /// "obvaza_name"); a value-type property arrives wrapped in a Convert node.
        /// </summary>
        public static string GetNameFor<T>(Expression<Func<T, object>> property)
        {
            Expression body = property.Body;
            if (body.NodeType == ExpressionType.Convert)
            {
                body = ((UnaryExpression)body).Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
