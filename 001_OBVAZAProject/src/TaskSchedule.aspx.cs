/*
 * Lets a user schedule activities for one project task. On first load it reads the task, whose id
 * comes from the query string, and its project from the CRM service, shows one of three panels
 * based on the task's status and the project's stage, and lists the task's open jobs with their
 * first service appointment in an editable grid. The grid's rows are backed by a DataTable kept in
 * ViewState. The add and delete handlers copy edited control values back into that table, rebind,
 * and restore the date pickers, while deleted rows' ids wait in a second ViewState list. Save
 * deletes the queued jobs, creates a job, an assignment and a scheduled service appointment for
 * each new row, then updates the task's counters. Most methods catch exceptions and log them
 * through JobHelper rather than rethrowing.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper.MetadataSdk;
namespace OBVAZA.Project
{
    public partial class TaskSchedule : System.Web.UI.Page
    {
        /// <summary>
        /// Connection to the CRM services for the organisation named in the query string;
        /// crmService is used for records and requests, metaService for entity metadata. As a plain
        /// field it is not carried across requests, so Page_Load builds it again on every request
        /// before any event handler uses it.
        /// </summary>
        BRIVELIX.WebServiceWrapper.CrmWrapper serviceWrapper;
        /// <summary>
        /// Id of the project task being scheduled, parsed from the "id" query-string value in
        /// Page_Load on every request; a missing or malformed value makes the Guid constructor
        /// throw, and Page_Load's catch logs it.
        /// </summary>
        Guid ProjectTaskId;
        #region variable
        /// <summary>
        /// Each property in this region keeps its value in the page's ViewState under a key
        /// prefixed with TaskSchedule_, so it survives postbacks of this page. For reference types
        /// a key that was never set casts to null; the catch fallback is returned only when the
        /// cast itself throws.
        /// </summary>
        private ArrayList ScheduleList
        {
            get
            {
                try
                {
                    return (ArrayList)ViewState["TaskSchedule_ScheduleList"];
                }
                catch (Exception)
                {
                    return new ArrayList();
                }
            }
            set
            {
                ViewState["TaskSchedule_ScheduleList"] = value;
            }
        }
        /// <summary>
        /// Queue of DeleteJobSchedule entries for grid rows the user removed. Page_Load creates it
        /// empty on first load, DeleteRow appends to it, and btnSave_Click deletes the queued jobs.
        /// Because the getter hands back the object ViewState holds, calling Add on the result
        /// changes the stored list without going through the setter.
        /// </summary>
        private ArrayList DeleteLink
        {
            get
            {
                try
                {
                    return (ArrayList)ViewState["TaskSchedule_DeleteLink"];
                }
                catch (Exception)
                {
                    return new ArrayList();
                }
            }
            set
            {
                ViewState["TaskSchedule_DeleteLink"] = value;
            }
        }
        /// <summary>
        /// User's date format string, fetched once on first load through JobHelper and applied
        /// again to every grid date picker after each rebind, because binding creates new picker
        /// controls.
        /// </summary>
        private string format
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskSchedule_format"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskSchedule_format"] = value;
            }
        }
        /// <summary>
        /// Object type code of the systemuser entity as text, read from metadata on first load and
        /// copied into a hidden field; equipmentcode and contactcode below hold the same for
        /// equipment and contact.
        /// </summary>
        private string usercode
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskSchedule_usercode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskSchedule_usercode"] = value;
            }
        }
        private string equipmentcode
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskSchedule_equipmentcode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskSchedule_equipmentcode"] = value;
            }
        }
        private string contactcode
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskSchedule_contactcode"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskSchedule_contactcode"] = value;
            }
        }

        /// <summary>
        /// Id of the project's service as a Guid string; btnSave_Click parses it back into the
        /// serviceid of each new service appointment.
        /// </summary>
        private string serviceId
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskSchedule_serviceId"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskSchedule_serviceId"] = value;
            }
        }

        /// <summary>
        /// The project's start date in user time, stored on first load. Unboxing a missing value
        /// throws, so in that case the getter returns the current time.
        /// </summary>
        private DateTime ProjectStartDate
        {
            get
            {
                try
                {
                    return (DateTime)ViewState["TaskSchedule_ProjectStartDate"];
                }
                catch (Exception)
                {
                    return DateTime.Now;
                }
            }
            set
            {
                ViewState["TaskSchedule_ProjectStartDate"] = value;
            }
        }

        /// <summary>
        /// Id of the task's project as a Guid string; SetData and SetPreviousData parse it to read
        /// the project's default start and end times.
        /// </summary>
        private string projId
        {
            get
            {
                try
                {
                    return (string)ViewState["TaskSchedule_projId"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["TaskSchedule_projId"] = value;
            }
        }
        #endregion
        #region Page_Load
        /// <summary>
        /// Runs before any postback event handler, so it must set up serviceWrapper and
        /// ProjectTaskId on every request. Reading the records, choosing the panel and binding the
        /// grid happen only on the first request; after that the grid's contents come from
        /// ViewState.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Filled only inside the block below, then written to a hidden field for the
                // browser.
                string orgname = "";
                
                // Fields start null on each new page instance, so this block runs on postbacks too
                // and reads the query string again.
                if (serviceWrapper == null)
                {
                    serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(Request.QueryString["orgname"]); //pass in the orgname from the querystring... 1/18/11
                    ProjectTaskId = new Guid(Request.QueryString["id"]);
                    orgname = Request.QueryString["orgname"];
                }
                // First request only: on a postback, rebinding here would replace the ViewState
                // table and reset DeleteLink, discarding unsaved grid edits and pending deletions.
                if (!Page.IsPostBack)
                {

                    // Starts an empty deletion queue so DeleteRow has a list to add to on later
                    // postbacks.
                    DeleteLink = new ArrayList();
                    // The two schedule pickers at the top get the user's format now; grid pickers
                    // get it from the format property each time they are rebuilt.
                    format = JobHelper.UserDateFormatString(serviceWrapper);
                    qScheduleStart.DateFormat = format;
                    qScheduleEnd.DateFormat = format;
                    ColumnSet cols = new ColumnSet();
                    // Only these task columns are fetched; statuscode decides the panel and the
                    // rest fill the form.
                    cols.Attributes = new string[] { "obvaza_taskprojectid", "obvaza_name", "obvaza_instructions", "obvaza_taskstartdate", "obvaza_taskenddate", "statuscode" };
                    obvaza_q_projecttask taskdetails = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), ProjectTaskId, cols);

                    ColumnSet projectCols = new ColumnSet();
                    projectCols.Attributes = new string[] { "obvaza_stage", "obvaza_serviceid", "obvaza_startdate", "obvaza_name" };
                    // The project is found through the task's project lookup; if that lookup is
                    // missing, dereferencing it throws and the rest of the setup is skipped after
                    // the catch logs it.
                    obvaza_q_project projectdetails = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), taskdetails.obvaza_taskprojectid.Value, projectCols);
                    // serviceId, projId and ProjectStartDate go into ViewState so later postbacks
                    // can use them without reading the project again.
                    serviceId = projectdetails.obvaza_serviceid.Value.ToString();
                    projId = projectdetails.obvaza_q_projectid.Value.ToString();
                    ProjectStartDate = projectdetails.obvaza_startdate.UserTime;
                    txtProjectName.Value = projectdetails.obvaza_name;
                    // Panel choice: a closed task shows only the completed panel. Otherwise, a
                    // project stage of 1 or no stage shows only the no-add panel, and any other
                    // stage shows the editing panels and loads the data.
                    if (taskdetails.statuscode.Value == (int)ProjectStatus.Closed)
                    {
                        pnlNoAdd.Visible = false;
                        pnlUser.Visible = false;
                        pnDisplay.Visible = false;
                        pnlCompleted.Visible = true;
                    }
                    else if (projectdetails.obvaza_stage != null)
                    {
                        if (projectdetails.obvaza_stage.Value == 1)
                        {
                            pnlNoAdd.Visible = true;
                            pnDisplay.Visible = false;
                            pnlUser.Visible = false;
                        }
                        else
                        {
                            pnlNoAdd.Visible = false;
                            pnlUser.Visible = true;
                            pnDisplay.Visible = true;

                            // One request object is reused for three entities, changing only the
                            // logical name. RetrieveAsIfPublished includes unpublished metadata
                            // changes, and EntityOnly leaves out attributes and relationships.
                            RetrieveEntityRequest retrieveEntityRequest = new RetrieveEntityRequest();
                            retrieveEntityRequest.RetrieveAsIfPublished = true;
                            retrieveEntityRequest.LogicalName = EntityName.systemuser.ToString();
                            retrieveEntityRequest.EntityItems = EntityItems.EntityOnly;
                            RetrieveEntityResponse retrieveEntityResponse = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest);
                            EntityMetadata systemuserEntityMetadata = retrieveEntityResponse.EntityMetadata;
                            // The numeric type code is kept as text because it only ever goes into
                            // a hidden field and ViewState.
                            usercode = systemuserEntityMetadata.ObjectTypeCode.Value.ToString();

                            retrieveEntityRequest.LogicalName = EntityName.equipment.ToString();
                            retrieveEntityRequest.EntityItems = EntityItems.EntityOnly;
                            retrieveEntityResponse = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest);
                            EntityMetadata equipmentEntityMetadata = retrieveEntityResponse.EntityMetadata;
                            equipmentcode = equipmentEntityMetadata.ObjectTypeCode.Value.ToString();

                            retrieveEntityRequest.LogicalName = EntityName.contact.ToString();
                            retrieveEntityRequest.EntityItems = EntityItems.EntityOnly;
                            retrieveEntityResponse = (RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest);
                            EntityMetadata contactEntityMetadata = retrieveEntityResponse.EntityMetadata;
                            contactcode = contactEntityMetadata.ObjectTypeCode.Value.ToString();

                            txtName.Text = taskdetails.obvaza_name;
                            txtScopeofWork.Text = taskdetails.obvaza_instructions;
                            // Task dates are optional; without one the picker keeps its own
                            // default.
                            if (taskdetails.obvaza_taskstartdate != null)
                            {
                                qScheduleStart.SelectedDateTime = taskdetails.obvaza_taskstartdate.UserTime;
                            }
                            if (taskdetails.obvaza_taskenddate != null)
                            {
                                qScheduleEnd.SelectedDateTime = taskdetails.obvaza_taskenddate.UserTime;
                            }

                            // Hidden fields hand the three type codes and the org name to the
                            // browser.
                            txtUserCode.Value = usercode;
                            txtEquipmentCode.Value = equipmentcode;
                            txtContactCode.Value = contactcode;
                            txtOrgname.Value = orgname;
                            // BindData needs ProjectTaskId and format, which are both set above.
                            BindData();

                            // Queues a client-side call to ResourcePanel() that runs once the page
                            // has loaded in the browser; UpdatePanel1_Load registers the same key
                            // again on partial postbacks.
                            ScriptManager.RegisterStartupScript(this, GetType(), "validmsg1", "ResourcePanel();", true);
                        }
                    }
                    else
                    {
                        pnlNoAdd.Visible = true;
                        pnDisplay.Visible = false;
                        pnlUser.Visible = false;
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // SOAP faults from the CRM service carry their details in ex.Detail, which is
                // logged together with the full exception. Nothing is shown to the user; the page
                // renders with whatever was set before the failure.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion
        #region UpdatePanel1_Load Event
        /// <summary>
        /// Runs whenever UpdatePanel1 loads, including its partial postbacks. For user, equipment
        /// and contact, the field ending in 2 works as a flag: when it is set and the field ending
        /// in 1 holds an id, the visible text box gets a hand cursor on hover. The flag is then
        /// cleared, so the next postback reacts only to a newly set flag.
        /// </summary>
        protected void UpdatePanel1_Load(object sender, EventArgs e)
        {
            try
            {
                // resourceId is empty unless txtUser1 has a value, so the cursor is added only
                // when an id is present.
                if (txtUser2.Value != "")
                {
                    string resourceId = "";
                    if (txtUser1.Value != "")
                    {
                        resourceId = txtUser1.Value;
                    }
                    if (resourceId != "")
                    {
                        txtUser.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                    }
                }
                // Cleared whether or not it was set, so a stale flag never carries into the next
                // postback.
                txtUser2.Value = "";
                if (txtEquipment2.Value != "")
                {
                    string resourceId = "";
                    if (txtEquipment1.Value != "")
                    {
                        resourceId = txtEquipment1.Value;
                    }
                    if (resourceId != "")
                    {
                        txtEquipment.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                    }
                }
                txtEquipment2.Value = "";
                if (txtContact2.Value != "")
                {
                    string resourceId = "";
                    if (txtContact1.Value != "")
                    {
                        resourceId = txtContact1.Value;
                    }
                    if (resourceId != "")
                    {
                        txtContact.Attributes.Add("onMouseOver", "this.style.cursor='hand'");
                    }
                }
                txtContact2.Value = "";
                // Registers the ResourcePanel() call again so it runs after each partial update;
                // when the same type and key are registered twice in one request, only the first
                // script is kept.
                ScriptManager.RegisterStartupScript(this, GetType(), "validmsg1", "ResourcePanel();", true);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion
        #region BindData
        /// <summary>
        /// Loads the task's project jobs, oldest first, skips completed ones, and builds one grid
        /// row per remaining job using its first linked service appointment. The table is bound to
        /// gvTask and kept in ViewState as the grid's backing data for AddNewRowToGrid, DeleteRow
        /// and btnSave_Click. When the query returns no jobs at all, nothing is bound and no table
        /// is stored, so the first Add builds a fresh table.
        /// </summary>
        private void BindData()
        {
            try
            {
                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projecttaskid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectTaskId };
                FilterExpression filters = new FilterExpression();
                filters.Conditions = new ConditionExpression[] { condition };
                filters.FilterOperator = LogicalOperator.And;
                QueryExpression queryExpression = new QueryExpression();
                // AllColumns fetches every attribute of each job, including owner, equipment,
                // contact and status used below.
                queryExpression.ColumnSet = new AllColumns();
                queryExpression.Criteria = filters;
                queryExpression.EntityName = EntityName.obvaza_q_projectjob.ToString();
                // Ascending createdon order matters below: the resource fields are overwritten for
                // each job, so the most recently created open job decides which user, equipment
                // and contact are shown.
                OrderExpression orders = new OrderExpression();
                orders.AttributeName = "createdon";
                orders.OrderType = OrderType.Ascending;
                queryExpression.Orders = new OrderExpression[] { orders };
                BusinessEntityCollection projectjobs = serviceWrapper.crmService.RetrieveMultiple(queryExpression);
                // All six columns are strings; the grid's template controls are filled by these
                // names, and DeleteRow and AddNewRowToGrid build tables with the same columns.
                DataTable table = new DataTable();
                table.Columns.Add(new DataColumn("Activity", typeof(System.String)));
                table.Columns.Add(new DataColumn("Duration", typeof(System.String)));
                table.Columns.Add(new DataColumn("StartDate", typeof(System.String)));
                table.Columns.Add(new DataColumn("EndDate", typeof(System.String)));
                table.Columns.Add(new DataColumn("SAId", typeof(System.String)));
                table.Columns.Add(new DataColumn("ProjectJobId", typeof(System.String)));
                // With no jobs the method leaves both the grid and the ViewState table untouched.
                if (projectjobs.BusinessEntities.Length > 0)
                {
                    foreach (obvaza_q_projectjob projectjob in projectjobs.BusinessEntities)
                    {
                        #region get all schedule
                        // Completed jobs are left out of the grid, so they can't be edited or
                        // deleted here and Save never creates them again.
                        if (projectjob.statuscode.Value != (int)ProjectJobStatus.Completed)
                        {
                            // The user fields are always filled, because every job has an owner;
                            // equipment and contact are filled only when set.
                            txtUser.Value = projectjob.ownerid.name;
                            txtUser1.Value = projectjob.ownerid.Value.ToString();
                            if (projectjob.obvaza_equipmentid != null)
                            {
                                txtEquipment.Value = projectjob.obvaza_equipmentid.name;
                                txtEquipment1.Value = projectjob.obvaza_equipmentid.Value.ToString();
                                ddlResource.SelectedValue = "equipment";
                            }
                            // When a job has both equipment and contact, this assignment runs last
                            // and the drop-down ends on contact.
                            if (projectjob.obvaza_contactid != null)
                            {
                                txtContact.Value = projectjob.obvaza_contactid.name;
                                txtContact1.Value = projectjob.obvaza_contactid.Value.ToString();
                                ddlResource.SelectedValue = "contact";
                            }
                            // Fetches the service appointments regarding this job; only the first
                            // one returned fills the row's schedule.
                            ConditionExpression appointmentCondition = new ConditionExpression();
                            appointmentCondition.AttributeName = "regardingobjectid";
                            appointmentCondition.Operator = ConditionOperator.Equal;
                            appointmentCondition.Values = new object[] { projectjob.obvaza_q_projectjobid.Value };
                            FilterExpression appointmentFilters = new FilterExpression();
                            appointmentFilters.Conditions = new ConditionExpression[] { appointmentCondition };
                            appointmentFilters.FilterOperator = LogicalOperator.And;
                            QueryExpression appointmentQuery = new QueryExpression();
                            appointmentQuery.ColumnSet = new AllColumns();
                            appointmentQuery.Criteria = appointmentFilters;
                            appointmentQuery.EntityName = EntityName.serviceappointment.ToString();
                            BusinessEntityCollection appointments = serviceWrapper.crmService.RetrieveMultiple(appointmentQuery);
                            
                            DataRow row = table.NewRow();
                            // The job id marks the row as already saved; btnSave_Click creates
                            // records only for rows whose job and appointment ids are both empty.
                            row["ProjectJobId"] = projectjob.obvaza_q_projectjobid.Value.ToString();
                            // A job without a name leaves the cell null, which the grid shows as
                            // empty text.
                            if (projectjob.obvaza_name != null)
                            {
                                row["Activity"] = projectjob.obvaza_name;
                            }
                            if (appointments.BusinessEntities.Length > 0)
                            {
                                serviceappointment serviceapp = (serviceappointment)appointments.BusinessEntities[0];
                                // Converts scheduled minutes to whole days by integer division:
                                // 2000 minutes / 1440 = 1 day, and anything under 1440 shows 0.
                                int duration = serviceapp.scheduleddurationminutes.Value / 1440;
                                row["Duration"] = duration.ToString();
                                // DateTime values go into string columns, so they are stored as
                                // text; the loop below parses that text back with DateTime.Parse.
                                row["StartDate"] = serviceapp.scheduledstart.Value;
                                row["EndDate"] = serviceapp.scheduledend.Value;
                                row["SAId"] = serviceapp.activityid.Value.ToString();
                            }
                            table.Rows.Add(row);
                        }
                        #endregion
                    }
                    // An empty table is still bound when every job is completed, which is how
                    // AddNewRowToGrid later sees a stored table with no rows.
                    gvTask.DataSource = table;
                    gvTask.DataBind();
                    // Stored after binding so later postbacks can rebuild and save the grid
                    // without querying the service again.
                    this.ViewState["TaskScheduleTable"] = table;
                    // Binding creates fresh picker controls, so each row's start and end pickers
                    // are set from the hidden label text and given the user's format. A row
                    // without an appointment has empty labels; DateTime.Parse then throws, the
                    // catch logs it, and the rows after it keep their default picker values.
                    for (int i = 0; i < gvTask.Rows.Count; i++)
                    {
                        Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                        renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                        renretroStartDate.DateFormat = format;
                        renretroStartDate.SelectedDateTime = DateTime.Parse(lblDate.Text);

                        Label lblEndDate = (Label)gvTask.Rows[i].FindControl("lblEndDate");
                        renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");
                        renretroEndDate.DateFormat = format;
                        renretroEndDate.SelectedDateTime = DateTime.Parse(lblEndDate.Text);
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion
        #region btnSave_Click Event
        /// <summary>
        /// Validates the grid, applies pending deletions, creates records for new rows, and finally
        /// recalculates the task's counters. Existing rows are not written back; only rows without
        /// job and appointment ids are created. The calls are not grouped: if one fails part way,
        /// records created before it remain and the user is told the jobs could not be saved.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // All checks share the startup-script key key1, and only the first script
                // registered under a given type and key is kept, so the user sees just the alert
                // of the first failed check.
                bool Validation = true;
                if (txtUser1.Value == "")
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Select a user');", true);
                    Validation = false;
                }
                if (gvTask.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Add activities to the task before saving.');", true);
                    Validation = false;
                }
                // Checks rows in order and stops at the first one with empty activity text or a
                // start that is not strictly before its end; an equal start and end also fail.
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    TextBox txtActivity = (TextBox)gvTask.Rows[i].FindControl("txtActivity");
                    renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                    renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");
                    if (txtActivity.Text == "")
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Enter a description for the activity.');", true);
                        Validation = false;
                        break;
                    }
                    if (renretroStartDate.SelectedDateTime.CompareTo(renretroEndDate.SelectedDateTime) >= 0)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('Activity start date time is greater then activity end date time.');", true);
                        Validation = false;
                        break;
                    }
                }
                if (Validation)
                {
                    // Deletions run first, so the job count computed at the end already excludes
                    // them. Entries with an empty job id come from rows that were never saved and
                    // need no service call.
                    for (int i = 0; i < DeleteLink.Count; i++)
                    {
                        DeleteJobSchedule data = (DeleteJobSchedule)DeleteLink[i];
                        {
                            if (data.projectJobId != "")
                            {
                                //Delete Projectjob...
                                serviceWrapper.crmService.Delete(EntityName.obvaza_q_projectjob.ToString(), new Guid(data.projectJobId));
                            }
                        }
                    }
                    // j walks the grid rows while i walks the ViewState table from 1, so table row
                    // i - 1 lines up with grid row j. This holds because BindData, DeleteRow and
                    // AddNewRowToGrid always rebind the grid from the same table they store.
                    int j = 0;
                    // Counts the jobs created in this save; it is added to the task's to-complete
                    // total below.
                    int activitycount = 0;
                    if (this.ViewState["TaskScheduleTable"] != null)
                    {
                        DataTable dt = (DataTable)this.ViewState["TaskScheduleTable"];
                        if (dt.Rows.Count > 0)
                        {
                            for (int i = 1; i <= dt.Rows.Count; i++)
                            {
                                TextBox txtActivity = (TextBox)gvTask.Rows[j].FindControl("txtActivity");
                                TextBox txtDuration = (TextBox)gvTask.Rows[j].FindControl("txtDuration");
                                Label lblSAId = (Label)gvTask.Rows[j].FindControl("lblSAId");
                                Label lblDate = (Label)gvTask.Rows[j].FindControl("lblDate");
                                Label lblEndDate = (Label)gvTask.Rows[j].FindControl("lblEndDate");
                                Label lblProjectJobId = (Label)gvTask.Rows[j].FindControl("lblProjectJobId");

                                renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[j].FindControl("renretroStartDate");
                                renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[j].FindControl("renretroEndDate");
                                // Rows loaded from the service carry ids in these hidden labels;
                                // only rows added on this page, with both labels empty, are
                                // created.
                                if (lblProjectJobId.Text == "" && lblSAId.Text == "")
                                {
                                    obvaza_q_projectjob job = new obvaza_q_projectjob();
                                    // The two resource lookups exclude each other: equipment
                                    // clears contact and contact clears equipment. If both hidden
                                    // ids are set, the contact branch runs second and wins on the
                                    // job.
                                    if (txtEquipment1.Value != "")
                                    {
                                        job.obvaza_equipmentid = new Lookup();
                                        job.obvaza_equipmentid.Value = new Guid(txtEquipment1.Value);
                                        job.obvaza_contactid = new Lookup();
                                        job.obvaza_contactid.IsNull = true;
                                        job.obvaza_contactid.IsNullSpecified = true;
                                    }
                                    if (txtContact1.Value != "")
                                    {
                                        job.obvaza_contactid = new Lookup();
                                        job.obvaza_contactid.Value = new Guid(txtContact1.Value);
                                        job.obvaza_equipmentid = new Lookup();
                                        job.obvaza_equipmentid.IsNull = true;
                                        job.obvaza_equipmentid.IsNullSpecified = true;
                                    }
                                    job.obvaza_projectname = txtProjectName.Value;
                                    // Links the job to the task so BindData and the count query
                                    // below find it by obvaza_projecttaskid.
                                    job.obvaza_projecttaskid = new Lookup();
                                    job.obvaza_projecttaskid.Value = ProjectTaskId;
                                    job.obvaza_starttime = new CrmDateTime(renretroStartDate.SelectedDateTime);
                                    job.obvaza_endtime = new CrmDateTime(renretroEndDate.SelectedDateTime);
                                    // Names longer than 100 characters are cut to the first 100
                                    // before saving; the appointment subject follows the same
                                    // rule.
                                    if (txtActivity.Text.Length > 100)
                                    {
                                        job.obvaza_name = txtActivity.Text.Substring(0, 100);
                                    }
                                    else
                                    {
                                        job.obvaza_name = txtActivity.Text;
                                    }
                                    // The job must exist before it can be assigned, so Create runs
                                    // first and returns the id the assignment and appointment
                                    // need.
                                    Guid jobid = serviceWrapper.crmService.Create(job);

                                    // The selected user in txtUser1 becomes the job's owner
                                    // through the AssignRequest that follows.
                                    job.ownerid = new Owner();
                                    job.ownerid.Value = new Guid(txtUser1.Value);
                                    job.ownerid.type = EntityName.systemuser.ToString();
                                    AssignRequest assign = new AssignRequest();
                                    SecurityPrincipal principal = new SecurityPrincipal();
                                    principal.PrincipalId = new Guid(txtUser1.Value);
                                    principal.Type = SecurityPrincipalType.User;
                                    assign.Assignee = principal;
                                    // The target type names the custom job entity, and EntityId
                                    // points it at the job just created.
                                    TargetOwnedOBVAZA_q_projectjob target = new TargetOwnedOBVAZA_q_projectjob();
                                    target.EntityId = jobid;
                                    assign.Target = target;
                                    AssignResponse resp = (AssignResponse)serviceWrapper.crmService.Execute(assign);

                                    // One service appointment per new job, linked back through
                                    // regardingobjectid so BindData can later find it by job id.
                                    serviceappointment appointment = new serviceappointment();
                                    appointment.regardingobjectid = new Lookup();
                                    appointment.regardingobjectid.Value = jobid;
                                    appointment.regardingobjectid.type = EntityName.obvaza_q_projectjob.ToString();
                                    if (txtActivity.Text.Length > 100)
                                    {
                                        appointment.subject = txtActivity.Text.Substring(0, 100);
                                    }
                                    else
                                    {
                                        appointment.subject = txtActivity.Text;
                                    }
                                    appointment.serviceid = new Lookup();
                                    // serviceId came from the project on first load; an empty
                                    // value here makes the Guid constructor throw, and the catch
                                    // reports that the save failed.
                                    appointment.serviceid.Value = new Guid(serviceId);
                                    appointment.scheduledstart = new CrmDateTime(renretroStartDate.SelectedDateTime);
                                    appointment.scheduledend = new CrmDateTime(renretroEndDate.SelectedDateTime);
                                    appointment.statuscode = new Status();
                                    appointment.statuscode.Value = 2;
                                    activityparty resourceParty = new activityparty();
                                    resourceParty.partyid = new Lookup();
                                    // With equipment selected, the equipment is the only scheduled
                                    // resource and no customer is added, even if a contact id is
                                    // set. Otherwise the user is the resource and a selected
                                    // contact becomes the customer. The user owns the appointment
                                    // in both cases.
                                    if (txtEquipment1.Value != "")
                                    {
                                        resourceParty.partyid.Value = new Guid(txtEquipment1.Value);
                                        resourceParty.partyid.type = EntityName.equipment.ToString();
                                        appointment.resources = new activityparty[] { resourceParty };
                                        appointment.ownerid = new Owner();
                                        appointment.ownerid.Value = new Guid(txtUser1.Value);
                                        appointment.ownerid.type = EntityName.systemuser.ToString();
                                    }
                                    else
                                    {
                                        resourceParty.partyid.Value = new Guid(txtUser1.Value);
                                        resourceParty.partyid.type = EntityName.systemuser.ToString();
                                        appointment.resources = new activityparty[] { resourceParty };
                                        appointment.ownerid = new Owner();
                                        appointment.ownerid.Value = new Guid(txtUser1.Value);
                                        appointment.ownerid.type = EntityName.systemuser.ToString();
                                        if (txtContact1.Value != "")
                                        {
                                            activityparty customerParty = new activityparty();
                                            customerParty.partyid = new Lookup();
                                            customerParty.partyid.Value = new Guid(txtContact1.Value);
                                            customerParty.partyid.type = EntityName.contact.ToString();
                                            appointment.customers = new activityparty[] { customerParty };
                                        }
                                    }
                                    // The appointment is created first, and its state is then set
                                    // to Scheduled by a separate SetState request on the new id.
                                    Guid appointmentId = serviceWrapper.crmService.Create(appointment);
                                    SetStateServiceAppointmentRequest state = new SetStateServiceAppointmentRequest();
                                    state.ServiceAppointmentState = ServiceAppointmentState.Scheduled;
                                    state.ServiceAppointmentStatus = 4;
                                    state.EntityId = appointmentId;
                                    SetStateServiceAppointmentResponse stateresponse = (SetStateServiceAppointmentResponse)serviceWrapper.crmService.Execute(state);

                                    activitycount = activitycount + 1;
                                }
                                j++;
                            }

                            // Reads the task again after the creates, so the count below starts
                            // from its current stored value.
                            obvaza_q_projecttask taskdetails = (obvaza_q_projecttask)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(), ProjectTaskId, new AllColumns());

                            // Only the id and the changed fields are set on this new object, so
                            // Update leaves the task's other attributes as they are.
                            obvaza_q_projecttask updatetask = new obvaza_q_projecttask();
                            updatetask.obvaza_q_projecttaskid = taskdetails.obvaza_q_projecttaskid;
                            updatetask.obvaza_tasktocomplete = new CrmNumber();
                            // Adds this save's new jobs to the existing count, e.g. 3 + 2 = 5; a
                            // task with no count starts from the number created now.
                            if (taskdetails.obvaza_tasktocomplete != null)
                            {
                                updatetask.obvaza_tasktocomplete.Value = taskdetails.obvaza_tasktocomplete.Value + activitycount;
                            }
                            else
                            {
                                updatetask.obvaza_tasktocomplete.Value = activitycount;
                            }

                            // Counts every job of the task, completed ones and those just created
                            // included, reading only statuscode.
                            QueryExpression queryAllJobs = new QueryExpression();
                            queryAllJobs.EntityName = EntityName.obvaza_q_projectjob.ToString();
                            queryAllJobs.Criteria = new FilterExpression();
                            queryAllJobs.Criteria.FilterOperator = LogicalOperator.And;
                            ColumnSet queryColumns = new ColumnSet();
                            queryColumns.Attributes = new string[] { "statuscode" };
                            queryAllJobs.ColumnSet = queryColumns;
                            ConditionExpression condition = new ConditionExpression();
                            condition.AttributeName = "obvaza_projecttaskid";
                            condition.Operator = ConditionOperator.Equal;
                            condition.Values = new object[] { taskdetails.obvaza_q_projecttaskid.Value };
                            queryAllJobs.Criteria.Conditions = new ConditionExpression[] { condition };
                            BusinessEntityCollection allJobs = serviceWrapper.crmService.RetrieveMultiple(queryAllJobs);
                            int totalcomplete = 0;
                            foreach (obvaza_q_projectjob projectjob in allJobs.BusinessEntities)
                            {
                                if (projectjob.statuscode.Value == (int)ProjectJobStatus.Completed)
                                {
                                    totalcomplete = totalcomplete + 1;
                                }

                            }
                            // Stored as completed/total text, e.g. 2 completed out of 5 jobs gives
                            // "2/5"; with no jobs left it becomes "0/0".
                            updatetask.obvaza_activities = totalcomplete.ToString() + "/" + allJobs.BusinessEntities.Length.ToString();
                            serviceWrapper.crmService.Update(updatetask);
                        }
                        // Reached only when validation passed and nothing threw, which includes
                        // the case of no stored table; the browser then closes the parent window.
                        ScriptManager.RegisterStartupScript(this, GetType(), "key1", "parent.window.close();", true);
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                // The user gets a generic alert, and the details go only to the log.
                ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('The jobs could not be saved.');", true);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, GetType(), "key1", "alert('The jobs could not be saved.');", true);
            }
        }
        #endregion
        #region gvTask_RowCreated Event
        /// <summary>
        /// Gives each data row's delete link its row index as the command argument. RowCreated
        /// fires on every bind and whenever rows are rebuilt from ViewState on a postback, so the
        /// argument always follows the row's current position.
        /// </summary>
        protected void gvTask_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                LinkButton lnkRemove = (LinkButton)e.Row.Cells[0].FindControl("btnDelete");
                lnkRemove.CommandArgument = (e.Row.RowIndex).ToString();
            }
        }
        #endregion
        #region DeleteRow
        /// <summary>
        /// Identifies a removed row by its job id and appointment id, both empty for rows that were
        /// never saved. It must be serializable because DeleteLink is kept in ViewState; adding it
        /// to the ArrayList boxes a copy.
        /// </summary>
        [Serializable]
        struct DeleteJobSchedule
        {
            public string saId;
            public string projectJobId;
        }
        /// <summary>
        /// Rebuilds the grid without the row at index. Every other row is copied into a new table
        /// from its current controls, so unsaved edits survive, and the removed row's ids are
        /// queued in DeleteLink for btnSave_Click. Nothing is deleted on the service until Save.
        /// Example: with rows 0, 1, 2 and index 1, the new table holds old rows 0 and 2 as rows 0
        /// and 1.
        /// </summary>
        private void DeleteRow(int index)
        {
            try
            {
                DataTable table = new DataTable();
                table.Columns.Add(new DataColumn("Activity", typeof(System.String)));
                table.Columns.Add(new DataColumn("Duration", typeof(System.String)));
                table.Columns.Add(new DataColumn("StartDate", typeof(System.String)));
                table.Columns.Add(new DataColumn("EndDate", typeof(System.String)));
                table.Columns.Add(new DataColumn("SAId", typeof(System.String)));
                table.Columns.Add(new DataColumn("ProjectJobId", typeof(System.String)));

                DataRow drrow = null;

                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    Label lblProjectJobId = (Label)gvTask.Rows[i].FindControl("lblProjectJobId");
                    Label lblSAId = (Label)gvTask.Rows[i].FindControl("lblSAId");
                    if (i != index)
                    {
                        TextBox txtActivity = (TextBox)gvTask.Rows[i].FindControl("txtActivity");
                        TextBox txtDuration = (TextBox)gvTask.Rows[i].FindControl("txtDuration");
                        Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                        renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                        renretroStartDate.DateFormat = format;
                        Label lblEndDate = (Label)gvTask.Rows[i].FindControl("lblEndDate");
                        renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");


                        drrow = table.NewRow();
                        drrow["Duration"] = txtDuration.Text;
                        drrow["Activity"] = txtActivity.Text;
                        // Dates are taken from the pickers rather than the labels and stored as
                        // text; the rebind below parses this text back into the new pickers.
                        drrow["StartDate"] = renretroStartDate.SelectedDateTime.ToString();
                        drrow["EndDate"] = renretroEndDate.SelectedDateTime.ToString();
                        drrow["SAId"] = lblSAId.Text;
                        drrow["ProjectJobId"] = lblProjectJobId.Text;
                        table.Rows.Add(drrow);
                    }
                    else
                    {
                        // Declared without new, so both fields are assigned before the struct is
                        // used.
                        DeleteJobSchedule scheduleToDelete;
                        scheduleToDelete.projectJobId = lblProjectJobId.Text;
                        scheduleToDelete.saId = lblSAId.Text;
                        DeleteLink.Add(scheduleToDelete);
                    }
                }
                // The new table becomes the backing data, so grid rows and table rows stay aligned
                // for Save and Add.
                this.ViewState["TaskScheduleTable"] = table;
                gvTask.DataSource = table;
                gvTask.DataBind();
                // Binding created new pickers, so each one gets the format and the date stored in
                // its row's labels.
                for (int i = 0; i < gvTask.Rows.Count; i++)
                {
                    Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                    renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                    renretroStartDate.DateFormat = format;
                    // Rows with no date yet get the current time instead of failing to parse.
                    if (lblDate.Text != "")
                    {
                        renretroStartDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                    }
                    else
                    {
                        renretroStartDate.SelectedDateTime = DateTime.Now;
                    }

                    Label lblEndDate = (Label)gvTask.Rows[i].FindControl("lblEndDate");
                    renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");
                    renretroEndDate.DateFormat = format;
                    if (lblEndDate.Text != "")
                    {
                        renretroEndDate.SelectedDateTime = DateTime.Parse(lblEndDate.Text);
                    }
                    else
                    {
                        renretroEndDate.SelectedDateTime = DateTime.Now;
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion
        #region gvTask_RowDeleting Event
        protected void gvTask_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // The index comes from the GridView delete command; the row leaves only the page's
            // data until Save.
            DeleteRow(e.RowIndex);
        }
        #endregion
        #region ButtonAdd_Click Event
        /// <summary>
        /// Adds a blank row; AddNewRowToGrid catches and logs its own errors.
        /// </summary>
        protected void ButtonAdd_Click(object sender, EventArgs e)
        {
            AddNewRowToGrid();
        }
        /// <summary>
        /// Appends one blank row to the grid. With a stored, non-empty table, it first copies each
        /// grid row's current control values into the matching table row, so edits since the last
        /// bind are kept, then adds the new row, rebinds, and lets SetPreviousData restore all
        /// controls. With no table, or an empty one, it binds a fresh one-row table and lets
        /// SetData fill in default times.
        /// </summary>
        private void AddNewRowToGrid()
        {
            try
            {
                int rowIndex = 0;

                if (this.ViewState["TaskScheduleTable"] != null)
                {
                    DataTable dtCurrentTable = (DataTable)this.ViewState["TaskScheduleTable"];
                    DataRow drCurrentRow = null;
                    if (dtCurrentTable.Rows.Count > 0)
                    {
                        // Table row i - 1 matches grid row rowIndex, because both start at 0 and
                        // advance together.
                        for (int i = 1; i <= dtCurrentTable.Rows.Count; i++)
                        {
                            TextBox txtActivity = (TextBox)gvTask.Rows[rowIndex].FindControl("txtActivity");
                            TextBox txtDuration = (TextBox)gvTask.Rows[rowIndex].FindControl("txtDuration");
                            Label lblSAId = (Label)gvTask.Rows[rowIndex].FindControl("lblSAId");
                            Label lblDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                            Label lblEndDate = (Label)gvTask.Rows[rowIndex].FindControl("lblEndDate");
                            Label lblProjectJobId = (Label)gvTask.Rows[rowIndex].FindControl("lblProjectJobId");

                            renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroStartDate");
                            renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroEndDate");
                            // The label is synced with the picker through the picker's text form,
                            // which is also what goes into the table's date columns.
                            lblDate.Text = renretroStartDate.SelectedDateTime.ToString();
                            if (lblDate.Text != "")
                            {
                                renretroStartDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                            }
                            else
                            {
                                renretroStartDate.SelectedDateTime = DateTime.Now;
                            }
                            lblEndDate.Text = renretroEndDate.SelectedDateTime.ToString();
                            if (lblEndDate.Text != "")
                            {
                                renretroEndDate.SelectedDateTime = DateTime.Parse(lblEndDate.Text);
                            }
                            else
                            {
                                renretroEndDate.SelectedDateTime = DateTime.Now;
                            }
                            // The row added after the loop is the one created here on the last
                            // pass; none of its values are set, so its columns read back as empty
                            // text and SetPreviousData gives it default times.
                            drCurrentRow = dtCurrentTable.NewRow();
                            dtCurrentTable.Rows[i - 1]["Activity"] = txtActivity.Text;
                            dtCurrentTable.Rows[i - 1]["StartDate"] = lblDate.Text;
                            dtCurrentTable.Rows[i - 1]["EndDate"] = lblEndDate.Text;
                            dtCurrentTable.Rows[i - 1]["Duration"] = txtDuration.Text;
                            dtCurrentTable.Rows[i - 1]["SAId"] = lblSAId.Text;
                            dtCurrentTable.Rows[i - 1]["ProjectJobId"] = lblProjectJobId.Text;
                            rowIndex++;
                        }
                        // Added only after the loop, so the loop's row count covers the existing
                        // rows alone.
                        dtCurrentTable.Rows.Add(drCurrentRow);
                        this.ViewState["TaskScheduleTable"] = dtCurrentTable;

                        gvTask.DataSource = dtCurrentTable;
                        gvTask.DataBind();

                        // Binding reset the controls, so SetPreviousData must run after it to put
                        // the copied values and defaults back.
                        SetPreviousData();
                    }
                    else
                    {
                        // The stored table has no rows, for instance when every job of the task is
                        // completed, so it is replaced by a new one-row table.
                        DataTable table = new DataTable();
                        table.Columns.Add(new DataColumn("Activity", typeof(System.String)));
                        table.Columns.Add(new DataColumn("Duration", typeof(System.String)));
                        table.Columns.Add(new DataColumn("StartDate", typeof(System.String)));
                        table.Columns.Add(new DataColumn("EndDate", typeof(System.String)));
                        table.Columns.Add(new DataColumn("SAId", typeof(System.String)));
                        table.Columns.Add(new DataColumn("ProjectJobId", typeof(System.String)));
                        DataRow drrow = table.NewRow();
                        drrow["Duration"] = "";
                        drrow["Activity"] = "";
                        drrow["StartDate"] = "";
                        drrow["EndDate"] = "";
                        drrow["SAId"] = "";
                        drrow["ProjectJobId"] = "";
                        table.Rows.Add(drrow);
                        gvTask.DataSource = table;
                        gvTask.DataBind();
                        this.ViewState["TaskScheduleTable"] = table;
                        // SetData reads the new row's empty labels and gives both pickers default
                        // times.
                        SetData();
                    }
                }
                else
                {
                    // No table stored yet, because BindData found no jobs, so the grid starts here
                    // with one blank row.
                    DataTable table = new DataTable();
                    table.Columns.Add(new DataColumn("Activity", typeof(System.String)));
                    table.Columns.Add(new DataColumn("Duration", typeof(System.String)));
                    table.Columns.Add(new DataColumn("StartDate", typeof(System.String)));
                    table.Columns.Add(new DataColumn("EndDate", typeof(System.String)));
                    table.Columns.Add(new DataColumn("SAId", typeof(System.String)));
                    table.Columns.Add(new DataColumn("ProjectJobId", typeof(System.String)));
                    DataRow drrow = table.NewRow();
                    drrow["Activity"] = "";
                    drrow["Duration"] = "";
                    drrow["StartDate"] = "";
                    drrow["EndDate"] = "";
                    drrow["SAId"] = "";
                    drrow["ProjectJobId"] = "";

                    table.Rows.Add(drrow);
                    gvTask.DataSource = table;
                    gvTask.DataBind();
                    this.ViewState["TaskScheduleTable"] = table;
                    SetData();
                }

            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #region SetPreviousData
        /// <summary>
        /// Fills the freshly bound grid controls from the ViewState table row by row. Rows with
        /// stored dates get them parsed back. Rows with empty dates get defaults: today at 8:00 and
        /// 17:00, or tomorrow at the project's start or end time when the project has one. The
        /// project's times are fetched from the service on each call, using projId from ViewState.
        /// </summary>
        private void SetPreviousData()
        {
            try
            {
                //get project dates
                ColumnSet projectCols = new ColumnSet();
                projectCols.Attributes = new string[] { "obvaza_starttime", "obvaza_endtime" };
                obvaza_q_project projectdetails = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(projId), projectCols);
                string starttime = "";
                string endtime = "";
                if (projectdetails.obvaza_starttime != null)
                {
                    // The time is read from the value's name text, which the parsing below expects
                    // as hour:minutes with an optional am or pm suffix.
                    starttime = projectdetails.obvaza_starttime.name;
                }
                if (projectdetails.obvaza_endtime != null)
                {
                    endtime = projectdetails.obvaza_endtime.name;
                }

                //end
                int rowIndex = 0;
                if (this.ViewState["TaskScheduleTable"] != null)
                {
                    DataTable dt = (DataTable)this.ViewState["TaskScheduleTable"];
                    if (dt.Rows.Count > 0)
                    {
                        // Grid row rowIndex and table row i advance together, relying on the grid
                        // having just been bound from this same table.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            TextBox txtActivity = (TextBox)gvTask.Rows[rowIndex].FindControl("txtActivity");
                            TextBox txtDuration = (TextBox)gvTask.Rows[rowIndex].FindControl("txtDuration");
                            Label lblSAId = (Label)gvTask.Rows[rowIndex].FindControl("lblSAId");
                            Label lblDate = (Label)gvTask.Rows[rowIndex].FindControl("lblDate");
                            Label lblEndDate = (Label)gvTask.Rows[rowIndex].FindControl("lblEndDate");
                            Label lblProjectJobId = (Label)gvTask.Rows[rowIndex].FindControl("lblProjectJobId");
                            renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroStartDate");
                            renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[rowIndex].FindControl("renretroEndDate");

                            // Table cells that were never set read back as empty text here, which
                            // sends the row to the default-time branches.
                            lblDate.Text = dt.Rows[i]["StartDate"].ToString();
                            lblEndDate.Text = dt.Rows[i]["EndDate"].ToString();
                            txtActivity.Text = dt.Rows[i]["Activity"].ToString();
                            txtDuration.Text = dt.Rows[i]["Duration"].ToString();
                            lblSAId.Text = dt.Rows[i]["SAId"].ToString();
                            lblProjectJobId.Text = dt.Rows[i]["ProjectJobId"].ToString();
                            // New picker controls from the bind need the user's format again.
                            renretroStartDate.DateFormat = format;
                            renretroEndDate.DateFormat = format;
                            if (lblDate.Text != "")
                            {
                                renretroStartDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                            }
                            else
                            {
                                // Fallback when the project has no start time: today at 8:00.
                                DateTime defaultstarttime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
                                if (starttime != "")
                                {
                                    // Example: "1:30 PM" splits into "1" and "30 pm"; the pm
                                    // branch strips the suffix, leaving "30 ", and since 1 < 12
                                    // the hour becomes 13, giving 13:30 tomorrow. "12:00 am" gives
                                    // hour 0, and "12:15 pm" keeps 12. int.Parse accepts the
                                    // trailing space. Text without a colon makes timefull[1]
                                    // throw, and the catch logs it.
                                    string[] timefull = starttime.Split(':');
                                    string hour = timefull[0];
                                    string minute = timefull[1].ToLower();
                                    if (minute.Contains("am"))
                                    {
                                        minute = minute.Replace("am", "");
                                        if (int.Parse(hour) == 12)
                                        {
                                            hour = "0";
                                        }
                                    }
                                    else if (minute.Contains("pm"))
                                    {
                                        minute = minute.Replace("pm", "");
                                        if (int.Parse(hour) < 12)
                                        {
                                            int hour24 = 12 + int.Parse(hour);
                                            hour = hour24.ToString();
                                        }
                                    }
                                    // Defaults built from the project's times move to the next
                                    // day, while the fixed 8:00 fallback above stays on today.
                                    defaultstarttime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(hour), int.Parse(minute), 0);
                                    defaultstarttime = defaultstarttime.AddDays(1);
                                }
                                renretroStartDate.SelectedDateTime = defaultstarttime;
                            }
                            if (lblEndDate.Text != "")
                            {
                                renretroEndDate.SelectedDateTime = DateTime.Parse(lblEndDate.Text);
                            }
                            else
                            {
                                // The end default mirrors the start: 17:00 today, or tomorrow at
                                // the project's end time.
                                DateTime defaultendtime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0);
                                if (endtime != "")
                                {
                                    string[] timefull = endtime.Split(':');
                                    string hour = timefull[0];
                                    string minute = timefull[1].ToLower();
                                    if (minute.Contains("am"))
                                    {
                                        minute = minute.Replace("am", "");
                                        if (int.Parse(hour) == 12)
                                        {
                                            hour = "0";
                                        }
                                    }
                                    else if (minute.Contains("pm"))
                                    {
                                        minute = minute.Replace("pm", "");
                                        if (int.Parse(hour) < 12)
                                        {
                                            int hour24 = 12 + int.Parse(hour);
                                            hour = hour24.ToString();
                                        }
                                    }
                                    defaultendtime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(hour), int.Parse(minute), 0);
                                    // Like the start default, a project end time is placed on the
                                    // next day, e.g. "5:00 pm" becomes 17:00 tomorrow.
                                    defaultendtime = defaultendtime.AddDays(1);
                                }
                                renretroEndDate.SelectedDateTime = defaultendtime;
                            }
                            rowIndex++;
                        }
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion
        #region SetData
        /// <summary>
        /// Sets up the pickers of a grid freshly bound from a new table, reading dates from the
        /// rows' labels rather than from the ViewState table. Uses the same defaults and am/pm
        /// parsing as SetPreviousData. It has no catch of its own, so a service or parse failure
        /// propagates to AddNewRowToGrid, which logs it.
        /// </summary>
        private void SetData()
        {
            //get project dates
            ColumnSet projectCols = new ColumnSet();
            projectCols.Attributes = new string[] { "obvaza_starttime", "obvaza_endtime" };
            // projId comes from ViewState; if it is empty, the Guid constructor throws and the
            // failure reaches the caller's catch.
            obvaza_q_project projectdetails = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(projId), projectCols);
            string starttime = "";
            string endtime = "";
            if (projectdetails.obvaza_starttime != null)
            {
                starttime = projectdetails.obvaza_starttime.name;
            }
            if (projectdetails.obvaza_endtime != null)
            {
                endtime = projectdetails.obvaza_endtime.name;
            }

            //end
            for (int i = 0; i < gvTask.Rows.Count; i++)
            {
                TextBox txtActivity = (TextBox)gvTask.Rows[i].FindControl("txtActivity");
                TextBox txtDuration = (TextBox)gvTask.Rows[i].FindControl("txtDuration");
                Label lblSAId = (Label)gvTask.Rows[i].FindControl("lblSAId");
                Label lblDate = (Label)gvTask.Rows[i].FindControl("lblDate");
                Label lblEndDate = (Label)gvTask.Rows[i].FindControl("lblEndDate");
                Label lblProjectJobId = (Label)gvTask.Rows[i].FindControl("lblProjectJobId");
                renretroDateTime renretroStartDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroStartDate");
                renretroStartDate.DateFormat = format;
                if (lblDate.Text != "")
                {
                    renretroStartDate.SelectedDateTime = DateTime.Parse(lblDate.Text);
                }
                else
                {
                    // Fallback start when the project has no start time: today at 8:00.
                    DateTime defaultstarttime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
                    if (starttime != "")
                    {
                        // Same conversion as in SetPreviousData, e.g. "9:00 am" keeps hour 9 and
                        // gives 9:00 tomorrow.
                        string[] timefull = starttime.Split(':');
                        string hour = timefull[0];
                        string minute = timefull[1].ToLower();
                        if (minute.Contains("am"))
                        {
                            minute = minute.Replace("am", "");
                            if (int.Parse(hour) == 12)
                            {
                                hour = "0";
                            }
                        }
                        else if (minute.Contains("pm"))
                        {
                            minute = minute.Replace("pm", "");
                            if (int.Parse(hour) < 12)
                            {
                                int hour24 = 12 + int.Parse(hour);
                                hour = hour24.ToString();
                            }
                        }
                        defaultstarttime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(hour), int.Parse(minute), 0);
                        // Only defaults taken from the project are moved to the next day.
                        defaultstarttime = defaultstarttime.AddDays(1);
                    }
                    renretroStartDate.SelectedDateTime = defaultstarttime;
                }
                renretroDateTime renretroEndDate = (renretroDateTime)gvTask.Rows[i].FindControl("renretroEndDate");
                renretroEndDate.DateFormat = format;
                if (lblEndDate.Text != "")
                {
                    renretroEndDate.SelectedDateTime = DateTime.Parse(lblEndDate.Text);
                }
                else
                {
                    // Fallback end when the project has no end time: today at 17:00.
                    DateTime defaultendtime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0);
                    if (endtime != "")
                    {
                        string[] timefull = endtime.Split(':');
                        string hour = timefull[0];
                        string minute = timefull[1].ToLower();
                        if (minute.Contains("am"))
                        {
                            minute = minute.Replace("am", "");
                            if (int.Parse(hour) == 12)
                            {
                                hour = "0";
                            }
                        }
                        else if (minute.Contains("pm"))
                        {
                            minute = minute.Replace("pm", "");
                            if (int.Parse(hour) < 12)
                            {
                                int hour24 = 12 + int.Parse(hour);
                                hour = hour24.ToString();
                            }
                        }
                        defaultendtime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, int.Parse(hour), int.Parse(minute), 0);
                        // As with the start, a project end time lands on the next day.
                        defaultendtime = defaultendtime.AddDays(1);
                    }
                    renretroEndDate.SelectedDateTime = defaultendtime;
                }
            }
        }
        #endregion
        #endregion
        #region btnAdd_Click Event
        /// <summary>
        /// Adds a blank row through AddNewRowToGrid and logs any exception that reaches this
        /// handler.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                AddNewRowToGrid();
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion

        protected void btnCancel_Click(object sender, EventArgs e)
        {

        }
    }
}
