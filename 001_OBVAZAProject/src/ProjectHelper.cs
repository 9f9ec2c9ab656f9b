/*
 * Provides static helpers for project scheduling and license checks against the CRM web services.
 * BusinessClosure expands the organization's business-closure calendar into one ClosureDays entry
 * per closed day. CalcDayOfWeek and CalcDuration take that list and stretch a count of working
 * days into calendar days, given how many days per week are worked. CustomerTaxValue reads a
 * customer's obvaza_taxvalue, and CheckExpiry repeats the license and trial tests of the new
 * project page but returns a flag instead of redirecting. BusinessClosure and CheckExpiry catch
 * their own failures: the first then returns an empty list, the second true.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;
using AjaxControlToolkit;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using BRIVELIX.WebServiceWrapper.Metadata.AttributeTypes;
using BRIVELIX.WebServiceWrapper.Common;
using System.Runtime.Serialization.Formatters.Binary;

using System.Diagnostics;


namespace OBVAZA.Project
{
	/// <summary>
    /// Class to contain helpful methods for the project plugins for CRM.
    /// </summary>
    public class ProjectHelper
    {
        /// <summary>
        /// Returns one entry per closed day for closure rules starting at or after
        /// ProjectStartDate. It reads the organization's businessclosurecalendarid through WhoAmI
        /// and a Retrieve of the organization, then loads that calendar with all columns and walks
        /// its rules.
        /// </summary>
        public static ArrayList BusinessClosure(DateTime ProjectStartDate, CrmWrapper serviceWrapper)
        {
            try
            {
                ArrayList closures = new ArrayList();

                WhoAmIRequest wUserRequest = new WhoAmIRequest();
                WhoAmIResponse wUserResponse =
                    (WhoAmIResponse)serviceWrapper.crmService.Execute(wUserRequest);

                TargetRetrieveOrganization org = new TargetRetrieveOrganization();
                org.EntityId = wUserResponse.OrganizationId;

                RetrieveRequest retrieve = new RetrieveRequest();
                retrieve.Target = org;
                retrieve.ColumnSet = new ColumnSet(new string[] { "businessclosurecalendarid" });
                RetrieveResponse retrieved = (RetrieveResponse)serviceWrapper.crmService.Execute(retrieve);

                organization organization = (organization)retrieved.BusinessEntity;
                calendar cal = (calendar)serviceWrapper.crmService.Retrieve(EntityName.calendar.ToString(), organization.businessclosurecalendarid.Value, new AllColumns());
               
                foreach (calendarrule cr in cal.calendarrules)
                {
                    // The filter compares the rule start in universal time, while the stored dates
                    // below are in user time.
                    if (cr.starttime.UniversalTime >= ProjectStartDate)
                    {
                        // Rule duration is in minutes, cut to whole days by integer division; 4320
                        // gives 3, and anything under 1440 gives 0.
                        int noOfDays = cr.duration.Value / 1440;
                        DateTime closeDate = cr.starttime.UserTime;
                        // ClosureDays is a value type, since its fields are assigned without new,
                        // so each Add stores its own boxed copy.
                        ClosureDays closure;


                        // The start day is always added, so a rule shorter than a day still yields
                        // one entry.
                        closure.closeDate = closeDate;
                        closure.name = cr.name;
                        closures.Add(closure);

                        // Adds one entry for each further day; a rule from 24 December with
                        // duration 4320 yields 24, 25 and 26 December, all with the rule's name.
                        for (int i = 1; i < noOfDays; i++)
                        {
                            closeDate = closeDate.AddDays(1);
                            ClosureDays Nextclosure;
                            Nextclosure.closeDate = closeDate;

                            Nextclosure.name = cr.name;
                            closures.Add(Nextclosure);

                        }
                    }
                }


                return closures;

            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // Logs the fault detail, or the message when there is no detail, and returns an
                // empty list so callers see no closures.
                JobHelper.AddLogItem(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + (e.Detail == null ? e.Message : e.Detail.InnerText) + " =:= " + e.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                return new ArrayList();
            }            
            catch (Exception e)
            {
                JobHelper.AddLogItem(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + e.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                return new ArrayList();
            }
        }

        /// <summary>
        /// The customer's (account or contact) own obvaza_taxvalue, as the InvoiceTaxAndTotal plug-in
        /// reads it; rate when the customer has none.
        /// </summary>
        public static decimal CustomerTaxValue(CrmWrapper serviceWrapper, string entityName, Guid id, decimal rate)
        {
            // Queries the given entity by its key attribute, built as entityName plus "id"
            // (accountid for account), asking only for obvaza_taxvalue and returning dynamic
            // entities.
            QueryByAttribute customerTax = new QueryByAttribute { EntityName = entityName, ColumnSet = new ColumnSet(new string[] { "obvaza_taxvalue" }), Attributes = new string[] { entityName + "id" }, Values = new object[] { id } };
            foreach (DynamicEntity customer in ((RetrieveMultipleResponse)serviceWrapper.crmService.Execute(new RetrieveMultipleRequest { Query = customerTax, ReturnDynamicEntities = true })).BusinessEntityCollection.BusinessEntities)
                foreach (Property property in customer.Properties)
                    if (property is CrmFloatProperty)
                        rate = (decimal)((CrmFloatProperty)property).Value.Value;
            // Every float property found overwrites rate, so with several the last one read wins;
            // with no matching row or no float property, the passed rate comes back unchanged.
            return rate;
        }

        /// <summary>
        /// Turns value working days from start into a count of calendar days. For DaysInWeek n from
        /// 1 to 6, Monday through the nth weekday are working days. 7 makes every day a working
        /// day, and any other value works Monday to Friday, as 5 does.
        /// </summary>
        public static int CalcDayOfWeek(ArrayList Closures, int DaysInWeek, int value, DateTime start)
        {
            // The bound is re-read each pass, so each non-working or closed day raises value and
            // pushes the loop one day further. Example: DaysInWeek 5, value 3, start on a Friday;
            // Saturday and Sunday raise value to 5, the loop also visits Monday and Tuesday, and 5
            // is returned.
            for (int i = 0; i < value; i++)
            {
                DateTime d = start.AddDays(i);
                DateTime dt=new DateTime();
                bool IsClosed = false;
                bool AddDay = true;

                // Marks the day closed when any closure falls on the same date; this scan runs
                // through the whole list.
                for (int j = 0; j < Closures.Count; j++)
                {
                    dt = ((ClosureDays)Closures[j]).closeDate;

                    if (d.Date == dt.Date)
                    {
                        IsClosed = true;
                    }
                }
                if ((DaysInWeek == 1))
                {
                    if (((d.DayOfWeek == DayOfWeek.Tuesday) || (d.DayOfWeek == DayOfWeek.Wednesday) || (d.DayOfWeek == DayOfWeek.Thursday) || (d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        value = value + 1;

                        // A closed day that is already a non-working day clears AddDay, so it adds
                        // only one day, not two.
                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 2))
                {
                    if (((d.DayOfWeek == DayOfWeek.Wednesday) || (d.DayOfWeek == DayOfWeek.Thursday) || (d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        value = value + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                    
                }
                else if ((DaysInWeek == 3))
                {
                    if (((d.DayOfWeek == DayOfWeek.Thursday) || (d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        value = value + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 4))
                {
                    if (((d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        value = value + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 5))
                {
                    if (((d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        value = value + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 6) )
                {
                    if ((d.DayOfWeek == DayOfWeek.Sunday))
                    {
                        value = value + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if (((DaysInWeek == 7)))
                {
                }
                else if (d.DayOfWeek == DayOfWeek.Saturday || (d.DayOfWeek == DayOfWeek.Sunday))
                {
                        value = value + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                }

                // A closed working day adds one day; with DaysInWeek 7, value 3 and a closure on
                // the second day, value becomes 4 and the fourth day is visited.
                if (AddDay)
                {
                    if (IsClosed)
                    {
                        value = value + 1;
                    }                    
                }
               
            }
            return value;
        }

        /// <summary>
        /// Performs the same calculation as CalcDayOfWeek and returns duration working days as
        /// calendar days from start, with the same rules for DaysInWeek and closures.
        /// </summary>
        public static int CalcDuration(ArrayList Closures, int DaysInWeek, int duration, DateTime start)
        {            
            for (int i = 0; i < duration; i++)
            {
                DateTime d = start.AddDays(i);
                DateTime dt = new DateTime();
                bool IsClosed = false;
                bool AddDay = true;
  
                for (int j = 0; j < Closures.Count; j++)
                {
                    dt = ((ClosureDays)Closures[j]).closeDate;

                    if (d.Date == dt.Date)
                    {
                        IsClosed = true;
                        // Stopping at the first date match gives the same IsClosed result as
                        // scanning the whole list.
                        break;
                    }
                }
                if ((DaysInWeek == 1))
                {
                    if (((d.DayOfWeek == DayOfWeek.Tuesday) || (d.DayOfWeek == DayOfWeek.Wednesday) || (d.DayOfWeek == DayOfWeek.Thursday) || (d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        duration = duration + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 2))
                {
                    if (((d.DayOfWeek == DayOfWeek.Wednesday) || (d.DayOfWeek == DayOfWeek.Thursday) || (d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        duration = duration + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }

                }
                else if ((DaysInWeek == 3))
                {
                    if (((d.DayOfWeek == DayOfWeek.Thursday) || (d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        duration = duration + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 4))
                {
                    if (((d.DayOfWeek == DayOfWeek.Friday) || (d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        duration = duration + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 5))
                {
                    if (((d.DayOfWeek == DayOfWeek.Saturday) || (d.DayOfWeek == DayOfWeek.Sunday)))
                    {
                        duration = duration + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if ((DaysInWeek == 6))
                {
                    if ((d.DayOfWeek == DayOfWeek.Sunday))
                    {
                        duration = duration + 1;

                        if (IsClosed == true)
                        {
                            AddDay = false;
                        }
                    }
                }
                else if (((DaysInWeek == 7)))
                {
                }
                else if (d.DayOfWeek == DayOfWeek.Saturday || (d.DayOfWeek == DayOfWeek.Sunday))
                {
                    duration = duration + 1;

                    if (IsClosed == true)
                    {
                        AddDay = false;
                    }
                }		
                // A closed working day extends the span by one; a closed non-working day was
                // already counted above.
                if (AddDay)
                {
                    if (IsClosed)
                    {
                        duration = duration + 1;
                    }
                }                
            }
            return duration;
        }

        /// <summary>
        /// Returns true when project creation should be blocked and false when it may proceed;
        /// callers get no detail on which test failed.
        /// </summary>
        public static bool CheckExpiry(CrmWrapper serviceWrapper)
        {
            try
            {
                obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(serviceWrapper);

                if (settings != null)
                {
                    bool custom_License = false;
                    try
                    {
                        // When the obvaza_customsettings entity can be retrieved, the method
                        // returns false at once, before the key or trial is looked at. Any
                        // retrieve failure falls through to the tests below.
                        RetrieveEntityRequest id = new RetrieveEntityRequest();
                        id.RetrieveAsIfPublished = true;
                        id.LogicalName = "obvaza_customsettings";
                        id.EntityItems = EntityItems.EntityOnly;
                        RetrieveEntityResponse res_id = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(id);
                        EntityMetadata em1 = res_id.EntityMetadata;
                        custom_License = true;
                        return false;

                    }
                    catch
                    {
                        custom_License = false;
                    }


                    // With a key, true comes from an org-name mismatch or more users than
                    // licensedUsers in the license period, otherwise false. The license end date
                    // is not compared in this method.
                    if (settings.obvaza_licensekey != null && settings.obvaza_licensekey != "")
                    {
                        JobHelper.UserDateFormatString(serviceWrapper);
                        License licenseTemplate = new License();
                        new BinaryFormatter();
                        long length = 0L;
                        MemoryStream serializationStream = new MemoryStream();
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize((Stream)serializationStream, licenseTemplate);
                        length = serializationStream.Length;
                        serializationStream.GetBuffer();


                        String str = settings.obvaza_licensekey;
                        try
                        { 
                            // Uses the same length:base64 layout as the new project page; any
                            // decode, deserialize, cast or CRM failure returns true.
                            String deCryptKey = JobHelper.Decrypt(str);

                            int index = deCryptKey.IndexOf(':');
                            length = Convert.ToInt32(deCryptKey.Substring(0, index));

                            Byte[] arr = Convert.FromBase64String(deCryptKey.Substring(index + 1));

                            MemoryStream serializationStream1 = new MemoryStream(arr, 0, (int)length);

                            formatter = new BinaryFormatter();

                            object obj = formatter.Deserialize(serializationStream1);
                            License license = (License)obj;


                        WhoAmIRequest wUserRequest = new WhoAmIRequest();
                        WhoAmIResponse wUserResponse =
                            (WhoAmIResponse)serviceWrapper.crmService.Execute(wUserRequest);


                        ColumnSet cols = new ColumnSet();
                        cols.Attributes = new string[] { "name" };
                        organization org =
                            (organization)serviceWrapper.crmService.Retrieve(EntityName.organization.ToString(), wUserResponse.OrganizationId, cols);

                        // Compares the organization names case-insensitively, as the new project
                        // page does.
                        if (org.name.ToLower() != license.OrgName.ToLower())
                            return true;

                        // custom_License is always false when execution gets here, since a true
                        // value returned above, so the user count always applies.
                        if (custom_License == false)
                        {
                            int CurrentUsers = JobHelper.GetUserCount(license.startDate, license.endDate, serviceWrapper);
                            if (CurrentUsers > license.licensedUsers)
                                return true;
                        }
                        
                        

                        return false;
                        }
                        catch
                        { return true; }
                    }
                    else
                    {
                            // In the trial branch, only the user count in the thirty-day window
                            // from the settings creation date decides the result.
                            DateTime startDate = DateTime.Now;
                        TimeSpan span = startDate.Subtract(settings.createdon.UserTime);


                            if (custom_License == false)
                            {
                                // A creation on 10 March at 14:20 gives a window from 10 March
                                // 00:00:00 to 9 April 23:59:59.
                                DateTime startDateUTC = settings.createdon.UserTime;
                                startDateUTC = new DateTime(startDateUTC.Year, settings.createdon.UserTime.Month, settings.createdon.UserTime.Day, 0, 0, 0);
                                DateTime endDateUTC = startDateUTC.AddDays(30);
                                endDateUTC = new DateTime(endDateUTC.Year, endDateUTC.Month, endDateUTC.Day, 23, 59, 59);

                                int CurrentUsers = JobHelper.GetUserCount(startDateUTC, endDateUTC, serviceWrapper);
                                // More than five users in the window gives true; five or fewer
                                // give false.
                                if (CurrentUsers > 5)
                                    return true;

                            }
                
                        
                        return false;
                    }
                }
                // Reached only when no settings record exists, which counts as blocked.
                return true;
            }

            catch
            {
                // Any failure, including reading the settings, counts as blocked.
                return true;
            }


        }
}

}
