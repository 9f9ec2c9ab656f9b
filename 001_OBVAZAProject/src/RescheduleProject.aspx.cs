/*
 * Reschedules a project from a popup page. On first load it reads the project record, fills the
 * start-date picker, the days-in-week box and the business-closure checkbox, and keeps the start
 * dates of StartonSpecificDate tasks in ViewState. It shows the form only when the stage is 1 or
 * unset. On Save it checks the new start date against today and against those fixed dates, then
 * writes the project fields. After that it re-dates the type 7 dependencies from the new start,
 * loads every task and dependency into the instance lists, and pushes day offsets through the
 * dependency graph from the root tasks. Last, it writes offsets and start/end dates back. The call
 * order matters: ProjectStartDate is set before any recalculation reads it, and RetrieveTasks
 * fills the lists before UpdateStartDays walks them.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BRIVELIX.WebServiceWrapper;
using System.Globalization;
using System.Diagnostics;
using System.Web.Services.Protocols;
using System.Reflection;
using BRIVELIX.WebServiceWrapper.CrmSdk;

namespace OBVAZA.Project
{
    public partial class RescheduleProject : System.Web.UI.Page
    {
        /// <summary>
        /// Built in Page_Load from the orgname query-string value. Every CRM Retrieve,
        /// RetrieveMultiple and Update in this class goes through it.
        /// </summary>
        CrmWrapper serviceWrapper;
        /// <summary>
        /// Taken from the id query-string value. It must parse as a Guid for the Retrieve calls,
        /// and it is passed as a string in the query conditions.
        /// </summary>
        string ProjectId = "";
        /// <summary>
        /// In-memory copy of one task. Start and end dates are kept as strings written with
        /// `format` under the invariant culture and read back with ParseExact, so the format must
        /// round-trip. The ArrayLists hold boxed copies of these structs, so every change is
        /// written back by index; editing only the local copy changes nothing.
        /// </summary>
        struct ProjectTask
        {
            public string taskid;
            public int duration;
            public int daysfromstart;
            public string startdate;
            public string enddate;
            public bool paymentmilestone; 
            public bool deadlinemilestone;
            public int deliverable;
        }

        /// <summary>
        /// One dependency record. taskid is the task the record belongs to and dependentid is the
        /// task it waits on, or "" when it has none. daysfromstart is that task's offset in days
        /// from the project start, saved as obvaza_daysfromzero. type is 0 when the record has no
        /// type.
        /// </summary>
        struct DependentTask
        {
            public string taskid;
            public string dependentid;
            public string projectdependencytaskid;
            public DateTime taskdate;
            public int lag;
            public int daysfromstart;
            public int type;

        }

        /// <summary>
        /// Marked Serializable because a list of these is kept in ViewState between the first load
        /// and the Save postback.
        /// </summary>
        [Serializable()]
        struct DependentTaskDate
        {
            public string taskid;
            public string taskname;
            public DateTime dte;
        }

        /// <summary>
        /// Root of a propagation run, meaning a task with no predecessor. CompareTo orders roots by
        /// startdate, so ArrayList.Sort hands GetTasks the earliest roots first.
        /// </summary>
        struct TaskNoDependent : IComparable
        {
            public string taskid;
            public string projecttaskdependencyid;
            public DateTime startdate;
            public int dependenttype;
            public int CompareTo(object obj)
            {
                TaskNoDependent item = (TaskNoDependent)obj;
                return this.startdate.CompareTo(item.startdate);
            }
        }
        /// <summary>
        /// Stored in ViewState. When the entry was never set, unboxing null into DateTime throws,
        /// and the catch returns the current time. On this page btnSave_Click assigns it before
        /// anything reads it.
        /// </summary>
        private DateTime ProjectStartDate
        {
            get
            {
                try
                {
                    return (DateTime)this.ViewState["Reschedule_startdate"];
                }
                catch (Exception)
                {
                    return DateTime.Now;
                }
            }
            set
            {
                this.ViewState["Reschedule_startdate"] = value;
            }
        }


        /// <summary>
        /// Same ViewState pattern. It yields false when the entry is missing or holds another type.
        /// </summary>
        private bool EnableBusinessClosure
        {
            get
            {
                try
                {
                    return (bool)this.ViewState["Reschedule_businessclosure"];
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                this.ViewState["Reschedule_businessclosure"] = value;
            }
        }

        /// <summary>
        /// Set on first load from the user's date format and reused on postback for every
        /// date/string conversion. A missing entry yields null, because casting null to string does
        /// not throw. The "" fallback is returned only when the stored value is not a string.
        /// </summary>
        private string format
        {
            get
            {
                try
                {
                    return (string)this.ViewState["Reschedule_format"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                this.ViewState["Reschedule_format"] = value;
            }
        }

        /// <summary>
        /// Days counted per week by the ProjectHelper calls. The fallback is 5, but both Page_Load
        /// and btnSave_Click assign it first, using 7 when nothing is given.
        /// </summary>
        private int DaysInWeek
        {
            get
            {
                try
                {
                    return (int)this.ViewState["Reschedule_daysinweek"];
                }
                catch (Exception)
                {
                    return 5;
                }
            }
            set
            {
                this.ViewState["Reschedule_daysinweek"] = value;
            }
        }



        /// <summary>
        /// The getter returns the very ArrayList stored in ViewState, so Add on it changes the
        /// persisted list. A missing entry gives null rather than a new list, which is why first
        /// load assigns an empty list before filling it.
        /// </summary>
        private ArrayList FixDate
        {
            get
            {
                try
                {
                    return (ArrayList)this.ViewState["Reschedule_fixdate"];
                }
                catch (Exception)
                {
                    return new ArrayList();
                }
            }
            set
            {
                this.ViewState["Reschedule_fixdate"] = value;
            }
        }

        /// <summary>
        /// Closure data from ProjectHelper.BusinessClosure. It stays empty unless chkObserve is
        /// checked, and it is passed to every duration and day calculation.
        /// </summary>
        ArrayList Closures = new ArrayList();
        /// <summary>
        /// Filled by RetrieveTasks during one Save request. Each request gets a new page instance,
        /// so the list starts empty.
        /// </summary>
        ArrayList ProjectTaskList = new ArrayList();
        /// <summary>
        /// Every dependency of the project, filled by RetrieveTasks. GetTasks updates each record's
        /// daysfromstart here in place.
        /// </summary>
        ArrayList TaskDependencyList = new ArrayList();
        /// <summary>
        /// Used as a stack: GetTasks pushes a task before recursing into it and pops it afterwards.
        /// A task therefore blocks only its own descendants on the current path. A different branch
        /// can still reach it again.
        /// </summary>
        ArrayList TaskChain = new ArrayList(); // the tasks GetTasks is following, to stop at a cycle
        /// <summary>
        /// Runs on every request, but the setup below runs only on first load. SOAP faults and
        /// other exceptions are logged and swallowed, so the page still renders.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    this.ProjectId = Request.QueryString["id"];
                }

                if (!Page.IsPostBack)
                {
                    // Resets the fixed-date list. Because the getter returns the stored reference,
                    // the Adds below go straight into ViewState.
                    this.FixDate = new ArrayList();
                    // The picker and every ParseExact/ToString on Save use this same format, so
                    // dates written and read back stay consistent.
                    this.format = JobHelper.UserDateFormatString(serviceWrapper);

                    this.renretroProjectDate.DateFormat = this.format;

                    // A missing or malformed id makes new Guid throw. The general catch below logs
                    // it, and the form keeps its default state.
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(this.ProjectId), new AllColumns());

                    DateTime dte = project.obvaza_startdate.UserTime;
                    // The comparison uses the current time including time of day, so any stored
                    // start before now shows today at midnight. For example, a start two days ago
                    // shows today 00:00, while a start next week is shown unchanged.
                    if (dte.CompareTo(DateTime.Now) < 0)
                    {
                        this.renretroProjectDate.SelectedDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    }
                    else
                    {
                        this.renretroProjectDate.SelectedDateTime = project.obvaza_startdate.UserTime;
                    }

                    // A missing days-in-week value defaults to 7.
                    if (project.obvaza_daysinweek != null)
                    {
                        this.DaysInWeek = project.obvaza_daysinweek.Value;
                    }
                    else
                    {
                        this.DaysInWeek = 7;
                    }


                    // Rescheduling is allowed only when the stage is unset or 1. Any other stage
                    // shows pnlNoReschedule and returns before the checkbox, the days box and
                    // FixDate are filled, so FixDate stays empty.
                    if (project.obvaza_stage != null)
                    {
                        if (project.obvaza_stage.Value == 1)
                        {
                            this.pnlNoReschedule.Visible = false;
                            this.pnDisplay.Visible = true;
                        }
                        else
                        {
                            this.pnlNoReschedule.Visible = true;
                            this.pnDisplay.Visible = false;
                            return;
                        }
                    }
                    else
                    {
                        this.pnlNoReschedule.Visible = false;
                        this.pnDisplay.Visible = true;
                    }

                    // A missing flag leaves business closures unobserved.
                    if (project.obvaza_observebusinessclosuredays != null)
                    {
                        this.chkObserve.Checked = project.obvaza_observebusinessclosuredays.Value;
                    }
                    else
                    {
                        this.chkObserve.Checked = false;
                    }

                    if (project.obvaza_daysinweek != null)
                    {
                        this.txtDays.Text = project.obvaza_daysinweek.Value.ToString();
                        this.DaysInWeek = project.obvaza_daysinweek.Value;
                    }
                    else
                    {
                        // DaysInWeek already holds 7 from the branch above in this case.
                        this.txtDays.Text = "7";
                    }


                    // Get the fixed date dependencies of the project and the start dates of their tasks

                    ConditionExpression projectCondition = new ConditionExpression();
                    projectCondition.AttributeName = "obvaza_projectid";
                    projectCondition.Operator = ConditionOperator.Equal;
                    projectCondition.Values = new object[] { this.ProjectId };
                    ConditionExpression fixedDateCondition = new ConditionExpression();
                    fixedDateCondition.AttributeName = "obvaza_dependencytype";
                    fixedDateCondition.Operator = ConditionOperator.Equal;
                    // Selects dependencies of the StartonSpecificDate type, compared as the enum's
                    // int value.
                    fixedDateCondition.Values = new object[] { (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate };
                    FilterExpression fixedDateFilter = new FilterExpression();
                    fixedDateFilter.Conditions = new ConditionExpression[] { projectCondition, fixedDateCondition };
                    fixedDateFilter.FilterOperator = LogicalOperator.And;

                    QueryExpression fixedDateQuery = new QueryExpression();
                    fixedDateQuery.ColumnSet = new AllColumns();
                    fixedDateQuery.Criteria = fixedDateFilter;
                    fixedDateQuery.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();

                    // All fixed-date dependencies of the project. Each one then costs one more
                    // Retrieve for its task.
                    BusinessEntityCollection fixedDateDependencies = serviceWrapper.crmService.RetrieveMultiple(fixedDateQuery);

                    foreach (obvaza_q_projecttaskdependency dependency in fixedDateDependencies.BusinessEntities)
                    {
                        DependentTaskDate dependentItem = new DependentTaskDate();
                        ColumnSet column = new ColumnSet();
                        column.Attributes = new string[] { "obvaza_taskstartdate", "obvaza_name" };
                        // obvaza_projecttaskid is the task the dependency belongs to. Only its
                        // name and current start date are read; that start date is the limit
                        // btnSave_Click enforces.
                        obvaza_q_projecttask taskvalue = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), dependency.obvaza_projecttaskid.Value, column);
                        dependentItem.taskid = taskvalue.obvaza_q_projecttaskid.Value.ToString();
                        dependentItem.taskname = taskvalue.obvaza_name;
                        dependentItem.dte = taskvalue.obvaza_taskstartdate.UserTime;
                        // Goes into the ViewState list, so it is still there on the Save postback.
                        this.FixDate.Add(dependentItem);

                    }

                }
            }
            catch (SoapException ex)
            {
                // The SOAP fault detail text is logged together with the full exception, prefixed
                // with the method name.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }


        }
        /// <summary>
        /// Checks the input, saves the project fields, recalculates the schedule and closes the
        /// popup. Any failed check shows an alert and returns before anything is written.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Today at midnight, so any date picked for today passes the check below.
                DateTime datetimenow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

                if (this.renretroProjectDate.SelectedDateTime.CompareTo(datetimenow) < 0)
                {
                    System.Web.UI.ScriptManager.RegisterStartupScript(this.btnSave, btnSave.GetType(), "validmsg1", "alert('Project start date cannot be less than current date.');", true);
                    return;

                }

                // Every fixed-date task must start on or after the new project start. The test is
                // strict, so a start equal to a fixed date passes. A start one day after a fixed
                // task raises the alert and stops.
                for (int i = 0; i < this.FixDate.Count; i++)
                {
                    DependentTaskDate value = (DependentTaskDate)this.FixDate[i];

                    if (this.renretroProjectDate.SelectedDateTime.CompareTo(value.dte) > 0)
                    {
                        // The task name is JavaScript-encoded before it goes into the alert
                        // script.
                        System.Web.UI.ScriptManager.RegisterStartupScript(this.btnSave, btnSave.GetType(), "validmsg2", "alert('Task " + HttpUtility.JavaScriptStringEncode(value.taskname) + " is schedule to start on the " + value.dte.ToShortDateString() + ". Rescheduled project start date cannot be greater then this date');", true);
                        return;
                    }

                }

                // Retrieved only for its id. The update entity carries just that id and the fields
                // set below.
                obvaza_q_project retriveProject = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(this.ProjectId), new AllColumns());
                obvaza_q_project updateproject=new obvaza_q_project();
                updateproject.obvaza_q_projectid=retriveProject.obvaza_q_projectid;
                updateproject.obvaza_observebusinessclosuredays = new CrmBoolean();
                updateproject.obvaza_observebusinessclosuredays.Value = this.chkObserve.Checked;
                updateproject.obvaza_startdate = new CrmDateTime(this.renretroProjectDate.SelectedDateTime);
                // This value must be set here, before the three calls below, because they all read
                // it; first load never sets it.
                this.ProjectStartDate = this.renretroProjectDate.SelectedDateTime;
                updateproject.obvaza_daysinweek = new CrmNumber();

                // A non-numeric entry makes Convert.ToInt32 throw before the Update call. The
                // general catch then shows the message and nothing is written.
                if (this.txtDays.Text != "")
                {
                    updateproject.obvaza_daysinweek.Value = Convert.ToInt32(this.txtDays.Text);
                    this.DaysInWeek = Convert.ToInt32(this.txtDays.Text);
                }
                else
                {
                    this.DaysInWeek = 7;
                }


                // The project is written first. UpdateStartFromProjectDateTasks and RetrieveTasks
                // rethrow, so their failures skip the later steps and show an alert.
                // UpdateStartDays logs its own errors, so the window still closes after a failed
                // recalculation.
                serviceWrapper.crmService.Update(updateproject);
                // Runs before RetrieveTasks so the lists load the type 7 task dates already moved
                // to the new start.
                this.UpdateStartFromProjectDateTasks();
                this.RetrieveTasks();
                this.UpdateStartDays();

                // Closes the popup and reloads the opener so it shows the new dates.
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "key1", "parent.window.close();", true);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "reload", "<script language='javascript'>window.opener.location.reload(true); window.close();</script>", false);
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                System.Web.UI.ScriptManager.RegisterStartupScript(this.btnSave, btnSave.GetType(), "errmsg", "alert('" + HttpUtility.JavaScriptStringEncode(ex.Detail.InnerText) + "');", true);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                System.Web.UI.ScriptManager.RegisterStartupScript(this.btnSave, btnSave.GetType(), "errmsg", "alert('" + HttpUtility.JavaScriptStringEncode(ex.Message) + "');", true);
            }
        }

        /// <summary>
        /// For every dependency of type 7 in the project, sets taskdate to ProjectStartDate plus
        /// lag, counted in calendar days with no closure or week adjustment. For example, lag 3
        /// gives the start plus 3 days, and a missing lag gives the start itself.
        /// </summary>
        private void UpdateStartFromProjectDateTasks()
        {
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { this.ProjectId };
                ConditionExpression condition1 = new ConditionExpression();
                condition1.AttributeName = "obvaza_dependencytype";
                condition1.Operator = ConditionOperator.Equal;
                condition1.Values = new object[] { "7" };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition, condition1 };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();
                BusinessEntityCollection dependencies = serviceWrapper.crmService.RetrieveMultiple(query);

                foreach (obvaza_q_projecttaskdependency dependency in dependencies.BusinessEntities)
                {
                    obvaza_q_projecttaskdependency update = new obvaza_q_projecttaskdependency();
                    update.obvaza_q_projecttaskdependencyid = dependency.obvaza_q_projecttaskdependencyid;
                    int lag = 0;
                    if (dependency.obvaza_lag != null)
                    {
                        lag = dependency.obvaza_lag.Value;
                    }

                    // Uses the project start just saved by btnSave_Click.
                    DateTime taskDate = this.ProjectStartDate.AddDays(lag);

                    update.obvaza_taskdate = new CrmDateTime(taskDate);
                    serviceWrapper.crmService.Update(update);
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                // Rethrown so btnSave_Click shows an alert and skips the remaining recalculation.
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
        }
        /// <summary>
        /// Loads every task of the project (matched on obvaza_taskprojectid) and every dependency
        /// (matched on obvaza_projectid) into the two lists, filling defaults for missing values.
        /// Errors are logged and rethrown.
        /// </summary>
        private void RetrieveTasks()
        {

            try
            {
                ConditionExpression conditionProject = new ConditionExpression();
                conditionProject.AttributeName = "obvaza_taskprojectid";
                conditionProject.Operator =  ConditionOperator.Equal;
                conditionProject.Values = new object[] { this.ProjectId };

                FilterExpression filterProject = new FilterExpression();
                filterProject.Conditions = new ConditionExpression[] { conditionProject };
                filterProject.FilterOperator = LogicalOperator.And;

                QueryExpression queryProject = new QueryExpression();
                queryProject.ColumnSet = new AllColumns();
                queryProject.Criteria = filterProject;
                queryProject.EntityName = EntityName.obvaza_q_projecttask.ToString();

                BusinessEntityCollection tasks = serviceWrapper.crmService.RetrieveMultiple(queryProject);

                foreach (obvaza_q_projecttask task in tasks.BusinessEntities)
                {
                    ProjectTask projectTask = new ProjectTask();
                    projectTask.taskid = task.obvaza_q_projecttaskid.Value.ToString();
                    if (task.obvaza_duration != null)
                    {
                        projectTask.duration = task.obvaza_duration.Value;
                    }
                    else
                    {
                        // A missing duration counts as one day.
                        projectTask.duration = 1;
                    }
                    if (task.obvaza_deadlinemilestone != null)
                    {
                        projectTask.deadlinemilestone = task.obvaza_deadlinemilestone.Value;
                    }
                    else
                    {
                        projectTask.deadlinemilestone = false;
                    }
                    if (task.obvaza_paymentmilestone != null)
                    {
                        projectTask.paymentmilestone = task.obvaza_paymentmilestone.Value;
                    }
                    else
                    {
                        projectTask.paymentmilestone = false;
                    }
                    if (task.obvaza_deliverables != null)
                    {
                        projectTask.deliverable = task.obvaza_deliverables.Value;
                    }
                    else
                    {
                        // A missing deliverables value becomes 1.
                        projectTask.deliverable = 1;
                    }

                    this.ProjectTaskList.Add(projectTask);
                }

                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { this.ProjectId };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();
                BusinessEntityCollection dependencies = serviceWrapper.crmService.RetrieveMultiple(query);

                foreach (obvaza_q_projecttaskdependency dependency in dependencies.BusinessEntities)
                {
                    DependentTask dependentTask = new DependentTask();
                    dependentTask.taskid = dependency.obvaza_projecttaskid.Value.ToString();
                    if (dependency.obvaza_dependenttaskid != null)
                    {
                        dependentTask.dependentid = dependency.obvaza_dependenttaskid.Value.ToString();
                    }
                    else
                    {
                        // "" marks a record with no predecessor. UpdateStartDays tests for it when
                        // it picks root tasks.
                        dependentTask.dependentid = "";
                    }
                    dependentTask.projectdependencytaskid = dependency.obvaza_q_projecttaskdependencyid.Value.ToString();
                    if (dependency.obvaza_taskdate != null)
                    {
                        // When the record has no taskdate, the field keeps default(DateTime),
                        // which is DateTime.MinValue.
                        dependentTask.taskdate = dependency.obvaza_taskdate.UserTime;
                    }
                    if (dependency.obvaza_daysfromzero != null)
                    {
                        // The previously saved offset. GetTasks uses it as a lower bound for the
                        // task's offset.
                        dependentTask.daysfromstart = dependency.obvaza_daysfromzero.Value;
                    }
                    else
                    {
                        dependentTask.daysfromstart = 0;
                    }
                    if (dependency.obvaza_lag != null)
                    {
                        dependentTask.lag = dependency.obvaza_lag.Value;
                    }
                    else
                    {
                        dependentTask.lag = 0;
                    }

                    if (dependency.obvaza_dependencytype != null)
                    {
                        dependentTask.type = dependency.obvaza_dependencytype.Value;
                    }
                    else
                    {
                        // Type 0 matches no branch in TaskType, so such a record adds only what
                        // CalcDayOfWeek returns for 0 days.
                        dependentTask.type = 0;
                    }

                    this.TaskDependencyList.Add(dependentTask);
                }


            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Works in three phases. First it sorts each task into dependent or root and dates the
        /// roots. Then it sorts the roots by start and propagates offsets from each one through
        /// GetTasks. Finally it saves everything. Errors are logged and not rethrown.
        /// </summary>
        private void UpdateStartDays()
        {
            try
            {
                // Closure data is loaded only when the checkbox is ticked; otherwise the helpers
                // receive the empty list.
                if (this.chkObserve.Checked)
                {
                    this.Closures = ProjectHelper.BusinessClosure(this.ProjectStartDate, this.serviceWrapper);
                }

                ArrayList tasktschedule = new ArrayList();
                // update task with start date 
                for (int j = 0; j < this.ProjectTaskList.Count; j++)
                {
                    bool exist = false;
                    ProjectTask item = (ProjectTask)this.ProjectTaskList[j];
                    TaskNoDependent taskschedule = new TaskNoDependent();
                    bool newstart = true;
                    // Stops at the first of the task's records that matches a branch, so the list
                    // order decides. A task whose predecessor record comes before its fixed-date
                    // record is treated as dependent.
                    for (int i = 0; i < this.TaskDependencyList.Count; i++)
                    {
                        DependentTask itemDependent = (DependentTask)TaskDependencyList[i];

                        // The task waits on another, so it is not a root. Its dates come later
                        // from GetTasks.
                        if (itemDependent.taskid == item.taskid && itemDependent.dependentid != "")
                        {
                            // do nothing here task when task is dependent
                            exist = true;
                            newstart = false;
                            break;
                        }
                        else if (itemDependent.taskid == item.taskid && itemDependent.type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate)
                        {

                            // A fixed-date root starts on its stored taskdate. Its end date is set
                            // later by GetTasks, because the task has a dependency record.
                            taskschedule.startdate = itemDependent.taskdate;

                            taskschedule.taskid = item.taskid;
                            taskschedule.projecttaskdependencyid = itemDependent.projectdependencytaskid;
                            taskschedule.dependenttype = (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate;

                            item.startdate = itemDependent.taskdate.ToString(format, CultureInfo.InvariantCulture);
                            this.ProjectTaskList[j] = item;
                            newstart = false;
                            break;
                        }
                        else if (itemDependent.taskid == item.taskid && itemDependent.type == 7)
                        {
                            // A type 7 root starts on the taskdate that
                            // UpdateStartFromProjectDateTasks just set to project start plus lag.
                            taskschedule.startdate = itemDependent.taskdate;
                            taskschedule.taskid = item.taskid;
                            taskschedule.projecttaskdependencyid = itemDependent.projectdependencytaskid;
                            taskschedule.dependenttype = 7;

                            item.startdate = itemDependent.taskdate.ToString(format, CultureInfo.InvariantCulture);
                            this.ProjectTaskList[j] = item;
                            newstart = false;
                            break;
                        }
                    }
                    // Covers tasks with no matching dependency record. They start on the project
                    // start, and their end date is computed here because GetTasks only dates tasks
                    // that own a dependency record.
                    if (newstart)
                    {
                        taskschedule.taskid = item.taskid;
                        taskschedule.startdate = this.ProjectStartDate;

                        item.startdate = this.ProjectStartDate.ToString(format, CultureInfo.InvariantCulture);
                        int duration = item.duration;
                        // Parses back the string just written, so the date keeps only what
                        // `format` holds.
                        DateTime secondarystartdte = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);

                        // The adjusted day count from ProjectHelper is used as a calendar span
                        // that includes the start day. For example, a result of 5 gives an end 4
                        // days after the start, and 0 makes the end equal the start.
                        duration = ProjectHelper.CalcDuration(this.Closures, this.DaysInWeek, duration, secondarystartdte);

                        DateTime enddate = new DateTime();
                        if (duration != 0)
                        {
                            enddate = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);
                            enddate = enddate.AddDays(duration - 1);
                        }
                        else
                        {
                            enddate = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);

                        }
                        item.enddate = enddate.ToString(format, CultureInfo.InvariantCulture);

                        this.ProjectTaskList[j] = item;

                    }

                    // Dependent tasks are left out. Unlinked tasks, fixed-date tasks and type 7
                    // tasks all become roots.
                    if (!exist)
                    {
                        tasktschedule.Add(taskschedule);
                    }

                }

                // Uses TaskNoDependent.CompareTo, so the earliest root is processed first.
                tasktschedule.Sort();

                // set start date for dependent task 
                for (int j = 0; j < tasktschedule.Count; j++)
                {
                    TaskNoDependent item = (TaskNoDependent)tasktschedule[j];

                    int value = 0;
                    // Whole days between the root's start and the project start, with partial days
                    // dropped by TimeSpan.Days. A root 10 days after the start gives 10; a fixed
                    // date before the start would give a negative value.
                    System.TimeSpan taskp = item.startdate.Subtract(this.ProjectStartDate);
                    value = taskp.Days;
                    // Pushes offsets through every chain that starts at this root.
                    this.GetTasks(value, item.taskid);

                }

                //recalulate other task days

                this.SaveUpdateAllDependency();

            }

            catch (SoapException ex)
            {
                // Logged and swallowed, so btnSave_Click still closes the window.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// value is taskId's offset in days from the project start. For each record waiting on
        /// taskId, it computes that successor's offset with TaskType, stores it on the record and
        /// recurses into the successor. It then makes two passes over all records, setting start
        /// dates and then end dates. These passes run at every level of recursion. Exceptions are
        /// logged and swallowed, so a failure in one branch does not stop its siblings.
        /// </summary>
        private void GetTasks( int value, string taskId)
        {

            try
            {
                int daysfromstart = 0;

                for (int i = 0; i < this.TaskDependencyList.Count; i++)
                {

                    DependentTask item = (DependentTask)this.TaskDependencyList[i];
                    ProjectTask projectTask = new ProjectTask();
                    projectTask.daysfromstart = 0;
                    // Selects records whose predecessor is taskId.
                    if (item.dependentid == taskId)
                    {

                        int durationvalue = 0;
                        // Finds the predecessor's raw duration. It stays 0 if taskId is not in
                        // ProjectTaskList.
                        for (int j = 0; j < this.ProjectTaskList.Count; j++)
                        {
                            projectTask = (ProjectTask)this.ProjectTaskList[j];
                            if (projectTask.taskid == taskId)
                            {
                                durationvalue = projectTask.duration;
                                break;
                            }
                        }
                        // Raises the offset to the largest daysfromstart among taskId's own
                        // records. For example, value 4 with a record holding 6 uses 6, so a
                        // predecessor never moves earlier than any of its own records place it.
                        for (int n = 0; n < this.TaskDependencyList.Count; n++)
                        {
                            DependentTask itemD = (DependentTask)this.TaskDependencyList[n];
                            if (itemD.taskid == taskId)
                            {
                                if (value < itemD.daysfromstart)
                                {
                                    value = itemD.daysfromstart;
                                }
                            }
                        }

                        // Passes the predecessor's id and offset plus the successor's id
                        // (item.taskid). TaskType returns the successor's absolute offset.
                        daysfromstart = this.TaskType(item.type, taskId, value, durationvalue, item.lag, item.taskid);
                        item.daysfromstart = daysfromstart;
                        // Written back by index because item is a copy of the boxed struct.
                        this.TaskDependencyList[i] = item;
                        // unless this task is already on the chain being followed, where the
                        // dependencies close a cycle
                        if (!this.TaskChain.Contains(item.taskid))
                        {
                            // Pushed before the recursive call and removed after it, so the chain
                            // holds exactly the current path.
                            this.TaskChain.Add(item.taskid);
                            this.GetTasks(daysfromstart, item.taskid);
                            this.TaskChain.Remove(item.taskid);
                        }
                    }


                }

                // First pass: for each record, moves its task's start to the project start plus
                // the record's offset. A task with several records ends at the latest of them.
                for (int n = 0; n < this.TaskDependencyList.Count; n++)
                {
                    DependentTask itemD = (DependentTask)this.TaskDependencyList[n];
                    string startdate = "";
                    for (int m = 0; m < this.ProjectTaskList.Count; m++)
                    {
                        ProjectTask item = (ProjectTask)this.ProjectTaskList[m];
                        if (item.taskid == itemD.taskid)
                        {
                            startdate = this.ProjectStartDate.AddDays(itemD.daysfromstart).ToString(format, CultureInfo.InvariantCulture);

                            if (item.startdate != "" && item.startdate != null)
                            {
                                DateTime dte = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);
                                DateTime datey = DateTime.ParseExact(startdate, format, CultureInfo.InvariantCulture);

                                // Start dates only move later. For example, a task already at
                                // start+8 with a candidate of start+5 keeps start+8.
                                if (dte.CompareTo(datey) >= 0)
                                {
                                    break;
                                }
                                else
                                {
                                    item.startdate = startdate;
                                    this.ProjectTaskList[m] = item;
                                    break;
                                }

                            }
                            else
                            {
                                // A task with no start yet takes the candidate directly.
                                item.startdate = startdate;
                                this.ProjectTaskList[m] = item;
                                break;
                            }
                        }
                    }
                }

                // Second pass: recomputes end dates for every task that owns a record, using the
                // start dates just set. The rule matches the one in UpdateStartDays, where the end
                // is the start plus the adjusted duration minus 1.
                for (int n = 0; n < this.TaskDependencyList.Count; n++)
                {
                    DependentTask itemD = (DependentTask)this.TaskDependencyList[n];

                    for (int m = 0; m < this.ProjectTaskList.Count; m++)
                    {
                        ProjectTask item = (ProjectTask)this.ProjectTaskList[m];
                        if (item.taskid == itemD.taskid)
                        {
                            int duration = item.duration;
                            DateTime secondarystartdte = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);

                            duration = ProjectHelper.CalcDuration(this.Closures, this.DaysInWeek, duration, secondarystartdte);

                            DateTime enddate = new DateTime();

                            if (duration != 0)
                            {
                                enddate = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);
                                enddate = enddate.AddDays(duration - 1);
                            }
                            else
                            {
                                enddate = DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture);

                            }
                            item.enddate = enddate.ToString(format, CultureInfo.InvariantCulture);
                            this.ProjectTaskList[m] = item;
                            break;
                        }
                    }
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }

        }
        /// <summary>
        /// Returns the successor's offset from the predecessor's offset lastvalue. FinishtoStart
        /// adds lag plus the predecessor duration, StarttoStart adds lag, and FinishtoFinish adds
        /// predecessor duration plus lag minus the successor duration; other types add 0. The raw
        /// amount goes through CalcDayOfWeek starting at the predecessor's date before it is added.
        /// </summary>
        private int TaskType(int type, string taskId, int lastvalue, int duration, int lag, string currenttaskid)
        {

            int daysfromstart = 0;

            DateTime projectStart = this.ProjectStartDate.AddDays(lastvalue);

            if (type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoStart)
            {
                // Example: predecessor offset 10, duration 3 and lag 2 give a raw 5. If
                // CalcDayOfWeek returns 5 unchanged, the successor lands on offset 15.
                daysfromstart += lag + duration;
            }
            else if (type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StarttoStart)
            {
                daysfromstart += lag;
            }
            else if (type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoFinish)
            {

                int minusvalue = 0;
                // minusvalue is the successor's (currenttaskid) raw duration; if the id appears
                // more than once, the last match wins.
                for (int j = 0; j < this.ProjectTaskList.Count; j++)
                {
                    ProjectTask itemtask = (ProjectTask)this.ProjectTaskList[j];
                    if (currenttaskid == itemtask.taskid)
                    {
                        minusvalue = itemtask.duration;
                    }
                }

                // The result can be negative. For example, predecessor duration 2, lag 0 and
                // successor duration 5 give -3, so the successor starts 3 days before the
                // predecessor's offset and both finish together.
                daysfromstart = duration + lag - minusvalue;
            }

            else
            {

            }

            // Durations here are raw task durations, not the CalcDuration-adjusted values used for
            // end dates.
            daysfromstart = ProjectHelper.CalcDayOfWeek(this.Closures, this.DaysInWeek, daysfromstart, projectStart);

            lastvalue += daysfromstart;

            return lastvalue;
        }


        /// <summary>
        /// Writes each record's daysfromstart as obvaza_daysfromzero, then each task's start and
        /// end dates, with one Retrieve and one Update per record. Any exception, including
        /// ParseExact on a date string that was never filled, is logged and ends both loops.
        /// Records already written stay as they are.
        /// </summary>
        private void SaveUpdateAllDependency()
        {
            try
            {
                for (int i = 0; i < this.TaskDependencyList.Count; i++)
                {
                    DependentTask item = (DependentTask)this.TaskDependencyList[i];

                    obvaza_q_projecttaskdependency retrieve = (obvaza_q_projecttaskdependency)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttaskdependency.ToString(), new Guid(item.projectdependencytaskid), new AllColumns());
                    obvaza_q_projecttaskdependency update = new obvaza_q_projecttaskdependency();
                    update.obvaza_q_projecttaskdependencyid = retrieve.obvaza_q_projecttaskdependencyid;
                    update.obvaza_daysfromzero = new CrmNumber(item.daysfromstart);
                    this.serviceWrapper.crmService.Update(update);
                }

                for (int i = 0; i < this.ProjectTaskList.Count; i++)
                {
                    ProjectTask item = (ProjectTask)this.ProjectTaskList[i];

                    obvaza_q_projecttask retrieve = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), new Guid(item.taskid), new AllColumns());
                    obvaza_q_projecttask update = new obvaza_q_projecttask();
                    update.obvaza_q_projecttaskid = retrieve.obvaza_q_projecttaskid;
                    // Dates are parsed with the same `format` and invariant culture used to write
                    // them during the recalculation.
                    update.obvaza_taskstartdate = new CrmDateTime(DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture));
                    update.obvaza_taskenddate = new CrmDateTime(DateTime.ParseExact(item.enddate, format, CultureInfo.InvariantCulture));
                    this.serviceWrapper.crmService.Update(update);
                }

            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

    }
}
