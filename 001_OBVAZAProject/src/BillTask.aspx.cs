/*
 * Lets a user bill a project task's work through the CRM web service. It lists the task's unbilled
 * completed jobs, the unbilled active expenses of those jobs, and one free write-in line, and
 * turns checked or filled-in lines into billing records. Page_Load rebuilds the service wrapper
 * and task id from the query string on every request. On the first load only, it checks the
 * project's stage and loads the three entry grids and the list of billing records not yet
 * invoiced. btnBillJob_Click validates the entries, then calls BillJob, which creates each record
 * through CreateBill, flags the source job or expense billed and then closes the window.
 * btnDelete_Click deletes checked billing records, clears the billed flag on their source and
 * reloads the grids, while the project id and currency symbol are kept in ViewState for these
 * postback handlers.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using System.Diagnostics;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper;

namespace OBVAZA.Project
{
    public partial class BillTask : System.Web.UI.Page
    {
        /// <summary>
        /// serviceWrapper and the two fields below are plain fields, filled in Page_Load from the
        /// query string on every request, postbacks included. ASP.NET creates a new page object per
        /// request, and such fields do not survive between requests. The click handlers run after
        /// Page_Load and rely on them being set.
        /// </summary>
        CrmWrapper serviceWrapper;
        Guid ProjectTaskId;
        string orgname;

        /// <summary>
        /// Set in the first-load branch of Page_Load and kept in ViewState, as Billings keeps it,
        /// so the header RowCreated handlers still have it on a postback.
        /// </summary>
        string currency
        {
            get { return (string)ViewState["BillTask_currency"]; }
            set { ViewState["BillTask_currency"] = value; }
        }

        /// <summary>
        /// Kept in ViewState because the project is looked up only on the first load, while
        /// CreateBill needs its id on the billing postback to link each record to the project.
        /// </summary>
        Guid ProjectId
        {
            set { ViewState["BillTask_ProjectId"] = value; }
            get
            {
                try
                {
                    // Unboxing a missing ViewState entry throws, so until the first load has
                    // stored an id the getter returns Guid.Empty instead of failing.
                    return (Guid)ViewState["BillTask_ProjectId"];
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    // A missing or malformed "id" makes the Guid constructor throw. That lands in
                    // the catch below and is only logged, and nothing further is loaded.
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectTaskId = new Guid(Request.QueryString["id"]);
                    orgname = Request.QueryString["orgname"];
                }

                // Lookups and binding happen only on the first request. On postbacks the grids
                // keep their rows and the user's entries from view state, which is what
                // btnBillJob_Click and btnDelete_Click read back.
                if (!Page.IsPostBack)
                {
                    // Stored before any grid is bound, so the RowCreated handlers that relabel the
                    // price and total headers already find it during the first DataBind.
                    currency = JobHelper.GetCurrencySymbol(serviceWrapper);

                    // The task is read only for its project lookup and its own id, which LoadJobs
                    // filters on.
                    obvaza_q_projecttask objtask = (obvaza_q_projecttask)(serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projecttask.ToString(),
                                    ProjectTaskId, new AllColumns()));

                    ColumnSet cols = new ColumnSet();
                    cols.Attributes = new string[] { "obvaza_stage", "obvaza_startdate", "obvaza_observebusinessclosuredays", "obvaza_daysinweek" };

                    obvaza_q_project objProject = (obvaza_q_project)(serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(),
                                    objtask.obvaza_taskprojectid.Value, cols));

                    // Saved here for CreateBill, which runs on a later postback when this branch
                    // is skipped.
                    ProjectId = objProject.obvaza_q_projectid.Value;

                    // A stage of 1, or a project with no stage, shows pnlNoBill and returns before
                    // any grid is loaded. Any other stage value shows the billing panel and goes
                    // on to load the grids. pnlRebill is hidden only in the stage-1 branch.
                    if (objProject.obvaza_stage != null)
                    {
                        if (objProject.obvaza_stage.Value == 1)
                        {
                            pnlRebill.Visible = false;
                            pnlBilling.Visible = false;
                            pnlNoBill.Visible = true;
                            return;
                        }
                        else
                        {
                            pnlBilling.Visible = true;
                            pnlNoBill.Visible = false;
                        }
                    }
                    else
                    {
                        pnlBilling.Visible = false;
                        pnlNoBill.Visible = true;
                        return;
                    }

                    // Each call binds its own grid: LoadJobs binds gvJob and, through
                    // LoadExpenses, gvExpense; WriteIn binds the single write-in row; LoadBilling
                    // binds gvItems. Each one catches and logs its own errors, so a failure in one
                    // still lets the later ones run.
                    LoadJobs(objtask.obvaza_q_projecttaskid.Value);
                    WriteIn();

                    LoadBilling();
                }
            }
            catch (SoapException ex)
            {
                // The log line is the declaring type and method name followed by the SOAP fault
                // detail and the full exception text. The user sees nothing. Other catches in this
                // class use the same format.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Builds a string-typed table for gvJob from the task's jobs whose status is Completed. It
        /// keeps only rows not yet flagged billed, then hands the whole query result, billed jobs
        /// included, to LoadExpenses.
        /// </summary>
        private void LoadJobs(Guid taskId)
        {
            try
            {
                DataTable dt = new DataTable();

                DataColumn dc = new DataColumn("Hours", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("QtyHour", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Job", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Description", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Price", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Total", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("JobId", typeof(string));
                dt.Columns.Add(dc);

                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projecttaskid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { taskId };

                ConditionExpression condition1 = new ConditionExpression();
                condition1.AttributeName = "statuscode";
                condition1.Operator = ConditionOperator.Equal;
                // The billed flag is not part of the query. It is tested per row below, so jobs
                // whose obvaza_billed was never set are still listed.
                condition1.Values = new object[] { (int)ProjectJobStatus.Completed };

                FilterExpression fltrExpr = new FilterExpression();
                fltrExpr.Conditions = new ConditionExpression[] { condition, condition1 };
                fltrExpr.FilterOperator = LogicalOperator.And;

                QueryExpression querExpr = new QueryExpression();
                querExpr.ColumnSet = new AllColumns();
                querExpr.Criteria = fltrExpr;
                querExpr.EntityName = EntityName.obvaza_q_projectjob.ToString();
                // If the service call throws, the catch only logs: gvJob stays as it was and
                // LoadExpenses is not called.
                BusinessEntityCollection colJob = serviceWrapper.crmService.RetrieveMultiple(querExpr);

                foreach (obvaza_q_projectjob obj_projectjob in colJob.BusinessEntities)
                {
                    // Null and false both count as unbilled, so a job BillJob has never touched is
                    // listed. BillJob later sets the flag to true, and btnDelete_Click sets it
                    // back to false.
                    if (obj_projectjob.obvaza_billed == null || obj_projectjob.obvaza_billed.Value == false)
                    {
                        DataRow dr = dt.NewRow();

                        int hr = 0, min = 0;

                        // obvaza_reportedtime is taken as minutes. For example, 135 shows as "02:15"
                        // and 60 shows as "01:00".
                        int minutes = obj_projectjob.obvaza_reportedtime.Value;
                        hr = minutes / 60;
                        min = minutes % 60;

                        // Each part is padded to two digits, but longer values print in full; for
                        // example 6000 minutes gives "100:00".
                        dr["Hours"] = hr.ToString("00") + ":" + min.ToString("00");

                        // Keeps the raw minute count. BillJob and gvJob_RowDataBound read a minute
                        // count back from lblQtyHour and divide it by 60 to get hours.
                        dr["QtyHour"] = obj_projectjob.obvaza_reportedtime.Value;

                        dr["Job"] = obj_projectjob.obvaza_name;

                        string contactName = "";

                        // The name appended after the date is the equipment's if the job has
                        // equipment, otherwise the contact's, otherwise the owner's.
                        if (obj_projectjob.obvaza_equipmentid != null)
                        {
                            contactName = obj_projectjob.obvaza_equipmentid.name;
                        }
                        else if (obj_projectjob.obvaza_contactid != null)
                        {
                            contactName = obj_projectjob.obvaza_contactid.name;
                        }
                        else
                        {
                            contactName = obj_projectjob.ownerid.name;
                        }

                        // For example, a job "Install" on equipment "Pump 3" reads "Install <start
                        // date> - Pump 3: <job description>". The user can edit this text in the
                        // grid before billing.
                        dr["Description"] = obj_projectjob.obvaza_name + " " + obj_projectjob.obvaza_starttime.date + " - " + contactName + ": " + obj_projectjob.obvaza_description;

                        dr["JobId"] = obj_projectjob.obvaza_q_projectjobid.Value.ToString();

                        // Price is never filled for jobs, so the user types it in. Total starts at
                        // "0.00", and the price box's change is wired to CalculateJob in
                        // gvJob_RowDataBound.
                        dr["Total"] = "0.00";

                        //Add dr to dt
                        dt.Rows.Add(dr);
                    }
                }

                gvJob.DataSource = dt;
                gvJob.DataBind();

                // Called with every completed job of the task, billed ones included, so an expense
                // is still listed under a billed job as long as the expense itself is not flagged
                // billed.
                LoadExpenses(colJob);
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Builds gvExpense from the expenses of each job passed in, with one RetrieveMultiple per
        /// job. Rows are appended job by job, in the order the collection returns them. If the
        /// collection is empty, the grid is bound to a table with no rows.
        /// </summary>
        private void LoadExpenses(BusinessEntityCollection colJob)
        {
            try
            {
                DataTable dt = new DataTable();

                DataColumn dc = new DataColumn("ExpenseType", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Qty", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("QtyHour", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Name", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Description", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Price", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Total", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("ExpenseId", typeof(string));
                dt.Columns.Add(dc);

                foreach (obvaza_q_projectjob objJob in colJob.BusinessEntities)
                {
                    ConditionExpression condition = new ConditionExpression();
                    condition.AttributeName = "obvaza_projectjobid";
                    condition.Operator = ConditionOperator.Equal;
                    condition.Values = new object[] { objJob.obvaza_q_projectjobid.Value };

                    ConditionExpression condition1 = new ConditionExpression();
                    condition1.AttributeName = "obvaza_billed";
                    condition1.Operator = ConditionOperator.NotEqual;
                    // BillJob sets obvaza_billed to true on each expense it bills, and this
                    // condition excludes those on the next load. btnDelete_Click resets the flag
                    // to bring them back.
                    condition1.Values = new object[] { true };

                    ConditionExpression condition2 = new ConditionExpression();
                    condition2.AttributeName = "statecode";
                    condition2.Operator = ConditionOperator.Equal;
                    condition2.Values = new object[] { "Active" };

                    FilterExpression fltrExpr = new FilterExpression();
                    fltrExpr.Conditions = new ConditionExpression[] { condition, condition1, condition2 };
                    fltrExpr.FilterOperator = LogicalOperator.And;

                    QueryExpression querExpr = new QueryExpression();
                    querExpr.ColumnSet = new AllColumns();
                    querExpr.Criteria = fltrExpr;
                    querExpr.EntityName = EntityName.obvaza_q_projectexpense.ToString();
                    BusinessEntityCollection colExpense = serviceWrapper.crmService.RetrieveMultiple(querExpr);

                    foreach (obvaza_q_projectexpense obj_projectexpense in colExpense.BusinessEntities)
                    {
                        DataRow dr = dt.NewRow();
                        // ExpenseType holds the picklist number. BillJob compares lblExpenseType's
                        // text with "1" to choose between an hour count and a plain quantity.
                        dr["ExpenseType"] = obj_projectexpense.obvaza_expensetype.Value;

                        dr["Name"] = obj_projectexpense.obvaza_name;

                        // Type 1 holds hours as a decimal number and is shown as hh:mm after
                        // rounding to whole minutes. For example, 1.25 gives 75 minutes, shown as
                        // "01:15"; 2.51 gives 150.6, rounded to 151, shown as "02:31".
                        if (obj_projectexpense.obvaza_expensetype.Value == 1)
                        {
                            int hr = 0, min = 0;

                            double minutes = obj_projectexpense.obvaza_quantity.Value * 60;
                            hr = (int)Math.Round(minutes, 0) / 60;
                            min = (int)Math.Round(minutes, 0) % 60;

                            dr["Qty"] = hr.ToString("00") + ":" + min.ToString("00");
                        }
                        else
                        {
                            dr["Qty"] = obj_projectexpense.obvaza_quantity.Value;
                        }

                        // Raw quantity, whatever the type. BillJob parses it back with
                        // Convert.ToSingle.
                        dr["QtyHour"] = obj_projectexpense.obvaza_quantity.Value;

                        dr["Description"] = obj_projectexpense.obvaza_description;

                        // Price and Total are the stored values in two-decimal form. BillJob
                        // parses the price and total labels back into decimals instead of
                        // recomputing them, so a billed expense's total is its stored total.
                        dr["Price"] = obj_projectexpense.obvaza_expensecost.Value.ToString("0.00");

                        dr["ExpenseId"] = obj_projectexpense.obvaza_q_projectexpenseid.Value.ToString();

                        dr["Total"] = obj_projectexpense.obvaza_total.Value.ToString("0.00");
                        //Add dr to dt
                        dt.Rows.Add(dr);
                    }
                }

                gvExpense.DataSource = dt;
                gvExpense.DataBind();
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Binds gvWriteIn to a one-row table with empty cells, giving the user a single write-in
        /// line. It then asks the browser to run the page's BillType function for that row once the
        /// response loads.
        /// </summary>
        private void WriteIn()
        {
            try
            {
                DataTable dt = new DataTable();

                DataColumn dc = new DataColumn("Qty", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Description", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Price", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Total", typeof(string));
                dt.Columns.Add(dc);

                // The empty row, all DBNull, makes the grid render one data row with its input
                // controls. With no rows the grid would render no entry line at all.
                DataRow dr = dt.NewRow();

                dt.Rows.Add(dr);

                gvWriteIn.DataSource = dt;
                gvWriteIn.DataBind();

                for (int i = 0; i < gvWriteIn.Rows.Count; i++)
                {
                    TextBox txtQty = (TextBox)gvWriteIn.Rows[i].FindControl("txtQty");
                    DropDownList ddlType = (DropDownList)gvWriteIn.Rows[i].FindControl("ddlType");
                    renretroHrsMins qHours = (renretroHrsMins)gvWriteIn.Rows[i].FindControl("qHours");

                    // The key includes the row index, so each row gets its own registration. A
                    // startup script goes out with one response only, which is why setDropDown and
                    // btnDelete_Click register the same keys again on their postbacks.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "jav" + i, "BillType('" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "');", true);
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs for each data row while gvWriteIn is bound, which happens only in WriteIn, and
        /// wires the row's controls by client id. Changing the type calls BillType, with the total
        /// label as a fourth argument. Changing the bill choice, price or quantity calls
        /// CalculateBillable with all six ids.
        /// </summary>
        protected void gvWriteIn_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.Header && e.Row.RowType != DataControlRowType.Footer)
            {
                TextBox txtQty = (TextBox)e.Row.FindControl("txtQty");
                DropDownList ddlType = (DropDownList)e.Row.FindControl("ddlType");
                renretroHrsMins qHours = (renretroHrsMins)e.Row.FindControl("qHours");

                DropDownList ddlBill = (DropDownList)e.Row.FindControl("ddlBill");
                TextBox txtPrice = (TextBox)e.Row.FindControl("txtPrice");
                Label lblTotal = (Label)e.Row.FindControl("lblTotal");

                ddlType.Attributes.Add("onchange", "javascript:BillType('" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "','" + lblTotal.ClientID + "')");
                ddlBill.Attributes.Add("onchange", "javascript:CalculateBillable('" + ddlBill.ClientID + "','" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                txtPrice.Attributes.Add("onchange", "javascript:CalculateBillable('" + ddlBill.ClientID + "','" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                txtQty.Attributes.Add("onchange", "javascript:CalculateBillable('" + ddlBill.ClientID + "','" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                txtPrice.Attributes.Add("onchange", "javascript:CalculateBillable('" + ddlBill.ClientID + "','" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
            }
        }

        /// <summary>
        /// All grids are validated before BillJob runs. The first failing row registers one alert,
        /// re-registers the write-in scripts through setDropDown and returns, so nothing at all is
        /// billed.
        /// </summary>
        protected void btnBillJob_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < gvJob.Rows.Count; i++)
            {
                // Job rows need a price only when checked; unchecked rows are not looked at, here
                // or in BillJob.
                CheckBox chkBill = (CheckBox)gvJob.Rows[i].FindControl("chkBill");
                if (chkBill.Checked == true)
                {
                    TextBox txtQty = (TextBox)gvJob.Rows[i].FindControl("txtQty");
                    Label lblJob = (Label)gvJob.Rows[i].FindControl("lblJob");
                    TextBox txtDescription = (TextBox)gvJob.Rows[i].FindControl("txtDescription");
                    TextBox txtPrice = (TextBox)gvJob.Rows[i].FindControl("txtPrice");

                    // Only an empty price is caught here. Text that is not a number reaches
                    // Convert.ToDecimal in BillJob, which stops and alerts the user.
                    if(txtPrice.Text == "")
                    {
                        setDropDown();
                        // The string carries its own script tags, so addScriptTags is false. All
                        // alerts share the key "key", and each is followed by return, so only one
                        // is registered per request.
                        ScriptManager.RegisterStartupScript(btnBillJob, btnBillJob.GetType(), "key", "<script language='javascript'>alert('Price entered for job item must be greater than 0');</script>", false);
                        return;
                    }
                }     
            }

            for (int i = 0; i < gvWriteIn.Rows.Count; i++)
            {
                TextBox txtQty = (TextBox)gvWriteIn.Rows[i].FindControl("txtQty");
                TextBox txtDescription = (TextBox)gvWriteIn.Rows[i].FindControl("txtDescription");
                TextBox txtPrice = (TextBox)gvWriteIn.Rows[i].FindControl("txtPrice");
                DropDownList ddlType = (DropDownList)gvWriteIn.Rows[i].FindControl("ddlType");
                renretroHrsMins qHours = (renretroHrsMins)gvWriteIn.Rows[i].FindControl("qHours");

                // Two checks per write-in row: a price needs its matching amount, and an amount
                // needs a price. With type "1" the amount is the quantity box; with any other type
                // it is the minutes from qHours. A row with no price, no quantity and no minutes
                // passes and is skipped by BillJob.
                if (txtPrice.Text != "")
                {
                    if (ddlType.SelectedValue == "1")
                    {
                        if (txtQty.Text == "")
                        {
                            setDropDown();
                            ScriptManager.RegisterStartupScript(btnBillJob, btnBillJob.GetType(), "key", "<script language='javascript'>alert('Quantity entered for write in item must be greater than 0');</script>", false);
                            return;
                        }
                    }
                    else
                    {
                        if (qHours.EnteredMinutes == 0)
                        {
                            setDropDown();
                            ScriptManager.RegisterStartupScript(btnBillJob, btnBillJob.GetType(), "key", "<script language='javascript'>alert('Time entered for write in item must be greater than 0');</script>", false);
                            return;
                        }
                    }
                }

                // Checked regardless of the selected type, so any quantity text or any minutes
                // entered require a price.
                if (qHours.EnteredMinutes > 0 || txtQty.Text != "")
                {
                    if (txtPrice.Text == "")
                    {
                        setDropDown();
                        ScriptManager.RegisterStartupScript(btnBillJob, btnBillJob.GetType(), "key", "<script language='javascript'>alert('Price entered for write in item must be greater than 0');</script>", false);
                        return;
                    }
                }
            }

            // Reached only when every row passed the checks above.
            BillJob();
            // The window closes after billing. When BillJob failed, its alert is shown first, and
            // reopening the page lists what was billed.
            ScriptManager.RegisterStartupScript(this, GetType(), "jav", "window.close();", true);
        }

        /// <summary>
        /// For each checked job and expense, and for a filled-in write-in row, this creates a
        /// billing record. Jobs and expenses are then flagged billed so they drop out of the lists.
        /// All of it runs in one try block, so an exception stops the remaining rows and the
        /// records already created stay in place; the user is alerted.
        /// </summary>
        private void BillJob()
        {
            try
            {
                //JOB
                for (int i = 0; i < gvJob.Rows.Count; i++)
                {
                    // Each checked job becomes one record. Hours are its minutes over 60, so 135
                    // minutes gives 2.25.
                    CheckBox chkBill = (CheckBox)gvJob.Rows[i].FindControl("chkBill");
                    if (chkBill.Checked == true)
                    {
                        DropDownList ddlBill = (DropDownList)gvJob.Rows[i].FindControl("ddlBill");
                        Label lblJobId = (Label)gvJob.Rows[i].FindControl("lblJobId");
                        Label lblQtyHour = (Label)gvJob.Rows[i].FindControl("lblQtyHour");
                        Label lblJob = (Label)gvJob.Rows[i].FindControl("lblJob");
                        TextBox txtDescription = (TextBox)gvJob.Rows[i].FindControl("txtDescription");
                        TextBox txtPrice = (TextBox)gvJob.Rows[i].FindControl("txtPrice");

                        string description = txtDescription.Text;
                        string job = lblJob.Text;
                        float qtyHour = Convert.ToSingle(lblQtyHour.Text);
                        float noOfHour = qtyHour / 60;
                        bool nonbill = false;
                        decimal total = 0;
                        // Parsed before the bill choice is looked at, so a non-billable row also
                        // needs a number here. Its price is stored with a zero total.
                        decimal price = Convert.ToDecimal(txtPrice.Text);
                        int billtype = 1;
                        string jobID = lblJobId.Text;

                        // The value "1" means billable; any other value stores nonbill true and
                        // leaves the total at 0.
                        if (ddlBill.SelectedValue == "1")
                        {
                            nonbill = false;
                            // Hours are rounded to two places before multiplying. For example, 135
                            // minutes at 40 gives 2.25 × 40 = 90.00; 100 minutes at 30 gives 1.67
                            // × 30 = 50.10.
                            total = Convert.ToDecimal(Math.Round(noOfHour, 2)) * Convert.ToDecimal(txtPrice.Text);
                        }
                        else
                        {
                            nonbill = true;
                        }

                        // Job lines always use billtype 1 and put the hours in the noOfHrs
                        // argument. LoadBilling shows billtype 1 as hh:mm from obvaza_noofhours.
                        CreateBill(job, description, 0, noOfHour, price, nonbill, total, jobID, "", billtype);

                        // A failure inside CreateBill is logged and rethrown there, so the job is
                        // flagged billed only after its billing record was created.
                        ColumnSet cols = new ColumnSet();
                        cols.Attributes = new string[] { "obvaza_q_projectjobid" };

                        // Only the id is requested. If the job no longer exists this throws, which
                        // ends billing with this job's record already created.
                        obvaza_q_projectjob obj_projectjob = (obvaza_q_projectjob)(serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(),
                                        new Guid(lblJobId.Text), cols));

                        // A fresh entity carrying only the id and obvaza_billed is sent, so Update
                        // changes just the billed flag and leaves the job's other attributes as
                        // they are.
                        obvaza_q_projectjob jobUpdate = new obvaza_q_projectjob();
                        jobUpdate.obvaza_q_projectjobid = obj_projectjob.obvaza_q_projectjobid;
                        jobUpdate.obvaza_billed = new CrmBoolean(true);

                        serviceWrapper.crmService.Update(jobUpdate);
                    }
                }

                //EXPENSE
                for (int i = 0; i < gvExpense.Rows.Count; i++)
                {
                    // Expense rows reuse what LoadExpenses put in the grid: the formatted price
                    // and total labels, and lblQtyHour as the raw quantity.
                    CheckBox chkBill = (CheckBox)gvExpense.Rows[i].FindControl("chkBill");
                    if (chkBill.Checked == true)
                    {
                        DropDownList ddlBill = (DropDownList)gvExpense.Rows[i].FindControl("ddlBill");
                        Label lblExpenseType = (Label)gvExpense.Rows[i].FindControl("lblExpenseType");
                        Label lblExpenseId = (Label)gvExpense.Rows[i].FindControl("lblExpenseId");
                        Label lblQtyHour = (Label)gvExpense.Rows[i].FindControl("lblQtyHour");
                        Label lblName = (Label)gvExpense.Rows[i].FindControl("lblName");
                        TextBox txtDescription = (TextBox)gvExpense.Rows[i].FindControl("txtDescription");
                        Label lblPrice = (Label)gvExpense.Rows[i].FindControl("lblPrice");
                        Label lblTotal = (Label)gvExpense.Rows[i].FindControl("lblTotal");

                        float qty = 0;
                        string description = txtDescription.Text;
                        string name = lblName.Text;
                        float noOfHour = 0;
                        decimal price = Convert.ToDecimal(lblPrice.Text);
                        bool nonbill = false;
                        string expenseId = lblExpenseId.Text;
                        decimal total = 0;
                        int billtype = 0;

                        if (ddlBill.SelectedValue == "1")
                        {
                            nonbill = false;
                            // Type "1" (hours) becomes billtype 1, and every other type becomes
                            // billtype 2. The same split is made in the non-billable branch; only
                            // the total differs.
                            if (lblExpenseType.Text == "1")
                            {
                                billtype = 1;
                                qty = Convert.ToSingle(lblQtyHour.Text);
                            }
                            else
                            {
                                billtype = 2;
                                noOfHour = Convert.ToSingle(lblQtyHour.Text);
                            }
                            // Billable expenses take the stored total as shown. Non-billable ones
                            // keep a total of 0.
                            total = Convert.ToDecimal(lblTotal.Text);
                        }
                        else
                        {
                            nonbill = true;
                            if (lblExpenseType.Text == "1")
                            {
                                billtype = 1;
                                qty = Convert.ToSingle(lblQtyHour.Text);
                            }
                            else
                            {
                                billtype = 2;
                                noOfHour = Convert.ToSingle(lblQtyHour.Text);
                            }
                        }

                        // The locals go in by position: qty lands in CreateBill's noOfHrs and
                        // noOfHour in its qty. So an hours expense stores its count in
                        // obvaza_noofhours with billtype 1, which LoadBilling shows as hh:mm.
                        // Other types store it in obvaza_quantity with billtype 2.
                        CreateBill(name, description, noOfHour, qty, price, nonbill, total, "", expenseId, billtype);

                        ColumnSet cols = new ColumnSet();
                        cols.Attributes = new string[] { "obvaza_q_projectexpenseid" };

                        obvaza_q_projectexpense obj_projectexpense = (obvaza_q_projectexpense)(serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectexpense.ToString(),
                                        new Guid(lblExpenseId.Text), cols));

                        obvaza_q_projectexpense expenseUpdate = new obvaza_q_projectexpense();
                        expenseUpdate.obvaza_q_projectexpenseid = obj_projectexpense.obvaza_q_projectexpenseid;
                        expenseUpdate.obvaza_billed = new CrmBoolean(true);

                        // Flagged billed only after its record was created, and the flag hides the
                        // expense from LoadExpenses on later loads.
                        serviceWrapper.crmService.Update(expenseUpdate);
                    }
                }

                //WriteIn
                for (int i = 0; i < gvWriteIn.Rows.Count; i++)
                {
                    TextBox txtQty = (TextBox)gvWriteIn.Rows[i].FindControl("txtQty");
                    TextBox txtDescription = (TextBox)gvWriteIn.Rows[i].FindControl("txtDescription");
                    TextBox txtPrice = (TextBox)gvWriteIn.Rows[i].FindControl("txtPrice");
                    DropDownList ddlType = (DropDownList)gvWriteIn.Rows[i].FindControl("ddlType");
                    renretroHrsMins qHours = (renretroHrsMins)gvWriteIn.Rows[i].FindControl("qHours");
                    DropDownList ddlBill = (DropDownList)gvWriteIn.Rows[i].FindControl("ddlBill");

                    // Same skip rule as in btnBillJob_Click: a row with no quantity text and zero
                    // minutes creates nothing.
                    if (txtQty.Text != "" || qHours.EnteredMinutes > 0)
                    {
                        float noOfHrs = 0;
                        string description = txtDescription.Text;
                        string name = "WriteIn";
                        float qty = 0;
                        decimal total = 0;
                        // Validation made sure a row with a quantity or minutes has non-empty
                        // price text before this parse.
                        decimal price = Convert.ToDecimal(txtPrice.Text);
                        bool nonbill = false;
                        int billtype = 0;

                        if (ddlBill.SelectedValue == "1")
                        {
                            nonbill = false;
                            // In the write-in grid, type "1" is a plain count, stored in
                            // obvaza_quantity with billtype 2. This is the reverse of the expense
                            // grid, where type "1" is hours.
                            if (ddlType.SelectedValue == "1")
                            {
                                qty = Convert.ToSingle(txtQty.Text);
                                // For example, quantity 3 at price 12.50 gives 3 × 12.50 = 37.50.
                                total = Convert.ToDecimal(Math.Round(qty, 2)) * Convert.ToDecimal(txtPrice.Text);
                                billtype = 2;
                                CreateBill(name, description, qty, 0, price, nonbill, total, "", "", billtype);
                            }
                            else
                            {
                                // Minutes become hours stored in obvaza_noofhours with billtype 1.
                                // For example, 90 minutes gives 1.5, and at price 40 the total is
                                // 60.00.
                                noOfHrs = (float)qHours.EnteredMinutes / 60;
                                total = Convert.ToDecimal(Math.Round(noOfHrs, 2)) * Convert.ToDecimal(txtPrice.Text);
                                billtype = 1;
                                CreateBill(name, description, 0, noOfHrs, price, nonbill, total, "", "", billtype);
                            }
                        }
                        else
                        {
                            // Non-billable write-ins keep the entered price with a total of 0.
                            // Write-ins have no source record, so both link ids are empty and
                            // nothing is flagged billed.
                            nonbill = true;
                            total = 0;
                            if (ddlType.SelectedValue == "1")
                            {
                                qty = Convert.ToSingle(txtQty.Text);
                                billtype = 2;
                                CreateBill(name, description, qty, 0, price, nonbill, total, "", "", billtype);
                            }
                            else
                            {
                                noOfHrs = (float)qHours.EnteredMinutes / 60;

                                billtype = 1;
                                CreateBill(name, description, 0, noOfHrs, price, nonbill, total, "", "", billtype);
                            }
                        }
                    }
                }
            }
            catch (SoapException ex)
            {
                // Rows handled before the failure keep their records and flags. If the failure
                // came after CreateBill for a job or expense, that row has a record but is not
                // flagged billed.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, GetType(), "error", "alert('Billing stopped on an error. Reopen the page to see what was billed.');", true);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, GetType(), "error", "alert('Billing stopped on an error. Reopen the page to see what was billed.');", true);
            }
        }

        /// <summary>
        /// Re-registers the BillType startup script for each write-in row. btnBillJob_Click calls
        /// it before each validation alert, because on that postback the row is not rebound and the
        /// first load's scripts are not sent again.
        /// </summary>
        private void setDropDown()
        {
            for (int i = 0; i < gvWriteIn.Rows.Count; i++)
            {
                TextBox txtQty = (TextBox)gvWriteIn.Rows[i].FindControl("txtQty");
                DropDownList ddlType = (DropDownList)gvWriteIn.Rows[i].FindControl("ddlType");
                renretroHrsMins qHours = (renretroHrsMins)gvWriteIn.Rows[i].FindControl("qHours");

                ScriptManager.RegisterStartupScript(this, this.GetType(), "jav" + i, "BillType('" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "');", true);
            }
        }

        /// <summary>
        /// Creates one billing record linked to the project and the task, and to the job or expense
        /// when its id text is not empty. Errors are logged and rethrown, so BillJob stops before
        /// it flags the job or expense billed.
        /// </summary>
        private void CreateBill(string name, string description, float qty, float noOfHrs, decimal price, bool nonbill, decimal total, string jobId, string expenseId, int billtype)
        {
            try
            {
                obvaza_q_projectbilling billing = new obvaza_q_projectbilling();

                // Lookups carry only ids. ProjectId comes from ViewState and ProjectTaskId from
                // the query string, so both are available on the billing postback.
                billing.obvaza_projectid = new Lookup();
                billing.obvaza_projectid.Value = ProjectId;

                billing.obvaza_projecttaskid = new Lookup();
                billing.obvaza_projecttaskid.Value = ProjectTaskId;

                billing.obvaza_quantity = new CrmFloat();
                // Quantity and hours are both written on every record, one of them normally 0.
                // Billtype tells LoadBilling which one to show: 1 shows obvaza_noofhours as hh:mm,
                // anything else shows obvaza_quantity.
                billing.obvaza_quantity.Value = qty;

                billing.obvaza_name = name;

                billing.obvaza_description = description;

                billing.obvaza_noofhours = new CrmFloat();
                billing.obvaza_noofhours.Value = noOfHrs;

                billing.obvaza_price = new CrmMoney();
                billing.obvaza_price.Value = price;

                billing.obvaza_totalamount = new CrmMoney();
                billing.obvaza_totalamount.Value = total;

                billing.obvaza_nonbill = new CrmBoolean();
                billing.obvaza_nonbill.Value = nonbill;

                billing.obvaza_billtype = new Picklist();
                billing.obvaza_billtype.Value = billtype;

                // An empty string means no link. Job lines pass only jobId, expense lines only
                // expenseId, and write-ins neither.
                if (jobId != "")
                {
                    billing.obvaza_projectjobid = new Lookup();
                    billing.obvaza_projectjobid.Value = new Guid(jobId);
                }

                if (expenseId != "")
                {
                    billing.obvaza_projectexpenseid = new Lookup();
                    billing.obvaza_projectexpenseid.Value = new Guid(expenseId);
                }

                // Only the record is created here. Flagging the source billed is BillJob's next
                // step once this returns.
                serviceWrapper.crmService.Create(billing);
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                // The exception is rethrown unchanged, so BillJob's own catch logs it again and
                // shows the alert.
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Relabels header cells 6 and 7 with the currency symbol; the indexes must match gvJob's
        /// column order. RowCreated also fires when the grid is rebuilt from view state on a
        /// postback, which is why currency is read from ViewState.
        /// </summary>
        protected void gvJob_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                e.Row.Cells[6].Text = "Price (" + currency + ")";
                e.Row.Cells[7].Text = "Total (" + currency + ")";
            }
        }

        /// <summary>
        /// Same relabeling for gvExpense, at cells 7 and 8.
        /// </summary>
        protected void gvExpense_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                e.Row.Cells[7].Text = "Price (" + currency + ")";
                e.Row.Cells[8].Text = "Total (" + currency + ")";
            }
        }

        /// <summary>
        /// Same relabeling for gvWriteIn, at cells 4 and 5.
        /// </summary>
        protected void gvWriteIn_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                e.Row.Cells[4].Text = "Price (" + currency + ")";
                e.Row.Cells[5].Text = "Total (" + currency + ")";
            }
        }

        /// <summary>
        /// Lists the task's billing records that are not invoiced. A record whose obvaza_nonbill or
        /// obvaza_billtype is unset throws on .Value, and the whole load is then only logged.
        /// </summary>
        private void LoadBilling()
        {
            try
            {
                DataTable dt = new DataTable();

                DataColumn dc = new DataColumn("Bill", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Qty", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Name", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Description", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Price", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Total", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("ID", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("TaskId", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("JobId", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("ExpenseId", typeof(string));
                dt.Columns.Add(dc);

                ConditionExpression condition = new ConditionExpression();
                // ProjectTaskId is read from the query string on every request, so this query also
                // works when btnDelete_Click reloads the list on a postback.
                condition.AttributeName = "obvaza_projecttaskid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { ProjectTaskId };

                ConditionExpression condition1 = new ConditionExpression();
                condition1.AttributeName = "obvaza_invoiced";
                condition1.Operator = ConditionOperator.NotEqual;
                // Invoiced records drop out. Billed but not yet invoiced records stay listed and
                // can be deleted here.
                condition1.Values = new object[] { true };

                FilterExpression fltrExpr = new FilterExpression();
                fltrExpr.Conditions = new ConditionExpression[] { condition, condition1 };
                fltrExpr.FilterOperator = LogicalOperator.And;

                QueryExpression querExpr = new QueryExpression();
                querExpr.ColumnSet = new AllColumns();
                querExpr.Criteria = fltrExpr;
                querExpr.EntityName = EntityName.obvaza_q_projectbilling.ToString();
                BusinessEntityCollection col = serviceWrapper.crmService.RetrieveMultiple(querExpr);

                foreach (obvaza_q_projectbilling billing in col.BusinessEntities)
                {
                    DataRow dr = dt.NewRow();

                    if (billing.obvaza_nonbill.Value == true)
                    {
                        dr["Bill"] = "Non Billable";
                    }
                    else
                    {
                        dr["Bill"] = "Billable";
                    }

                    dr["Name"] = billing.obvaza_name;

                    // Billtype 1 stores hours in obvaza_noofhours, shown as hh:mm after rounding
                    // to whole minutes. For example, 2.25 gives 135 minutes, "02:15"; 1.6667 gives
                    // 100.002, rounded to 100, "01:40". Other types show obvaza_quantity.
                    if (billing.obvaza_billtype.Value == 1)
                    {
                        int hr = 0, min = 0;

                        double minutes = billing.obvaza_noofhours.Value * 60;
                        hr = (int)Math.Round(minutes, 0) / 60;
                        min = (int)Math.Round(minutes, 0) % 60;

                        dr["Qty"] = hr.ToString("00") + ":" + min.ToString("00");
                    }
                    else
                    {
                        dr["Qty"] = billing.obvaza_quantity.Value;
                    }

                    dr["Description"] = billing.obvaza_description;
                    dr["Price"] = billing.obvaza_price.Value.ToString("0.00");
                    dr["Total"] = billing.obvaza_totalamount.Value.ToString("0.00");
                    // ID, JobId and ExpenseId are what btnDelete_Click reads back through lblID,
                    // lblJobId and lblExpenseId. The delete handler treats an empty job or expense
                    // label text as no link.
                    dr["ID"] = billing.obvaza_q_projectbillingid.Value.ToString();
                    if (billing.obvaza_projecttaskid != null)
                    {
                        dr["TaskId"] = billing.obvaza_projecttaskid.Value.ToString();
                    }
                    if (billing.obvaza_projectjobid != null)
                    {
                        dr["JobId"] = billing.obvaza_projectjobid.Value.ToString();
                    }
                    if (billing.obvaza_projectexpenseid != null)
                    {
                        dr["ExpenseId"] = billing.obvaza_projectexpenseid.Value.ToString();
                    }

                    //Add dr to dt
                    dt.Rows.Add(dr);
                }

                gvItems.DataSource = dt;
                gvItems.DataBind();

                // With no records the delete button is hidden.
                if (gvItems.Rows.Count == 0)
                {
                    btnDelete.Visible = false;
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// For each checked billing row, this deletes the record and then sets obvaza_billed to
        /// false on its job or expense, so LoadJobs and LoadExpenses list it again. A failure stops
        /// the loop with earlier rows already undone, skips the reload below and is only logged.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < gvItems.Rows.Count; i++)
                {
                    CheckBox chkSelect = (CheckBox)gvItems.Rows[i].FindControl("cbSelect");
                    if (chkSelect.Checked == true)
                    {
                        // These new Label objects only hold the three id texts read from the row.
                        Label lblBillingID = new Label();
                        Label lblJobID = new Label();
                        Label lblExpenseID = new Label();

                        lblBillingID.Text = ((Label)gvItems.Rows[i].FindControl("lblID")).Text;
                        lblJobID.Text = ((Label)gvItems.Rows[i].FindControl("lblJobId")).Text;
                        lblExpenseID.Text = ((Label)gvItems.Rows[i].FindControl("lblExpenseId")).Text;

                        // The record is deleted before the flags are cleared, so if clearing a
                        // flag fails, the source stays flagged billed with no billing record.
                        serviceWrapper.crmService.Delete(EntityName.obvaza_q_projectbilling.ToString(), new Guid(lblBillingID.Text));

                        if (lblJobID.Text != "")
                        {
                            ColumnSet cols = new ColumnSet();
                            cols.Attributes = new string[] { "obvaza_q_projectjobid" };

                            obvaza_q_projectjob obj_projectjob = (obvaza_q_projectjob)(serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectjob.ToString(),
                                            new Guid(lblJobID.Text), cols));

                            obvaza_q_projectjob jobUpdate = new obvaza_q_projectjob();
                            jobUpdate.obvaza_q_projectjobid = obj_projectjob.obvaza_q_projectjobid;
                            // As in BillJob, the update entity carries only the id and the flag,
                            // so no other attribute of the job is changed.
                            jobUpdate.obvaza_billed = new CrmBoolean(false);

                            serviceWrapper.crmService.Update(jobUpdate);
                        }

                        if (lblExpenseID.Text != "")
                        {
                            ColumnSet cols = new ColumnSet();
                            cols.Attributes = new string[] { "obvaza_q_projectexpenseid" };

                            obvaza_q_projectexpense obj_projectexpense = (obvaza_q_projectexpense)(serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectexpense.ToString(),
                                            new Guid(lblExpenseID.Text), cols));

                            obvaza_q_projectexpense expenseUpdate = new obvaza_q_projectexpense();
                            expenseUpdate.obvaza_q_projectexpenseid = obj_projectexpense.obvaza_q_projectexpenseid;
                            expenseUpdate.obvaza_billed = new CrmBoolean(false);

                            serviceWrapper.crmService.Update(expenseUpdate);
                        }

                    }
                }

                // Rebinds gvItems, gvJob and gvExpense with fresh data. gvWriteIn is not rebound,
                // so its row keeps what was typed and only its BillType scripts are registered
                // again below.
                LoadBilling();
                LoadJobs(ProjectTaskId);

                for (int i = 0; i < gvWriteIn.Rows.Count; i++)
                {
                    TextBox txtQty = (TextBox)gvWriteIn.Rows[i].FindControl("txtQty");
                    DropDownList ddlType = (DropDownList)gvWriteIn.Rows[i].FindControl("ddlType");
                    renretroHrsMins qHours = (renretroHrsMins)gvWriteIn.Rows[i].FindControl("qHours");

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "jav" + i, "BillType('" + ddlType.ClientID + "','" + txtQty.ClientID + "','" + qHours.ClientID + "');", true);
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodInfo.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        protected void gvItems_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                e.Row.Cells[5].Text = "Price (" + currency + ")";
                e.Row.Cells[6].Text = "Total (" + currency + ")";
            }
        }

        /// <summary>
        /// For each job row being bound, this converts the minute count to hours and writes it into
        /// the price box's onchange call as a literal, so CalculateJob gets, for example, 2.25 for
        /// 135 minutes. Binding happens in LoadJobs, on the first load and after a delete.
        /// </summary>
        protected void gvJob_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.Header && e.Row.RowType != DataControlRowType.Footer)
            {
                Label lblQtyHour = (Label)e.Row.FindControl("lblQtyHour");
                Label lblTotal = (Label)e.Row.FindControl("lblTotal");

                int hour = 0;
                float noOfHour = 0;

                // Rows without lblQtyHour get no handler. An empty minute text leaves the hours at
                // 0.
                if (lblQtyHour != null)
                {
                    if (lblQtyHour.Text != "")
                    {
                        hour = int.Parse(lblQtyHour.Text);
                        // Float division keeps the fraction, and the hours go to the script
                        // unrounded, unlike the two-place rounding BillJob applies to the stored
                        // total.
                        noOfHour = (float)hour / 60;
                    }
                    TextBox txtPrice = (TextBox)e.Row.FindControl("txtPrice");
                    txtPrice.Attributes.Add("onchange", "javascript:CalculateJob('" + txtPrice.ClientID + "','" + lblTotal.ClientID + "','" + noOfHour + "')");
                }
            }
        }
    }
}
