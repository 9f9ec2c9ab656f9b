// Stand-in for the Microsoft Dynamics CRM 4.0 web services (2007 endpoint): CrmService, MetadataService and the AD
// CrmDiscoveryService, document/literal SOAP on 004's own types. The authentication token is accepted as sent;
// plug-ins are not run.
using System;
using System.Linq;
using System.Reflection;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using Discovery = BRIVELIX.WebServiceWrapper.CrmSdk.Discovery;

namespace CrmServer
{
    /// <summary>The SDK's dynamic retrieve target, as the plug-ins' CRM SDK sends it (004's callers never do).</summary>
    [XmlType(Namespace = Store.Ns)]
    public class TargetRetrieveDynamic : TargetRetrieve
    {
        public string EntityName { get; set; }
        public Guid EntityId { get; set; }
    }

    [WebService(Namespace = Store.Ns)]
    [XmlInclude(typeof(TargetRetrieveDynamic))]
    public class CrmService : WebService
    {
        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public Response Execute(Request request)
        {
            return Store.Run(() => Messages.Execute(request));
        }

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public BusinessEntity Retrieve(string entityName, Guid id, ColumnSetBase columnSet)
        {
            return Store.Run(() => Records.ToEntity(Store.Find(entityName, id), columnSet, false));
        }

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public BusinessEntityCollection RetrieveMultiple(QueryBase query)
        {
            return Store.Run(() => Query.Run(query, false));
        }

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public Guid Create(BusinessEntity entity)
        {
            return Store.Run(() => Store.Create(Records.ToRec(entity)));
        }

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public void Update(BusinessEntity entity)
        {
            Store.Run(() => { Store.Update(Records.ToRec(entity)); return 0; });
        }

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public void Delete(string entityName, Guid id)
        {
            Store.Run(() => { Store.Delete(entityName, id); return 0; });
        }
    }

    [WebService(Namespace = Store.Ns)]
    public class MetadataService : WebService
    {
        public CrmAuthenticationToken CrmAuthenticationTokenValue;

        [WebMethod, SoapHeader("CrmAuthenticationTokenValue")]
        public MetadataServiceResponse Execute(MetadataServiceRequest request)
        {
            return Store.Run(() => Metadata.Execute(request));
        }
    }

    [WebService(Namespace = Ns)]
    public class CrmDiscoveryService : WebService
    {
        const string Ns = "http://schemas.microsoft.com/crm/2007/CrmDiscoveryService";

        /// <summary>RetrieveOrganizations: the one organization, with its service URLs on this server.</summary>
        [WebMethod]
        public Discovery.Response Execute(Discovery.Request request)
        {
            string url = "http://" + Context.Request.Headers["Host"] + Context.Request.ApplicationPath.TrimEnd('/');
            // Whatever the request type, this always answers with the organization list, whereas
            // the CRM discovery service answers each discovery request with its own response.
            return Store.Run(() => new Discovery.RetrieveOrganizationsResponse
            {
                OrganizationDetails = new[] { new Discovery.OrganizationDetail { OrganizationId = Store.S.OrganizationId, OrganizationName = Store.OrgName,
                    FriendlyName = System.Configuration.ConfigurationManager.AppSettings["FriendlyName"],
                    CrmServiceUrl = url + "/2007/CrmService.asmx", CrmMetadataServiceUrl = url + "/2007/MetadataService.asmx" } }
            });
        }
    }

    /// <summary>The Execute requests 001, 002 and 003 send, each doing CRM's work.</summary>
    public static class Messages
    {
        // The entity a request or target type names: TargetOwnedOBVAZA_q_projectjob, SetStateServiceAppointmentRequest, ...
        static string EntityOf(object o, string prefix, string suffix)
        {
            string n = o.GetType().Name;
            return n.Substring(prefix.Length, n.Length - prefix.Length - suffix.Length).ToLowerInvariant();
        }

        static Guid EntityId(object o)
        {
            return (Guid)o.GetType().GetProperty("EntityId").GetValue(o, null);
        }

        // The (empty) response class of a request.
        static Response Done(Request request)
        {
            return (Response)Activator.CreateInstance(typeof(Response).Assembly.GetType(request.GetType().FullName.Replace("Request", "Response")));
        }

        public static Response Execute(Request request)
        {
            if (request is WhoAmIRequest) return new WhoAmIResponse { UserId = Store.S.UserId, OrganizationId = Store.S.OrganizationId };
            RetrieveRequest retrieve = request as RetrieveRequest;
            if (retrieve != null)
            {
                TargetRetrieveDynamic dynamic = retrieve.Target as TargetRetrieveDynamic;
                string entity = dynamic != null ? dynamic.EntityName : EntityOf(retrieve.Target, "TargetRetrieve", "");
                return new RetrieveResponse { BusinessEntity = Records.ToEntity(Store.Find(entity, EntityId(retrieve.Target)), retrieve.ColumnSet, dynamic != null) };
            }
            RetrieveMultipleRequest multiple = request as RetrieveMultipleRequest;
            if (multiple != null) return new RetrieveMultipleResponse { BusinessEntityCollection = Query.Run(multiple.Query, multiple.ReturnDynamicEntities) };
            ExportXmlRequest export = request as ExportXmlRequest;
            if (export != null) return new ExportXmlResponse { ExportXml = Metadata.Export(export.ParameterXml) };
            ExportCompressedAllXmlRequest exportAll = request as ExportCompressedAllXmlRequest;
            if (exportAll != null) return new ExportCompressedAllXmlResponse { ExportCompressedXml = Metadata.ExportCompressedAll(exportAll.EmbeddedFileName) };
            // PublishAllXmlRequest gets its empty response with no work done, whereas CRM
            // publishes the imported customizations at that point. Any request not listed here
            // raises a fault, though CRM supports it.
            if (request is ImportAllXmlRequest) Metadata.Import(((ImportAllXmlRequest)request).CustomizationXml);
            else if (request is ImportCompressedAllXmlRequest) Metadata.ImportCompressed(((ImportCompressedAllXmlRequest)request).CompressedCustomizationXml);
            else if (request is AssignRequest) Assign((AssignRequest)request);
            else if (request is AssociateEntitiesRequest) Associate((AssociateEntitiesRequest)request);
            else if (request is RegisterSolutionRequest) Register((RegisterSolutionRequest)request);
            else if (request is UnregisterSolutionRequest) Unregister(((UnregisterSolutionRequest)request).PluginAssemblyId);
            else if (request.GetType().Name.StartsWith("SetState")) SetState(request);
            else if (!(request is PublishAllXmlRequest)) throw Store.Fault("The request " + request.GetType().Name + " is not supported.");
            return Done(request);
        }

        static void Assign(AssignRequest request)
        {
            string entity = EntityOf(request.Target, "TargetOwned", "");
            // Only the named record changes owner here. CRM also reassigns related records, as the
            // assign cascade setting of each relationship directs.
            Store.Update(Rec.Of(entity, Metadata.PrimaryKey(entity), new Key(EntityId(request.Target)), "ownerid", new Owner("systemuser", request.Assignee.PrincipalId)));
        }

        // The link is kept as a record of the relationship's intersect entity.
        static void Associate(AssociateEntitiesRequest request)
        {
            System.Xml.XmlElement r = Metadata.Relationship(request.RelationshipName);
            Store.Find(request.Moniker1.Name, request.Moniker1.Id);
            Store.Find(request.Moniker2.Name, request.Moniker2.Id);
            Rec link = Rec.Of(r["IntersectEntityName"].InnerText, Metadata.PrimaryKey(request.Moniker1.Name), new Key(request.Moniker1.Id),
                Metadata.PrimaryKey(request.Moniker2.Name), new Key(request.Moniker2.Id));
            link.Id = Guid.NewGuid();
            Store.S.Records.Add(link);
            Store.Save();
        }

        // SetState<Entity>Request: EntityId, the state enum and the status.
        static void SetState(Request request)
        {
            PropertyInfo[] p = request.GetType().GetProperties();
            string entity = EntityOf(request, "SetState", "Request");
            Store.Find(entity, EntityId(request)).Set("statecode", p.First(x => x.PropertyType.IsEnum).GetValue(request, null).ToString());
            // The status is stored exactly as sent. CRM treats a status of -1 as the default
            // status of the new state and rejects a status that does not belong to that state.
            Store.Update(Rec.Of(entity, Metadata.PrimaryKey(entity), new Key(EntityId(request)), "statuscode", new Status((int)p.First(x => x.Name.EndsWith("Status")).GetValue(request, null))));
        }

        // The assembly, its steps and their images as pluginassembly, sdkmessageprocessingstep(image) records.
        static void Register(RegisterSolutionRequest request)
        {
            Rec assembly = Records.ToRec(request.PluginAssembly);
            string name = (string)assembly.Get("name");
            if (Store.S.Records.Exists(x => x.Entity == "pluginassembly" && (string)x.Get("name") == name))
                throw Store.Fault("A plug-in assembly with the name '" + name + "' is already registered.");
            Guid id = Store.Create(assembly);
            foreach (SdkMessageProcessingStepRegistration s in request.Steps ?? new SdkMessageProcessingStepRegistration[0])
            {
                Guid step = Store.Create(Rec.Of("sdkmessageprocessingstep", "name", s.PluginTypeName + ": " + s.MessageName + " of " + s.PrimaryEntityName,
                    "description", s.Description, "messagename", s.MessageName, "primaryentityname", s.PrimaryEntityName, "plugintypename", s.PluginTypeName,
                    "plugintypefriendlyname", s.PluginTypeFriendlyName, "stage", new Picklist(s.Stage), "mode", new Picklist(s.Mode),
                    "supporteddeployment", new Picklist(s.SupportedDeployment), "pluginassemblyid", new Lookup("pluginassembly", id)));
                foreach (SdkMessageProcessingStepImageRegistration i in s.Images ?? new SdkMessageProcessingStepImageRegistration[0])
                    Store.Create(Rec.Of("sdkmessageprocessingstepimage", "entityalias", i.EntityAlias, "imagetype", new Picklist(i.ImageType),
                        "attributes", string.Join(",", i.Attributes ?? new string[0]), "messagepropertyname", i.MessagePropertyName,
                        "sdkmessageprocessingstepid", new Lookup("sdkmessageprocessingstep", step)));
            }
        }

        static void Unregister(Guid assemblyId)
        {
            Store.Find("pluginassembly", assemblyId);
            Func<Rec, string, Guid, bool> refers = (r, attribute, id) => r.Get(attribute) is Lookup && ((Lookup)r.Get(attribute)).Value == id;
            var steps = Store.S.Records.Where(r => r.Entity == "sdkmessageprocessingstep" && refers(r, "pluginassemblyid", assemblyId)).Select(r => r.Id).ToList();
            Store.S.Records.RemoveAll(r => r.Id == assemblyId || steps.Contains(r.Id) || steps.Any(s => refers(r, "sdkmessageprocessingstepid", s)));
            Store.Save();
        }
    }
}
