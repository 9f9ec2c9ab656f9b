/*
 * Lets a user move a project to its implementation stage from a window opened by another page,
 * then activate the project's tasks. Page_Load reads the organisation name and project id from the
 * query string, builds the CRM wrapper, and sends the user to Expired.aspx if
 * ProjectHelper.CheckExpiry reports expiry. On first load it shows the implement panel only when
 * the project is not yet in implementation and has at least one task; otherwise it shows the
 * cancel panel with a reason. On a confirmed click, btnYes_Click uses the same fields, now set by
 * Page_Load, to update the stage, activate each task, reload the opener and close the window.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Reflection;
using OBVAZA.ProjectTask;
using OBVAZA.Extn;


  

namespace OBVAZA.Project
{
    public partial class ImplementProject : System.Web.UI.Page
    {
        /// <summary>
        /// Set in Page_Load and read again in btnYes_Click, which runs after Page_Load on the same
        /// postback.
        /// </summary>
        private CrmWrapper serviceWrapper = null;
        private Guid ProjectId;
        string orgname = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    // A missing or malformed id throws here and is handled by the general catch
                    // below, so nothing further loads.
                    ProjectId = new Guid(Request.QueryString["id"]);
                    orgname = Request.QueryString["orgname"];

                }
                bool expired;
                expired = ProjectHelper.CheckExpiry(serviceWrapper);
                if (expired)
                {
                    // Passing false does not end the response, so the return is what stops the
                    // rest of Page_Load from running.
                    Response.Redirect("Expired.aspx?orgname="+orgname, false);
                    return;
                }
                if (!Page.IsPostBack)
                {

                    string strDateFormat = JobHelper.UserDateFormatString(serviceWrapper);
                    ColumnSet cols = new ColumnSet();
                    cols.Attributes = new string[] { "obvaza_stage", "obvaza_startdate" };
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), ProjectId, cols);
                    // The start date is shown in the user's time and in the user's own date
                    // format.
                    cbeYes.ConfirmText = "The project will be implemented to start on the " + project.obvaza_startdate.UserTime.ToString(strDateFormat);
                    // An already implemented project gets only the cancel panel, so the button
                    // cannot set the stage again.
                    if (project.obvaza_stage.Value == (int)ProjectState.Implementation)
                    {
                        lblDescription.Text = "Project is already in implementation stage.";
                        pnlCancel.Visible = true;
                        pnlImplement.Visible = false;
                        return;
                    }

                    // Task query: every task whose obvaza_taskprojectid equals this project. Only
                    // the id column is fetched because only the number of rows matters here.
                    ConditionExpression projectCondition = new ConditionExpression();
                    projectCondition.AttributeName = "obvaza_taskprojectid";
                    projectCondition.Operator = ConditionOperator.Equal;
                    projectCondition.Values = new object[] { ProjectId };

                    FilterExpression filter = new FilterExpression();
                    filter.Conditions = new ConditionExpression[] { projectCondition };
                    filter.FilterOperator = LogicalOperator.And;

                    QueryExpression query = new QueryExpression();
                    ColumnSet taskCols = new ColumnSet();
                    taskCols.Attributes = new string[] { "obvaza_q_projecttaskid" };
                    query.ColumnSet = taskCols;
                    query.Criteria = filter;
                    query.EntityName = EntityName.obvaza_q_projecttask.ToString();

                    BusinessEntityCollection tasks = serviceWrapper.crmService.RetrieveMultiple(query);                    
                    // Zero tasks means there is nothing to activate, so implementing is offered
                    // only when one or more tasks exist.
                    if (tasks.BusinessEntities.Length > 0)
                    {
                        pnlCancel.Visible = false;
                        pnlImplement.Visible = true;                        
                    }
                    else
                    {
                        lblDescription.Text = "No tasks have been created for the project.";
                        pnlCancel.Visible = true;
                        pnlImplement.Visible = false;
                        return;
                    }
                    
                }
            }
            catch (System.Web.Services.Protocols.SoapException sExp)
            {
                // The method name is followed by the SOAP detail text and the full exception. The
                // error is not rethrown, so the page still renders with whatever panel state it
                // had reached.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + sExp.Detail.InnerText + " =:= " + sExp.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs after the user accepts cbeYes's confirmation. The stage is updated before any task
        /// is activated, so if a later call throws, the stage change already made stays.
        /// </summary>
        protected void btnYes_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the project id is taken from this result.
                obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), ProjectId, new AllColumns());

                // A new entity holding only the id and stage is sent, so Update changes just
                // obvaza_stage and leaves the other fields of the project as they are.
                obvaza_q_project projectUpdate = new obvaza_q_project();
                projectUpdate.obvaza_q_projectid = project.obvaza_q_projectid; 
                projectUpdate.obvaza_stage = new Picklist();
                projectUpdate.obvaza_stage.Value = (int)ProjectState.Implementation;
                serviceWrapper.crmService.Update(projectUpdate);


                #region Activates project tasks

                // Same filter as in Page_Load, run again so the tasks are current at the time of
                // the click.
                ConditionExpression condition1 = new ConditionExpression();
                condition1.AttributeName = "obvaza_taskprojectid";
                condition1.Operator = ConditionOperator.Equal;
                condition1.Values = new object[] { ProjectId };

                FilterExpression filter1 = new FilterExpression();
                filter1.Conditions = new ConditionExpression[] { condition1 };
                filter1.FilterOperator = LogicalOperator.And;

                QueryExpression queryProjTask = new QueryExpression();
                ColumnSet colSet = new ColumnSet();
                colSet.Attributes = new string[] { "obvaza_q_projecttaskid" };
                queryProjTask.ColumnSet = colSet;
                queryProjTask.Criteria = filter1;
                queryProjTask.EntityName = EntityName.obvaza_q_projecttask.ToString();

                BusinessEntityCollection coll = serviceWrapper.crmService.RetrieveMultiple(queryProjTask);

                // One Execute call per task, so a project with five tasks costs five requests
                // after the query.
                foreach (BusinessEntity be in coll.BusinessEntities)
                {
                    obvaza_q_projecttask task = (obvaza_q_projecttask)be;
                    SetStateOBVAZA_q_projecttaskRequest setState = new SetStateOBVAZA_q_projecttaskRequest();
                    setState.OBVAZA_q_projecttaskState = OBVAZA_q_projecttaskState.Active;
                    setState.OBVAZA_q_projecttaskStatus = 1;
                    setState.EntityId = task.obvaza_q_projecttaskid.Value;
                    serviceWrapper.crmService.Execute(setState);
                }

                #endregion

                // The two scripts use different keys because a second registration with the same
                // type and key would be ignored. The opener reloads before this window closes. The
                // strings already contain script tags, hence false.
                ScriptManager.RegisterStartupScript(btnYes, btnYes.GetType(), "key", "<script language='javascript'>window.opener.location.reload(true);</script>", false);
                ScriptManager.RegisterStartupScript(btnYes, btnYes.GetType(), "key1", "<script language='javascript'>window.close();</script>", false);
            }
            catch (System.Web.Services.Protocols.SoapException sExp)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + sExp.Detail.InnerText + " =:= " + sExp.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                // Rethrown after logging; neither script was registered, so the window stays open.
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
        }
    }
}
