/*
 * Builds an expense grid for one project from a CRM web service. On the first load it reads the
 * project id and org name from the query string. It then walks the project's tasks, each task's
 * jobs, each job's expenses and each expense's notes, and flattens them into a string-only
 * DataTable bound to gvExpenses. Every nested level makes its own RetrieveMultiple call, so a
 * project with 3 tasks, 6 jobs and 10 expenses costs 1 + 1 + 3 + 6 + 10 = 21 service calls. While
 * the grid binds, gvExpenses_RowDataBound hides the fourth column, sums each data row's total into
 * the Total field and inserts a row showing that sum above the footer. GetBillings and
 * LoadExpenses fill the same grid from a single flat expense query with a smaller column set.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Diagnostics;
using AjaxControlToolkit;


namespace OBVAZA.Project
{
    public partial class ProjectExpenses : System.Web.UI.Page
    {
        protected ToolkitScriptManager ScriptManager1;
        protected UpdatePanel updatepanel1;
        protected Panel pnlCost;
        protected GridView gvExpenses;
        /// <summary>
        /// Built from the orgname query value; every CRM call on the page goes through its
        /// crmService.
        /// </summary>
        private CrmWrapper serviceWrapper;
        private string ProjectId;
        private string orgname;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Each request gets a new page instance, so these fields start null and this block
                // runs on every request; nothing here carries over between postbacks.
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectId = Request.QueryString["id"];
                    orgname = Request.QueryString["orgname"];

                }


                // Only the first load queries and binds; on postbacks this method reads the query
                // string and does nothing more.
                if (!this.Page.IsPostBack)
                {
                    // A missing or empty id leaves the grid unbound. A value that is not a Guid
                    // makes new Guid throw FormatException, which the general catch below logs.
                    if ((ProjectId != null) && (ProjectId != ""))
                    {

                        // Retrieve the project based on the project ID url parameter
                        obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(ProjectId), new AllColumns());

                        // Build query expressions and filters
                        ConditionExpression task_condition = new ConditionExpression();
                        // Tasks are matched to the project through their obvaza_taskprojectid
                        // lookup, using the id read back from the retrieved project record.
                        task_condition.AttributeName = "obvaza_taskprojectid";
                        task_condition.Operator = ConditionOperator.Equal;
                        task_condition.Values = new object[] { project.obvaza_q_projectid.Value };
                        FilterExpression task_filter = new FilterExpression()
                        {
                            Conditions = new ConditionExpression[] { task_condition },
                            FilterOperator = LogicalOperator.And
                        };
                        QueryExpression taskQuery = new QueryExpression()
                        {
                            ColumnSet = new AllColumns(),
                            Criteria = task_filter,
                            EntityName = EntityName.obvaza_q_projecttask.ToString()
                        };

                        // Set up data table. This object is used to collect information from the tasks queried and expenses found for each tasks

                        DataTable datatable = new DataTable();
                        // All twelve columns hold strings, so numbers are formatted here and
                        // parsed back from label text in gvExpenses_RowDataBound.
                        datatable.Columns.Add(new DataColumn("Resource", typeof(string)));
                        datatable.Columns.Add(new DataColumn("Job", typeof(string)));
                        datatable.Columns.Add(new DataColumn("JobDescription", typeof(string)));
                        datatable.Columns.Add(new DataColumn("Qty", typeof(string)));
                        datatable.Columns.Add(new DataColumn("Description", typeof(string)));
                        datatable.Columns.Add(new DataColumn("Cost", typeof(string)));
                        datatable.Columns.Add(new DataColumn("Total", typeof(string)));
                        datatable.Columns.Add(new DataColumn("JobId", typeof(string)));
                        datatable.Columns.Add(new DataColumn("ExpenseId", typeof(string)));
                        datatable.Columns.Add(new DataColumn("NoteId", typeof(string)));
                        datatable.Columns.Add(new DataColumn("title", typeof(string)));
                        datatable.Columns.Add(new DataColumn("link", typeof(string)));

                        // Retrieve the tasks in the project
                        BusinessEntityCollection tasks = serviceWrapper.crmService.RetrieveMultiple(taskQuery);

                        // Loop through every task found
                        foreach (obvaza_q_projecttask task in tasks.BusinessEntities)
                        {
                            // Build query expressions and filters
                            ConditionExpression job_condition = new ConditionExpression();
                            // Jobs are matched to their task through obvaza_projecttaskid, with
                            // one query per task.
                            job_condition.AttributeName = "obvaza_projecttaskid";
                            job_condition.Operator = ConditionOperator.Equal;
                            job_condition.Values = new object[] { task.obvaza_q_projecttaskid.Value };
                            FilterExpression job_filter = new FilterExpression()
                            {
                                Conditions = new ConditionExpression[] { job_condition },
                                FilterOperator = LogicalOperator.And
                            };
                            QueryExpression jobQuery = new QueryExpression()
                            {
                                ColumnSet = new AllColumns(),
                                Criteria = job_filter,
                                EntityName = EntityName.obvaza_q_projectjob.ToString()
                            };

                            BusinessEntityCollection jobs = serviceWrapper.crmService.RetrieveMultiple(jobQuery);

                            // Loop through every job found
                            foreach (obvaza_q_projectjob job in jobs.BusinessEntities)
                            {

                                ConditionExpression expense_condition = new ConditionExpression();
                                // Expenses are matched to their job through obvaza_projectjobid,
                                // with one query per job.
                                expense_condition.AttributeName = "obvaza_projectjobid";
                                expense_condition.Operator = ConditionOperator.Equal;
                                expense_condition.Values = new object[] { job.obvaza_q_projectjobid.Value };
                                FilterExpression expense_filter = new FilterExpression()
                                {
                                    Conditions = new ConditionExpression[] { expense_condition },
                                    FilterOperator = LogicalOperator.And
                                };
                                QueryExpression expenseQuery = new QueryExpression()
                                {
                                    ColumnSet = new AllColumns(),
                                    Criteria = expense_filter,
                                    EntityName = EntityName.obvaza_q_projectexpense.ToString()
                                };

                                BusinessEntityCollection expenses = serviceWrapper.crmService.RetrieveMultiple(expenseQuery);

                                // Loop through every expense found
                                foreach (obvaza_q_projectexpense expense in expenses.BusinessEntities)
                                {
                                    // One row per expense; job-level values such as Resource and
                                    // Job are copied into every expense row of the same job.
                                    DataRow drow = datatable.NewRow();

                                    // Retrieve the resource that it was assigned to
                                    if (job.obvaza_equipmentid != null)
                                    {
                                        // The resource is chosen in order: equipment first, then
                                        // contact, then the job owner. A job with both equipment
                                        // and contact shows the equipment name.
                                        drow["Resource"] = job.obvaza_equipmentid.name;
                                    }
                                    else if (job.obvaza_contactid != null)
                                    {
                                        drow["Resource"] = job.obvaza_contactid.name;
                                    }
                                    else
                                    {
                                        drow["Resource"] = job.ownerid.name;
                                    }

                                    // Retrieve the job name
                                    if (job.obvaza_name != null)
                                    {

                                        drow["Job"] = job.obvaza_name;
                                    }
                                    else
                                    {
                                        // A null job name or description becomes an empty string,
                                        // so the cell shows blank instead of DBNull.
                                        drow["Job"] = "";
                                    }

                                    // Expense description
                                    if (expense.obvaza_description != null)
                                    {
                                        drow["JobDescription"] = expense.obvaza_description;
                                    }
                                    else
                                    {
                                        drow["JobDescription"] = "";
                                    }

                                    // Set the job id
                                    drow["JobId"] = job.obvaza_q_projectjobid.Value.ToString();

                                    string qty = "";
                                    // Expense type 1 is measured in hours
                                    if (expense.obvaza_expensetype.Value == 1)
                                    {
                                        // Quantity
                                        double minutes = Math.Round(expense.obvaza_quantity.Value * 60, 0);
                                        // The minutes are rounded to whole minutes before being
                                        // split into hours and minutes. For example, a quantity of
                                        // 1.75 gives 105 minutes and shows as "01:45". A quantity
                                        // of 1.999 gives 119.94 minutes, which rounds to 120 and
                                        // shows as "02:00".
                                        int hours = (int)minutes / 60;
                                        int mins = (int)minutes % 60;

                                        // The "00" format pads to two digits but does not cap
                                        // hours, so a quantity of 26.5 gives 1590 minutes, 26
                                        // hours and 30 minutes, shown as "26:30".
                                        qty = hours.ToString("00") + ":" + mins.ToString("00");
                                    }
                                    else
                                    {
                                        // Other expense types show the service's own formatted
                                        // quantity text unchanged.
                                        qty = expense.obvaza_quantity.formattedvalue;
                                    }

                                    // Denote quantity, cost, total, and id
                                    drow["Qty"] = qty;
                                    drow["Cost"] = expense.obvaza_expensecost.Value.ToString("0.00");
                                    drow["Total"] = expense.obvaza_total.Value.ToString("0.00");
                                    drow["ExpenseId"] = expense.obvaza_q_projectexpenseid.Value.ToString();


                                    // Get note associated with the expense
                                    ConditionExpression expensenote_condition = new ConditionExpression();
                                    // Notes are annotations whose objectid is the expense id, with
                                    // one query per expense.
                                    expensenote_condition.AttributeName = "objectid";
                                    expensenote_condition.Operator = ConditionOperator.Equal;
                                    expensenote_condition.Values = new object[] { expense.obvaza_q_projectexpenseid.Value};
                                    FilterExpression expensenote_filter = new FilterExpression()
                                    {
                                        Conditions = new ConditionExpression[] { expensenote_condition },
                                        FilterOperator = LogicalOperator.And
                                    };
                                    QueryExpression expensenoteQuery = new QueryExpression()
                                    {
                                        ColumnSet = new AllColumns(),
                                        Criteria = expensenote_filter,
                                        EntityName = EntityName.annotation.ToString()
                                    };

                                    BusinessEntityCollection expensenotes = serviceWrapper.crmService.RetrieveMultiple(expensenoteQuery);

                                    // Notes are laid out around the expense row built above. With
                                    // no notes, the expense row is added at the end without note
                                    // fields. With one note, the link sits on the expense row
                                    // itself. With several notes, the first note shares the
                                    // expense row and the later notes get rows of their own. notePosition is
                                    // the 1-based position of the current note, which tells the
                                    // first, middle and last cases apart.
                                    int notePosition = 0;
                                    // Loop through every note found
                                    foreach (annotation note in expensenotes.BusinessEntities)
                                    {
                                        // The first note gets position 1, so position 1 marks the
                                        // note that shares the expense row.
                                        notePosition++;
                                        
                                        // Every note after the first gets its own row before its
                                        // fields are set. Get the note id and denote note title
                                        if (notePosition > 1)
                                        {
                                            drow = datatable.NewRow();
                                        }

                                        drow["NoteId"] = note.annotationid.Value.ToString();
                                        // The title column always holds the literal "note". The
                                        // link that follows is raw HTML: the org segment is
                                        // escaped by EncodeOrgSegment, and the note id is a Guid
                                        // string.
                                        drow["title"] = "note";

                                        // Build the link to the found note
                                        drow["link"] = "<a href='javascript:popUp(\"/" + EncodeOrgSegment(orgname) + "/notes/edit.aspx?id=" + note.annotationid.Value.ToString() + "\")'>note</a>";

                                        // Every note except the last is added here, and the
                                        // Rows.Add after the loop adds the final row. With three
                                        // notes, note 1 shares the expense row and is added here,
                                        // note 2 gets a cleared row added here, and note 3's row
                                        // is added after the loop.
                                        if (expensenotes.BusinessEntities.Length != notePosition)
                                        {
                                            if (notePosition != 1)
                                            {
                                                // Middle note rows blank the expense columns with
                                                // empty strings. The last row of a multi-note
                                                // expense skips this step, so its expense columns
                                                // stay DBNull from NewRow.
                                                drow["Resource"] = "";
                                                drow["Job"] = "";
                                                drow["JobDescription"] = "";
                                                drow["Qty"] = "";
                                                drow["Description"] = "";
                                                drow["Cost"] = "";
                                                drow["Total"] = "";
                                            }
                                            datatable.Rows.Add(drow);

                                        }


                                    }
                                    // This adds the bare expense row when there are no notes, the
                                    // expense row when there is one note, or the last note's own
                                    // row when there are several.
                                    datatable.Rows.Add(drow);
                                }
                            }
                        }

                        // DataBind raises gvExpenses_RowDataBound for each row, which builds the
                        // running Total and the sum row above the footer.
                        gvExpenses.DataSource = datatable;
                        gvExpenses.DataBind();
                    }

                }
            }
            catch (SoapException ex)
            {
                // The log text joins the declaring type, the method name, the SOAP fault detail
                // text and the full exception. The error is not rethrown, so the page still
                // renders without a bound grid.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a malformed id Guid, is logged the same way but
                // without fault detail.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        // The note link is a javascript: URL, which the browser percent-decodes once
        // before running it, so the path segment is escaped twice.
        private static string EncodeOrgSegment(string value)
        {
            // Escaping twice means one decode still leaves an escaped segment: "a b" becomes
            // "a%20b" and then "a%2520b", which the browser turns back into "a%20b". A null org
            // name becomes an empty segment.
            return Uri.EscapeDataString(Uri.EscapeDataString(value ?? ""));
        }
        /// <summary>
        /// Fills the grid with a flat list of expenses, oldest created first, without tasks, jobs
        /// or notes. This method does not catch errors itself, so service failures go to its
        /// caller.
        /// </summary>
        private void GetBillings()
        {
            ConditionExpression condition = new ConditionExpression();
            condition.AttributeName = "obvaza_projectjobid";
            condition.Operator = ConditionOperator.Equal;
            // The condition uses a fixed value rather than the page's ProjectId or any other
            // field.
            condition.Values = new object[] { "" };
            FilterExpression filter = new FilterExpression()
            {
                Conditions = new ConditionExpression[] { condition },
                FilterOperator = LogicalOperator.And
            };
            QueryExpression expensequery = new QueryExpression()
            {
                ColumnSet = new AllColumns(),
                Criteria = filter,
                EntityName = EntityName.obvaza_q_projectexpense.ToString(),
                Orders = new OrderExpression[] { new OrderExpression() { AttributeName = "createdon", OrderType = OrderType.Ascending } }
            };
            BusinessEntityCollection expenses = serviceWrapper.crmService.RetrieveMultiple(expensequery);

            DataTable datatable = new DataTable();
            datatable.Columns.Add(new DataColumn("Qty", typeof(string)));
            datatable.Columns.Add(new DataColumn("Description", typeof(string)));
            datatable.Columns.Add(new DataColumn("Cost", typeof(string)));
            datatable.Columns.Add(new DataColumn("Total", typeof(string)));
            datatable.Columns.Add(new DataColumn("Id", typeof(string)));

            // When no expenses are found the grid is not rebound and keeps whatever it showed
            // before.
            if (expenses.BusinessEntities.Length > 0)
            {

                foreach (obvaza_q_projectexpense expense in expenses.BusinessEntities)
                {
                    DataRow drow = datatable.NewRow();
                    string qty = "";
                    if (expense.obvaza_expensetype.Value == 1)
                    {
                        // Convert quantity to hours and minutes
                        double minutes = expense.obvaza_quantity.Value * 60;
                        // No rounding is done here; the cast truncates. A quantity of 1.999 gives
                        // 119.94 minutes, cast to 119, and shows as "01:59" where Page_Load would
                        // show "02:00".
                        int hours = (int)minutes / 60;
                        int mins = (int)minutes % 60;
                        qty = hours.ToString("00") + ":" + mins.ToString("00");
                    }
                    else
                    {
                        qty = expense.obvaza_quantity.formattedvalue;
                    }
                    drow["Qty"] = qty;
                    drow["Description"] = expense.obvaza_name;
                    // Unlike Page_Load, Cost and Total are not fixed to two decimals. The double
                    // Total is stored in a string column, so the DataRow converts it to text.
                    drow["Cost"] = expense.obvaza_expensecost.Value.ToString();
                    drow["Total"] = expense.obvaza_total.Value;
                    drow["Id"] = expense.obvaza_q_projectexpenseid.Value.ToString();

                    datatable.Rows.Add(drow);
                }
                gvExpenses.DataSource = datatable;
                gvExpenses.DataBind();
            }
        }
        /// <summary>
        /// Runs the same query and fills the same table shape as GetBillings. Unlike GetBillings,
        /// it logs SOAP and other errors through JobHelper and does not rethrow them.
        /// </summary>
        private void LoadExpenses()
        {
            try
            {

                ConditionExpression condition = new ConditionExpression();
                condition.AttributeName = "obvaza_projectjobid";
                condition.Operator = ConditionOperator.Equal;
                condition.Values = new object[] { "" };
                FilterExpression filter = new FilterExpression()
                {
                    Conditions = new ConditionExpression[] { condition },
                    FilterOperator = LogicalOperator.And
                };
                QueryExpression expensequery = new QueryExpression()
                {
                    ColumnSet = new AllColumns(),
                    Criteria = filter,
                    EntityName = EntityName.obvaza_q_projectexpense.ToString(),
                    Orders = new OrderExpression[] { new OrderExpression() { AttributeName = "createdon", OrderType = OrderType.Ascending } }
                };
                BusinessEntityCollection expenses = serviceWrapper.crmService.RetrieveMultiple(expensequery);

                DataTable datatable = new DataTable();
                datatable.Columns.Add(new DataColumn("Qty", typeof(string)));
                datatable.Columns.Add(new DataColumn("Description", typeof(string)));
                datatable.Columns.Add(new DataColumn("Cost", typeof(string)));
                datatable.Columns.Add(new DataColumn("Total", typeof(string)));
                datatable.Columns.Add(new DataColumn("Id", typeof(string)));

                if (expenses.BusinessEntities.Length > 0)
                {

                    foreach (obvaza_q_projectexpense expense in expenses.BusinessEntities)
                    {
                        DataRow drow = datatable.NewRow();
                        string qty = "";
                        if (expense.obvaza_expensetype.Value == 1)
                        {
                            // Convert quantity to hours and minutes
                            double minutes = expense.obvaza_quantity.Value * 60;
                            int hours = (int)minutes / 60;
                            int mins = (int)minutes % 60;
                            qty = hours.ToString("00") + ":" + mins.ToString("00");
                        }
                        else
                        {
                            qty = expense.obvaza_quantity.formattedvalue;
                        }
                        drow["Qty"] = qty;
                        drow["Description"] = expense.obvaza_name;
                        drow["Cost"] = expense.obvaza_expensecost.Value.ToString();
                        drow["Total"] = expense.obvaza_total.Value;
                        drow["Id"] = expense.obvaza_q_projectexpenseid.Value.ToString();

                        datatable.Rows.Add(drow);
                    }
                    gvExpenses.DataSource = datatable;
                    gvExpenses.DataBind();
                }
            }
            catch (SoapException ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Runs for every row the grid creates, including rows rebuilt on postback. For data rows
        /// it stores the row index as the delete button's CommandArgument.
        /// </summary>
        protected void gvTask_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The cast expects a LinkButton named btnDelete in the first cell. If FindControl
                // finds nothing, the next line throws NullReferenceException.
                LinkButton imgbtn = (LinkButton)e.Row.Cells[0].FindControl("btnDelete");
                imgbtn.CommandArgument = e.Row.RowIndex.ToString();

            }
        }
        private void DeleteRow(int index)
        {

        }
        /// <summary>
        /// Handles the grid's delete event by passing the row's index to DeleteRow.
        /// </summary>
        protected void gvTask_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            int index = e.RowIndex;
            DeleteRow(index);
        }
        /// <summary>
        /// A running sum for one binding. It starts at zero with each page instance, grows with
        /// every data row and is printed when the footer row binds.
        /// </summary>
        double Total;
        /// <summary>
        /// Hides the fourth cell on every row type, including header and footer, so that column
        /// stays hidden throughout the grid. Data rows add to Total; the footer row adds the sum
        /// row.
        /// </summary>
        protected void gvExpenses_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Hide the fourth column
            e.Row.Cells[3].Visible = false;

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Add to the total
                if (((Label)e.Row.FindControl("lblTotal")).Text != "")
                {
                    Total = Total + Convert.ToDouble(((Label)e.Row.FindControl("lblTotal")).Text);
                }

            }
            // Create the total and the space to the right
            else if (e.Row.RowType == DataControlRowType.Footer)
            {
                // The grid's first child control is its rendered Table. The footer's index in that
                // table is where the new separator row is inserted, so the sum appears just above
                // the footer.
                Table tbl = (Table)gvExpenses.Controls[0];
                int index = tbl.Rows.GetRowIndex(e.Row);
                GridViewRow row = new GridViewRow(index, index, DataControlRowType.Separator, DataControlRowState.Normal);
                TableCell cell = new TableCell();

                cell.ID = "total";
                cell.Font.Bold = true;
                // This cell spans six columns and the trailing empty cell spans one, so the sum
                // row is seven cells wide.
                cell.ColumnSpan = 6;
                cell.HorizontalAlign = HorizontalAlign.Right;
                // By the time the footer binds, every data row has been added, so this shows the
                // full sum, for example 12.50 + 7.25 as "19.75".
                cell.Text = Total.ToString("0.00");
                cell.Height = Unit.Pixel(20);

                row.Cells.Add(cell);
                tbl.Controls.AddAt(index, row);

                cell = new TableCell();
                cell.ID = "";
                cell.ColumnSpan = 1;
                cell.HorizontalAlign = HorizontalAlign.Right;
                cell.Text = "";
                cell.Height = Unit.Pixel(20);

                row.Cells.Add(cell);
                tbl.Controls.AddAt(index, row);
            }
        }
    }
}
