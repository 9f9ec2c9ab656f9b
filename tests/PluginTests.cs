/*
 * Runs the plug-ins directly through Execute against records made on the shared server fixture,
 * then reads those records back to check what each plug-in wrote or refused. Each test builds its
 * data with Create, Project and Task. Run hands Execute the context that Program.BuildContext
 * builds from a message, an entity and an id. The first settings record is shared by every test,
 * so Settings updates it in place, and values left by an earlier test stay unless a later test
 * overwrites them. Tests that change the thread culture or the organization's closure calendar put
 * them back in finally blocks.
 */
using System;
using System.Globalization;
using System.Web.Services.Protocols;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;
using OBVAZA.ProjectPlugins;
using PluginHost;
using QProject.Tests.Support;
using Xunit;

namespace QProject.Tests
{
    /// <summary>The plug-ins of 003 through Execute, with the context PluginHost builds, on records of the CRM stand-in.</summary>
    [Collection(CrmServerCollection.Name)]
    public class PluginTests
    {
        /// <summary>
        /// One service per test instance; the token's organization name picks the organization that
        /// the fixture hosts.
        /// </summary>
        private readonly CrmService crm = new CrmService { CrmAuthenticationTokenValue = new CrmAuthenticationToken { OrganizationName = CrmServerFixture.OrganizationName } };

        public PluginTests(CrmServerFixture server)
        {
            // xUnit builds a new instance for each test, so this runs before every test and the
            // customizations are in place before any record is created.
            server.ImportCustomizations();
        }

        /// <summary>
        /// Values come as alternating name and value pairs, so Entity("account", new object[] {
        /// "name", "X", "totalamount", m }) sets two properties.
        /// </summary>
        private static DynamicEntity Entity(string name, object[] values)
        {
            DynamicEntity entity = new DynamicEntity(name);
            for (int i = 0; i < values.Length; i += 2) entity.Properties[(string)values[i]] = values[i + 1];
            return entity;
        }

        private Guid Create(string entity, params object[] values)
        {
            return crm.Create(Entity(entity, values));
        }

        private DynamicEntity Get(string entity, Guid id)
        {
            return Program.Retrieve(crm, entity, id);
        }

        /// <summary>The first settings record, which the plug-ins read, created when there is none, given the values.</summary>
        private Guid Settings(params object[] values)
        {
            // Dynamic entities with all columns let the primary key be read by name as a Key
            // property.
            RetrieveMultipleRequest request = new RetrieveMultipleRequest { Query = new QueryExpression { EntityName = "obvaza_qprojectsettings", ColumnSet = new AllColumns() }, ReturnDynamicEntities = true };
            var found = ((RetrieveMultipleResponse)crm.Execute(request)).BusinessEntityCollection.BusinessEntities;
            // Only the first record found is used; when there is none, one named Settings is
            // created, which every later test then reuses.
            Guid id = found.Count > 0 ? ((Key)((DynamicEntity)found[0])["obvaza_qprojectsettingsid"]).Value : Create("obvaza_qprojectsettings", "obvaza_name", "Settings");
            DynamicEntity update = Entity("obvaza_qprojectsettings", values);
            // The update carries only the given properties plus the key, so settings not named
            // here keep their stored values.
            update.Properties["obvaza_qprojectsettingsid"] = new Key { Value = id };
            crm.Update(update);
            return id;
        }

        private void Run(IPlugin plugin, string message, string entity, Guid id)
        {
            // Program.BuildContext gets the message, entity, id and the plug-in's full type name,
            // and Execute reads everything it needs from that context.
            plugin.Execute(Program.BuildContext(crm, message, entity, id, plugin.GetType().FullName));
        }

        private Guid Project(int stage, string start = "2024-01-05T00:00:00")
        {
            // Stage is stored as a picklist, which is the value the plug-ins compare against; the
            // default start falls on a Friday.
            return Create("obvaza_q_project", "obvaza_name", "Project", "obvaza_stage", new Picklist { Value = stage }, "obvaza_startdate", new CrmDateTime { Value = start });
        }

        private static Lookup To(string entity, Guid id)
        {
            return new Lookup { type = entity, Value = id };
        }

        private Guid Task(Guid project, string name, int days = 1)
        {
            // The task is tied to its project through obvaza_taskprojectid, and its duration is a
            // whole number of working days.
            return Create("obvaza_q_projecttask", "obvaza_name", name, "obvaza_taskprojectid", To("obvaza_q_project", project), "obvaza_duration", new CrmNumber { Value = days });
        }

        [Theory]
        [InlineData("obvaza_q_projecttask", "obvaza_tasknumber", "TSK-AU-2000", "TSK-AU-2001")] // a prefix with a hyphen, as the settings page saves it
        [InlineData("obvaza_qprojectrisk", "obvaza_risknumber", "RSK-0099", "RSK-100")]
        [InlineData("obvaza_q_projectjob", "obvaza_projectjobnumber", "PJB", "PJB-1001")]
        [InlineData("obvaza_q_project", "obvaza_projectnumber", "PRJ", "PRJ-2")]
        public void getProjectJobNumbersNumbersTheNewRecordAndMovesTheCounterOn(string entity, string counter, string stored, string number)
        {
            // The stored counter is the last number handed out: "TSK-AU-2000" becomes
            // "TSK-AU-2001" because only the part after the last hyphen is counted, "RSK-0099"
            // becomes "RSK-100" without its padding, and a bare prefix such as "PJB" or "PRJ"
            // starts from a number of its own for each entity.
            Guid settings = Settings(counter, stored);
            Guid id = Create(entity, "obvaza_name", "New");

            Run(new getProjectJobNumbers(), "Create", entity, id);

            Assert.Equal(number, Get(entity, id)[counter]);
            // The settings counter must move to the very number given to the record, so the next
            // record continues from it.
            Assert.Equal(number, Get("obvaza_qprojectsettings", settings)[counter]);

            // Both plug-in runs go at once, so the assert only holds if two runs never read the
            // same counter and hand out the same number.
            Guid[] together = { Create(entity, "obvaza_name", "New"), Create(entity, "obvaza_name", "New") }; // two created at about the same time
            System.Threading.Tasks.Parallel.ForEach(together, record => Run(new getProjectJobNumbers(), "Create", entity, record));
            Assert.NotEqual(Get(entity, together[0])[counter], Get(entity, together[1])[counter]);
        }

        [Fact]
        public void DeleteTaskRefusesATaskOfAProjectPastStageOne()
        {
            // Stage 2 is past the first stage, so the task's project alone makes the delete fail.
            Guid task = Task(Project(2), "Build");

            Exception refusal = Assert.Throws<InvalidPluginExecutionException>(() => Run(new DeleteTask(), "Delete", "obvaza_q_projecttask", task));

            Assert.Equal("Task cannot be deleted in project implementation stage.", refusal.Message);
        }

        [Fact]
        public void DeleteTaskRefusesATaskOthersRelyOnAndElseDeletesItsOwnDependencies()
        {
            Guid project = Project(1);
            Guid design = Task(project, "Design"), build = Task(project, "Build"), paint = Task(project, "Paint");
            // Build is the task and Design the task it depends on; the second row makes Paint
            // depend on Design too, so Design has two tasks relying on it and Build has none.
            Guid dependency = Create("obvaza_q_projecttaskdependency", "obvaza_projectid", To("obvaza_q_project", project),
                "obvaza_projecttaskid", To("obvaza_q_projecttask", build), "obvaza_dependenttaskid", To("obvaza_q_projecttask", design));
            Create("obvaza_q_projecttaskdependency", "obvaza_projectid", To("obvaza_q_project", project),
                "obvaza_projecttaskid", To("obvaza_q_projecttask", paint), "obvaza_dependenttaskid", To("obvaza_q_projecttask", design));

            Exception refusal = Assert.Throws<InvalidPluginExecutionException>(() => Run(new DeleteTask(), "Delete", "obvaza_q_projecttask", design));
            Run(new DeleteTask(), "Delete", "obvaza_q_projecttask", build);

            Assert.Equal("Cannot delete task. Task: Build, Task: Paint relies on this task. Go to Task Dependency setup and change dependencies.", refusal.Message);
            // Retrieving a deleted record raises a SoapException, so this shows that deleting
            // Build also removed Build's own dependency row.
            Assert.Throws<SoapException>(() => Get("obvaza_q_projecttaskdependency", dependency));
        }

        [Theory]
        [InlineData(2, 1, true)]
        [InlineData(1, 1, false)]
        [InlineData(3, 2, false)]
        [InlineData(null, 1, false)] // the stage never set
        public void DeleteProjectRefusesAProjectInImplementation(int? stage, int status, bool refused)
        {
            // With no stage the project is created without the picklist at all, rather than with
            // an empty one.
            Guid project = stage == null ? Create("obvaza_q_project", "obvaza_name", "Project", "statuscode", new Status { Value = status })
                : Create("obvaza_q_project", "obvaza_name", "Project", "obvaza_stage", new Picklist { Value = stage.Value }, "statuscode", new Status { Value = status });

            // Record.Exception returns null when nothing is thrown, so the message compare below
            // also covers the runs that must pass.
            Exception refusal = Record.Exception(() => Run(new DeleteProject(), "Delete", "obvaza_q_project", project));

            // Only stage 2 with status 1 is refused; stage 3 with status 2, stage 1 and a missing
            // stage all delete.
            Assert.Equal(refused ? "Project cannot be deleted in implementation stage." : null, refusal?.Message);
        }

        [Theory]
        [InlineData(false, 30, 230, false)]
        [InlineData(true, 20, 220, false)]
        [InlineData(false, 30, 230, true)]
        public void InvoiceTaxAndTotalTaxesTheInvoiceAtTheSettingsOrTheCustomersRate(bool customerRate, decimal tax, decimal total, bool fromOrder)
        {
            // The settings rate is 15 and the customer's is 10, so on a total of 200 the tax is 30
            // (total 230) from settings or 20 (total 220) from the customer.
            Settings("obvaza_taxvalue", new CrmFloat(15), "obvaza_usecustomertaxvalue", new CrmBoolean(customerRate));
            Guid account = Create("account", "name", "Customer", "obvaza_taxvalue", new CrmFloat(10));
            Guid invoice = Create("invoice", "name", "INV", "customerid", new Customer { type = "account", Value = account }, "totalamount", new CrmMoney(200));

            // The context is built here instead of through Run, so its post image can be changed
            // before Execute reads it.
            PluginContext context = Program.BuildContext(crm, fromOrder ? "Update" : "Create", "invoice", invoice, typeof(InvoiceTaxAndTotal).FullName);
            if (fromOrder) // an invoice made from an order, its image holding the order lookup
                ((DynamicEntity)context.PostEntityImages["InvoiceIMG"]).Properties.Add(new LookupProperty { Name = "salesorderid", Value = To("salesorder", Create("salesorder", "name", "SO")) });
            new InvoiceTaxAndTotal().Execute(context);

            DynamicEntity read = Get("invoice", invoice);
            // Both amounts are written back to the invoice itself as money values.
            Assert.Equal(tax, ((CrmMoney)read["obvaza_tax"]).Value);
            Assert.Equal(total, ((CrmMoney)read["obvaza_totalinctax"]).Value);
        }

        [Fact]
        public void InvoiceTaxAndTotalTaxesTheQuoteOfAChangedLine()
        {
            // A rate of 12.5 on a quote total of 80 gives a tax of 10 and a total of 90.
            Settings("obvaza_taxvalue", new CrmFloat(12.5), "obvaza_usecustomertaxvalue", new CrmBoolean(false));
            Guid quote = Create("quote", "name", "Quote", "totalamount", new CrmMoney(80));
            Guid line = Create("quotedetail", "quoteid", To("quote", quote));

            // The plug-in runs on the changed line, yet the asserts read the quote that the line's
            // quoteid points to.
            Run(new InvoiceTaxAndTotal(), "Update", "quotedetail", line);

            Assert.Equal(10m, ((CrmMoney)Get("quote", quote)["obvaza_tax"]).Value);
            Assert.Equal(90m, ((CrmMoney)Get("quote", quote)["obvaza_totalinctax"]).Value);
        }

        [Theory]
        [InlineData("2024-01-05", 3, "2024-01-10", null)] // from a Friday the weekend adds two days
        [InlineData("2024-01-08", 4, "2024-01-12", null)]
        [InlineData("2024-01-08", 0, "2024-01-08", null)]
        [InlineData("2024-01-08", 3, "2024-01-12", "2024-01-09")] // a business closure on the Tuesday adds a day
        public void CreateProjectTaskDatesTheTaskFromTheProjectStartInWorkingDays(string start, int days, string end, string closed)
        {
            // The project's start becomes the task's start, and the end is counted in working
            // days: from a Friday, 3 days end on the next Wednesday because Saturday and Sunday
            // are skipped.
            Guid task = Task(Project(1, start + "T00:00:00"), "Task", days);
            Guid org = ((WhoAmIResponse)crm.Execute(new WhoAmIRequest())).OrganizationId;
            // The current closure calendar is kept, so the finally block can put it back.
            object closures = Get("organization", org)["businessclosurecalendarid"];
            // Updating the organization with only its key and this one field leaves its other
            // values unchanged.
            Action<object> useClosures = calendar => crm.Update(Entity("organization", new object[] { "organizationid", new Key { Value = org }, "businessclosurecalendarid", calendar }));
            if (closed != null)
                useClosures(new UniqueIdentifier { Value = crm.Create(new calendar { calendarrules = new[] { new calendarrule { name = "Closed", starttime = new CrmDateTime { Value = closed + "T00:00:00" }, duration = new CrmNumber { Value = 1440 } } } }) });
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR"); // a server whose regional setting puts the day first
            try
            {
                Run(new CreateProjectTask(), "Update", "obvaza_q_projecttask", task);
            }
            finally
            {
                // Both the culture and the closure calendar are restored even when the plug-in
                // throws, since later tests share this thread and organization.
                CultureInfo.CurrentCulture = culture;
                useClosures(closures);
            }

            DynamicEntity read = Get("obvaza_q_projecttask", task);
            // Dates are compared as the stored "yyyy-MM-ddTHH:mm:ss" strings, so the plug-in must
            // write them in that order whatever the current culture.
            Assert.Equal(start + "T00:00:00", ((CrmDateTime)read["obvaza_startdate"]).Value);
            Assert.Equal(end + "T00:00:00", ((CrmDateTime)read["obvaza_enddate"]).Value);
        }
    }
}
