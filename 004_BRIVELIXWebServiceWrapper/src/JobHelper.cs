using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using BRIVELIX.WebServiceWrapper.CrmSdk;

namespace BRIVELIX.WebServiceWrapper
{
    public class JobHelper
    {
        static string productName = "BRIVELIX";

        /// <summary>Query string key of the record id CRM passes to the pages.</summary>
        public const string QueryStringIDKey = "id";

        /// <summary>
        /// lineOrCode becomes the event ID. Any exception, such as from a null message or an ID
        /// outside 0 to 65535, is caught, so nothing gets logged.
        /// </summary>
        public static void AddLogItem(string message, int lineOrCode, EventLogEntryType type)
        {
            try
            {
                using (EventLog myLog = new EventLog())
                {
                    if (!EventLog.SourceExists(productName))
                    {
                        EventLog.CreateEventSource(productName, "Application");
                    }

                    myLog.Source = productName;
                    myLog.WriteEntry(message.Replace(@"C:\Users\devuser\Documents\Visual Studio 2008\Projects\BRIVELIX", String.Empty), type, lineOrCode);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the first obvaza_qprojectsettings record, creating it with the default number
        /// prefixes if none exists (its createdon starts the trial). Returns null on any failure.
        /// </summary>
        public static obvaza_qprojectsettings GetCustomSettings(CrmWrapper serviceWrapper)
        {
            try
            {
                QueryExpression query = new QueryExpression();
                query.EntityName = EntityName.obvaza_qprojectsettings.ToString();
                query.ColumnSet = new AllColumns();
                BusinessEntity[] found = serviceWrapper.crmService.RetrieveMultiple(query).BusinessEntities;
                if (found.Length > 0)
                {
                    return (obvaza_qprojectsettings)found[0];
                }
                obvaza_qprojectsettings settings = new obvaza_qprojectsettings();
                settings.obvaza_projectnumber = "PRJ-1000";
                settings.obvaza_tasknumber = "TSK-2000";
                settings.obvaza_risknumber = "RSK-3000";
                settings.obvaza_projectjobnumber = "PJB-4000";
                settings.obvaza_invoicenumber = "INV-6000";
                settings.obvaza_usecustomertaxvalue = new CrmBoolean(false);
                serviceWrapper.crmService.Create(settings);
                // Read it back, so the record carries its id and createdon.
                return GetCustomSettings(serviceWrapper);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The user's short date pattern with two-digit day and month and a four-digit year
        /// (e.g. "dd/MM/yyyy"). CRM keeps it in the user's settings; here it is the culture the
        /// page runs under.
        /// </summary>
        public static string UserDateFormatString(CrmWrapper serviceWrapper)
        {
            string pattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            return Regex.Replace(Regex.Replace(Regex.Replace(pattern, "d+", "dd"), "M+", "MM"), "y+", "yyyy");
        }

        /// <summary>The user's currency symbol, from the culture the page runs under.</summary>
        public static string GetCurrencySymbol(CrmWrapper serviceWrapper)
        {
            return CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }

        /// <summary>Number of users created from start to end, both included.</summary>
        public static int GetUserCount(DateTime start, DateTime end, CrmWrapper serviceWrapper)
        {
            QueryExpression query = new QueryExpression();
            query.EntityName = EntityName.systemuser.ToString();
            query.ColumnSet = new ColumnSet(new string[] { "systemuserid" });
            query.Criteria = new FilterExpression();
            query.Criteria.Conditions = new ConditionExpression[] {
                new ConditionExpressionHelper("createdon", ConditionOperator.GreaterEqual, new CrmDateTime(start).Value)._conditionExpression,
                new ConditionExpressionHelper("createdon", ConditionOperator.LessEqual, new CrmDateTime(end).Value)._conditionExpression };
            return serviceWrapper.crmService.RetrieveMultiple(query).BusinessEntities.Length;
        }

        /// <summary>
        /// Returns the settings' invoice number ("PREFIX-n", "INV-6000" when unset) and saves
        /// "PREFIX-n+1" as the next one.
        /// </summary>
        public static string GetNextInvoiceNum(CrmWrapper serviceWrapper)
        {
            obvaza_qprojectsettings settings = GetCustomSettings(serviceWrapper);
            string invoiceNum = settings.obvaza_invoicenumber ?? "INV-6000";
            int pos = invoiceNum.LastIndexOf('-');

            obvaza_qprojectsettings next = new obvaza_qprojectsettings();
            next.obvaza_qprojectsettingsid = settings.obvaza_qprojectsettingsid;
            next.obvaza_invoicenumber = invoiceNum.Substring(0, pos + 1) + (int.Parse(invoiceNum.Substring(pos + 1)) + 1);
            serviceWrapper.crmService.Update(next);
            return invoiceNum;
        }

        /// <summary>
        /// Copies the attributes both settings entities share onto the obvaza_customsettings
        /// record of RENRETRO. Does nothing when RENRETRO (the entity) or its record is missing.
        /// </summary>
        public static void UpdateRenreTroSettings(CrmWrapper serviceWrapper, obvaza_qprojectsettings settings)
        {
            try
            {
                QueryExpression query = new QueryExpression();
                query.EntityName = "obvaza_customsettings";
                query.ColumnSet = new ColumnSet(new string[] { "obvaza_customsettingsid" });
                BusinessEntity[] found = serviceWrapper.crmService.RetrieveMultiple(query).BusinessEntities;
                if (found.Length == 0)
                {
                    return;
                }
                obvaza_customsettings custom = new obvaza_customsettings();
                custom.obvaza_customsettingsid = ((obvaza_customsettings)found[0]).obvaza_customsettingsid;
                custom.obvaza_accountingpackageconnectioninfo = settings.obvaza_accountingpackageconnectioninfo;
                custom.obvaza_accountingpackageserviceitem = settings.obvaza_accountingpackageserviceitem;
                custom.obvaza_accountingtype = settings.obvaza_accountingtype;
                custom.obvaza_city = settings.obvaza_city;
                custom.obvaza_companyno = settings.obvaza_companyno;
                custom.obvaza_companynolabel = settings.obvaza_companynolabel;
                custom.obvaza_country = settings.obvaza_country;
                custom.obvaza_crminvoicetemplate = settings.obvaza_crminvoicetemplate;
                custom.obvaza_defaultunitid = settings.obvaza_defaultunitid;
                custom.obvaza_fax = settings.obvaza_fax;
                custom.obvaza_invoicenumber = settings.obvaza_invoicenumber;
                custom.obvaza_logolocation = settings.obvaza_logolocation;
                custom.obvaza_message1 = settings.obvaza_message1;
                custom.obvaza_paymentdetails = settings.obvaza_paymentdetails;
                custom.obvaza_postcode = settings.obvaza_postcode;
                custom.obvaza_productdecimalplaces = settings.obvaza_productdecimalplaces;
                custom.obvaza_state = settings.obvaza_state;
                custom.obvaza_streetaddress = settings.obvaza_streetaddress;
                custom.obvaza_taxlabel = settings.obvaza_taxlabel;
                custom.obvaza_taxvalue = settings.obvaza_taxvalue;
                custom.obvaza_telephone = settings.obvaza_telephone;
                custom.obvaza_unitgroupid = settings.obvaza_unitgroupid;
                custom.obvaza_usecustomertaxvalue = settings.obvaza_usecustomertaxvalue;
                serviceWrapper.crmService.Update(custom);
            }
            catch (Exception ex)
            {
                AddLogItem("JobHelper.UpdateRenreTroSettings " + ex.ToString(), 0, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// The licence-key cipher. Its secret is not part of this code, so no key is made or read:
        /// both refuse every input, and their callers treat that as an invalid key.
        /// </summary>
        public static string Encrypt(string value)
        {
            throw new NotSupportedException("The licence-key cipher is not available.");
        }

        public static string Decrypt(string value)
        {
            throw new NotSupportedException("The licence-key cipher is not available.");
        }
    }
}
