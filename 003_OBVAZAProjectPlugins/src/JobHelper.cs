/*
 * Shared helpers for the plugins: one finds or creates the obvaza_qprojectsettings record, and the
 * other writes errors to the Windows Application event log under the "Q-Project" source. Both
 * plugin Execute methods call AddLogItem from their catch blocks, passing a progress code that
 * becomes the event ID.
 */
using System;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;
using System.Diagnostics;

namespace OBVAZA.ProjectPlugins
{
    public class JobHelper
    {
        /// <summary>
        /// Returns the first obvaza_qprojectsettings record, creating it if none exists. Returns null on
        /// any failure.
        /// </summary>
        public static DynamicEntity GetCustomSettings(ICrmService serviceWrapper)
        {
            try
            {
                QueryExpression query = new QueryExpression();
                // The settings page saves the tax rate and switch on obvaza_qprojectsettings.
                query.EntityName = "obvaza_qprojectsettings";
                query.ColumnSet = new AllColumns();

                RetrieveMultipleRequest retrieve = new RetrieveMultipleRequest();
                retrieve.Query = query;
                retrieve.ReturnDynamicEntities = true;

                RetrieveMultipleResponse retrieved = (RetrieveMultipleResponse)serviceWrapper.Execute(retrieve);
                // The query has no filter or sort, so when several settings records exist, the
                // service decides which one comes first.
                if (retrieved.BusinessEntityCollection.BusinessEntities.Count > 0)
                {
                    return retrieved.BusinessEntityCollection.BusinessEntities[0] as DynamicEntity;
                }
                else
                {
                    try
                    {
                        DynamicEntity dynamicCustomSettings = new DynamicEntity();
                        dynamicCustomSettings.Name = "obvaza_qprojectsettings";

                        StringProperty strName = new StringProperty();
                        strName.Name = "obvaza_name";
                        strName.Value = "RaldaVex-IT Settings";
                        dynamicCustomSettings.Properties[strName.Name] = strName.Value;

                        // After a successful create, the method calls itself to read the record
                        // back. A failed create ends in the inner catch with null.
                        serviceWrapper.Create(dynamicCustomSettings);

                        // Volver a obtener la configuracion
                        return GetCustomSettings(serviceWrapper);
                    }
                    catch
                    {
                        return null;
                    }

                }
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// The source is registered in the Application log the first time it is missing. Any
        /// failure here, including in that registration, is caught and dropped, so logging never
        /// throws back into a plugin's catch block.
        /// </summary>
        public static void AddLogItem(string message, int lineOrCode, EventLogEntryType type)
        {
            try
            {
                using (EventLog log = new EventLog())
                {
                    string EventSource = "Q-Project";
                    if (!EventLog.SourceExists(EventSource))
                    {
                        EventLog.CreateEventSource(EventSource, "Application");
                    }
                    log.Source = EventSource;
                    // lineOrCode becomes the event ID, which must lie in 0–65535. A value outside
                    // that range throws, and the entry is lost through the catch below.
                    log.WriteEntry(message, type, lineOrCode);
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }
    }
}
