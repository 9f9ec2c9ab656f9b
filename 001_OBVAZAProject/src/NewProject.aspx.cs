/*
 * Gates the creation of a new project record behind a license or trial check, then sends the
 * browser to the CRM edit form for the project entity. On the first request Page_Load builds a
 * CrmWrapper from the orgname query value and reads the settings record from
 * JobHelper.GetCustomSettings. It also looks up the project entity's type code. It then redirects
 * to Expired.aspx, shows the user-limit or maintenance panel, or emits a startup script that calls
 * goto with the edit path. The org name and type code are kept in ViewState so the button handlers
 * can rebuild the same path on later postbacks, after Page_Load has rebuilt the wrapper.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Services;
using AjaxControlToolkit;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using BRIVELIX.WebServiceWrapper.Common;
using BRIVELIX.WebServiceWrapper.Metadata.AttributeTypes;
using BRIVELIX.WebServiceWrapper.Metadata.PropertyTypes;


namespace OBVAZA.Project
{
	/// <summary>
    /// Class to handle the ASP.NET page for the new project web page.
    /// </summary>
    public partial class NewProject : System.Web.UI.Page
    {
        #region Variables
        /// <summary>
        /// Created from the query string in Page_Load on every request, because a page instance and
        /// its fields last for one request only; the click handlers use it after Page_Load has run.
        /// </summary>
        CrmWrapper serviceWrapper;
        /// <summary>
        /// Organization name taken from the orgname query value and kept in ViewState so it
        /// survives postbacks; the getter yields null when nothing is stored and falls back to an
        /// empty string only if the cast throws.
        /// </summary>
        String orgname
        {
            get
            {
                try
                {
                    return (String)ViewState["newProject_orgname"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["newProject_orgname"] = value;
            }
        }
        /// <summary>
        /// Object type code of the project entity as text, set on the first load and read back from
        /// ViewState when a button rebuilds the edit path.
        /// </summary>
        String projectcode
        {
            get
            {
                try
                {
                    return (String)ViewState["newProject_projectcode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["newProject_projectcode"] = value;
            }
        }
        #endregion
        /// <summary>
        /// Handler method for page load event for the new project web page.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Always true for a fresh page instance, so the wrapper and orgname are rebuilt
                // from the query string on first loads and postbacks alike.
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    orgname = Request.QueryString["orgname"];
                }

                // The license check runs only on the first request; postbacks from the panel
                // buttons skip it. When no settings record exists, the page renders without any of
                // the outcomes below.
                if (!this.Page.IsPostBack)
                {
                    obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(serviceWrapper);

                    if (settings != null)
                    {
                        bool custom_License = false;
                        // Reads the project entity's metadata only to learn its ObjectTypeCode,
                        // which the edit form URL takes as etc.
                        RetrieveEntityRequest req_project = new RetrieveEntityRequest();
                        req_project.RetrieveAsIfPublished = true;
                        req_project.LogicalName = EntityName.obvaza_q_project.ToString(); // the project entity is obvaza_q_project (obvaza_project is not defined)
                        req_project.EntityItems = EntityItems.EntityOnly;
                        RetrieveEntityResponse res_project = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(req_project);
                        EntityMetadata em = res_project.EntityMetadata;
                        
                        projectcode = em.ObjectTypeCode.Value.ToString();

                        // Example: orgname "Sales Org" and type code 10005 give
                        // /Sales%20Org/userdefined/edit.aspx?etc=10005.
                        String path = "/" + EncodePathSegment(orgname) + "/userdefined/edit.aspx?etc=" + projectcode;
                        // Probes whether an entity named obvaza_customsettings exists; a
                        // successful retrieve sets custom_License, and any failure leaves it
                        // false. When it is set, the licensed user count is not checked and the
                        // trial limits are skipped.
                        try
                        {
                            RetrieveEntityRequest id = new RetrieveEntityRequest();
                            id.RetrieveAsIfPublished = true;
                            id.LogicalName = "obvaza_customsettings";
                            id.EntityItems = EntityItems.EntityOnly;
                            RetrieveEntityResponse res_id = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(id);
                            EntityMetadata em1 = res_id.EntityMetadata;
                            custom_License = true;

                        }
                        catch
                        {
                            custom_License = false;
                        }
                        // A non-empty key is handled as a purchased license; otherwise the else
                        // branch treats the organization as on trial.
                        if (settings.obvaza_licensekey != null && settings.obvaza_licensekey != "")
                        {
                            string userdateformat = JobHelper.UserDateFormatString(serviceWrapper);

                            License licenseTemplate = new License();
                            new BinaryFormatter();
                            long length = 0L;
                            MemoryStream serializationStream = new MemoryStream();
                            BinaryFormatter formatter = new BinaryFormatter();
                            formatter.Serialize((Stream)serializationStream, licenseTemplate);
                            length = serializationStream.Length;
                            byte[] buffer = serializationStream.GetBuffer();
                            String str = settings.obvaza_licensekey;
                            try
                            {
                                // The decrypted key has the form length:base64, where the number
                                // is the byte count of the serialized License at the start of the
                                // decoded bytes. A missing colon, a bad number, bad Base64, a
                                // length past the array end or a failed cast all reach the catch
                                // below, which redirects to Expired.aspx.
                                String deCryptKey = JobHelper.Decrypt(str);

                                int index = deCryptKey.IndexOf(':');
                                length = Convert.ToInt32(deCryptKey.Substring(0, index));

                                Byte[] arr = Convert.FromBase64String(deCryptKey.Substring(index + 1));

                                MemoryStream serializationStream1 = new MemoryStream(arr, 0, (int)length);

                                formatter = new BinaryFormatter();

                                object obj = formatter.Deserialize(serializationStream1);
                                License license = (License)obj;


                                #region Checking the organization for the key

                                // Compares the license's OrgName with the name of the caller's
                                // organization, ignoring case; a mismatch starts a redirect to
                                // Expired.aspx.
                                WhoAmIRequest wUserRequest = new WhoAmIRequest();
                                WhoAmIResponse wUserResponse =
                                    (WhoAmIResponse)serviceWrapper.crmService.Execute(wUserRequest);


                                ColumnSet cols = new ColumnSet();
                                cols.Attributes = new string[] { "name" };
                                organization org =
                                    (organization)serviceWrapper.crmService.Retrieve(EntityName.organization.ToString(), wUserResponse.OrganizationId, cols);

                                if (org.name.ToLower() != license.OrgName.ToLower())
                                {
                                    // With endResponse false the redirect does not stop this
                                    // method, so the checks that follow still run and may also
                                    // register a goto script.
                                    this.Response.Redirect("Expired.aspx?orgname=" + HttpUtility.UrlEncode(orgname), false);
                                }
                                #endregion


                                if (custom_License == false)
                                {
                                    // Counts users between the license's start and end dates. A
                                    // count above licensedUsers hides the main panel and shows the
                                    // limit panel with the end date in the user's date format,
                                    // then stops here.
                                    int currentUsers = JobHelper.GetUserCount(license.startDate, license.endDate, serviceWrapper);

                                    if (currentUsers > license.licensedUsers)
                                    {
                                        pnlDisplay.Visible = false;
                                        pnlUserLimit.Visible = true;
                                        lblLimit.Text = "Licence expires on " + license.endDate.ToString(userdateformat) + "<br/>" + "Number of licences: " + license.licensedUsers + "<br/>" + "User licences exceeded. Purchase new licenses or disable users.";
                                        return;
                                    }
                                    else if (DateTime.Now.CompareTo(license.endDate) > 0)
                                    {
                                        // Reached when the end date has passed. If
                                        // obvaza_showlicencemessage is true the user goes straight
                                        // on to the edit form; otherwise the maintenance panel is
                                        // shown, and its OK button can set that flag.
                                        if (settings.obvaza_showlicencemessage != null && settings.obvaza_showlicencemessage.Value == true)
                                        {
                                            ScriptManager.RegisterStartupScript(this, this.GetType(), "redirect", "<script language='javascript'>goto('" + path + "');</script>", false);

                                        }
                                        else
                                        {
                                            pnlDisplay.Visible = false;
                                            pnlMaintenance.Visible = true;
                                        }
                                    }
                                    else
                                        ScriptManager.RegisterStartupScript(this, this.GetType(), "redirect2", "<script language='javascript'>goto('" + path + "');</script>", false);

                                }
                                else
                                {
                                    // With a custom license the user count is skipped, and only
                                    // the end date decides between the maintenance panel and goto.
                                    if (DateTime.Now.CompareTo(license.endDate) > 0)
                                    {
                                        if (settings.obvaza_showlicencemessage != null && settings.obvaza_showlicencemessage.Value == true)
                                        {


                                            ScriptManager.RegisterStartupScript(this, this.GetType(), "redirect", "<script language='javascript'>goto('" + path + "');</script>", false);

                                        }
                                        else
                                        {
                                            pnlDisplay.Visible = false;
                                            pnlMaintenance.Visible = true;
                                        }
                                    }
                                    else
                                        ScriptManager.RegisterStartupScript(this, this.GetType(), "redirect2", "<script language='javascript'>goto('" + path + "');</script>", false);
                                }
                            }

                            catch
                            {
                                // Any failure while decoding or checking the key, including the
                                // CRM calls, is treated as an invalid license.
                                this.Response.Redirect("Expired.aspx?orgname=" + HttpUtility.UrlEncode(orgname), false);
                            }


                        }
                        else
                        {


                            // Trial age is measured from the settings record's createdon in user
                            // time. span.Days counts whole days, so 31 days and 2 hours gives 31
                            // and starts the Expired redirect.
                            TimeSpan span = DateTime.Now.Subtract(settings.createdon.UserTime);
                            if (span.Days > 30 && !custom_License)
                                this.Response.Redirect("Expired.aspx?orgname=" + HttpUtility.UrlEncode(orgname), false);
                            else
                            {
                                if (!custom_License)
                                {
                                    DateTime startDateUTC = settings.createdon.UserTime;
                                    // Builds the trial window from midnight of the creation day to
                                    // 23:59:59 thirty days later; a creation on 10 March at 14:20
                                    // gives 10 March 00:00:00 to 9 April 23:59:59.
                                    startDateUTC = new DateTime(startDateUTC.Year, settings.createdon.UserTime.Month, settings.createdon.UserTime.Day, 0, 0, 0);
                                    DateTime endDateUTC = startDateUTC.AddDays(30);
                                    endDateUTC = new DateTime(endDateUTC.Year, endDateUTC.Month, endDateUTC.Day, 23, 59, 59);

                                    int currentUsers = JobHelper.GetUserCount(startDateUTC, endDateUTC, serviceWrapper);

                                    // More than five users in the window shows the limit panel and
                                    // stops; exactly five passes.
                                    if (currentUsers > 5)
                                    {
                                        lblLimit.Text = "Trail allows only 5 user. Purchase new license or disable users.";
                                        pnlDisplay.Visible = false;
                                        pnlUserLimit.Visible = true;
                                        return;
                                    }

                                }
                            }
                            // Runs for trials within limits and for custom-license trials. Because
                            // the Expired redirect above does not end the response, it also runs
                            // after that redirect has started.
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "redirect22", "<script language='javascript'>goto('" + path + "');</script>", false);
                        }
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException err)
            {
                // Logs the declaring type and method name joined to the SOAP fault detail and the
                // full exception text; the page then renders as it stands.
                JobHelper.AddLogItem(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + err.Detail.InnerText + " =:= " + err.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception err)
            {
                JobHelper.AddLogItem(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + err.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Rebuilds the edit path from the ViewState values stored on the first load and redirects
        /// without ending the response.
        /// </summary>
        protected void btnOK_Click(object sender, EventArgs e)
        {
            String path = "/" + EncodePathSegment(orgname) + "/userdefined/edit.aspx?etc=" + projectcode;
            Response.Redirect(path, false);
        }

        /// <summary>
        /// Checking chkMessage sets obvaza_showlicencemessage true, after which an expired license
        /// goes straight to the edit form instead of the maintenance panel; then moves on to the
        /// edit form.
        /// </summary>
        protected void btnExpiredOK_Click(object sender, EventArgs e)
        {
            try
            {
                obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(serviceWrapper);

                // Only the id and the flag are set on this entity, so the Update carries just that
                // field. A null settings record throws here and is logged by the general catch.
                obvaza_qprojectsettings settings2 = new obvaza_qprojectsettings();
                settings2.obvaza_qprojectsettingsid = settings.obvaza_qprojectsettingsid;
                settings2.obvaza_showlicencemessage = new CrmBoolean();
                if (((chkMessage.Checked)))
                    settings2.obvaza_showlicencemessage.Value = true;
                else
                    settings2.obvaza_showlicencemessage.Value = false;

                serviceWrapper.crmService.Update(settings2);

                String path = "/" + EncodePathSegment(orgname) + "/userdefined/edit.aspx?etc=" + projectcode;

                // Errors raised by the redirect itself are ignored.
                try
                {
                    Response.Redirect(path, false);


                }
                catch
                {
                }
            }
            catch (System.Web.Services.Protocols.SoapException err)
            {
                JobHelper.AddLogItem(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + err.Detail.InnerText + " =:= " + err.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception err)
            {
                JobHelper.AddLogItem(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name + err.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Closes the browser window through a startup script; no server state changes.
        /// </summary>
        protected void btnExpired_Click(object sender, EventArgs e)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "close", "<script language='javascript'>window.close();</script>", false);
        }

        /// <summary>
        /// Percent-encodes the org name for a URL path, treating null as empty. Replacing any
        /// apostrophe with %27 keeps the value from ending the single-quoted goto('...') argument
        /// in the startup scripts.
        /// </summary>
        private static String EncodePathSegment(String value)
        {
            return Uri.EscapeDataString(value ?? "").Replace("'", "%27");
        }
    }
}
