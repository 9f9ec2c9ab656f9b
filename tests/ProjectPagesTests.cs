/*
 * Opens the project pages over HTTP on the fixture's port with orgname and id in the query string,
 * as CRM does, then checks both the returned HTML and the records the pages wrote, read back
 * through the CrmWrapper's service. NewProject builds a small first-stage project and keeps its
 * ids in the ids field, so a test must call it before reading ids. The settings record, the users
 * and the closure calendar are shared by every test, so tests that change them undo it in finally
 * blocks. ProjectHelperDaysTests calls ProjectHelper's day arithmetic directly, making its closure
 * entries by reflection.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Web;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using OBVAZA.Project;
using QProject.Tests.Support;
using Xunit;

namespace QProject.Tests
{
    /// <summary>The project pages of 001 opened as CRM opens them, on records of the CRM stand-in.</summary>
    [Collection(CrmServerCollection.Name)]
    public class ProjectPagesTests
    {
        private readonly CrmServerFixture server;
        /// <summary>
        /// The same wrapper is passed to JobHelper and ProjectHelper, and crm is its service, so
        /// test records and helper reads use one organization.
        /// </summary>
        private readonly CrmWrapper wrapper = new CrmWrapper(CrmServerFixture.OrganizationName);
        private CrmService crm { get { return wrapper.crmService; } }

        public ProjectPagesTests(CrmServerFixture server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so the customizations are imported before
            // every test.
            server.ImportCustomizations();
        }

        private PageClient Page(string page, Guid id)
        {
            // The path, orgname and id are all the pages get; Page is only for pages that work on
            // one record.
            return new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + page + "?orgname=" + CrmServerFixture.OrganizationName + "&id=" + id);
        }

        private Guid[] ids; // project, task T1 (3 days, 2 resources), task T2 (2 days, after T1), dependency, billing

        /// <summary>A new-stage project on a 5-day week with T2 finishing after T1 and a billing of 150 on T1.</summary>
        private Guid NewProject()
        {
            // Total days 10 and budget 1000 are set so that a page which recalculates them visibly
            // overwrites them.
            Guid p = crm.Create(new obvaza_q_project { obvaza_name = "Build", obvaza_stage = new Picklist(1), obvaza_startdate = new CrmDateTime(DateTime.Today), obvaza_daysinweek = new CrmNumber(5), obvaza_hoursinday = new CrmNumber(8), obvaza_totaldays = new CrmFloat(10), obvaza_budget = new CrmMoney(1000m) });
            // T1's 120 actual hours and allowance of 300 feed the resource page's percentages and
            // budget.
            Guid t1 = crm.Create(new obvaza_q_projecttask { obvaza_name = "T1", obvaza_taskprojectid = new Lookup("obvaza_q_project", p), obvaza_duration = new CrmNumber(3), obvaza_numberofresources = new CrmNumber(2), obvaza_allowance = new CrmMoney(300m), obvaza_actualhours = new CrmNumber(120) });
            Guid t2 = crm.Create(new obvaza_q_projecttask { obvaza_name = "T2", obvaza_taskprojectid = new Lookup("obvaza_q_project", p), obvaza_duration = new CrmNumber(2), obvaza_numberofresources = new CrmNumber(1), obvaza_allowance = new CrmMoney(200m) });
            // T2 is the dependent task and T1 the one it follows, with type 1 and no lag, so T2
            // starts on the working day after T1 ends.
            Guid dep = crm.Create(new obvaza_q_projecttaskdependency { obvaza_projectid = new Lookup("obvaza_q_project", p), obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", t2), obvaza_dependenttaskid = new Lookup("obvaza_q_projecttask", t1), obvaza_dependencytype = new Picklist(1), obvaza_lag = new CrmNumber(0) });
            // The billing of 150 on T1 is the only cost, so it becomes the project's accumulated
            // cost.
            Guid bill = crm.Create(new obvaza_q_projectbilling { obvaza_projectid = new Lookup("obvaza_q_project", p), obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", t1), obvaza_totalamount = new CrmMoney(150m) });
            // The order is fixed: ids[1] is T1, ids[2] T2, ids[3] the dependency and ids[4] the
            // billing, as the asserts index them.
            ids = new[] { p, t1, t2, dep, bill };
            return p;
        }

        private T Read<T>(string entity, Guid id) where T : BusinessEntity
        {
            // The caller must pass the typed entity class that matches the entity name, or the
            // cast fails.
            return (T)crm.Retrieve(entity, id, new AllColumns());
        }

        /// <summary>"statecode/statuscode" of a record, read as a dynamic entity.</summary>
        private string State(string entity, Guid id)
        {
            // The filter uses the entity name plus "id" as the key attribute, which holds for
            // every entity these tests read.
            QueryExpression query = new QueryExpression { EntityName = entity, ColumnSet = new ColumnSet(new[] { "statecode", "statuscode" }), Criteria = new FilterExpression { Conditions = new[] { new ConditionExpression { AttributeName = entity + "id", Operator = ConditionOperator.Equal, Values = new object[] { id } } } } };
            DynamicEntity found = (DynamicEntity)((RetrieveMultipleResponse)crm.Execute(new RetrieveMultipleRequest { Query = query, ReturnDynamicEntities = true })).BusinessEntityCollection.BusinessEntities[0];
            // Single requires exactly one state and one status property, and the result reads like
            // "Inactive/2".
            return found.Properties.OfType<StateProperty>().Single().Value + "/" + found.Properties.OfType<StatusProperty>().Single().Value.Value;
        }

        private static DateTime Day(CrmDateTime value)
        {
            // Dates are parsed with the invariant culture in the exact stored pattern, so the
            // machine's regional settings cannot change the day.
            return DateTime.ParseExact(value.Value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void NewProjectPassesTheTrialGateAndOpensTheProjectFormOfItsObjectTypeCode()
        {
            // With no id the page does not open a record; it sends the browser to the entity's
            // form by its type code 10001.
            PageClient page = new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/NewProject.aspx?orgname=" + CrmServerFixture.OrganizationName).Get();

            Assert.Contains("goto('/" + CrmServerFixture.OrganizationName + "/userdefined/edit.aspx?etc=10001')", page.Html);
        }

        [Fact]
        public void TrialAllowsFiveUsersAndSendsTheSixthToTheExpiredPage()
        {
            obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(wrapper);
            // The trial window runs from the day the settings were created through 30 days later
            // plus 86399 seconds, which is up to the last second of that day.
            DateTime start = Day(settings.createdon).Date;
            // Only enough users are created to bring the count in that window to five, so the
            // sixth user is the first one over the limit.
            Guid[] users = Enumerable.Range(0, 5 - JobHelper.GetUserCount(start, start.AddDays(30).AddSeconds(86399), wrapper)).Select(i => crm.Create(new systemuser { fullname = "User " + i })).ToArray();
            Guid sixth = Guid.Empty;
            try
            {
                // Five users are still allowed, and the sixth alone must switch CheckExpiry to
                // true.
                Assert.False(ProjectHelper.CheckExpiry(wrapper));
                sixth = crm.Create(new systemuser { fullname = "User 6" });
                Assert.True(ProjectHelper.CheckExpiry(wrapper));

                PageClient implement = Page("ImplementProject.aspx", NewProject()).Get();
                // Only the last segment of the redirect is compared, so the path in front of it
                // may be absolute or relative.
                Assert.Equal("Expired.aspx?orgname=" + CrmServerFixture.OrganizationName, implement.Location.Substring(implement.Location.LastIndexOf('/') + 1));
                // The Location header may be relative, so it is resolved against the URL of the
                // page that sent it.
                PageClient expired = new PageClient(new Uri(new Uri(implement.Url), implement.Location).ToString()).Get();
                // The users panel must show and the general expired panel must not, so the expired
                // page tells the two causes apart.
                Assert.Contains("id=\"pnlExpiredUsers\"", expired.Html);
                Assert.DoesNotContain("id=\"pnlExpired\"", expired.Html);
                Assert.Contains("Trail allows only 5 user.", expired.Html);
            }
            finally
            {
                // Guid.Empty marks a sixth user that was never created, so only users that exist
                // are deleted, even after a failed assert.
                foreach (Guid user in users.Concat(new[] { sixth }).Where(u => u != Guid.Empty)) crm.Delete("systemuser", user);
            }
        }

        [Fact]
        public void AStoredLicenceKeyThatCannotBeReadCountsAsExpired()
        {
            obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(wrapper);
            // A stored key the helper cannot read must count as expired and not raise an
            // exception.
            crm.Update(new obvaza_qprojectsettings { obvaza_qprojectsettingsid = settings.obvaza_qprojectsettingsid, obvaza_licensekey = "ABCD-1234" });
            try
            {
                Assert.True(ProjectHelper.CheckExpiry(wrapper));
            }
            finally
            {
                // The key is cleared in finally, and the check after it shows an empty key counts
                // as not expired.
                crm.Update(new obvaza_qprojectsettings { obvaza_qprojectsettingsid = settings.obvaza_qprojectsettingsid, obvaza_licensekey = "" });
            }
            Assert.False(ProjectHelper.CheckExpiry(wrapper));
        }

        [Fact]
        public void SettingsPageSavesTheSettingsAndRefusesATypedLicenceKey()
        {
            obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(wrapper);
            // The page splits a stored number at its last hyphen: "PRJ-1000" shows the prefix
            // "PRJ" and "TSK-AU-2000" shows "TSK-AU" and "2000".
            crm.Update(new obvaza_qprojectsettings { obvaza_qprojectsettingsid = settings.obvaza_qprojectsettingsid, obvaza_usecustomertaxvalue = new CrmBoolean(false), obvaza_projectnumber = "PRJ-1000", obvaza_tasknumber = "TSK-AU-2000" });
            PageClient page = new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/qprojectsettings.aspx?orgname=" + CrmServerFixture.OrganizationName).Get();
            Assert.Equal("PRJ", page.Field("txtPrefixPRJ"));
            Assert.Equal("TSK-AU", page.Field("txtPrefixTSK")); // a prefix with a hyphen
            Assert.Equal("2000", page.Field("txtCurrentNumberTSK"));

            // The key field is opened for editing first, then the save is posted through the
            // link's __EVENTTARGET with the new values and a key that cannot be read.
            page.Post("btnEditKey").Post(null, "__EVENTTARGET", "lnkbtnSave", "txtBusinessName", "Acme Pty", "txtTaxRate", "12.5", "rbolUseTaxRateFromAccCont", "Yes",
                "txtPrefixPRJ", "PX", "txtCurrentNumberPRJ", "1500", "txtKey", "NOT-A-KEY");

            obvaza_qprojectsettings saved = JobHelper.GetCustomSettings(wrapper);
            Assert.Equal("Acme Pty", saved.obvaza_businessname);
            Assert.Equal(12.5, saved.obvaza_taxvalue.Value);
            Assert.True(saved.obvaza_usecustomertaxvalue.Value);
            // The new prefix and current number are saved joined by a hyphen, the typed key is not
            // stored, and the task number that was not changed stays as it was.
            Assert.Equal("PX-1500", saved.obvaza_projectnumber);
            Assert.True(string.IsNullOrEmpty(saved.obvaza_licensekey));
            Assert.Equal("TSK-AU-2000", saved.obvaza_tasknumber);

            // MYOB with no unit group, so no default unit to save: the user is told, nothing is saved.
            page.Post(null, "__EVENTTARGET", "lnkbtnSave", "drpAccountingType", "2", "txtBusinessName", "Other Pty");
            // The refused save puts up an alert instead of throwing, and the business name saved
            // before stays in place.
            Assert.Contains("alert('Settings have not been saved.');", page.Html);
            Assert.Equal("Acme Pty", JobHelper.GetCustomSettings(wrapper).obvaza_businessname);
        }

        [Fact]
        public void ReschedulePageMovesTheTasksAndDependenciesOverTheWeekend()
        {
            Guid project = NewProject();
            // The Thursday is at least a week ahead, so the new start is always a later day that
            // falls before a weekend.
            DateTime thursday = DateTime.Today.AddDays(7);
            while (thursday.DayOfWeek != DayOfWeek.Thursday) thursday = thursday.AddDays(1);
            PageClient page = Page("RescheduleProject.aspx", project).Get();

            // The date is typed in the user's own date format, as a user of the page would enter
            // it.
            page.Post("btnSave", "renretroProjectDate$txtDate", thursday.ToString(JobHelper.UserDateFormatString(wrapper), CultureInfo.InvariantCulture), "txtDays", "5");

            Assert.Contains("window.opener.location.reload(true)", page.Html);
            // The project start moves to the date that was posted.
            Assert.Equal(thursday, Day(Read<obvaza_q_project>("obvaza_q_project", project).obvaza_startdate));
            obvaza_q_projecttask t1 = Read<obvaza_q_projecttask>("obvaza_q_projecttask", ids[1]), t2 = Read<obvaza_q_projecttask>("obvaza_q_projecttask", ids[2]);
            // T1 works Thursday, Friday and Monday; T2 follows on Tuesday and Wednesday.
            Assert.Equal(new[] { thursday, thursday.AddDays(4), thursday.AddDays(5), thursday.AddDays(6) }, new[] { Day(t1.obvaza_taskstartdate), Day(t1.obvaza_taskenddate), Day(t2.obvaza_taskstartdate), Day(t2.obvaza_taskenddate) });
            // The dependency's days-from-zero is 5, the calendar days from the project start on
            // Thursday to T2's start on Tuesday.
            Assert.Equal(5, Read<obvaza_q_projecttaskdependency>("obvaza_q_projecttaskdependency", ids[3]).obvaza_daysfromzero.Value);

            // T3 after T2 and T2 after T3 as well: the cycle is followed once and the save runs to its end.
            Guid t3 = crm.Create(new obvaza_q_projecttask { obvaza_name = "T3", obvaza_taskprojectid = new Lookup("obvaza_q_project", project), obvaza_duration = new CrmNumber(1) });
            crm.Create(new obvaza_q_projecttaskdependency { obvaza_projectid = new Lookup("obvaza_q_project", project), obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", t3), obvaza_dependenttaskid = new Lookup("obvaza_q_projecttask", ids[2]), obvaza_dependencytype = new Picklist(1), obvaza_lag = new CrmNumber(0) });
            crm.Create(new obvaza_q_projecttaskdependency { obvaza_projectid = new Lookup("obvaza_q_project", project), obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", ids[2]), obvaza_dependenttaskid = new Lookup("obvaza_q_projecttask", t3), obvaza_dependencytype = new Picklist(1), obvaza_lag = new CrmNumber(0) });
            // The same post runs again with the cycle in place, and reaching the reload script
            // shows the save ended normally.
            page = Page("RescheduleProject.aspx", project).Get().Post("btnSave", "renretroProjectDate$txtDate", thursday.ToString(JobHelper.UserDateFormatString(wrapper), CultureInfo.InvariantCulture), "txtDays", "5");
            Assert.Contains("window.opener.location.reload(true)", page.Html);

            // A task fixed to start on that Thursday: a later project start is refused, the task named in the message.
            Guid fixedTask = crm.Create(new obvaza_q_projecttask { obvaza_name = "O'Brien", obvaza_taskprojectid = new Lookup("obvaza_q_project", project), obvaza_duration = new CrmNumber(1), obvaza_taskstartdate = new CrmDateTime(thursday) });
            // Type 5 with a task date fixes the task to that day, so a project start a week later
            // is refused.
            crm.Create(new obvaza_q_projecttaskdependency { obvaza_projectid = new Lookup("obvaza_q_project", project), obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", fixedTask), obvaza_dependencytype = new Picklist(5), obvaza_taskdate = new CrmDateTime(thursday), obvaza_lag = new CrmNumber(0) });
            page = Page("RescheduleProject.aspx", project).Get().Post("btnSave", "renretroProjectDate$txtDate", thursday.AddDays(7).ToString(JobHelper.UserDateFormatString(wrapper), CultureInfo.InvariantCulture), "txtDays", "5");
            Assert.Contains("alert('Task O\\u0027Brien is schedule to start on the ", page.Html);

            // A dependency that names no task stops the save with a message; the window stays open.
            crm.Create(new obvaza_q_projecttaskdependency { obvaza_projectid = new Lookup("obvaza_q_project", project) });
            page = Page("RescheduleProject.aspx", project).Get().Post("btnSave", "renretroProjectDate$txtDate", thursday.ToString(JobHelper.UserDateFormatString(wrapper), CultureInfo.InvariantCulture), "txtDays", "5");
            // No reload script means the save stopped before closing the window, and an alert
            // explains why.
            Assert.DoesNotContain("window.opener.location.reload(true)", page.Html);
            Assert.Contains("alert('", page.Html);
        }

        [Fact]
        public void ImplementPageMovesTheProjectIntoImplementationAndActivatesItsTasks()
        {
            Guid project = NewProject();
            // T1 is made inactive first, so the implement page has to set it active again.
            crm.Execute(new SetStateOBVAZA_q_projecttaskRequest { EntityId = ids[1], OBVAZA_q_projecttaskState = OBVAZA_q_projecttaskState.Inactive, OBVAZA_q_projecttaskStatus = 2 });
            PageClient page = Page("ImplementProject.aspx", project).Get();
            // The prompt shows today's date in the user's format, and the HTML is decoded before
            // the text is compared.
            Assert.Contains("The project will be implemented to start on the " + DateTime.Today.ToString(JobHelper.UserDateFormatString(wrapper)), HttpUtility.HtmlDecode(page.Html));

            page.Post("btnYes");

            Assert.Contains("window.close()", page.Html);
            // Stage 2 marks implementation, and T1 must read Active with status 1 again.
            Assert.Equal(2, Read<obvaza_q_project>("obvaza_q_project", project).obvaza_stage.Value);
            Assert.Equal("Active/1", State("obvaza_q_projecttask", ids[1]));
            // Opening the page a second time finds the stage already set and says so instead of
            // asking again.
            Assert.Contains("Project is already in implementation stage.", Page("ImplementProject.aspx", project).Get().Html);
        }

        [Fact]
        public void ResourceCalculationPageRecalculatesTheProjectFromItsTasksAndBillings()
        {
            Guid project = NewProject();

            // The page recalculates as soon as it is opened with a GET, with nothing posted, and
            // then closes.
            PageClient page = Page("ResourceCalculation.aspx", project).Get();

            Assert.Contains("window.close()", page.Html);
            obvaza_q_project read = Read<obvaza_q_project>("obvaza_q_project", project);
            Assert.Equal(8, read.obvaza_totaldays.Value);          // 3 days x 2 + 2 days x 1
            Assert.Equal(500m, read.obvaza_budget.Value);           // the task allowances
            Assert.Equal(150m, read.obvaza_accumulatedcost.Value);  // the billings
            Assert.Equal(15, read.obvaza_percentageofprojectedcost.Value, 3);
            Assert.Equal(2.5, read.obvaza_percentageoverprojecteddays.Value, 3); // T1's 120 minutes are 2 hours, a quarter of an 8-hour day, of 10 days
            // A task's number of days is its duration times its resources: 3 × 2 for T1.
            Assert.Equal(6, Read<obvaza_q_projecttask>("obvaza_q_projecttask", ids[1]).obvaza_noofdays.Value);
        }

        [Fact]
        public void CompletePageClosesTheProjectAndEverythingUnderIt()
        {
            Guid project = NewProject();
            PageClient page = Page("CompleteProject.aspx", project).Get();

            // btnYes confirms, then btnClose posts the summary that completes the project.
            page.Post("btnYes").Post("btnClose", "txtProjectSummary", "Done");

            Assert.Contains("parent.window.close();", page.Html);
            // The project and the task, dependency and billing under it all end Inactive with
            // status 2.
            Assert.Equal("Inactive/2", State("obvaza_q_project", project));
            Assert.Equal("Inactive/2", State("obvaza_q_projecttask", ids[1]));
            Assert.Equal("Inactive/2", State("obvaza_q_projecttaskdependency", ids[3]));
            Assert.Equal("Inactive/2", State("obvaza_q_projectbilling", ids[4]));
            // Opening the page again shows the completed panel instead of the prompt.
            Assert.Contains("id=\"pnlComplete\"", Page("CompleteProject.aspx", project).Get().Html);
        }

        [Fact]
        public void ChartPagesComputeTheGanttDataOfTheTasks()
        {
            Guid project = NewProject();
            // Both chart pages must produce the same task data for the same project.
            foreach (string chart in new[] { "Chart.aspx", "GanttChart.aspx" })
            {
                PageClient page = Page(chart, project).Get();
                string html = HttpUtility.HtmlDecode(page.Html);

                Assert.Contains("<task name='Planned T1' processId='" + ids[1] + "'", html);
                Assert.Contains("<task name='Planned T2' processId='" + ids[2] + "'", html);
                Assert.Contains("<connector fromTaskId='" + ids[2] + "' toTaskId='" + ids[1] + "'", html); // T2's start joined to T1's end
                Assert.Equal("190", page.Field("txtHeight")); // 110 + 40 per task
            }
            // Chart.aspx links to GanttChart.aspx for the same project id.
            Assert.Contains("GanttChart.aspx?id=" + project, Page("Chart.aspx", project).Get().Html);

            // A project in implementation that observes closure days; its first task, planned 4-29 March, finished on 4 March.
            DateTime march4 = new DateTime(2024, 3, 4);
            Guid org = ((WhoAmIResponse)crm.Execute(new WhoAmIRequest())).OrganizationId;
            // The current closure calendar is kept, so the finally block can put it back.
            UniqueIdentifier calendar = ((organization)crm.Retrieve("organization", org, new ColumnSet(new[] { "businessclosurecalendarid" }))).businessclosurecalendarid;
            // One closure day 1440 minutes long falls nine days after the first task's start,
            // inside its planned span.
            Guid showDay = crm.Create(new calendar { calendarrules = new[] { new calendarrule { name = "Show day", starttime = new CrmDateTime(march4.AddDays(9)), duration = new CrmNumber(1440) } } });
            crm.Update(new organization { organizationid = new Key(org), businessclosurecalendarid = new UniqueIdentifier(showDay) });
            try
            {
                // Stage 2 puts the project in implementation, and observing closure days makes the
                // charts draw the closure calendar.
                Guid early = crm.Create(new obvaza_q_project { obvaza_name = "Fit-out", obvaza_stage = new Picklist(2), obvaza_startdate = new CrmDateTime(march4), obvaza_daysinweek = new CrmNumber(5), obvaza_observebusinessclosuredays = new CrmBoolean(true) });
                Guid a = crm.Create(new obvaza_q_projecttask { obvaza_name = "A", obvaza_taskprojectid = new Lookup("obvaza_q_project", early), obvaza_taskstartdate = new CrmDateTime(march4), obvaza_taskenddate = new CrmDateTime(march4.AddDays(25)),
                    obvaza_actualstarttime = new CrmDateTime(march4.AddHours(9)), obvaza_actualendtime = new CrmDateTime(march4.AddHours(17)) });
                crm.Create(new obvaza_q_projectjob { obvaza_name = "Snagging", obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", a) }); // not started yet
                // Expected dates are written in the user's date format, as the pages write them
                // into the chart XML.
                string format = JobHelper.UserDateFormatString(wrapper), end = march4.AddDays(25).ToString(format, CultureInfo.InvariantCulture), day = march4.ToString(format, CultureInfo.InvariantCulture);
                foreach (string chart in new[] { "Chart.aspx", "GanttChart.aspx" })
                {
                    string html = HttpUtility.HtmlDecode(Page(chart, early).Get().Html);
                    Assert.Contains("<category start='" + end + "' end='" + end + "'", html); // the grid runs on to the planned end
                    Assert.Contains("<line start='" + march4.AddDays(9).ToString(format, CultureInfo.InvariantCulture) + "' displayValue=' '  color='339933'", html); // the closure day
                    Assert.Contains("<task name='Actual A' processId='" + a + "' start='" + day + "' end='" + day + "'", html); // the task's own actual dates, as its job has none
                }
            }
            finally
            {
                // The organization's original closure calendar is restored even when an assert
                // fails.
                crm.Update(new organization { organizationid = new Key(org), businessclosurecalendarid = calendar });
            }
        }

        [Fact]
        public void WebForm1IsABlankPage()
        {
            // This page is opened with no orgname or id and is only checked for its empty panel.
            Assert.Contains("<div id=\"Panel1\">", new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/WebForm1.aspx").Get().Html);
        }
    }

    /// <summary>The working-day and closure-day arithmetic of ProjectHelper that scheduling rests on.</summary>
    public class ProjectHelperDaysTests
    {
        /// <summary>
        /// Starting on a Thursday makes four working days cross a weekend, so the day counts show
        /// which days are taken off.
        /// </summary>
        private static readonly DateTime Thursday = new DateTime(2024, 5, 2);

        private static ArrayList Closed(params DateTime[] days)
        {
            // ClosureDays is looked up by name and only its closeDate field is set, since that is
            // the field these tests need filled in.
            Type closure = typeof(ProjectHelper).Assembly.GetType("OBVAZA.Project.ClosureDays");
            ArrayList list = new ArrayList();
            foreach (DateTime day in days)
            {
                object c = Activator.CreateInstance(closure);
                closure.GetField("closeDate").SetValue(c, day);
                list.Add(c);
            }
            return list;
        }

        [Theory]
        [InlineData(5, 6)]  // Thursday, Friday, Monday, Tuesday: the weekend is stretched over
        [InlineData(6, 5)]  // only Sunday off
        [InlineData(7, 4)]  // every day works
        [InlineData(0, 6)]  // any other week length keeps Saturday and Sunday off
        public void DurationStretchesOverTheDaysOffOfTheWeek(int daysInWeek, int days)
        {
            // CalcDuration returns the calendar days a span of working days covers: on a 5-day
            // week, 4 days from Thursday take in Thursday, Friday, Monday and Tuesday, which is 6
            // days.
            Assert.Equal(days, ProjectHelper.CalcDuration(new ArrayList(), daysInWeek, 4, Thursday));
        }

        [Fact]
        public void ClosureDaysAreSkippedButNotTwiceOnAWeekend()
        {
            Assert.Equal(6, ProjectHelper.CalcDuration(Closed(Thursday.AddDays(1)), 5, 3, Thursday));  // Thursday, Monday, Tuesday
            Assert.Equal(5, ProjectHelper.CalcDuration(Closed(Thursday.AddDays(2)), 5, 3, Thursday));  // a closed Saturday is off already
            Assert.Equal(4, ProjectHelper.CalcDuration(Closed(Thursday.AddDays(1)), 7, 3, Thursday));
        }

        [Fact]
        public void DayOfWeekOffsetCountsWorkingDaysFromTheStart()
        {
            Assert.Equal(5, ProjectHelper.CalcDayOfWeek(new ArrayList(), 5, 3, Thursday));          // 3 working days later is Tuesday
            Assert.Equal(6, ProjectHelper.CalcDayOfWeek(Closed(Thursday), 5, 3, Thursday));         // a closed start day moves it on
            Assert.Equal(3, ProjectHelper.CalcDayOfWeek(new ArrayList(), 5, 3, Thursday.AddDays(4))); // from a Monday no weekend is crossed
        }
    }
}
