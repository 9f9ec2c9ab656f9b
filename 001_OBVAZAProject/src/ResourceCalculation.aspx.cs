/*
 * Recalculates a project's rollup figures from its task and billing records, writes them back,
 * then closes the window and reloads its opener. On the first load it reads the project named by
 * the id query string and retrieves every task linked to it. It updates each task's day count and
 * sums durations, allowances, recorded time and billing amounts. Those sums become the project's
 * total days, cost, budget and two percentages in a single update. Both methods log and rethrow
 * exceptions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Web.Services.Protocols;
using System.Reflection;
using System.Diagnostics;

namespace OBVAZA.Project
{
    public partial class ResourceCalculation : System.Web.UI.Page
    {
        private CrmWrapper serviceWrapper;
        /// <summary>
        /// Parsed from the id query string; a missing or malformed value makes the Guid constructor
        /// throw, which is logged and rethrown.
        /// </summary>
        private Guid ProjectId;
      
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectId = new Guid(Request.QueryString["id"]);
                }

                // All reads and writes happen only on the first load; a postback does nothing.
                if (!Page.IsPostBack)
                {
                    // This read happens before the final update, so the budget and total days used
                    // for the percentages below are the values stored before this run.
                    obvaza_q_project projectEntity = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), ProjectId, new AllColumns());
                    ConditionExpression tskByProject = new ConditionExpression();
                    tskByProject.AttributeName = "obvaza_taskprojectid";
                    tskByProject.Operator = ConditionOperator.Equal;
                    tskByProject.Values = new object[] { ProjectId };

                    FilterExpression taskFilter = new FilterExpression();
                    taskFilter.Conditions = new ConditionExpression[] { tskByProject };
                    taskFilter.FilterOperator = LogicalOperator.And;

                    QueryExpression rtvTasks = new QueryExpression();
                    rtvTasks.ColumnSet = new AllColumns();
                    rtvTasks.Criteria = taskFilter;
                    rtvTasks.EntityName = EntityName.obvaza_q_projecttask.ToString();

                    // Returns every task whose obvaza_taskprojectid equals the project id. With no
                    // tasks, all sums stay zero and the project is still updated with zeros.
                    BusinessEntityCollection tasksInProject = serviceWrapper.crmService.RetrieveMultiple(rtvTasks);
                    double totalDays = 0.0;
                    decimal totalAllowance = 0;
                    int totalHours = 0;
                    decimal totalCost = 0;
                    int totalMins = 0;

                    foreach (obvaza_q_projecttask task in tasksInProject.BusinessEntities)
                    {
                        double totalTaskDay = 0;
                        // Tasks lacking a duration or resource count keep a zero day total and are
                        // not updated. Their recorded time is left out of totalMins, though it
                        // still counts in totalHours.
                        if (task.obvaza_duration != null && task.obvaza_numberofresources != null)
                        {
                            // Day count is duration times resources, e.g. 2.5 × 3 = 7.5, written
                            // to the task's obvaza_noofdays.
                            totalTaskDay = totalTaskDay + (task.obvaza_duration.Value * task.obvaza_numberofresources.Value);
                            // A fresh entity carrying only the task id and the one value set.
                            obvaza_q_projecttask updateTask = new obvaza_q_projecttask();
                            updateTask.obvaza_q_projecttaskid = task.obvaza_q_projecttaskid;
                            updateTask.obvaza_noofdays = new CrmFloat();
                            updateTask.obvaza_noofdays.Value = totalTaskDay;
                            serviceWrapper.crmService.Update(updateTask);
                            if (task.obvaza_actualhours != null)
                            {
                                totalMins = totalMins + task.obvaza_actualhours.Value;
                            }
                        }

                        if (task.obvaza_allowance != null)
                        {
                            totalAllowance = totalAllowance + task.obvaza_allowance.Value;
                        }

                        if (task.obvaza_actualhours != null)
                        {
                            totalHours = totalHours + task.obvaza_actualhours.Value;
                        }
                        totalDays = totalDays + totalTaskDay;
                        // GetCosts issues one billing query per task, so service calls grow with
                        // the task count.
                        totalCost = totalCost + GetCosts(task.obvaza_q_projecttaskid.Value);
                    }

                    //Update to Project entity
                    obvaza_q_project setProjectEntity = new obvaza_q_project();
                    setProjectEntity.obvaza_q_projectid = projectEntity.obvaza_q_projectid;
                    setProjectEntity.obvaza_totaldays = new CrmFloat();
                    setProjectEntity.obvaza_totaldays.Value = totalDays;
                    decimal totalBudget = 0;
                    float percentageofprojectedcost = 0;

                    // Cost as a percentage of the stored budget: a cost of 500 against a budget of
                    // 2000 gives 25. A null or zero budget leaves it at 0.
                    if (projectEntity.obvaza_budget != null)
                    {
                        totalBudget = projectEntity.obvaza_budget.Value;
                        if (totalBudget != 0)
                        {
                            percentageofprojectedcost = (((float)totalCost) / ((float)totalBudget)) * 100;
                        }
                    }

                    setProjectEntity.obvaza_percentageofprojectedcost = new CrmFloat(percentageofprojectedcost);

                    float percentageoverprojecteddays = 0;
                    if (projectEntity.obvaza_totaldays != null && projectEntity.obvaza_hoursinday != null)
                    {
                        // Stored total days are truncated to an int, so 10.8 counts as 10. A value
                        // under 1 becomes 0 and leaves the percentage at 0.
                        int totalProjectedDays = (int)projectEntity.obvaza_totaldays.Value;
                        if (totalProjectedDays != 0)
                        {
                            float hoursperday = projectEntity.obvaza_hoursinday.Value;
                            if (hoursperday != 0)
                            {
                                float totalActualday =0;
                                // Recorded minutes become working days: 2400 / 60 / 8 hours per
                                // day = 5 days, which against 10 projected days gives 50 percent.
                                totalActualday =(totalMins / 60f / hoursperday);
                                percentageoverprojecteddays= (totalActualday / totalProjectedDays)* 100;
                            }
                        }
                    }

                    setProjectEntity.obvaza_percentageoverprojecteddays = new CrmFloat(percentageoverprojecteddays);
                   
                    // This field receives the raw sum of obvaza_actualhours, and the display
                    // string divides it by 60, so the values are handled as minutes. A sum of 150
                    // gives "2.5 hours" and 95 gives "1.58 hours".
                    setProjectEntity.obvaza_calculateddays = new CrmNumber();
                    setProjectEntity.obvaza_calculateddays.Value = totalHours;
                    double  calHours = totalHours / 60.00;
                    string calDisplay = (Math.Round((decimal)calHours, 2)).ToString() + " hours";

                    setProjectEntity.obvaza_calculateddaysdisplay = calDisplay;
                    // The budget is overwritten with the summed task allowances, so the next run
                    // computes the cost percentage against this value rather than the one read
                    // above.
                    setProjectEntity.obvaza_budget = new CrmMoney();
                    setProjectEntity.obvaza_budget.Value = totalAllowance;
                    setProjectEntity.obvaza_accumulatedcost = new CrmMoney();
                    setProjectEntity.obvaza_accumulatedcost.Value = totalCost;
                    // One update writes every project figure; if it throws, the task day counts
                    // already written above stay changed.
                    serviceWrapper.crmService.Update(setProjectEntity);
                    // Both scripts are registered under different keys; the second reloads the
                    // opener page and then closes this window.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "close", "<script language='javascript'>window.close();</script>", false);
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "reload", "<script language='javascript'>window.opener.location.reload(true); window.close();</script>", false);
                }

            }
            catch (SoapException se)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + se.Detail.InnerText + " =:= " + se.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                // Rethrown after logging, so the close-and-reload scripts are never emitted.
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }         
        }

        /// <summary>
        /// Sums obvaza_totalamount over every billing record whose obvaza_projecttaskid matches the
        /// task. Records with a null amount are skipped, and no records gives 0.
        /// </summary>
        private decimal GetCosts(Guid projecttaskId)
        {
            try
            {
                decimal costTotal = 0;
                ConditionExpression taskCondition = new ConditionExpression();
                taskCondition.AttributeName = "obvaza_projecttaskid";
                taskCondition.Operator = ConditionOperator.Equal;
                taskCondition.Values = new object[] { projecttaskId };

                FilterExpression filterexp = new FilterExpression();
                filterexp.Conditions = new ConditionExpression[] { taskCondition };
                filterexp.FilterOperator = LogicalOperator.And;

                QueryExpression billingQuery = new QueryExpression();
                billingQuery.ColumnSet = new AllColumns();
                billingQuery.Criteria = filterexp;
                billingQuery.EntityName = EntityName.obvaza_q_projectbilling.ToString();
                BusinessEntityCollection billings = serviceWrapper.crmService.RetrieveMultiple(billingQuery);

                foreach (obvaza_q_projectbilling pb in billings.BusinessEntities)
                {
                    if (pb.obvaza_totalamount != null)
                    {
                        costTotal = costTotal + pb.obvaza_totalamount.Value;
                    }
                }
                return costTotal;
            }
            catch (SoapException se)
            {
                // Logged here and rethrown, so Page_Load's handler logs the same failure a second
                // time.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + se.Detail.InnerText + " =:= " + se.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
        }
    }
}
