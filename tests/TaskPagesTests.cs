/*
 * Drives the project pages end to end over HTTP against the shared server. Each test creates
 * records through CrmService, opens a page with PageClient, posts its form back as a browser
 * would, and then reads the records to check what the page wrote. xUnit builds a new class
 * instance per test, so the constructor imports the customizations again and creates a new service
 * record each time. The helpers place projects, tasks and jobs at day and hour offsets from Start,
 * so expected dates are offsets of it too.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using QProject.Tests.Support;
using Xunit;

namespace QProject.Tests
{
    /// <summary>The task and job pages of 001 (Job.Master, renretroDateTime, renretroHrsMins) opened as CRM opens them.</summary>
    [Collection(CrmServerCollection.Name)]
    public class TaskPagesTests
    {
        private static readonly DateTime Start = new DateTime(2025, 3, 3); // a Monday
        private readonly CrmServerFixture server;
        /// <summary>
        /// Field initializers run before the constructor, which is fine here because xUnit builds
        /// the collection fixture, and so starts the server, before any test class instance.
        /// </summary>
        private readonly CrmService crm = new CrmWrapper(CrmServerFixture.OrganizationName).crmService;
        private readonly Guid me, service;

        public TaskPagesTests(CrmServerFixture server)
        {
            this.server = server;
            server.ImportCustomizations();
            // The caller's user id, expected as owner and resource on the jobs and appointments
            // the pages create.
            me = ((WhoAmIResponse)crm.Execute(new WhoAmIRequest())).UserId;
            // Project gives every project this service, and Job puts it on each appointment.
            service = crm.Create(new DynamicEntity { Name = "service", Properties = new Property[] { new StringProperty { Name = "name", Value = "Fitting" } } });
        }

        private PageClient Open(string page, Guid id)
        {
            // Loads the page at once with orgname and the record id in the query string, so the
            // returned client already holds the rendered form that Post sends back.
            return new PageClient("http://127.0.0.1:" + server.Port + "/ISV/OBVAZA/BRIVELIX/Project/" + page + ".aspx?orgname=" + CrmServerFixture.OrganizationName + "&id=" + id).Get();
        }

        /// <summary>A project on a 7-day week of 8-hour days, its jobs by default from 8:00 to 17:00.</summary>
        private Guid Project(int stage)
        {
            // Only the stage varies: the dependency test passes 1 and every other test passes 2.
            return crm.Create(new obvaza_q_project { obvaza_name = "Fit-out", obvaza_stage = new Picklist(stage), obvaza_startdate = new CrmDateTime(Start), obvaza_serviceid = new Lookup("service", service),
                obvaza_daysinweek = new CrmNumber(7), obvaza_hoursinday = new CrmNumber(8), obvaza_starttime = new Picklist(3), obvaza_endtime = new Picklist(12) });
        }

        private Guid Task(Guid project, string name, int days)
        {
            // Duration and number of days both take the day count; tasks to complete starts at 1,
            // and the tests expect it to reach 2 after a scheduled job and 0 after the only job is
            // closed.
            return crm.Create(new obvaza_q_projecttask { obvaza_name = name, obvaza_taskprojectid = new Lookup("obvaza_q_project", project), obvaza_duration = new CrmNumber(days), obvaza_noofdays = new CrmFloat(days), obvaza_tasktocomplete = new CrmNumber(1) });
        }

        /// <summary>A job and its appointment as TaskSchedule leaves them (with CRM's scheduled duration).</summary>
        private Guid Job(Guid task, int day, int from, int to, int status = 1)
        {
            // Example: day 2, from 9, to 17 gives 9:00 to 17:00 two days after Start, with a
            // scheduled duration of (17 − 9) × 60 = 480 minutes.
            DateTime start = Start.AddDays(day).AddHours(from), end = Start.AddDays(day).AddHours(to);
            Guid job = crm.Create(new obvaza_q_projectjob { obvaza_name = "Job " + from, obvaza_projecttaskid = new Lookup("obvaza_q_projecttask", task), obvaza_starttime = new CrmDateTime(start), obvaza_endtime = new CrmDateTime(end) });
            crm.Create(new serviceappointment { subject = "Job " + from, regardingobjectid = new Lookup("obvaza_q_projectjob", job), serviceid = new Lookup("service", service), scheduledstart = new CrmDateTime(start),
                scheduledend = new CrmDateTime(end), scheduleddurationminutes = new CrmNumber((to - from) * 60), resources = new[] { new activityparty { partyid = new Lookup("systemuser", me) } } });
            // SetState runs only for a status other than the default 1 and keeps the job Active;
            // CloseTask passes 3 for the jobs it expects the page to count as completed.
            if (status != 1) crm.Execute(new SetStateOBVAZA_q_projectjobRequest { OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active, OBVAZA_q_projectjobStatus = status, EntityId = job });
            return job;
        }

        private T[] All<T>(string entity, string attribute, Guid id) where T : BusinessEntity
        {
            // One equality condition on the given attribute, ordered by createdon, so rows come
            // back in creation order.
            QueryExpression query = new QueryExpression { EntityName = entity, ColumnSet = new AllColumns(), Orders = new[] { new OrderExpression { AttributeName = "createdon", OrderType = OrderType.Ascending } },
                Criteria = new FilterExpression { Conditions = new[] { new ConditionExpression { AttributeName = attribute, Operator = ConditionOperator.Equal, Values = new object[] { id } } } } };
            return crm.RetrieveMultiple(query).BusinessEntities.Cast<T>().ToArray();
        }

        private T Read<T>(string entity, Guid id) where T : BusinessEntity
        {
            return (T)crm.Retrieve(entity, id, new AllColumns());
        }

        private serviceappointment Appointment(Guid job)
        {
            // Single throws unless exactly one appointment regards the job, so every caller also
            // checks that no second appointment was made.
            return All<serviceappointment>("serviceappointment", "regardingobjectid", job).Single();
        }

        [Fact]
        public void TaskScheduleCreatesAJobAndAScheduledAppointmentForTheChosenUser()
        {
            Guid task = Task(Project(2), "Wiring", 2);

            // btnAdd adds a grid row first; ctl02 is that first data row, and its short name is
            // matched to the full control name by PageClient.
            Open("TaskSchedule", task).Post("btnAdd").Post("btnSave", "txtUser1", me.ToString(), "gvTask$ctl02$txtActivity", "Pull cables");

            obvaza_q_projectjob job = All<obvaza_q_projectjob>("obvaza_q_projectjob", "obvaza_projecttaskid", task).Single();
            // The page is expected to place the new job on the day after today at the project's
            // hours, not on the project dates, so the expectation is built from DateTime.Today.
            DateTime tomorrow = DateTime.Today.AddDays(1);
            Assert.Equal("Pull cables", job.obvaza_name);
            Assert.Equal(me, job.ownerid.Value);
            Assert.Equal(new CrmDateTime(tomorrow.AddHours(8)).Value, job.obvaza_starttime.Value); // the project's start and end times
            Assert.Equal(new CrmDateTime(tomorrow.AddHours(17)).Value, job.obvaza_endtime.Value);
            serviceappointment appointment = Appointment(job.obvaza_q_projectjobid.Value);
            Assert.Equal(4, appointment.statuscode.Value);
            Assert.Equal(service, appointment.serviceid.Value);
            Assert.Equal(me, appointment.resources.Single().partyid.Value);
            obvaza_q_projecttask read = Read<obvaza_q_projecttask>("obvaza_q_projecttask", task);
            // Tasks to complete went from the 1 Task set to 2, and activities read 0 of 1; the
            // close-job test expects 1/1 after closing.
            Assert.Equal(2, read.obvaza_tasktocomplete.Value);
            Assert.Equal("0/1", read.obvaza_activities);

            PageClient again = Open("TaskSchedule", task); // lists the task's job; removing it and saving deletes it
            Assert.Contains("value=\"Pull cables\"", again.Html);
            Guid trailer = crm.Create(new DynamicEntity { Name = "equipment", Properties = new Property[] { new StringProperty { Name = "name", Value = "Cable drum trailer" } } });
            // The delete button is fired through __EVENTTARGET, as a link button posts back. A new
            // row is then added and saved with equipment as the resource type and the trailer's id
            // in the equipment box.
            again.Post(null, "__EVENTTARGET", "gvTask$ctl02$btnDelete").Post("btnAdd").Post("btnSave", "gvTask$ctl02$txtActivity", "Test circuits", "ddlResource", "equipment", "txtEquipment1", trailer.ToString());
            Assert.Equal("Test circuits", All<obvaza_q_projectjob>("obvaza_q_projectjob", "obvaza_projecttaskid", task).Single().obvaza_name);
            string reopened = Open("TaskSchedule", task).Html; // shows the jobs' equipment and keeps the contact field to switch to
            Assert.Contains("selected=\"selected\" value=\"equipment\"", reopened);
            Assert.Contains("id=\"txtContact\"", reopened);

            Guid client = crm.Create(new DynamicEntity { Name = "contact", Properties = new Property[] { new StringProperty { Name = "firstname", Value = "Ann" }, new StringProperty { Name = "lastname", Value = "Client" } } });
            Open("TaskSchedule", task).Post("btnAdd").Post(null, "__EVENTTARGET", "gvTask$ctl02$btnDelete") // a row added below the saved one, then the saved one removed
                .Post("btnSave", "gvTask$ctl02$txtActivity", "Label circuits", "ddlResource", "contact", "txtEquipment1", "", "txtContact1", client.ToString());
            // Still one job: after the delete, the added row moved up to ctl02, which is why the
            // save names ctl02 again, now with a contact and an empty equipment box.
            Assert.Equal("Label circuits", All<obvaza_q_projectjob>("obvaza_q_projectjob", "obvaza_projecttaskid", task).Single().obvaza_name);
            string withContact = Open("TaskSchedule", task).Html; // a job with a contact and no equipment
            Assert.Contains("selected=\"selected\" value=\"contact\"", withContact);
            // The contact is expected to be shown as first and last name joined by a space.
            Assert.Contains("value=\"Ann Client\"", withContact);
        }

        [Fact]
        public void ProjectJobClosesAJobWithItsActualTimesTaskProgressAndProgressReport()
        {
            Guid task = Task(Project(2), "Wiring", 2);
            Guid job = Job(task, 2, 9, 17);

            // The first post opens the close form. The second fills the time boxes inside the two
            // date controls and gives a delay that is no number, so the page is expected to alert
            // and leave the job at status 1.
            PageClient page = Open("ProjectJob", job).Post("btnCloseJob").Post("btnComplete", "txtWorkDescription", "Cables pulled", "renretroStartDate$txtTime", "8:00 AM", "renretroEndDate$txtTime", "4:30 PM",
                "ddlRiskSchedule", "2", "txtDelay", "two", "txtRiskDescription", "Parts late");
            Assert.Contains("alert('The job could not be completed.');", page.Html); // a delay that is no number
            Assert.Equal(1, Read<obvaza_q_projectjob>("obvaza_q_projectjob", job).statuscode.Value);
            // PageClient keeps the page the failed attempt returned, so this posts that form again
            // with a numeric delay.
            page.Post("btnComplete", "txtWorkDescription", "Cables pulled", "renretroStartDate$txtTime", "8:00 AM", "renretroEndDate$txtTime", "4:30 PM",
                "ddlRiskSchedule", "2", "txtDelay", "2", "txtRiskDescription", "Parts late");

            obvaza_q_projectjob closed = Read<obvaza_q_projectjob>("obvaza_q_projectjob", job);
            Assert.Equal(3, closed.statuscode.Value);
            Assert.Equal(510, closed.obvaza_reportedtime.Value); // 8:00 to 16:30, in minutes
            Assert.Equal(new CrmDateTime(Start.AddDays(2).AddHours(8)).Value, closed.obvaza_starttime.Value);
            serviceappointment appointment = Appointment(job);
            Assert.Equal(8, appointment.statuscode.Value);
            // 16.5 hours after midnight is the posted 4:30 PM on the job's day.
            Assert.Equal(new CrmDateTime(Start.AddDays(2).AddHours(16.5)).Value, appointment.actualend.Value);
            obvaza_q_projecttask read = Read<obvaza_q_projecttask>("obvaza_q_projecttask", task);
            Assert.Equal(0, read.obvaza_tasktocomplete.Value);
            Assert.Equal("1/1", read.obvaza_activities);
            Assert.Equal("8.5 hours", read.obvaza_actualhoursdisplay);
            // 510 ÷ 60 = 8.5 hours against 2 × 8 = 16 planned hours: 8.5 ÷ 16 × 100 = 53.125,
            // compared to three decimals.
            Assert.Equal(53.125, read.obvaza_progress.Value, 3); // 510 reported minutes, 8.5 hours, over 2 days of 8 hours
            obvaza_qprogressreport report = All<obvaza_qprogressreport>("obvaza_qprogressreport", "obvaza_projectjobid", job).Single();
            Assert.Equal("Cables pulled", report.obvaza_summaryofcompletedworks);
            // Only the schedule impact was posted; the other four fields went back with the values
            // the page rendered, and the test expects 1 for each.
            Assert.Equal(new[] { 2, 1, 1, 1, 1 }, new[] { report.obvaza_impactschedule, report.obvaza_impactbudget, report.obvaza_impactquality, report.obvaza_impactqlty, report.obvaza_probability }.Select(p => p.Value));
            Assert.Equal(2, report.obvaza_delay.Value);
        }

        [Fact]
        public void ProjectJobCreatesNewJobsWithAppointmentsForTheJobsEquipment()
        {
            Guid crane = crm.Create(new DynamicEntity { Name = "equipment", Properties = new Property[] { new StringProperty { Name = "name", Value = "Crane" } } });
            Guid task = Task(Project(2), "Lifting", 2);
            Guid job = Job(task, 2, 9, 17);
            // Equipment is set on the existing job after Job creates it, so the new jobs made from
            // this page can take it over.
            crm.Update(new obvaza_q_projectjob { obvaza_q_projectjobid = new Key(job), obvaza_equipmentid = new Lookup("equipment", crane) });

            // Two btnAdd posts give rows ctl02 and ctl03, one activity each.
            Open("ProjectJob", job).Post("btnNewJob").Post("btnAdd").Post("btnAdd").Post("btnSave", "gvTask$ctl02$txtActivity", "Lift beams", "gvTask$ctl03$txtActivity", "Lift glass");

            // The original job is left out so only the two new ones are checked; their names are
            // sorted because creation order is not asserted.
            obvaza_q_projectjob[] jobs = All<obvaza_q_projectjob>("obvaza_q_projectjob", "obvaza_projecttaskid", task).Where(j => j.obvaza_q_projectjobid.Value != job).ToArray();
            Assert.Equal(new[] { "Lift beams", "Lift glass" }, jobs.Select(j => j.obvaza_name).OrderBy(n => n));
            foreach (obvaza_q_projectjob created in jobs)
            {
                Assert.Equal(crane, created.obvaza_equipmentid.Value);
                serviceappointment appointment = Appointment(created.obvaza_q_projectjobid.Value);
                Assert.Equal(4, appointment.statuscode.Value);
                Assert.Equal(crane, appointment.resources.Single().partyid.Value);
                Assert.Equal(me, appointment.ownerid.Value);
            }
            // The original job and the two new ones, none completed.
            Assert.Equal("0/3", Read<obvaza_q_projecttask>("obvaza_q_projecttask", task).obvaza_activities);
        }

        [Fact]
        public void ProjectJobAddsExpensesWithANoteAndDeletesTheCheckedOnes()
        {
            Guid job = Job(Task(Project(2), "Wiring", 2), 2, 9, 17);

            // The second btnCost reloads the list after the add, so page.Html holds the new row.
            PageClient page = Open("ProjectJob", job).Post("btnCost")
                .Post("btnCostAdd", "ddlType", "2", "txtQty", "3", "txtCost", "12.50", "txtDescription", "Cable", "txtNotes", "Bought at the depot").Post("btnCost");
            obvaza_q_projectexpense cable = All<obvaza_q_projectexpense>("obvaza_q_projectexpense", "obvaza_projectjobid", job).Single();
            // The total is quantity × unit cost: 3 × 12.50 = 37.50.
            Assert.Equal(new object[] { 2, 3.0, 12.50m, 37.50m }, new object[] { cable.obvaza_expensetype.Value, cable.obvaza_quantity.Value, cable.obvaza_expensecost.Value, cable.obvaza_total.Value });
            Assert.Equal("Bought at the depot", All<annotation>("annotation", "objectid", cable.obvaza_q_projectexpenseid.Value).Single().notetext);
            Assert.Contains(">37.50<", page.Html);

            // Checking the first row's box and posting btnDelete is expected to remove the only
            // expense.
            page.Post("btnDelete", "gvExpenses$ctl02$cbSelect", "on");

            Assert.Empty(All<obvaza_q_projectexpense>("obvaza_q_projectexpense", "obvaza_projectjobid", job));
        }

        /// <summary>
        /// Hours and minutes become decimal hours, and the total is that × the cost of 40. Example:
        /// 2 h 75 min = 2 + 75 ÷ 60 = 3.25 hours, shown as 03:15, total 3.25 × 40 = 130.
        /// </summary>
        [Theory]
        [InlineData("1", "30", 1.5, 60.0, "01:30")]
        [InlineData("2", "75", 3.25, 130.0, "03:15")] // 75 minutes carry into the hours
        [InlineData("", "50", 0.833333, 33.33, "00:50")] // 49.99... minutes before rounding
        public void TimeExpensesTakeHoursAndMinutesAsHours(string hours, string minutes, double quantity, double total, string shown)
        {
            Guid job = Job(Task(Project(2), "Wiring", 2), 2, 9, 17);

            // Attach must come before the post it belongs to, because Post sends the file once as
            // multipart/form-data and then clears it.
            PageClient page = Open("ProjectJob", job).Post("btnCost").Attach("UploadFile", "ticket.txt", "Parking")
                .Post("btnCostAdd", "ddlType", "1", "qHours$txtHours", hours, "qHours$txtMins", minutes, "txtCost", "40", "txtDescription", "Travel", "txtNotes", "").Post("btnCost");

            obvaza_q_projectexpense travel = All<obvaza_q_projectexpense>("obvaza_q_projectexpense", "obvaza_projectjobid", job).Single();
            Assert.Equal(1, travel.obvaza_expensetype.Value);
            Assert.Equal(quantity, travel.obvaza_quantity.Value, 6);
            Assert.Equal(total, (double)travel.obvaza_total.Value, 2);
            Assert.Contains("<td>" + shown + "</td>", page.Html);
            Assert.Equal("ticket.txt", All<annotation>("annotation", "objectid", travel.obvaza_q_projectexpenseid.Value).Single().filename); // an attachment without note text
        }

        [Fact]
        public void JobReassignTakesOverAnotherUsersJobAndGoesOnToProjectJob()
        {
            // A second user to own the job; the finally block deletes it whatever the outcome.
            Guid other = crm.Create(new systemuser { fullname = "Pat Fitter" });
            try
            {
                Guid job = Job(Task(Project(2), "Wiring", 2), 2, 9, 17);
                // Ownership moves to the other user so the page has someone else's job to offer.
                crm.Execute(new AssignRequest { Assignee = new SecurityPrincipal { PrincipalId = other, Type = SecurityPrincipalType.User }, Target = new TargetOwnedOBVAZA_q_projectjob { EntityId = job } });

                PageClient page = Open("JobReassign", job);
                Assert.Contains("This Job is assigned to Pat Fitter, do you wish to take over this job?", page.Html);
                page.Post("btnYes");

                // PageClient does not follow redirects, so Location shows where btnYes sends the
                // browser.
                Assert.StartsWith("/ISV/OBVAZA/BRIVELIX/Project/ProjectJob.aspx?id=" + job, page.Location);
                Assert.Equal(me, Read<obvaza_q_projectjob>("obvaza_q_projectjob", job).ownerid.Value);
                serviceappointment appointment = Appointment(job);
                Assert.Equal(me, appointment.ownerid.Value);
                Assert.Equal(me, appointment.resources.Single().partyid.Value);
                Assert.StartsWith("/ISV/OBVAZA/BRIVELIX/Project/ProjectJob.aspx?id=" + job, Open("JobReassign", job).Location); // now the caller's own job
            }
            finally
            {
                crm.Delete("systemuser", other);
            }
        }

        /// <summary>B (2 days) depends on A (3 days, from the project start) by type with a lag; types 5 and 7 take no predecessor.</summary>
        [Theory]
        [InlineData(1, 1, 4, 1)] // finish to start: after A's 3 days and the lag
        [InlineData(2, 1, 1, 1)] // start to start: the lag after A starts
        [InlineData(3, 1, 2, 1)] // finish to finish: B ends the lag after A ends
        [InlineData(5, 4, 4, 0)] // start on the date given (the project start shown) plus the lag
        [InlineData(7, 2, 2, 0)] // start from the project start plus the lag
        public void TaskDependencySavesTheDependencyAndReschedulesTheTasks(int type, int lag, int startDay, int dependencies)
        {
            // Example for finish to start with lag 1: A fills days 0 to 2, and B starts on day 2 +
            // 1 + 1 = 4 and ends on day 5. Start to start gives 0 + 1 = 1. Finish to finish ends B
            // on day 2 + 1 = 3, so it starts on day 2.
            Guid project = Project(1);
            Guid a = Task(project, "A", 3), b = Task(project, "B", 2);

            PageClient page = Open("TaskDependency", b).Post("btnAdd");
            // For types 5 and 7 the task choice is posted empty.
            page.Post("btnSave", "gvTask$ctl02$ddlTask", type < 5 ? a.ToString() : "", "gvTask$ctl02$ddlType", type.ToString(), "gvTask$ctl02$txtLag", lag.ToString());

            obvaza_q_projecttaskdependency saved = All<obvaza_q_projecttaskdependency>("obvaza_q_projecttaskdependency", "obvaza_projecttaskid", b).Single();
            Assert.Equal(type, saved.obvaza_dependencytype.Value);
            Assert.Equal(lag, saved.obvaza_lag.Value);
            // For types without a predecessor both sides become Guid.Empty, so the lookup is never
            // read.
            Assert.Equal(type < 5 ? a : Guid.Empty, type < 5 ? saved.obvaza_dependenttaskid.Value : Guid.Empty);
            obvaza_q_projecttask taskA = Read<obvaza_q_projecttask>("obvaza_q_projecttask", a), taskB = Read<obvaza_q_projecttask>("obvaza_q_projecttask", b);
            Assert.Equal(new CrmDateTime(Start).Value, taskA.obvaza_taskstartdate.Value);
            Assert.Equal(new CrmDateTime(Start.AddDays(2)).Value, taskA.obvaza_taskenddate.Value);
            Assert.Equal(new CrmDateTime(Start.AddDays(startDay)).Value, taskB.obvaza_taskstartdate.Value);
            Assert.Equal(new CrmDateTime(Start.AddDays(startDay + 1)).Value, taskB.obvaza_taskenddate.Value);
            // Only rows with a predecessor are counted: 1 for types 1 to 3 and 0 for types 5 and
            // 7.
            Assert.Equal(dependencies, taskB.obvaza_numberofdepedencies.Value);
            // Only finish to start goes on to the chained saves below.
            if (type != 1) return;

            Guid c = Task(project, "C", 1), d = Task(project, "D", 1); // C after B, then A after D and after C: a cycle A, B, C the lists let through
            Open("TaskDependency", c).Post("btnAdd").Post("btnSave", "gvTask$ctl02$ddlTask", b.ToString(), "gvTask$ctl02$ddlType", "1");
            // A gets two finish-to-start rows in one save, D in ctl02 and C in ctl03.
            Open("TaskDependency", a).Post("btnAdd").Post("btnAdd").Post("btnSave", "gvTask$ctl02$ddlTask", d.ToString(), "gvTask$ctl02$ddlType", "1", "gvTask$ctl03$ddlTask", c.ToString(), "gvTask$ctl03$ddlType", "1");
            Assert.Equal(2, Read<obvaza_q_projecttask>("obvaza_q_projecttask", a).obvaza_numberofdepedencies.Value); // the save ran to its end
        }

        [Fact]
        public void CloseTaskDeletesOpenJobsAndWritesTheActualsAndSummary()
        {
            Guid project = Project(2), task = Task(project, "Wiring", 3);
            // These two jobs get status 3, which the page should treat as completed; the third job
            // keeps status 1.
            Guid early = Job(task, 1, 8, 12, 3), late = Job(task, 2, 9, 17, 3);
            Job(task, 0, 7, 18); // open: deleted
            // Both completed jobs are marked billed, which leaves the expense as the only item
            // still to bill.
            foreach (Guid done in new[] { early, late }) crm.Update(new obvaza_q_projectjob { obvaza_q_projectjobid = new Key(done), obvaza_billed = new CrmBoolean(true) });
            crm.Create(new obvaza_q_projectexpense { obvaza_name = "Cable", obvaza_projectjobid = new Lookup("obvaza_q_projectjob", late), obvaza_expensetype = new Picklist(2), obvaza_quantity = new CrmFloat(1), obvaza_expensecost = new CrmMoney(5m), obvaza_total = new CrmMoney(5m) });

            PageClient page = Open("CloseTask", task);
            Assert.Contains("There are 1 jobs for this task that have not been completed.", page.Html);
            Assert.Contains("There are items that have yet to be billed.", page.Html); // the unbilled expense of a billed job
            page.Post("btnYes", "txtSummary", "All rooms wired");

            // Only the two completed jobs remain; the ids are sorted on both sides so their order
            // does not matter.
            Assert.Equal(new[] { early, late }.OrderBy(g => g), All<obvaza_q_projectjob>("obvaza_q_projectjob", "obvaza_projecttaskid", task).Select(j => j.obvaza_q_projectjobid.Value).OrderBy(g => g));
            obvaza_q_projecttask read = Read<obvaza_q_projecttask>("obvaza_q_projecttask", task);
            Assert.Equal(3, read.statuscode.Value);
            // The actual start is the earliest completed job's start (day 1, 8:00) and the actual
            // end is the latest one's end (day 2, 17:00); the open job's 7:00 to 18:00 on day 0 is
            // not counted.
            Assert.Equal(new CrmDateTime(Start.AddDays(1).AddHours(8)).Value, read.obvaza_actualstarttime.Value);
            Assert.Equal(new CrmDateTime(Start.AddDays(2).AddHours(17)).Value, read.obvaza_actualendtime.Value);
            Assert.Equal("All rooms wired", read.obvaza_tasksummary);

            Guid idle = Task(project, "Tidy", 1); // no completed job: the summary is kept all the same
            Job(idle, 0, 7, 18);
            Open("CloseTask", idle).Post("btnYes", "txtSummary", "Nothing left to do");
            Assert.Equal("Nothing left to do", Read<obvaza_q_projecttask>("obvaza_q_projecttask", idle).obvaza_tasksummary);
        }

        [Fact]
        public void ProjectExpensesListsEveryExpenseOfTheProjectWithItsNotesAndTheGrandTotal()
        {
            Guid project = Project(2);
            Guid wiring = Job(Task(project, "Wiring", 2), 2, 9, 17), travel = Job(Task(project, "Travel", 1), 3, 9, 17);
            Guid cable = crm.Create(new obvaza_q_projectexpense { obvaza_name = "Cable", obvaza_description = "Cable", obvaza_projectjobid = new Lookup("obvaza_q_projectjob", wiring), obvaza_expensetype = new Picklist(2), obvaza_quantity = new CrmFloat(3), obvaza_expensecost = new CrmMoney(12.5m), obvaza_total = new CrmMoney(37.5m) });
            // A time expense of 50 minutes stored as 50 ÷ 60 hours; its total 60.00 equals 50 ÷ 60
            // × 72.
            crm.Create(new obvaza_q_projectexpense { obvaza_name = "Drive", obvaza_description = "Drive", obvaza_projectjobid = new Lookup("obvaza_q_projectjob", travel), obvaza_expensetype = new Picklist(1), obvaza_quantity = new CrmFloat(50 / 60.0), obvaza_expensecost = new CrmMoney(72m), obvaza_total = new CrmMoney(60m) });
            Guid[] notes = new[] { "Receipt", "Invoice", "Photo" }.Select(s => crm.Create(new annotation { subject = s, objectid = new Lookup("obvaza_q_projectexpense", cable), objecttypecode = new EntityNameReference("obvaza_q_projectexpense") })).ToArray();

            // Opened with the project id, the page is expected to gather the expenses of jobs
            // under both tasks.
            string html = Open("ProjectExpenses", project).Html;

            Assert.Contains("<td>Cable</td><td>3.00</td><td>12.50</td>", html);
            Assert.Contains("<td>Drive</td><td>00:50</td><td>72.00</td>", html); // 50 minutes, not 49
            foreach (Guid note in notes) Assert.Single(Regex.Matches(html, Regex.Escape("popUp(\"/" + CrmServerFixture.OrganizationName + "/notes/edit.aspx?id=" + note + "\")")).Cast<Match>()); // each note linked once
            Assert.Contains(">97.50</td>", html); // 37.50 + 60.00, the notes' own rows adding nothing
        }
    }
}
