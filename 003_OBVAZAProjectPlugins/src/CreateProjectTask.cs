/*
 * Sets a project task's start and end dates from its project's start date and the task's duration
 * in working days. Execute takes the task id from the post-image, loads the task, then loads its
 * project. It sets ProjectStartDate and refills Closures through BusinessClosure, then calls
 * CalcDuration, which checks every calendar day against that list; this order matters because
 * BusinessClosure filters rules by ProjectStartDate, which must already be set. The project's
 * start date and the computed end date are written back on the loaded task record. Any error is
 * written to the event log and not rethrown, so this plugin never fails the operation that
 * triggered it.
 */
using System;
using System.Collections;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using System.Reflection;
using Microsoft.Crm.SdkTypeProxy;
using OBVAZA.ProjectPlugins.Properties;

namespace OBVAZA.ProjectPlugins
{
    /// <summary>
    /// The plugin keeps state in instance fields, so values from one Execute remain on the object
    /// for the next call. Closures and ProjectStartDate are reset on each run that reaches the date
    /// calculation.
    /// </summary>
    public class CreateProjectTask : IPlugin
    {
        /// <summary>
        /// Holds one closed calendar day; a closure rule spanning several days adds one of these
        /// per day. Day matching compares only closeDate.Date, and name is stored alongside it.
        /// </summary>
        private struct ClosureDays
        {
            public DateTime closeDate;
            public string name;
        }
        /// <summary>
        /// Holds boxed ClosureDays values, so every read casts back with (ClosureDays).
        /// </summary>
        private ArrayList Closures = new ArrayList();
        /// <summary>
        /// Picks the working week for the day-count methods. A value from 1 to 6 makes Monday plus
        /// the following days up to that count working days (6 is Monday to Saturday), and 7 makes
        /// every day a working day. Any other value, including the int default 0 when nothing
        /// assigns it, means Monday to Friday.
        /// </summary>
        private int DaysInWeek;
        /// <summary>
        /// The project's stored start date as text. BusinessClosure parses it with DateTime.Parse
        /// to choose which closure rules count, so it has to be set before that call.
        /// </summary>
        private string ProjectStartDate = "";        
        
        public void Execute(IPluginExecutionContext context)
        {
            // Progress marker passed to AddLogItem as the event ID. 0 means the failure came
            // before the image was scanned, 4 during the key scan, and 5 after it.
            int Line = 0;

            try
            {
                // The true argument runs the calls as the user in the context, so that user's
                // rights apply to every retrieve and update below.
                ICrmService serviceWrapper = context.CreateCrmService(true);

                DynamicEntity entity = context.InputParameters.Properties["Target"] as DynamicEntity;

                // The task id comes from the post-image registered as "ProjectTaskIMG". If that
                // image is missing, taskImage is null and the loop below throws into the catch.
                DynamicEntity taskImage = context.PostEntityImages["ProjectTaskIMG"] as DynamicEntity;

                KeyProperty taskKey = null;
                Line = 4;
                // Every column is checked. If the key column is absent, taskKey stays null and the
                // method ends without changing anything.
                foreach (Property column in taskImage.Properties)
                {
                    if (column.Name == "obvaza_q_projecttaskid")
                    {
                        taskKey = (KeyProperty)column;
                    }
                }

                Line = 5;

                if (taskKey != null)
                {
                    DynamicEntity tarea = null;
                    // All columns are loaded because the loaded record itself becomes the update
                    // payload further down, so every returned column is sent back together with
                    // the new dates.
                    var taskRetrieveTarget = new TargetRetrieveDynamic
                    {
                        EntityName = "obvaza_q_projecttask",
                        EntityId = taskKey.Value.Value
                    };

                    var taskRetrieveRequest = new RetrieveRequest
                    {
                        Target = taskRetrieveTarget,
                        ColumnSet = new AllColumns(),
                        ReturnDynamicEntities = true
                    };

                    var taskRetrieveResponse = (RetrieveResponse)serviceWrapper.Execute(taskRetrieveRequest);
                    tarea = taskRetrieveResponse.BusinessEntity as DynamicEntity;


                    LookupProperty taskProject = null;

                    CrmNumberProperty duration = new CrmNumberProperty();
                    duration.Value.Value = 0;
                    // The duration keeps its default when the task has no obvaza_duration value, and
                    // the project lookup stays null when the task has no project.
                    foreach (Property column in tarea.Properties)
                    {
                        if (column.Name == "obvaza_taskprojectid")
                        {
                            taskProject = (LookupProperty)column;
                        }
                        else if (column.Name == "obvaza_duration")
                        {
                            duration = (CrmNumberProperty)column;
                        }
                    }

                    // A task without a project lookup is left as it is.
                    if (taskProject != null)
                    {
                        DynamicEntity proyecto = null;

                        var retrieveTarget = new TargetRetrieveDynamic
                        {
                            EntityName = "obvaza_q_project",
                            EntityId = taskProject.Value.Value
                        };

                        var projRetrieveRequest = new RetrieveRequest
                        {
                            Target = retrieveTarget,
                            ColumnSet = new AllColumns(),
                            ReturnDynamicEntities = true
                        };

                        var projectRetrieveResponse = (RetrieveResponse)serviceWrapper.Execute(projRetrieveRequest);
                        proyecto = projectRetrieveResponse.BusinessEntity as DynamicEntity;

                        CrmDateTimeProperty startDate = null;
                        // Only the first obvaza_startdate column is used. If the project has no start
                        // date, startDate stays null and the next use throws into the catch.
                        foreach (Property column in proyecto.Properties)
                        {
                            if (column.Name == "obvaza_startdate")
                            {
                                startDate = (CrmDateTimeProperty)column;
                                break;
                            }
                        }

                        // value starts as the working-day count and is replaced below by the
                        // calendar-day count that CalcDuration returns.
                        int value = duration.Value.Value;               
                        
                        // Turns a count of working days into a count of calendar days. Example
                        // with the default week (Saturday and Sunday off) and no closures: 3 days
                        // from a Friday gives 5, so the end date is the next Wednesday. The closed
                        // days come from the business closure calendar, from the project start on.
                        ProjectStartDate = startDate.Value.Value;
                        // Clearing first keeps closures from an earlier run on this same instance
                        // from being counted again, possibly for a different project.
                        Closures.Clear();
                        BusinessClosure(serviceWrapper);
                        // The start is passed in user time, and BusinessClosure also stores
                        // closure days from user time, so both sides of the date comparison are on
                        // the same local calendar.
                        value = CalcDuration(value, startDate.Value.UserTime);

                        DateTime date = new DateTime();
                        // With a count of zero the end equals the start. Either way, the start's
                        // time of day carries over into the end date.
                        if (value != 0)
                            date = startDate.Value.UserTime.AddDays(value);
                        else
                            date = startDate.Value.UserTime;
                        
                        // This is the same object that was just retrieved, not a copy, so the
                        // update sends all of the task's loaded columns along with the two dates.
                        DynamicEntity updtEntity = tarea;

                        CrmDateTimeProperty crmStart = new CrmDateTimeProperty();
                        CrmDateTimeProperty crmEnd = new CrmDateTimeProperty();
                        // The start keeps the project's stored value. The end is built from the
                        // user-time date, written in CRM's invariant "yyyy-MM-ddTHH:mm:ss" form.
                        crmStart.Value.Value = startDate.Value.Value;
                        crmEnd.Value.Value = date.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                        updtEntity.Properties["obvaza_startdate"] = crmStart.Value;
                        updtEntity.Properties["obvaza_enddate"] = crmEnd.Value;
                        // Both dates go out in one update. If it fails, the exception goes to the
                        // catch below and the task keeps its old dates.
                        serviceWrapper.Update(updtEntity);
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the declaring type, the method name and the exception text, with Line as
                // the event ID, and then returns normally. Unlike getProjectJobNumbers, the error
                // is not rethrown.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType + "."
                    + MethodInfo.GetCurrentMethod().Name + e.ToString(), Line, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Fills Closures with one entry per closed day from the organization's business closure
        /// calendar. It finds the caller's organization with WhoAmI, reads that organization's
        /// businessclosurecalendarid, loads the calendar and walks its rules. Only rules that start
        /// at or after ProjectStartDate are kept, so ProjectStartDate must be set and Closures
        /// cleared before this runs.
        /// </summary>
        private void BusinessClosure(ICrmService serviceWrapper)
        {
            try
            {
                var whoAmIReq = new WhoAmIRequest();
                WhoAmIResponse whoAmIResp = (WhoAmIResponse)serviceWrapper.Execute(whoAmIReq);

                // 2. Create a target to retrieve the organization from the micrsoft crm.
                var target = new TargetRetrieveOrganization();
                target.EntityId = whoAmIResp.OrganizationId;

                // 1. Create the RetrieveRequest object with the target and the
                //    colmn set to only get the Calendar ID
                var retrieveReq = new RetrieveRequest()
                {
                    Target = target,
                    ColumnSet = new Microsoft.Crm.Sdk.Query.ColumnSet("businessclosurecalendarid")
                };

                // 3. Issue the request to get the information needed.
                RetrieveResponse retreiveResp = (RetrieveResponse)serviceWrapper.Execute(retrieveReq);
                organization org = (organization)retreiveResp.BusinessEntity;

                // If the organization's businessclosurecalendarid is null, reading .Value throws,
                // and the rethrow below passes that exception to Execute's catch.
                var calendar = (calendar)serviceWrapper.Retrieve(EntityName.calendar.ToString(), org.businessclosurecalendarid.Value, new AllColumns());
                foreach (calendarrule closure in calendar.calendarrules)
                {
                    // Compares the rule's UTC start with the parsed project start. A rule that
                    // began before the project start is skipped entirely, even if it lasts into
                    // the project period.
                    if (closure.starttime.UniversalTime >= DateTime.Parse(ProjectStartDate))
                    {
                        // Rule duration is in minutes, and integer division by 1440 gives whole
                        // days. For example, 2880 gives 2, which records the start day and the
                        // next day. A rule under 1440 gives 0 but still records its start day.
                        int days = closure.duration.Value / 1440;
                        DateTime start = closure.starttime.UserTime;
                        ClosureDays closDay = new ClosureDays();
                        closDay.closeDate = start;
                        closDay.name = closure.name;
                        Closures.Add(closDay);
                        // Adds each day after the first. A 3-day rule starting on a Friday yields
                        // Friday, Saturday and Sunday.
                        for (int i = 1; i < days; i++)
                        {
                            start = start.AddDays(1);
                            ClosureDays closDay2 = new ClosureDays();
                            closDay2.closeDate = start;
                            closDay2.name = closure.name;
                            Closures.Add(closDay2);
                        }
                    }
                }
            }
            catch
            {
                // Rethrows with the original stack, so Execute's catch logs where the failure
                // happened.
                throw;
            }
        }

        /// <summary>
        /// Same counting as CalcDuration, except that the closure scan does not stop at the first
        /// match. The result is the same, because isClosed is only ever set to true.
        /// </summary>
        private int CalcDayOfWeek(int value, DateTime start)
        {
            for (int i = 0; i < value; i++)
            {
                DateTime day = start.AddDays(i);
                DateTime closeDate = new DateTime();
                bool isClosed = false;
                bool procesar = true;

                for (int jj = 0; jj < Closures.Count; jj++)
                {
                    closeDate = ((ClosureDays)Closures[jj]).closeDate;
                    if (day.Date == closeDate.Date)
                        isClosed = true;
                }

                #region switch days in week
                if (DaysInWeek == 1)
                {
                    if (day.DayOfWeek == DayOfWeek.Tuesday
                        || day.DayOfWeek == DayOfWeek.Wednesday
                        || day.DayOfWeek == DayOfWeek.Thursday
                        || day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 2)
                {
                    if (day.DayOfWeek == DayOfWeek.Wednesday
                        || day.DayOfWeek == DayOfWeek.Thursday
                        || day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 3)
                {
                    if (day.DayOfWeek == DayOfWeek.Thursday
                        || day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 4)
                {
                    if (day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 5)
                {
                    if (day.DayOfWeek == DayOfWeek.Saturday
                       || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 6)
                {
                    if (day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 7)
                {
                }
                else
                {
                    if (day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        value++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                #endregion

                if (procesar)
                {
                    if (isClosed)
                        value++;
                }
            }

            return value;
        }

        /// <summary>
        /// Turns a working-day count into a count of calendar days from start. Each pass examines
        /// one calendar day, and a non-working weekday or a closed day raises duration by one,
        /// which also pushes the loop bound out, so the scan continues until enough open working
        /// days are found. Example with the default week, 2 days from a Thursday with a closure on
        /// Friday: Thursday counts, Friday closed gives 3, Saturday gives 4, Sunday gives 5, Monday
        /// counts, and the result is 5. Zero or a negative count returns unchanged.
        /// </summary>
        private int CalcDuration(int duration, DateTime start)
        {
            for (int i = 0; i < duration; i++)
            {
                DateTime day = start.AddDays(i);
                DateTime closeDate = new DateTime();
                bool isClosed = false;
                bool procesar = true;

                // The search stops at the first closure with the same date, so duplicate entries
                // for a day still add only one.
                for (int jj = 0; jj < Closures.Count; jj++)
                {
                    closeDate = ((ClosureDays)Closures[jj]).closeDate;
                    if (day.Date == closeDate.Date)
                    {
                        isClosed = true;
                        break;
                    }
                }

                #region switch days in week
                // Each branch lists the non-working weekdays for its DaysInWeek value; for
                // example, 4 treats Friday, Saturday and Sunday as days off.
                if (DaysInWeek == 1)
                {
                    if (day.DayOfWeek == DayOfWeek.Tuesday
                        || day.DayOfWeek == DayOfWeek.Wednesday
                        || day.DayOfWeek == DayOfWeek.Thursday
                        || day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 2)
                {
                    if (day.DayOfWeek == DayOfWeek.Wednesday
                        || day.DayOfWeek == DayOfWeek.Thursday
                        || day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 3)
                {
                    if (day.DayOfWeek == DayOfWeek.Thursday
                        || day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 4)
                {
                    if (day.DayOfWeek == DayOfWeek.Friday
                        || day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 5)
                {
                    if (day.DayOfWeek == DayOfWeek.Saturday
                       || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 6)
                {
                    if (day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                else if (DaysInWeek == 7)
                {
                }
                else
                {
                    if (day.DayOfWeek == DayOfWeek.Saturday
                        || day.DayOfWeek == DayOfWeek.Sunday)
                    {
                        duration ++;
                        if (isClosed)
                            procesar = false;
                    }
                }
                #endregion

                // Only a closed working day reaches this increment. A closed day that is also a
                // non-working weekday has already added one above, and procesar keeps it from
                // adding a second.
                if (procesar)
                    if (isClosed)
                        duration ++;
            }

            return duration;
        }


    }
}
