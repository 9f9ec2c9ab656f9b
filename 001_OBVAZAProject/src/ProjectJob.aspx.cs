/*
 * Shows one CRM project job and lets the user close it, add jobs to its task, and record costs
 * against it. On the first request Page_Load reads the job, task, project, first service
 * appointment and calling user, fills the picklists, then the latest progress report, keeping ids
 * needed later in ViewState properties, since the page and service wrapper are rebuilt on each
 * request. Button handlers switch panels and write back: completing updates the job, appointment
 * and task totals and adds a progress report; saving creates a job and appointment per new grid
 * row, held as a DataTable in ViewState; cost handlers create or delete expenses.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services.Protocols;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
using System.Diagnostics;
using System.Reflection;
using System.Web.Services;
using System.Web.Services.Description;
using BRIVELIX.WebServiceWrapper.AttachmentSdk;
using System.IO;

namespace OBVAZA.Project
{
    /// <summary>
    /// Displays Job Details and allows a user to progress their job 
    /// </summary>
    public partial class ProjectJob : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the CRM and metadata service clients that the data-handling methods call. It is
        /// not kept in ViewState. ASP.NET makes a new page object for each request, so this field
        /// starts null every time and Page_Load builds a fresh wrapper from the orgname
        /// query-string value on every request, postbacks included. Every handler that calls CRM
        /// relies on Page_Load having run first in the same request.
        /// </summary>
        CrmWrapper serviceWrapper;
        /// <summary>
        /// Set again from the query string in Page_Load on each request, so it stays filled on
        /// postbacks. Page_Load and LoadPicklist copy it into the hidden txtOrgname field.
        /// </summary>
        string orgname = "";

        #region Properties
        /// <summary>
        /// Project Task ID Property
        /// </summary>
        private Guid ProjectTaskId
        {
            // Unboxing a missing ViewState entry to Guid throws, so until Page_Load sets this on
            // the first request the getter returns Guid.Empty. btnComplete_Click and btnSave_Click
            // use it to reach the task that owns this job, so both need the first request to have
            // read the job.
            get
            {
                try
                {
                    return (Guid)(ViewState["ProjectJob_taskId"]);
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            set { ViewState["ProjectJob_taskId"] = value; }
        }

        /// <summary>
        /// Start Date of Project Property
        /// </summary>
        private DateTime ProjectStartDate
        {
            // Unboxing a missing entry to DateTime throws and lands in the catch, so before
            // Page_Load stores the project's start date this returns the current server time, not
            // a fixed value.
            get
            {
                try
                {
                    return (DateTime)(ViewState["ProjectJob_ProjectStartDate"]);
                }
                catch (Exception)
                {
                    return System.DateTime.Now;
                }
            }
            set { ViewState["ProjectJob_ProjectStartDate"] = value; }
        }

        /// <summary>
        /// Property for Serviceappointment ID
        /// </summary>
        private string saId
        {
            // Casting a missing entry to string gives null without throwing, so this returns null,
            // not the empty string, until Page_Load finds a service appointment for the job. The
            // catch runs only when the stored value is some other type. btnComplete_Click turns
            // this into a Guid, which throws on null.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_saId"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_saId"] = value; }
        }

        /// <summary>
        /// Property for obvaza_q_projectjob ID
        /// </summary>
        private string ProjectJobId
        {
            // Page_Load writes the id query-string value here on every request. Each later use
            // turns it into a Guid, so a missing value (null) or text that is not a Guid makes
            // that call throw, and the surrounding catch logs it.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_projectjobid"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_projectjobid"] = value; }
        }


        /// <summary>
        /// Property for Data Table
        /// </summary>
        private ArrayList ScheduleList
        {
            // A missing entry casts to null rather than throwing, so the getter returns null, not
            // a new list, until a list has been stored under this key.
            get
            {
                try
                {
                    return (ArrayList)ViewState["ProjectJob_ScheduleList"];
                }
                catch (Exception)
                {
                    return new ArrayList();
                }
            }
            set { ViewState["ProjectJob_ScheduleList"] = value; }
        }

        /// <summary>
        /// Property for delete link
        /// </summary>
        private ArrayList DeleteLink
        {
            // The getter hands back the ArrayList object held in ViewState itself, so Add on the
            // result changes the list that is saved with the page. btnNewJob_Click stores a new
            // empty list; until then a missing entry casts to null. DeleteRow adds a
            // DeleteJobSchedule entry for each grid row removed.
            get
            {
                try
                {
                    return (ArrayList)ViewState["ProjectJob_DeleteLink"];
                }
                catch (Exception)
                {
                    return new ArrayList();
                }
            }
            set { ViewState["ProjectJob_DeleteLink"] = value; }
        }

        /// <summary>
        /// Culture based datetime format
        /// </summary>
        private string format
        {
            // The user's date format string from JobHelper.UserDateFormatString, stored on the
            // first request. The grid's date pickers are created again on each bind, so
            // AddNewRowToGrid, SetData, SetPreviousData and DeleteRow read it back from here to
            // format every row.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_format"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_format"] = value; }
        }
        /// <summary>
        /// Service ID property
        /// </summary>
        private string serviceId
        {
            // Holds the project's obvaza_serviceid as a Guid string. btnSave_Click parses it back
            // into the service lookup of each new service appointment, so it must be filled by
            // Page_Load before any save.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_serviceId"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_serviceId"] = value; }
        }

        /// <summary>
        /// User ID property
        /// </summary>
        private Guid UserId
        {
            // The id returned by the WhoAmI request in Page_Load, that is the user the service
            // wrapper runs as. A missing entry throws on unboxing and returns Guid.Empty.
            get
            {
                try
                {
                    return (Guid)ViewState["ProjectJob_userId"];
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
            set { ViewState["ProjectJob_userId"] = value; }
        }

        /// <summary>
        /// User Code property
        /// </summary>
        private string usercode
        {
            // Object type code of systemuser, written as text by LoadPicklist and copied into the
            // hidden txtUserCode field; null until then.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_usercode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_usercode"] = value; }
        }

        /// <summary>
        /// Property for equipment code
        /// </summary>
        private string equipmentcode
        {
            // Object type code of equipment, written as text by LoadPicklist and copied into the
            // hidden txtEquipmentCode field.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_equipmentcode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_equipmentcode"] = value; }
        }

        /// <summary>
        /// Property for contact code
        /// </summary>
        private string contactcode
        {
            // Object type code of contact, written as text by LoadPicklist and copied into the
            // hidden txtContactCode field.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_contactcode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_contactcode"] = value; }
        }

        /// <summary>
        /// Property for resource hours
        /// </summary>
        private int resourcehours
        {
            // Unboxing a missing entry to int throws, so this returns 0 until a value has been
            // stored under this key.
            get
            {
                try
                {
                    return (int)ViewState["ProjectJob_resourcehours"];
                }
                catch (Exception)
                {
                    return 00;
                }
            }
            set { ViewState["ProjectJob_resourcehours"] = value; }
        }

        /// <summary>
        /// Project id property
        /// </summary>
        private string projId
        {
            // The project id as a Guid string, set in Page_Load from the project record.
            // btnComplete_Click, SetData and SetPreviousData parse it to read the project again,
            // so they throw if Page_Load did not reach the project.
            get
            {
                try
                {
                    return (string)ViewState["ProjectJob_projId"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set { ViewState["ProjectJob_projId"] = value; }
        }
        #endregion
        #region Page Load Function
        /// <summary>
        /// Page Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    // The job id is stored in ViewState on every request from the query string, so
                    // it overrides any value kept from the previous request. If it is missing, the
                    // Guid constructor in the first-request block throws, the catch below logs it,
                    // and the page renders without job data.
                    ProjectJobId = Request.QueryString["id"];
                    orgname = Request.QueryString["orgname"];
                }
                //Sets the file upload to enctype to accpet file
                Page.Form.Attributes.Add("enctype", "multipart/form-data");

                // Everything in this block runs only on the first GET. On postbacks the controls
                // keep their values through ViewState and the properties above carry the ids, so
                // handlers must not rely on this block running again.
                if (!Page.IsPostBack)
                {
                    // The client function receives the rendered names of the quantity and cost
                    // text boxes under the ctl00 and MainContent naming containers. Renaming those
                    // controls or the content placeholder changes the names and the client total
                    // stops finding them.
                    qHours.Attributes.Add("onchange", "calculateTotal(ctl00$MainContent$txtQty,ctl00$MainContent$txtCost);");
                    txtDelay.Text = "0";
                    txtBudget.Text = "0";
                    // The same currency symbol is shown next to both cost fields; it is read once
                    // here and kept by the labels' ViewState afterwards.
                    lblCurrency.Text = JobHelper.GetCurrencySymbol(serviceWrapper);
                    lblCurrency2.Text = lblCurrency.Text;
                    // The format is stored before any picker is set up because the grid handlers
                    // on later postbacks read it back from ViewState; setting it after the pickers
                    // would leave these four with no format on the first render.
                    format = JobHelper.UserDateFormatString(serviceWrapper);
                    this.renretroStartDate.DateFormat = this.format;
                    this.renretroEndDate.DateFormat = this.format;
                    this.qScheduleStart.DateFormat = format;
                    this.qScheduleEnd.DateFormat = format;
                    // The job is read with every column because its status, description, name,
                    // equipment and contact are all used below. The task is read with six named
                    // columns only, so any other task field is null on this object.
                    obvaza_q_projectjob job = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), new AllColumns());
                    obvaza_q_projecttask task = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), job.obvaza_projecttaskid.Value, new ColumnSet { Attributes = new string[] { "obvaza_taskprojectid", "obvaza_name", "obvaza_instructions", "obvaza_taskstartdate", "obvaza_taskenddate", "statuscode" } });
                    // Stored for btnComplete_Click and btnSave_Click, which reach the task by this
                    // id on later postbacks.
                    ProjectTaskId = job.obvaza_projecttaskid.Value;
                    this.txtName.Text = task.obvaza_name;
                    this.txtScopeofWork.Text = task.obvaza_instructions;
                    this.txtProjectName.Value = task.obvaza_taskprojectid.name;
                    // A closed task locks the risk fields and the New Job and Cost buttons.
                    // LoadProgress, called further down, sets the Enabled and ReadOnly state of
                    // the risk fields again from the job's status alone, so for those fields the
                    // job status is what the user finally sees.
                    if (task.statuscode.Value == (int)ProjectStatus.Closed) // If the task is closed.....
                    {
                        txtRiskDescription.ReadOnly = true;
                        ddlImpactQuality.Enabled = false;
                        ddlProbability.Enabled = false;
                        ddlQuality.Enabled = false;
                        ddlRiskBudget.Enabled = false;
                        ddlRiskSchedule.Enabled = false;
                        this.txtDelay.Enabled = false;
                        this.txtBudget.Enabled = false;
                        btnNewJob.Enabled = false;
                        btnCost.Enabled = false;
                    }
                    //If the job is completed.......
                    if (job.statuscode.Value == (int)ProjectJobStatus.Completed)
                    {
                        // A completed job shows the start panel, hides the completion panel and
                        // duration button, and shows the saved work description read-only.
                        pnlSA.Visible = false;
                        pnlStart.Visible = true;
                        btnCloseJob.Enabled = false;
                        btnDuraton.Visible = false;
                        this.txtWorkDescription.Text = job.obvaza_description;
                    }
                    //if job is cancelled
                    else if (job.statuscode.Value == 2)
                    {
                        // For this status New Job and Cost are locked as well as Close Job, so the
                        // user can only view the job.
                        pnlStart.Visible = true;
                        pnlSA.Visible = false;
                        btnCloseJob.Enabled = false;
                        btnNewJob.Enabled = false;
                        btnCost.Enabled = false;
                    }
                        //If the job is in progress........
                    else if (job.statuscode.Value == 1)
                    {
                        pnlStart.Visible = true;
                        pnlSA.Visible = false;


                        // Only this branch copies the task's dates into the schedule pickers,
                        // using UserTime so the pickers show the user's local time. A null date
                        // leaves that picker at its default.
                        if (task.obvaza_taskstartdate != null)
                        {
                            qScheduleStart.SelectedDateTime = task.obvaza_taskstartdate.UserTime;
                        }
                        if (task.obvaza_taskenddate != null)
                        {
                            qScheduleEnd.SelectedDateTime = task.obvaza_taskenddate.UserTime;
                        }
                    }
                    this.txtOrgname.Value = orgname;
                    // WhoAmI returns the id of the user the service calls run as; it is later used
                    // as the default resource for new jobs.
                    WhoAmIRequest request = new WhoAmIRequest();
                    WhoAmIResponse response = (WhoAmIResponse)serviceWrapper.crmService.Execute(request);
                    UserId = response.UserId;
                    // Only the service and start date are requested from the project. A null
                    // obvaza_serviceid or obvaza_startdate makes the following lines throw, which
                    // skips the rest of this block and is logged.
                    obvaza_q_project objProj = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), task.obvaza_taskprojectid.Value, new ColumnSet() { Attributes = new string[] { "obvaza_serviceid", "obvaza_startdate" } });
                    projId = objProj.obvaza_q_projectid.Value.ToString();
                    serviceId = (objProj.obvaza_serviceid.Value).ToString();
                    ProjectStartDate = (objProj.obvaza_startdate.UserTime);
                    this.renretroStartDate.DateFormat = format;
                    this.renretroEndDate.DateFormat = format;
                    this.txtSubject.Text = job.obvaza_name;


                    //Condition
                    ConditionExpression condition_create = new ConditionExpression();
                    // Service appointments are tied to the job through their regarding object, so
                    // this finds the appointment created for the job when it was saved.
                    condition_create.AttributeName = "regardingobjectid";
                    condition_create.Operator = ConditionOperator.Equal;
                    condition_create.Values = new object[] { job.obvaza_q_projectjobid.Value };

                    //Filter
                    FilterExpression filter_create = new FilterExpression();
                    filter_create.Conditions = new ConditionExpression[] { condition_create };
                    filter_create.FilterOperator = LogicalOperator.And;

                    //Query
                    QueryExpression query_create = new QueryExpression();
                    query_create.ColumnSet = new AllColumns();
                    query_create.Criteria = filter_create;
                    query_create.EntityName = EntityName.serviceappointment.ToString();

                    BusinessEntityCollection entities_create = serviceWrapper.crmService.RetrieveMultiple(query_create);
                    // Only the first appointment returned is used; the query sets no order, so if
                    // a job had several the choice among them is not fixed. With none, saId keeps
                    // its earlier value and the duration label stays blank.
                    if (entities_create.BusinessEntities.Length > 0)
                    {
                        serviceappointment sa = (serviceappointment)entities_create.BusinessEntities[0];
                        int resourcehours = sa.scheduleddurationminutes.Value;

                        saId = sa.activityid.Value.ToString();

                        // Minutes are split into days, hours and minutes with integer division.
                        // For example 1575 minutes gives 1 day with 135 left, then 2 hours with 15
                        // left, shown as "1 days, 2 hours, 15 mins".
                        long LeftOver = 0;
                        long days = System.Math.DivRem(resourcehours, 1440, out LeftOver);
                        long hours = System.Math.DivRem(LeftOver, 60, out LeftOver);
                        long mins = LeftOver;
                        this.lblDuration.Text = days + " days, " + hours + " hours, " + mins + " mins";

                        // The appointment's date values are strings here, so they are parsed with
                        // the server's current culture and must be in a form that culture reads.
                        this.renretroStartDate.SelectedDateTime = DateTime.Parse(sa.scheduledstart.Value);
                        this.renretroEndDate.SelectedDateTime = DateTime.Parse(sa.scheduledend.Value);
                        //if service appointment is complete....
                        if (sa.statuscode.Value == 8)
                        {
                            btnCloseJob.Enabled = false;
                        }
                    }
                    // LoadPicklist must run first: LoadProgress selects list items by value, so
                    // the lists have to be filled before it looks for a match.
                    LoadPicklist();
                    LoadProgress();
                    // Both lookup panels and their second copies start hidden; the branches below
                    // then show the equipment panel or the contact panel, or neither when the job
                    // has no equipment and no contact.
                    pnlContact.Visible = false;
                    pnlEquipment.Visible = false;
                    txtContact2.Visible = false;
                    lblContact.Visible = false;
                    txtEquipment2.Visible = false;
                    lblEquipment.Visible = false;
                    // Equipment takes precedence: when a job has both an equipment and a contact,
                    // only the equipment is shown and the contact fields stay empty.
                    if (job.obvaza_equipmentid != null)
                    {
                        this.txtEquipment.Value = job.obvaza_equipmentid.name;
                        this.txtEquipment.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                        this.txtEquipment2.Value = job.obvaza_equipmentid.name;
                        this.txtEquipment2.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                        this.txtEquipment1.Value = job.obvaza_equipmentid.Value.ToString();
                        pnlEquipment.Visible = true;
                        pnlContact.Visible = false;
                        txtContact2.Visible = false;
                        lblContact.Visible = false;
                    }
                    else if (job.obvaza_contactid != null)
                    {
                        this.txtContact.Value = job.obvaza_contactid.name;
                        this.txtContact.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                        this.txtContact2.Value = job.obvaza_contactid.name;
                        this.txtContact2.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                        this.txtContact1.Value = job.obvaza_contactid.Value.ToString();
                        pnlEquipment.Visible = false;
                        pnlContact.Visible = true;
                        txtEquipment2.Visible = false;
                        lblEquipment.Visible = false;
                    }

                    lblResource.Text = "Resource : ";
                    ColumnSet userSet = new ColumnSet
                    {
                        Attributes = new String[] {"fullname"}
                    };
                    // Resource defaults to the WhoAmI user. txtUser1 carries that user's id, which
                    // btnSave_Click uses as owner, and as resource when no equipment is chosen,
                    // for each new service appointment.
                    systemuser user =
                        (systemuser)
                            serviceWrapper.crmService.Retrieve(EntityName.systemuser.ToString(), UserId, userSet);
                    this.txtResource2.Value = user.fullname;
                    this.txtResource2.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                    this.txtUser1.Value = user.systemuserid.Value.ToString();
                    this.txtResource.Value = user.fullname;
                    this.txtResource.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
                }
            }
            catch (SoapException ex)
            {
                // Errors in the first load are only logged with the method name and, for service
                // faults, the detail text; the page still renders with whatever was filled before
                // the failure and no message is shown to the user.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        #endregion
        #region Load Funtions
        /// <summary>
        /// Load picklist options
        /// </summary>
        private void LoadPicklist()
        {
            try
            {
                RetrieveEntityRequest retrieveEntityRequest = new RetrieveEntityRequest();
                // RetrieveAsIfPublished reads metadata including customisations not yet published,
                // and EntityOnly limits the response to the entity's own metadata without its
                // attributes, which is all needed for the type code.
                retrieveEntityRequest.RetrieveAsIfPublished = true;
                retrieveEntityRequest.LogicalName = EntityName.systemuser.ToString();
                retrieveEntityRequest.EntityItems = EntityItems.EntityOnly;
                RetrieveEntityResponse retrieveEntityResponse = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest);
                EntityMetadata oEntityMetadata = retrieveEntityResponse.EntityMetadata;
                // The same request object is reused for equipment and contact with only the
                // logical name changed; each type code ends up both in a ViewState property and in
                // a hidden field on the page.
                usercode = oEntityMetadata.ObjectTypeCode.Value.ToString();
                retrieveEntityRequest.LogicalName = EntityName.equipment.ToString();
                retrieveEntityRequest.EntityItems = EntityItems.EntityOnly;
                retrieveEntityResponse = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest);
                oEntityMetadata = retrieveEntityResponse.EntityMetadata;
                equipmentcode = oEntityMetadata.ObjectTypeCode.Value.ToString();
                this.txtEquipmentCode.Value = equipmentcode;
                this.txtUserCode.Value = usercode;
                this.txtOrgname.Value = orgname;

                retrieveEntityRequest.LogicalName = EntityName.contact.ToString();
                retrieveEntityRequest.EntityItems = EntityItems.EntityOnly;
                retrieveEntityResponse = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest);
                oEntityMetadata = retrieveEntityResponse.EntityMetadata;
                contactcode = oEntityMetadata.ObjectTypeCode.Value.ToString();
                this.txtContactCode.Value = contactcode;


                // The five drop-downs are filled the same way from picklist attributes of
                // obvaza_qprogressreport, so each list's item values are the stored option values
                // of that attribute.
                RetrieveAttributeRequest attReq = new RetrieveAttributeRequest();
                attReq.EntityLogicalName = "obvaza_qprogressreport";
                attReq.LogicalName = "obvaza_impactbudget";
                attReq.RetrieveAsIfPublished = true;
                RetrieveAttributeResponse attResp = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(attReq);
                PicklistAttributeMetadata pickMetadata = (PicklistAttributeMetadata)attResp.AttributeMetadata;
                // Items are cleared first so a second call does not repeat the options.
                ddlRiskBudget.Items.Clear();
                // Each item's text is the first localised label of the option and its value is the
                // option's number as text. btnComplete_Click stores SelectedIndex + 1 rather than
                // the item value, so stored values agree with these items only when the options
                // run 1, 2, 3 and so on in the order returned.
                foreach (Option metadata in pickMetadata.Options)
                {
                    ListItem item = new ListItem(metadata.Label.LocLabels[0].Label, metadata.Value.Value.ToString());
                    ddlRiskBudget.Items.Add(item);
                }
                attReq = new RetrieveAttributeRequest();
                attReq.EntityLogicalName = "obvaza_qprogressreport";
                attReq.LogicalName = "obvaza_impactschedule";
                attReq.RetrieveAsIfPublished = true;
                attResp = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(attReq);
                pickMetadata = (PicklistAttributeMetadata)attResp.AttributeMetadata;
                ddlRiskSchedule.Items.Clear();
                foreach (Option metadata in pickMetadata.Options)
                {
                    ListItem item = new ListItem(metadata.Label.LocLabels[0].Label, metadata.Value.Value.ToString());
                    ddlRiskSchedule.Items.Add(item);
                }
                attReq = new RetrieveAttributeRequest();
                attReq.EntityLogicalName = "obvaza_qprogressreport";
                attReq.LogicalName = "obvaza_impactquality";
                attReq.RetrieveAsIfPublished = true;
                attResp = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(attReq);
                pickMetadata = (PicklistAttributeMetadata)attResp.AttributeMetadata;
                ddlQuality.Items.Clear();
                foreach (Option metadata in pickMetadata.Options)
                {
                    ListItem item = new ListItem(metadata.Label.LocLabels[0].Label, metadata.Value.Value.ToString());
                    ddlQuality.Items.Add(item);
                }
                attReq = new RetrieveAttributeRequest();
                attReq.EntityLogicalName = "obvaza_qprogressreport";
                attReq.LogicalName = "obvaza_impactqlty";
                attReq.RetrieveAsIfPublished = true;
                attResp = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(attReq);
                pickMetadata = (PicklistAttributeMetadata)attResp.AttributeMetadata;
                ddlImpactQuality.Items.Clear();
                foreach (Option metadata in pickMetadata.Options)
                {
                    ListItem item = new ListItem(metadata.Label.LocLabels[0].Label, metadata.Value.Value.ToString());
                    ddlImpactQuality.Items.Add(item);
                }
                attReq = new RetrieveAttributeRequest();
                attReq.EntityLogicalName = "obvaza_qprogressreport";
                attReq.LogicalName = "obvaza_probability";
                attReq.RetrieveAsIfPublished = true;
                attResp = (RetrieveAttributeResponse)serviceWrapper.metaService.Execute(attReq);
                pickMetadata = (PicklistAttributeMetadata)attResp.AttributeMetadata;
                ddlProbability.Items.Clear();
                foreach (Option metadata in pickMetadata.Options)
                {
                    ListItem item = new ListItem(metadata.Label.LocLabels[0].Label, metadata.Value.Value.ToString());
                    ddlProbability.Items.Add(item);
                }
            }
            catch (SoapException ex)
            {
                // Each catch only logs; if one attribute request fails, the lists after it stay
                // unfilled and LoadProgress later finds nothing to select in them.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Load progress
        /// </summary>
        private void LoadProgress()
        {
            try
            {
                // Matches progress reports whose obvaza_projectjobid lookup is this job.
                ConditionExpression condition_job = new ConditionExpression();
                condition_job.AttributeName = "obvaza_projectjobid";
                condition_job.Operator = ConditionOperator.Equal;
                condition_job.Values = new object[] { new Guid(this.ProjectJobId) };

                FilterExpression filter_job = new FilterExpression();
                filter_job.Conditions = new ConditionExpression[] { condition_job };
                filter_job.FilterOperator = LogicalOperator.And;

                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter_job;
                query.EntityName = EntityName.obvaza_qprogressreport.ToString();
                BusinessEntityCollection entities = serviceWrapper.crmService.RetrieveMultiple(query);

                //get status of task
                ColumnSet attributes_job = new ColumnSet();
                attributes_job.Attributes = new string[] { "statuscode" };
                // The job status is read again here rather than passed in from Page_Load, so this
                // method can be called on its own.
                obvaza_q_projectjob job = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), attributes_job);
                // A completed job locks the risk fields; any other status unlocks them, which also
                // undoes the locking Page_Load applied for a closed task.
                if (job.statuscode.Value == (int)ProjectJobStatus.Completed)
                {
                    this.ddlRiskSchedule.Enabled = false;
                    this.ddlRiskBudget.Enabled = false;
                    this.ddlQuality.Enabled = false;
                    this.ddlImpactQuality.Enabled = false;
                    this.ddlProbability.Enabled = false;
                    this.txtBudget.Enabled = false;
                    this.txtDelay.Enabled = false;
                    this.txtRiskDescription.ReadOnly = true;
                }
                else
                {
                    this.ddlRiskSchedule.Enabled = true;
                    this.ddlRiskBudget.Enabled = true;
                    this.ddlQuality.Enabled = true;
                    this.ddlImpactQuality.Enabled = true;
                    this.ddlProbability.Enabled = true;
                    this.txtBudget.Enabled = true;
                    this.txtDelay.Enabled = true;
                    this.txtRiskDescription.ReadOnly = false;
                }
                // Only the first report returned fills the form; the query has no order, so with
                // several reports for one job the choice among them is not fixed. With none, the
                // delay and budget keep the "0" set in Page_Load.
                if (entities.BusinessEntities.Length > 0)
                {
                    obvaza_qprogressreport report = (obvaza_qprogressreport)entities.BusinessEntities[0];
                    // The budget is shown with two decimals, so 1250.5 appears as "1250.50".
                    if (report.obvaza_budget != null) txtBudget.Text = report.obvaza_budget.Value.ToString("0.00");
                    txtRiskDescription.Text = report.obvaza_description;
                    if (report.obvaza_delay != null) txtDelay.Text = report.obvaza_delay.Value.ToString();

                    // Each drop-down is matched by comparing the stored option number as text with
                    // the item values from LoadPicklist. If no item matches, none is marked and
                    // the list shows its first item.
                    if (report.obvaza_impactschedule != null)
                    {
                        for (int i = 0; i < ddlRiskSchedule.Items.Count; i++)
                        {
                            if (report.obvaza_impactschedule.Value.ToString() == ddlRiskSchedule.Items[i].Value)
                            {
                                ddlRiskSchedule.Items[i].Selected = true;
                                break;
                            }
                        }
                    }
                    if (report.obvaza_impactquality != null)
                    {
                        for (int i = 0; i < ddlQuality.Items.Count; i++)
                        {
                            if (report.obvaza_impactquality.Value.ToString() == ddlQuality.Items[i].Value)
                            {
                                ddlQuality.Items[i].Selected = true;
                                break;
                            }
                        }
                    }
                    if (report.obvaza_impactbudget != null)
                    {
                        for (int i = 0; i < ddlRiskBudget.Items.Count; i++)
                        {
                            if (report.obvaza_impactbudget.Value.ToString() == ddlRiskBudget.Items[i].Value)
                            {
                                ddlRiskBudget.Items[i].Selected = true;
                                break;
                            }
                        }
                    }
                    if (report.obvaza_impactqlty != null)
                    {
                        for (int i = 0; i < ddlImpactQuality.Items.Count; i++)
                        {
                            if (report.obvaza_impactqlty.Value.ToString() == ddlImpactQuality.Items[i].Value)
                            {
                                ddlImpactQuality.Items[i].Selected = true;
                                break;
                            }
                        }
                    }
                    if (report.obvaza_probability != null)
                    {
                        for (int i = 0; i < ddlProbability.Items.Count; i++)
                        {
                            if (report.obvaza_probability.Value.ToString() == ddlProbability.Items[i].Value)
                            {
                                ddlProbability.Items[i].Selected = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Close Job Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCloseJob_Click(object sender, EventArgs e)
        {
            // Switches to the completion panel: the start and end pickers become editable and the
            // other actions are locked until Complete or Cancel is pressed.
            this.pnlStart.Visible = false;
            this.pnlSA.Visible = true;
            btnComplete.Visible = true;
            btnCancel.Visible = true;
            PnlAddJob.Visible = false;
            txtSubject.ReadOnly = true;
            renretroStartDate.Enabled = true;
            renretroEndDate.Enabled = true;
            btnNewJob.Enabled = false;
            btnCloseJob.Enabled = false;
            btnCost.Enabled = false;
            this.txtWorkDescription.ReadOnly = false;
            // The cost panel flag is checked on the server; when set, the client script
            // HideCostPanel is queued to run after the page loads.
            if (pnlCost.Visible)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "validm", "HideCostPanel();", true);
            }
        }

        /// <summary>
        /// New Job Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnNewJob_Click(object sender, EventArgs e)
        {
            this.pnlStart.Visible = false;
            this.pnlSA.Visible = false;
            PnlAddJob.Visible = true;
            btnNewJob.Enabled = false;
            btnCloseJob.Enabled = false;
            btnCost.Enabled = false;
            // A fresh list starts for the rows that DeleteRow removes while adding new jobs.
            DeleteLink = new ArrayList();
            if (pnlCost.Visible)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
            }
        }

        /// <summary>
        /// Cancel Job Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Restores the start panel and unlocks New Job, Close Job and Cost without checking
            // the job status, and locks the completion fields again.
            this.pnlStart.Visible = true;
            this.pnlSA.Visible = false;
            btnCancel.Visible = false;
            btnComplete.Visible = false;
            txtSubject.ReadOnly = true;
            renretroStartDate.Enabled = false;
            renretroEndDate.Enabled = false;
            btnNewJob.Enabled = true;
            btnCloseJob.Enabled = true;
            btnCost.Enabled = true;
            this.txtWorkDescription.ReadOnly = true;
            if (pnlCost.Visible)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
            }
        }

        /// <summary>
        /// Cancel Add job Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancelAdd_Click(object sender, EventArgs e)
        {
            this.pnlStart.Visible = true;
            this.pnlSA.Visible = false;
            PnlAddJob.Visible = false;
            btnNewJob.Enabled = true;
            btnCost.Enabled = true;
            // Only the status is read; Close Job is unlocked again only if the job is not yet
            // completed.
            ColumnSet attributes_job = new ColumnSet();
            attributes_job.Attributes = new string[] { "statuscode" };
            obvaza_q_projectjob job = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), attributes_job);
            if (job.statuscode.Value == (int)ProjectJobStatus.Completed)
            {
                btnCloseJob.Enabled = false;
            }
            else
            {
                btnCloseJob.Enabled = true;
            }
            if (pnlCost.Visible)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
            }
        }

        /// <summary>
        /// Complete button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnComplete_Click(object sender, EventArgs e)
        {
            // Each CRM call below commits on its own, and no step is rolled back. If an exception
            // is thrown partway, the calls already made stay applied, and the outer catch logs it
            // and alerts the user.
            try
            {
                if (pnlCost.Visible)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
                }
                //Validations`
                if (this.txtWorkDescription.Text == "")
                {
                    // Each check below shows an alert and returns before any CRM call, so a failed
                    // check writes nothing. The checks run in order and only the first failing one
                    // is reported.
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg1", "alert('Enter work details for the job.');", true);
                    return;
                }
                // the risk dropdown is not low
                if (this.ddlRiskSchedule.SelectedValue != "1" && this.txtRiskDescription.Text == "")
                {
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Enter description for progress projection and risks.');", true);
                    return;
                }

                if (this.ddlRiskBudget.SelectedValue != "1" && this.txtRiskDescription.Text == "")
                {
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Enter description for progress projection and risks.');", true);
                    return;
                }
                //quality risk is not low
                if (this.ddlQuality.SelectedValue != "1")
                {
                    //put in descriptino can't be empty
                    if (this.txtRiskDescription.Text == "")
                    {
                        ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Enter description for progress projection and risks.');", true);
                        return;
                    }
                    //put in quality impact cant be empty
                    if (this.ddlImpactQuality.SelectedValue == "1")
                    {
                        ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Select a quality risk.');", true);
                        return;
                    }
                }
                // int.Parse throws on empty or non-numeric text, and so does decimal.Parse on the
                // budget further down. Either exception reaches the general catch, which logs it
                // and alerts the user. The empty-text fallbacks at the progress report further
                // down are therefore reached only with text that already parsed here.
                int delay = int.Parse(this.txtDelay.Text);
                //if delay is greater than 0 and the probability of schedule issue remains at low
                if (delay != 0 && this.ddlRiskSchedule.SelectedValue == "1")
                {
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Select a schedule probability.');", true);
                    return;
                }
                decimal Budget = decimal.Parse(this.txtBudget.Text);
                //if projected increase is more than 0 and probability of budget issue remains low
                if (Budget != 0 && this.ddlRiskBudget.SelectedValue == "1")
                {
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Select a budget probability.');", true);
                    return;
                }
                //impact quality is above low but quality risk is low
                if (this.ddlImpactQuality.SelectedValue != "1" && this.ddlQuality.SelectedValue == "1")
                {
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg2", "alert('Select a quality probability.');", true);
                    return;
                }
                // Taken from the completion pickers. The condition below holds only when start is
                // strictly earlier than end, since equal times compare to zero and are excluded.
                TimeSpan duration = renretroEndDate.SelectedDateTime - this.renretroStartDate.SelectedDateTime;
                //if the start date time is less than and equal to end date time
                if (this.renretroStartDate.SelectedDateTime.CompareTo(this.renretroEndDate.SelectedDateTime) <= 0 && this.renretroStartDate.SelectedDateTime.CompareTo(this.renretroEndDate.SelectedDateTime) != 0)
                {
                    // A new job object carrying only the key and the changed fields is sent, so
                    // fields left null are not written and the rest of the record stays as it was.
                    // crmJob supplies the id here and the name for the progress report.
                    obvaza_q_projectjob job = new obvaza_q_projectjob();
                    obvaza_q_projectjob crmJob = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), new AllColumns());
                    job.obvaza_q_projectjobid = crmJob.obvaza_q_projectjobid;
                    job.obvaza_starttime = new CrmDateTime(this.renretroStartDate.SelectedDateTime);
                    job.obvaza_endtime = new CrmDateTime(this.renretroEndDate.SelectedDateTime);
                    job.obvaza_reportedtime = new CrmNumber();
                    // The description is cut to its first 2000 characters both here and on the
                    // progress report.
                    if (this.txtWorkDescription.Text.Length > 2000)
                    {
                        job.obvaza_description = this.txtWorkDescription.Text.Substring(0, 2000);
                    }
                    else
                    {
                        job.obvaza_description = this.txtWorkDescription.Text;
                    }
                    // Convert.ToInt32 rounds to the nearest whole minute, with halves going to the
                    // even number: 90.5 gives 90 and 91.5 gives 92. A span of 09:00 to 17:30
                    // stores 510.
                    job.obvaza_reportedtime.Value = Convert.ToInt32(duration.TotalMinutes);
                    serviceWrapper.crmService.Update(job);

                    // update activity stuff
                    SetStateOBVAZA_q_projectjobRequest setJobState = new SetStateOBVAZA_q_projectjobRequest
                        {
                            OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active,
                            OBVAZA_q_projectjobStatus = (int)ProjectJobStatus.Completed,
                            EntityId = crmJob.obvaza_q_projectjobid.Value
                        };
                    // The job stays in the Active state while its status is set to the completed
                    // value, matching the status the other handlers test for.
                    serviceWrapper.crmService.Execute(setJobState);
                    //Schedule 
                    serviceappointment sa = new serviceappointment();
                    // saId is set only when Page_Load found a service appointment; otherwise this
                    // Guid constructor throws after the job update and state change above have
                    // already been applied.
                    serviceappointment saCRM = (serviceappointment)serviceWrapper.crmService.Retrieve(EntityName.serviceappointment.ToString(), new Guid(saId), new AllColumns());
                    // Scheduled and actual times are both set to the times entered, so the
                    // appointment records the work as done in that span.
                    sa.activityid = saCRM.activityid;
                    sa.scheduledend = new CrmDateTime(this.renretroEndDate.SelectedDateTime);
                    sa.actualend = new CrmDateTime(this.renretroEndDate.SelectedDateTime);
                    sa.scheduledstart = new CrmDateTime(this.renretroStartDate.SelectedDateTime);
                    sa.actualstart = new CrmDateTime(this.renretroStartDate.SelectedDateTime);
                    serviceWrapper.crmService.Update(sa);
                    SetStateServiceAppointmentRequest sastateReq = new SetStateServiceAppointmentRequest
                        {
                            ServiceAppointmentState = ServiceAppointmentState.Closed,
                            ServiceAppointmentStatus = 8,
                            EntityId = saCRM.activityid.Value
                        };
                    // Closes the appointment with status value 8, the same value Page_Load tests
                    // to lock Close Job.
                    SetStateServiceAppointmentResponse sastateResp = (SetStateServiceAppointmentResponse)serviceWrapper.crmService.Execute(sastateReq);
                    //Task
                    obvaza_q_projecttask task = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), ProjectTaskId, new AllColumns());
                    obvaza_q_projecttask taskToUpdate = new obvaza_q_projecttask();
                    taskToUpdate.obvaza_q_projecttaskid = task.obvaza_q_projecttaskid;
                    taskToUpdate.obvaza_tasktocomplete = new CrmNumber();
                    // One job fewer is left to do, so a count of 3 becomes 2. A null count is
                    // written as 0 rather than -1.
                    if (task.obvaza_tasktocomplete != null)
                    {
                        taskToUpdate.obvaza_tasktocomplete.Value = task.obvaza_tasktocomplete.Value - 1;
                    }
                    else
                    {
                        taskToUpdate.obvaza_tasktocomplete.Value = 0;
                    }

                    //update task with actual hours
                    QueryExpression jobquery = new QueryExpression();
                    jobquery.EntityName = "obvaza_q_projectjob";
                    jobquery.Criteria = new FilterExpression();
                    jobquery.Criteria.FilterOperator = LogicalOperator.And;
                    ColumnSet attributes_job = new ColumnSet();
                    attributes_job.Attributes = new string[] { "statuscode", "obvaza_reportedtime" };
                    jobquery.ColumnSet = attributes_job;
                    ConditionExpression conditionJobs = new ConditionExpression();
                    conditionJobs.AttributeName = "obvaza_projecttaskid";
                    conditionJobs.Operator = ConditionOperator.Equal;
                    conditionJobs.Values = new object[] { task.obvaza_q_projecttaskid.Value };

                    jobquery.Criteria.Conditions = new ConditionExpression[] { conditionJobs };
                    //get all the jobs for the task
                    BusinessEntityCollection jobs = serviceWrapper.crmService.RetrieveMultiple(jobquery);
                    // Sums obvaza_reportedtime, which is in minutes. This job's own minutes and
                    // completed status are counted because its update and state change ran before
                    // this query.
                    int actualhours = 0;
                    int countCompleteJobs = 0;
                    foreach (obvaza_q_projectjob taskJob in jobs.BusinessEntities)
                    {
                        //does task have a report duration. need this check if theres one jobs.
                        if (taskJob.obvaza_reportedtime != null)
                        {
                            actualhours = actualhours + taskJob.obvaza_reportedtime.Value;
                        }
                        if (taskJob.statuscode.Value == (int)ProjectJobStatus.Completed)
                        {
                            ++countCompleteJobs;
                        }
                    }
                    ColumnSet attributes_proj = new ColumnSet();
                    {
                        attributes_proj.Attributes = new string[] { "obvaza_hoursinday" };
                    }
                    // Read only for obvaza_hoursinday; projId comes from ViewState, set on the
                    // first request.
                    obvaza_q_project proj = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(projId), attributes_proj);
                    if (task.obvaza_noofdays != null && proj.obvaza_hoursinday != null)
                    {
                        double days = task.obvaza_noofdays.Value;
                        float hoursinday = proj.obvaza_hoursinday.Value;
                        // Progress is the sum of reported time over all the task's jobs, in hours,
                        // divided by the project's hours in a day, divided by the task's number of
                        // days, times 100. It is written only when both the number of days and the
                        // hours in a day are present. Otherwise the task's existing progress is
                        // left untouched, because the field is not sent.
                        float progresshours = actualhours / 60f / hoursinday;
                        // For example, 960 minutes over the task's jobs, 8 hours in a day and 4
                        // days give 960 / 60 / 8 = 2 days, and 2 / 4 * 100 = 50. This is float
                        // arithmetic, so a zero hours in a day or zero days yields infinity or NaN
                        // instead of throwing.
                        float progress = progresshours / (float)days * 100;
                        taskToUpdate.obvaza_progress = new CrmFloat(progress);
                    }
                    // The field receives the summed minutes as they are, the same total that the
                    // display string below turns into hours.
                    taskToUpdate.obvaza_actualhours = new CrmNumber(actualhours);
                    // obvaza_reportedtime is stored in minutes (see the job update above), so
                    // dividing by 60 gives hours. For example, 150 minutes gives 2.5 and is shown
                    // as "2.5 hours".
                    double convert = actualhours / 60d;
                    taskToUpdate.obvaza_actualhoursdisplay = ((System.Math.Round((decimal)convert, 2))).ToString() + " hours"; //convert the hours
                    //completed hours/total hours
                    taskToUpdate.obvaza_activities = countCompleteJobs.ToString() + "/" + jobs.BusinessEntities.Length.ToString();
                    // The activities text is completed jobs over all jobs of the task, so 2 of 5
                    // gives "2/5". Only the fields set on taskToUpdate are sent.
                    serviceWrapper.crmService.Update(taskToUpdate);
                    //create the progress report
                    obvaza_qprogressreport progressReport = new obvaza_qprogressreport();
                    // The report is linked to the task, its project and this job, and takes the
                    // job's name.
                    progressReport.obvaza_projecttaskid = new Lookup();
                    progressReport.obvaza_projecttaskid.Value = task.obvaza_q_projecttaskid.Value;
                    progressReport.obvaza_projectid = new Lookup();
                    progressReport.obvaza_projectid.Value = task.obvaza_taskprojectid.Value;
                    progressReport.obvaza_name = crmJob.obvaza_name;
                    progressReport.obvaza_projectjobid = new Lookup();
                    progressReport.obvaza_projectjobid.Value = crmJob.obvaza_q_projectjobid.Value;
                    if (this.txtWorkDescription.Text.Length > 2000)
                    {
                        progressReport.obvaza_summaryofcompletedworks = this.txtWorkDescription.Text.Substring(0, 2000);
                    }
                    else
                    {
                        progressReport.obvaza_summaryofcompletedworks = this.txtWorkDescription.Text;
                    }
                    if (this.txtRiskDescription.Text.Length > 2000)
                    {
                        progressReport.obvaza_description = this.txtRiskDescription.Text.Substring(0, 2000);
                    }
                    else
                    {
                        progressReport.obvaza_description = this.txtRiskDescription.Text;
                    }
                    progressReport.obvaza_projectionriskalerts = new CrmBoolean();
                    // The alerts flag is set to true on every report created here, whatever risks
                    // were chosen.
                    progressReport.obvaza_projectionriskalerts.Value = true;
                    progressReport.obvaza_impactbudget = new Picklist();
                    // Each picklist is written as the item position plus one, so the third item in
                    // a list stores 3; see the note in LoadPicklist on when that equals the item's
                    // value.
                    progressReport.obvaza_impactbudget.Value = ddlRiskBudget.SelectedIndex + 1;
                    progressReport.obvaza_impactschedule = new Picklist();
                    progressReport.obvaza_impactschedule.Value = ddlRiskSchedule.SelectedIndex + 1;
                    progressReport.obvaza_impactquality = new Picklist();
                    progressReport.obvaza_impactquality.Value = ddlQuality.SelectedIndex + 1;
                    progressReport.obvaza_impactqlty = new Picklist();
                    progressReport.obvaza_impactqlty.Value = ddlImpactQuality.SelectedIndex + 1;
                    progressReport.obvaza_probability = new Picklist();
                    progressReport.obvaza_probability.Value = ddlProbability.SelectedIndex + 1;
                    progressReport.obvaza_delay = new CrmNumber();
                    // Both numbers already parsed in the validation above, so these values equal
                    // the ones checked there; the else branches would write 0 for empty text.
                    if (this.txtDelay.Text != "")
                    {
                        progressReport.obvaza_delay.Value = int.Parse(this.txtDelay.Text);
                    }
                    else
                    {
                        progressReport.obvaza_delay.Value = 0;
                    }

                    progressReport.obvaza_budget = new CrmMoney();
                    if (this.txtBudget.Text != "")
                    {
                        progressReport.obvaza_budget.Value = decimal.Parse(this.txtBudget.Text);
                    }
                    else
                    {
                        progressReport.obvaza_budget.Value = 0;
                    }
                    // The report is created after the task update, so if creation fails the job,
                    // appointment and task changes above still stand and the catch alerts the
                    // user.
                    serviceWrapper.crmService.Create(progressReport);
                    long leftover = 0;
                    // The cast cuts off part minutes where the stored reported time rounded them,
                    // so 125.6 minutes shows "0 days, 2 hours, 5 mins" while 126 was stored.
                    long durationDays = System.Math.DivRem((long)duration.TotalMinutes, 1440, out leftover);
                    long hours = System.Math.DivRem(leftover, 60, out leftover);
                    long mins = leftover;
                    this.lblDuration.Text = durationDays + " days, " + hours + " hours, " + mins + " mins";
                    // After success the form is locked read-only, Close Job stays off, and New Job
                    // and Cost are unlocked.
                    btnCancel.Visible = false;
                    btnComplete.Visible = false;
                    txtSubject.ReadOnly = true;
                    renretroStartDate.Enabled = false;
                    renretroEndDate.Enabled = false;
                    btnNewJob.Enabled = true;
                    btnCloseJob.Enabled = false;
                    btnCost.Enabled = true;
                    this.txtWorkDescription.ReadOnly = true;
                    this.txtRiskDescription.ReadOnly = true;
                    ddlRiskBudget.Enabled = false;
                    ddlRiskSchedule.Enabled = false;
                    ddlQuality.Enabled = false;
                    txtBudget.Enabled = false;
                    txtDelay.Enabled = false;
                    ddlImpactQuality.Enabled = false;
                    ddlProbability.Enabled = false;
                    this.pnlSA.Visible = false;
                    this.pnlStart.Visible = true;
                }
                else
                {
                    // Reached when end is equal to or earlier than start; nothing is written.
                    ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg3", "alert('End date time is less than or equal to start date time');", true);
                }

            }
            catch (SoapException ex)
            {
                // Both catches log the error and alert the user; any CRM step that ran before the
                // failure is not undone.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg4", "alert('The job could not be completed.');", true);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(btnComplete, btnComplete.GetType(), "validmsg4", "alert('The job could not be completed.');", true);
            }
        }

        /// <summary>
        /// The button with the same name in the saving the job page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (pnlCost.Visible)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
                }
                // txtUser1 is a hidden field filled from the resource lookup; empty means no user
                // is chosen.
                if (txtUser1.Value == "")
                {
                    //Select a user
                    ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Select a user');", true);
                    return;
                }
                // Rows are checked against the grid, not the ViewState table, before anything is
                // created.
                if (gvTask.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "key1", "alert('Add activities to the task before saving.');", true);
                    return;
                }
                // Every row must have an activity text and a start strictly before its end; equal
                // times are rejected. The first bad row stops the save with nothing written.
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    TextBox txtActivity = (TextBox)gvTask.Rows[i].FindControl("txtActivity");
                    renretroDateTime startDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                    renretroDateTime endDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");
                    if (txtActivity.Text == "")
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Enter a description for the activity.');", true);
                        return;
                    }
                    if (startDate.SelectedDateTime.CompareTo(endDate.SelectedDateTime) >= 0)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Activity start date time is greater then activity end date time.');", true);
                        return;
                    }
                }
                // counter walks the grid rows in step with the table rows, which holds because the
                // grid is always bound from this table; jobCounter counts only rows that produced
                // new records.
                int counter = 0;
                int jobCounter = 0;
                if (this.ViewState["TaskScheduleTable"] != null)
                {
                    System.Data.DataTable dt = (System.Data.DataTable)this.ViewState["TaskScheduleTable"];
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 1; i <= dt.Rows.Count; i++)
                        {
                            TextBox txtActivity = (TextBox)gvTask.Rows[counter].FindControl("txtActivity");
                            TextBox txtDuration = (TextBox)gvTask.Rows[counter].FindControl("txtDuration");
                            Label lblSAId = (Label)gvTask.Rows[counter].FindControl("lblSAId");
                            Label lblDate = (Label)gvTask.Rows[counter].FindControl("lblDate");
                            Label lblEndDate = (Label)gvTask.Rows[counter].FindControl("lblEndDate");
                            Label lblProjectJobId = (Label)gvTask.Rows[counter].FindControl("lblProjectJobId");
                            renretroDateTime startDate = (renretroDateTime)gvTask.Rows[counter].FindControl("renretroStartDate");
                            renretroDateTime endDate = (renretroDateTime)gvTask.Rows[counter].FindControl("renretroEndDate");
                            // Rows with no job id and no appointment id are new and get records;
                            // others are skipped.
                            if (lblProjectJobId.Text == "" && lblSAId.Text == "")
                            {
                                #region job
                                obvaza_q_projectjob job = new obvaza_q_projectjob();
                                // When both hidden fields hold ids, the contact branch runs second
                                // and replaces the equipment lookup with a null one, so the job
                                // carries only the contact. The explicit null lookup clears the
                                // other field on the new record.
                                if (this.txtEquipment1.Value != "")
                                {
                                    job.obvaza_equipmentid = new Lookup();
                                    job.obvaza_equipmentid.Value = new Guid(this.txtEquipment1.Value);
                                    job.obvaza_contactid = new Lookup();
                                    job.obvaza_contactid.IsNull = true;
                                    job.obvaza_contactid.IsNullSpecified = true;
                                }
                                if (this.txtContact1.Value != "")
                                {
                                    job.obvaza_contactid = new Lookup();
                                    job.obvaza_contactid.Value = new Guid(this.txtContact1.Value);
                                    job.obvaza_equipmentid = new Lookup();
                                    job.obvaza_equipmentid.IsNull = true;
                                    job.obvaza_equipmentid.IsNullSpecified = true;
                                }
                                job.obvaza_projecttaskid = new Lookup();
                                job.obvaza_projecttaskid.Value = ProjectTaskId;
                                job.obvaza_starttime = new CrmDateTime(startDate.SelectedDateTime);
                                job.obvaza_endtime = new CrmDateTime(endDate.SelectedDateTime);
                                // Job name and appointment subject are both cut to the first 100
                                // characters of the activity text.
                                if (txtActivity.Text.Length > 100)
                                {
                                    job.obvaza_name = txtActivity.Text.Substring(0, 100);
                                }
                                else
                                {
                                    job.obvaza_name = txtActivity.Text;
                                }
                                job.obvaza_projectname = this.txtProjectName.Value;

                                // The new job's id is needed for the appointment's regarding
                                // lookup, so the job must be created first.
                                Guid jobid = serviceWrapper.crmService.Create(job);

                                #endregion
                                #region serviceappointment creation
                                serviceappointment serviceappointment = new serviceappointment();
                                serviceappointment.regardingobjectid = new Lookup();
                                serviceappointment.regardingobjectid.Value = jobid;
                                serviceappointment.regardingobjectid.type = EntityName.obvaza_q_projectjob.ToString();
                                if (txtActivity.Text.Length > 100)
                                {
                                    serviceappointment.subject = txtActivity.Text.Substring(0, 100);
                                }
                                else
                                {
                                    serviceappointment.subject = txtActivity.Text;
                                }
                                serviceappointment.serviceid = new Lookup();
                                // serviceId must be a Guid string from Page_Load; otherwise this
                                // throws after the job above was already created.
                                serviceappointment.serviceid.Value = new Guid(serviceId);
                                serviceappointment.scheduledstart = new CrmDateTime(startDate.SelectedDateTime);
                                serviceappointment.scheduledend = new CrmDateTime(endDate.SelectedDateTime);
                                serviceappointment.statuscode = new Status();
                                // The appointment is created with status value 2 and then moved to
                                // the Scheduled state with status value 4 by the request below.
                                serviceappointment.statuscode.Value = 2;
                                activityparty activityParty = new activityparty();
                                activityParty.partyid = new Lookup();
                                // With equipment chosen, the equipment is the resource and the
                                // user only owns the appointment; otherwise the user is both owner
                                // and resource and the contact, if any, is added as customer.
                                if (this.txtEquipment1.Value != "")
                                {
                                    activityParty.partyid.Value = new Guid(this.txtEquipment1.Value);
                                    activityParty.partyid.type = EntityName.equipment.ToString();
                                    serviceappointment.resources = new activityparty[] { activityParty };
                                    serviceappointment.ownerid = new Owner();
                                    serviceappointment.ownerid.Value = new Guid(this.txtUser1.Value);
                                    serviceappointment.ownerid.type = EntityName.systemuser.ToString();
                                }
                                else
                                {
                                    activityParty.partyid.Value = new Guid(this.txtUser1.Value);
                                    activityParty.partyid.type = EntityName.systemuser.ToString();
                                    serviceappointment.resources = new activityparty[] { activityParty };
                                    serviceappointment.ownerid = new Owner();
                                    serviceappointment.ownerid.Value = new Guid(this.txtUser1.Value);
                                    serviceappointment.ownerid.type = EntityName.systemuser.ToString();
                                    if (this.txtContact1.Value != "")
                                    {
                                        activityparty customerParty = new activityparty();
                                        customerParty.partyid = new Lookup();
                                        customerParty.partyid.Value = new Guid(this.txtContact1.Value);
                                        customerParty.partyid.type = EntityName.contact.ToString();
                                        serviceappointment.customers = new activityparty[] { customerParty };
                                    }
                                }

                                // Each create and state change commits on its own, so a failure
                                // partway leaves the rows already handled in CRM and stops at the
                                // catch.
                                Guid newSAid = serviceWrapper.crmService.Create(serviceappointment);
                                SetStateServiceAppointmentRequest serviceappointmentStateReq = new SetStateServiceAppointmentRequest
                                    {
                                        ServiceAppointmentState = ServiceAppointmentState.Scheduled,
                                        ServiceAppointmentStatus = 4,
                                        EntityId = newSAid
                                    };
                                SetStateServiceAppointmentResponse serviceappointmentStateResp = (SetStateServiceAppointmentResponse)serviceWrapper.crmService.Execute(serviceappointmentStateReq);
                                #endregion
                                jobCounter++;

                            }
                            counter++;
                        }
                        obvaza_q_projecttask task = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), ProjectTaskId, new AllColumns());
                        obvaza_q_projecttask taskToUpdate = new obvaza_q_projecttask();
                        taskToUpdate.obvaza_q_projecttaskid = task.obvaza_q_projecttaskid;
                        taskToUpdate.obvaza_tasktocomplete = new CrmNumber();
                        if (task.obvaza_tasktocomplete != null)
                        {
                            // New jobs add to the count left to do, so 2 left plus 3 new rows
                            // gives 5; a null count becomes just the new rows.
                            taskToUpdate.obvaza_tasktocomplete.Value = task.obvaza_tasktocomplete.Value + jobCounter;
                        }
                        else
                        {
                            taskToUpdate.obvaza_tasktocomplete.Value = jobCounter;
                        }

                        //update task with actual hours
                        QueryExpression jobquery = new QueryExpression();
                        jobquery.EntityName = "obvaza_q_projectjob";
                        jobquery.Criteria = new FilterExpression();
                        jobquery.Criteria.FilterOperator = LogicalOperator.And;
                        ColumnSet attributes_job = new ColumnSet();
                        // Only status is needed here, since saving adds no reported time.
                        attributes_job.Attributes = new string[] { "statuscode" };
                        jobquery.ColumnSet = attributes_job;
                        ConditionExpression conditionJobs = new ConditionExpression();
                        conditionJobs.AttributeName = "obvaza_projecttaskid";
                        conditionJobs.Operator = ConditionOperator.Equal;
                        conditionJobs.Values = new object[] { task.obvaza_q_projecttaskid.Value };

                        jobquery.Criteria.Conditions = new ConditionExpression[] { conditionJobs };
                        //get all the jobs for the task
                        BusinessEntityCollection jobs = serviceWrapper.crmService.RetrieveMultiple(jobquery);
                        int countCompleteJobs = 0;
                        foreach (obvaza_q_projectjob taskJob in jobs.BusinessEntities)
                        {
                            if (taskJob.statuscode.Value == (int)ProjectJobStatus.Completed)
                            {
                                ++countCompleteJobs;
                            }
                        }
                        // Completed jobs over all jobs of the task, the same text
                        // btnComplete_Click writes.
                        taskToUpdate.obvaza_activities = countCompleteJobs.ToString() + "/" + jobs.BusinessEntities.Length.ToString(); ;
                        serviceWrapper.crmService.Update(taskToUpdate);
                    }

                }
                //Check if done
                ColumnSet attributes_currentJob = new ColumnSet();
                {
                    attributes_currentJob.Attributes = new string[] { "statuscode" };
                }
                // The current job is read again so Close Job follows its present status.
                obvaza_q_projectjob currentJob = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), attributes_currentJob);
                if (currentJob.statuscode.Value == (int)ProjectJobStatus.Completed)
                {
                    btnCloseJob.Enabled = false;
                }
                else
                {
                    btnCloseJob.Enabled = true;
                    pnlStart.Visible = true;
                }
                //Change Panels
                pnlStart.Visible = true;
                pnlSA.Visible = false;
                PnlAddJob.Visible = false;
                btnNewJob.Enabled = true;
                btnCost.Enabled = true;
                // Clearing the table and grid means the next Add starts a new empty table.
                this.ViewState["TaskScheduleTable"] = null;
                gvTask.DataSource = null;
                gvTask.DataBind();
            }
            catch (SoapException ex)
            {
                // Errors here are logged only; no alert is shown, and jobs and appointments
                // created before the failure stay in CRM.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Add button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonAdd_Click(object sender, EventArgs e)
        {
            // Adds a row to the new-jobs grid and keeps the cost panel hidden when it is flagged
            // visible.
            AddNewRowToGrid();
            if (pnlCost.Visible)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
            }
        }

        /// <summary>
        /// Appends one empty row to the new-jobs grid while keeping what the user has typed. With a
        /// table holding rows, it copies each grid row's controls back into the ViewState table,
        /// adds one row, binds again and calls SetPreviousData to refill the controls. With no
        /// table, or an empty one, it makes a six-column table with one empty row, binds it, stores
        /// it and calls SetData to set default times.
        /// </summary>
        private void AddNewRowToGrid()
        {
            try
            {
                int rowIndex = 0;

                if (this.ViewState["TaskScheduleTable"] != null)
                {
                    // The table in ViewState is the only copy of the rows between postbacks;
                    // binding the grid rebuilds the row controls from it.
                    System.Data.DataTable dt = (System.Data.DataTable)this.ViewState["TaskScheduleTable"];
                    System.Data.DataRow drCurrentRow = null;
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 1; i <= dt.Rows.Count; i++)
                        {
                            #region Get Control
                            TextBox txtActivity = (TextBox)gvTask.Rows[rowIndex].FindControl("txtActivity");
                            TextBox txtDuration = (TextBox)gvTask.Rows[rowIndex].FindControl("txtDuration");
                            Label SAId = (Label)gvTask.Rows[rowIndex].FindControl("lblSAId");
                            Label StartDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                            Label EndDate = (Label)gvTask.Rows[rowIndex].FindControl("lblEndDate");
                            Label ProjectJobId = (Label)gvTask.Rows[rowIndex].FindControl("lblProjectJobId");
                            renretroDateTime startdatetime = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroStartDate");
                            renretroDateTime enddatetime = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroEndDate");
                            // Row pickers are rebuilt on each bind and need the format applied
                            // again.
                            startdatetime.DateFormat = format;
                            enddatetime.DateFormat = format;
                            #endregion
                            #region Get Dates
                            // The label takes the picker's value as text in the server's culture
                            // and DateTime.Parse reads it back with the same culture, so the round
                            // trip keeps the picked time.
                            StartDate.Text = startdatetime.SelectedDateTime.ToString();
                            if (StartDate.Text != "")
                            {
                                startdatetime.SelectedDateTime = DateTime.Parse(StartDate.Text);
                            }
                            else
                            {
                                startdatetime.SelectedDateTime = System.DateTime.Now;
                            }
                            EndDate.Text = enddatetime.SelectedDateTime.ToString();
                            if (EndDate.Text != "")
                            {
                                enddatetime.SelectedDateTime = DateTime.Parse(EndDate.Text);
                            }
                            else
                            {
                                enddatetime.SelectedDateTime = System.DateTime.Now;
                            }
                            #endregion
                            // A detached row is made on each pass; only the one from the last pass
                            // is added after the loop.
                            drCurrentRow = dt.NewRow();
                            // Copying the controls back before rebinding is what keeps the user's
                            // edits, because DataBind recreates every row from the table.
                            dt.Rows[i - 1]["Activity"] = txtActivity.Text;
                            dt.Rows[i - 1]["StartDate"] = StartDate.Text;
                            dt.Rows[i - 1]["EndDate"] = EndDate.Text;
                            dt.Rows[i - 1]["Duration"] = txtDuration.Text;
                            dt.Rows[i - 1]["SAId"] = SAId.Text;
                            dt.Rows[i - 1]["ProjectJobId"] = SAId.Text;
                            rowIndex++;
                        }
                        // SetPreviousData must run after DataBind, since the row controls it fills
                        // exist only once the grid is bound.
                        dt.Rows.Add(drCurrentRow);
                        this.ViewState["TaskScheduleTable"] = dt;
                        gvTask.DataSource = dt;
                        gvTask.DataBind();
                        SetPreviousData();
                    }
                    else
                    {
                        // An empty stored table gets the same treatment as no table: a new one
                        // with one blank row, which replaces the stored table.
                        System.Data.DataTable newTable = new System.Data.DataTable();
                        newTable.Columns.Add(new System.Data.DataColumn("Activity", typeof(System.String)));
                        newTable.Columns.Add(new System.Data.DataColumn("Duration", typeof(System.String)));
                        newTable.Columns.Add(new System.Data.DataColumn("StartDate", typeof(System.String)));
                        newTable.Columns.Add(new System.Data.DataColumn("EndDate", typeof(System.String)));
                        newTable.Columns.Add(new System.Data.DataColumn("SAId", typeof(System.String)));
                        newTable.Columns.Add(new System.Data.DataColumn("ProjectJobId", typeof(System.String)));
                        System.Data.DataRow newRow = newTable.NewRow();
                        newRow["Duration"] = string.Empty;
                        newRow["Activity"] = string.Empty;
                        newRow["StartDate"] = string.Empty;
                        newRow["EndDate"] = string.Empty;
                        newRow["SAId"] = string.Empty;
                        newRow["ProjectJobId"] = string.Empty;
                        newTable.Rows.Add(newRow);
                        gvTask.DataSource = newTable;
                        gvTask.DataBind();
                        this.ViewState["TaskScheduleTable"] = newTable;
                        SetData();
                    }
                }
                else
                {
                    // Column names must match those the grid template and the other grid methods
                    // use: Activity, Duration, StartDate, EndDate, SAId and ProjectJobId.
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.Columns.Add(new System.Data.DataColumn("Activity", typeof(System.String)));
                    dt.Columns.Add(new System.Data.DataColumn("Duration", typeof(System.String)));
                    dt.Columns.Add(new System.Data.DataColumn("StartDate", typeof(System.String)));
                    dt.Columns.Add(new System.Data.DataColumn("EndDate", typeof(System.String)));
                    dt.Columns.Add(new System.Data.DataColumn("SAId", typeof(System.String)));
                    dt.Columns.Add(new System.Data.DataColumn("ProjectJobId", typeof(System.String)));
                    System.Data.DataRow dr = dt.NewRow();
                    dr["Activity"] = string.Empty;
                    dr["Duration"] = string.Empty;
                    dr["StartDate"] = string.Empty;
                    dr["EndDate"] = string.Empty;
                    dr["SAId"] = string.Empty;
                    dr["ProjectJobId"] = string.Empty;
                    dt.Rows.Add(dr);
                    gvTask.DataSource = dt;
                    gvTask.DataBind();
                    this.ViewState["TaskScheduleTable"] = dt;
                    SetData();
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Refills each bound grid row's controls from the ViewState table after AddNewRowToGrid
        /// rebinds. Dates found in the table are parsed back into the pickers; an empty date gets a
        /// default built from the project's start or end time.
        /// </summary>
        private void SetPreviousData()
        {
            try
            {
                string ProjectStartDateTime = "";
                string ProjectenddateTime = "";

                ColumnSet attributes = new ColumnSet();
                attributes.Attributes = new string[] { "obvaza_starttime", "obvaza_endtime" };

                // The project is read on every call to get the names of its obvaza_starttime and
                // obvaza_endtime values; empty strings are kept when either is null.
                obvaza_q_project objProject = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(projId), attributes);
                if (objProject.obvaza_starttime != null)
                {
                    ProjectStartDateTime = objProject.obvaza_starttime.name;
                }
                if (objProject.obvaza_endtime != null)
                {
                    ProjectenddateTime = objProject.obvaza_endtime.name;
                }
                int rowIndex = 0;
                if (this.ViewState["TaskScheduleTable"] != null)
                {
                    System.Data.DataTable dt = (System.Data.DataTable)this.ViewState["TaskScheduleTable"];
                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            #region Controls
                            TextBox txtActivity = (TextBox)gvTask.Rows[rowIndex].FindControl("txtActivity");
                            TextBox txtDuration = (TextBox)gvTask.Rows[rowIndex].FindControl("txtDuration");
                            Label SAId = (Label)gvTask.Rows[rowIndex].FindControl("lblSAId");
                            Label StartDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                            Label EndDate = (Label)gvTask.Rows[rowIndex].FindControl("lblEndDate");
                            Label ProjectJobId = (Label)gvTask.Rows[rowIndex].FindControl("lblProjectJobId");
                            renretroDateTime startdatetime = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroStartDate");
                            renretroDateTime enddatetime = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroEndDate");
                            startdatetime.DateFormat = format;
                            enddatetime.DateFormat = format;
                            #endregion
                            #region Dates
                            // All six table columns are written back to the row's text boxes and
                            // labels so they match the table.
                            StartDate.Text = dt.Rows[i]["StartDate"].ToString();
                            EndDate.Text = dt.Rows[i]["EndDate"].ToString();
                            txtActivity.Text = dt.Rows[i]["Activity"].ToString();
                            txtDuration.Text = dt.Rows[i]["Duration"].ToString();
                            SAId.Text = dt.Rows[i]["SAId"].ToString();
                            ProjectJobId.Text = dt.Rows[i]["ProjectJobId"].ToString();
                            if (StartDate.Text != "")
                            {
                                startdatetime.SelectedDateTime = DateTime.Parse(StartDate.Text);

                            }

                            else
                            {
                                // The default is 08:00 today. With a project start time it becomes
                                // that hour and minute on the next day.
                                DateTime StartDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 8, 0, 0);
                                if (ProjectStartDateTime != "")
                                {
                                    // The text must be in an hour:minute form with nothing after
                                    // the minutes, such as "9:15", which gives 09:15 tomorrow. Any
                                    // suffix or a missing colon makes int.Parse or the index
                                    // throw, which the catch logs, and rows after that one keep
                                    // their bound values.
                                    string[] ProStartTimes = ProjectStartDateTime.Split(new Char[] { ':' });
                                    string ProHour = ProStartTimes[0];
                                    string ProMin = ProStartTimes[1];
                                    StartDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, int.Parse(ProHour), int.Parse(ProMin), 0);
                                    StartDateTime = StartDateTime.AddDays(1);
                                }
                                startdatetime.SelectedDateTime = StartDateTime;

                            }
                            if (EndDate.Text != "")
                            {
                                enddatetime.SelectedDateTime = DateTime.Parse(EndDate.Text);

                            }
                            else
                            {
                                // The end default is 17:00 today, or the project end time on the
                                // next day, by the same rule as the start.
                                DateTime EndDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 17, 0, 0);
                                if (ProjectenddateTime != "")
                                {
                                    string[] ProEndTimes = ProjectenddateTime.Split(new Char[] { ':' });
                                    string ProEndHour = ProEndTimes[0];
                                    string ProEndMin = ProEndTimes[1];
                                    EndDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, int.Parse(ProEndHour), int.Parse(ProEndMin), 0);
                                    EndDateTime = EndDateTime.AddDays(1);
                                }
                                enddatetime.SelectedDateTime = EndDateTime;


                            }
                            #endregion
                            rowIndex++;
                        }
                    }

                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sets the date pickers of a freshly bound grid from each row's date labels, or from
        /// defaults built from the project's start and end times. Unlike SetPreviousData it accepts
        /// times with an am or pm suffix and turns them into 24-hour values.
        /// </summary>
        private void SetData()
        {
            try
            {
                string ProjectStartDateTime = "";
                string ProjectenddateTime = "";
                ColumnSet attributes = new ColumnSet();
                attributes.Attributes = new string[] { "obvaza_starttime", "obvaza_endtime" };

                // The project is read again on each call; empty strings are kept for a null start
                // or end time.
                obvaza_q_project objProject = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(projId), attributes);
                if (objProject.obvaza_starttime != null)
                {
                    ProjectStartDateTime = objProject.obvaza_starttime.name;
                }
                if (objProject.obvaza_endtime != null)
                {
                    ProjectenddateTime = objProject.obvaza_endtime.name;
                }
                for (int rowIndex = 0; rowIndex < gvTask.Rows.Count; rowIndex++)
                {
                    #region Controls
                    TextBox txtActivity = (TextBox)gvTask.Rows[rowIndex].FindControl("txtActivity");
                    TextBox txtDuration = (TextBox)gvTask.Rows[rowIndex].FindControl("txtDuration");
                    Label SAId = (Label)gvTask.Rows[rowIndex].FindControl("lblSAId");
                    Label StartDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                    Label EndDate = (Label)gvTask.Rows[rowIndex].FindControl("lblEndDate");
                    Label ProjectJobId = (Label)gvTask.Rows[rowIndex].FindControl("lblProjectJobId");
                    renretroDateTime startdatetime = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroStartDate");
                    startdatetime.DateFormat = format;
                    renretroDateTime enddatetime = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroEndDate");
                    enddatetime.DateFormat = format;

                    #endregion
                    #region Dates
                    // A new row's date label is empty, so it gets a default; a filled label is
                    // parsed with the server's culture.
                    if (StartDate.Text != "")
                    {
                        startdatetime.SelectedDateTime = DateTime.Parse(StartDate.Text);

                    }
                    else
                    {
                        // Without a project start time the default stays 08:00 today; only a
                        // parsed project time is moved to the next day.
                        DateTime StartDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 8, 0, 0);
                        if (ProjectStartDateTime != "")
                        {
                            // For example "8:30 PM" splits into "8" and "30 pm"; the suffix is
                            // removed, leaving "30 " which int.Parse accepts with the trailing
                            // space, and 8 becomes 20, giving 20:30 tomorrow. "12:15 AM" gives
                            // hour 0 and "12:00 PM" keeps 12.
                            string[] ProStartTimes = ProjectStartDateTime.Split(new Char[] { ':' });
                            string ProHour = ProStartTimes[0];
                            string ProMin = ProStartTimes[1].ToLower();
                            if (ProMin.Contains("am"))
                            {
                                ProMin = ProMin.Replace("am", "");
                                if (int.Parse(ProHour) == 12)
                                {
                                    ProHour = "0";
                                }

                            }
                            else if (ProMin.Contains("pm"))
                            {
                                ProMin = ProMin.Replace("pm", "");
                                if (int.Parse(ProHour) < 12)
                                {
                                    int hour24 = 12 + int.Parse(ProHour);
                                    ProHour = hour24.ToString();
                                }
                            }
                            StartDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, int.Parse(ProHour), int.Parse(ProMin), 0);
                            StartDateTime = StartDateTime.AddDays(1);
                        }
                        startdatetime.SelectedDateTime = StartDateTime;

                    }
                    if (EndDate.Text != "")
                    {
                        enddatetime.SelectedDateTime = DateTime.Parse(EndDate.Text);

                    }
                    else
                    {
                        // End defaults to 17:00 today, or the project end time, converted the same
                        // way, on the next day.
                        DateTime EndDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 17, 0, 0);
                        if (ProjectenddateTime != "")
                        {
                            string[] ProEndTimes = ProjectenddateTime.Split(new Char[] { ':' });
                            string ProEndHour = ProEndTimes[0];
                            string ProEndMin = ProEndTimes[1].ToLower();
                            if (ProEndMin.Contains("am"))
                            {
                                ProEndMin = ProEndMin.Replace("am", "");
                                if (int.Parse(ProEndHour) == 12)
                                {
                                    ProEndHour = "0";
                                }

                            }
                            else if (ProEndMin.Contains("pm"))
                            {
                                // A pm hour below 12 gets 12 added, so "5:45 pm" becomes 17:45;
                                // "12:30 pm" stays 12:30.
                                ProEndMin = ProEndMin.Replace("pm", "");
                                if (int.Parse(ProEndHour) < 12)
                                {
                                    int hour24 = 12 + int.Parse(ProEndHour);
                                    ProEndHour = hour24.ToString();
                                }
                            }
                            EndDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, int.Parse(ProEndHour), int.Parse(ProEndMin), 0);
                            EndDateTime = EndDateTime.AddDays(1);

                        }
                        enddatetime.SelectedDateTime = EndDateTime;

                    }
                    #endregion

                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// Add task button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Does the same as ButtonAdd_Click but also catches and logs errors.
                AddNewRowToGrid();
                if (pnlCost.Visible)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Cancel cost Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancelCost_Click(object sender, EventArgs e)
        {
            // Close Job is unlocked again only when the job, read fresh from CRM, is not
            // completed.
            ColumnSet attributes_job = new ColumnSet();
            attributes_job.Attributes = new string[] { "statuscode" };
            obvaza_q_projectjob job = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), attributes_job);
            if (job.statuscode.Value == (int)ProjectJobStatus.Completed)
            {
                btnCloseJob.Enabled = false;
            }
            else
            {
                btnCloseJob.Enabled = true;
            }
            PnlAddJob.Visible = false;
            btnNewJob.Enabled = true;
            pnlCost.Visible = false;
            btnCost.Enabled = true;
            pnlSA.Visible = false;
            pnlStart.Visible = true;

        }

        /// <summary>
        /// Cost button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCost_Click(object sender, EventArgs e)
        {
            // The cost panel opens with empty description and notes and the job's current expenses
            // listed.
            txtDescription.Text = "";
            txtNotes.Text = "";
            pnlStart.Visible = false;
            LoadExpenses();
            pnlCost.Visible = true;
            pnlSA.Visible = false;
            PnlAddJob.Visible = false;
            btnNewJob.Enabled = false;
            btnCloseJob.Enabled = false;
            btnCost.Enabled = false;
            // Runs the client function TypeDropdown with the drop-down's rendered client id, so
            // the id must match the ctl00 and MainContent naming containers.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "TypeDropdown('ctl00_MainContent_ddlType');", true);
        }

        /// <summary>
        /// Add cost Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCostAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Stays Guid.Empty when the fields are incomplete, which selects the warning
                // branch at the end.
                Guid expenseid = Guid.Empty;
                //Type Expense
                if (ddlType.SelectedValue == "2")
                {
                    // Quantity, cost and description are all required for this type; int.Parse and
                    // decimal.Parse throw on text they cannot read, and the catch only logs it.
                    if (txtCost.Text != "" && txtDescription.Text != "" && txtQty.Text != "")
                    {
                        // Total is quantity times unit cost, so 3 at 12.50 gives 37.50.
                        int qty = int.Parse(txtQty.Text);
                        decimal cost = decimal.Parse(txtCost.Text);
                        decimal total = (decimal)qty * cost;
                        obvaza_q_projectexpense expense = new obvaza_q_projectexpense();
                        expense.obvaza_projectjobid = new Lookup();
                        expense.obvaza_projectjobid.Value = new Guid(ProjectJobId);
                        string desc = txtDescription.Text;
                        if (desc.Length > 100)
                        {
                            expense.obvaza_name = desc.Substring(0, 100);
                            expense.obvaza_description = desc.Substring(0, 100);
                        }
                        else
                        {
                            expense.obvaza_name = desc;
                            expense.obvaza_description = desc;
                        }
                        expense.obvaza_quantity = new CrmFloat();
                        expense.obvaza_quantity.Value = qty;
                        expense.obvaza_expensecost = new CrmMoney();
                        expense.obvaza_expensecost.Value = cost;
                        expense.obvaza_total = new CrmMoney();
                        expense.obvaza_total.Value = total;
                        // The stored expense type matches the drop-down value for this branch, 2;
                        // the hours branch stores 1, which LoadExpenses reads back as hours.
                        expense.obvaza_expensetype = new Picklist(2);
                        expenseid = serviceWrapper.crmService.Create(expense);
                    }
                }
                // Type Hours
                else
                {
                    // For hours the time control must hold a non-zero number of minutes.
                    if (txtCost.Text != "" && txtDescription.Text != "" && qHours.EnteredMinutes != 0)
                    {
                        int mins = this.qHours.EnteredMinutes;
                        if (mins != 0)
                        {
                            // Minutes become hours as a float and are multiplied by the hourly
                            // cost, so 90 minutes at 40.00 gives 1.5 hours and a total of 60.00.
                            float hours = mins / 60f;
                            decimal cost = decimal.Parse(txtCost.Text);
                            decimal total = (decimal)hours * cost;
                            obvaza_q_projectexpense expense = new obvaza_q_projectexpense();
                            expense.obvaza_projectjobid = new Lookup();
                            expense.obvaza_projectjobid.Value = new Guid(ProjectJobId);
                            string desc = txtDescription.Text;
                            if (desc.Length > 100)
                            {
                                expense.obvaza_name = desc.Substring(0, 100);
                                expense.obvaza_description = desc.Substring(0, 100);
                            }
                            else
                            {
                                expense.obvaza_name = desc;
                                expense.obvaza_description = desc;
                            }
                            expense.obvaza_quantity = new CrmFloat();
                            expense.obvaza_quantity.Value = hours;
                            expense.obvaza_expensecost = new CrmMoney();
                            expense.obvaza_expensecost.Value = cost;
                            expense.obvaza_total = new CrmMoney();
                            expense.obvaza_total.Value = total;
                            expense.obvaza_expensetype = new Picklist(1);
                            expenseid = serviceWrapper.crmService.Create(expense);
                        }
                    }
                }
                //Upload Notes
                if (expenseid != Guid.Empty)
                {
                    // The attached file can only be stored on the note, so the note is made when
                    // it has text or a file.
                    if (txtNotes.Text != "" || UploadFile.HasFile)
                    {
                        // The note subject is the description followed by the current server time,
                        // read before the fields are cleared below.
                        annotation note = new annotation();
                        note.subject = this.txtDescription.Text + " " + System.DateTime.Now;
                        note.notetext = this.txtNotes.Text;
                        note.objectid = new Lookup();
                        note.objectid.Value = expenseid;
                        note.objecttypecode = new EntityNameReference();
                        note.objecttypecode.Value = EntityName.obvaza_q_projectexpense.ToString();
                        Guid noteId = serviceWrapper.crmService.Create(note);

                        //Upload file
                        if (UploadFile.HasFile && noteId != Guid.Empty)
                        {
                            // The file is sent as a second update to the note just created,
                            // carrying only the note's key and the file fields.
                            annotation fileNote = new annotation();
                            fileNote.annotationid = new Key();
                            // The buffer is sized to the posted length and filled from the request
                            // stream in one read.
                            byte[] byteArray = new byte[UploadFile.PostedFile.ContentLength];
                            UploadFile.PostedFile.InputStream.Read(byteArray, 0, UploadFile.PostedFile.ContentLength);

                            fileNote.annotationid.Value = noteId;
                            // The note body takes the file as Base64 text, with its name, content
                            // type and size.
                            fileNote.documentbody = System.Convert.ToBase64String(byteArray);
                            fileNote.filename = UploadFile.FileName;
                            fileNote.mimetype = UploadFile.PostedFile.ContentType;
                            fileNote.filesize = new CrmNumber(UploadFile.PostedFile.ContentLength);
                            serviceWrapper.crmService.Update(fileNote);
                        }
                    }

                    //Clear the cost panel
                    this.txtCost.Text = "";
                    // The cost fields are cleared only after a successful create, so on the
                    // warning path the user's input stays.
                    this.txtDescription.Text = "";
                    this.qHours.EnteredHours = 0;
                    this.txtQty.Text = "";
                    this.txtNotes.Text = "";

                    //Close the cost panel
                    // All columns are fetched, but only statuscode is read here.
                    obvaza_q_projectjob job = (obvaza_q_projectjob)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(), new Guid(ProjectJobId), new AllColumns());
                    // Close Job is locked for a completed job and unlocked otherwise; the start
                    // panel is shown in every case.
                    if (job.statuscode.Value == (int)ProjectJobStatus.Completed)
                    {
                        btnCloseJob.Enabled = false;
                        this.pnlSA.Visible = false;
                        this.pnlStart.Visible = true;
                    }
                    else if (job.statuscode.Value == 1)
                    {
                        this.pnlStart.Visible = true;
                        this.pnlSA.Visible = false;
                        btnCloseJob.Enabled = true;
                    }
                    else
                    {
                        btnCloseJob.Enabled = true;
                        pnlStart.Visible = true;
                        pnlSA.Visible = false;
                    }

                    // The cost panel is closed and New Job and Cost unlocked once the expense is
                    // saved.
                    this.pnlCost.Visible = false;
                    PnlAddJob.Visible = false;
                    btnNewJob.Enabled = true;
                    btnCost.Enabled = true;
                }
                else
                {
                    // With no expense created, the type drop-down script runs again and the user
                    // is told nothing was entered.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "TypeDropdown('ctl00_MainContent_ddlType');", true);
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg2", "alert('No expense details entered.');", true);
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// Duration Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnDuraton_Click(object sender, EventArgs e)
        {
            // The span is end minus start from the completion pickers, so 09:00 one day to 11:30
            // the next shows "1 days, 2 hours, 30 mins". An end before the start gives negative
            // parts.
            DateTime StartDateTime = this.renretroStartDate.SelectedDateTime;
            DateTime EndDateTime = this.renretroEndDate.SelectedDateTime;
            TimeSpan ts;
            ts = EndDateTime.Subtract(StartDateTime);
            this.lblDuration.Text = ts.Days + " days, " + ts.Hours + " hours, " + ts.Minutes + " mins";
            ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
        }

        /// <summary>
        /// Load cost
        /// </summary>
        private void LoadExpenses()
        {
            try
            {
                // Matches expenses whose job lookup is this job, sorted oldest first by creation
                // time.
                ConditionExpression condition_job = new ConditionExpression();
                condition_job.AttributeName = "obvaza_projectjobid";
                condition_job.Operator = ConditionOperator.Equal;
                condition_job.Values = new object[] { this.ProjectJobId };

                FilterExpression filter_job = new FilterExpression();
                filter_job.Conditions = new ConditionExpression[] { condition_job };
                filter_job.FilterOperator = LogicalOperator.And;

                QueryExpression query_expenses = new QueryExpression();
                query_expenses.ColumnSet = new AllColumns();
                query_expenses.Criteria = filter_job;
                query_expenses.EntityName = EntityName.obvaza_q_projectexpense.ToString();

                //Specify the Order expression
                OrderExpression order = new OrderExpression();
                order.AttributeName = "createdon";
                order.OrderType = OrderType.Ascending;
                query_expenses.Orders = new OrderExpression[] { order };

                BusinessEntityCollection entities_expenses = serviceWrapper.crmService.RetrieveMultiple(query_expenses);


                // All columns are text; link, NoteId and title are added but never filled here, so
                // they bind as empty.
                System.Data.DataTable expenseTable = new System.Data.DataTable();
                expenseTable.Columns.Add(new System.Data.DataColumn("Qty", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("Description", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("Cost", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("Total", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("JobId", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("link", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("NoteId", typeof(System.String)));
                expenseTable.Columns.Add(new System.Data.DataColumn("title", typeof(System.String)));
                if (entities_expenses.BusinessEntities.Length > 0)
                {
                    foreach (obvaza_q_projectexpense expense in entities_expenses.BusinessEntities)
                    {
                        System.Data.DataRow expenseRow = expenseTable.NewRow();
                        string qty = "";
                        if (expense.obvaza_expensetype.Value == 1)
                        {
                            // obvaza_quantity holds hours for this type. It is turned into minutes,
                            // rounded to whole minutes, and shown as hours and minutes. For example,
                            // 1.5 gives 90, shown as "01:30".
                            double totalMinutes = Math.Round(expense.obvaza_quantity.Value * 60, 0);
                            // Rounding to whole minutes first avoids losing a minute to float
                            // error; 0.26 hours gives 15.6, rounded to 16, shown as "00:16".
                            int hours = (int)totalMinutes / 60;
                            int minutes = (int)totalMinutes % 60;
                            qty = hours.ToString("00") + ":" + minutes.ToString("00");
                        }
                        else
                        {
                            // Other types show the quantity as the service formats it.
                            qty = expense.obvaza_quantity.formattedvalue;
                        }
                        expenseRow["Qty"] = qty;
                        expenseRow["Description"] = expense.obvaza_name;
                        // Cost and total are shown with two decimals.
                        expenseRow["Cost"] = expense.obvaza_expensecost.Value.ToString("0.00");
                        expenseRow["Total"] = expense.obvaza_total.Value.ToString("0.00");
                        // The expense's own id goes into the JobId column, which btnDelete_Click
                        // reads from the lblJobId label to delete it.
                        expenseRow["JobId"] = expense.obvaza_q_projectexpenseid.Value.ToString();
                        expenseTable.Rows.Add(expenseRow);
                    }
                    // Delete is shown only when there is at least one expense; the grid is bound
                    // in both cases so an empty list clears old rows.
                    gvExpenses.DataSource = expenseTable;
                    gvExpenses.DataBind();
                    btnDelete.Visible = true;
                }
                else
                {
                    gvExpenses.DataSource = expenseTable;
                    gvExpenses.DataBind();
                    btnDelete.Visible = false;
                }

            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);

            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Delete cost
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // Each checked row is deleted by its own call; a failure stops the loop, leaves
                // earlier deletions done and skips the reload.
                for (int i = 0; i < gvExpenses.Rows.Count; i++)
                {
                    CheckBox cbSelect = (CheckBox)gvExpenses.Rows[i].FindControl("cbSelect");
                    if (cbSelect.Checked == true)
                    {
                        serviceWrapper.crmService.Delete(EntityName.obvaza_q_projectexpense.ToString(), new Guid(((Label)gvExpenses.Rows[i].FindControl("lblJobId")).Text));
                    }
                }
                // The list is reloaded after deleting so the grid and the Delete button match what
                // is left.
                LoadExpenses();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "TypeDropdown('ctl00_MainContent_ddlType');", true);
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);

            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Delete the task row
        /// </summary>
        /// <param name="index"></param>
        private void DeleteRow(int index)
        {
            try
            {
                // Builds a new table from the grid's current controls, leaving out the row at
                // index, so the user's edits in the other rows are kept.
                System.Data.DataTable dt = new System.Data.DataTable();
                dt.Columns.Add(new System.Data.DataColumn("Activity", typeof(System.String)));
                dt.Columns.Add(new System.Data.DataColumn("Duration", typeof(System.String)));
                dt.Columns.Add(new System.Data.DataColumn("StartDate", typeof(System.String)));
                dt.Columns.Add(new System.Data.DataColumn("EndDate", typeof(System.String)));
                dt.Columns.Add(new System.Data.DataColumn("SAId", typeof(System.String)));
                dt.Columns.Add(new System.Data.DataColumn("ProjectJobId", typeof(System.String)));
                System.Data.DataRow dr = null;
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    Label lblProJobId = (Label)gvTask.Rows[i].FindControl("lblProjectJobId");
                    Label lblSAId = (Label)gvTask.Rows[i].FindControl("lblSAId");
                    // Rows before and after the removed one are copied in order; the removed row's
                    // job and appointment ids go into DeleteLink.
                    if (i != index)
                    {
                        //Task (setup job)
                        TextBox txtActivity = (TextBox)gvTask.Rows[i].FindControl("txtActivity");
                        TextBox txtDuration = (TextBox)gvTask.Rows[i].FindControl("txtDuration");
                        Label StartDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                        renretroDateTime startdatetime = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                        Label EndDate = (Label)gvTask.Rows[i].FindControl("lblEndDate");
                        renretroDateTime enddatetime = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");

                        dr = dt.NewRow();
                        dr["Duration"] = txtDuration.Text;
                        dr["Activity"] = txtActivity.Text;
                        // The pickers' values are stored as text in the server's culture and
                        // parsed back below with the same culture.
                        dr["StartDate"] = startdatetime.SelectedDateTime.ToString();
                        dr["EndDate"] = enddatetime.SelectedDateTime.ToString();
                        dr["SAId"] = lblSAId.Text;
                        dr["ProjectJobId"] = lblProJobId.Text;
                        dt.Rows.Add(dr);
                    }
                    else
                    {
                        DeleteJobSchedule SaRemove = new DeleteJobSchedule();
                        SaRemove.projectJobId = lblProJobId.Text;
                        SaRemove.saId = lblSAId.Text;
                        DeleteLink.Add(SaRemove);
                    }
                }
                // The new table replaces the stored one and is bound, so the grid and ViewState
                // agree again.
                this.ViewState["TaskScheduleTable"] = dt;
                gvTask.DataSource = dt;
                gvTask.DataBind();
                // The rebound rows get their format and dates back from the date labels; an empty
                // label gives the current server time.
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    Label StartDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                    renretroDateTime startdatetime = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                    startdatetime.DateFormat = format;
                    if (StartDate.Text != "")
                    {
                        startdatetime.SelectedDateTime = DateTime.Parse(StartDate.Text);
                    }
                    else
                    {
                        startdatetime.SelectedDateTime = System.DateTime.Now;
                    }
                    Label EndDate = (Label)gvTask.Rows[i].FindControl("lblEndDate");
                    renretroDateTime enddatetime = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");
                    enddatetime.DateFormat = format;
                    if (EndDate.Text != "")
                    {
                        enddatetime.SelectedDateTime = DateTime.Parse(EndDate.Text);
                    }
                    else
                    {
                        enddatetime.SelectedDateTime = System.DateTime.Now;
                    }
                }
                if (pnlCost.Visible)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "validmsg1", "HideCostPanel();", true);
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Used this in DeleteRow method 
        /// </summary>
        [Serializable]
        private struct DeleteJobSchedule
        {
            /// <summary>
            /// Fields are strings copied from the grid labels. The type is Serializable because
            /// DeleteLink keeps these in an ArrayList inside ViewState, which is serialised with
            /// the page.
            /// </summary>
            public string saId;
            public string projectJobId;
        }

        /// <summary>
        /// The grid passes the index of the row whose delete command was clicked.
        /// </summary>
        protected void gvTask_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            DeleteRow(e.RowIndex);
        }
        #endregion
    }
}
