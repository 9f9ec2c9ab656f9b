/*
 * Chooses, on the first load of the page, which of two notices to switch on: a general expiry
 * panel or a user-limit panel. It reads the custom settings record through the CRM wrapper. When a
 * licence key is stored, it checks the key's organisation name and licensed user count. When no
 * key is stored, it applies a 30-day, five-user trial rule instead. Errors inside the key check
 * fall back to the expiry panel, and any other exception is logged and swallowed, so the page
 * still renders.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Web.Services.Protocols;
using System.Reflection;

using MetadataSdk = BRIVELIX.WebServiceWrapper.MetadataSdk;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace OBVAZA.Project
{
    public partial class Expired : System.Web.UI.Page
    {
        /// <summary>
        /// Built from the orgname query string value; every CRM and metadata call on this page goes
        /// through it.
        /// </summary>
        private CrmWrapper serviceWrapper;
        private string orgname;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // ASP.NET creates a new page object for each request, so this check passes on
                // every load and the wrapper is rebuilt each time.
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    orgname = Request.QueryString["orgname"];
                }
                // Postbacks skip the whole licence check.
                if (!Page.IsPostBack)
                {
                    
                    // When this returns null, the else branch below only writes a log entry and no
                    // panel is changed.
                    obvaza_qprojectsettings projectsettingEntity = JobHelper.GetCustomSettings(serviceWrapper);
                    if (projectsettingEntity != null)
                    {
                        bool isExternalEntitySetting = false;
                        // Probes the metadata service for the obvaza_customsettings entity. If the
                        // request succeeds, the flag is set and both user-count checks below are
                        // skipped. Any exception leaves the flag false.
                        try
                        {
                            MetadataSdk.RetrieveEntityRequest metadatarequest = new MetadataSdk.RetrieveEntityRequest();
                            metadatarequest.RetrieveAsIfPublished = true;
                            metadatarequest.LogicalName = "obvaza_customsettings";
                            metadatarequest.EntityItems = MetadataSdk.EntityItems.EntityOnly;
                            MetadataSdk.RetrieveEntityResponse metadataresponse = (MetadataSdk.RetrieveEntityResponse)serviceWrapper.metaService.Execute(metadatarequest);
                            MetadataSdk.EntityMetadata entity = metadataresponse.EntityMetadata;
                            isExternalEntitySetting = true;
                        }
                        catch
                        {
                            isExternalEntitySetting = false;
                        }
                        // A non-empty key selects the licensed path; null or an empty string falls
                        // through to the trial rules.
                        if (projectsettingEntity.obvaza_licensekey != null && projectsettingEntity.obvaza_licensekey != "")
                        {
                            string datePatter = JobHelper.UserDateFormatString(serviceWrapper);
                            License license = new License();
                            BinaryFormatter serializer = new
                            BinaryFormatter();
                            long obsize = 0;
                            MemoryStream memStream = new MemoryStream();
                            serializer = new
                            BinaryFormatter();
                            serializer.Serialize(memStream, license);
                            obsize = memStream.Length;
                            memStream.GetBuffer();
                            string strPack = projectsettingEntity.obvaza_licensekey;
                            try
                            {
                                // The decrypted text must be a byte count, a colon, then base64; a
                                // count of 512 means only the first 512 decoded bytes are
                                // deserialised. A missing colon, a non-numeric count, bad base64
                                // or a count larger than the decoded array throws and lands in the
                                // catch below.
                                string unpackEntities = JobHelper.Decrypt(strPack);
                                int obstart = unpackEntities.IndexOf((char)':');
                                obsize = Convert.ToInt32(unpackEntities.Substring(0, obstart));
                                var arr = Convert.FromBase64String(unpackEntities.Substring(obstart + 1));
                                MemoryStream ms = new MemoryStream(arr, 0, (int)obsize);
                                serializer = new BinaryFormatter();
                                object licenseData = serializer.Deserialize(ms);
                                License licenseInfo = (License)licenseData;

                                BRIVELIX.WebServiceWrapper.CrmSdk.WhoAmIRequest who = new WhoAmIRequest();
                                // WhoAmI supplies the caller's organisation id, which is used to
                                // fetch only the organisation name for comparison with the
                                // licence's OrgName.
                                WhoAmIResponse whoResponse = (WhoAmIResponse)serviceWrapper.crmService.Execute(who);
                                ColumnSet cols = new ColumnSet();
                                cols.Attributes = new string[] { "name" };
                                string liccompany = licenseInfo.OrgName;
                                organization org = (organization)serviceWrapper.crmService.Retrieve(EntityName.organization.ToString(), whoResponse.OrganizationId, cols);
                                // Both sides are lowered, so case is ignored. A mismatch shows the
                                // expiry panel, but the user-count check below still runs and can
                                // switch to the user-limit panel instead.
                                if (org.name.ToLower() != liccompany.ToLower())
                                {
                                    pnlExpired.Visible = true;
                                    pnlExpiredUsers.Visible = false;
                                }

                                if (!isExternalEntitySetting)
                                {
                                    int licensedUserCount = JobHelper.GetUserCount(licenseInfo.startDate, licenseInfo.endDate, serviceWrapper);
                                    // The test is strictly greater: with 10 licensed users, a
                                    // count of 10 passes and 11 shows the limit panel. That panel
                                    // also gives the end date in the user's date format.
                                    if (licensedUserCount > licenseInfo.licensedUsers)
                                    {
                                        pnlExpired.Visible = false;
                                        pnlExpiredUsers.Visible = true;
                                        lblLimit.Text = "Licence expires on " + licenseInfo.endDate.ToString(datePatter) +
                                            "<br/>Number of licences: " + licenseInfo.licensedUsers +
                                            "<br/>User licences exceeded. Purchase new licenses or disable users.";
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure while decoding the key or looking up the
                                // organisation is treated as an expired licence.
                                pnlExpired.Visible = true;
                                pnlExpiredUsers.Visible = false;
                            }
                        }
                        else//trail version
                        {
                            // Trial age runs from the settings record's creation time.
                            // TimeSpan.Days counts whole days, so 30 days and 23 hours still
                            // passes and 31 days expires.
                            TimeSpan ts = DateTime.Now.Subtract(projectsettingEntity.createdon.UserTime);

                            if (ts.Days > 30)
                            {
                                pnlExpired.Visible = true;
                                pnlExpiredUsers.Visible = false;
                            }
                            else if (!isExternalEntitySetting)
                            {
                                // The trial window runs from midnight of the creation day to
                                // 23:59:59 thirty days later. A record created on day D at 14:30
                                // gives D 00:00:00 to D+30 23:59:59, the range passed to
                                // GetUserCount.
                                DateTime startDate = new DateTime(projectsettingEntity.createdon.UserTime.Year, projectsettingEntity.createdon.UserTime.Month, projectsettingEntity.createdon.UserTime.Day, 0, 0, 0);
                                DateTime endDate = startDate.AddDays(30);
                                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                                int licensedUserCount = JobHelper.GetUserCount(startDate, endDate, serviceWrapper);
                                // Six or more counted users show the user-limit panel; exactly
                                // five passes.
                                if (licensedUserCount > 5)
                                {
                                    pnlExpired.Visible = false;
                                    pnlExpiredUsers.Visible = true;
                                    lblLimit.Text = "Trail allows only 5 user. Purchase new license or disable users.";
                                }
                            }
                        }
                    }
                    else
                    {
                        JobHelper.AddLogItem("dfsdf", 0, System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }

            catch (SoapException se)
            {
                // SOAP faults are logged with the declaring type, method name and fault detail
                // text. Nothing is rethrown, so the page renders with whatever panel state was set
                // before the failure.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + se.Detail.InnerText + " =:= " + se.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception er)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + er.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }            
        }
    }
}
