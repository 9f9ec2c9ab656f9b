using System;
using System.Linq;
using System.Web.Services.Protocols;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.CrmSdk.Discovery;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using QProject.Tests.Support;
using Xunit;

namespace QProject.Tests
{
    /// <summary>The CRM stand-in (stubs/CrmServer) through CrmWrapper, as every part reaches it.</summary>
    [Collection(CrmServerCollection.Name)]
    public class CrmServerTests
    {
        private readonly CrmServerFixture server;
        private readonly CrmService crm;

        public CrmServerTests(CrmServerFixture server)
        {
            this.server = server;
            this.crm = new CrmWrapper(CrmServerFixture.OrganizationName).crmService;
        }

        private Guid NewInvoice(string name, Guid accountId)
        {
            return crm.Create(new invoice { name = name, customerid = new Customer(EntityName.account.ToString(), accountId) });
        }

        [Fact]
        public void CreatedRecordIsRetrievedWithTheAskedColumnsAndCrmsSystemAttributes()
        {
            Guid account = crm.Create(new account { name = "Contoso " + Guid.NewGuid() });
            Guid id = NewInvoice("INV-A", account);

            invoice read = (invoice)crm.Retrieve(EntityName.invoice.ToString(), id, new ColumnSet(new[] { "name", "customerid", "createdon" }));

            Assert.Equal("INV-A", read.name);
            Assert.Equal(id, read.invoiceid.Value);
            Assert.Equal(account, read.customerid.Value);
            Assert.StartsWith("Contoso ", read.customerid.name);
            Assert.Equal(DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture), read.createdon.date);
            Assert.Null(read.billto_city);
        }

        [Fact]
        public void RetrieveMultipleFiltersThroughALinkEntityAndOrders()
        {
            string name = "Fabrikam " + Guid.NewGuid();
            Guid fabrikam = crm.Create(new account { name = name });
            Guid other = crm.Create(new account { name = "Other " + Guid.NewGuid() });
            NewInvoice("INV-1", fabrikam);
            NewInvoice("INV-3", fabrikam);
            NewInvoice("INV-2", other);
            NewInvoice("DRAFT", fabrikam);
            QueryExpression query = new QueryExpression
            {
                EntityName = EntityName.invoice.ToString(),
                ColumnSet = new ColumnSet(new[] { "name" }),
                Criteria = new FilterExpression { Conditions = new[] { new ConditionExpression { AttributeName = "name", Operator = ConditionOperator.Like, Values = new object[] { "INV-%" } } } },
                LinkEntities = new[] { new LinkEntity { LinkFromEntityName = "invoice", LinkFromAttributeName = "customerid", LinkToEntityName = "account", LinkToAttributeName = "accountid",
                    LinkCriteria = new FilterExpression { Conditions = new[] { new ConditionExpression { AttributeName = "name", Operator = ConditionOperator.Equal, Values = new object[] { name } } } } } },
                Orders = new[] { new OrderExpression { AttributeName = "name", OrderType = OrderType.Descending } }
            };

            BusinessEntity[] found = crm.RetrieveMultiple(query).BusinessEntities;

            Assert.Equal(new[] { "INV-3", "INV-1" }, found.Cast<invoice>().Select(i => i.name));
        }

        [Fact]
        public void UpdateWritesTheGivenAttributesOnly()
        {
            Guid id = crm.Create(new invoice { name = "Before", billto_city = "Brno" });

            crm.Update(new invoice { invoiceid = new Key(id), name = "After" });

            invoice read = (invoice)crm.Retrieve(EntityName.invoice.ToString(), id, new AllColumns());
            Assert.Equal("After", read.name);
            Assert.Equal("Brno", read.billto_city);
        }

        [Fact]
        public void SetStateSetsStateAndStatus()
        {
            Guid id = crm.Create(new serviceappointment { subject = "Visit " + Guid.NewGuid() });

            crm.Execute(new SetStateServiceAppointmentRequest { EntityId = id, ServiceAppointmentState = ServiceAppointmentState.Closed, ServiceAppointmentStatus = 8 });

            serviceappointment read = (serviceappointment)crm.Retrieve(EntityName.serviceappointment.ToString(), id, new ColumnSet(new[] { "statuscode" }));
            Assert.Equal(8, read.statuscode.Value);
            QueryByAttribute closed = new QueryByAttribute { EntityName = "serviceappointment", ColumnSet = new AllColumns(), Attributes = new[] { "activityid", "statecode" }, Values = new object[] { id, "Closed" } };
            Assert.Single(crm.RetrieveMultiple(closed).BusinessEntities);
        }

        [Fact]
        public void DeletedRecordIsGone()
        {
            Guid id = crm.Create(new account { name = "Gone" });

            crm.Delete(EntityName.account.ToString(), id);

            SoapException e = Assert.Throws<SoapException>(() => crm.Retrieve(EntityName.account.ToString(), id, new AllColumns()));
            Assert.Contains("Does Not Exist", e.Detail.InnerText);
        }

        [Fact]
        public void GetOrgsListsTheOrganization()
        {
            OrganizationDetail[] orgs = CrmWrapper.GetOrgs(server.ServerUrl + "/2007/AD/CrmDiscoveryService.asmx");

            Assert.Equal(CrmServerFixture.OrganizationName, Assert.Single(orgs).OrganizationName);
        }

        [Fact]
        public void UnknownEntityFailsAsInCrm()
        {
            MetadataService meta = new CrmWrapper(CrmServerFixture.OrganizationName).metaService;

            SoapException e = Assert.Throws<SoapException>(() => meta.Execute(new RetrieveEntityRequest { LogicalName = "obvaza_customsettings", EntityItems = EntityItems.EntityOnly }));

            Assert.Contains("The entity with a name = 'obvaza_customsettings' was not found", e.Detail.InnerText);
        }
    }
}
