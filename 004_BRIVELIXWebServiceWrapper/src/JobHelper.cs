using System;
using System.Diagnostics;

namespace BRIVELIX.WebServiceWrapper
{
    public class JobHelper
    {
        static string productName = "BRIVELIX";

        /// <summary>
        /// lineOrCode becomes the event ID. Any exception, such as from a null message or an ID
        /// outside 0 to 65535, is caught, so nothing gets logged.
        /// </summary>
        public static void AddLogItem(string message, int lineOrCode, EventLogEntryType type)
        {
            try
            {
                EventLog myLog = new EventLog();
                if (!EventLog.SourceExists(productName))
                {
                    EventLog.CreateEventSource(productName, "Application");
                }

                myLog.Source = productName;
                myLog.WriteEntry(message.Replace(@"C:\Users\devuser\Documents\Visual Studio 2008\Projects\BRIVELIX", String.Empty), type, lineOrCode);
            }
            catch (Exception ex)
            {
                string str  = ex.ToString();
            }
        }
    }
}
