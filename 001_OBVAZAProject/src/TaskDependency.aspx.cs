/*
 * Edits the dependency rows of one project task in a CRM system, and reschedules that task's whole
 * project after a save. The grid rows live in a DataTable kept in ViewState, so every add, delete
 * or save first copies the grid controls back into that table and then rebinds it. On first load,
 * Page_Load reads the task and its project settings and BindData fills the grid. btnSave_Click
 * validates the rows and deletes, updates and creates dependency records; then RetrieveTasks and
 * UpdateStartDays reload every task and dependency of the project, GetTasks walks outward from
 * tasks with no predecessor, TaskType turns each dependency into a day offset, and
 * SaveUpdateAllDependency writes the offsets and dates back. The ViewState properties carry
 * settings across postbacks, while the four ArrayList fields last one request and must be filled
 * by RetrieveTasks before UpdateStartDays runs.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Reflection;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.Services;
using AjaxControlToolkit;
using System.Globalization;

namespace OBVAZA.Project
{
    public partial class TaskDependency : System.Web.UI.Page
    {
        /// <summary>
        /// Built at the start of every request in Page_Load from the orgname query-string value.
        /// Every CRM query, update and metadata request on this page goes through its crmService or
        /// metaService.
        /// </summary>
        CrmWrapper serviceWrapper;

        /// <summary>
        /// The task whose dependencies the grid edits, parsed from the id query-string value. A
        /// missing or malformed value makes the Guid constructor throw; Page_Load's catch logs it
        /// and the page is left unbound.
        /// </summary>
        Guid ProjectTaskId;
        string orgname;
        /// <summary>
        /// Filled by RetrieveTasks with one ProjectTask per task of the project. UpdateStartDays
        /// and GetTasks write computed dates into it, and because ProjectTask is a struct, each
        /// changed copy must be stored back at its index.
        /// </summary>
        ArrayList ProjectTaskList = new ArrayList();
        /// <summary>
        /// Holds one DependentTask per dependency record of the project, filled by RetrieveTasks.
        /// GetTasks stores each computed days-from-start offset here, again by reassigning the
        /// struct at its index.
        /// </summary>
        ArrayList TaskDependencyList = new ArrayList();
        /// <summary>
        /// Loaded from ProjectHelper.BusinessClosure in UpdateStartDays, but only when the project
        /// observes business closures. Otherwise the empty list is what CalcDuration and
        /// CalcDayOfWeek receive.
        /// </summary>
        ArrayList Closures = new ArrayList();
        /// <summary>
        /// Entries are added just before each recursive call and removed just after it, so the list
        /// holds only the current path from a root, not every task visited; a task can still be
        /// reached again along a different path.
        /// </summary>
        ArrayList TaskChain = new ArrayList(); // the tasks GetTasks is following, to stop at a cycle

        /// <summary>
        /// Gets and sets a task list
        /// </summary>
        /// <value>Array list of Crm Task</value>
        private ArrayList TaskList
        {
            // Holds the obvaza_q_projecttask records that TaskDependent last offered in a task
            // dropdown, so AddNewRowToGrid and SetPreviousData can refill dropdowns without a
            // query. Casting a missing ViewState entry to ArrayList gives null rather than
            // throwing, so the list must be assigned before it is read; TaskDependent assigns it
            // on each call.
            get
            {
                try
                {
                    return ((ArrayList)ViewState["TaskDependency_TaskList"]);
                }

                catch (Exception)
                {
                    return (new ArrayList());
                }
            }
            set
            {
                ViewState["TaskDependency_TaskList"] = value;
            }
        }

        /// <summary>
        /// Gets and sets a type dependency list
        /// </summary>
        /// <value>Array list of Picklist of Crm</value>
        private ArrayList TypeList
        {
            // Picklist options of the dependency-type attribute, fetched from CRM metadata by
            // BindData, DeleteRow and SetData. Each option's integer value becomes a ddlType item
            // value, and its first localized label becomes the item text.
            get
            {
                try
                {
                    return ((ArrayList)ViewState["TaskDependency_TypeList"]);
                }
                catch (Exception)
                {
                    return (new ArrayList());
                }
            }
            set
            {
                ViewState["TaskDependency_TypeList"] = value;
            }
        }
        
        /// <summary>
        /// Gets and Sets a deleted task list
        /// </summary>
        /// <value>Array list of deleted task id</value>
        private ArrayList DeleteLink
        {
            // Record ids of saved dependency rows removed from the grid; btnSave_Click deletes
            // these records before writing the remaining rows. Page_Load assigns an empty list on
            // first load, and DeleteRow adds to the returned list in place, which persists because
            // ViewState saves that same object.
            get
            {
                try
                {
                    return ((ArrayList)ViewState["TaskDependency_DeleteLink"]);
                }
                catch (Exception)
                {
                    return (new ArrayList());
                }
            }
            set
            {
                ViewState["TaskDependency_DeleteLink"] = value;
            }
        }

        /// <summary>
        /// Gets and sets a project id of task
        /// </summary>
        /// <value>Guid of project</value>
        private Guid ProjectId
        {
            // The project of the current task, stored on first load and used as the filter for
            // every task and dependency query. When nothing is stored, unboxing null to Guid
            // throws and the catch returns Guid.Empty.
            get
            {
                try
                {
                    return ((Guid)ViewState["TaskDependency_ProjectId"]);
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            set
            {
                ViewState["TaskDependency_ProjectId"] = value;
            }
        }

        /// <summary>
        /// The current user's date format string from JobHelper.UserDateFormatString, stored on
        /// first load. Dates kept as text in ProjectTask, and the dates BindData writes into the
        /// grid, use this format, and DateTime.ParseExact reads them back with it under the
        /// invariant culture.
        /// </summary>
        private string format
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskDependency_format"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskDependency_format"] = value;
            }
        }

        /// <summary>
        /// Project start at midnight, stored on first load. It is day zero for every
        /// days-from-start offset in GetTasks and TaskType, and the lower bound for specific dates
        /// in the save validation. When nothing is stored, the catch returns the current time
        /// instead.
        /// </summary>
        private DateTime ProjectStartDate
        {
            get
            {
                try
                {
                    return ((DateTime)this.ViewState["TaskDependency_startdate"]);
                }
                catch (Exception)
                {
                    return DateTime.Now;
                }
            }
            set
            {
                this.ViewState["TaskDependency_startdate"] = value;
            }
        }

        /// <summary>
        /// Whether the project observes business closure days; when true, UpdateStartDays loads
        /// Closures before any duration or gap is computed.
        /// </summary>
        private bool EnableBusinessClosure
        {
            get
            {
                try
                {
                    return ((bool)this.ViewState["TaskDependency_businessclosure"]);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                this.ViewState["TaskDependency_businessclosure"] = value;
            }
        }

        /// <summary>
        /// Working days per week, passed to ProjectHelper.CalcDuration and CalcDayOfWeek. Page_Load
        /// stores the project's value, or 7 when the project has none, so the fallback of 5 here
        /// applies only when no value was stored.
        /// </summary>
        private Int32 DaysInWeek
        {
            get
            {
                try
                {
                    return ((Int32)this.ViewState["TaskDependency_daysinweek"]);
                }
                catch (Exception)
                {
                    return 5;
                }
            }
            set
            {
                this.ViewState["TaskDependency_daysinweek"] = value;
            }
        }

        /// <summary>
        /// Calls when the page is loading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // A new page object is created for each request, so serviceWrapper is null here every
            // time and these three values are read on postbacks as well as on first load.
            try         
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectTaskId = new Guid(Request.QueryString["id"]);
                    orgname = Request.QueryString["orgname"];
                }

                // Settings, grid contents and dropdown options are set up only on first load;
                // postbacks rely on ViewState and the event handlers to rebuild them.
                if (!this.Page.IsPostBack)
                {

                    // Gives DeleteLink a list object on first load, so DeleteRow can add to it and
                    // btnSave_Click can read its Count on later postbacks.
                    DeleteLink = new ArrayList();

                    // Must be stored before BindData runs, because BindData formats and parses the
                    // grid dates with it.
                    format = JobHelper.UserDateFormatString(serviceWrapper);

                    // AllColumns is requested because the name, duration, project lookup and three
                    // milestone fields of this task are all read below.
                    obvaza_q_projecttask task = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(
                        EntityName.obvaza_q_projecttask.ToString(),
                        ProjectTaskId,
                        new AllColumns());

                    #region Project Values

                    // Only the four project fields used on this page are fetched: the stage, the
                    // start date, the business-closure flag and the days per week.
                    ColumnSet attributes = new ColumnSet();
                    attributes.Attributes = new string[] { "obvaza_stage", 
                                                           "obvaza_startdate",
                                                           "obvaza_observebusinessclosuredays",
                                                           "obvaza_daysinweek"};
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(
                        EntityName.obvaza_q_project.ToString(),
                        task.obvaza_taskprojectid.Value,
                        attributes);

                    // A project with no days-per-week value is treated as having a seven-day week.
                    if (project.obvaza_daysinweek != null)
                    {
                        DaysInWeek = project.obvaza_daysinweek.Value;
                    }
                    else
                    {
                        DaysInWeek = 7;
                    }

                    #endregion


                    // The duration text shown here is what btnSave_Click later parses with
                    // int.Parse and saves back to the task; a task without a duration shows 1.
                    txtName.Text = task.obvaza_name;
                    ProjectId = task.obvaza_taskprojectid.Value;
                    if (task.obvaza_duration != null)
                    {
                        int duration = 0;
                        duration = task.obvaza_duration.Value;
                        txtDuration.Text = duration.ToString();
                    }
                    else
                    {
                        txtDuration.Text = "1";
                    }
                    
                    if (task.obvaza_taskprojectid != null)
                    {
                        // UserTime gives the start in the user's time zone, and rebuilding the
                        // DateTime from year, month and day drops the time of day, so offsets
                        // added later land on midnight; a start of 14:30 becomes 00:00 of the same
                        // day.
                        ProjectStartDate = project.obvaza_startdate.UserTime;
                        ProjectStartDate = new DateTime(ProjectStartDate.Year,
                                                        ProjectStartDate.Month,
                                                        ProjectStartDate.Day,
                                                        0, 0, 0);

                        if (project.obvaza_observebusinessclosuredays != null)
                        {
                            EnableBusinessClosure = project.obvaza_observebusinessclosuredays.Value;
                        }
                        else
                        {
                            EnableBusinessClosure = false;
                        }
                        
                        // Runs only after format, ProjectId and ProjectStartDate are stored, since
                        // BindData queries by ProjectId and formats and parses dates with format.
                        BindData();
                    }

                    // A stage value of 1 leaves the grid editable with the add and delete buttons.
                    // Any other value shows only the close button, hides the first grid column and
                    // disables the row inputs and the name and duration boxes. A project with no
                    // stage shows the panel and leaves the button panels unchanged.
                    if (project.obvaza_stage != null)
                    {
                        if (project.obvaza_stage.Value == 1)
                        {
                            pnDisplay.Visible = true;
                            pnlDepButtons.Visible = true;
                            pnlCloseButton.Visible = false;

                        }
                        else
                        {
                            pnDisplay.Visible = true;
                            pnlDepButtons.Visible = false;
                            pnlCloseButton.Visible = true;
                            gvTask.Columns[0].Visible = false;

                            // Runs after BindData, so the grid rows and their controls already
                            // exist. With no grid rows the loop body never runs, and the name and
                            // duration boxes keep their markup settings.
                            for (int i = 0; i < gvTask.Rows.Count; i++)
                            {
                                TextBox txtLag = (TextBox)gvTask.Rows[i].Cells[3].FindControl("txtLag");
                                DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                                DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");
                                renretroDateTime txtDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");

                                txtLag.Enabled = false;
                                ddlTask.Enabled = false;
                                ddlType.Enabled = false;
                                txtDate.Enabled = false;
                                txtDuration.ReadOnly = true;
                                txtName.ReadOnly = true;
                            }
                        }
                    }
                    else
                    {
                        pnDisplay.Visible = true;
                    }

                    // check deadline milestone
                    if (task.obvaza_deadlinemilestone != null && task.obvaza_deadlinemilestone.Value == true)
                    {
                        txtDuration.Text = "1";
                        txtDuration.Enabled = false;
                        gvTask.Columns[4].Visible = false;
                    }


                    // check payment milestone
                    if (task.obvaza_paymentmilestone != null && task.obvaza_paymentmilestone.Value == true)
                    {
                        txtDuration.Text = "1";
                        txtDuration.Enabled = false;
                        gvTask.Columns[4].Visible = false;

                    }

                    // check deliverables
                    if (task.obvaza_deliverables != null && task.obvaza_deliverables.Value != (int)deliverablemilestone.None)
                    {
                        txtDuration.Text = "1";
                        txtDuration.Enabled = false;
                        gvTask.Columns[4].Visible = false;
                    }

                }
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                // A SOAP fault from the CRM service carries its detail in Detail, which is logged
                // ahead of the full exception text; no message is shown to the user on load.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Loads every task and every dependency record of ProjectId into ProjectTaskList and
        /// TaskDependencyList, filling missing values with defaults: duration 1, milestone flags
        /// false, deliverable None, lag 0, type 0 and an empty dependentid. It appends without
        /// clearing, so calling it twice in one request would list every record twice.
        /// btnSave_Click calls it just before UpdateStartDays, and an error is logged and leaves
        /// the lists partly filled.
        /// </summary>
        private void RetrieveTasks()
        {
            try
            {
                #region Project Task List
                // Tasks link to their project through obvaza_taskprojectid, while the dependency
                // records below use obvaza_projectid.
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_taskprojectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectId };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;

                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.obvaza_q_projecttask.ToString();

                BusinessEntityCollection results = serviceWrapper.crmService.RetrieveMultiple(query);

                foreach (BusinessEntity be in results.BusinessEntities)
                {
                    obvaza_q_projecttask task = (obvaza_q_projecttask)be;

                    ProjectTask ptask = new ProjectTask();
                    // Ids are kept as strings, and every later match between tasks and dependency
                    // rows compares these strings.
                    ptask.taskid = task.obvaza_q_projecttaskid.Value.ToString();

                    if (task.obvaza_duration != null)
                    {
                        ptask.duration = task.obvaza_duration.Value;
                    }
                    else
                    {
                        ptask.duration = 1;
                    }

                    if (task.obvaza_deadlinemilestone != null)
                    {
                        ptask.deadlinemilestone = task.obvaza_deadlinemilestone.Value;
                    }
                    else
                    {
                        ptask.deadlinemilestone = false;
                    }

                    if (task.obvaza_paymentmilestone != null)
                    {
                        ptask.paymentmilestone = task.obvaza_paymentmilestone.Value;
                    }
                    else
                    {
                        ptask.paymentmilestone = false;
                    }

                    if (task.obvaza_deliverables != null)
                    {
                        ptask.deliverable = task.obvaza_deliverables.Value;
                    }
                    else
                    {
                        ptask.deliverable = (int)deliverablemilestone.None;
                    }

                    ProjectTaskList.Add(ptask);
                }
                #endregion

                #region Task Dependency List
                ConditionExpression conditionDependent = new ConditionExpression();
                conditionDependent.AttributeName = "obvaza_projectid";
                conditionDependent.Operator = ConditionOperator.Equal;
                conditionDependent.Values = new object[] { ProjectId };

                FilterExpression dependencyFilter = new FilterExpression();
                dependencyFilter.Conditions = new ConditionExpression[] { conditionDependent };
                dependencyFilter.FilterOperator = LogicalOperator.And;

                QueryExpression dependencyQuery = new QueryExpression();
                dependencyQuery.ColumnSet = new AllColumns();
                dependencyQuery.Criteria = dependencyFilter;
                dependencyQuery.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();

                BusinessEntityCollection dependencyResults = serviceWrapper.crmService.RetrieveMultiple(dependencyQuery);

                foreach (BusinessEntity be in dependencyResults.BusinessEntities)
                {
                    obvaza_q_projecttaskdependency dependency = (obvaza_q_projecttaskdependency)be;

                    // taskid is the task that owns the dependency record (obvaza_projecttaskid),
                    // and dependentid is the other task it names (obvaza_dependenttaskid). Rows
                    // that name no other task get an empty dependentid, which UpdateStartDays uses
                    // to tell the specific-date kinds apart from task links.
                    DependentTask ptask = new DependentTask();
                    ptask.taskid = dependency.obvaza_projecttaskid.Value.ToString();

                    if (dependency.obvaza_dependenttaskid != null)
                    {
                        ptask.dependentid = dependency.obvaza_dependenttaskid.Value.ToString();
                    }
                    else
                    {
                        ptask.dependentid = "";
                    }

                    ptask.projectdependencytaskid = dependency.obvaza_q_projecttaskdependencyid.Value.ToString();

                    // When the record has no date, taskdate stays at default(DateTime);
                    // UpdateStartDays reads it only for StartonSpecificDate and type 7 rows.
                    if (dependency.obvaza_taskdate != null)
                    {
                        ptask.taskdate = dependency.obvaza_taskdate.UserTime;
                    }

                    if (dependency.obvaza_lag != null)
                    {
                        ptask.lag = dependency.obvaza_lag.Value;
                    }
                    else
                    {
                        ptask.lag = 0;
                    }

                    if (dependency.obvaza_dependencytype != null)
                    {
                        ptask.type = dependency.obvaza_dependencytype.Value;
                    }
                    else
                    {
                        ptask.type = 0;
                    }

                    TaskDependencyList.Add(ptask);
                }
                #endregion
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        }

        private struct ClosureDays
        {
            public DateTime closeDate;
            public string name;
        }

        public struct MyStrcuture : IComparable
        {
            public string sName;

            public int CompareTo(object obj)
            {
                MyStrcuture m = (MyStrcuture)obj;
                return sName.CompareTo(m.sName);
            }
        }

        /// <summary>
        /// Updates the days from zero value for all the dependencies
        /// </summary>
        private void UpdateStartDays()
        {
            // Splits the project's tasks into roots, which name no other task, and dependent
            // tasks. It gives each root a start and end, calls GetTasks from each root in
            // start-date order to push offsets along the chains, and finally saves everything. It
            // reads ProjectTaskList and TaskDependencyList, so RetrieveTasks must already have run
            // in the same request.
            try
            {

                // Closures is loaded before any call to CalcDuration or CalcDayOfWeek, since both
                // receive it.
                if (EnableBusinessClosure)
                {
                    Closures = ProjectHelper.BusinessClosure(ProjectStartDate, serviceWrapper);
                }

                ArrayList list = new ArrayList();

                // get all the tasks which do not have a dependency
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    bool dependent = false;

                    ProjectTask ptask = (ProjectTask)ProjectTaskList[i];
                    TaskNoDependent taskdepend = new TaskNoDependent();
                    bool noDependent = true;

                    // Rows are checked in list order and the loop stops at the first row that
                    // decides. A task whose first matching row is a specific-date row is therefore
                    // treated as a root, even if a later row of that task names another task.
                    for (int j = 0; j < TaskDependencyList.Count; j++)
                    {
                        DependentTask task = (DependentTask)TaskDependencyList[j];

                        if (task.taskid == ptask.taskid)
                        {
                            if (task.dependentid != "")
                            {
                                dependent = true;
                                noDependent = false;
                                break;
                            }
                        }

                        if (task.taskid == ptask.taskid)
                        {
                            // The start is kept as the row's date formatted with format. The end
                            // date for such a task is not set here; it is set by the final loop of
                            // GetTasks, which computes ends for every task that owns a row.
                            if (task.type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate)
                            {
                                taskdepend.startdate = task.taskdate;
                                taskdepend.taskid = ptask.taskid;
                                taskdepend.projecttaskdependencyid = task.projectdependencytaskid;
                                taskdepend.dependenttype = (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoStart;
                                ptask.startdate = task.taskdate.ToString(format);

                                ProjectTaskList[i] = ptask;
                                noDependent = false;
                                break;
                            }

                            if (task.taskid == ptask.taskid)
                            {
                                // Type 7 is handled like StartonSpecificDate here; btnSave_Click
                                // stores its date as the project start plus the lag.
                                if (task.type == 7)
                                {
                                    taskdepend.startdate = task.taskdate;
                                    taskdepend.taskid = ptask.taskid;
                                    taskdepend.projecttaskdependencyid = task.projectdependencytaskid;
                                    taskdepend.dependenttype = 7;
                                    ptask.startdate = task.taskdate.ToString(format);
                                    ProjectTaskList[i] = ptask;
                                    noDependent = false;
                                    break;
                                }
                            }
                        }
                    }

                    // Reached for a task that has no rows, or whose rows neither name another task
                    // nor use a specific-date kind; such a task starts on the project start.
                    if (noDependent)
                    {
                        taskdepend.taskid = ptask.taskid;
                        taskdepend.startdate = ProjectStartDate;

                        ptask.startdate = ProjectStartDate.ToString(format);
                        int duration = ptask.duration;

                        DateTime st = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);

                        // The task's duration, the closures and the days per week go to
                        // ProjectHelper.CalcDuration, and its result is used as the number of
                        // calendar days the task spans. The end is the start plus that span minus
                        // one day, so the start counts as the first day: a span of 3 from day 0
                        // ends on day 2, and a span of 0 ends on the start day.
                        duration = ProjectHelper.CalcDuration(Closures, DaysInWeek, duration, st);

                        DateTime tempdate = new DateTime();

                        if (duration != 0)
                        {
                            tempdate = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);
                            tempdate = tempdate.AddDays(duration - 1);
                        }
                        else
                        {
                            tempdate = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);
                        }

                        ptask.enddate = tempdate.ToString(format);

                        ProjectTaskList[i] = ptask;

                    }
                    // Roots and specific-date tasks go into list; tasks that name another task are
                    // reached only through GetTasks.
                    if (!dependent)
                    {
                        list.Add(taskdepend);
                    }
                }

                // list.Sort uses TaskNoDependent.CompareTo, so chains are walked from the earliest
                // start. When two chains meet at one task, the later walk can only move that
                // task's start later, never earlier.
                list.Sort();

                for (int i = 0; i < list.Count; i++)
                {
                    TaskNoDependent tasknodep = (TaskNoDependent)list[i];

                    int value = 0;
                    // The starting offset is the number of whole days between the root's start and
                    // the project start. A root set to begin 10 days after the project start
                    // passes 10, every plain root passes 0, and TimeSpan.Days drops any part of a
                    // day.
                    TimeSpan ts = tasknodep.startdate.Subtract(ProjectStartDate);
                    value = ts.Days;
                    GetTasks(value, tasknodep.taskid);
                }

                // Runs once, after all roots have been walked, so the stored dates reflect every
                // chain.
                SaveUpdateAllDependency();
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Entry for one task that starts a chain. CompareTo orders entries by startdate, so
        /// list.Sort in UpdateStartDays walks the earliest chain first.
        /// </summary>
        private struct TaskNoDependent : IComparable
        {
            public string taskid;
            public string projecttaskdependencyid;
            public DateTime startdate;
            public int dependenttype;

            /// <summary>
            /// obj is cast without a type check, so the list must hold only TaskNoDependent values;
            /// as with DateTime.CompareTo, the earlier date sorts first.
            /// </summary>
            public int CompareTo(object obj)
            {
                TaskNoDependent m = (TaskNoDependent)obj;
                return this.startdate.CompareTo(m.startdate);
            }
        }

        /// <summary>
        /// Calculates the days from zero value for all the dependencies
        /// </summary>
        /// <param name="value"></param>
        /// <param name="taskId"></param>
        private void GetTasks(int value, string taskId)
        {
            // Works in three passes. First, for every row that names taskId, it computes the
            // owner's offset from taskId's offset and recurses into the owner. Second, it turns
            // every row's offset into a start date, letting a task only move later. Third, it
            // recomputes the end date of every task that owns a row. The second and third passes
            // run over all rows at each level of recursion, so the dates follow the offsets found
            // so far.
            try
            {
                int tempvalue = 0;

                // find dependent tasks
                for (int i = 0; i < TaskDependencyList.Count; i++)
                {
                    DependentTask task = (DependentTask)TaskDependencyList[i];
                    ProjectTask ptask = new ProjectTask();
                    ptask.daysfromstart = 0;


                    // if task dependent on another task 
                    // then get the task
                    if (task.dependentid == taskId)
                    {
                        // duration becomes the predecessor's duration, which FinishtoStart and
                        // FinishtoFinish need; if taskId is not in ProjectTaskList, it stays 0.
                        int duration = 0;

                        // find the duration for the task which
                        // has dependency (because the duration will 
                        // be used when finish to start is the type.
                        for (int k = 0; k < ProjectTaskList.Count; k++)
                        {
                            ptask = (ProjectTask)ProjectTaskList[k];
                            if (ptask.taskid == taskId)
                            {
                                duration = ptask.duration;
                                break;
                            }
                        }

                        // The predecessor's offset is the largest days-from-start of any row it
                        // owns, or the passed value if that is larger. A predecessor reached with
                        // 0 but owning rows at 5 and 8 is treated as starting on day 8. Because
                        // value is the parameter itself, a raised value also carries over to later
                        // rows of the outer loop.
                        for (int k = 0; k < TaskDependencyList.Count; k++)
                        {
                            DependentTask temptask = (DependentTask)TaskDependencyList[k];

                            if (temptask.taskid == taskId)
                            {
                                if (value < temptask.daysfromstart)
                                {
                                    value = temptask.daysfromstart;
                                }     
                            }
                        }

                        // The new offset is stored in the row, not the task. A task with several
                        // predecessors holds one offset per row, and the start-date pass below
                        // keeps the latest of them.
                        tempvalue = TaskType(task.type, taskId, value, duration, task.lag, task.taskid);
                        task.daysfromstart = tempvalue;

                        // DependentTask is a struct, so the changed copy must be stored back at
                        // its index or the offset is lost.
                        TaskDependencyList[i] = task;

                        // get tasks dependent on this task, unless this task is already on the
                        // chain being followed, where the dependencies close a cycle
                        if (!TaskChain.Contains(task.taskid))
                        {
                            TaskChain.Add(task.taskid);
                            GetTasks(tempvalue, task.taskid);
                            TaskChain.Remove(task.taskid);
                        }
                    }
                }

                // assign the start value from zero
                for (int i = 0; i < TaskDependencyList.Count; i++)
                {
                    DependentTask task = (DependentTask)TaskDependencyList[i];

                    string taskdate = "";

                    for (int j = 0; j < ProjectTaskList.Count; j++)
                    {
                        ProjectTask ptask = (ProjectTask)ProjectTaskList[j];
                        // if dependent then give new date else if the new date
                        // is greater then the dependent tasks date will not be changed
                        // because for more then one tasks future dependencies, it will be 
                        // confused

                        if (ptask.taskid == task.taskid)
                        {
                            taskdate = ProjectStartDate.AddDays(task.daysfromstart).ToString(format);

                            // The two starts are compared as parsed dates, because text in format
                            // need not sort in date order.
                            if (ptask.startdate != "" && ptask.startdate != null)
                            {
                                DateTime taskdatet = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);
                                DateTime updated = DateTime.ParseExact(taskdate, format, CultureInfo.InvariantCulture);

                                int result = taskdatet.CompareTo(updated);

                                // A result of 0 or more means the stored start is the same or
                                // later, so it stays.
                                if (result >= 0)
                                {
                                    // do nothing
                                }
                                else
                                {
                                    ptask.startdate = taskdate;
                                    ProjectTaskList[j] = ptask;
                                }

                            }
                            else
                            {
                                ptask.startdate = taskdate;
                                ProjectTaskList[j] = ptask;
                            }
                        }
                    }
                }

                // End dates are recomputed from the current starts for every task that owns a row.
                // A task owning several rows is recomputed once per row with the same result, and
                // a task with no rows keeps the end set in UpdateStartDays.
                for (int i = 0; i < TaskDependencyList.Count; i++)
                {
                    DependentTask task = (DependentTask)TaskDependencyList[i];
                    for (int j = 0; j < ProjectTaskList.Count; j++)
                    {
                        ProjectTask ptask = (ProjectTask)ProjectTaskList[j];
                        if (ptask.taskid == task.taskid)
                        {
                            int duration = ptask.duration;

                            DateTime st = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);

                            duration = ProjectHelper.CalcDuration(Closures, DaysInWeek, duration, st);

                            DateTime tempdate = new DateTime();

                            // The same rule as in UpdateStartDays applies: the end is the start
                            // plus the span minus one day, or the start itself for a span of 0.
                            if (duration != 0)
                            {
                                tempdate = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);
                                tempdate = tempdate.AddDays(duration - 1);
                            }
                            else
                            {
                                tempdate = DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture);
                            }

                            ptask.enddate = tempdate.ToString(format);

                            ProjectTaskList[j] = ptask;

                            break;
                        }
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        
        }

        /// <summary>
        /// One dependency record of the project as RetrieveTasks loaded it. daysfromstart starts at
        /// 0, is filled in by GetTasks, and is then saved to obvaza_daysfromzero.
        /// </summary>
        private struct DependentTask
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
        /// One project task, with its dates held as text in format. startdate and enddate stay null
        /// until UpdateStartDays or GetTasks sets them, and every comparison parses them back
        /// first.
        /// </summary>
        private struct ProjectTask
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
        /// Calculates a start days value from dependency type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="taskId"></param>
        /// <param name="lastvalue"></param>
        /// <param name="duration"></param>
        /// <param name="lag"></param>
        /// <param name="currenttaskid"></param>
        /// <returns>Returns the days from zero value</returns>
        private int TaskType(int type, string taskId, int lastvalue, int duration, int lag, string currenttaskid)
        {
            // Turns one dependency into the owner's offset. lastvalue is the predecessor's offset
            // and a raw gap is chosen by kind; ProjectHelper.CalcDayOfWeek adjusts that gap
            // counting from the predecessor's start date, and the adjusted gap is added to
            // lastvalue.
            int value = 0;

            // start is the predecessor's start date, the point from which CalcDayOfWeek counts the
            // gap.
            DateTime start = ProjectStartDate.AddDays(lastvalue);

            // Finish to start: the owner starts after the predecessor's duration plus the lag. A
            // predecessor at day 4 with duration 3 and lag 1 gives a gap of 4, so before any
            // calendar adjustment the owner starts on day 8.
            if (type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoStart)
            {
                value += (lag + duration);
            }
            else if (type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StarttoStart)
            {
                // Start to start: only the lag separates the two starts, so a lag of 0 makes them
                // start on the same day.
                value += lag;
            }
            else if(type == (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoFinish)
            {
                // Finish to finish: the gap is the predecessor's duration plus the lag minus the
                // owner's own duration, so with lag 0 both end together. A 5-day predecessor and a
                // 2-day owner give a gap of 3, covering days 0 to 4 and 3 to 4; an owner longer
                // than its predecessor gets a negative gap and starts first.
                int current = 0;
                // The loop scans every task without stopping, so current ends up as the duration
                // of the owner named by currenttaskid, or 0 if that task is not in the list.
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask ptask = (ProjectTask)ProjectTaskList[i];

                    if (currenttaskid == ptask.taskid)
                    {
                        current = ptask.duration;
                    }
                }
                value = (duration + lag) - current;
            }
            else
            { 
            }

            // Any other kind leaves the raw gap at 0, so the owner lands wherever CalcDayOfWeek
            // puts a zero gap from the predecessor's start. It is the adjusted gap, not the raw
            // one, that is added to lastvalue.
            value  = ProjectHelper.CalcDayOfWeek(Closures,
                                                 DaysInWeek,
                                                 value, start);

            // The result is counted from ProjectStartDate, like lastvalue, so GetTasks can store
            // it directly as the owner's daysfromstart.
            lastvalue += value;


            return lastvalue;
        }

        /// <summary>
        /// Save the dependency whenever a new dependency is added 
        /// or a new task is added. This function saves all the dependencies
        /// and updates the tasks to show the dependency properly.
        /// </summary>
        private void SaveUpdateAllDependency()
        {
            // Writes the results back in three steps: each dependency record gets its
            // days-from-zero offset, each task gets its start and end dates, and the current task
            // gets the number of its rows that name another task. Each update is a separate
            // service call with no rollback, so if an exception is logged, the records before it
            // are updated and those after it are not.
            try
            {
                int numberOfDependent = 0;

                for (int i = 0; i < TaskDependencyList.Count; i++)
                {
                    DependentTask task = (DependentTask)TaskDependencyList[i];

                    // The record is fetched by its id and its key is copied into a new entity, so
                    // the update sends only the days-from-zero field and leaves the record's other
                    // fields as stored.
                    obvaza_q_projecttaskdependency temptask = (obvaza_q_projecttaskdependency)serviceWrapper.crmService.Retrieve(
                        EntityName.obvaza_q_projecttaskdependency.ToString(),
                        new Guid(task.projectdependencytaskid),
                        new AllColumns());

                    obvaza_q_projecttaskdependency ptask = new obvaza_q_projecttaskdependency();
                    ptask.obvaza_q_projecttaskdependencyid = temptask.obvaza_q_projecttaskdependencyid;
                    ptask.obvaza_daysfromzero = new CrmNumber(task.daysfromstart);
                    serviceWrapper.crmService.Update(ptask);

                    // The count covers only the current task's rows and leaves out the two
                    // specific-date kinds; a task with one finish-to-start row and one
                    // start-to-start row stores 2.
                    if (task.taskid == ProjectTaskId.ToString())
                    {
                        if (task.type != (int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate
                            && task.type != 7)
                        {
                            numberOfDependent++;
                        }
                    }
                }

                // Every task of the project is written, including tasks whose dates did not
                // change.
                for (int i = 0; i < ProjectTaskList.Count; i++)
                {
                    ProjectTask ptask = (ProjectTask)ProjectTaskList[i];

                    obvaza_q_projecttask temptask = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(
                        EntityName.obvaza_q_projecttask.ToString(),
                        new Guid(ptask.taskid),
                        new AllColumns());

                    obvaza_q_projecttask taskUpdate = new obvaza_q_projecttask();
                    taskUpdate.obvaza_q_projecttaskid = temptask.obvaza_q_projecttaskid;
                    // ParseExact with format reads back the text written by UpdateStartDays or
                    // GetTasks. A task whose start or end was never set makes it throw; the catch
                    // logs this, and the remaining updates are not sent.
                    taskUpdate.obvaza_taskstartdate = new CrmDateTime(DateTime.ParseExact(ptask.startdate, format, CultureInfo.InvariantCulture));
                    taskUpdate.obvaza_taskenddate = new CrmDateTime(DateTime.ParseExact(ptask.enddate, format, CultureInfo.InvariantCulture));

                    serviceWrapper.crmService.Update(taskUpdate);
                }

                // Built with only the key and the count, so this update changes no other field of
                // the current task.
                obvaza_q_projecttask currentTask = new obvaza_q_projecttask();
                currentTask.obvaza_q_projecttaskid = new Key(ProjectTaskId);
                currentTask.obvaza_numberofdepedencies = new CrmNumber(numberOfDependent);
                serviceWrapper.crmService.Update(currentTask);
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        
        }

        /// <summary>
        /// Gets the task based on the current project. Sets the values in the
        /// rows of the grid for the dependency of the current task.
        /// </summary>
        private void BindData()
        {
            // Loads the current task's dependency records oldest first, all tasks of the project
            // and the dependency-type options, then binds one grid row per record and fills each
            // row's dropdowns and date. The bound table is also stored in ViewState, where
            // AddNewRowToGrid, DeleteRow and btnSave_Click read it on later postbacks.
            try
            {
                #region Project Id
                // Both conditions are joined with And, so the only records shown are those that
                // belong to this project and are owned by ProjectTaskId.
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectId };

                ConditionExpression taskIdCondition = new ConditionExpression();
                taskIdCondition.AttributeName = "obvaza_projecttaskid";
                taskIdCondition.Operator = ConditionOperator.Equal;
                taskIdCondition.Values = new object[] { ProjectTaskId };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition, taskIdCondition };
                filter.FilterOperator = LogicalOperator.And;

                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();

                // Ordering by createdon keeps the grid rows in the order the records were created,
                // so the rows appear in the same order on each visit.
                OrderExpression order = new OrderExpression();
                order.AttributeName = "createdon";
                order.OrderType = OrderType.Ascending;
                query.Orders = new OrderExpression[] { order };

                BusinessEntityCollection results = serviceWrapper.crmService.RetrieveMultiple(query);
                #endregion

                // These five text columns are the row layout of the grid table; AddNewRowToGrid
                // and DeleteRow build tables with the same columns.
                DataTable dtable = new DataTable();
                dtable.Columns.Add(new System.Data.DataColumn("TaskId", typeof(String)));
                dtable.Columns.Add(new System.Data.DataColumn("TypeId", typeof(String)));
                dtable.Columns.Add(new System.Data.DataColumn("Lag", typeof(String)));
                dtable.Columns.Add(new System.Data.DataColumn("Date", typeof(String)));
                dtable.Columns.Add(new System.Data.DataColumn("Id", typeof(String)));

                #region Project Task Id
                ConditionExpression taskcondition = new ConditionExpression();
                taskcondition.AttributeName = "obvaza_taskprojectid";
                taskcondition.Operator = ConditionOperator.Equal;
                taskcondition.Values = new object[] { ProjectId };

                FilterExpression taskfilter = new FilterExpression();
                taskfilter.Conditions = new ConditionExpression[] { taskcondition };
                taskfilter.FilterOperator = LogicalOperator.And;

                QueryExpression taskquery = new QueryExpression();
                taskquery.ColumnSet = new AllColumns();
                taskquery.Criteria = taskfilter;
                taskquery.EntityName = EntityName.obvaza_q_projecttask.ToString();

                // Passed to TaskDependent for each row, so the project's tasks are queried once
                // per bind rather than once per row.
                BusinessEntityCollection resultstask = serviceWrapper.crmService.RetrieveMultiple(taskquery);
                #endregion

                #region Type
                // RetrieveAsIfPublished asks the metadata service for the attribute as it would be
                // after publishing, so unpublished changes to the option list also reach the
                // dropdown.
                RetrieveAttributeRequest retrieveAttributeRequest = new RetrieveAttributeRequest();
                retrieveAttributeRequest.EntityLogicalName = EntityName.obvaza_q_projecttaskdependency.ToString();
                retrieveAttributeRequest.LogicalName = "obvaza_dependencytype";
                retrieveAttributeRequest.RetrieveAsIfPublished = true;

                // Execute the request.
                RetrieveAttributeResponse retrieveAttributeResponse = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(retrieveAttributeRequest);

                // Access the retrieved attribute.
                PicklistAttributeMetadata retrievedPicklistAttributeMetadata = (PicklistAttributeMetadata)retrieveAttributeResponse.AttributeMetadata;

                // Replaced on each bind, so the dropdowns built below use exactly the options just
                // fetched.
                TypeList = new ArrayList();
                foreach (BRIVELIX.WebServiceWrapper.MetadataSdk.Option op in retrievedPicklistAttributeMetadata.Options)
                {
                    TypeList.Add(op);
                }
                #endregion

                if (results.BusinessEntities.Length > 0)
                {
                    foreach (BusinessEntity be in results.BusinessEntities)
                    {
                        obvaza_q_projecttaskdependency task = (obvaza_q_projecttaskdependency)be;

                        System.Data.DataRow drow = dtable.NewRow();

                        // TaskId holds the predecessor the record names, which ddlTask selects
                        // below; a record without one gets an empty value, matching the blank
                        // first item of the dropdown.
                        if (task.obvaza_dependenttaskid != null)
                        {
                            drow["TaskId"] = task.obvaza_dependenttaskid.Value.ToString();
                        }
                        else
                        {
                            drow["TaskId"] = "";
                        }


                        int lag = 0;
                        if (task.obvaza_lag != null)
                        {
                            lag = task.obvaza_lag.Value;
                            drow["Lag"] = task.obvaza_lag.Value;
                        }
                        else
                        {
                            drow["Lag"] = 0;
                        }


                        if (task.obvaza_dependencytype != null)
                        {
                            drow["TypeId"] = task.obvaza_dependencytype.Value;
                        }
                        else
                        {
                            drow["TypeId"] = "";
                        }


                        // Saving stores the picked date plus the lag, so the lag is subtracted
                        // here to show the date as it was picked. A day D picked with lag 2 is
                        // stored as D+2 and shown again as D; a record with no date shows today.
                        if (task.obvaza_taskdate != null)
                        {
                            DateTime dt = task.obvaza_taskdate.UserTime;

                            dt = dt.AddDays(-lag);

                            drow["Date"] = dt.ToString(format);
                        }
                        else
                        {
                            drow["Date"] = DateTime.Now.ToString(format);
                        }
                      
                        // The record id marks the row as saved; rows added later through
                        // AddNewRowToGrid have an empty Id, and btnSave_Click creates new records
                        // for those.
                        drow["Id"] = task.obvaza_q_projecttaskdependencyid.Value.ToString();
                        dtable.Rows.Add(drow);
                    }

                    gvTask.DataSource = dtable;
                    gvTask.DataBind();

                    // Kept in ViewState because the add and delete handlers rebuild the grid from
                    // this table, and the save walks its rows.
                    ViewState["TaskDependencyTable"] = dtable;

                    for (int i = 0; i < gvTask.Rows.Count; i++)
                    {
                        Label lblTaskId = (Label)gvTask.Rows[i].FindControl("lblTaskId");
                        Label lblTypeId = (Label)gvTask.Rows[i].FindControl("lblTypeId");
                        Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                        renretroDateTime dtDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");
                        dtDate.DateFormat = format;
                        // The Date text was just written with format, so ParseExact with the same
                        // format and the invariant culture reads it back.
                        dtDate.SelectedDateTime = DateTime.ParseExact(lblDate.Text, format, CultureInfo.InvariantCulture);

                        #region Dropdown manipulation
                        DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                        // The blank item comes first, so a row with no predecessor selects it.
                        ddlTask.Items.Add(new ListItem("", ""));

                        // Besides adding the tasks this task may depend on, TaskDependent replaces
                        // TaskList, so after the loop TaskList holds the list built for the last
                        // row.
                        TaskDependent(ddlTask, resultstask);
                        for (int j = 0; j < ddlTask.Items.Count; j++)
                        {
                            string item = ddlTask.Items[j].Value.ToString();
                            if (item == lblTaskId.Text)
                            {
                                ddlTask.Items[j].Selected = true;
                            }
                        }

                        DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");
                        ddlType.Items.Add(new ListItem("", ""));
                        for (int k = 0; k < TypeList.Count; k++)
                        {
                            BRIVELIX.WebServiceWrapper.MetadataSdk.Option op = (BRIVELIX.WebServiceWrapper.MetadataSdk.Option)TypeList[k];
                            // Each option shows its first localized label and carries its integer
                            // value as text, the same text stored in TypeId, so the loop below
                            // selects the record's saved type.
                            ListItem item = new ListItem(op.Label.LocLabels[0].Label, op.Value.Value.ToString());
                            ddlType.Items.Add(item);
                        }
                        for (int j = 0; j < ddlType.Items.Count; j++)
                        {
                            if (ddlType.Items[j].Value == lblTypeId.Text)
                            {
                                ddlType.Items[j].Selected = true;
                                break;
                            }
                        }

                        #endregion
                    }
                }
                else
                {
                    // With no records the grid gets an empty table. Storing that table in
                    // ViewState lets AddNewRowToGrid take its zero-row branch and start a fresh
                    // first row.
                    gvTask.DataSource = dtable;
                    gvTask.DataBind();

                    ViewState["TaskDependencyTable"] = dtable;

                    for (int i = 0; i < gvTask.Rows.Count; i++)
                    {
                        Label lblTaskId = (Label)gvTask.Rows[i].FindControl("lblTaskId");
                        Label lblTypeId = (Label)gvTask.Rows[i].FindControl("lblTypeId");
                        Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                        renretroDateTime dtDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");
                        dtDate.DateFormat = format;

                        if (lblDate.Text != "")
                        {
                            dtDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                        }
                        else
                        {
                            dtDate.SelectedDateTime = System.DateTime.Now;
                        }

                        #region Dropdown manipulation
                        DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                        ddlTask.Items.Add(new ListItem("", ""));

                        TaskDependent(ddlTask, resultstask);
                        for (int j = 0; j < ddlTask.Items.Count; j++)
                        {
                            string item = ddlTask.Items[j].Value.ToString();
                            if (item == lblTaskId.Text)
                            {
                                ddlTask.Items[j].Selected = true;
                            }
                        }

                        DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");
                        ddlType.Items.Add(new ListItem("", ""));
                        for (int k = 0; k < TypeList.Count; k++)
                        {
                            BRIVELIX.WebServiceWrapper.MetadataSdk.Option op = (BRIVELIX.WebServiceWrapper.MetadataSdk.Option)TypeList[k];
                            ListItem item = new ListItem(op.Label.LocLabels[0].Label, op.Value.Value.ToString());
                            ddlType.Items.Add(item);
                        }
                        for (int j = 0; j < ddlType.Items.Count; j++)
                        {
                            if (ddlType.Items[j].Value == lblTypeId.Text)
                            {
                                ddlType.Items[j].Selected = true;
                                break;
                            }
                        }

                        #endregion
                    }
                }

            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        
        }

        /// <summary>
        /// Saves all the tasks in the grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Validates every grid row. Only if all rows pass does it delete the records queued in
            // DeleteLink, update or create a record per row, save the task's duration, recalculate
            // the project schedule and close the window. An exception during saving is logged and
            // reported with an alert, and the window stays open.
            try
            {
                bool proceed = true;

                bool startonspecdate = false;

                int totalNonNull = 0;

                    #region Validation
                    // An empty grid stops the save, so removing every row and saving deletes
                    // nothing.
                    if (gvTask.Rows.Count == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                          "key1", "alert('Add dependencies to the task before saving.');", true);
                        proceed = false; ;
                    }

                    // Rows are checked in order, stopping at the first failure. Each row needs a
                    // type; a row naming a task cannot use the specific-date kinds; a row without
                    // a task cannot use finish-to-start, start-to-start or finish-to-finish; a
                    // specific date cannot fall before the project start; a specific-date row must
                    // be the only row; and start-to-finish and end-on-specific-date are refused.
                    // Every alert uses the key key1.
                    for (int i = 0; i < gvTask.Rows.Count; i++)
                    {
                        DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                        DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");

                        if (ddlType.SelectedValue == "")
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('Select dependency type for task');", true);
                            proceed = false;
                            break;
                        }

                        if (ddlTask.SelectedValue != "" && ddlType.SelectedValue == "")
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('Select dependency type for task');", true);
                            proceed = false;
                            break;
                        }

                        if (ddlTask.SelectedValue != "")
                        {
                            // Type 7 is treated like StartonSpecificDate in every check here, so
                            // neither kind can be combined with a predecessor.
                            if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate).ToString() 
                                || ddlType.SelectedValue == "7")
                            {
                                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('Task dependency cannot be of type start on specific date');", true);
                                proceed = false;
                                break;
                            }
                        }

                        if (ddlTask.SelectedValue == "")
                        {
                            if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoStart).ToString()
                                 ||ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StarttoStart).ToString()
                                 || ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.FinishtoFinish).ToString())
                            {
                                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('Select a dependent task');", true);
                                proceed = false;
                                break;
                            }
                        }

                        // Once any row of these kinds is seen, startonspecdate stays true, and the
                        // check below fails as soon as a second row is counted. With a
                        // finish-to-start row followed by a specific-date row, or the reverse, the
                        // failure comes on the second row.
                        if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate).ToString()
                            || ddlType.SelectedValue == "7")
                        {
                            startonspecdate = true;

                            renretroDateTime qtime = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");
                            // The picked date and time are compared with ProjectStartDate at
                            // midnight, so any time on the project's first day passes.
                            if (qtime.SelectedDateTime.CompareTo(ProjectStartDate) < 0)
                            {
                                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('Scheduled task date less then project start date');", true);
                                proceed = false;
                                break;
                            }
                        }

                        // Every row that reaches this point has a type, so each of them is counted
                        // here.
                        if ((ddlType.SelectedValue != "" || ddlTask.SelectedValue != ""))
                        {
                            totalNonNull++;
                        }

                        if (totalNonNull > 1)
                        {
                            if (startonspecdate)
                            {
                                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('Task dependency can have only one type if type is start on specific date');", true);
                                proceed = false;
                                break;
                            }
                        }

                        // Start to finish and end on specific date are refused with their own
                        // alerts, so no record of either kind is written from this page.
                        if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StarttoFinish).ToString())
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('This start to finish isnt implemented yet');", true);
                            proceed = false;
                            break;
                        }

                        if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.EndonSpecificDate).ToString())
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                                  "key1", "alert('End on specific date isnt implemented yet');", true);
                            proceed = false;
                            break;
                        }
                    }

                    #endregion

                    // The queued deletions run first, before any update or create, and they are
                    // not undone if a later step fails.
                    if (proceed)
                    {
                        #region Save

                        // delete the rows which are to be deleted

                        for (int l = 0; l < DeleteLink.Count; l++)
                        {
                            string delId = DeleteLink[l].ToString();
                            serviceWrapper.crmService.Delete(EntityName.obvaza_q_projecttaskdependency.ToString()
                                , new Guid(delId));
                        }

                        int j = 0;

                        // Grid row j is read for table row i-1, so the grid must hold as many rows
                        // as the ViewState table; the add and delete handlers keep the two in step
                        // by rebinding the grid from the table.
                        if (this.ViewState["TaskDependencyTable"] != null)
                        {
                            #region Update or Create
                            DataTable dataTable = (DataTable)this.ViewState["TaskDependencyTable"];
                            

                            int numberofDependent = 0;

                            if (dataTable.Rows.Count > 0)
                            {
                                for (int i = 1; i <= dataTable.Rows.Count; i++)
                                {


                                    TextBox lag = (TextBox)gvTask.Rows[j].FindControl("txtLag");
                                    Label lblTaskId = (Label)gvTask.Rows[j].FindControl("lblTaskId");
                                    Label lblTypeId = (Label)gvTask.Rows[j].FindControl("lblTypeId");
                                    Label lblId = (Label)gvTask.Rows[j].FindControl("lblId");
                                    Label lblDate = (Label)gvTask.Rows[j].FindControl("lblDate");
                                    DropDownList ddlTask = (DropDownList)gvTask.Rows[j].FindControl("ddlTask");
                                    DropDownList ddlType = (DropDownList)gvTask.Rows[j].FindControl("ddlType");
                                    renretroDateTime renretroDate = (renretroDateTime)gvTask.Rows[j].FindControl("renretroDate");

                                    // The dropdown choices are copied into the labels, and the
                                    // rest of the loop reads the predecessor from lblTaskId and
                                    // the type from ddlType.
                                    lblTaskId.Text = ddlTask.SelectedValue;

                                    lblTypeId.Text = ddlType.SelectedValue;

                                    lblDate.Text = renretroDate.SelectedDateTime.ToString();

                                    ColumnSet cl = new ColumnSet();
                                    cl.Attributes = new string[] { "obvaza_duration" };
                                    if (lblTaskId.Text != "") // if dependent
                                    {
                                        obvaza_q_projecttask tdLag = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(
                                            EntityName.obvaza_q_projecttask.ToString(),
                                            new Guid(lblTaskId.Text),
                                            cl);

                                        if (tdLag.obvaza_duration != null)
                                        {
                                            numberofDependent += tdLag.obvaza_duration.Value;
                                        }
                                        else
                                        {
                                            numberofDependent = 0;
                                        }

                                        if (lag.Text != "")
                                        {
                                            numberofDependent += Convert.ToInt32(lag.Text);
                                        }

                                    }


                                    if (ddlType.SelectedValue != "")
                                    {
                                        // A row with a record Id updates that record; a row
                                        // without one creates a new record owned by ProjectTaskId
                                        // in ProjectId.
                                        if (lblId.Text != "")
                                        {
                                            #region Update

                                            // The record is fetched only for its key; the update
                                            // sends just the fields set below.
                                            obvaza_q_projecttaskdependency temptask = (obvaza_q_projecttaskdependency)serviceWrapper.crmService.Retrieve(
                                                EntityName.obvaza_q_projecttaskdependency.ToString(),
                                                new Guid(lblId.Text),
                                                new AllColumns());

                                            obvaza_q_projecttaskdependency tdependency = new obvaza_q_projecttaskdependency();
                                            tdependency.obvaza_q_projecttaskdependencyid = temptask.obvaza_q_projecttaskdependencyid;

                                            #region Dependent Task
                                            if (lblTaskId.Text != "")
                                            {
                                                tdependency.obvaza_dependenttaskid = new Lookup();
                                                tdependency.obvaza_dependenttaskid.Value = new Guid(lblTaskId.Text);
                                            }
                                            else
                                            {

                                                // IsNull together with IsNullSpecified clears the
                                                // predecessor lookup on the stored record, which
                                                // happens when the row's task was set back to the
                                                // blank item.
                                                tdependency.obvaza_dependenttaskid = new Lookup();
                                                tdependency.obvaza_dependenttaskid.IsNull = true;
                                                tdependency.obvaza_dependenttaskid.IsNullSpecified = true;
                                            }
                                            #endregion

                                            #region Dependency Type
                                            tdependency.obvaza_dependencytype = new Picklist();
                                            tdependency.obvaza_dependencytype.Value = Convert.ToInt32(ddlType.SelectedValue);
                                            #endregion

                                            #region Specific Date
                                            // The stored date is the picked date plus the lag,
                                            // which BindData subtracts again for display; a day D
                                            // picked with lag 3 is stored as D+3.
                                            if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate).ToString())
                                            {
                                                tdependency.obvaza_lag = new CrmNumber();


                                                int lagDays = (lag.Text != "") ? Convert.ToInt32(lag.Text) : 0;
                                                if (lag.Text != "")
                                                {
                                                    tdependency.obvaza_lag.Value = lagDays;
                                                }
                                                else
                                                {
                                                    tdependency.obvaza_lag.Value = 0;
                                                }
                                                DateTime newdate = renretroDate.SelectedDateTime.AddDays(lagDays);
                                                tdependency.obvaza_taskdate = new CrmDateTime(newdate);
                                            }
                                            #endregion

                                            #region Start from Project Start
                                            else if (ddlType.SelectedValue == "7")
                                            {
                                                tdependency.obvaza_lag = new CrmNumber();


                                                int lagDays = (lag.Text != "") ? Convert.ToInt32(lag.Text) : 0;
                                                if (lag.Text != "")
                                                {
                                                    tdependency.obvaza_lag.Value = lagDays;
                                                }
                                                else
                                                {
                                                    tdependency.obvaza_lag.Value = 0;
                                                }
                                                DateTime newdate = this.ProjectStartDate.AddDays(lagDays);
                                                tdependency.obvaza_taskdate = new CrmDateTime(newdate);
                                            }
                                            #endregion

                                            #region Other Dependency
                                            else
                                            {
                                                // Other kinds store only the lag, and an existing
                                                // record keeps whatever date it has. Lag text that
                                                // is not a whole number makes Convert.ToInt32 throw,
                                                // which the catch reports with the save alert.
                                                if (lag.Text != "")
                                                {
                                                    tdependency.obvaza_lag = new CrmNumber();
                                                    tdependency.obvaza_lag.Value = Convert.ToInt32(lag.Text);
                                                }
                                                else
                                                {
                                                    tdependency.obvaza_lag = new CrmNumber();
                                                    tdependency.obvaza_lag.Value = 0;
                                                }
                                            }
                                            #endregion

                                            // Update sends only the fields set above, so fields
                                            // not touched in this path keep their stored values.
                                            serviceWrapper.crmService.Update(tdependency);
                                            #endregion
                                        }
                                        else
                                        {
                                            #region Create

                                            obvaza_q_projecttaskdependency tdependency = new obvaza_q_projecttaskdependency();

                                            #region Dependent Task
                                            tdependency.obvaza_dependenttaskid = new Lookup();
                                            if (lblTaskId.Text != "")
                                            {
                                                tdependency.obvaza_dependenttaskid.Value = new Guid(lblTaskId.Text);
                                            }
                                            else
                                            {

                                                tdependency.obvaza_dependenttaskid = new Lookup();
                                                tdependency.obvaza_dependenttaskid.IsNull = true;
                                                tdependency.obvaza_dependenttaskid.IsNullSpecified = true;
                                            }
                                            #endregion

                                            #region Name
                                            // The name joins the task name and the text of the
                                            // selected predecessor; for a row with no predecessor
                                            // the blank item is selected, so the name ends in
                                            // "depends on ".
                                            tdependency.obvaza_name = txtName.Text + " depends on " + ddlTask.SelectedItem.Text;
                                            #endregion

                                            #region Project, Task
                                            tdependency.obvaza_projectid = new Lookup();
                                            tdependency.obvaza_projectid.Value = ProjectId;
                                            tdependency.obvaza_projecttaskid = new Lookup();
                                            tdependency.obvaza_projecttaskid.Value = ProjectTaskId;
                                            #endregion

                                            #region Dependency type
                                            tdependency.obvaza_dependencytype = new Picklist();
                                            tdependency.obvaza_dependencytype.Value = Convert.ToInt32(ddlType.SelectedValue);
                                            #endregion

                                            #region Specific Date
                                            // For StartonSpecificDate, the date is first set to
                                            // the picked date and then overwritten with the picked
                                            // date plus the lag, the same result as in the update
                                            // path.
                                            tdependency.obvaza_lag = new CrmNumber();
                                            if (ddlType.SelectedValue == ((int)obvaza_q_projecttaskdependency_obvaza_dependencytype.StartonSpecificDate).ToString())
                                            {
                                                tdependency.obvaza_taskdate = new CrmDateTime(renretroDate.SelectedDateTime);

                                                int lagDays = (lag.Text != "") ? Convert.ToInt32(lag.Text) : 0;
                                                if (lag.Text != "")
                                                {
                                                    tdependency.obvaza_lag.Value = lagDays;
                                                }
                                                else
                                                {
                                                    tdependency.obvaza_lag.Value = 0;
                                                }

                                                DateTime newdate = renretroDate.SelectedDateTime.AddDays(lagDays);
                                                tdependency.obvaza_taskdate = new CrmDateTime(newdate);
                                            }
                                            #endregion

                                            #region Start from Project Start
                                            else if (ddlType.SelectedValue == "7")
                                            {
                                                tdependency.obvaza_lag = new CrmNumber();

                                                int lagDays = (lag.Text != "") ? Convert.ToInt32(lag.Text) : 0;
                                                if (lag.Text != "")
                                                {
                                                    tdependency.obvaza_lag.Value = lagDays;
                                                }
                                                else
                                                {
                                                    tdependency.obvaza_lag.Value = 0;
                                                }

                                                DateTime newdate = this.ProjectStartDate.AddDays(lagDays);
                                                tdependency.obvaza_taskdate = new CrmDateTime(newdate);
                                            }
                                            #endregion

                                            #region Other Dependency
                                            else
                                            {
                                                if (lag.Text != "")
                                                {
                                                    tdependency.obvaza_lag.Value = Convert.ToInt32(lag.Text);
                                                }
                                                else
                                                {
                                                    tdependency.obvaza_lag.Value = 0;
                                                }
                                            }
                                            #endregion

                                            serviceWrapper.crmService.Create(tdependency);

                                            #endregion
                                        }
                                    }

                                    j = j + 1;
                                }

                                // An empty duration box leaves the stored duration unchanged; text
                                // that int.Parse cannot read throws, and the catch shows the save
                                // error alert.
                                int intDuration = 0;
                                if (txtDuration.Text != "")
                                {
                                    intDuration = int.Parse(txtDuration.Text);

                                    obvaza_q_projecttask qTask = new obvaza_q_projecttask();
                                    qTask.obvaza_q_projecttaskid = new Key();
                                    qTask.obvaza_q_projecttaskid.Value = ProjectTaskId;
                                    qTask.obvaza_duration = new CrmNumber(intDuration);

                                    // Only the duration is sent. RetrieveTasks reads it back
                                    // below, so the new duration already shapes this save's
                                    // schedule.
                                    serviceWrapper.crmService.Update(qTask);
                                }

                                // The schedule is recomputed from fresh data only after all
                                // records are written, so RetrieveTasks sees the rows just saved.
                                // Both methods log their own exceptions and return, so the window
                                // below still closes if the recalculation stops partway.
                                RetrieveTasks();
                                UpdateStartDays();
                            }
                            #endregion
                        }

                        // Reached after every save that passes validation, including one where the
                        // ViewState table is missing; in that case only the deletions have run.
                        ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                              "key1", "parent.window.close();", true);
                        #endregion

                    }
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                      "key1", "alert('The dependencies could not be saved.');", true);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                                      "key1", "alert('The dependencies could not be saved.');", true);
            }
        }

        /// <summary>
        /// Gets all the tasks and binds the dropdown for the tasks
        /// </summary>
        /// <param name="ddlTask"></param>
        /// <param name="colTask"></param>
        private void TaskDependent(DropDownList ddlTask,
                                   BusinessEntityCollection colTask)
        {
            // Fills ddlTask with the tasks the current task may name as predecessor, and replaces
            // TaskList with the same tasks. Whichever branch runs, the result is every project
            // task in query order except the current one and any task owning a record that names
            // the current task, so a direct two-task loop cannot be chosen; longer loops remain
            // selectable and are stopped by TaskChain in GetTasks. Called once per grid row, it
            // queries the project's dependencies each time.
            try
            {
                // A new list is assigned and then filled through the getter, which returns that
                // same stored object, so the additions reach ViewState.
                TaskList = new ArrayList();

                ArrayList tempList = new ArrayList();

                // The task records come from the caller's query, so the only query this method
                // makes is for the project's dependencies.
                foreach (BusinessEntity be in colTask.BusinessEntities)
                {
                    obvaza_q_projecttask task = (obvaza_q_projecttask)be;

                    TaskToDisplay ttd = new TaskToDisplay();
                    ttd.Task = task;
                    ttd.TaskId = task.obvaza_q_projecttaskid.Value.ToString();
                    tempList.Add(ttd);
                }

                #region Query for the project task dependecies
                ConditionExpression dependencyCondition = new ConditionExpression();
                dependencyCondition.AttributeName = "obvaza_projectid";
                dependencyCondition.Operator = ConditionOperator.Equal;
                dependencyCondition.Values = new object[] { ProjectId };

                FilterExpression dependencyFilter = new FilterExpression();
                dependencyFilter.Conditions = new ConditionExpression[] { dependencyCondition };
                dependencyFilter.FilterOperator = LogicalOperator.And;

                QueryExpression dependencyQuery = new QueryExpression();
                dependencyQuery.ColumnSet = new AllColumns();
                dependencyQuery.Criteria = dependencyFilter;
                dependencyQuery.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();

                BusinessEntityCollection dependencyResults = serviceWrapper.crmService.RetrieveMultiple(dependencyQuery);
               #endregion

                // foundProjectTask only decides which branch builds the list below; every branch
                // leaves out the same tasks.
                bool foundProjectTask = false;        // task is dependent upon 

                ArrayList dependentTaskList = new ArrayList();

                ArrayList notdependentTask = new ArrayList();

                bool isdependentonthis = false;       // finds if any task is dependent upon this task   

                #region conditions

                #region if this project task dependend upon any other task
                foreach (BusinessEntity be in dependencyResults.BusinessEntities)
                {
                    obvaza_q_projecttaskdependency dependency = (obvaza_q_projecttaskdependency)be;

                    if (dependency.obvaza_projecttaskid.Value.ToString() == ProjectTaskId.ToString())
                    {
                        foundProjectTask = true;

                        dependentTaskList.Add(dependency.obvaza_projecttaskid);
                    }
                }
                #endregion

                if (!foundProjectTask)
                {
                    #region find if any task is dependent upon this task
                    // Owners of records that name the current task as predecessor are collected by
                    // id; these tasks depend on this one, so they are left out of the list.
                    foreach (BusinessEntity be in dependencyResults.BusinessEntities)
                    {
                        obvaza_q_projecttaskdependency dependency = (obvaza_q_projecttaskdependency)be;

                        if (dependency.obvaza_dependenttaskid != null)
                        {
                            if (dependency.obvaza_dependenttaskid.Value.ToString() == ProjectTaskId.ToString())
                            {
                                isdependentonthis = true;

                                dependentTaskList.Add(dependency.obvaza_projecttaskid.Value.ToString());
                            }
                        }
                    }
                    #endregion

                    // When no task depends on this one, every task except the current one is
                    // offered.
                    if (!isdependentonthis)
                    {
                        for (int i = 0; i < tempList.Count; i++)
                        {
                            TaskToDisplay crmTask = (TaskToDisplay)tempList[i];

                            if (crmTask.TaskId != ProjectTaskId.ToString())
                            {
                                obvaza_q_projecttask task = crmTask.Task;

                                #region Displaying project tasks
                                ListItem item = new ListItem(task.obvaza_name, task.obvaza_q_projecttaskid.Value.ToString());
                                ddlTask.Items.Add(item);
                                TaskList.Add(task);
                                #endregion
                            }

                        }
                    }
                    else
                    {
                        // if any task is dependent upon this project task, then the
                        // project itself has to be removed along with that task from the list
                        for (int i = 0; i < tempList.Count; i++)
                        {
                            TaskToDisplay crmTask = (TaskToDisplay)tempList[i];

                            bool notdependToThisTask = true;

                            for (int x = 0; x < dependentTaskList.Count; x++)
                            {
                                string dependentTaskId = dependentTaskList[x].ToString();

                                if (dependentTaskId == crmTask.TaskId)
                                {

                                    notdependToThisTask = false;
                                    break;
                                }
                            }

                            if (notdependToThisTask)
                            {
                                obvaza_q_projecttask task = crmTask.Task;

                                if (task.obvaza_q_projecttaskid.Value.ToString() != ProjectTaskId.ToString())
                                {
                                    #region Displaying project tasks
                                    ListItem item = new ListItem(task.obvaza_name, task.obvaza_q_projecttaskid.Value.ToString());
                                    ddlTask.Items.Add(item);
                                    TaskList.Add(task);
                                    #endregion
                                }
                            }

                            notdependToThisTask = true;
                        }
                    }
                }
                else
                {
                    #region conditions
                    // isdependent is reset after each excluded task, so each task is judged only
                    // by its own records.
                    bool isdependent = false;
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        TaskToDisplay crmTask = (TaskToDisplay)tempList[i];

                        foreach (BusinessEntity be in dependencyResults.BusinessEntities)
                        {
                            obvaza_q_projecttaskdependency dependency = (obvaza_q_projecttaskdependency)be;

                            // A task is excluded when it owns a record naming the current task as
                            // predecessor; records with no predecessor are skipped before their
                            // Value is read.
                            if (crmTask.TaskId == dependency.obvaza_projecttaskid.Value.ToString()
                                 && dependency.obvaza_dependenttaskid != null)
                            {
                                if (dependency.obvaza_dependenttaskid.Value.ToString() == ProjectTaskId.ToString())
                                {
                                    isdependent = true;
                                    break;
                                }
                            }
                        }

                        if (isdependent == false && crmTask.TaskId != ProjectTaskId.ToString())
                        {
                            notdependentTask.Add(crmTask);
                        }
                        else
                        {
                            isdependent = false;
                        }
                    }

                    // The tasks kept by the filter are added in query order, with the task name as
                    // text and the task id as value.
                    for (int i = 0; i < notdependentTask.Count; i++)
                    {
                        TaskToDisplay crmTask = (TaskToDisplay)notdependentTask[i];

                        obvaza_q_projecttask task = crmTask.Task;

                        #region Displaying project tasks
                        ListItem item = new ListItem(task.obvaza_name, task.obvaza_q_projecttaskid.Value.ToString());
                        ddlTask.Items.Add(item);
                        TaskList.Add(task);
                        #endregion
                    }

                    #endregion
                }
                #endregion
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
        
        }

        /// <summary>
        /// Pairs a task record with its id as a string, so the filters in TaskDependent can compare
        /// ids without reading the lookup again.
        /// </summary>
        private struct TaskToDisplay
        {
            public obvaza_q_projecttask Task;
            public string TaskId;
        }

        /// <summary>
        /// Adds a new row to the grid
        /// </summary>
        private void AddNewRowToGrid()
        {
            // Copies what the user entered in each grid row back into the ViewState table, appends
            // one blank row and rebinds the grid; SetPreviousData then puts the saved values back
            // into the rebuilt controls. When there is no table, or it has no rows, a new one-row
            // table starting on the project start is bound instead, and SetData fills its
            // dropdowns by query.
            try
            {
                int rowIndex = 0;
                if (ViewState["TaskDependencyTable"] != null)
                {
                    DataTable dtCurrentTable = (DataTable)ViewState["TaskDependencyTable"];

                    DataRow drCurrentRow = null;
                    if (dtCurrentTable.Rows.Count > 0)
                    {
                        // Grid row rowIndex is paired with table row i-1, which requires the grid
                        // to hold exactly the table's rows; the two counters advance together.
                        for (int i = 1; i <= dtCurrentTable.Rows.Count; i++)
                        {
                            TextBox lag = (TextBox)gvTask.Rows[rowIndex].Cells[3].FindControl("txtLag");
                            Label lblTaskId = (Label)gvTask.Rows[rowIndex].FindControl("lblTaskId");
                            Label lblTypeId = (Label)gvTask.Rows[rowIndex].FindControl("lblTypeId");
                            Label lblId = (Label)gvTask.Rows[rowIndex].FindControl("lblId");
                            Label lblDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                            DropDownList ddlTask = (DropDownList)gvTask.Rows[rowIndex].FindControl("ddlTask");
                            DropDownList ddlType = (DropDownList)gvTask.Rows[rowIndex].FindControl("ddlType");
                            renretroDateTime renretroDate = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroDate");

                            lblTaskId.Text = ddlTask.SelectedValue;

                            lblTypeId.Text = ddlType.SelectedValue;

                            // The date is kept as DateTime.ToString() text in the current culture,
                            // not in format; SetPreviousData, SetData and DeleteRow read such text
                            // back with DateTime.Parse.
                            lblDate.Text = renretroDate.SelectedDateTime.ToString();

                            if (lblDate.Text != "")
                            {
                                renretroDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                            }
                            else
                            {
                                renretroDate.SelectedDateTime = this.ProjectStartDate;
                            }

                            // A new row is created on every pass, but only the last one is added
                            // after the loop, so exactly one blank row is appended.
                            drCurrentRow = dtCurrentTable.NewRow();

                            dtCurrentTable.Rows[i - 1]["TaskId"] = lblTaskId.Text;

                            dtCurrentTable.Rows[i - 1]["TypeId"] = lblTypeId.Text;

                            dtCurrentTable.Rows[i - 1]["Lag"] = lag.Text;

                            dtCurrentTable.Rows[i - 1]["Id"] = lblId.Text;

                            dtCurrentTable.Rows[i - 1]["Date"] = lblDate.Text;

                            #region Dropdown manipulation
                            ddlTask.Items.Add(new ListItem("", ""));
                            for (int j = 0; j < TaskList.Count; j++)
                            {
                                obvaza_q_projecttask task = (obvaza_q_projecttask)TaskList[j];
                                ListItem item = new ListItem(task.obvaza_name, task.obvaza_q_projecttaskid.Value.ToString());
                                ddlTask.Items.Add(item);
                            }
                            for (int j = 0; j < ddlTask.Items.Count; j++)
                            {
                                string item = ddlTask.Items[j].Value.ToString();
                                if (item == lblTaskId.Text)
                                {
                                    ddlTask.Items[j].Selected = true;
                                }
                            }

                            ddlType.Items.Add(new ListItem("", ""));
                            for (int k = 0; k < TypeList.Count; k++)
                            {
                                BRIVELIX.WebServiceWrapper.MetadataSdk.Option o = (BRIVELIX.WebServiceWrapper.MetadataSdk.Option)TypeList[k];
                                ListItem item = new ListItem(o.Label.LocLabels[0].Label, o.Value.Value.ToString());
                                ddlType.Items.Add(item);
                            }
                            for (int j = 0; j < ddlType.Items.Count; j++)
                            {
                                if (ddlType.Items[j].Value == lblTypeId.Text)
                                {
                                    ddlType.Items[j].Selected = true;
                                    break;
                                }
                            }

                            #endregion

                            rowIndex++;
                        }

                        // The appended row has empty columns; SetPreviousData shows its lag as 0
                        // and leaves both of its dropdowns on the blank item.
                        dtCurrentTable.Rows.Add(drCurrentRow);
                        ViewState["TaskDependencyTable"] = dtCurrentTable;

                        gvTask.DataSource = dtCurrentTable;
                        // Rebinding recreates every row's controls from the table, so
                        // SetPreviousData must follow to restore their labels, lags and dropdowns.
                        gvTask.DataBind();

                        SetPreviousData();
                    }
                    else
                    {
                        // A table that exists but has no rows, as BindData stores for a task
                        // without dependencies, is replaced here by a new one-row table.
                        DataTable dtNewTable = new DataTable();
                        dtNewTable.Columns.Add(new System.Data.DataColumn("TaskId", typeof(String)));
                        dtNewTable.Columns.Add(new System.Data.DataColumn("TypeId", typeof(String)));
                        dtNewTable.Columns.Add(new System.Data.DataColumn("Lag", typeof(String)));
                        dtNewTable.Columns.Add(new System.Data.DataColumn("Date", typeof(String)));
                        dtNewTable.Columns.Add(new System.Data.DataColumn("Id", typeof(String)));

                        DataRow dr = dtNewTable.NewRow();
                        dr["TaskId"] = "";
                        dr["TypeId"] = "";
                        dr["Lag"] = "0";
                        dr["Id"] = "";
                        // The project start is put into a text column, so the new row's date
                        // starts on the project start.
                        dr["Date"] = this.ProjectStartDate;
                        dtNewTable.Rows.Add(dr);

                        gvTask.DataSource = dtNewTable;
                        gvTask.DataBind();

                        ViewState["TaskDependencyTable"] = dtNewTable;

                        // SetData fills the lone row's dropdowns through a fresh task query and
                        // TaskDependent, which also refreshes TaskList and TypeList for later
                        // adds.
                        SetData();
                    }

                }
                else
                {

                    // Reached when ViewState holds no table at all; the result is the same one-row
                    // table as in the branch above.
                    DataTable dtCurrentTable = new DataTable();
                    dtCurrentTable.Columns.Add(new System.Data.DataColumn("TaskId", typeof(String)));
                    dtCurrentTable.Columns.Add(new System.Data.DataColumn("TypeId", typeof(String)));
                    dtCurrentTable.Columns.Add(new System.Data.DataColumn("Lag", typeof(String)));
                    dtCurrentTable.Columns.Add(new System.Data.DataColumn("Date", typeof(String)));
                    dtCurrentTable.Columns.Add(new System.Data.DataColumn("Id", typeof(String)));


                    DataRow dr = dtCurrentTable.NewRow();
                    dr["TaskId"] = "";
                    dr["TypeId"] = "";
                    dr["Lag"] = "0";
                    dr["Id"] = "";
                    dr["Date"] = this.ProjectStartDate;
                    dtCurrentTable.Rows.Add(dr);

                    gvTask.DataSource = dtCurrentTable;
                    gvTask.DataBind();

                    ViewState["TaskDependencyTable"] = dtCurrentTable;

                    SetData();

                }

            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }        
        }

        /// <summary>
        /// Sets the dependency data for newly added rows in the grid
        /// </summary>
        private void SetPreviousData()
        {
            // Runs right after AddNewRowToGrid rebinds the grid. For each table row, it writes the
            // task, type, lag and id into that grid row's controls and refills both dropdowns from
            // TaskList and TypeList in ViewState, with no TaskDependent call. Grid rows and table
            // rows share an index, which holds because the grid was just bound to this table.
            try
            {
                int rowIndex = 0;

                if (ViewState["TaskDependencyTable"] != null)
                {
                    #region Project Id

                    ConditionExpression condition = new ConditionExpression();
                    condition.AttributeName = "obvaza_taskprojectid";
                    condition.Operator = ConditionOperator.Equal;
                    condition.Values = new object[] { ProjectId };

                    FilterExpression filter = new FilterExpression();
                    filter.Conditions = new ConditionExpression[] { condition };
                    filter.FilterOperator = LogicalOperator.And;

                    QueryExpression query = new QueryExpression();
                    query.ColumnSet = new AllColumns();
                    query.Criteria = filter;
                    query.EntityName = EntityName.obvaza_q_projecttask.ToString();

                    serviceWrapper.crmService.RetrieveMultiple(query);
                    #endregion
                    
                    DataTable dt = (DataTable)ViewState["TaskDependencyTable"];
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TextBox lag = (TextBox)gvTask.Rows[rowIndex].FindControl("txtLag");
                            Label lblTaskId = (Label)gvTask.Rows[rowIndex].FindControl("lblTaskId");
                            Label lblTypeId = (Label)gvTask.Rows[rowIndex].FindControl("lblTypeId");
                            Label lblId = (Label)gvTask.Rows[rowIndex].FindControl("lblId");
                            Label lblDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                            renretroDateTime renretroDate = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroDate");
                            renretroDate.DateFormat = format;

                            lblTaskId.Text = dt.Rows[i]["TaskId"].ToString();
                            lblTypeId.Text = dt.Rows[i]["TypeId"].ToString();
                            lag.Text = dt.Rows[i]["Lag"].ToString();
                            // A blank lag, as in the newly appended row, is shown as 0.
                            if (lag.Text == "")
                            {
                                lag.Text = "0";
                            }
                            lblId.Text = dt.Rows[i]["Id"].ToString();
                            // Date text in the label, when present, is read with DateTime.Parse in
                            // the current culture, matching the DateTime.ToString() text that
                            // AddNewRowToGrid stores; a row without a date starts on the project
                            // start.
                            if (lblDate.Text != "")
                            {
                                renretroDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                            }
                            else
                            {
                                renretroDate.SelectedDateTime = this.ProjectStartDate;
                            }

                            #region Dropdown manipulation
                            DropDownList ddlTask = (DropDownList)gvTask.Rows[rowIndex].FindControl("ddlTask");
                            ddlTask.Items.Add(new ListItem("", ""));
                            // TaskList holds the options TaskDependent last built, so every row
                            // here gets the same predecessor list without another query.
                            for (int j = 0; j < TaskList.Count; j++)
                            {
                                obvaza_q_projecttask task = (obvaza_q_projecttask)TaskList[j];
                                ListItem item = new ListItem(task.obvaza_name, task.obvaza_q_projecttaskid.Value.ToString());
                                ddlTask.Items.Add(item);
                            }
                            for (int j = 0; j < ddlTask.Items.Count; j++)
                            {
                                string item = ddlTask.Items[j].Value.ToString();
                                if (item == lblTaskId.Text)
                                {
                                    ddlTask.Items[j].Selected = true;
                                }
                            }

                            DropDownList ddlType = (DropDownList)gvTask.Rows[rowIndex].FindControl("ddlType");
                            ddlType.Items.Add(new ListItem("", ""));
                            for (int k = 0; k < TypeList.Count; k++)
                            {
                                BRIVELIX.WebServiceWrapper.MetadataSdk.Option o = (BRIVELIX.WebServiceWrapper.MetadataSdk.Option)TypeList[k];
                                ListItem item = new ListItem(o.Label.LocLabels[0].Label, o.Value.Value.ToString());
                                ddlType.Items.Add(item);
                            }
                            for (int j = 0; j < ddlType.Items.Count; j++)
                            {
                                if (ddlType.Items[j].Value == lblTypeId.Text)
                                {
                                    ddlType.Items[j].Selected = true;
                                    break;
                                }
                            }

                            #endregion
                            rowIndex++;
                        }
                    }
                }

            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }        
        }

        /// <summary>
        /// A row is added to the grid on the event call
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonAdd_Click(object sender, EventArgs e)
        {
            // AddNewRowToGrid logs its own exceptions, so this handler behaves the same as
            // btnAdd_Click without a wrapper of its own.
            AddNewRowToGrid();
        }

        /// <summary>
        /// Command Arguments are set when a row is created.
        /// The command Argument is given to the Row Index,
        /// so that new rows can be deleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gvTask_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // Only data rows carry a delete link. The row index stored in CommandArgument
            // identifies the row to remove, and since this event fires again on each rebind, rows
            // that shift after a deletion get their new indexes.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                LinkButton lb = (LinkButton)e.Row.Cells[0].FindControl("btnDelete");
                lb.CommandArgument = e.Row.RowIndex.ToString();
            }
        }

        /// <summary>
        /// Deletes a row from the grid view
        /// </summary>
        /// <param name="index"></param>
        private void DeleteRow(int index)
        {
            #region Remove Row from DataTable, and set the DataTable to Gridview
            // Rebuilds the ViewState table from every grid row except index, queues the removed
            // row's record for deletion on save, rebinds the grid, and refills each row's controls
            // after querying the tasks and type options again. Nothing is deleted in CRM here, so
            // closing the window without saving leaves the record in place.
            try
            {
                DataTable dtCurrentTable = new DataTable();
                dtCurrentTable.Columns.Add(new System.Data.DataColumn("TaskId", typeof(String)));
                dtCurrentTable.Columns.Add(new System.Data.DataColumn("TypeId", typeof(String)));
                dtCurrentTable.Columns.Add(new System.Data.DataColumn("Lag", typeof(String)));
                dtCurrentTable.Columns.Add(new System.Data.DataColumn("Date", typeof(String)));
                dtCurrentTable.Columns.Add(new System.Data.DataColumn("Id", typeof(String)));

                DataRow drCurrentRow = null;

                // The grid is read before it is rebound, so each row's controls still hold the
                // posted values.
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    Label lblId = (Label)gvTask.Rows[i].FindControl("lblId");

                    // Each kept row takes its task and type from the labels and its date from the
                    // date control, as DateTime.ToString() text.
                    if (i != index)
                    {
                        TextBox lag = (TextBox)gvTask.Rows[i].Cells[3].FindControl("txtLag");
                        Label lblTaskId = (Label)gvTask.Rows[i].FindControl("lblTaskId");
                        Label lblTypeId = (Label)gvTask.Rows[i].FindControl("lblTypeId");
                        Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                        DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                        DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");
                        renretroDateTime renretroDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");

                        drCurrentRow = dtCurrentTable.NewRow();

                        drCurrentRow["TaskId"] = lblTaskId.Text;

                        drCurrentRow["Lag"] = lag.Text;

                        drCurrentRow["TypeId"] = lblTypeId.Text;

                        drCurrentRow["Date"] = renretroDate.SelectedDateTime.ToString();

                        drCurrentRow["Id"] = lblId.Text;

                        dtCurrentTable.Rows.Add(drCurrentRow);
                    }
                    else
                    {
                        // A row that was never saved has an empty Id and simply disappears; a
                        // saved row is queued by its record id.
                        if (lblId.Text != "")
                        {
                            // DeleteLink returns the list object stored in ViewState, so adding to
                            // it here carries over to the next postback without setting the
                            // property again.
                            DeleteLink.Add(lblId.Text);
                        }

                    }
                }

                // Stored before binding, so the table and the grid match for the next add, delete
                // or save.
                ViewState["TaskDependencyTable"] = dtCurrentTable;

                gvTask.DataSource = dtCurrentTable;
                gvTask.DataBind();

                // rebind the dropdown values because the current task is 
                // dependent on other tasks too
                #region Project Task Id
                ConditionExpression taskcondition = new ConditionExpression();
                taskcondition.AttributeName = "obvaza_taskprojectid";
                taskcondition.Operator = ConditionOperator.Equal;
                taskcondition.Values = new object[] { ProjectId };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { taskcondition };
                filter.FilterOperator = LogicalOperator.And;

                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.obvaza_q_projecttask.ToString();

                BusinessEntityCollection resultstask = serviceWrapper.crmService.RetrieveMultiple(query);
                #endregion

                #region Type
                // The type options are fetched again, so TypeList is current for the refilled
                // dropdowns.
                RetrieveAttributeRequest retrieveAttributeRequest = new RetrieveAttributeRequest();
                retrieveAttributeRequest.EntityLogicalName = EntityName.obvaza_q_projecttaskdependency.ToString();
                retrieveAttributeRequest.LogicalName = "obvaza_dependencytype";
                retrieveAttributeRequest.RetrieveAsIfPublished = true;

                // Execute the request.
                RetrieveAttributeResponse retrieveAttributeResponse = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(retrieveAttributeRequest);

                // Access the retrieved attribute.
                PicklistAttributeMetadata retrievedPicklistAttributeMetadata = (PicklistAttributeMetadata)retrieveAttributeResponse.AttributeMetadata;

                TypeList = new ArrayList();
                foreach (BRIVELIX.WebServiceWrapper.MetadataSdk.Option op in retrievedPicklistAttributeMetadata.Options)
                {
                    TypeList.Add(op);
                }
                #endregion

                #region Set the values in the grid controls
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    Label lblTaskId = (Label)gvTask.Rows[i].FindControl("lblTaskId");
                    Label lblTypeId = (Label)gvTask.Rows[i].FindControl("lblTypeId");
                    DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                    Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                    renretroDateTime renretroDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");
                    renretroDate.DateFormat = format;

                    // Date text written above with DateTime.ToString() is read back with
                    // DateTime.Parse; a row without one shows today.
                    if (lblDate.Text != "")
                    {
                        renretroDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                    }
                    else
                    {
                        renretroDate.SelectedDateTime = System.DateTime.Now;
                    }

                    ddlTask.Items.Add(new ListItem("", ""));

                    // TaskDependent runs once per row, and each call replaces TaskList with the
                    // same options.
                    TaskDependent(ddlTask, resultstask);
                    for (int j = 0; j < ddlTask.Items.Count; j++)
                    {
                        string item = ddlTask.Items[j].Value.ToString();
                        if (item == lblTaskId.Text)
                        {
                            ddlTask.Items[j].Selected = true;
                        }
                    }

                    DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");
                    ddlType.Items.Add(new ListItem("", ""));
                    for (int k = 0; k < TypeList.Count; k++)
                    {
                        BRIVELIX.WebServiceWrapper.MetadataSdk.Option o = (BRIVELIX.WebServiceWrapper.MetadataSdk.Option)TypeList[k];
                        ListItem item = new ListItem(o.Label.LocLabels[0].Label, o.Value.Value.ToString());
                        ddlType.Items.Add(item);
                    }
                    for (int j = 0; j < ddlType.Items.Count; j++)
                    {
                        if (ddlType.Items[j].Value == lblTypeId.Text)
                        {
                            ddlType.Items[j].Selected = true;
                            break;
                        }
                    }
                }
                #endregion
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }
            #endregion
        }

        /// <summary>
        /// Deletes the row from the grid when event is raised
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gvTask_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // e.RowIndex is the grid row whose delete command fired; DeleteRow rebuilds the table
            // without it.
            DeleteRow(e.RowIndex);
        }

        /// <summary>
        /// Adds a new row to the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                AddNewRowToGrid();
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + soapEx.Detail.InnerText + " =:= " + soapEx.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception en)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "."
              + MethodBase.GetCurrentMethod().Name + en.ToString(), 0, EventLogEntryType.Error);
            }        
        }

        /// <summary>
        /// Sets the grid rows values when the page is loading
        /// </summary>
        private void SetData()
        {
            #region Project Id
            // Fills the dropdowns and dates of a freshly bound grid, querying the project's tasks
            // and the type options. It has no catch of its own, so its errors reach the catch in
            // AddNewRowToGrid, its only caller, which passes it a one-row table.
            ConditionExpression condition = new ConditionExpression();
            condition.AttributeName = "obvaza_taskprojectid";
            condition.Operator = ConditionOperator.Equal;
            condition.Values = new object[] { ProjectId };

            FilterExpression filter = new FilterExpression();
            filter.Conditions = new ConditionExpression[] { condition };
            filter.FilterOperator = LogicalOperator.And;

            QueryExpression query = new QueryExpression();
            query.ColumnSet = new AllColumns();
            query.Criteria = filter;
            query.EntityName = EntityName.obvaza_q_projecttask.ToString();

            BusinessEntityCollection results = serviceWrapper.crmService.RetrieveMultiple(query);
            #endregion

            #region Type
            RetrieveAttributeRequest retrieveAttributeRequest = new RetrieveAttributeRequest();
            retrieveAttributeRequest.EntityLogicalName = EntityName.obvaza_q_projecttaskdependency.ToString();
            retrieveAttributeRequest.LogicalName = "obvaza_dependencytype";
            retrieveAttributeRequest.RetrieveAsIfPublished = true;

            // Execute the request.
            RetrieveAttributeResponse retrieveAttributeResponse = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(retrieveAttributeRequest);

            // Access the retrieved attribute.
            PicklistAttributeMetadata retrievedPicklistAttributeMetadata = (PicklistAttributeMetadata)retrieveAttributeResponse.AttributeMetadata;

            TypeList = new ArrayList();
            foreach (BRIVELIX.WebServiceWrapper.MetadataSdk.Option op in retrievedPicklistAttributeMetadata.Options)
            {
                TypeList.Add(op);
            }
            #endregion

            #region Set the values in the grid controls
            for (int i = 0; i < gvTask.Rows.Count; i++)
            {
                Label lblTaskId = (Label)gvTask.Rows[i].FindControl("lblTaskId");
                Label lblTypeId = (Label)gvTask.Rows[i].FindControl("lblTypeId");
                DropDownList ddlTask = (DropDownList)gvTask.Rows[i].FindControl("ddlTask");
                Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                renretroDateTime renretroDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroDate");
                renretroDate.DateFormat = format;

                // The new row's date text, if any, is read with DateTime.Parse; otherwise the date
                // control shows today.
                if (lblDate.Text != "")
                {
                    renretroDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                }
                else
                {
                    renretroDate.SelectedDateTime = System.DateTime.Now;
                }
                
                ddlTask.Items.Add(new ListItem("", ""));

                // TaskDependent both fills this row's task dropdown and replaces TaskList, which
                // SetPreviousData uses on the next add.
                TaskDependent(ddlTask, results);
                for (int j = 0; j < ddlTask.Items.Count; j++)
                {
                    string item = ddlTask.Items[j].Value.ToString();
                    if (item == lblTaskId.Text)
                    {
                        ddlTask.Items[j].Selected = true;
                    }
                }

                DropDownList ddlType = (DropDownList)gvTask.Rows[i].FindControl("ddlType");
                ddlType.Items.Add(new ListItem("", ""));
                for (int k = 0; k < TypeList.Count; k++)
                {
                    BRIVELIX.WebServiceWrapper.MetadataSdk.Option o = (BRIVELIX.WebServiceWrapper.MetadataSdk.Option)TypeList[k];
                    ListItem item = new ListItem(o.Label.LocLabels[0].Label, o.Value.Value.ToString());
                    ddlType.Items.Add(item);
                }
                for (int j = 0; j < ddlType.Items.Count; j++)
                {
                    if (ddlType.Items[j].Value == lblTypeId.Text)
                    {
                        ddlType.Items[j].Selected = true;
                        break;
                    }
                }

                // Registers a client call to GridTypeDropdown with the row's type, task and date
                // control ids; gvTask_RowDataBound attaches the same call to ddlType's change
                // event, so the new row starts in whatever state that script gives its type. Every
                // row would use the key key1, but SetData only sees one-row tables, so a single
                // call is registered.
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(),
                    "key1", "GridTypeDropdown('" + ddlType.ClientID + "', '" + ddlTask.ClientID + "', '" + renretroDate.ClientID + "');", true);
            }
            #endregion
        }

        /// <summary>
        /// Closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes the window through its parent without saving, so rows queued in DeleteLink
            // are not deleted and grid edits are dropped.
            ScriptManager.RegisterStartupScript(this, this.GetType(),
                                         "key1", "parent.window.close();", true);
        }

        /// <summary>
        /// A client-side validator is attached to the lag fields in the grid.
        /// Generates the client side id values for the controls for passing as parameter to javscripts.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void gvTask_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Runs for every bound row other than the header and footer, so each rebind on first
            // load, add or delete reattaches the handlers. ValidateLag checks the lag box when it
            // loses focus. The two change handlers get the same three control ids in different
            // orders: type first for GridTypeDropdown, task first for GridTaskDropdown.
            if (e.Row.RowType != DataControlRowType.Header && e.Row.RowType != DataControlRowType.Footer)
            {
                TextBox txtLag = (TextBox)e.Row.FindControl("txtLag");
                txtLag.Attributes.Add("onblur", "return ValidateLag(this);");

                DropDownList ddlType = (DropDownList)e.Row.FindControl("ddlType");
                renretroDateTime dtDate = (renretroDateTime)e.Row.FindControl("renretroDate");

                DropDownList ddlTask = (DropDownList)e.Row.FindControl("ddlTask");

                // Client ids are passed because the controls sit inside grid rows, where ASP.NET
                // gives each one a distinct id that the scripts must look up.
                ddlType.Attributes.Add(
                    "onchange",
                    "javascript:GridTypeDropdown('" +
                    ((DropDownList)e.Row.FindControl("ddlType")).ClientID +
                    "','" +
                    ((DropDownList)e.Row.FindControl("ddlTask")).ClientID +
                    "','" +
                    ((renretroDateTime)e.Row.FindControl("renretroDate")).ClientID + "')");

                // Changing the predecessor calls GridTaskDropdown with its own id first, followed
                // by the type dropdown and the date control of the same row.
                ddlTask.Attributes.Add(
                    "onchange",
                    "javascript:GridTaskDropdown('"
                    + ((DropDownList)e.Row.FindControl("ddlTask")).ClientID +
                    "','" +
                    ((DropDownList)e.Row.FindControl("ddlType")).ClientID +
                    "','" +
                    ((renretroDateTime)e.Row.FindControl("renretroDate")).ClientID + "')");
            }
        }
    }
}
