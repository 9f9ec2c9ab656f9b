/*
 * Code-behind for a page that closes a project record in the CRM and carries that closure down to
 * the records linked to it. Page_Load builds a CrmWrapper for the organisation named in the query
 * string and reads the project id. It redirects to Expired.aspx when ProjectHelper reports the
 * license as expired. On first load it shows the completed panel if the project is already
 * inactive. The Yes button reveals the template panel, and the Close button sets the project
 * inactive, then deactivates its tasks (with their jobs, expenses and risks), dependencies,
 * billings and progress reports before registering script that closes the window and reloads its
 * opener.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using CrmSdk = BRIVELIX.WebServiceWrapper.CrmSdk;

namespace OBVAZA.Project
{
    /// <summary>
    /// Every Deactivate helper follows the same pattern. It queries one entity by a single equality
    /// condition on a lookup attribute, then sends one SetState request per returned record with
    /// the Inactive state and status 2. It catches and logs its own exceptions, so one failing
    /// helper does not stop the ones called after it.
    /// </summary>
    public class CompleteProject : System.Web.UI.Page
    {
        /// <summary>
        /// Controls declared in the page markup; they are protected so the generated page class can
        /// bind them.
        /// </summary>
        protected AjaxControlToolkit.ToolkitScriptManager ScriptManager1;
        protected UpdatePanel updatePnlInfo;
        protected Panel pnlClose;
        protected Button btnYes;
        protected UpdateProgress UpdateProgress1;
        protected Panel pnlTemplate;
        protected TextBox txtProjectSummary;
        protected Button btnClose;
        protected UpdateProgress UpdateProgress2;
        protected Panel pnlComplete;

        /// <summary>
        /// ASP.NET builds a new page instance for every request, so this starts as Guid.Empty each
        /// time and is filled from the query string in Page_Load. That includes the postback that
        /// runs btnClose_Click.
        /// </summary>
        Guid ProjectId = Guid.Empty;
        /// <summary>
        /// Created in Page_Load and shared by every Deactivate helper and both click handlers;
        /// those handlers rely on Page_Load having run first in the same request.
        /// </summary>
        CrmWrapper serviceWrapper;
        protected void Page_Load(object sender, EventArgs e)
        {
            //Service provider setter...
            string orgName = "";
            try
            {
                // Because fields do not survive between requests, this test is true on every
                // request, so the wrapper, id and orgName are rebuilt each time. A missing or
                // malformed id makes the Guid constructor throw; the catch below logs it and the
                // page continues with an empty ProjectId.
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectId = new Guid(Request.QueryString["id"]);
                    orgName = Request.QueryString["orgname"];
                }
                //Check for License
                bool LicenseExpired = ProjectHelper.CheckExpiry(serviceWrapper);
                // Passing false to Redirect lets the response finish without aborting the thread,
                // so the explicit return is what stops the rest of Page_Load from running.
                if (LicenseExpired)
                {
                    Response.Redirect("Expired.aspx?orgname=" + orgName, false);
                    return;
                }
                // The state check runs only on the first GET; on postbacks the panel visibility
                // set here is carried by the controls' view state.
                if (!this.Page.IsPostBack)
                {
                    // Only the two state columns are requested because only statecode is read
                    // below.
                    CrmSdk.ColumnSet cs = new CrmSdk.ColumnSet { Attributes = new System.String[] { "statecode", "statuscode" } };
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(CrmSdk.EntityName.obvaza_q_project.ToString(), ProjectId, cs);
                    // An already inactive project hides the close prompt and shows the completed
                    // panel, so the close cascade cannot be started again from this page.
                    if (project.statecode.Value == CrmSdk.OBVAZA_q_projectState.Inactive)
                    {
                        pnlClose.Visible = false;
                        pnlComplete.Visible = true;
                    }
                }
            }
            catch (SoapException sfe)
            {
                // The log text is the declaring type and method name, then the SOAP detail text,
                // the separator " =:= " and the full exception. The exception is not rethrown, so
                // a failed load still renders the page.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Deactivates every task of the project and, for each task in turn, its jobs (and their
        /// expenses) and its risks. Called once, from btnClose_Click.
        /// </summary>
        private void DeactivateTasks(Guid ProjectId)
        {
            try
            {
                ConditionExpression condition = new ConditionExpression();
                // The task entity links to its project through obvaza_taskprojectid. The other
                // project-level entities here use obvaza_projectid.
                condition.AttributeName = "obvaza_taskprojectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = CrmSdk.EntityName.obvaza_q_projecttask.ToString();
                // Only the id of each returned record is used below, although all columns are
                // fetched. An empty result skips the loop and changes nothing.
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                foreach (obvaza_q_projecttask workTask in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_q_projecttaskRequest taskRequest = new SetStateOBVAZA_q_projecttaskRequest();
                    taskRequest.OBVAZA_q_projecttaskState = CrmSdk.OBVAZA_q_projecttaskState.Inactive;
                    taskRequest.OBVAZA_q_projecttaskStatus = 2;
                    taskRequest.EntityId = workTask.obvaza_q_projecttaskid.Value;
                    // The task is set inactive before its children, so if a child helper fails,
                    // the task stays inactive while some of its jobs or risks may still be active.
                    // The failure is logged inside that helper.
                    serviceWrapper.crmService.Execute(taskRequest);
                    // DeactivateJobs and DeactivateRisks each run their own query per task. With
                    // 10 tasks this is 1 task query plus 20 child queries, before any expense
                    // queries.
                    DeactivateJobs(workTask.obvaza_q_projecttaskid.Value);
                    DeactivateRisks(workTask.obvaza_q_projecttaskid.Value);
                }
            }
            catch (SoapException sfe)
            {
                // Exceptions here are logged and swallowed, so btnClose_Click carries on with
                // dependencies, billings and progress reports even when task deactivation stops
                // part way.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Dependency records are matched directly on obvaza_projectid, not through tasks, so all
        /// dependencies of the project are reached in one query.
        /// </summary>
        private void DeactivateDependencies(Guid ProjectId)
        {
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = CrmSdk.EntityName.obvaza_q_projecttaskdependency.ToString();
                // Each returned dependency gets its own SetState call; nothing is batched.
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                foreach (obvaza_q_projecttaskdependency dependency in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_q_projecttaskdependencyRequest dependencyRequest = new SetStateOBVAZA_q_projecttaskdependencyRequest();
                    dependencyRequest.OBVAZA_q_projecttaskdependencyState = CrmSdk.OBVAZA_q_projecttaskdependencyState.Inactive;
                    dependencyRequest.OBVAZA_q_projecttaskdependencyStatus = 2;
                    dependencyRequest.EntityId = dependency.obvaza_q_projecttaskdependencyid.Value;
                    serviceWrapper.crmService.Execute(dependencyRequest);
                }
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Finds the jobs of one task through obvaza_projecttaskid and deactivates each, then its
        /// expenses. Called from the task loop once per task.
        /// </summary>
        private void DeactivateJobs(Guid TaskId)
        {
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projecttaskid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { TaskId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = CrmSdk.EntityName.obvaza_q_projectjob.ToString();
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                foreach (obvaza_q_projectjob job in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_q_projectjobRequest jobRequest = new SetStateOBVAZA_q_projectjobRequest();
                    jobRequest.OBVAZA_q_projectjobState = CrmSdk.OBVAZA_q_projectjobState.Inactive;
                    jobRequest.OBVAZA_q_projectjobStatus = 2;
                    jobRequest.EntityId = job.obvaza_q_projectjobid.Value;
                    // The job is set inactive before its expenses are looked up, the same
                    // parent-first order used for tasks.
                    serviceWrapper.crmService.Execute(jobRequest);
                    // Expense lookup uses the job's own id, so expenses are reached only through
                    // jobs that belong to a task of this project.
                    DeactivateExpenses(job.obvaza_q_projectjobid.Value);
                }
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Deactivates the expenses of a single job, matched on obvaza_projectjobid. Called once
        /// per job from DeactivateJobs.
        /// </summary>
        private void DeactivateExpenses(Guid JobId)
        {
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectjobid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { JobId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = CrmSdk.EntityName.obvaza_q_projectexpense.ToString();
                // A job with no expenses returns an empty collection and the loop does nothing.
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                foreach (obvaza_q_projectexpense expense in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_q_projectexpenseRequest expenseRequest = new SetStateOBVAZA_q_projectexpenseRequest();
                    expenseRequest.OBVAZA_q_projectexpenseState = CrmSdk.OBVAZA_q_projectexpenseState.Inactive;
                    expenseRequest.OBVAZA_q_projectexpenseStatus = 2;
                    expenseRequest.EntityId = expense.obvaza_q_projectexpenseid.Value;
                    serviceWrapper.crmService.Execute(expenseRequest);
                }
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Billings are linked directly to the project through obvaza_projectid.
        /// </summary>
        private void DeactivateBillings(Guid ProjectId)
        {
            // Same query-then-SetState pattern as the other helpers; a failure partway through
            // leaves earlier billings inactive and later ones unchanged.
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = CrmSdk.EntityName.obvaza_q_projectbilling.ToString();
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                // Each entity is cast to the typed billing class; the query's EntityName decides
                // which type the service returns.
                foreach (obvaza_q_projectbilling billing in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_q_projectbillingRequest billingRequest = new SetStateOBVAZA_q_projectbillingRequest();
                    billingRequest.OBVAZA_q_projectbillingState = CrmSdk.OBVAZA_q_projectbillingState.Inactive;
                    billingRequest.OBVAZA_q_projectbillingStatus = 2;
                    billingRequest.EntityId = billing.obvaza_q_projectbillingid.Value;
                    serviceWrapper.crmService.Execute(billingRequest);
                }
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Progress reports are linked directly to the project through obvaza_projectid.
        /// </summary>
        private void DeactivateProgressReports(Guid ProjectId)
        {
            // Runs after billings in btnClose_Click and is reached even if billing deactivation
            // failed, because that helper swallows its own exceptions.
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                // This entity name has no underscore after the prefix, unlike the task, job,
                // expense and billing entities, and its request and state types follow the same
                // spelling.
                query.EntityName = CrmSdk.EntityName.obvaza_qprogressreport.ToString();
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                foreach (obvaza_qprogressreport progressReport in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_qprogressreportRequest reportRequest = new SetStateOBVAZA_qprogressreportRequest();
                    reportRequest.OBVAZA_qprogressreportState = CrmSdk.OBVAZA_qprogressreportState.Inactive;
                    reportRequest.OBVAZA_qprogressreportStatus = 2;
                    reportRequest.EntityId = progressReport.obvaza_qprogressreportid.Value;
                    serviceWrapper.crmService.Execute(reportRequest);
                }
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Called once per task. Risks are looked up by obvaza_projecttaskid.
        /// </summary>
        private void DeactivateRisks(Guid TaskId)
        {
            // Same query-then-SetState pattern as the other helpers, but the lookup value is a
            // task id, so each call touches only the risks of one task.
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projecttaskid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { TaskId };
                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { condition };
                filter.FilterOperator = LogicalOperator.And;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = CrmSdk.EntityName.obvaza_qprojectrisk.ToString();
                BusinessEntityCollection businessEntityCollection = serviceWrapper.crmService.RetrieveMultiple(query);
                // Risks are reached only through tasks returned by DeactivateTasks; a risk whose
                // task was not found there is left unchanged.
                foreach (obvaza_qprojectrisk risk in businessEntityCollection.BusinessEntities)
                {
                    SetStateOBVAZA_qprojectriskRequest riskRequest = new SetStateOBVAZA_qprojectriskRequest();
                    riskRequest.OBVAZA_qprojectriskState = CrmSdk.OBVAZA_qprojectriskState.Inactive;
                    riskRequest.OBVAZA_qprojectriskStatus = 2;
                    riskRequest.EntityId = risk.obvaza_qprojectriskid.Value;
                    serviceWrapper.crmService.Execute(riskRequest);
                }
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Swaps the close prompt for the template panel; no CRM call is made here, and the project
        /// changes only when btnClose_Click runs.
        /// </summary>
        protected void btnYes_Click(object sender, EventArgs e)
        {
            try
            {
                // Visibility changes on postback are sent back through the page's UpdatePanel set
                // up in markup.
                pnlClose.Visible = false;
                pnlTemplate.Visible = true;
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs the full closure: the project first, then tasks, dependencies, billings and
        /// progress reports in that order, then the client script. Only a failure of the project
        /// SetState call reaches the catch blocks below, since each helper handles its own errors.
        /// </summary>
        protected void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                SetStateOBVAZA_q_projectRequest projectRequest = new SetStateOBVAZA_q_projectRequest();
                projectRequest.OBVAZA_q_projectState = CrmSdk.OBVAZA_q_projectState.Inactive;
                // Status 2 is paired with the Inactive state, the same pair sent for every related
                // record.
                projectRequest.OBVAZA_q_projectStatus = 2;
                projectRequest.EntityId = ProjectId;
                // If this call throws, nothing below it runs: no related records change, the error
                // is logged and rethrown, so the request fails instead of closing the window.
                serviceWrapper.crmService.Execute(projectRequest);
                // ProjectId comes from Page_Load in this same request; if the id could not be
                // parsed it is Guid.Empty and the SetState call above decides what happens.
                DeactivateTasks(ProjectId);
                DeactivateDependencies(ProjectId);
                DeactivateBillings(ProjectId);
                DeactivateProgressReports(ProjectId);
                // The first script is passed without tags and the last argument true makes the
                // script manager add them; the second already contains its own script tag, so
                // false is passed. Distinct keys let both registrations stand, since the same type
                // and key would register only once.
                ScriptManager.RegisterStartupScript(btnClose, btnClose.GetType(), "key1", "parent.window.close();", true);
                ScriptManager.RegisterStartupScript(btnClose, btnClose.GetType(), "key2", "<script language='javascript'>window.opener.location.reload(true);</script>", false);
            }
            catch (SoapException sfe)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + sfe.Detail.InnerText + " =:= " + sfe.ToString(), 0, EventLogEntryType.Error);
                // Rethrowing after logging sends the error on to ASP.NET, so the startup scripts
                // are never sent and the window stays open.
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
        }
    }
}
