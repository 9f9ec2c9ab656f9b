/*
 * Builds the XML for a project Gantt chart from CRM records. It takes the project id and
 * organization name from the query string and loads the project, its tasks and its task
 * dependencies. It writes the XML, with a computed chart width and height, into hidden input
 * fields. On the first request Page_Load fills the task, milestone and dependency lists and the
 * closure days. It then calls TaskCostAndDuration to add job- and billing-based cost, hours and
 * actual dates to each task, and CreateXML2 runs after that because it reads those fields. The
 * business-closure flag, stage and currency symbol live in view state, while the lists exist for a
 * single request only, and every date moves as a string in the user's format that is parsed back
 * with the same format.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Web.Services.Protocols;
using System.Diagnostics;

using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;

using Psl = OBVAZA.Project;
using System.Text;
using System.Reflection;

using OBVAZA.Project;
using System.Globalization;

namespace OBVAZA.Project
{
    public class Chart : System.Web.UI.Page
    {
        /// <summary>
        /// Orders values by sName through string.CompareTo, which compares by the current culture,
        /// so sorting an ArrayList of these gives name order.
        /// </summary>
        public struct MyStrcuture : IComparable 
        {
            public string sName;
                       
            public int CompareTo(object obj)
            {
                // The unboxing cast throws InvalidCastException when obj is another type and
                // NullReferenceException when obj is null; a null sName on the left side also
                // throws.
                MyStrcuture other = (MyStrcuture)obj;
                return sName.CompareTo(other.sName);
            }
        }

        /// <summary>
        /// Holds boxed ProjectTask values in the order the task query returns them, ascending by
        /// project phase. Because each entry is a boxed struct, a change needs a copy read out,
        /// changed and written back to the same index, as the cost methods do.
        /// </summary>
        ArrayList ProjectTaskList = new ArrayList(); 
        /// <summary>
        /// Holds DependentTask values ordered ascending by obvaza_daysfromzero; entries may carry
        /// empty task or dependent ids when the record lacks them.
        /// </summary>
        ArrayList TaskDependencyList = new ArrayList();
        /// <summary>
        /// Receives every task whose milestone flag is set; CreateXML2 only checks whether it is
        /// empty and draws the markers from ProjectTaskList itself.
        /// </summary>
        ArrayList MilestoneList = new ArrayList();

        /// <summary>
        /// Filled from ProjectHelper.BusinessClosure with ClosureDays items only when the project
        /// observes business closures, so it stays empty otherwise and adds no green trend zones.
        /// </summary>
        ArrayList Closures = new ArrayList();

        /// <summary>
        /// Kept in view state so the value survives postbacks; when the key is missing, unboxing
        /// null throws and the catch turns that into false.
        /// </summary>
        private bool EnableBusinessClosure
        {
            get
            {
                try
                {
                    // The cast also throws if a non-bool was stored under this key, which likewise
                    // yields false.
                    return (bool)this.ViewState["Chart_businessclosure"];
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            set
            {
                this.ViewState["Chart_businessclosure"] = value;
            }
        }

        /// <summary>
        /// Kept in view state; a missing key makes the unboxing cast throw and the getter then
        /// reports stage 1.
        /// </summary>
        private int ProjectStage
        {
            get
            {
                try
                {
                    return (int)this.ViewState["Chart_stage"];
                }
                catch (Exception ex)
                {
                    return 1;
                }
            }
            set
            {
                this.ViewState["Chart_stage"] = value;
            }
        }

        /// <summary>
        /// Casting a missing view-state entry to String does not throw, so an unset currency reads
        /// back as null, not as the empty string; the catch is reached only when a non-string was
        /// stored.
        /// </summary>
        private String Currency
        {
            get
            {
                try
                {
                    return (String)this.ViewState["Chart_currency"];
                }
                catch (Exception ex)
                {
                    return "";
                }
            }
            set
            {
                this.ViewState["Chart_currency"] = value;
            }
        }

        /// <summary>
        /// The project start in the user's format; CreateXML2 may move it earlier to the earliest
        /// task start, but never later.
        /// </summary>
        private String ProjectStartDate = "";
        /// <summary>
        /// Set only by CreateXML2 from the latest task end, planned or actual, before the category
        /// headers are built.
        /// </summary>
        private String ProjectEndDate = "";

        /// <summary>
        /// The finished chart XML; CreateXML2 also copies it into the txtXml hidden field for the
        /// client.
        /// </summary>
        public String xmldata;
        /// <summary>
        /// Both sizes stay 0 unless CreateXML2 finishes, so a failed build leaves the hidden width
        /// and height fields unset.
        /// </summary>
        public int width = 0;
        public int height = 0;

        /// <summary>
        /// A new page instance is created for each request, so this is null each time and Page_Load
        /// rebuilds the wrapper from the query string.
        /// </summary>
        CrmWrapper serviceWrapper;

        /// <summary>
        /// Raw query-string text; it is turned into a Guid where records are read, and a malformed
        /// value then throws FormatException, which the general catch logs.
        /// </summary>
        private string ProjectId;
        /// <summary>
        /// The user's date format from JobHelper; every date string on the page is written and
        /// parsed with it and the invariant culture, so the two must stay in step.
        /// </summary>
        private string format;

        private string orgname = "";
        
        private string projectname;

        /// <summary>
        /// Number of working days per week, counted from Monday; 7 or a missing value shades no
        /// weekday as closed.
        /// </summary>
        private int DaysInWeek; 

        /// <summary>
        /// Loads all chart data on the first request and hands it to TaskCostAndDuration and then
        /// CreateXML2; on postbacks only the expiry check runs. Any exception is logged and the
        /// request continues with whatever controls were set by then.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                if (serviceWrapper == null)
                {
                    // Both the wrapper and the redirect links below use the same orgname query
                    // value.
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectId = Request.QueryString["id"];
                    orgname = Request.QueryString["orgname"];
                }

                // Runs on every request, postbacks included, before any data is loaded.
                bool expire = ProjectHelper.CheckExpiry(this.serviceWrapper);
                if (expire)
                {
                    // Passing false lets the response carry on instead of aborting the thread, so
                    // the explicit return is what stops the rest of Page_Load.
                    Response.Redirect("Expired.aspx?orgname=" + this.orgname, false);
                    return;
                }

                // Data loading and XML building happen only on the initial GET; a postback keeps
                // the hidden fields through their own posted values.
                if (!this.Page.IsPostBack)
                {
                    // A missing or empty id hides the links and shows the empty panel, as the else
                    // branch does.
                    if (ProjectId != "" && ProjectId != null)
                    {

                        // Stored in view state so later requests still see the symbol used in cost
                        // labels.
                        Currency = JobHelper.GetCurrencySymbol(serviceWrapper);

                        ColumnSet columns = new ColumnSet();

                        // Only these five project attributes are fetched; any other field of
                        // baseEntity reads as null.
                        columns.Attributes = new string[]{
                            "obvaza_name",
                            "obvaza_startdate",
                            "obvaza_stage",
                            "obvaza_daysinweek",
                            "obvaza_observebusinessclosuredays" 
                        };

                        // new Guid throws FormatException for a malformed id, which skips
                        // everything below and reaches the general catch.
                        obvaza_q_project baseEntity = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(ProjectId), columns);

                        projectname = baseEntity.obvaza_name;

                        // Read once here; all later formatting and parsing on this request uses
                        // this same string.
                        format = JobHelper.UserDateFormatString(this.serviceWrapper);
                        if (baseEntity.obvaza_startdate != null)
                        {
                            // Dates are kept as strings in the user's format and the invariant
                            // culture, and later code parses them back with the same.
                            ProjectStartDate = baseEntity.obvaza_startdate.UserTime.ToString(format, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // A project without a start date is charted as if it started today.
                            ProjectStartDate = DateTime.Now.ToString(format, CultureInfo.InvariantCulture);
                        }

                        if (baseEntity.obvaza_daysinweek != null)
                        {
                            DaysInWeek = baseEntity.obvaza_daysinweek.Value;
                        }
                        else
                        {
                            // 7 means no weekday gets closure shading in CreateXML2.
                            DaysInWeek = 7; 
                        }

                        if (baseEntity.obvaza_observebusinessclosuredays != null)
                        {
                            EnableBusinessClosure = baseEntity.obvaza_observebusinessclosuredays.Value;
                        }
                        else
                        {
                            EnableBusinessClosure = false;
                        }
                        if (EnableBusinessClosure)
                        {
                            // The closure list is requested from the project start; ParseExact
                            // reads back the string just written with the same format, so it
                            // round-trips.
                            Closures = ProjectHelper.BusinessClosure(DateTime.ParseExact(ProjectStartDate, this.format, CultureInfo.InvariantCulture), serviceWrapper);
                        }

                        // Stage decides later whether the Hours and Cost columns and the actual
                        // bars appear.
                        if (baseEntity.obvaza_stage != null)
                        {
                            ProjectStage = baseEntity.obvaza_stage.Value;
                        }
                        else
                        {
                            ProjectStage = 1;
                        }


                        // Selects every task whose obvaza_taskprojectid equals this project's id,
                        // with all columns.
                        ConditionExpression conditionExpression = new ConditionExpression();
                        conditionExpression.AttributeName = "obvaza_taskprojectid";
                        conditionExpression.Operator = ConditionOperator.Equal;
                        conditionExpression.Values = new object[1] { ProjectId };

                        FilterExpression filterExpression = new FilterExpression();
                        filterExpression.Conditions = new ConditionExpression[1] { conditionExpression };
                        filterExpression.FilterOperator = LogicalOperator.And;

                        QueryExpression queryExpression = new QueryExpression();
                        OrderExpression order = new OrderExpression();
                        // Sorting by phase sets the row order of the chart, since every list in
                        // the XML follows ProjectTaskList order.
                        order.AttributeName = "obvaza_projectphase";
                        order.OrderType = OrderType.Ascending;
                        queryExpression.Orders = new OrderExpression[] { order };
                        queryExpression.ColumnSet = new AllColumns();
                        queryExpression.Criteria = filterExpression;
                        queryExpression.EntityName = EntityName.obvaza_q_projecttask.ToString();

                        BusinessEntityCollection retrieved = serviceWrapper.crmService.RetrieveMultiple(queryExpression);
                        // With no tasks, no dependency query runs and the panel saying there is
                        // nothing to show stays visible.
                        if (retrieved.BusinessEntities.Length > 0)
                        {
                            pnlNoDisplay.Visible = false;

                            foreach (BusinessEntity taskRecord in retrieved.BusinessEntities)
                            {
                                obvaza_q_projecttask projecttask = (obvaza_q_projecttask)taskRecord;

                                ProjectTask newProjectTask = new ProjectTask();

                                newProjectTask.taskname = projecttask.obvaza_name;
                                newProjectTask.taskid = projecttask.obvaza_q_projecttaskid.Value.ToString();

                                // A missing duration is stored as 0.
                                if (projecttask.obvaza_duration != null)
                                {
                                    newProjectTask.duration = projecttask.obvaza_duration.Value;
                                }
                                else
                                {
                                    newProjectTask.duration = 0;
                                }

                                if (projecttask.obvaza_taskstartdate != null)
                                {
                                    newProjectTask.startdate = projecttask.obvaza_taskstartdate.UserTime.ToString(format, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // A task with no planned start takes the project start, and
                                    // one with no planned end also takes the project start, so
                                    // with both missing it draws as a bar on that one day.
                                    newProjectTask.startdate = ProjectStartDate;
                                }

                                if (projecttask.obvaza_taskenddate != null)
                                {
                                    newProjectTask.enddate = projecttask.obvaza_taskenddate.UserTime.ToString(format, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    newProjectTask.enddate = ProjectStartDate;
                                }

                                // Actual dates stay null when absent; CreateXML2 checks for null
                                // before parsing them, and TaskCostAndDuration may replace them
                                // with job times.
                                if (projecttask.obvaza_actualstarttime != null)
                                {
                                    newProjectTask.actualstartdate = projecttask.obvaza_actualstarttime.UserTime.ToString(format, CultureInfo.InvariantCulture);
                                }

                                if (projecttask.obvaza_actualendtime != null)
                                {
                                    newProjectTask.actualenddate = projecttask.obvaza_actualendtime.UserTime.ToString(format, CultureInfo.InvariantCulture);
                                }

                                // A task counts as a milestone when any one of the deadline flag,
                                // the payment flag or a deliverable other than None is set.
                                newProjectTask.milestone = false;
                                if (projecttask.obvaza_deadlinemilestone != null && projecttask.obvaza_deadlinemilestone.Value)
                                {
                                    newProjectTask.milestone = true;
                                }
                                if (projecttask.obvaza_paymentmilestone != null && projecttask.obvaza_paymentmilestone.Value)
                                {
                                    newProjectTask.milestone = true;
                                }
                                if (projecttask.obvaza_deliverables != null && projecttask.obvaza_deliverables.Value != (int)deliverablemilestone.None)
                                {
                                    newProjectTask.milestone = true;
                                }

                                if (projecttask.obvaza_projectphase != null)
                                {
                                    // Uses the lookup's display name; a task without a phase keeps
                                    // null, which decides whether the Phase column is emitted.
                                    newProjectTask.phase = projecttask.obvaza_projectphase.name;
                                }

                                if (newProjectTask.milestone)
                                {
                                    MilestoneList.Add(newProjectTask);
                                }

                                // Milestone tasks are in both lists, so ProjectTaskList always
                                // holds every task.
                                ProjectTaskList.Add(newProjectTask);

                            }

                            // Selects every dependency record whose obvaza_projectid equals this
                            // project, ordered by days from zero.
                            ConditionExpression conditionExpression1 = new ConditionExpression();
                            conditionExpression1.AttributeName = "obvaza_projectid";
                            conditionExpression1.Operator = ConditionOperator.Equal;
                            conditionExpression1.Values = new object[1] { ProjectId };

                            FilterExpression filterExpression1 = new FilterExpression();
                            filterExpression1.Conditions = new ConditionExpression[1] { conditionExpression1 };
                            filterExpression1.FilterOperator = LogicalOperator.And;

                            QueryExpression queryExpression1 = new QueryExpression();
                            queryExpression1.ColumnSet = new AllColumns();
                            queryExpression1.Criteria = filterExpression1;
                            queryExpression1.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();
                            OrderExpression order1 = new OrderExpression();
                            order1.AttributeName = "obvaza_daysfromzero";
                            order1.OrderType = OrderType.Ascending;
                            queryExpression1.Orders = new OrderExpression[] { order1 };

                            BusinessEntityCollection retrieved1 = serviceWrapper.crmService.RetrieveMultiple(queryExpression1);
                            foreach (BusinessEntity dependencyRecord in retrieved1.BusinessEntities)
                            {
                                obvaza_q_projecttaskdependency taskdependency = (obvaza_q_projecttaskdependency)dependencyRecord;

                                DependentTask newDependentTask = new DependentTask();

                                // A missing task lookup becomes an empty id and name rather than
                                // null.
                                if (taskdependency.obvaza_projecttaskid != null)
                                {
                                    newDependentTask.taskid = taskdependency.obvaza_projecttaskid.Value.ToString();
                                    newDependentTask.taskname = taskdependency.obvaza_projecttaskid.name;
                                }
                                else
                                {
                                    newDependentTask.taskid = "";
                                    newDependentTask.taskname = "";
                                }

                                // An empty dependentid means CreateXML2 draws no connector for
                                // this record.
                                if (taskdependency.obvaza_dependenttaskid != null)
                                {
                                    newDependentTask.dependentid = taskdependency.obvaza_dependenttaskid.Value.ToString();
                                    newDependentTask.dependenttaskname = taskdependency.obvaza_dependenttaskid.name;
                                }
                                else
                                {
                                    newDependentTask.dependentid = "";
                                    newDependentTask.dependenttaskname = "";
                                }

                                newDependentTask.projectdependencytaskid = taskdependency.obvaza_q_projecttaskdependencyid.Value.ToString();

                                if (taskdependency.obvaza_taskdate != null)
                                {
                                    newDependentTask.startdate = taskdependency.obvaza_taskdate.UserTime.ToString(format);
                                }
                                // Missing day offsets, lags and types all fall back to 0.
                                if (taskdependency.obvaza_daysfromzero != null)
                                {
                                    newDependentTask.daysfromstart = taskdependency.obvaza_daysfromzero.Value;
                                }
                                else
                                {
                                    newDependentTask.daysfromstart = 0;
                                }

                                if (taskdependency.obvaza_lag != null)
                                {
                                    newDependentTask.lag = taskdependency.obvaza_lag.Value;
                                }
                                else
                                {
                                    newDependentTask.lag = 0;
                                }

                                // Type 0 does not match any of the three types CreateXML2 tests,
                                // so it is drawn with the fallback connector.
                                if (taskdependency.obvaza_dependencytype != null)
                                {
                                    newDependentTask.type = taskdependency.obvaza_dependencytype.Value;
                                }
                                else
                                {
                                    newDependentTask.type = 0;
                                }

                                TaskDependencyList.Add(newDependentTask);
                            }


                            // Must run before CreateXML2, because it fills cost, hours, the jobs
                            // flag and job-based actual dates that the XML reads.
                            TaskCostAndDuration();

                            CreateXML2();

                            // The refresh link reloads this page with the same id and
                            // organization; the other link opens GanttChart.aspx with them.
                            refresh.Visible = true;
                            refresh.NavigateUrl = "Chart.aspx?id=" + ProjectId + "&orgname=" + this.orgname;

                            openGantt.Visible = true;
                            openGantt.NavigateUrl = "GanttChart.aspx?id=" + ProjectId + "&orgname=" + this.orgname; 

                        }
                        else
                        {
                            // Reached when the project has no tasks.
                            refresh.Visible = false;
                            openGantt.Visible = false;
                            pnlNoDisplay.Visible = true;
                        }

                    }
                    else
                    {
                        refresh.Visible = false;
                        openGantt.Visible = false;
                        pnlNoDisplay.Visible = true;
                    }

                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // ex.Detail carries the SOAP fault detail from the CRM service; its inner text is
                // logged ahead of the full exception text.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Hidden field that carries the chart XML to the client.
        /// </summary>
        protected HtmlInputHidden txtXml;
        /// <summary>
        /// Orders entries by startdate, so sorting an ArrayList of these lists tasks from earliest
        /// start.
        /// </summary>
        private struct TaskNoDependent : IComparable   
        {
            public string taskid;
            public DateTime startdate;

            public int CompareTo(object obj)
            {
                TaskNoDependent other = (TaskNoDependent)obj;
                return startdate.CompareTo(other.startdate);
            }
        }

        /// <summary>
        /// One task dependency: taskid is the task the link starts from and dependentid the task it
        /// points to, as the connectors use them.
        /// </summary>
        private struct DependentTask
        {
            public string taskid;
            public string taskname;
            public string dependentid;
            public string dependenttaskname;

            public string projectdependencytaskid;
            public string startdate;
            public int lag;
            public int daysfromstart;
            public int type;

        }

        /// <summary>
        /// One chart row; dates are strings in the user's format, cost already includes the
        /// currency symbol, hours is the rounded reported time over 60 and jobs says whether any
        /// job records exist.
        /// </summary>
        private struct ProjectTask
        {
            public string taskname;
            public string taskid;
            public int duration;
            public string startdate;
            public string enddate;

            public string actualstartdate;
            public string actualenddate;

            public bool milestone;

            public string cost; 
            public string hours;
            public string phase; 
            public int acutualduration;

            public bool jobs;
        }

        /// <summary>
        /// Writes the chart XML in a fixed order: day, week and title categories, processes, the
        /// data table, task bars, closure trend zones, milestones and connectors. It also sets
        /// width from the week count and height from the task count and copies all three values
        /// into the hidden fields. It relies on ProjectTaskList holding at least one task, which
        /// Page_Load ensures before calling it.
        /// </summary>
        private void CreateXML2()
        {
            try
            {
                string dateFormat = this.format;
                // The dateFormat attribute is picked from only the first letter of the user's
                // format: "dd/MM/yyyy" gives "Dd/mm/yyyy", "MM/dd/yyyy" gives "Mm/dd/yyyy", and
                // anything else, such as "yyyy-MM-dd", gives "Yyyy/mm/dd".
                if (dateFormat.StartsWith("m") || dateFormat.StartsWith("M"))
                {
                    dateFormat = "Mm/dd/yyyy";
                }
                else if (dateFormat.StartsWith("d") || dateFormat.StartsWith("D"))
                {
                    dateFormat = "Dd/mm/yyyy";
                }
                else
                {
                    dateFormat = "Yyyy/mm/dd";
                }


                StringBuilder chartXml = new StringBuilder();
                // Attribute values are single-quoted, so any text placed in them has to be
                // escaped, which XmlAttr does for names, phases and costs.
                chartXml.Append("<chart dateFormat='" + dateFormat + "' hoverCapBorderColor='2222ff' hoverCapBgColor='e1f5ff'  ganttWidthPercent='70' ganttLineAlpha='80' canvasBorderColor='024455' canvasBorderThickness='0' gridBorderColor='4567aa' gridBorderAlpha='20' >");

                #region Start and End Dates

                if (TaskDependencyList.Count > 0)
                {
                    DependentTask taskdependencyStart = (DependentTask)TaskDependencyList[0];
                    DependentTask taskdependencyEnd = (DependentTask)TaskDependencyList[TaskDependencyList.Count - 1];
                    DateTime largecomparision = new DateTime();

                    DateTime smallcomparison = new DateTime();
                    // Finds the earliest start and latest end over all tasks; an actual end widens
                    // a task only when it is later than the planned end, and an actual start only
                    // when it is earlier than the planned start. For example, planned 10th to 20th
                    // with an actual end on the 25th counts as ending on the 25th.
                    for (int i = 0; i < ProjectTaskList.Count; i++)
                    {
                        ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];

                        DateTime taskEndDate = DateTime.ParseExact(projecttask.enddate, this.format, CultureInfo.InvariantCulture);
                        DateTime taskEndEndDate = DateTime.ParseExact(projecttask.enddate, this.format, CultureInfo.InvariantCulture);

                        DateTime taskStartDate = DateTime.ParseExact(projecttask.startdate, this.format, CultureInfo.InvariantCulture);
                        DateTime taskStartStartDate = DateTime.ParseExact(projecttask.startdate, this.format, CultureInfo.InvariantCulture);
                        // The first task seeds the running extremes from its planned dates, so the
                        // default DateTime never takes part in a comparison; its actual dates then
                        // count by the same rule as every other task's.
                        if (i == 0)
                        {
                            largecomparision = taskEndDate;
                            smallcomparison = taskStartStartDate;
                        }
                        if (projecttask.actualenddate != null)
                        {
                            DateTime actualenddate = DateTime.ParseExact(projecttask.actualenddate, this.format, CultureInfo.InvariantCulture);
                            if (actualenddate.CompareTo(taskEndEndDate) > 0)
                            {
                                taskEndDate = DateTime.ParseExact(projecttask.actualenddate, this.format, CultureInfo.InvariantCulture);
                            }
                        }
                        if (taskEndDate.CompareTo(largecomparision) > 0)
                        {
                            largecomparision = taskEndDate;
                        }
                        if (projecttask.actualstartdate != null)
                        {
                            DateTime taskstartdate = DateTime.ParseExact(projecttask.actualstartdate, this.format, CultureInfo.InvariantCulture);
                            if (taskstartdate.CompareTo(taskStartDate) < 0)
                            {
                                taskStartStartDate = DateTime.ParseExact(projecttask.actualstartdate, this.format, CultureInfo.InvariantCulture);
                            }
                        }
                        if (taskStartStartDate.CompareTo(smallcomparison) < 0)
                        {
                            smallcomparison = taskStartStartDate;
                        }


                    }
                    // The project start moves only earlier: if every task starts after it, the
                    // original start remains, whereas the end is always replaced by the latest
                    // task end.
                    DateTime projectstart = DateTime.ParseExact(ProjectStartDate, this.format, CultureInfo.InvariantCulture);
                    if (smallcomparison.CompareTo(projectstart) < 0)
                    {
                        ProjectStartDate = smallcomparison.ToString(this.format, CultureInfo.InvariantCulture);
                    }
                    ProjectEndDate = largecomparision.ToString(this.format, CultureInfo.InvariantCulture);


                }
                else
                {
                    DateTime largecomparision = new DateTime();

                    DateTime smallcomparison = new DateTime();
                    // Same scan as the branch above; the result does not depend on whether
                    // dependencies exist.
                    for (int i = 0; i < ProjectTaskList.Count; i++)
                    {
                        ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];

                        DateTime taskEndDate = DateTime.ParseExact(projecttask.enddate, this.format, CultureInfo.InvariantCulture);
                        DateTime taskEndEndDate = DateTime.ParseExact(projecttask.enddate, this.format, CultureInfo.InvariantCulture);

                        DateTime taskStartDate = DateTime.ParseExact(projecttask.startdate, this.format, CultureInfo.InvariantCulture);
                        DateTime taskStartStartDate = DateTime.ParseExact(projecttask.startdate, this.format, CultureInfo.InvariantCulture);
                        if (i == 0)
                        {
                            largecomparision = taskEndDate;
                            smallcomparison = taskStartStartDate;
                        }
                        if (projecttask.actualenddate != null)
                        {
                            DateTime actualenddate = DateTime.ParseExact(projecttask.actualenddate, this.format, CultureInfo.InvariantCulture);
                            if (actualenddate.CompareTo(taskEndEndDate) > 0)
                            {
                                taskEndDate = DateTime.ParseExact(projecttask.actualenddate, this.format, CultureInfo.InvariantCulture);
                            }
                        }
                        if (taskEndDate.CompareTo(largecomparision) > 0)
                        {
                            largecomparision = taskEndDate;
                        }
                        if (projecttask.actualstartdate != null)
                        {
                            DateTime taskstartdate = DateTime.ParseExact(projecttask.actualstartdate, this.format, CultureInfo.InvariantCulture);
                            if (taskstartdate.CompareTo(taskStartDate) < 0)
                            {
                                taskStartStartDate = DateTime.ParseExact(projecttask.actualstartdate, this.format, CultureInfo.InvariantCulture);
                            }
                        }
                        if (taskStartStartDate.CompareTo(smallcomparison) < 0)
                        {
                            smallcomparison = taskStartStartDate;
                        }


                    }
                    DateTime projectstart = DateTime.ParseExact(ProjectStartDate, this.format, CultureInfo.InvariantCulture);
                    if (smallcomparison.CompareTo(projectstart) < 0)
                    {
                        ProjectStartDate = smallcomparison.ToString(this.format, CultureInfo.InvariantCulture);
                    }
                    ProjectEndDate = largecomparision.ToString(this.format, CultureInfo.InvariantCulture);
                }

                #endregion

                #region category header

                // The chart start is pulled back to the Sunday on or before the project start, so
                // a Wednesday start moves back 3 days.
                DateTime startDate = DateTime.ParseExact(ProjectStartDate, this.format, CultureInfo.InvariantCulture);

                if (startDate.DayOfWeek != DayOfWeek.Sunday)
                {
                    // First correction is to open gantt chart on Sunday based week.
                    if (startDate.DayOfWeek == DayOfWeek.Monday)
                    {
                        startDate = startDate.AddDays(-1);
                    }
                    else if (startDate.DayOfWeek == DayOfWeek.Tuesday)
                    {
                        startDate = startDate.AddDays(-2);
                    }
                    else if (startDate.DayOfWeek == DayOfWeek.Wednesday)
                    {
                        startDate = startDate.AddDays(-3);
                    }
                    else if (startDate.DayOfWeek == DayOfWeek.Thursday)
                    {
                        startDate = startDate.AddDays(-4);
                    }
                    else if (startDate.DayOfWeek == DayOfWeek.Friday)
                    {
                        startDate = startDate.AddDays(-5);
                    }
                    else if (startDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        startDate = startDate.AddDays(-6);
                    }
                }

                DateTime endDate = DateTime.ParseExact(ProjectEndDate, this.format, CultureInfo.InvariantCulture);


                // Measures from the Sunday-aligned start, so ts.Days includes the days added by
                // that alignment.
                TimeSpan ts = endDate.Subtract(startDate);

                int index = 0;
                int numberOfWeek = 0;
                float remainderDays = 0;

                // Rounds the span up to whole weeks: 17 days gives 2 weeks with 3 left over, so 3
                // weeks.
                numberOfWeek = ts.Days / 7;

                remainderDays = ts.Days % 7;
                if (remainderDays != 0)
                {
                    numberOfWeek++;
                }

                // One extra week is always added: for 3 weeks dayTotal is 28 days and the range
                // runs to 28 days after the start.
                int dayTotal = (numberOfWeek * 7) + 7;
                endDate = startDate.AddDays(dayTotal);

                chartXml.Append("<categories  bgColor='009999' >");
                // The title band covers the whole range, ending the day before the computed
                // endDate so that it spans exactly dayTotal days.
                chartXml.Append("<category start='" + startDate.ToString(this.format, CultureInfo.InvariantCulture) + "' end='" + endDate.AddDays(-1).ToString(this.format, CultureInfo.InvariantCulture) + "' align='center' name='" + XmlAttr(projectname) + "'  fontColor='ffffff' isBold='1' fontSize='14' />");
                chartXml.Append("</categories>");

                chartXml.Append("<categories  bgColor='4567aa' fontColor='ff0000'>");
                DateTime getStartDate = startDate;
                int weekCount = 0;
                // The loop emits one 7-day header per step until index reaches ts.Days + 7. For 17
                // days that is steps at 0, 7, 14 and 21, giving 4 weeks, which matches dayTotal of
                // 28.
                int daysCount = ts.Days + 7;
                while (daysCount > index)
                {
                    endDate = getStartDate.AddDays(6);

                    chartXml.Append("<category start='" + getStartDate.ToString(this.format, CultureInfo.InvariantCulture) + "' end='" + endDate.ToString(this.format, CultureInfo.InvariantCulture) + "' name='" + getStartDate.ToString(this.format, CultureInfo.InvariantCulture) + "' alpha='' font='Verdana' fontColor='ffffff' isBold='1' fontSize='10' align='left'/>");
                    getStartDate = endDate.AddDays(1);
                    index = index + 7;
                    weekCount++;
                }
                chartXml.Append("</categories>");

                chartXml.Append("<categories  bgColor='ffffff' fontColor='1288dd' fontSize='10' >");
                ArrayList aryClosures = new ArrayList();
                // One single-day category per chart day carries the weekday letter, while the same
                // pass collects non-working days for the grey trend zones.
                for (int i = 0; i < dayTotal; i++)
                {
                    string name = startDate.AddDays(i).ToString(this.format, CultureInfo.InvariantCulture);
                    DateTime lessDate = startDate.AddDays(i);
                    string dayNumberText = "";
                    if (lessDate.DayOfWeek == DayOfWeek.Sunday)
                    {
                        dayNumberText = "S";
                    }
                    else if (lessDate.DayOfWeek == DayOfWeek.Monday)
                    {
                        dayNumberText = "M";
                    }
                    else if (lessDate.DayOfWeek == DayOfWeek.Tuesday)
                    {
                        dayNumberText = "T";
                    }
                    else if (lessDate.DayOfWeek == DayOfWeek.Wednesday)
                    {
                        dayNumberText = "W";
                    }
                    else if (lessDate.DayOfWeek == DayOfWeek.Thursday)
                    {
                        dayNumberText = "T";
                    }
                    else if (lessDate.DayOfWeek == DayOfWeek.Friday)
                    {
                        dayNumberText = "F";
                    }
                    else if (lessDate.DayOfWeek == DayOfWeek.Saturday)
                    {
                        dayNumberText = "S";
                    }
                    // A value n from 1 to 6 keeps Monday through the n-th weekday working and
                    // marks the rest closed; for example 4 marks Friday, Saturday and Sunday.
                    if (DaysInWeek == 1) 
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Tuesday || lessDate.DayOfWeek == DayOfWeek.Wednesday
                            || lessDate.DayOfWeek == DayOfWeek.Thursday || lessDate.DayOfWeek == DayOfWeek.Friday
                            || lessDate.DayOfWeek == DayOfWeek.Saturday || lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate); 
                        }
                    }
                    else if (DaysInWeek == 2)
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Wednesday || lessDate.DayOfWeek == DayOfWeek.Thursday
                            || lessDate.DayOfWeek == DayOfWeek.Friday || lessDate.DayOfWeek == DayOfWeek.Saturday
                            || lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate);
                        }
                    }
                    else if (DaysInWeek == 3)
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Thursday || lessDate.DayOfWeek == DayOfWeek.Friday
                            || lessDate.DayOfWeek == DayOfWeek.Saturday || lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate);
                        }
                    }
                    else if (DaysInWeek == 4)
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Friday || lessDate.DayOfWeek == DayOfWeek.Saturday
                            || lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate);
                        }
                    }
                    else if (DaysInWeek == 5)
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Saturday || lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate);
                        }
                    }
                    else if (DaysInWeek == 6)
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate);
                        }
                    }
                    else if (DaysInWeek != 7)
                    {
                        if (lessDate.DayOfWeek == DayOfWeek.Saturday || lessDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            aryClosures.Add(lessDate);
                        }
                    }
                    chartXml.Append("<category start='" + name + "' end='" + name + "' align='center' name='" + dayNumberText + "'  isBold='1' />");
                }
                chartXml.Append("</categories>");

                // 100 pixels per week on top of 600, so the 4 weeks of the earlier example give a
                // width of 1000.
                width = 600 + (weekCount * 100);
                #endregion

                #region Processes
                // One process row per task in list order; its id is the task Guid that the bars'
                // processId and the milestones' taskId refer to.
                chartXml.Append("<processes headerText='Tasks'  fontSize='10' isBold='1' isAnimated='1' headerVAlign='right' headerbgColor='4567aa' headerFontColor='ffffff' headerFontSize='14' width='80%' align='left'>");

                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                    chartXml.Append("<process Name='" + XmlAttr(projecttask.taskname) + "' id='" + projecttask.taskid + "' />");

                }

                chartXml.Append("</processes>");




                chartXml.Append("<dataTable showProcessName='1' nameAlign='left' fontColor='000000' fontSize='10' isBold='1' headerBgColor='00ffff' headerFontColor='4567aa' headerFontSize='11' headerVAlign='right'>");

                // The Phase column appears only if at least one task has a phase; tasks without
                // one get a blank label so rows stay aligned with the processes.
                bool phase = false;
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                    if (projecttask.phase != null)
                    {
                        phase = true;
                        break;
                    }
                }

                if (phase)
                {
                    chartXml.Append("<dataColumn headerbgColor='4567aa' headerfontcolor='ffffff' valign='center' align='left' fontColor='000000' bgColor='4567aa' bgAlpha='25' headerText='Phase' >");
                    for (int i = 0; i < ProjectTaskList.Count; i++)
                    {
                        ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                        if (projecttask.phase != null)
                        {
                            chartXml.Append("<text label='" + XmlAttr(projecttask.phase) + "' /> ");
                        }
                        else
                        {
                            chartXml.Append("<text label=' ' /> ");
                        }
                    }
                    chartXml.Append("</dataColumn>");
                }

                // Hours and Cost columns are shown only for projects in stage 2.
                if (this.ProjectStage == (int)projectstatus.Stage_2)
                {

                    chartXml.Append("<dataColumn headerbgColor='4567aa' headerfontcolor='ffffff' valign='center' align='left' fontColor='000000' bgColor='4567aa' bgAlpha='25' headerText='Hours' >");
                    for (int i = 0; i < ProjectTaskList.Count; i++)
                    {
                        ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                        // hours is null for tasks without job records, and concatenating null
                        // yields an empty label.
                        chartXml.Append("<text label='" + projecttask.hours + "' /> ");
                    }
                    chartXml.Append("</dataColumn>");

                    chartXml.Append("<dataColumn headerbgColor='4567aa' headerfontcolor='ffffff' valign='center' align='right' fontColor='000000' bgColor='4567aa' bgAlpha='25' headerText='Cost' >");
                    for (int i = 0; i < ProjectTaskList.Count; i++)
                    {
                        ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                        if (projecttask.cost != null)
                        {
                            chartXml.Append("<text label='" + XmlAttr(projecttask.cost) + "' /> ");
                        }
                        else
                        {
                            // Tasks without a cost string show the currency symbol followed by
                            // 0.00.
                            chartXml.Append("<text label='" + XmlAttr(Currency) + "0.00' /> ");
                        }
                    }
                    chartXml.Append("</dataColumn>");

                }

                chartXml.Append("</dataTable>");

                // 40 pixels per task row plus 110 for headers, so 5 tasks give a height of 310.
                height = 110 + (ProjectTaskList.Count * 40);

                #endregion

                #region Tasks/Bar Chart

                chartXml.Append("<tasks width='40'>");
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                    // The planned bar uses the task's start and end strings unchanged, which are
                    // already in the user's format.
                    chartXml.Append("<task name='Planned " + XmlAttr(projecttask.taskname) + "' processId='" + projecttask.taskid + "' start='" + projecttask.startdate + "' end='" + projecttask.enddate + "' id='" + projecttask.taskid + "' color='4567aa' height='10' topPadding='10' animation='1'/>");

                    if (this.ProjectStage == (int)projectstatus.Stage_2)
                    {
                        // The actual bar is drawn only for tasks that have job records and both
                        // actual dates, from the earliest job start and the latest job end or else
                        // from the task's own actual times.
                        if (projecttask.jobs && projecttask.actualstartdate != null && projecttask.actualenddate != null)
                        {
                            chartXml.Append("<task name='Actual " + XmlAttr(projecttask.taskname) + "' processId='" + projecttask.taskid + "' start='" + projecttask.actualstartdate + "' end='" + projecttask.actualenddate + "' id='" + projecttask.taskid + "' color='cccccc' alpha='100' topPadding='25' height='10' animation='1' />");
                        }
                    }
                }
                chartXml.Append("</tasks>");

                #endregion

                #region Task Markers

                // Weekday closures are drawn grey and business closure days green; a business
                // closure on a date already shaded grey is skipped so no day is drawn twice.
                if (aryClosures.Count > 0 || Closures.Count > 0)
                {
                    chartXml.Append("<trendlines>");
                    for (int i = 0; i < aryClosures.Count; i++)
                    {
                        DateTime closures = (DateTime)aryClosures[i];
                        chartXml.Append("<line start='" + closures.ToString(this.format, CultureInfo.InvariantCulture) + "' displayValue=' '  color='666666' isTrendZone='1' alpha='20' /> ");
                    }

                    // The flag is reset to true after each closure so that one match does not hide
                    // later ones.
                    bool add = true;
                    for (int i = 0; i < Closures.Count; i++)
                    {
                        ClosureDays cd = (ClosureDays)Closures[i];
                        DateTime date = cd.closeDate;

                        for (int j = 0; j < aryClosures.Count; j++)
                        {
                            DateTime closures = (DateTime)aryClosures[j];
                            // Compares only the date parts, so a closure stored with a time of day
                            // still matches a shaded day.
                            if (closures.Date.CompareTo(date.Date) == 0)
                            {
                                add = false;
                                break;
                            }
                        }
                        if (add)
                        {
                            chartXml.Append("<line start='" + date.ToString(this.format, CultureInfo.InvariantCulture) + "' displayValue=' '  color='339933' isTrendZone='1' alpha='20' /> ");
                        }
                        add = true;
                    }
                    chartXml.Append("</trendlines>");
                }

                #endregion

                #region Milestones

                // Each milestone is drawn as a triangle at the task's planned start date, not at
                // its end.
                if (MilestoneList.Count > 0)
                {
                    chartXml.Append("<milestones>");
                    for (int i = 0; i < ProjectTaskList.Count; i++)
                    {
                        ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];
                        if (projecttask.milestone)
                        {
                            chartXml.Append("<milestone date='" + projecttask.startdate + "' taskId='" + projecttask.taskid + "' radius='10' color='FFD700 ' shape='Polygon' numSides='3'  borderThickness='1'/>");

                        }

                    }
                    chartXml.Append("</milestones>");
                }

                #endregion

                #region Connectors

                // The connectors element is always written, even when there are no dependencies.
                chartXml.Append("<connectors>");
                for (int i = 0; i < TaskDependencyList.Count; i++)
                {
                    DependentTask taskDependency = (DependentTask)TaskDependencyList[i];
                    // The two connect-start flags pick which end of each bar the line leaves and
                    // reaches; for example SStart joins both starts and FFinish both ends.
                    if (taskDependency.dependentid != "")
                    {
                        if (taskDependency.type == (int)dependencytype.FStart)
                        {
                            chartXml.Append("<connector fromTaskId='" + taskDependency.taskid + "' toTaskId='" + taskDependency.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='1' toTaskConnectStart='0'/>");
                        }
                        else if (taskDependency.type == (int)dependencytype.SStart)
                        {
                            chartXml.Append("<connector fromTaskId='" + taskDependency.taskid + "' toTaskId='" + taskDependency.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='1' toTaskConnectStart='1'/>");
                        }
                        else if (taskDependency.type == (int)dependencytype.FFinish)
                        {
                            chartXml.Append("<connector fromTaskId='" + taskDependency.taskid + "' toTaskId='" + taskDependency.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='0' toTaskConnectStart='0'/>");
                        }
                        else
                        {
                            chartXml.Append("<connector fromTaskId='" + taskDependency.taskid + "' toTaskId='" + taskDependency.dependentid + "' color='4567aa' thickness='2'  fromTaskConnectStart='1' toTaskConnectStart='0'/>");
                        }
                    }
                }
                chartXml.Append("</connectors>");
                #endregion

                chartXml.Append("</chart>");

                // The same string is kept in xmldata for the page and placed in the hidden field,
                // next to the width and height fields, for the client-side chart.
                xmldata = chartXml.ToString();
                txtXml.Value = xmldata;

                this.txtWidth.Value = width.ToString();
                this.txtHeight.Value = height.ToString();

            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Applied to task names, phases, the project name and cost labels; ids, dates and hours
        /// are inserted as they are.
        /// </summary>
        private static string XmlAttr(string value)
        {
            // SecurityElement.Escape replaces the five XML special characters, so a task name like
            // A&B's becomes A&amp;B&apos;s and cannot break the single-quoted attribute it is
            // placed in; null passes through as null.
            return value == null ? null : System.Security.SecurityElement.Escape(value);
        }

        /// <summary>
        /// Hidden fields and controls that Page_Load and CreateXML2 set directly.
        /// </summary>
        protected HtmlInputHidden txtHeight;
        protected HtmlInputHidden txtWidth;
        protected HyperLink refresh;
        protected HyperLink openGantt;
        protected Panel pnlNoDisplay;
 
        /// <summary>
        /// Queries every obvaza_q_projectbilling record whose obvaza_projectid equals the project,
        /// passing the id as a Guid, and casts each result to the billing type.
        /// </summary>
        private void ProjectCost()
        {
            try
            {
                ConditionExpression conditionExpression = new ConditionExpression();
                conditionExpression.AttributeName = "obvaza_projectid";
                conditionExpression.Operator = ConditionOperator.Equal;
                conditionExpression.Values = new object[1] { new Guid(ProjectId) };


                FilterExpression filterExpression = new FilterExpression();
                filterExpression.Conditions = new ConditionExpression[1] { conditionExpression };
                filterExpression.FilterOperator = LogicalOperator.And;

                QueryExpression queryExpression = new QueryExpression();
                queryExpression.ColumnSet = new AllColumns();
                queryExpression.Criteria = filterExpression;
                queryExpression.EntityName = EntityName.obvaza_q_projectbilling.ToString();
                BusinessEntityCollection retrieved = serviceWrapper.crmService.RetrieveMultiple(queryExpression);
                foreach (BusinessEntity billingRecord in retrieved.BusinessEntities)
                {
                    obvaza_q_projectbilling entity = (obvaza_q_projectbilling)billingRecord;

                }
               
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// For each task, sums obvaza_totalamount over its billing records, skipping null amounts,
        /// and stores Currency followed by the total, so 120.5 plus 30 gives the symbol followed by
        /// 150.50. One query runs per task.
        /// </summary>
        private void TaskCost()
        {
            try
            {
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];

                    ConditionExpression conditionExpression = new ConditionExpression();
                    conditionExpression.AttributeName = "obvaza_projecttaskid ";
                    conditionExpression.Operator = ConditionOperator.Equal;
                    conditionExpression.Values = new object[1] { new Guid(projecttask.taskid) };


                    FilterExpression filterExpression = new FilterExpression();
                    filterExpression.Conditions = new ConditionExpression[1] { conditionExpression };
                    filterExpression.FilterOperator = LogicalOperator.And;

                    QueryExpression queryExpression = new QueryExpression();
                    queryExpression.ColumnSet = new AllColumns();
                    queryExpression.Criteria = filterExpression;
                    queryExpression.EntityName = EntityName.obvaza_q_projectbilling.ToString();  
                    BusinessEntityCollection retrieved = serviceWrapper.crmService.RetrieveMultiple(queryExpression);
                    decimal total = 0;
                    foreach (BusinessEntity billingRecord in retrieved.BusinessEntities)
                    {
                        obvaza_q_projectbilling entity = (obvaza_q_projectbilling)billingRecord;
                        if (entity.obvaza_totalamount != null)
                        {
                            total = total + entity.obvaza_totalamount.Value;
                        }
                    }
                    // ToString("0.00") uses the current culture, so the decimal separator follows
                    // the server's culture while the currency symbol comes from view state.
                    projecttask.cost = Currency + total.ToString("0.00");

                    // Writing the copy back replaces the boxed entry; without it the change would
                    // be lost.
                    ProjectTaskList[i] = projecttask;
              
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sums expense costs per task through its jobs: one query for the task's job records, then
        /// one expense query per job, so the number of calls grows with the number of jobs. The
        /// result is stored as Currency followed by the total with two decimals.
        /// </summary>
        private void TaskCostOld()
        {
            try
            {
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];

                    ConditionExpression conditionExpression = new ConditionExpression();
                    conditionExpression.AttributeName = "obvaza_projecttaskid";
                    conditionExpression.Operator = ConditionOperator.Equal;
                    conditionExpression.Values = new object[1] { new Guid(projecttask.taskid) };


                    FilterExpression filterExpression = new FilterExpression();
                    filterExpression.Conditions = new ConditionExpression[1] { conditionExpression };
                    filterExpression.FilterOperator = LogicalOperator.And;

                    QueryExpression queryExpression = new QueryExpression();
                    queryExpression.ColumnSet = new AllColumns();
                    queryExpression.Criteria = filterExpression;
                    queryExpression.EntityName = EntityName.obvaza_q_projectjob.ToString();
                    BusinessEntityCollection retrieved = serviceWrapper.crmService.RetrieveMultiple(queryExpression);
                    decimal expenseTotal = 0;
                    foreach (BusinessEntity jobRecord in retrieved.BusinessEntities)
                    {
                        obvaza_q_projectjob jobEntity = (obvaza_q_projectjob)jobRecord;

                        ConditionExpression conditionExpression2 = new ConditionExpression();
                        conditionExpression2.AttributeName = "obvaza_projectjobid";
                        conditionExpression2.Operator = ConditionOperator.Equal;
                        // Matches expenses by the job's Guid value, not by the task.
                        conditionExpression2.Values = new object[1] { jobEntity.obvaza_q_projectjobid.Value };


                        FilterExpression filterExpression2 = new FilterExpression();
                        filterExpression2.Conditions = new ConditionExpression[1] { conditionExpression2 };
                        filterExpression2.FilterOperator = LogicalOperator.And;

                        QueryExpression queryExpression2 = new QueryExpression();
                        queryExpression2.ColumnSet = new AllColumns();
                        queryExpression2.Criteria = filterExpression2;
                        queryExpression2.EntityName = EntityName.obvaza_q_projectexpense.ToString();
                        BusinessEntityCollection retrieved2 = serviceWrapper.crmService.RetrieveMultiple(queryExpression2);
                        foreach (BusinessEntity expenseRecord in retrieved2.BusinessEntities)
                        {
                            obvaza_q_projectexpense expenseEntity = (obvaza_q_projectexpense)expenseRecord;
                            if (expenseEntity.obvaza_expensecost != null)
                            {
                                expenseTotal = expenseTotal + expenseEntity.obvaza_expensecost.Value;
                            }
                        }

                    }

                    // A task without jobs or expenses gets Currency followed by 0.00.
                    projecttask.cost = Currency + expenseTotal.ToString("0.00");

                    ProjectTaskList[i] = projecttask;
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
         
        /// <summary>
        /// For each task, reads its job records and, when there are any, takes cost from the task's
        /// billing total and actual dates from the earliest job start and latest job end. Hours
        /// come from the summed reported time, and the jobs flag is set. A task without jobs keeps
        /// its loaded actual dates and a null cost and hours, with jobs false. One or two queries
        /// run per task, and any failure stops the loop, leaving later tasks as loaded.
        /// </summary>
        private void TaskCostAndDuration()
        {
            try
            {
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask projecttask = (ProjectTask)ProjectTaskList[i];

                    ConditionExpression conditionExpression = new ConditionExpression();
                    conditionExpression.AttributeName = "obvaza_projecttaskid";
                    conditionExpression.Operator = ConditionOperator.Equal;
                    conditionExpression.Values = new object[1] { new Guid(projecttask.taskid) };


                    FilterExpression filterExpression = new FilterExpression();
                    filterExpression.Conditions = new ConditionExpression[1] { conditionExpression };
                    filterExpression.FilterOperator = LogicalOperator.And;

                    QueryExpression queryExpression = new QueryExpression();
                    queryExpression.ColumnSet = new AllColumns();
                    queryExpression.Criteria = filterExpression;
                    queryExpression.EntityName = EntityName.obvaza_q_projectjob.ToString();
                    BusinessEntityCollection retrieved = serviceWrapper.crmService.RetrieveMultiple(queryExpression);

                    // If no job has a start or end time, the task keeps its own actual date.
                    DateTime startdate = new DateTime();
                    DateTime enddate = new DateTime();
                    // These flags stay true until the first job with a start or end time seeds the
                    // running value, so the default DateTime never wins a comparison.
                    bool jobstartdate = true;
                    bool jobenddate = true;
                    int reporttime = 0;

                    // The billing query runs only for tasks with at least one job, so a task with
                    // billing but no jobs shows no computed cost.
                    if (retrieved.BusinessEntities.Length > 0)
                    {


                        ConditionExpression conditionExpression2 = new ConditionExpression();
                        conditionExpression2.AttributeName = "obvaza_projecttaskid";
                        conditionExpression2.Operator = ConditionOperator.Equal;
                        conditionExpression2.Values = new object[1] { new Guid(projecttask.taskid) };


                        FilterExpression filterExpression2 = new FilterExpression();
                        filterExpression2.Conditions = new ConditionExpression[1] { conditionExpression2 };
                        filterExpression2.FilterOperator = LogicalOperator.And;

                        QueryExpression queryExpression2 = new QueryExpression();
                        queryExpression2.ColumnSet = new AllColumns();
                        queryExpression2.Criteria = filterExpression2;
                        queryExpression2.EntityName = EntityName.obvaza_q_projectbilling.ToString();
                        BusinessEntityCollection retrieved2 = serviceWrapper.crmService.RetrieveMultiple(queryExpression2);
                        // Null amounts are skipped, so a task whose billing records all lack
                        // amounts costs 0.00.
                        decimal total = 0;
                        foreach (BusinessEntity billingRecord in retrieved2.BusinessEntities)
                        {
                            obvaza_q_projectbilling entity = (obvaza_q_projectbilling)billingRecord;
                            if (entity.obvaza_totalamount != null)
                            {
                                total = total + entity.obvaza_totalamount.Value;
                            }
                        }

                        foreach (BusinessEntity jobRecord in retrieved.BusinessEntities)
                        {
                            obvaza_q_projectjob jobEntity = (obvaza_q_projectjob)jobRecord;
                            if (jobEntity.obvaza_starttime != null)
                            {

                                if (jobstartdate)
                                {
                                    startdate = jobEntity.obvaza_starttime.UserTime;
                                    jobstartdate = false;
                                }
                                // Keeps the earliest start; on the seeding job the comparison is
                                // equal and changes nothing.
                                if (startdate.CompareTo(jobEntity.obvaza_starttime.UserTime) > 0)
                                {
                                    startdate = jobEntity.obvaza_starttime.UserTime;
                                }
                            }

                            if (jobEntity.obvaza_endtime != null)
                            {
                                if (jobenddate)
                                {
                                    enddate = jobEntity.obvaza_endtime.UserTime;
                                    jobenddate = false;
                                }
                                // Keeps the latest end across all jobs.
                                if (enddate.CompareTo(jobEntity.obvaza_endtime.UserTime) < 0)
                                {
                                    enddate = jobEntity.obvaza_endtime.UserTime;
                                }
                            }

                            if (jobEntity.obvaza_reportedtime != null)
                            {
                                reporttime = reporttime + jobEntity.obvaza_reportedtime.Value;
                            }

                        }

                        // The cost string uses the current culture's decimal separator, as in
                        // TaskCost.
                        projecttask.cost = Currency + total.ToString("0.00");

                        projecttask.actualstartdate = jobstartdate ? projecttask.actualstartdate : startdate.ToString(format, CultureInfo.InvariantCulture);
                        projecttask.actualenddate = jobenddate ? projecttask.actualenddate : enddate.ToString(format, CultureInfo.InvariantCulture);
                        projecttask.acutualduration = reporttime;
                        // Reported time is divided by 60, so 100 gives about 1.667 and is shown as
                        // 1.67; Math.Round with no mode rounds midpoints to the nearest even
                        // digit.
                        double dblduration = ((double)reporttime/ 60);

                        projecttask.hours = Math.Round((decimal)dblduration,2).ToString();
                        // This flag, together with both actual dates, is what lets CreateXML2 draw
                        // the actual bar in stage 2.
                        projecttask.jobs = true;
                    }
                    else
                    {
                        projecttask.jobs = false;
                    }


                    // Writing the changed copy back is required, since ProjectTaskList holds boxed
                    // structs.
                    ProjectTaskList[i] = projecttask;

                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Logged and swallowed, so CreateXML2 still runs with the tasks processed so far.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
               
    }
}
