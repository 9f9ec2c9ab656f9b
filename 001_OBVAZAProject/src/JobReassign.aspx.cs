/*
 * Asks the signed-in CRM user whether to take over a project job owned by someone else, then moves
 * the job and its linked service appointment to that user. Page_Load reads the job id and
 * organisation from the query string and looks up the caller with WhoAmI and the job's owner and
 * status. It then either fills the task details and the question in lblConfirm, or redirects to
 * ProjectJob.aspx when the job is completed or already the caller's. On a Yes postback, the job
 * retrieved in Page_Load feeds GetServiceActivity, and three CRM calls reassign the appointment,
 * reset its resources and reassign the job.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services.Protocols;

namespace OBVAZA.Project
{
    public partial class JobReassign : System.Web.UI.Page
    {
        /// <summary>
        /// The CRM connection, job id and organisation name come from the query string, and job
        /// holds only the columns fetched in Page_Load; on a postback Page_Load runs before
        /// btnOk_Click, so the click handler finds these filled for the same request.
        /// </summary>
        private CrmWrapper serviceWrapper;
        private Guid jobId;
        obvaza_q_projectjob job;
        private string orgname;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing or malformed "id" makes the Guid constructor throw, which the general
                // catch below logs and reports in lblConfirm, hiding Yes.
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    jobId = new Guid(Request.QueryString["id"]);
                    orgname = Request.QueryString["orgname"];
                }

                WhoAmIRequest whoAmIReq = new WhoAmIRequest();
                // WhoAmI returns the id of the user the CRM calls run as; it is compared with the
                // job owner here and becomes the new owner in btnOk_Click.
                WhoAmIResponse whoAmIRes = (WhoAmIResponse)serviceWrapper.crmService.Execute(whoAmIReq);

                ColumnSet columns = new ColumnSet();
                // The owner, status and parent task lookup are enough to choose a branch and to
                // find the task whose details are shown.
                columns.Attributes = new string[] { "ownerid", "statuscode", "obvaza_projecttaskid" };
                job = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), jobId, columns);

                // A completed job cannot be taken over, so the user goes straight back to the job
                // page.
                if (job.statuscode.Value != (int)ProjectJobStatus.Completed)
                {
                    // Both Guids are compared through their string forms; when they match, the
                    // caller already owns the job and there is nothing to ask.
                    if (job.ownerid.Value.ToString() != whoAmIRes.UserId.ToString())
                    {
                        columns.Attributes = new string[] { "obvaza_name", "obvaza_instructions", "obvaza_taskstartdate", "obvaza_taskenddate" };
                        obvaza_q_projecttask task = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), job.obvaza_projecttaskid.Value, columns);

                        txtName.Text = task.obvaza_name;
                        txtScopeofWork.Text = task.obvaza_instructions;

                        // When a task date is null, the picker keeps its own default, which its
                        // Page_Load sets to the current time on first load because no value was
                        // assigned.
                        if (task.obvaza_taskstartdate != null)
                            qScheduleStart.SelectedDateTime = task.obvaza_taskstartdate.UserTime;

                        if (task.obvaza_taskenddate != null)
                            qScheduleEnd.SelectedDateTime = task.obvaza_taskenddate.UserTime;

                        // ownerid.name carries the owner's display name along with the lookup, so
                        // the question needs no extra user query.
                        lblConfirm.Text = "This Job is assigned to " + job.ownerid.name + ", do you wish to take over this job?";
                    }
                    else
                    {
                        // Passing false skips Response.End, so no ThreadAbortException reaches the
                        // catch blocks below; the rest of the page lifecycle still runs, and
                        // btnOk_Click returns at once when it sees the redirect.
                        Response.Redirect("ProjectJob.aspx?id=" + Request.QueryString["id"] + "&orgname=" + Request.QueryString["orgname"] + "&userlcid=" + Request.QueryString["userlcid"] + "&orglcid=" + Request.QueryString["orglcid"] + "&type=" + Request.QueryString["type"], false);
                    }
                }

                else
                {
                    Response.Redirect("ProjectJob.aspx?id=" + Request.QueryString["id"] + "&orgname=" + Request.QueryString["orgname"] + "&userlcid=" + Request.QueryString["userlcid"] + "&orglcid=" + Request.QueryString["orglcid"] + "&type=" + Request.QueryString["type"], false);
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // ex.Detail can be null for some SOAP faults, in which case the fault's message is
                // logged instead.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + (ex.Detail == null ? ex.Message : ex.Detail.InnerText) + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                // Hiding Yes keeps the user from starting a reassignment when the job data it
                // depends on was not read.
                lblConfirm.Text = "The job could not be read.";
                btnYes.Visible = false;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                lblConfirm.Text = "The job could not be read.";
                btnYes.Visible = false;
            }
        }

        /// <summary>
        /// Finds service appointments whose regardingobjectid points at the current job and returns
        /// the first one the service sends back. It returns null both when none exists and when the
        /// query fails, with the failure only logged, so callers cannot tell the two cases apart.
        /// </summary>
        private serviceappointment GetServiceActivity()
        {
            try
            {
                ConditionExpression jobExp = new ConditionExpression();
                jobExp.AttributeName = "regardingobjectid";
                jobExp.Operator = ConditionOperator.Equal;
                // Uses the job's own id attribute, so "obvaza_q_projectjobid" must come back from the
                // Retrieve in Page_Load; it is not listed in the requested columns.
                jobExp.Values = new object[] { job.obvaza_q_projectjobid.Value };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { jobExp };
                filter.FilterOperator = LogicalOperator.And;

                QueryExpression query = new QueryExpression();
                // AllColumns brings back every attribute, including activityid and ownerid, which
                // btnOk_Click reads from the result.
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.serviceappointment.ToString();

                BusinessEntityCollection businessEntityCollRes = serviceWrapper.crmService.RetrieveMultiple(query);

                if (businessEntityCollRes.BusinessEntities.Length > 0)
                {
                    return (serviceappointment)businessEntityCollRes.BusinessEntities[0];
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + (ex.Detail == null ? ex.Message : ex.Detail.InnerText) + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);               
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }

            return null;
        }

        protected void btnOk_Click(object sender, EventArgs e)
        {
            if (Response.RedirectLocation != null)
                return;
            try
            {
                WhoAmIRequest whoAmIReq = new WhoAmIRequest();
                WhoAmIResponse whoAmIRes = (WhoAmIResponse)serviceWrapper.crmService.Execute(whoAmIReq);
                // The reassignment runs in a fixed order: the appointment is assigned to the
                // caller, its resources list is replaced, then the job itself is assigned. These
                // are separate requests with no rollback here, so if a later step throws, the
                // earlier ones stay done and the catch only logs and reports the failure.
                serviceappointment servActivity = GetServiceActivity();
                if (servActivity != null)
                {
                    TargetOwnedServiceAppointment activityTarget = new TargetOwnedServiceAppointment();

                    activityTarget.EntityId = servActivity.activityid.Value;

                    Guid existingOwnerId = servActivity.ownerid.Value;

                    AssignRequest assign = new AssignRequest();

                    assign.Assignee = new SecurityPrincipal();
                    assign.Assignee.PrincipalId = whoAmIRes.UserId;
                    assign.Assignee.Type = SecurityPrincipalType.User;
                    assign.Target = activityTarget;

                    //Assign Target
                    AssignResponse assigned = (AssignResponse)serviceWrapper.crmService.Execute(assign);

                    //Update ActivityParty
                    serviceappointment updateActivity = new serviceappointment();
                    updateActivity.activityid = servActivity.activityid;

                    activityparty activityowner = new activityparty();

                    activityowner.partyid = new Lookup();
                    activityowner.partyid.Value = whoAmIRes.UserId;
                    activityowner.partyid.type = EntityName.systemuser.ToString();

                    // Setting resources to a single party replaces the appointment's whole
                    // resource list with the caller, so two previous resources become just the new
                    // owner; the Update sends only activityid and resources, so other fields keep
                    // their values.
                    updateActivity.resources = new activityparty[] { activityowner };

                    //Execute update field
                    serviceWrapper.crmService.Update(updateActivity);



                    AssignRequest assignJob = new AssignRequest();

                    SecurityPrincipal principal = new SecurityPrincipal();
                    principal.PrincipalId = whoAmIRes.UserId;
                    principal.Type = SecurityPrincipalType.User;
                    assignJob.Assignee = principal;

                    TargetOwnedOBVAZA_q_projectjob jobRecord = new TargetOwnedOBVAZA_q_projectjob();
                    // The job id from the query string is used rather than the retrieved entity,
                    // so this step does not depend on which columns job holds.
                    jobRecord.EntityId = jobId;

                    assignJob.Target = jobRecord;

                    AssignResponse assignedJob = (AssignResponse)serviceWrapper.crmService.Execute(assignJob);

                    // Unlike the redirects in Page_Load, this one also carries typename back to
                    // ProjectJob.aspx.
                    Response.Redirect("ProjectJob.aspx?id=" + Request.QueryString["id"] + "&typename=" + Request.QueryString["typename"] + "&orgname=" + Request.QueryString["orgname"] + "&userlcid=" + Request.QueryString["userlcid"] + "&orglcid=" + Request.QueryString["orglcid"] + "&type=" + Request.QueryString["type"], false);
                }
                else
                {
                    // With no appointment, nothing is reassigned; hiding both buttons leaves this
                    // message as the page's final state.
                    lblConfirm.Text = "No service activity assigned to this job";
                    btnYes.Visible = false;
                    btnNo.Visible = false;
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + (ex.Detail == null ? ex.Message : ex.Detail.InnerText) + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                lblConfirm.Text = "The job could not be reassigned.";
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                lblConfirm.Text = "The job could not be reassigned.";
            }
        }

        protected void btnNo_Click(object sender, EventArgs e)
        {
            // Registering through ScriptManager emits the script in a partial-postback response as
            // well, so the window still closes when the click arrives asynchronously; the false
            // argument means the string already includes its own script tags.
            System.Web.UI.ScriptManager.RegisterStartupScript(btnNo, btnNo.GetType(), "key", "<script language='javascript'>parent.window.close();</script>", false);
        }
    }
}
