/*
 * Drives the billing and invoice pages over HTTP and then reads back the records their postbacks
 * wrote. Each test seeds accounts, projects, tasks, jobs, expenses, billing lines or invoices
 * through the CRM service. It opens a page with PageClient, posts form fields named as the
 * GridView rows render them, and checks both the returned HTML and the records fetched with Find
 * and Read. Money figures are taken from the rendered cells by Amounts. xUnit builds a new
 * instance for every test, so the constructor resets the settings to a flat 10% tax each time, and
 * every tax figure below is worked from that rate unless CustomerRate switches it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using QProject.Tests.Support;
using Xunit;

namespace QProject.Tests
{
    /// <summary>
    /// The billing and invoice pages (BillTask, Billings, InvoicePreview, CreateInvoice, InvoiceFrame,
    /// InvoiceSelect) opened and posted back as CRM opens them, on records of the CRM stand-in.
    /// </summary>
    [Collection(CrmServerCollection.Name)]
    public class BillingPagesTests
    {
        /// <summary>
        /// Kept only for its Port, which every page URL needs.
        /// </summary>
        private readonly CrmServerFixture server;
        private readonly CrmService crm;

        public BillingPagesTests(CrmServerFixture server)
        {
            this.server = server;
            // Service proxy used both to seed records and to read back what the pages wrote, on
            // the same organization the page URLs name.
            crm = new CrmWrapper(CrmServerFixture.OrganizationName).crmService;
            // Runs before every test, because each test gets a fresh instance; the import comes
            // before the settings are read and updated.
            server.ImportCustomizations();
            // Settings: 10% tax (not the customer's rate), the default template.
            obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(new CrmWrapper(CrmServerFixture.OrganizationName));
            // Only the listed attributes are written, and usecustomertaxvalue false makes the
            // pages use the flat rate of 10. For example, a subtotal of 80 gives a tax of 8 and a
            // total of 88. A test that calls CustomerRate changes this only until the next test's
            // constructor runs.
            crm.Update(new obvaza_qprojectsettings { obvaza_qprojectsettingsid = settings.obvaza_qprojectsettingsid, obvaza_taxvalue = new CrmFloat(10), obvaza_usecustomertaxvalue = new CrmBoolean(false), obvaza_taxlabel = "GST", obvaza_businessname = "Q Builders", obvaza_crminvoicetemplate = "" });
        }

        private PageClient Page(string page, string query)
        {
            // The query is appended as given, so callers begin it with "&", as in "&id=" + guid.
            // An empty query leaves only orgname.
            return new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + page + "?orgname=" + CrmServerFixture.OrganizationName + query);
        }

        private T[] Find<T>(string entity, string attribute, object value) where T : BusinessEntity
        {
            // One Equal condition under an AND filter, with all columns. When nothing matches, the
            // result is an empty array; Cast throws if a returned entity is not a T.
            QueryExpression query = new QueryExpression { EntityName = entity, ColumnSet = new AllColumns(), Criteria = new FilterExpression { FilterOperator = LogicalOperator.And } };
            query.Criteria.Conditions = new[] { new ConditionExpression { AttributeName = attribute, Operator = ConditionOperator.Equal, Values = new[] { value } } };
            return crm.RetrieveMultiple(query).BusinessEntities.Cast<T>().ToArray();
        }

        private static Lookup Ref(string entity, Guid id) { return new Lookup(entity, id); }

        /// <summary>
        /// Retrieves by id with all columns and casts to T, so the entity name and T must agree.
        /// </summary>
        private T Read<T>(string entity, Guid id) where T : BusinessEntity { return (T)crm.Retrieve(entity, id, new AllColumns()); }

        /// <summary>An account and a project in implementation (stage 2) on it.</summary>
        private Guid Project(out Guid account)
        {
            // Six random hex characters keep account names apart between tests that share one
            // server. The address line is what the invoice's bill-to is later checked against.
            account = crm.Create(new account { name = "Contoso " + Guid.NewGuid().ToString("N").Substring(0, 6), address1_line1 = "1 Main St", address1_city = "Springfield" });
            // The project points at the account, which is how an invoice made from its billing
            // lines finds its customer.
            return crm.Create(new obvaza_q_project { obvaza_name = "Office fit-out", obvaza_stage = new Picklist(2), obvaza_accountid = Ref("account", account) });
        }

        private Guid Billing(Guid project, string name, int billtype, double amount, decimal price, Guid? job = null)
        {
            // With billtype 1, the amount goes into noofhours and quantity is 0; any other type
            // puts it into quantity. The total is amount × price. For example, (1, 1.5, 40) gives
            // 1.5 hours and 60, and (2, 2, 10) gives quantity 2 and 20. Each line starts billable
            // and not invoiced.
            obvaza_q_projectbilling bill = new obvaza_q_projectbilling { obvaza_name = name, obvaza_description = name, obvaza_projectid = Ref("obvaza_q_project", project), obvaza_billtype = new Picklist(billtype),
                obvaza_quantity = new CrmFloat(billtype == 1 ? 0 : amount), obvaza_noofhours = new CrmFloat(billtype == 1 ? amount : 0), obvaza_price = new CrmMoney(price),
                obvaza_totalamount = new CrmMoney((decimal)amount * price), obvaza_nonbill = new CrmBoolean(false), obvaza_invoiced = new CrmBoolean(false) };
            // The job link is optional. The Billings test uses it to check the job's status after
            // invoicing.
            if (job != null) bill.obvaza_projectjobid = Ref("obvaza_q_projectjob", job.Value);
            return crm.Create(bill);
        }

        /// <summary>Gives the account its own tax rate and switches the settings to customers' rates.</summary>
        private void CustomerRate(Guid account, double rate)
        {
            // Writes the account as a DynamicEntity that carries only its key and the float tax
            // value, so no other account attribute is touched.
            crm.Update(new DynamicEntity { Name = "account", Properties = new Property[] { new KeyProperty { Name = "accountid", Value = new Key(account) }, new CrmFloatProperty { Name = "obvaza_taxvalue", Value = new CrmFloat(rate) } } });
            // Reads the settings id again and sets only the flag. Tax is then taken from the
            // account. For example, 123456.78 at 20 gives 24691.356, shown as 24691.36.
            crm.Update(new obvaza_qprojectsettings { obvaza_qprojectsettingsid = JobHelper.GetCustomSettings(new CrmWrapper(CrmServerFixture.OrganizationName)).obvaza_qprojectsettingsid, obvaza_usecustomertaxvalue = new CrmBoolean(true) });
        }

        /// <summary>The money cells of the rendered invoices (class "num subtotal" etc.), as numbers.</summary>
        private static decimal[] Amounts(string html, string cell)
        {
            // Matches a cell whose class is "num " plus the given name, with an optional <b>. It
            // skips any currency text before the number and captures an optional minus, digits
            // with commas, and exactly two decimals. Commas are removed before an invariant parse,
            // so "$1,234.50" becomes 1234.50. The result holds one value per matching cell, in
            // page order.
            return Regex.Matches(html, "class=\"num " + cell + "\">(?:<b>)?[^0-9-]*(-?[0-9,]+\\.[0-9]{2})").Cast<Match>().Select(m => decimal.Parse(m.Groups[1].Value.Replace(",", ""), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The completed job reports 90 minutes, which shows as "01:30" and bills as 1.5 hours × 40
        /// = 60. The open job never gets status 3 and must not be listed.
        /// </summary>
        [Fact]
        public void BillTaskBillsTheTasksCompletedJobsExpensesAndAWriteInLine()
        {
            Guid account, project = Project(out account);
            Guid task = crm.Create(new obvaza_q_projecttask { obvaza_name = "Electrical", obvaza_taskprojectid = Ref("obvaza_q_project", project) });
            Guid job = crm.Create(new obvaza_q_projectjob { obvaza_name = "Wiring", obvaza_description = "Level 1", obvaza_reportedtime = new CrmNumber(90), obvaza_starttime = new CrmDateTime(new DateTime(2024, 3, 4, 9, 0, 0)), obvaza_projecttaskid = Ref("obvaza_q_projecttask", task) });
            crm.Execute(new SetStateOBVAZA_q_projectjobRequest { EntityId = job, OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active, OBVAZA_q_projectjobStatus = 3 });
            crm.Create(new obvaza_q_projectjob { obvaza_name = "Open job", obvaza_reportedtime = new CrmNumber(30), obvaza_starttime = new CrmDateTime(new DateTime(2024, 3, 5, 9, 0, 0)), obvaza_projecttaskid = Ref("obvaza_q_projecttask", task) });
            Guid expense = crm.Create(new obvaza_q_projectexpense { obvaza_name = "Cable", obvaza_description = "50 m", obvaza_expensetype = new Picklist(2), obvaza_quantity = new CrmFloat(2), obvaza_expensecost = new CrmMoney(10), obvaza_total = new CrmMoney(20), obvaza_projectjobid = Ref("obvaza_q_projectjob", job) });

            // ctl02 is the first data row of each grid. "$40" fails to parse, so the post writes
            // no billing line at all.
            string failed = Page("BillTask.aspx", "&id=" + task).Get().Post("btnBillJob", "gvJob$ctl02$chkBill", "on", "gvJob$ctl02$txtPrice", "$40").Html;
            Assert.Contains("alert('Billing stopped on an error.", failed); // a price that is no number stops the billing, and the user is told
            Assert.Empty(Find<obvaza_q_projectbilling>("obvaza_q_projectbilling", "obvaza_projecttaskid", task));

            // A fresh GET, so the failed page's posted state does not carry over.
            PageClient page = Page("BillTask.aspx", "&id=" + task).Get();
            Assert.Contains("Wiring", page.Html);
            Assert.DoesNotContain("Open job", page.Html);
            Assert.Equal("01:30", page.Field("gvJob$ctl02$txtQty"));
            // One post bills three rows: the job at 40, the expense at its own total, and a
            // write-in of 0 h 45 min at 20, which is 0.75 × 20 = 15.
            page.Post("btnBillJob", "gvJob$ctl02$chkBill", "on", "gvJob$ctl02$txtPrice", "40", "gvExpense$ctl02$chkBill", "on",
                "gvWriteIn$ctl02$ddlType", "2", "gvWriteIn$ctl02$qHours$txtHours", "0", "gvWriteIn$ctl02$qHours$txtMins", "45", "gvWriteIn$ctl02$txtPrice", "20", "gvWriteIn$ctl02$txtDescription", "Site visit");

            // A successful post answers with a script that closes the window.
            Assert.Contains("window.close()", page.Html);
            obvaza_q_projectbilling[] bills = Find<obvaza_q_projectbilling>("obvaza_q_projectbilling", "obvaza_projecttaskid", task);
            Assert.Equal(3, bills.Length);
            // The lines are told apart by their job link, their expense link and the name
            // "WriteIn". Single fails the test if any two lines match the same rule.
            obvaza_q_projectbilling jobLine = bills.Single(b => b.obvaza_projectjobid != null), expenseLine = bills.Single(b => b.obvaza_projectexpenseid != null), writeIn = bills.Single(b => b.obvaza_name == "WriteIn");
            Assert.Equal(project, jobLine.obvaza_projectid.Value);
            Assert.Equal(1, jobLine.obvaza_billtype.Value);
            Assert.Equal(1.5, jobLine.obvaza_noofhours.Value, 3);
            Assert.Equal(60m, jobLine.obvaza_totalamount.Value);
            Assert.Equal(2, expenseLine.obvaza_billtype.Value);
            Assert.Equal(20m, expenseLine.obvaza_totalamount.Value);
            Assert.Equal(1, writeIn.obvaza_billtype.Value);
            Assert.Equal(0.75, writeIn.obvaza_noofhours.Value, 3);
            Assert.Equal(15m, writeIn.obvaza_totalamount.Value);
            Assert.Equal("Site visit", writeIn.obvaza_description);
            // Both sources are flagged billed, which is what keeps them out of the page's lists
            // afterwards.
            Assert.True(Read<obvaza_q_projectjob>("obvaza_q_projectjob", job).obvaza_billed.Value);
            Assert.True(Read<obvaza_q_projectexpense>("obvaza_q_projectexpense", expense).obvaza_billed.Value);
        }

        /// <summary>
        /// The job is created already billed and in status 3, and it has a billing line on the
        /// task, as a completed BillTask run leaves it.
        /// </summary>
        [Fact]
        public void BillTaskDeletesBillingLinesAndTheJobIsOfferedAgain()
        {
            Guid account, project = Project(out account);
            Guid task = crm.Create(new obvaza_q_projecttask { obvaza_name = "Painting", obvaza_taskprojectid = Ref("obvaza_q_project", project) });
            Guid job = crm.Create(new obvaza_q_projectjob { obvaza_name = "Undercoat", obvaza_reportedtime = new CrmNumber(60), obvaza_starttime = new CrmDateTime(new DateTime(2024, 3, 4, 9, 0, 0)), obvaza_projecttaskid = Ref("obvaza_q_projecttask", task), obvaza_billed = new CrmBoolean(true) });
            crm.Execute(new SetStateOBVAZA_q_projectjobRequest { EntityId = job, OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active, OBVAZA_q_projectjobStatus = 3 });
            Guid line = Billing(project, "Undercoat", 1, 1, 50, job);
            // The Billing helper sets no task, so this update links the line to the task; without
            // it, BillTask would not list the line.
            crm.Update(new obvaza_q_projectbilling { obvaza_q_projectbillingid = new Key(line), obvaza_projecttaskid = Ref("obvaza_q_projecttask", task) });

            PageClient page = Page("BillTask.aspx", "&id=" + task).Get();
            // While the billed line exists, the job is kept out of the job grid.
            Assert.DoesNotContain("Undercoat</span>", page.Html);
            // Selects the first line row and deletes it. The same response is checked below.
            page.Post("btnDelete", "gvItems$ctl02$cbSelect", "on");
            Assert.Contains("Price ($)", page.Html); // the currency stays in the headers after a postback

            Assert.Empty(Find<obvaza_q_projectbilling>("obvaza_q_projectbilling", "obvaza_projecttaskid", task));
            // Deleting the line clears the job's billed flag, and the same response lists the job
            // again.
            Assert.False(Read<obvaza_q_projectjob>("obvaza_q_projectjob", job).obvaza_billed.Value);
            Assert.Contains("Undercoat</span>", page.Html);
        }

        /// <summary>
        /// Three lines on one project: time 1.5 h × 40 = 60, Cable 2 × 10 = 20, and "Later" 1 × 99,
        /// which is never selected.
        /// </summary>
        [Fact]
        public void BillingsInvoicesTheChosenLinesOnTheProjectsAccountAndLinksTheInvoice()
        {
            crm.Create(new pricelevel());
            Guid account, project = Project(out account);
            Guid task = crm.Create(new obvaza_q_projecttask { obvaza_name = "Electrical", obvaza_taskprojectid = Ref("obvaza_q_project", project) });
            Guid job = crm.Create(new obvaza_q_projectjob { obvaza_name = "Wiring", obvaza_projecttaskid = Ref("obvaza_q_projecttask", task), obvaza_starttime = new CrmDateTime(new DateTime(2024, 3, 4, 9, 0, 0)), obvaza_endtime = new CrmDateTime(new DateTime(2024, 3, 4, 17, 0, 0)) });
            crm.Execute(new SetStateOBVAZA_q_projectjobRequest { EntityId = job, OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active, OBVAZA_q_projectjobStatus = 3 });
            Guid time = Billing(project, "Wiring", 1, 1.5, 40, job), qty = Billing(project, "Cable", 2, 2, 10), left = Billing(project, "Later", 2, 1, 99);

            // ctl03 is the second row (Cable). "2 rolls" is no number, so no invoice is created
            // and Cable stays uninvoiced.
            string failed = Page("Billings.aspx", "&id=" + project).Get().Post("btnInvoice", "gvItems$ctl03$cbSelect", "on", "gvItems$ctl03$txtQty", "2 rolls").Html;
            Assert.Contains("alert('Cannot create invoice.", failed); // a quantity that is no number stops the invoice, and the user is told
            Assert.Empty(Find<invoice>("invoice", "customerid", account));
            Assert.False(Read<obvaza_q_projectbilling>("obvaza_q_projectbilling", qty).obvaza_invoiced.Value);

            PageClient page = Page("Billings.aspx", "&id=" + project).Get();
            // The time line's 1.5 hours is split into "01" hours and "30" minutes in its hours
            // control.
            Assert.Equal("01", page.Field("gvItems$ctl02$qHours$txtHours"));
            Assert.Equal("30", page.Field("gvItems$ctl02$qHours$txtMins"));
            // Selects both rows and re-prices Cable to 12 with a new description, so its line
            // becomes 2 × 12 = 24.
            page.Post("btnInvoice", "gvItems$ctl02$cbSelect", "on", "gvItems$ctl03$cbSelect", "on", "gvItems$ctl03$txtDescription", "Cable 2 x 12", "gvItems$ctl03$txtPrice", "12");

            Assert.Contains("window.close()", page.Html);
            invoice inv = Find<invoice>("invoice", "customerid", account).Single();
            // The invoice gets a number of INV plus five digits, and its bill-to is copied from
            // the account address.
            Assert.Matches("^INV-[0-9]{5}$", inv.name);
            Assert.Equal("1 Main St", inv.billto_line1);
            // Sorted by base amount so the order is fixed: Cable (24), then Wiring (60).
            invoicedetail[] lines = Find<invoicedetail>("invoicedetail", "invoiceid", inv.invoiceid.Value).OrderBy(l => l.baseamount.Value).ToArray();
            Assert.Equal(new[] { 24m, 60m }, lines.Select(l => l.baseamount.Value)); // the re-priced line at its new total
            Assert.Equal(new[] { 2m, 1.5m }, lines.Select(l => l.quantity.Value));
            Assert.Equal("Cable 2 x 12", lines[0].productdescription);
            // Only the chosen lines are flagged invoiced; "Later" stays open.
            Assert.True(Read<obvaza_q_projectbilling>("obvaza_q_projectbilling", time).obvaza_invoiced.Value);
            Assert.True(Read<obvaza_q_projectbilling>("obvaza_q_projectbilling", qty).obvaza_invoiced.Value);
            Assert.False(Read<obvaza_q_projectbilling>("obvaza_q_projectbilling", left).obvaza_invoiced.Value);
            Assert.Equal(3, Read<obvaza_q_projectjob>("obvaza_q_projectjob", job).statuscode.Value);
            // Joins invoice to the project-invoice link entity on invoiceid, filtered to this
            // project. Single proves that exactly one invoice is linked.
            QueryExpression linked = new QueryExpression { EntityName = "invoice", ColumnSet = new ColumnSet(new[] { "invoiceid" }), LinkEntities = new[] { new LinkEntity { LinkFromEntityName = "invoice", LinkFromAttributeName = "invoiceid", LinkToEntityName = "obvaza_q_project_invoice", LinkToAttributeName = "invoiceid",
                LinkCriteria = new FilterExpression { Conditions = new[] { new ConditionExpression { AttributeName = "obvaza_q_projectid", Operator = ConditionOperator.Equal, Values = new object[] { project } } } } } } };
            Assert.Equal(inv.invoiceid.Value, ((invoice)crm.RetrieveMultiple(linked).BusinessEntities.Single()).invoiceid.Value);
            // The printed invoice shows the customer's name followed by a line break.
            string printed = Page("CreateInvoice.aspx", "&id=" + inv.invoiceid.Value).Get().Html;
            Assert.Contains(Read<account>("account", account).name + "<br", printed);

            // Closing the task must leave the invoiced job in status 3.
            Page("CloseTask.aspx", "&id=" + task).Get().Post("btnYes", "txtSummary", "Done"); // the invoiced job counts as completed and stays
            Assert.Equal(3, Read<obvaza_q_projectjob>("obvaza_q_projectjob", job).statuscode.Value);
        }

        /// <summary>
        /// Wiring 60, Cable 20, and a non-billable line worth 0 go into the preview together.
        /// </summary>
        [Fact]
        public void BillingsPreviewOpensInvoicePreviewWithTheChosenLinesTaxAndTotal()
        {
            Guid account, project = Project(out account);
            Billing(project, "Wiring", 1, 1.5, 40);
            Billing(project, "Cable", 2, 2, 10);
            Guid free = Billing(project, "Advice", 1, 1.5, 40); // non-billable, as BillTask writes it: its price, a total of 0
            crm.Update(new obvaza_q_projectbilling { obvaza_q_projectbillingid = new Key(free), obvaza_nonbill = new CrmBoolean(true), obvaza_totalamount = new CrmMoney(0) });

            // Selects all three rows, including the non-billable one.
            PageClient page = Page("Billings.aspx", "&id=" + project).Get().Post("btnPreview", "gvItems$ctl02$cbSelect", "on", "gvItems$ctl03$cbSelect", "on", "gvItems$ctl04$cbSelect", "on");
            // The preview is opened by a window.open script. The regex takes the relative URL
            // between the quotes, which is resolved against the pages folder.
            string url = Regex.Match(page.Html, "window.open\\('(InvoicePreview.aspx[^']*)'").Groups[1].Value;
            string html = new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + url).Get().Html;

            // No invoice exists yet, so the number shows as a placeholder.
            Assert.Contains("INV-???", html);
            Assert.Contains("01:30", html);
            // The non-billable line is still listed as a row, even though it adds nothing to the
            // money.
            Assert.Equal(3, Regex.Matches(html, "<tr class=\"line\">").Count);
            // 60 + 20 + 0 = 80. Tax at 10% is 8, so the total is 88.
            Assert.Equal(new[] { 80m }, Amounts(html, "subtotal"));
            // Previewing leaves the stored total of the non-billable line at 0.
            Assert.Equal(0m, Read<obvaza_q_projectbilling>("obvaza_q_projectbilling", free).obvaza_totalamount.Value);
            Assert.Equal(new[] { 8m }, Amounts(html, "tax"));
            Assert.Equal(new[] { 88m }, Amounts(html, "total"));

            // The customer's own rate when the settings say so; an amount past seven digits keeps its cents.
            Guid account2, project2 = Project(out account2);
            // A quantity line of 1 × 123456.78, so the subtotal needs more than seven digits.
            Billing(project2, "Fit-out", 2, 1, 123456.78m);
            CustomerRate(account2, 20);
            page = Page("Billings.aspx", "&id=" + project2).Get().Post("btnPreview", "gvItems$ctl02$cbSelect", "on");
            url = Regex.Match(page.Html, "window.open\\('(InvoicePreview.aspx[^']*)'").Groups[1].Value;
            html = new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + url).Get().Html;
            Assert.Equal(new[] { 123456.78m }, Amounts(html, "subtotal"));
            // 123456.78 × 20% = 24691.356, rounded to 24691.36. The total is 123456.78 + 24691.36
            // = 148148.14.
            Assert.Equal(new[] { 24691.36m }, Amounts(html, "tax"));
            Assert.Equal(new[] { 148148.14m }, Amounts(html, "total"));
        }

        /// <summary>Writes an invoice line as CRM keeps it.</summary>
        private void Line(Guid invoice, string description, decimal qty, decimal price, decimal baseamount, decimal? discount = null)
        {
            // extendedamount is base minus discount, and manualdiscountamount stays null when no
            // discount is given. For example, Fittings at 30 with a discount of 10 is stored with
            // base 30, extended 20 and discount 10.
            crm.Create(new invoicedetail { invoiceid = Ref("invoice", invoice), isproductoverridden = new CrmBoolean(true), productdescription = description, quantity = new CrmDecimal(qty), priceperunit = new CrmMoney(price),
                baseamount = new CrmMoney(baseamount), extendedamount = new CrmMoney(baseamount - (discount ?? 0)), manualdiscountamount = discount == null ? null : new CrmMoney(discount.Value) });
        }

        /// <summary>
        /// The lines come to 100 + 30 − 10 − 25 − 5 = 90. The invoice's 10% discount is 9, which
        /// leaves 81; tax at 10% is 8.10 and the total is 89.10.
        /// </summary>
        [Fact]
        public void CreateInvoiceTurnsCreditAndDiscountLinesNegativeThenTakesTheInvoiceDiscountAndTax()
        {
            Guid account, project = Project(out account);
            // The discount percentage sits on the invoice itself and is applied after the lines
            // are summed.
            Guid id = crm.Create(new invoice { name = "INV-7001", customerid = new Customer("account", account), billto_city = "Springfield", discountpercentage = new CrmDecimal(10) });
            Line(id, "Labour", 2, 50, 100);
            Line(id, "Fittings", 1, 30, 30, 10);              // discount line -10 follows it
            Line(id, "CREDIT", 0, 1, 0, 25);                  // becomes one line of -25
            Line(id, "MAINTENANCECREDIT March", 0, 0, 0, 5);  // becomes "CREDIT March" -5

            string html = Page("CreateInvoice.aspx", "&id=" + id).Get().Html;

            Assert.Contains("INV-7001", html);
            Assert.Contains("<td>DISCOUNT - see item above</td>", html);
            Assert.Contains("<td>CREDIT March</td>", html);
            // Five rows: Labour, Fittings, its discount row, CREDIT, and CREDIT March.
            Assert.Equal(5, Regex.Matches(html, "<tr class=\"line\">").Count);
            Assert.Equal(new[] { 9m }, Amounts(html, "discount"));   // 10% of 100 + 30 - 10 - 25 - 5
            Assert.Equal(new[] { 81m }, Amounts(html, "subtotal"));
            Assert.Equal(new[] { 8.10m }, Amounts(html, "tax"));
            Assert.Equal(new[] { 89.10m }, Amounts(html, "total"));
        }

        /// <summary>
        /// A fixed discount of 5 and a 50% discount are both set. Taking the 50% would leave 50,
        /// while the fixed 5 leaves 95.
        /// </summary>
        [Fact]
        public void CreateInvoicePrefersTheFixedInvoiceDiscountToThePercentage()
        {
            Guid account, project = Project(out account);
            Guid id = crm.Create(new invoice { name = "INV-7002", customerid = new Customer("account", account), discountamount = new CrmMoney(5), discountpercentage = new CrmDecimal(50) });
            Line(id, "Labour", 1, 100, 100);

            string html = Page("CreateInvoice.aspx", "&id=" + id).Get().Html;

            Assert.Equal(new[] { 5m }, Amounts(html, "discount"));
            // 100 − 5 = 95. Tax at 10% is 9.50, so the total is 104.50.
            Assert.Equal(new[] { 95m }, Amounts(html, "subtotal"));
            Assert.Equal(new[] { 9.50m }, Amounts(html, "tax"));
            Assert.Equal(new[] { 104.50m }, Amounts(html, "total"));

            // The customer's own rate when the settings say so; an amount past seven digits keeps its cents.
            CustomerRate(account, 20);
            Guid large = crm.Create(new invoice { name = "INV-7006", customerid = new Customer("account", account) });
            Line(large, "Fit-out", 1, 123456.78m, 123456.78m);
            html = Page("CreateInvoice.aspx", "&id=" + large).Get().Html;
            Assert.Equal(new[] { 123456.78m }, Amounts(html, "subtotal"));
            Assert.Equal(new[] { 24691.36m }, Amounts(html, "tax"));
            Assert.Equal(new[] { 148148.14m }, Amounts(html, "total"));
        }

        /// <summary>
        /// InvoiceFrame, called with an invoice id and typename, embeds CreateInvoice for that
        /// invoice in an iframe. Its lines come to 3 × 20 = 60, and with 10% tax the total is 66.
        /// </summary>
        [Fact]
        public void InvoiceFrameShowsCreateInvoiceForTheInvoiceOfTheForm()
        {
            Guid account, project = Project(out account);
            Guid id = crm.Create(new invoice { name = "INV-7003", customerid = new Customer("account", account) });
            Line(id, "Labour", 3, 20, 60);

            string frame = Page("InvoiceFrame.aspx", "&id=" + id + "&typename=invoice").Get().Html;
            // The src attribute is HTML-encoded (for example, & as &amp;), so it is decoded before
            // it is requested.
            string src = HttpUtility.HtmlDecode(Regex.Match(frame, "<iframe[^>]* src=\"([^\"]*)\"").Groups[1].Value);
            Assert.StartsWith("CreateInvoice.aspx?", src);
            string html = new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + src).Get().Html;

            Assert.Contains("INV-7003", html);
            Assert.Equal(new[] { 66m }, Amounts(html, "total"));
        }

        /// <summary>
        /// Two invoices of 10 and 20 are picked together. With 10% tax each, their totals are 11
        /// and 22.
        /// </summary>
        [Fact]
        public void InvoiceSelectPostsTheChosenInvoicesToCreateInvoice()
        {
            Guid account, project = Project(out account);
            Guid a = crm.Create(new invoice { name = "INV-7004", customerid = new Customer("account", account) }), b = crm.Create(new invoice { name = "INV-7005", customerid = new Customer("account", account) });
            Line(a, "Labour", 1, 10, 10);
            Line(b, "Labour", 1, 20, 20);

            // Called with no id, InvoiceFrame points to InvoiceSelect instead of a single invoice.
            Assert.Contains("InvoiceSelect.aspx?", Page("InvoiceFrame.aspx", "").Get().Html);
            string select = Page("InvoiceSelect.aspx", "").Get().Html;
            // The selection form's action is decoded from the HTML and posted directly, as the
            // browser would submit it.
            string action = HttpUtility.HtmlDecode(Regex.Match(select, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            string html;
            // UploadValues sends a form-encoded POST. txtValues carries the invoice ids separated
            // by a comma, and the response bytes are read as UTF-8.
            using (WebClient browser = new WebClient())
                html = Encoding.UTF8.GetString(browser.UploadValues("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + action, new NameValueCollection { { "txtValues", a + "," + b } }));

            Assert.Contains("INV-7004", html);
            Assert.Contains("INV-7005", html);
            // Totals appear in the order the ids were posted.
            Assert.Equal(new[] { 11m, 22m }, Amounts(html, "total"));
        }
    }
}
