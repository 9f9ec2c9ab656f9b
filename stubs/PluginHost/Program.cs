// Stands in for the plug-in pipeline of the Microsoft Dynamics CRM 4.0 server: runs one step of
// OBVAZA.ProjectPlugins on one record of the CRM stand-in, with the context CRM would hand it.
using System;
using System.Linq;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;

namespace PluginHost
{
    public class PluginContext : IPluginExecutionContext
    {
        private readonly ICrmService service;
        public PluginContext(ICrmService service) { this.service = service; }
        public PropertyBag InputParameters { get; } = new PropertyBag();
        public PropertyBag OutputParameters { get; } = new PropertyBag();
        public PropertyBag PreEntityImages { get; } = new PropertyBag();
        public PropertyBag PostEntityImages { get; } = new PropertyBag();
        /// <summary>
        /// Returns the same service whatever useAdminContext is, unlike CRM, which gives a service
        /// acting as the system account when it is true and as the calling user when it is false.
        /// </summary>
        public ICrmService CreateCrmService(bool useAdminContext) { return service; }
    }

    public static class Program
    {
        // The steps as 002's frmMain registers them: plug-in, entity, messages, image type (0 pre,
        // 1 post), image alias, image attributes. The installer registers no step for
        // CreateProjectTask; its row gives the image its code reads.
        private static readonly string[] Steps =
        {
            "InvoiceTaxAndTotal invoice Create,Update 1 InvoiceIMG obvaza_tax,obvaza_totalinctax,customerid,invoiceid,totalamount",
            "InvoiceTaxAndTotal invoicedetail Create,Update 1 InvoiceLineIMG invoiceid",
            "InvoiceTaxAndTotal quote Create,Update 1 QuoteIMG customerid,quoteid,obvaza_tax,totalamount,obvaza_totalinctax",
            "InvoiceTaxAndTotal quotedetail Create,Update 1 QuoteLineIMG quoteid",
            "InvoiceTaxAndTotal salesorder Create,Update 1 SalesOrderIMG customerid,salesorderid,obvaza_tax,totalamount,obvaza_totalinctax",
            "InvoiceTaxAndTotal salesorderdetail Create,Update 1 SalesOrderLineIMG salesorderid",
            "getProjectJobNumbers obvaza_q_project Create",
            "getProjectJobNumbers obvaza_q_projecttask Create",
            "getProjectJobNumbers obvaza_qprojectrisk Create",
            "getProjectJobNumbers obvaza_q_projectjob Create",
            "DeleteProject obvaza_q_project Delete 0 imgProject obvaza_stage,statuscode",
            "DeleteTask obvaza_q_projecttask Delete 0 imgTask obvaza_taskprojectid,obvaza_q_projecttaskid",
            "CreateProjectTask obvaza_q_projecttask Create,Update 1 ProjectTaskIMG obvaza_q_projecttaskid",
        };

        /// <summary>
        /// The context of pluginType's step for message on the record entityName/id, as CRM builds
        /// it after a Create or Update and before a Delete.
        /// </summary>
        public static PluginContext BuildContext(ICrmService service, string message, string entityName, Guid id, string pluginType)
        {
            string[] step = Steps.Select(s => s.Split(' ')).FirstOrDefault(s =>
                s[0] == pluginType.Split('.').Last() && s[1] == entityName && s[2].Split(',').Contains(message));
            if (step == null) throw new ArgumentException("No step of " + pluginType + " is registered for " + message + " of " + entityName + ".");
            DynamicEntity record = Retrieve(service, entityName, id);
            PluginContext context = new PluginContext(service);
            // Target here is the whole record as retrieved after the Create or Update, with all
            // its columns, while CRM passes only the attributes the caller submitted; for Delete,
            // CRM passes a Moniker as Target, and this host passes none.
            if (message != "Delete") context.InputParameters["Target"] = record;
            if (message == "Create") context.OutputParameters["id"] = id;
            if (step.Length > 3)
            {
                DynamicEntity image = new DynamicEntity(entityName);
                foreach (Property property in record.Properties.Where(p => step[5].Split(',').Contains(p.Name)))
                    image.Properties.Add(property);
                (step[3] == "0" ? context.PreEntityImages : context.PostEntityImages)[step[4]] = image;
            }
            return context;
        }

        /// <summary>Runs the step and carries out a Delete the plug-in lets through; returns what is printed.</summary>
        public static string Run(ICrmService service, string message, string entityName, Guid id, string pluginType)
        {
            PluginContext context = BuildContext(service, message, entityName, id, pluginType);
            IPlugin plugin = (IPlugin)Activator.CreateInstance(typeof(OBVAZA.ProjectPlugins.JobHelper).Assembly.GetType(pluginType, true));
            plugin.Execute(context);
            if (message == "Delete")
            {
                service.Delete(entityName, id);
                return entityName + " " + id + " deleted.";
            }
            DynamicEntity record = Retrieve(service, entityName, id);
            return string.Join(Environment.NewLine, record.Properties.Select(p => p.Name + " = " + Text(record[p.Name])));
        }

        public static DynamicEntity Retrieve(ICrmService service, string entityName, Guid id)
        {
            RetrieveRequest request = new RetrieveRequest
            {
                Target = new TargetRetrieveDynamic { EntityName = entityName, EntityId = id },
                ColumnSet = new AllColumns(),
                ReturnDynamicEntities = true
            };
            return (DynamicEntity)((RetrieveResponse)service.Execute(request)).BusinessEntity;
        }

        private static object Text(object value)
        {
            var inner = value.GetType().GetProperty("Value");
            return inner == null ? value : inner.GetValue(value, null);
        }

        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: PluginHost.exe <organization> Create|Update|Delete <entity> <record id> <plug-in type>");
                return 2;
            }
            CrmService service = new CrmService { CrmAuthenticationTokenValue = new CrmAuthenticationToken { OrganizationName = args[0] } };
            try
            {
                Console.WriteLine(Run(service, args[1], args[2], new Guid(args[3]), args[4]));
                return 0;
            }
            catch (InvalidPluginExecutionException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }
    }
}
