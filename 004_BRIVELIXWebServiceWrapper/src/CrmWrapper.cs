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
        public CrmService crmService { get; }

        public MetadataService metaService { get; }

        public BeyondClientService clientService { get; set; }

        public CrmWrapper(string orgName)
        {
            string serverUrl = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\MSCRM").GetValue("ServerUrl").ToString();
            CrmAuthenticationToken token = new CrmAuthenticationToken { AuthenticationType = AuthenticationType.AD, OrganizationName = orgName };
            this.crmService = new CrmService { Url = serverUrl + CrmServicePaths.CrmService, CrmAuthenticationTokenValue = token, UseDefaultCredentials = true };
            this.metaService = new MetadataService { Url = serverUrl + CrmServicePaths.MetadataService, CrmAuthenticationTokenValue = token, UseDefaultCredentials = true };
        }

        /// <summary>The organizations the discovery service at discoveryUrl lists for this user.</summary>
        public static OrganizationDetail[] GetOrgs(string discoveryUrl)
        {
            CrmDiscoveryService discovery = new CrmDiscoveryService { Url = discoveryUrl, UseDefaultCredentials = true };
            return ((RetrieveOrganizationsResponse)discovery.Execute(new RetrieveOrganizationsRequest())).OrganizationDetails;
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
