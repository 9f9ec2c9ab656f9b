/*
 * Checks whether a project task record may be removed and, when it may, deletes the dependency
 * rows that the task owns. Execute reads the task key and project lookup from the pre-image and
 * fetches the project's stage. It refuses the delete if the stage is not 1. It then refuses the
 * delete if any dependency row names this task as the one depended on. Only after both checks pass
 * does it fetch and delete the rows owned by the task. The two query helpers share the
 * thread-static serviceWrapper, which Execute assigns first; each helper builds the same
 * two-condition query on obvaza_q_projecttaskdependency, differing only in the task column
 * filtered.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using Microsoft.Crm.SdkTypeProxy.Metadata;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Crm.Sdk.Query;
using System.Reflection;
using Microsoft.Crm.Sdk.Metadata;
namespace OBVAZA.ProjectPlugins
    {
    public class DeleteTask:IPlugin
        {
        // One per thread, since CRM may run a cached instance for several deletes at once.
        [ThreadStatic]
        private static ICrmService serviceWrapper;
        #region IPlugin Members
        /// <summary>
        /// Relies on a pre-entity image registered as imgTask that carries both the task key and
        /// the project lookup; the project id from that lookup drives every later query.
        /// </summary>
        public void Execute(IPluginExecutionContext context)
            {
            // The helper methods read this field rather than taking the service as an argument, so
            // it must be assigned here before either of them is called.
            serviceWrapper = context.CreateCrmService(true);
            DynamicEntity preImage = context.PreEntityImages["imgTask"] as DynamicEntity;
            KeyProperty taskProperty = new KeyProperty();
            LookupProperty projectProperty = new LookupProperty();
            // Properties are matched by name; if one is absent, its variable keeps the empty
            // instance created above.
            foreach (Property prop in preImage.Properties)
                {
                if (prop.Name == "obvaza_q_projecttaskid")
                    taskProperty = (KeyProperty)prop;
                if (prop.Name == "obvaza_taskprojectid")
                    projectProperty = (LookupProperty)prop;
                }
            TargetRetrieveDynamic projectTarget = new TargetRetrieveDynamic();
            projectTarget.EntityName = "obvaza_q_project";
            projectTarget.EntityId = projectProperty.Value.Value;
            // Initialize the columns
            RetrieveRequest retrieveData = new RetrieveRequest();
            retrieveData.Target = projectTarget;
            // Only the stage column is requested, so the loop below searches a small property set
            // for it.
            ColumnSet colSet = new ColumnSet();
            colSet.AddColumn("obvaza_stage");
            retrieveData.ColumnSet = colSet;
            retrieveData.ReturnDynamicEntities = true;
            RetrieveResponse retrieved = (RetrieveResponse)serviceWrapper.Execute(retrieveData);
            DynamicEntity project = (DynamicEntity)retrieved.BusinessEntity;
            PicklistProperty stageProperty = null;
            foreach (Property prop in project.Properties)
                {
                if (prop.Name == "obvaza_stage")
                    {
                    stageProperty = (PicklistProperty)prop;
                    break;
                    }
                }
            // Only stage value 1 lets deletion proceed; any other stage is refused. A project with
            // no stage set leaves stageProperty null and is not refused here.
            if(stageProperty!=null && stageProperty.Value.Value != 1)
                {
                throw new InvalidPluginExecutionException("Task cannot be deleted in project implementation stage.");
                }
            //Validation Dependency

            RetrieveMultipleResponse recDependencies = CheckTaskDependencies(projectProperty.Value.Value, taskProperty.Value.Value);
            // A failed lookup is logged and rethrown, which cancels the delete.
            if(recDependencies!=null)
                {
                if(recDependencies.BusinessEntityCollection.BusinessEntities.Count>0)
                    {
                    // Names are gathered from every blocking row so that a single error message
                    // lists all tasks that rely on this one.
                    string taskNames="";
                    LookupProperty taskProp = new LookupProperty();
                    foreach (DynamicEntity dEntitiy in recDependencies.BusinessEntityCollection.BusinessEntities)
                        {
                        foreach (Property prop in dEntitiy.Properties)
                            {
                            // The name shown comes from each row's obvaza_projecttaskid lookup,
                            // which is the task that owns the dependency.
                            if (prop.Name == "obvaza_projecttaskid")
                                {
                                taskProp = (LookupProperty)prop;
                                // Two blockers read as "Task: A, Task: B".
                                taskNames +=(taskNames==""?"":", ")+"Task: "+taskProp.Value.name;
                                break;
                                }
                            }
                        }
                    // Throwing here cancels the delete, so the owned dependency rows below are not
                    // touched.
                    throw new InvalidPluginExecutionException("Cannot delete task. "+taskNames+" relies on this task. Go to Task Dependency setup and change dependencies.");
                    }
                //delete Predecessor
                RetrieveMultipleResponse recTaskDependencies = TaskDependencies(projectProperty.Value.Value, taskProperty.Value.Value);
                if(recTaskDependencies!=null && recTaskDependencies.BusinessEntityCollection.BusinessEntities.Count>0)
                    {
                    KeyProperty depProperty = new KeyProperty();
                    foreach (DynamicEntity dEntitiy in recTaskDependencies.BusinessEntityCollection.BusinessEntities)
                        {
                        foreach (Property prop in dEntitiy.Properties)
                            {
                            // Each row's own key is needed because Delete takes the entity name
                            // and id rather than the entity.
                            if (prop.Name == "obvaza_q_projecttaskdependencyid")
                                {
                                depProperty = (KeyProperty)prop;
                                break;
                                }
                            }
                        // Each row is deleted by a separate call; a failing call throws out of
                        // Execute and stops the loop.
                        serviceWrapper.Delete("obvaza_q_projecttaskdependency",depProperty.Value.Value);
                        }
                    }
                }
            }
        /// <summary>
        /// Finds dependency rows in the project whose obvaza_dependenttaskid is this task. A failed
        /// request is logged and rethrown.
        /// </summary>
        RetrieveMultipleResponse CheckTaskDependencies(Guid projectId, Guid taskId)
            {
            try
                {
                // The two conditions are combined with And, so a row in another project that
                // mentions the same task is not matched.
                QueryExpression qViewFetch = new QueryExpression();
                //Projection
                qViewFetch.EntityName = "obvaza_q_projecttaskdependency";
                // All columns are returned, although Execute reads only the obvaza_projecttaskid
                // lookup from these rows.
                qViewFetch.ColumnSet = new AllColumns();
                qViewFetch.Criteria = new FilterExpression();
                qViewFetch.Criteria.FilterOperator = LogicalOperator.And;
                ConditionExpression projectCondition = new ConditionExpression();
                projectCondition.AttributeName = "obvaza_projectid";
                projectCondition.Operator = ConditionOperator.Equal;
                projectCondition.Values = new object[] { projectId };

                ConditionExpression taskCondition = new ConditionExpression();
                taskCondition.AttributeName = "obvaza_dependenttaskid";
                taskCondition.Operator = ConditionOperator.Equal;
                taskCondition.Values = new object[] { taskId };

                qViewFetch.Criteria.Conditions.AddRange(new ConditionExpression[] { projectCondition, taskCondition });

                RetrieveMultipleRequest fetch = new RetrieveMultipleRequest();
                fetch.Query = qViewFetch;
                fetch.ReturnDynamicEntities = true;
                // The as cast yields null for any other response type, which is why Execute checks
                // for null before reading the collection.
                return serviceWrapper.Execute(fetch) as RetrieveMultipleResponse;
                }
            catch (SoapException e)
                {
                // The error is logged and rethrown, so the delete does not go ahead unchecked.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name +
                e.Detail.InnerText + " =:= " + e.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                // A bare throw keeps the original stack trace for the platform's error handling.
                throw;
                }
            catch (Exception e)
                {
                // Non-SOAP errors are logged without detail text, using only the exception's own
                // string.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name +
                e.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
                }
            }
        /// <summary>
        /// Finds dependency rows in the project whose obvaza_projecttaskid is this task, which are the
        /// rows this task owns. Failures are logged and rethrown.
        /// </summary>
        RetrieveMultipleResponse TaskDependencies(Guid projectId, Guid taskId)
            {
            try
                {
                // Same query shape as CheckTaskDependencies, but the task filter is on
                // obvaza_projecttaskid, selecting rows owned by the task instead of rows that rely
                // on it.
                QueryExpression qViewFetch = new QueryExpression();
                //Projection
                qViewFetch.EntityName = "obvaza_q_projecttaskdependency";
                qViewFetch.ColumnSet = new AllColumns();
                qViewFetch.Criteria = new FilterExpression();
                qViewFetch.Criteria.FilterOperator = LogicalOperator.And;
                ConditionExpression projectCondition = new ConditionExpression();
                projectCondition.AttributeName = "obvaza_projectid";
                projectCondition.Operator = ConditionOperator.Equal;
                projectCondition.Values = new object[] { projectId };

                ConditionExpression taskCondition = new ConditionExpression();
                // This column is the lookup that Execute reads for task names when blocking, so
                // here it matches rows whose owner is the deleted task.
                taskCondition.AttributeName = "obvaza_projecttaskid";
                taskCondition.Operator = ConditionOperator.Equal;
                taskCondition.Values = new object[] { taskId };

                qViewFetch.Criteria.Conditions.AddRange(new ConditionExpression[] { projectCondition, taskCondition });

                RetrieveMultipleRequest fetch = new RetrieveMultipleRequest();
                fetch.Query = qViewFetch;
                fetch.ReturnDynamicEntities = true;
                // A null result skips the deletion loop in Execute, as does an empty collection.
                return serviceWrapper.Execute(fetch) as RetrieveMultipleResponse;
                }
            catch (SoapException e)
                {
                // The method name is joined directly to the SOAP detail text with no separator,
                // then the full exception follows after " =:= ".
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name +
                e.Detail.InnerText + " =:= " + e.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
                }
            catch (Exception e)
                {
                // Logged as an error entry with the same 0 argument as the other handlers, then
                // rethrown so the delete does not go ahead.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name +
                e.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                throw;
                }
            }
        #endregion
        }
    }
