/*
 * Closes one CRM project task, named by the id and orgname query-string values, after checking
 * that the organisation has not expired. On first load Page_Load reads the task and its parent
 * project, chooses which panels to show, words the prompt from how many of the task's jobs are not
 * Completed, and calls CheckJobs, which may go on to CheckExpenses to turn on a billing
 * confirmation for the Yes button. On postback btnYes_Click deletes the unfinished jobs, writes
 * the summary and actual times taken from the remaining jobs, and sets the task's status reason to
 * Closed. Page_Load runs before the click handler on every request, so the handler relies on it
 * having set serviceWrapper and ProjectTaskId. Errors are logged rather than thrown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper;

namespace OBVAZA.Project
{
    public partial class CloseTask : System.Web.UI.Page
    {
        /// <summary>
        /// Built in Page_Load from the orgname query value; ASP.NET creates a new page object for
        /// each request, so this starts null on every request, postbacks included, and is rebuilt
        /// each time.
        /// </summary>
        private CrmWrapper serviceWrapper;
        /// <summary>
        /// Parsed from the id query value in Page_Load on every request; it stays Guid.Empty if
        /// that parsing throws.
        /// </summary>
        private Guid ProjectTaskId;

        /// <summary>
        /// Keeps the project's id in view state so it survives postbacks; it is only assigned on
        /// the first load.
        /// </summary>
        private Guid ProjectId
        {
            get
            {
                try
                {
                    // When nothing has been stored the entry is null, unboxing null to Guid
                    // throws, and the catch turns that into Guid.Empty.
                    return (Guid)ViewState["CloseTask_ProjectId"];
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            set
            {
                ViewState["CloseTask_ProjectId"] = value;
            }

        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only filled inside the branch below; since serviceWrapper is always null at this
            // point, it always ends up holding the orgname value.
            string strOrgName = "";
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);

                    // new Guid throws on a missing or malformed id; the catch below logs it and
                    // the panels are left as the markup sets them.
                    ProjectTaskId = new Guid(Request.QueryString["id"]);
                    strOrgName = Request.QueryString["orgname"];
                }

                // Runs on postbacks as well as the first load.
                bool bIsExpiry = ProjectHelper.CheckExpiry(serviceWrapper);
                if (bIsExpiry)
                {
                    // Passing false means the response is not ended here; the return only leaves
                    // Page_Load, and the rest of the page lifecycle still runs.
                    Response.Redirect("Expired.aspx?orgname=" + strOrgName, false);
                    return;
                }

                // Panel choice, prompt text and the billing check happen only on the first load;
                // on postback the controls keep them through view state.
                if (!this.Page.IsPostBack)
                {
                    ColumnSet cols = new ColumnSet();
                    // Only the project link, status reason and name are requested; the code below
                    // reads just these and the record id.
                    cols.Attributes = new string[] { CrmCommon.GetNameFor<obvaza_q_projecttask>(p => p.obvaza_taskprojectid),
                                                    CrmCommon.GetNameFor<obvaza_q_projecttask>(p => p.statuscode), CrmCommon.GetNameFor<obvaza_q_projecttask>(p => p.obvaza_name) };
                    obvaza_q_projecttask projectTask = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(),
                                                    ProjectTaskId, cols);

                    ColumnSet colsproject = new ColumnSet();
                    colsproject.Attributes = new string[] { CrmCommon.GetNameFor<obvaza_q_project>(p => p.obvaza_stage) };
                    // The parent project is fetched, through the task's project link, only for its
                    // stage.
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(),
                                                    projectTask.obvaza_taskprojectid.Value, colsproject);

                    ProjectId = project.obvaza_q_projectid.Value;

                    // The task name is put in a hidden input so it travels with the form.
                    txtName.Value = projectTask.obvaza_name;

                    // A project with no stage is handled the same as any stage other than
                    // OpportunityLost.
                    if (project.obvaza_stage != null)
                    {
                        if (project.obvaza_stage.Value == (int)obvaza_proj_stagecode.OpportunityLost)
                        {
                            // For a lost opportunity only the no-task panel shows, and no jobs are
                            // queried.
                            pnlNoTask.Visible = true;
                            pnDisplay.Visible = false;
                            pnlConfirm.Visible = false;
                            return;
                        }
                        else
                        {
                            pnlNoTask.Visible = false;
                            pnDisplay.Visible = true;
                        }
                    }
                    else
                    {
                        pnlNoTask.Visible = false;
                        pnDisplay.Visible = true;
                    }

                    // A task whose status reason is already Closed shows only the completed panel;
                    // the job count and billing checks are skipped.
                    if (projectTask.statuscode.Value == (int)ProjectStatus.Closed)
                    {
                        pnlNoTask.Visible = false;
                        pnDisplay.Visible = false;
                        pnlConfirm.Visible = false;
                        pnlCompleted.Visible = true;
                        return;
                    }

                    // Fetches every job linked to this task, with just its status reason, to count
                    // the unfinished ones.
                    QueryExpression projectJobQuery = new QueryExpression();
                    projectJobQuery.EntityName = EntityName.obvaza_q_projectjob.ToString();
                    projectJobQuery.Criteria = new FilterExpression();
                    projectJobQuery.Criteria.FilterOperator = LogicalOperator.And;

                    ConditionExpression projectTaskCondition = new ConditionExpression();
                    projectTaskCondition.AttributeName = CrmCommon.GetNameFor<obvaza_q_projectjob>(p => p.obvaza_projecttaskid);
                    projectTaskCondition.Operator = ConditionOperator.Equal;
                    projectTaskCondition.Values = new object[] { projectTask.obvaza_q_projecttaskid.Value };

                    projectJobQuery.Criteria.Conditions = new ConditionExpression[] { projectTaskCondition };

                    //get all projectjob with a projecttaskid
                    ColumnSet projectJobColumns = new ColumnSet();
                    projectJobColumns.Attributes = new string[] { CrmCommon.GetNameFor<obvaza_q_projectjob>(p => p.statuscode)};
                    projectJobQuery.ColumnSet = projectJobColumns;
                    BusinessEntityCollection projectJobCol = serviceWrapper.crmService.RetrieveMultiple(projectJobQuery);
                    int countOpenJob=0;
                    // Any status other than Completed counts as open; for example three jobs of
                    // which one is Completed give countOpenJob = 2.
                    foreach (BusinessEntity be in projectJobCol.BusinessEntities)
                    {
                        obvaza_q_projectjob job = (obvaza_q_projectjob)be;
                        if (job.statuscode.Value != (int)ProjectJobStatus.Completed)
                            countOpenJob++;
                    }

                    // The empty case is tested first, so with no jobs at all the first message is
                    // used rather than the plain one.
                    if (projectJobCol.BusinessEntities.Length == 0)
                    {
                        lblMessage.Text = "*";
                        lblText.Text = "There are no jobs for this task. Are you sure you wish to close this task?";
                    }
                    else if (countOpenJob > 0)
                    {
                        lblMessage.Text = "*";
                        // With the example above the text reads "There are 2 jobs ..."; the
                        // asterisk in lblMessage marks both warning cases.
                        lblText.Text = "There are " + countOpenJob.ToString() + " jobs for this task that have not been completed. Closing the task will delete these jobs. Are you sure you wish to close this task?";
                    }
                    else
                    {
                        // Reached only when every job is Completed; lblMessage keeps whatever text
                        // the markup gives it.
                        lblText.Text = "Are you sure you wish to close this task?";
                    }

                    // Runs last and can only turn the billing confirmation on; it never changes
                    // the panels or text set above.
                    CheckJobs(ProjectTaskId);
                }

            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // SoapException carries the CRM server's error in Detail, which is added to the
                // logged text; nothing is shown to the user, who sees whatever panels were set
                // before the failure.
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.Detail.InnerText +
                    " =:= " + ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad id or reading .Value of a missing field, is
                // logged with the method name the same way.
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs after Page_Load on the postback, so serviceWrapper and ProjectTaskId are already
        /// set from the query string.
        /// </summary>
        protected void btnYes_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty summary only shows a browser alert and nothing is written to CRM; the
                // test is exact, so a summary of spaces passes.
                if (txtSummary.Text == "")
                {
                    ScriptManager.RegisterStartupScript(btnYes, btnYes.GetType(), "validmsg2", "alert('Enter summary of completed works.');", true);
                }
                else
                {
                    ColumnSet colsTask = new ColumnSet();
                    colsTask.Attributes = new string[] { CrmCommon.GetNameFor<obvaza_q_projecttask>(p => p.obvaza_taskprojectid) };

                    // Only the project link column is requested; the handler then reads the record
                    // id from the result.
                    obvaza_q_projecttask projectTask = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(),
                                                    ProjectTaskId, colsTask);

                    QueryExpression projectJobQuery = new QueryExpression();
                    projectJobQuery.EntityName = EntityName.obvaza_q_projectjob.ToString();
                    projectJobQuery.Criteria = new FilterExpression();
                    projectJobQuery.Criteria.FilterOperator = LogicalOperator.And;
                    // All columns are needed because CalculateActualTime reads the jobs' start and
                    // end times from this same query.
                    projectJobQuery.ColumnSet = new AllColumns();

                    ConditionExpression projectTaskCondition = new ConditionExpression();
                    projectTaskCondition.AttributeName = CrmCommon.GetNameFor<obvaza_q_projectjob>(p => p.obvaza_projecttaskid);
                    projectTaskCondition.Operator = ConditionOperator.Equal;
                    projectTaskCondition.Values = new object[] { projectTask.obvaza_q_projecttaskid.Value };

                    projectJobQuery.Criteria.Conditions = new ConditionExpression[] { projectTaskCondition };

                    BusinessEntityCollection projectJobCol = serviceWrapper.crmService.RetrieveMultiple(projectJobQuery);
                    foreach (BusinessEntity be in projectJobCol.BusinessEntities)
                    {
                        obvaza_q_projectjob job = (obvaza_q_projectjob)be;

                        // Jobs that are not Completed are deleted outright, as the first-load
                        // prompt warns.
                        if (job.statuscode.Value != (int)ProjectJobStatus.Completed)
                        {
                            serviceWrapper.crmService.Delete(EntityName.obvaza_q_projectjob.ToString(), job.obvaza_q_projectjobid.Value);
                        }
                        else
                        {
                            // Completed jobs have their state set again to Active with the
                            // Completed status reason, one Execute call per job.
                            SetStateOBVAZA_q_projectjobRequest statetojobRequest = new SetStateOBVAZA_q_projectjobRequest();
                            statetojobRequest.OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active;
                            statetojobRequest.OBVAZA_q_projectjobStatus = (int)ProjectJobStatus.Completed;
                            statetojobRequest.EntityId = job.obvaza_q_projectjobid.Value;
                            serviceWrapper.crmService.Execute(statetojobRequest);
                        }
                    }


                    // A new entity holding only the id and the fields set below, so Update writes
                    // just those and leaves the task's other columns alone.
                    obvaza_q_projecttask task = new obvaza_q_projecttask();
                    task.obvaza_q_projecttaskid = projectTask.obvaza_q_projecttaskid;
                    task.obvaza_tasksummary = txtSummary.Text;

                    // The query runs again after the deletes, so only the jobs that were not
                    // deleted feed the actual times.
                    projectJobCol = serviceWrapper.crmService.RetrieveMultiple(projectJobQuery);
                    // The summary is always written. With no jobs left, the task keeps its
                    // existing actual times.
                    if (projectJobCol.BusinessEntities.Length > 0)
                    {
                        // Earliest start and latest end across those jobs; for example starts of
                        // 09:00 and 08:30 and ends of 12:00 and 17:00 give 08:30 to 17:00.
                        DateTime dtStart = CalculateActualTime(projectJobCol, "start");
                        DateTime dtEnd = CalculateActualTime(projectJobCol, "end");

                        task.obvaza_actualstarttime = new CrmDateTime(dtStart);
                        task.obvaza_actualendtime = new CrmDateTime(dtEnd);
                    }
                    // The summary and times are saved before the status change below, so if Update
                    // throws the task keeps its old status reason.
                    serviceWrapper.crmService.Update(task);

                    //Closed task (Completed status reason)
                    SetStateOBVAZA_q_projecttaskRequest statetoRequest = new SetStateOBVAZA_q_projecttaskRequest();
                    // The task stays in the Active state and only its status reason becomes
                    // Closed, the value Page_Load checks to show the completed panel.
                    statetoRequest.OBVAZA_q_projecttaskState = OBVAZA_q_projecttaskState.Active;
                    statetoRequest.OBVAZA_q_projecttaskStatus = (int)ProjectStatus.Closed;
                    statetoRequest.EntityId = projectTask.obvaza_q_projecttaskid.Value;
                    serviceWrapper.crmService.Execute(statetoRequest);


                    // Asks the browser to close the parent window only after every CRM call above
                    // succeeded; any exception skips this and shows the error alert instead.
                    ScriptManager.RegisterStartupScript(btnYes, btnYes.GetType(), "key1", "parent.window.close();", true);
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // The user is told the task was not closed, but work done before the failure, such
                // as deleted jobs, stays done.
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.Detail.InnerText +
                    " =:= " + ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(btnYes, btnYes.GetType(), "errmsg", "alert('The task could not be closed.');", true);
            }
            catch (Exception ex)
            {
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(btnYes, btnYes.GetType(), "errmsg", "alert('The task could not be closed.');", true);
            }

        }

        /// <summary>
        /// Returns the earliest obvaza_starttime when time is "start" and the latest obvaza_endtime
        /// for any other value, skipping jobs where that field is null.
        /// </summary>
        private DateTime CalculateActualTime(BusinessEntityCollection colJobs, string time)
        {
            // If no job has the requested time, this default DateTime, year 1 January 1, is what
            // comes back.
            DateTime actualTime = new DateTime();
            // Only one of the two flags is used in a given call; it marks that no value has been
            // taken yet, so the first non-null time seeds the result.
            bool firstStart = true;
            bool firstEnd = true;
            foreach (BusinessEntity bEntity in colJobs.BusinessEntities)
            {
                obvaza_q_projectjob job = (obvaza_q_projectjob)bEntity;
                if (time == "start")
                {
                    if (job.obvaza_starttime != null)
                    {
                        if (firstStart)
                        {
                            actualTime = job.obvaza_starttime.UserTime;
                            firstStart = false;
                        }
                        // Smaller wins: right after seeding, the job's own start compares equal
                        // and nothing changes, then each later earlier start replaces it.
                        if (actualTime.CompareTo(job.obvaza_starttime.UserTime) > 0)
                        {
                            actualTime = job.obvaza_starttime.UserTime;
                        }
                    }
                }
                else
                {
                    if (job.obvaza_endtime != null)
                    {
                        if (firstEnd)
                        {
                            actualTime = job.obvaza_endtime.UserTime;
                            firstEnd = false;
                        }
                        // Larger wins, mirroring the start branch; for ends of 12:00, null and
                        // 17:00 the result is 17:00.
                        if (actualTime.CompareTo(job.obvaza_endtime.UserTime) < 0)
                        {
                            actualTime = job.obvaza_endtime.UserTime;
                        }
                    }
                }
            }
            return actualTime;
        }

        /// <summary>
        /// Turns on the billing confirmation for btnYes when a Completed job of the task, or an
        /// expense on one, is not yet billed.
        /// </summary>
        private void CheckJobs(Guid taskId)
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("Hours", typeof(string)));
                dt.Columns.Add(new DataColumn("QtyHour", typeof(string)));
                dt.Columns.Add(new DataColumn("Job", typeof(string)));
                dt.Columns.Add(new DataColumn("Description", typeof(string)));
                dt.Columns.Add(new DataColumn("Price", typeof(string)));
                dt.Columns.Add(new DataColumn("JobId", typeof(string)));

                ConditionExpression conTask = new ConditionExpression();
                conTask.AttributeName = CrmCommon.GetNameFor<obvaza_q_projectjob>(p => p.obvaza_projecttaskid);
                conTask.Operator = ConditionOperator.Equal;
                conTask.Values = new object[] { taskId };

                ConditionExpression conStatus = new ConditionExpression();
                conStatus.AttributeName = CrmCommon.GetNameFor<obvaza_q_projectjob>(p => p.statuscode);
                conStatus.Operator = ConditionOperator.Equal;
                // Only Completed jobs are looked at here; unfinished ones are deleted when the
                // task closes.
                conStatus.Values = new object[] { (int)ProjectJobStatus.Completed };


                FilterExpression filterComplete = new FilterExpression();
                filterComplete.Conditions = new ConditionExpression[] { conTask, conStatus };
                filterComplete.FilterOperator = LogicalOperator.And;

                QueryExpression queryCompletedJobs = new QueryExpression();
                queryCompletedJobs.ColumnSet = new AllColumns();
                queryCompletedJobs.Criteria = filterComplete;
                queryCompletedJobs.EntityName = EntityName.obvaza_q_projectjob.ToString();

                BusinessEntityCollection colJob = serviceWrapper.crmService.RetrieveMultiple(queryCompletedJobs);

                bool unbilledJobFound = false;

                foreach (BusinessEntity be in colJob.BusinessEntities)
                {
                    obvaza_q_projectjob job = (obvaza_q_projectjob)be;
                    // A null billed flag counts as unbilled; the first such job is enough, so the
                    // loop stops and expenses are not checked.
                    if (job.obvaza_billed == null || job.obvaza_billed.Value == false)
                    {
                        // The ConfirmButtonExtender makes the Yes button show this text in a
                        // browser confirm dialog before it posts back.
                        cbeBill.ConfirmText = "There are items that have yet to be billed. Do you wish to close task?";
                        cbeBill.Enabled = true;
                        unbilledJobFound = true;
                        break;
                    }
                }
                // Expenses are checked only when every Completed job is billed, or when there are
                // none, in which case CheckExpenses has nothing to loop over.
                if (!unbilledJobFound)
                {
                    CheckExpenses(colJob);
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Errors are only logged and the confirmation stays as it was, so a failed check
                // lets the task be closed without the billing prompt.
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.Detail.InnerText +
                    " =:= " + ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Issues one expense query per Completed job, looking for expenses on that job whose
        /// billed flag is not true and whose state is Active.
        /// </summary>
        private void CheckExpenses(BusinessEntityCollection colJob)
        {
            try
            {
                foreach (BusinessEntity be in colJob.BusinessEntities)
                {
                    obvaza_q_projectjob job = (obvaza_q_projectjob)be;

                    ConditionExpression conJob = new ConditionExpression();
                    conJob.AttributeName = CrmCommon.GetNameFor<obvaza_q_projectexpense>(p => p.obvaza_projectjobid);
                    conJob.Operator = ConditionOperator.Equal;
                    conJob.Values = new object[] { job.obvaza_q_projectjobid.Value };

                    ConditionExpression conBill = new ConditionExpression();
                    conBill.AttributeName = CrmCommon.GetNameFor<obvaza_q_projectexpense>(p => p.obvaza_billed);
                    conBill.Operator = ConditionOperator.NotEqual;
                    conBill.Values = new object[] { true };

                    ConditionExpression conStatus = new ConditionExpression();
                    // State is matched by the name string Active, while the other conditions use
                    // attribute names taken from the typed entity.
                    conStatus.AttributeName = "statecode";
                    conStatus.Operator = ConditionOperator.Equal;
                    conStatus.Values = new object[] { "Active" };

                    FilterExpression filterExpense = new FilterExpression();
                    filterExpense.Conditions = new ConditionExpression[] { conJob, conBill, conStatus };
                    filterExpense.FilterOperator = LogicalOperator.And;

                    QueryExpression queryExpense = new QueryExpression();
                    queryExpense.ColumnSet = new AllColumns();
                    queryExpense.Criteria = filterExpense;
                    queryExpense.EntityName = EntityName.obvaza_q_projectexpense.ToString();

                    BusinessEntityCollection colReturn = serviceWrapper.crmService.RetrieveMultiple(queryExpense);

                    // Unlike CheckJobs, the loop does not stop on a hit, so later jobs are still
                    // queried; setting the same text again changes nothing.
                    if (colReturn.BusinessEntities.Length > 0)
                    {
                        cbeBill.ConfirmText = "There are items that have yet to be billed. Do you wish to close task?";
                        cbeBill.Enabled = true;
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // An error on one job's query ends the loop, so later jobs are not checked; it is
                // only logged.
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.Detail.InnerText +
                    " =:= " + ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                string strError = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ex.ToString();

                BRIVELIX.WebServiceWrapper.JobHelper.AddLogItem(strError, 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
