/*
 * Numbers new project, task, job and risk records from text counters kept on the first
 * obvaza_qprojectsettings record. Execute takes a process-wide lock and reads the settings. It
 * picks the counter field by the target's entity name and adds one to the number after the last
 * hyphen. It writes the new value to the created record, found through the output parameter "id",
 * and then stores the value back on the settings record. Errors are logged with a progress code as
 * the event ID and rethrown, and finally releases the lock on every path.
 */
using System;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;
using System.Reflection;

namespace OBVAZA.ProjectPlugins
{
    /// <summary>
    /// Plugin that numbers new projects, tasks, jobs and risks from counters kept in the first
    /// obvaza_qprojectsettings record. It writes the number to the new record and then stores it back
    /// as the last number used.
    /// </summary>
    public class getProjectJobNumbers : IPlugin
    {
        // Held from reading a counter to storing the next one, so records created at the same time
        // in this process are numbered one after the other.
        private static readonly object CounterLock = new object();

        public void Execute(IPluginExecutionContext context)
        {
            DynamicEntity entity = null;
            int lineNumber = 0;
            // Enter is called before try, so the Exit in finally runs only once the lock is
            // actually held.
            System.Threading.Monitor.Enter(CounterLock);
            try
            {
                lineNumber = 1;
                ICrmService serviceWrapper = context.CreateCrmService(true);

                lineNumber = 2;
                // The entity name of Target picks both the counter field and the record type that
                // gets updated. A Target that is not a DynamicEntity leaves entity null, and the
                // first read of entity.Name throws into the catch.
                entity = context.InputParameters.Properties["Target"] as DynamicEntity;

                lineNumber = 3;

                #region jobs
                /* obtener el dato guardado del proyecto*/
                lineNumber = 7;
                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.EntityName = "obvaza_qprojectsettings";

                RetrieveMultipleRequest retrieve = new RetrieveMultipleRequest();
                retrieve.Query = query;
                retrieve.ReturnDynamicEntities = true;

                // The query has no filter or sort, so when several settings records exist, the one
                // the service returns first holds the counters.
                RetrieveMultipleResponse retrieved = (RetrieveMultipleResponse)serviceWrapper.Execute(retrieve);
                DynamicEntity dynSettings = null;

                lineNumber = 8;
                // With no settings record, nothing is numbered and no error is raised. Unlike
                // JobHelper.GetCustomSettings, this code does not create the record.
                if (retrieved.BusinessEntityCollection.BusinessEntities.Count > 0)
                {
                    dynSettings = retrieved.BusinessEntityCollection.BusinessEntities[0] as DynamicEntity;

                    /* obtener el dato guardado del proyecto */
                    lineNumber = 12;

                    // Counters are stored as "PREFIX-NUMBER". The last part is the last number
                    // used and the parts before it are the prefix.
                    string[] counterParts = new string[2];
                    // For an entity name that no branch matches, counterParts keeps its two null
                    // entries. Convert.ToInt32(null) gives 0, the issued value becomes "-1", no
                    // record branch below matches either, and the settings update carries only its
                    // key.
                    lineNumber = 13;
                    if (entity.Name == "obvaza_q_project")
                    {
                        lineNumber = 15;
                        if (dynSettings.Properties.Contains("obvaza_projectnumber")
                            && dynSettings["obvaza_projectnumber"] != null)
                        {
                            lineNumber = 17;
                            // With more than one hyphen, the last part is the number and the
                            // parts before it are the prefix.
                            if (dynSettings["obvaza_projectnumber"].ToString().IndexOf("-") != -1)
                                counterParts = dynSettings["obvaza_projectnumber"].ToString().Split('-');
                            else
                            {
                                // A counter without a hyphen is treated entirely as prefix.
                                // Projects restart from 0001, so a stored "PRJ" issues "PRJ-2",
                                // while tasks, jobs and risks restart from 1000 and issue values
                                // such as "TSK-1001".
                                string prefix = dynSettings["obvaza_projectnumber"].ToString();
                                counterParts = new string[] { prefix, "0001" };
                            }

                            lineNumber = 18;
                        }
                        else
                        {
                            lineNumber = 21;
                            // Used when the field is missing or null, so the first project number
                            // issued is "PRJ-1001". The task, job and risk defaults below work the
                            // same way, with their own prefixes.
                            counterParts = new string[] { "PRJ", "1000" };
                            lineNumber = 22;
                        }
                    }
                    else if (entity.Name == "obvaza_q_projecttask")
                    {
                        if (
                            dynSettings.Properties.Contains("obvaza_tasknumber")
                            && dynSettings["obvaza_tasknumber"] != null)
                        {
                            lineNumber = 17;
                            if (dynSettings["obvaza_tasknumber"].ToString().IndexOf("-") != -1)
                                counterParts = dynSettings["obvaza_tasknumber"].ToString().Split('-');
                            else
                            {
                                string prefix = dynSettings["obvaza_tasknumber"].ToString();
                                counterParts = new string[] { prefix, "1000" };
                            }

                            lineNumber = 18;
                        }
                        else
                        {
                            lineNumber = 21;
                            counterParts = new string[] { "TSK", "1000" };
                            lineNumber = 22;                            
                        }
                    }
                    else if (entity.Name == "obvaza_q_projectjob")
                    {
                        if (
                            dynSettings.Properties.Contains("obvaza_projectjobnumber")
                            && dynSettings["obvaza_projectjobnumber"] != null)
                        {
                            lineNumber = 17;
                            if (dynSettings["obvaza_projectjobnumber"].ToString().IndexOf("-") != -1)
                                counterParts = dynSettings["obvaza_projectjobnumber"].ToString().Split('-');
                            else
                            {
                                string prefix = dynSettings["obvaza_projectjobnumber"].ToString();
                                counterParts = new string[] { prefix, "1000" };
                            }

                            lineNumber = 18;
                        }
                        else
                        {
                            lineNumber = 21;
                            counterParts = new string[] { "PJB", "1000" };
                            lineNumber = 22;
                        }
                    }
                    else if (entity.Name == "obvaza_qprojectrisk")
                    {
                        if (
                           dynSettings.Properties.Contains("obvaza_risknumber")
                           && dynSettings["obvaza_risknumber"] != null)
                        {
                            if (dynSettings["obvaza_risknumber"].ToString().IndexOf("-") != -1)
                                counterParts = dynSettings["obvaza_risknumber"].ToString().Split('-');
                            else
                            {
                                string prefix = dynSettings["obvaza_risknumber"].ToString();
                                counterParts = new string[] { prefix, "1000" };
                            }
                        }
                        else
                        {
                            counterParts = new string[] { "RSK", "1000" };
                        }
                    }

                    lineNumber = 23;
                    // Throws if the part after the hyphen is not an integer. In that case nothing
                    // is updated, and the error is logged and rethrown.
                    int number = Convert.ToInt32(counterParts[counterParts.Length - 1]);
                    number++;
                    // Rejoins every part except the last as the prefix and appends the incremented
                    // number without padding. For example, "AB-CD-0042" splits into three parts
                    // and becomes "AB-CD-43".
                    string issuedNumber = string.Join("-", counterParts, 0, counterParts.Length - 1) + "-" + number.ToString();

                    lineNumber = 24;
                    // Only the changed counter and the key are sent, so other settings fields are
                    // left as they are.
                    DynamicEntity settingsUpdate = new DynamicEntity();
                    settingsUpdate.Name = "obvaza_qprojectsettings";

                    lineNumber = 25;
             
                        // Each branch writes the same issuedNumber to its counter field on the
                        // settings record and to the matching number field on the new record.
                        if (entity.Name == "obvaza_q_project")
                        {
                            lineNumber = 26;
                            StringProperty counterProperty = new StringProperty();
                            counterProperty.Name = "obvaza_projectnumber";
                            counterProperty.Value = issuedNumber;
                            settingsUpdate.Properties.Add(counterProperty);

                            #region update_project

                            lineNumber = 27;
                            DynamicEntity recordUpdate = new DynamicEntity();
                            recordUpdate.Name = "obvaza_q_project";

                            StringProperty numberProperty = new StringProperty();
                            numberProperty.Name = "obvaza_projectnumber";
                            numberProperty.Value = issuedNumber;

                            KeyProperty recordKey = new KeyProperty();
                            recordKey.Name = "obvaza_q_projectid";
                            recordKey.Value = new Key();
                            // The output parameter "id" holds the id of the record just created,
                            // and its text is parsed back into a Guid to address the update.
                            recordKey.Value.Value = new Guid(context.OutputParameters.Properties["id"].ToString());

                            recordUpdate.Properties.Add(recordKey);
                            recordUpdate.Properties.Add(numberProperty);
                            // The new record is updated before the counter is saved. If the
                            // settings update below fails, the record keeps its number while the
                            // stored counter does not advance, so the next record is issued the
                            // same value.
                            serviceWrapper.Update(recordUpdate);
                            #endregion
                        }
                        else if (entity.Name == "obvaza_q_projecttask")
                        {
                            StringProperty counterProperty = new StringProperty();
                            counterProperty.Name = "obvaza_tasknumber";
                            counterProperty.Value = issuedNumber;
                            settingsUpdate.Properties.Add(counterProperty);

                            #region update_task
                            lineNumber = 27;
                            DynamicEntity recordUpdate = new DynamicEntity();
                            recordUpdate.Name = "obvaza_q_projecttask";

                            StringProperty numberProperty = new StringProperty();
                            numberProperty.Name = "obvaza_tasknumber";
                            numberProperty.Value = issuedNumber;

                            KeyProperty recordKey = new KeyProperty();
                            recordKey.Name = "obvaza_q_projecttaskid";
                            recordKey.Value = new Key();
                            recordKey.Value.Value = new Guid(context.OutputParameters.Properties["id"].ToString());

                            recordUpdate.Properties.Add(recordKey);
                            recordUpdate.Properties.Add(numberProperty);
                            serviceWrapper.Update(recordUpdate);
                            #endregion
                        }
                        else if (entity.Name == "obvaza_q_projectjob")
                        {
                            StringProperty counterProperty = new StringProperty();
                            counterProperty.Name = "obvaza_projectjobnumber";
                            counterProperty.Value = issuedNumber;
                            settingsUpdate.Properties.Add(counterProperty);

                            #region update_job
                            lineNumber = 27;
                            DynamicEntity recordUpdate = new DynamicEntity();
                            recordUpdate.Name = "obvaza_q_projectjob";

                            StringProperty numberProperty = new StringProperty();
                            numberProperty.Name = "obvaza_projectjobnumber";
                            numberProperty.Value = issuedNumber;

                            KeyProperty recordKey = new KeyProperty();
                            recordKey.Name = "obvaza_q_projectjobid";
                            recordKey.Value = new Key();
                            recordKey.Value.Value = new Guid(context.OutputParameters.Properties["id"].ToString());

                            recordUpdate.Properties.Add(recordKey);
                            recordUpdate.Properties.Add(numberProperty);
                            serviceWrapper.Update(recordUpdate);
                            #endregion
                        }
                        else if (entity.Name == "obvaza_qprojectrisk")
                        {
                            StringProperty counterProperty = new StringProperty();
                            counterProperty.Name = "obvaza_risknumber";
                            counterProperty.Value = issuedNumber;
                            settingsUpdate.Properties.Add(counterProperty);

                            #region update_risk
                            lineNumber = 281;
                            DynamicEntity recordUpdate = new DynamicEntity();
                            recordUpdate.Name = "obvaza_qprojectrisk";

                            StringProperty numberProperty = new StringProperty();
                            numberProperty.Name = "obvaza_risknumber";
                            numberProperty.Value = issuedNumber;

                            KeyProperty recordKey = new KeyProperty();
                            recordKey.Name = "obvaza_qprojectriskid";
                            recordKey.Value = new Key();
                            recordKey.Value.Value = new Guid(context.OutputParameters.Properties["id"].ToString());

                            recordUpdate.Properties.Add(recordKey);
                            recordUpdate.Properties.Add(numberProperty);
                            serviceWrapper.Update(recordUpdate);

                            #endregion
                        }

                    lineNumber = 28;
                    KeyProperty key = new KeyProperty();
                    key.Name = "obvaza_qprojectsettingsid";
                    // The key taken from the retrieved settings record points the update at that
                    // same record.
                    key.Value = (Key)dynSettings["obvaza_qprojectsettingsid"];
                    settingsUpdate.Properties.Add(key);

                    lineNumber = 29;
                    // The save happens while CounterLock is still held, so the next caller in this
                    // process reads the value just stored.
                    serviceWrapper.Update(settingsUpdate);

                    lineNumber = 30;
                       
                }
                #endregion
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Adds the text of the fault's Detail node to the log ahead of the full exception
                // text.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType + "."
                    + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText +
                    " =:= " + ex.ToString(), lineNumber, System.Diagnostics.EventLogEntryType.Error);
                // Rethrown so the failure reaches the caller, unlike CreateProjectTask, which only
                // logs.
                throw;
            }
            catch (Exception e)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType + "."
                    + MethodInfo.GetCurrentMethod().Name + e.ToString(), lineNumber, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
            finally
            {
                // Runs on success and on every rethrow, so a failed numbering never leaves the
                // lock held.
                System.Threading.Monitor.Exit(CounterLock);
            }
        }
    }
}
