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
        CrmWrapper serviceWrapper;
        string ProjectId = "";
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

        [Serializable()]
        struct DependentTaskDate
        {
            public string taskid;
            public string taskname;
            public DateTime dte;
        }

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

        ArrayList Closures = new ArrayList();
        ArrayList ProjectTaskList = new ArrayList();
        ArrayList TaskDependencyList = new ArrayList();
        ArrayList TaskChain = new ArrayList(); // the tasks GetTasks is following, to stop at a cycle
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    this.ProjectId = Request.QueryString["id"];
                    string orgname = Request.QueryString["orgname"];
                }

                if (!Page.IsPostBack)
                {
                    this.FixDate = new ArrayList();
                    this.format = JobHelper.UserDateFormatString(serviceWrapper);

                    this.renretroProjectDate.DateFormat = this.format;

                    ColumnSet columns = new ColumnSet();
                    columns.Attributes = new string[] { "obvaza_stage", "obvaza_startdate", "obvaza_observebusinessclosuredays", "obvaza_daysinweek" };
                    obvaza_q_project enginnerreportEntity = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(this.ProjectId), new AllColumns());

                    DateTime dte = enginnerreportEntity.obvaza_startdate.UserTime;
                    if (dte.CompareTo(DateTime.Now) < 0)
                    {
                        this.renretroProjectDate.SelectedDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    }
                    else
                    {
                        this.renretroProjectDate.SelectedDateTime = enginnerreportEntity.obvaza_startdate.UserTime;
                    }

                    if (enginnerreportEntity.obvaza_daysinweek != null)
                    {
                        this.DaysInWeek = enginnerreportEntity.obvaza_daysinweek.Value;
                    }
                    else
                    {
                        this.DaysInWeek = 7;
                    }


                    if (enginnerreportEntity.obvaza_stage != null)
                    {
                        if (enginnerreportEntity.obvaza_stage.Value == 1)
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

                    if (enginnerreportEntity.obvaza_observebusinessclosuredays != null)
                    {
                        this.chkObserve.Checked = enginnerreportEntity.obvaza_observebusinessclosuredays.Value;
                    }
                    else
                    {
                        this.chkObserve.Checked = false;
                    }

                    if (enginnerreportEntity.obvaza_daysinweek != null)
                    {
                        this.txtDays.Text = enginnerreportEntity.obvaza_daysinweek.Value.ToString();
                        this.DaysInWeek = enginnerreportEntity.obvaza_daysinweek.Value;
                    }
                    else
                    {
                        this.txtDays.Text = "7";
                    }


                    // Get the fixed date dependencies of the project and the start dates of their tasks

                    ConditionExpression conditionMay = new ConditionExpression();
                    conditionMay.AttributeName = "obvaza_projectid";
                    conditionMay.Operator = ConditionOperator.Equal;
                    conditionMay.Values = new object[] { this.ProjectId };
                    ConditionExpression conditionMay1 = new ConditionExpression();
                    conditionMay1.AttributeName = "obvaza_dependencytype";
                    conditionMay1.Operator = ConditionOperator.Equal;
                    conditionMay1.Values = new object[] { 5 };
                    FilterExpression filterMay = new FilterExpression();
                    filterMay.Conditions = new ConditionExpression[] { conditionMay, conditionMay1 };
                    filterMay.FilterOperator = LogicalOperator.And;

                    QueryExpression queryMay = new QueryExpression();
                    queryMay.ColumnSet = new AllColumns();
                    queryMay.Criteria = filterMay;
                    queryMay.EntityName = EntityName.obvaza_q_projecttaskdependency.ToString();

                    BusinessEntityCollection produceMay = serviceWrapper.crmService.RetrieveMultiple(queryMay);

                    foreach (obvaza_q_projecttaskdependency item in produceMay.BusinessEntities)
                    {
                        obvaza_q_projecttaskdependency description = (obvaza_q_projecttaskdependency)item;
                        DependentTaskDate dependentItem = new DependentTaskDate();
                        ColumnSet column = new ColumnSet();
                        column.Attributes = new string[] { "obvaza_taskstartdate", "obvaza_name" };
                        obvaza_q_projecttask taskvalue = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), description.obvaza_projecttaskid.Value, column);
                        dependentItem.taskid = taskvalue.obvaza_q_projecttaskid.Value.ToString();
                        dependentItem.taskname = taskvalue.obvaza_name;
                        dependentItem.dte = taskvalue.obvaza_taskstartdate.UserTime;
                        this.FixDate.Add(dependentItem);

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
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                DateTime datetimenow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

                if (this.renretroProjectDate.SelectedDateTime.CompareTo(datetimenow) < 0)
                {
                    System.Web.UI.ScriptManager.RegisterStartupScript(this.btnSave, btnSave.GetType(), "validmsg1", "alert('Project start date cannot be less than current date.');", true);
                    return;

                }

                for (int i = 0; i < this.FixDate.Count; i++)
                {
                    DependentTaskDate value = (DependentTaskDate)this.FixDate[i];
                    DateTime valuecomapre = new DateTime(value.dte.Year, value.dte.Month, value.dte.Day, 0, 0, 0);

                    if (this.renretroProjectDate.SelectedDateTime.CompareTo(value.dte) > 0)
                    {
                        System.Web.UI.ScriptManager.RegisterStartupScript(this.btnSave, btnSave.GetType(), "validmsg2", "alert('Task " + HttpUtility.JavaScriptStringEncode(value.taskname) + " is schedule to start on the " + value.dte.ToShortDateString() + ". Rescheduled project start date cannot be greater then this date');", true);
                        return;
                    }

                }

                obvaza_q_project retriveProject = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(this.ProjectId), new AllColumns());
                obvaza_q_project updateproject=new obvaza_q_project();
                updateproject.obvaza_q_projectid=retriveProject.obvaza_q_projectid;
                updateproject.obvaza_observebusinessclosuredays = new CrmBoolean();
                updateproject.obvaza_observebusinessclosuredays.Value = this.chkObserve.Checked;
                updateproject.obvaza_startdate = new CrmDateTime(this.renretroProjectDate.SelectedDateTime);
                this.ProjectStartDate = this.renretroProjectDate.SelectedDateTime;
                updateproject.obvaza_daysinweek = new CrmNumber();

                if (this.txtDays.Text != "")
                {
                    updateproject.obvaza_daysinweek.Value = Convert.ToInt32(this.txtDays.Text);
                    this.DaysInWeek = Convert.ToInt32(this.txtDays.Text);
                }
                else
                {
                    this.DaysInWeek = 7;
                }


                serviceWrapper.crmService.Update(updateproject);
                this.UpdateStartFromProjectDateTasks();
                this.RetrieveTasks();
                this.UpdateStartDays();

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
                BusinessEntityCollection produce = serviceWrapper.crmService.RetrieveMultiple(query);

                foreach (obvaza_q_projecttaskdependency item in produce.BusinessEntities)
                {
                    obvaza_q_projecttaskdependency description = (obvaza_q_projecttaskdependency)item;
                    obvaza_q_projecttaskdependency update = new obvaza_q_projecttaskdependency();
                    update.obvaza_q_projecttaskdependencyid = description.obvaza_q_projecttaskdependencyid;
                    int lag = 0;
                    if (description.obvaza_lag != null)
                    {
                        lag = description.obvaza_lag.Value;
                    }

                    DateTime dats = this.ProjectStartDate.AddDays(lag);

                    update.obvaza_taskdate = new CrmDateTime(dats);
                    serviceWrapper.crmService.Update(update);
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

                BusinessEntityCollection produceProject = serviceWrapper.crmService.RetrieveMultiple(queryProject);

                foreach (obvaza_q_projecttask item in produceProject.BusinessEntities)
                {
                    obvaza_q_projecttask descriptionProject = (obvaza_q_projecttask)item;
                    ProjectTask projectTask = new ProjectTask();
                    projectTask.taskid = descriptionProject.obvaza_q_projecttaskid.Value.ToString();
                    if (descriptionProject.obvaza_duration != null)
                    {
                        projectTask.duration = descriptionProject.obvaza_duration.Value;
                    }
                    else
                    {
                        projectTask.duration = 1;
                    }
                    if (descriptionProject.obvaza_deadlinemilestone != null)
                    {
                        projectTask.deadlinemilestone = descriptionProject.obvaza_deadlinemilestone.Value;
                    }
                    else
                    {
                        projectTask.deadlinemilestone = false;
                    }
                    if (descriptionProject.obvaza_paymentmilestone != null)
                    {
                        projectTask.paymentmilestone = descriptionProject.obvaza_paymentmilestone.Value;
                    }
                    else
                    {
                        projectTask.paymentmilestone = false;
                    }
                    if (descriptionProject.obvaza_deliverables != null)
                    {
                        projectTask.deliverable = descriptionProject.obvaza_deliverables.Value;
                    }
                    else
                    {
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
                BusinessEntityCollection produce = serviceWrapper.crmService.RetrieveMultiple(query);

                foreach (obvaza_q_projecttaskdependency item in produce.BusinessEntities)
                {
                    obvaza_q_projecttaskdependency description = (obvaza_q_projecttaskdependency)item;
                    DependentTask dependentTask = new DependentTask();
                    dependentTask.taskid = description.obvaza_projecttaskid.Value.ToString();
                    if (description.obvaza_dependenttaskid != null)
                    {
                        dependentTask.dependentid = description.obvaza_dependenttaskid.Value.ToString();
                    }
                    else
                    {
                        dependentTask.dependentid = "";
                    }
                    dependentTask.projectdependencytaskid = description.obvaza_q_projecttaskdependencyid.Value.ToString();
                    if (description.obvaza_taskdate != null)
                    {
                        dependentTask.taskdate = description.obvaza_taskdate.UserTime;
                    }
                    if (description.obvaza_daysfromzero != null)
                    {
                        dependentTask.daysfromstart = description.obvaza_daysfromzero.Value;
                    }
                    else
                    {
                        dependentTask.daysfromstart = 0;
                    }
                    if (description.obvaza_lag != null)
                    {
                        dependentTask.lag = description.obvaza_lag.Value;
                    }
                    else
                    {
                        dependentTask.lag = 0;
                    }

                    if (description.obvaza_dependencytype != null)
                    {
                        dependentTask.type = description.obvaza_dependencytype.Value;
                    }
                    else
                    {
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

        private void UpdateStartDays()
        {
            try
            {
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
                    for (int i = 0; i < this.TaskDependencyList.Count; i++)
                    {
                        DependentTask itemDependent = (DependentTask)TaskDependencyList[i];

                        if (itemDependent.taskid == item.taskid && itemDependent.dependentid != "")
                        {
                            // do nothing here task when task is dependent
                            exist = true;
                            newstart = false;
                            break;
                        }
                        else if (itemDependent.taskid == item.taskid && itemDependent.type == 5)
                        {

                            taskschedule.startdate = itemDependent.taskdate;

                            taskschedule.taskid = item.taskid;
                            taskschedule.projecttaskdependencyid = itemDependent.projectdependencytaskid;
                            taskschedule.dependenttype = 5;

                            item.startdate = itemDependent.taskdate.ToString(format, CultureInfo.InvariantCulture);
                            this.ProjectTaskList[j] = item;
                            newstart = false;
                            break;
                        }
                        else if (itemDependent.taskid == item.taskid && itemDependent.type == 7)
                        {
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
                    if (newstart)
                    {
                        taskschedule.taskid = item.taskid;
                        taskschedule.startdate = this.ProjectStartDate;

                        item.startdate = this.ProjectStartDate.ToString(format, CultureInfo.InvariantCulture);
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

                        this.ProjectTaskList[j] = item;

                    }

                    if (!exist)
                    {
                        tasktschedule.Add(taskschedule);
                    }

                }

                tasktschedule.Sort();

                // set start date for dependent task 
                for (int j = 0; j < tasktschedule.Count; j++)
                {
                    TaskNoDependent item = (TaskNoDependent)tasktschedule[j];

                    int value = 0;
                    System.TimeSpan taskp = item.startdate.Subtract(this.ProjectStartDate);
                    value = taskp.Days;
                    this.GetTasks(value, item.taskid);

                }

                //recalulate other task days

                this.SaveUpdateAllDependency();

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

        private void GetTasks( int value, string taskId)
        {

            try
            {
                int daysfromstart = 0;

                for (int i = 0; i < this.TaskDependencyList.Count; i++)
                {

                    DependentTask item = (DependentTask)this.TaskDependencyList[i];
                    ProjectTask param = new ProjectTask();
                    param.daysfromstart = 0;
                    if (item.dependentid == taskId)
                    {

                        int durationvalue = 0;
                        for (int j = 0; j < this.ProjectTaskList.Count; j++)
                        {
                            param = (ProjectTask)this.ProjectTaskList[j];
                            if (param.taskid == taskId)
                            {
                                durationvalue = param.duration;
                                break;
                            }
                        }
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

                        daysfromstart = this.TaskType(item.type, taskId, value, durationvalue, item.lag, item.taskid);
                        item.daysfromstart = daysfromstart;
                        this.TaskDependencyList[i] = item;
                        // unless this task is already on the chain being followed, where the
                        // dependencies close a cycle
                        if (!this.TaskChain.Contains(item.taskid))
                        {
                            this.TaskChain.Add(item.taskid);
                            this.GetTasks(daysfromstart, item.taskid);
                            this.TaskChain.Remove(item.taskid);
                        }
                    }


                }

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
                                item.startdate = startdate;
                                this.ProjectTaskList[m] = item;
                                break;
                            }
                        }
                    }
                }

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
        private int TaskType(int type, string taskId, int lastvalue, int duration, int lag, string currenttaskid)
        {

            int daysfromstart = 0;

            DateTime projectStart = this.ProjectStartDate.AddDays(lastvalue);

            if (type == 1)
            {
                daysfromstart += lag + duration;
            }
            else if (type == 2)
            {
                daysfromstart += lag;
            }
            else if (type == 3)
            {

                int minusvalue = 0;
                for (int j = 0; j < this.ProjectTaskList.Count; j++)
                {
                    ProjectTask itemtask = (ProjectTask)this.ProjectTaskList[j];
                    if (currenttaskid == itemtask.taskid)
                    {
                        minusvalue = itemtask.duration;
                    }
                }

                daysfromstart = duration + lag - minusvalue;
            }

            else
            {

            }

            daysfromstart = ProjectHelper.CalcDayOfWeek(this.Closures, this.DaysInWeek, daysfromstart, projectStart);

            lastvalue += daysfromstart;

            return lastvalue;
        }


        private void SaveUpdateAllDependency()
        {
            try
            {
                for (int i = 0; i < this.TaskDependencyList.Count; i++)
                {
                    DependentTask item = (DependentTask)this.TaskDependencyList[i];

                    obvaza_q_projecttaskdependency retrieve = (obvaza_q_projecttaskdependency)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttaskdependency.ToString(), new Guid(item.projectdependencytaskid), new AllColumns());
                    obvaza_q_projecttaskdependency upfate = new obvaza_q_projecttaskdependency();
                    upfate.obvaza_q_projecttaskdependencyid = retrieve.obvaza_q_projecttaskdependencyid;
                    upfate.obvaza_daysfromzero = new CrmNumber(Convert.ToInt32(item.daysfromstart));
                    this.serviceWrapper.crmService.Update(upfate);
                }

                for (int i = 0; i < this.ProjectTaskList.Count; i++)
                {
                    ProjectTask item = (ProjectTask)this.ProjectTaskList[i];

                    obvaza_q_projecttask retrieve = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), new Guid(item.taskid), new AllColumns());
                    obvaza_q_projecttask upfate = new obvaza_q_projecttask();
                    upfate.obvaza_q_projecttaskid = retrieve.obvaza_q_projecttaskid;
                    upfate.obvaza_taskstartdate = new CrmDateTime(DateTime.ParseExact(item.startdate, format, CultureInfo.InvariantCulture));
                    upfate.obvaza_taskenddate = new CrmDateTime(DateTime.ParseExact(item.enddate, format, CultureInfo.InvariantCulture));
                    this.serviceWrapper.crmService.Update(upfate);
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
