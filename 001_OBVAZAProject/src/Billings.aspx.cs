/*
 * Lists a project's billing records that are not yet invoiced, fetched from the CRM web service,
 * and lets the user edit each row's time or quantity, description and price before making an
 * invoice or an invoice preview from the ticked rows. Page_Load builds the service wrapper from
 * the query string on every request. On the first GET only, it uses the project's stage to decide
 * whether LoadBilling fills the grid. RowDataBound sets each row up for time or quantity entry,
 * and RowCreated puts the currency symbol, kept in view state, into two header cells. Both buttons
 * first save every row through UpdateBillings, which also refreshes the row's total and hours
 * labels. Preview then opens a separate page for the ticked ids. Invoice creates the header and
 * one line per ticked row, flags the records invoiced, closes linked jobs and expenses, and links
 * the invoice to the project.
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
using System.Xml.XPath;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using System.Web.Services;
using System.Web.Services.Protocols;
using BRIVELIX.WebServiceWrapper.HrMinsControl;
using System.Diagnostics;


namespace OBVAZA.Project
{
    public partial class Billings : System.Web.UI.Page
    {
        /// <summary>
        /// These are fields because a new page object serves each request. Page_Load fills them on
        /// every request, postbacks included, and it runs before any click handler. The handlers
        /// then use them without checking.
        /// </summary>
        CrmWrapper serviceWrapper = null;
        Guid ProjectId;
        string orgname;

        // Get the currency symbol to be used
        private string currency
        {
            // The symbol is fetched from the service only on the first GET, but the header row is
            // re-created on every postback, so the value lives in view state. With no stored entry
            // the cast yields null, and the header concatenation prints that as nothing. The catch
            // returns an empty string only when a stored value is not a string.
            get
            {
                try
                {
                    return (string)ViewState["PBillings_currency"];
                }
                catch (Exception)
                {
                    return "";
                }
            }
            set
            {
                ViewState["PBillings_currency"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // This is always true here, since the field starts null on each page object. A
                // missing or malformed id makes the Guid constructor throw. The catches below log
                // it, and the panels are left untouched.
                if (serviceWrapper == null)
                {
                    //create the wrapper to manage the connection to the server
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    ProjectId = new Guid(Request.QueryString["id"]);
                    orgname = Request.QueryString["orgname"];
                }

                // Only the first GET loads data. On postbacks the grid and the values typed into
                // it come back from view state. Rebinding here would replace those rows before the
                // click handlers read the edits.
                if (!Page.IsPostBack)
                {
                    // Grab the currency symbol to be used
                    currency = JobHelper.GetCurrencySymbol(serviceWrapper); 

                    // A narrow column set is requested, and only obvaza_stage decides what is
                    // shown.
                    ColumnSet projCols = new ColumnSet();
                    projCols.Attributes = new string[] { "obvaza_stage", "obvaza_startdate", "obvaza_observebusinessclosuredays", "obvaza_daysinweek" };
                    obvaza_q_project proj = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), ProjectId, projCols);

                    if (proj.obvaza_stage != null)
                    {
                        // Stage value 1 shows the no-billing panel instead of the grid. Any other
                        // stage shows the grid and fills it. A project with no stage set is
                        // treated like stage 1.
                        if (proj.obvaza_stage.Value == 1)  // New
                        {
                            pnlBilling.Visible = false;
                            pnlNoBill.Visible = true;
                        }
                        else
                        {
                            pnlBilling.Visible = true;
                            pnlNoBill.Visible = false;
                            LoadBilling();
                        }
                    }
                    else
                    {
                        pnlBilling.Visible = false;
                        pnlNoBill.Visible = true;
                    }
                }
            }
            catch (SoapException see)
            {
                // All handlers on this page log SOAP faults with their detail text. Here the user
                // sees no message, and the page renders as it was; invoice and preview also alert.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Rebuilds the grid with one row for each billing record of this project. All columns are
        /// strings, so numbers go in as text. The template labels bound to ID, Type, QtyHour,
        /// JobId, ExpenseId and NonBill carry each record's keys and flags into the click handlers.
        /// Runs on the first GET and again after a failed invoice click.
        /// </summary>
        private void LoadBilling()
        {
            try
            {
                DataTable table = new DataTable();
                table.Columns.Add(new DataColumn("Bill", typeof(string)));
                table.Columns.Add(new DataColumn("Qty", typeof(string)));
                table.Columns.Add(new DataColumn("QtyHour", typeof(string)));
                table.Columns.Add(new DataColumn("Type", typeof(string)));
                table.Columns.Add(new DataColumn("Name", typeof(string)));
                table.Columns.Add(new DataColumn("Description", typeof(string)));
                table.Columns.Add(new DataColumn("Price", typeof(string)));
                table.Columns.Add(new DataColumn("Total", typeof(string)));
                table.Columns.Add(new DataColumn("ID", typeof(string)));
                table.Columns.Add(new DataColumn("TaskId", typeof(string)));
                table.Columns.Add(new DataColumn("JobId", typeof(string)));
                table.Columns.Add(new DataColumn("ExpenseId", typeof(string)));
                table.Columns.Add(new DataColumn("NonBill", typeof(string)));

                // Both conditions must hold (And), so records of other projects and records
                // already flagged invoiced are left out. Once btnInvoice_Click sets the flag, the
                // item drops out of the next load.
                ConditionExpression projectCondition = new ConditionExpression();
                projectCondition.AttributeName = "obvaza_projectid";
                projectCondition.Operator = ConditionOperator.Equal;
                projectCondition.Values = new object[] { ProjectId };

                ConditionExpression invoiceCondition = new ConditionExpression();
                invoiceCondition.AttributeName = "obvaza_invoiced";
                invoiceCondition.Operator = ConditionOperator.NotEqual;
                invoiceCondition.Values = new object[] { true };

                FilterExpression filter = new FilterExpression();
                filter.Conditions = new ConditionExpression[] { projectCondition, invoiceCondition };
                filter.FilterOperator = LogicalOperator.And;

                QueryExpression query = new QueryExpression();
                query.ColumnSet = new AllColumns();
                query.Criteria = filter;
                query.EntityName = EntityName.obvaza_q_projectbilling.ToString();

                // No order is set, so rows appear in the order the service returns them.
                BusinessEntityCollection results = serviceWrapper.crmService.RetrieveMultiple(query);
                foreach (obvaza_q_projectbilling billing in results.BusinessEntities)
                {
                    DataRow row = table.NewRow();
                    // This reads obvaza_nonbill.Value directly, so every billing record is
                    // expected to carry the flag.
                    if (billing.obvaza_nonbill.Value)
                        row["Bill"] = "Non Billable";
                    else
                        row["Bill"] = "Billable";
                    row["Name"] = billing.obvaza_name;

                    // Bill type 1 is time. The stored hours become an HH:MM text for the hour and
                    // minute boxes, and the unformatted hours go to QtyHour. For example, 1.75
                    // hours gives 105 minutes, shown as 01:45. 1.999 hours gives 119.94 minutes,
                    // which rounds to 120 and shows as 02:00. Other types put the quantity in both
                    // columns.
                    if (billing.obvaza_billtype.Value == 1)
                    {
                        int hours = 0;
                        int mins = 0;
                        double tm = billing.obvaza_noofhours.Value * 60;
                        hours = (int)Math.Round(tm, 0) / 60;
                        mins = (int)Math.Round(tm, 0) % 60;
                        row["Qty"] = hours.ToString("00") + ":" + mins.ToString("00");
                        row["QtyHour"] = billing.obvaza_noofhours.Value;
                    }
                    else
                    {
                        row["Qty"] = billing.obvaza_quantity.Value;
                        row["QtyHour"] = billing.obvaza_quantity.Value;
                    }
                    row["Description"] = billing.obvaza_description;
                    // Price and total are formatted to two decimals with the server's culture.
                    // Decimal.Parse later reads such texts back with the same culture.
                    row["Price"] = billing.obvaza_price.Value.ToString("0.00");
                    row["Total"] = billing.obvaza_totalamount.Value.ToString("0.00");
                    row["ID"] = billing.obvaza_q_projectbillingid.Value.ToString();
                    // Type holds the bill type number as text. RowDataBound and UpdateBillings
                    // compare it with "1" to pick time handling.
                    row["Type"] = billing.obvaza_billtype.Value.ToString();
                    // The task, job and expense links are optional, and a missing link leaves its
                    // cell empty. btnInvoice_Click acts on a job or expense only when its label
                    // text is non-empty.
                    if (billing.obvaza_projecttaskid != null)
                        row["TaskId"] = billing.obvaza_projecttaskid.Value.ToString();
                    if (billing.obvaza_projectjobid != null)
                        row["JobId"] = billing.obvaza_projectjobid.Value.ToString();
                    if (billing.obvaza_projectexpenseid != null)
                        row["ExpenseId"] = billing.obvaza_projectexpenseid.Value.ToString();
                    // NonBill is "true" only for non-billable records and empty otherwise. The
                    // invoice click compares its label with "true" to zero the line price and mark
                    // the description.
                    if (billing.obvaza_nonbill.Value)
                        row["NonBill"] = "true";

                    table.Rows.Add(row);
                }

                gvItems.DataSource = table;
                gvItems.DataBind();

                // With nothing to bill, both buttons are hidden, so neither click can run on an
                // empty grid.
                if (gvItems.Rows.Count == 0)
                {
                    btnInvoice.Visible = false;
                    btnPreview.Visible = false;
                }
                else
                {
                    btnInvoice.Visible = true;
                    btnPreview.Visible = true;
                }
            }
            catch (SoapException see)
            {
                // Failures here are logged only. If the query or a row fails, DataBind is not
                // reached and the grid is not rebound.
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Every grid row, ticked or not, is first written back through UpdateBillings, which also
        /// refreshes the row's lblTotal and lblQtyHour. The invoice lines further down read those
        /// labels, so this loop must come first. The ticked ids are gathered only to learn whether
        /// anything was chosen.
        /// </summary>
        protected void btnInvoice_Click(object sender, EventArgs e)
        {
            try
            {
                string idstring = string.Empty;
                for (int i = 0; i < gvItems.Rows.Count; i++)
                {
                    // FindControl looks up each template control by its id within the row. The
                    // casts rely on the template defining every one of these ids.
                    CheckBox chk = (CheckBox)gvItems.Rows[i].FindControl("cbSelect");
                    Label lblID = (Label)gvItems.Rows[i].FindControl("lblID");
                    if (chk.Checked)
                    {
                        // Each id gets a leading comma, and the first comma is trimmed after the
                        // loop. For example, ",a,b" becomes "a,b".
                        idstring += "," + lblID.Text;
                    }

                    Label lblType = (Label)gvItems.Rows[i].FindControl("lblType");
                    TextBox txtQty = (TextBox)gvItems.Rows[i].FindControl("txtQty");
                    TextBox txtDescr = (TextBox)gvItems.Rows[i].FindControl("txtDescription");
                    TextBox txtPrice = (TextBox)gvItems.Rows[i].FindControl("txtPrice");
                    renretroHrsMins qHours = (renretroHrsMins)gvItems.Rows[i].FindControl("qHours");
                    Label lblTotal = (Label)gvItems.Rows[i].FindControl("lblTotal");
                    Label qtyHour = (Label)gvItems.Rows[i].FindControl("lblQtyHour");

                    // qHours.EnteredMinutes supplies the time for type 1 rows, and txtQty supplies
                    // the quantity for the others. A parse or service failure throws out of the
                    // loop. Rows after it are not saved, and no invoice is made.
                    UpdateBillings(lblID.Text, lblType.Text, txtQty.Text, qHours.EnteredMinutes, txtDescr.Text, txtPrice.Text, lblTotal, qtyHour);

                }

                idstring = idstring.Trim(",".ToCharArray());
                // Empty means no row was ticked. The user gets an alert and nothing is created,
                // though the edits above have already been saved.
                if (idstring != "")
                {
                   
                    string customerId = "";
                    string customerType = "";
                    string pricelistId = "";
                    string billtoCompany = "";
                    string billtoContact = "";
                    string billtoStreet1 = "";
                    string billtoStreet2 = "";
                    string billtoCity = "";
                    string billtoState = "";
                    string billtoPostcode = "";
                    string billtoCountry = "";
                    string shiptoCompany = "";
                    string shiptoContact = "";
                    string shiptoStreet1 = "";
                    string shiptoStreet2 = "";
                    string shiptoCity = "";
                    string shiptoState = "";
                    string shiptoPostcode = "";
                    string shiptoCountry = "";

                    // The project's account becomes the invoice customer. A project without an
                    // account makes .Value throw on the null lookup, and the handlers below catch
                    // it.
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), ProjectId, new AllColumns());

                    customerId = project.obvaza_accountid.Value.ToString();
                    customerType = EntityName.account.ToString();
                    // An empty id means no price list was found or the lookup failed. The invoice
                    // cannot be created without one, so the click stops after an alert.
                    pricelistId = GetPriceList();
                    if (pricelistId == "")
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "price", "alert('No pricelist. Cannot create invoice.');", true);
                        return;
                    }

                    account actCust = (account)serviceWrapper.crmService.Retrieve(EntityName.account.ToString(), project.obvaza_accountid.Value, new AllColumns());

                    // Bill-to and ship-to are filled identically from the account's name, primary
                    // contact name and first address. Each missing field becomes an empty string.
                    billtoCompany = (actCust.name != null) ? actCust.name : string.Empty;
                    billtoContact = (actCust.primarycontactid != null) ? actCust.primarycontactid.name : string.Empty;
                    billtoStreet1 = (actCust.address1_line1 != null) ? actCust.address1_line1 : string.Empty;
                    billtoStreet2 = (actCust.address1_line2 != null) ? actCust.address1_line2 : string.Empty;
                    billtoCity = (actCust.address1_city != null) ? actCust.address1_city : string.Empty;
                    billtoState = (actCust.address1_stateorprovince != null) ? actCust.address1_stateorprovince : string.Empty;
                    billtoPostcode = (actCust.address1_postalcode != null) ? actCust.address1_postalcode : string.Empty;
                    billtoCountry = (actCust.address1_country != null) ? actCust.address1_country : string.Empty;

                    shiptoCompany = (actCust.name != null) ? actCust.name : string.Empty;
                    shiptoContact = (actCust.primarycontactid != null) ? actCust.primarycontactid.name : string.Empty;
                    shiptoStreet1 = (actCust.address1_line1 != null) ? actCust.address1_line1 : string.Empty;
                    shiptoStreet2 = (actCust.address1_line2 != null) ? actCust.address1_line2 : string.Empty;
                    shiptoCity = (actCust.address1_city != null) ? actCust.address1_city : string.Empty;
                    shiptoState = (actCust.address1_stateorprovince != null) ? actCust.address1_stateorprovince : string.Empty;
                    shiptoPostcode = (actCust.address1_postalcode != null) ? actCust.address1_postalcode : string.Empty;
                    shiptoCountry = (actCust.address1_country != null) ? actCust.address1_country : string.Empty;

                   
                    // Whether any obvaza_PPPcustomsettings record exists decides how the invoice
                    // gets its name. The query asks for dynamic entities, so no typed class for
                    // that entity is needed. Any failure counts as no settings.
                    bool custexist = false;
                    try
                    {
                        QueryExpression query;
                        RetrieveMultipleRequest multiRequest;
                        RetrieveMultipleResponse multiResult;

                        query = new QueryExpression();
                        query.EntityName = "obvaza_PPPcustomsettings";
                        query.ColumnSet = new AllColumns();
                        multiRequest = new RetrieveMultipleRequest();
                        multiRequest.Query = query;
                        multiRequest.ReturnDynamicEntities = true;
                        multiResult = (RetrieveMultipleResponse)serviceWrapper.crmService.Execute(multiRequest);
                        if (multiResult.BusinessEntityCollection.BusinessEntities.Length > 0)
                        {
                            custexist = true;

                        }
                    }
                    catch
                    {
                        custexist = false;
                    }
                    string invoiceId = "";
                    // With settings, the name comes from JobHelper.GetNextInvoiceNum. Without
                    // them, the invoice is created unnamed and InvoiceNumber then names it from
                    // the number the server assigned. If CreateInvoice returns an empty id in that
                    // branch, the Guid constructor throws, and the outer handler alerts and
                    // reloads.
                    if (custexist)
                    {
                        invoiceId = CreateInvoice(JobHelper.GetNextInvoiceNum(serviceWrapper), customerId, customerType, pricelistId, billtoCompany, billtoContact, billtoStreet1, billtoStreet2, billtoCity,
                        billtoState, billtoPostcode, billtoCountry, shiptoCompany, shiptoContact, shiptoStreet1, shiptoStreet2,
                        shiptoCity, shiptoState, shiptoPostcode, shiptoCountry);  // exist custom setting
                    }
                    else
                    {
                        invoiceId = CreateInvoice("", customerId, customerType, pricelistId, billtoCompany, billtoContact, billtoStreet1, billtoStreet2, billtoCity,
                                             billtoState, billtoPostcode, billtoCountry, shiptoCompany, shiptoContact, shiptoStreet1, shiptoStreet2,
                                             shiptoCity, shiptoState, shiptoPostcode, shiptoCountry);  // don't exist custom setting
                        InvoiceNumber(new Guid(invoiceId));
                    }

                    // An empty id here means creation failed and was logged. The lines are skipped
                    // and the window stays open with no message.
                    if (invoiceId != string.Empty)
                    {
                        // This second pass over the same rows turns only the ticked ones into
                        // invoice lines. Quantity comes from lblQtyHour (hours for time rows, the
                        // typed quantity otherwise) and the total from lblTotal. Both were just
                        // refreshed by UpdateBillings, so each line matches what was saved. For
                        // example, a 01:30 row at 80.00 gives quantity 1.5, price 80 and total
                        // 120.00.
                        for (int i = 0; i < gvItems.Rows.Count; i++)
                        {
                            CheckBox chk = (CheckBox)gvItems.Rows[i].FindControl("cbSelect");
                            Label lblID = (Label)gvItems.Rows[i].FindControl("lblID");
                            Label lblQtyHour = (Label)gvItems.Rows[i].FindControl("lblQtyHour");
                            Label lblJobId = (Label)gvItems.Rows[i].FindControl("lblJobId");
                            Label lblExpenseId = (Label)gvItems.Rows[i].FindControl("lblExpenseId");
                            Label lblNonBill = (Label)gvItems.Rows[i].FindControl("lblNonBill");
                            Label lblType = (Label)gvItems.Rows[i].FindControl("lblType");
                            
                            if (chk.Checked)
                            {
                                string invDescr = ((TextBox)gvItems.Rows[i].FindControl("txtDescription")).Text;
                                // These parses use the server culture, the same culture
                                // UpdateBillings used to write the labels. For time rows,
                                // lblQtyHour holds a double's text such as "1.5".
                                decimal qty = Decimal.Parse(lblQtyHour.Text);
                                decimal price = Decimal.Parse(((TextBox)gvItems.Rows[i].FindControl("txtPrice")).Text);
                                decimal total = Decimal.Parse(((Label)gvItems.Rows[i].FindControl("lblTotal")).Text);



                                // Non-billable rows still appear on the invoice, marked in the
                                // description and priced at zero. Their total is already 0 from
                                // UpdateBillings.
                                if (lblNonBill.Text == "true")
                                {
                                    invDescr = "Non Billable: " + invDescr;
                                    price = 0;
                                }

                                // The line is created before the record is flagged. If creation
                                // throws, this record stays uninvoiced, but lines already written
                                // for earlier rows remain on the invoice.
                                CreateInvoiceLine(invoiceId, invDescr, price, qty, total);

                                ColumnSet cols = new ColumnSet();
                                cols.Attributes = new string[] { "obvaza_q_projectbillingid" };

                                // The record is read back with only its id column. A record that
                                // no longer exists makes this throw and stops the click.
                                obvaza_q_projectbilling bill = (obvaza_q_projectbilling)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectbilling.ToString(), new Guid(lblID.Text), cols);

                                // A fresh entity carrying only the id and the flag is sent, so the
                                // update changes only obvaza_invoiced and leaves the other
                                // fields as they are.
                                obvaza_q_projectbilling updBill = new obvaza_q_projectbilling();
                                updBill.obvaza_q_projectbillingid = bill.obvaza_q_projectbillingid;
                                updBill.obvaza_invoiced = new CrmBoolean(true);

                                serviceWrapper.crmService.Update(updBill);


                                if (lblJobId.Text != "")
                                {
                                    // The linked job is marked completed as CloseTask marks it:
                                    // the Active state with status code Completed.
                                    SetStateOBVAZA_q_projectjobRequest req = new SetStateOBVAZA_q_projectjobRequest();
                                    req.OBVAZA_q_projectjobState = OBVAZA_q_projectjobState.Active;
                                    req.OBVAZA_q_projectjobStatus = (int)ProjectJobStatus.Completed;
                                    req.EntityId = new Guid(lblJobId.Text);

                                    serviceWrapper.crmService.Execute(req);
                                }

                                // A linked expense is handled after the job, and only for ticked
                                // rows. A row that links both a job and an expense closes both.
                                if (lblExpenseId.Text != "")
                                {
                                    SetStateOBVAZA_q_projectexpenseRequest req = new SetStateOBVAZA_q_projectexpenseRequest();
                                    req.OBVAZA_q_projectexpenseState = OBVAZA_q_projectexpenseState.Completed;
                                    req.OBVAZA_q_projectexpenseStatus = 2;
                                    req.EntityId = new Guid(lblExpenseId.Text);

                                    serviceWrapper.crmService.Execute(req);
                                }
                            }
                        }

                        // The invoice is linked to the project only after all lines are written,
                        // through the obvaza_q_project_invoice relationship.
                        AssociateEntitiesRequest assoc = new AssociateEntitiesRequest();

                        // Moniker1 is the new invoice and Moniker2 this project. If this step
                        // fails, all lines and flags are already written, so the records show as
                        // invoiced while the invoice stays unlinked.
                        assoc.Moniker1 = new Moniker(EntityName.invoice.ToString(), new Guid(invoiceId));
                        assoc.Moniker2 = new Moniker(EntityName.obvaza_q_project.ToString(), ProjectId);
                        assoc.RelationshipName = "obvaza_q_project_invoice";

                        serviceWrapper.crmService.Execute(assoc);

                        // Closing the window is the only sign of success. It is registered only
                        // after the association has gone through.
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "close", "window.close();", true);
                    }
                }
                else
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('No items selected.');", true);
            }
            // A failed save or invoice line stops the click: the user is alerted and the list is
            // reloaded, so items already invoiced drop off and are not invoiced twice.
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Cannot create invoice. An item could not be saved or invoiced.');", true);
                LoadBilling();
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Cannot create invoice. An item could not be saved or invoiced.');", true);
                LoadBilling();
            }

        }

        /// <summary>
        /// Creates the invoice header and returns the new id as text. invoiceNum may be empty, and
        /// then the header is created without a name. Any failure is logged and yields an empty
        /// string rather than an exception, so callers must test for it.
        /// </summary>
        private string CreateInvoice(string invoiceNum, string customerId, string customerType, string pricelistId, string billtoCompany, string billtoContact, string billtoStreet1,
                                     string billtoStreet2, string billtoCity, string billtoState, string billtoPostcode, string billtoCountry, string shiptoCompany, string shiptoContact,
                                     string shiptoStreet1, string shiptoStreet2, string shiptoCity, string shiptoState, string shiptoPostcode, string shiptoCountry)
        {
            try
            {
                invoice invoice = new invoice();

                invoice.name = invoiceNum;

                // The customer reference needs both the id and its entity type, and the caller
                // passes the account entity name.
                invoice.customerid = new BRIVELIX.WebServiceWrapper.CrmSdk.Customer();
                invoice.customerid.Value = new Guid(customerId);
                invoice.customerid.type = customerType;
                invoice.pricelevelid = new Lookup();
                invoice.pricelevelid.Value = new Guid(pricelistId);

                invoice.ispricelocked = new CrmBoolean();
                invoice.ispricelocked.Value = false;

                invoice.obvaza_billtocompany = billtoCompany;
                invoice.obvaza_billtocontact = billtoContact;

                invoice.billto_line1 = billtoStreet1;
                invoice.billto_line2 = billtoStreet2;
                invoice.billto_city = billtoCity;
                invoice.billto_stateorprovince = billtoState;
                invoice.billto_postalcode = billtoPostcode;
                invoice.billto_country = billtoCountry;

                invoice.obvaza_shiptocompany = shiptoCompany;
                invoice.obvaza_shiptocontact = shiptoContact;

                invoice.shipto_line1 = shiptoStreet1;
                invoice.shipto_line2 = shiptoStreet2;
                invoice.shipto_city = shiptoCity;
                invoice.shipto_stateorprovince = shiptoState;
                invoice.shipto_postalcode = shiptoPostcode;
                invoice.shipto_country = shiptoCountry;

                // Create returns the new record's Guid. Callers turn its string form back into a
                // Guid and pass it to CreateInvoiceLine.
                return serviceWrapper.crmService.Create(invoice).ToString();
            }
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
                return "";
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                return "";
            }
        }

        /// <summary>
        /// Writes one write-in line. The product is overridden, so productdescription carries the
        /// text and no product is referenced. A failure is logged and rethrown, so the caller
        /// stops before the item is marked invoiced.
        /// </summary>
        private Guid CreateInvoiceLine(string invoiceId, string description, decimal price, decimal qty, decimal amount)
        {
            try
            {
                invoicedetail invoiceDetail = new invoicedetail();

                // Price and quantity are stored as given, and the amount is not recomputed from
                // them here. The line total is therefore the one the grid showed. For a
                // non-billable row the price is 0, the quantity stays, and the amount is 0.
                invoiceDetail.priceperunit = new CrmMoney();
                invoiceDetail.priceperunit.Value = price;

                invoiceDetail.quantity = new CrmDecimal();
                invoiceDetail.quantity.Value = qty;

                // Base and extended amount both carry the same total passed in by the caller.
                invoiceDetail.baseamount = new CrmMoney();
                invoiceDetail.baseamount.Value = amount;

                invoiceDetail.extendedamount = new CrmMoney();
                invoiceDetail.extendedamount.Value = amount;

                // The line is tied to its invoice by the id returned from CreateInvoice.
                invoiceDetail.invoiceid = new Lookup();
                invoiceDetail.invoiceid.Value = new Guid(invoiceId);

                invoiceDetail.isproductoverridden = new CrmBoolean();
                invoiceDetail.isproductoverridden.Value = true;
                invoiceDetail.productdescription = description;

                return serviceWrapper.crmService.Create(invoiceDetail);
            }
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Runs for each row as it is created, including on postbacks when the grid is rebuilt from
        /// view state, which is why the currency is read from view state. Cells 8 and 9 are
        /// positions in the grid's column order. Moving a column in the markup would put the symbol
        /// on the wrong headers.
        /// </summary>
        protected void gvItems_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                e.Row.Cells[8].Text = "Price (" + currency + ")";
                e.Row.Cells[9].Text = "Total (" + currency + ")";
            }
        }

        /// <summary>
        /// Saves every row like btnInvoice_Click, then opens a preview window for the ticked rows.
        /// Nothing is invoiced or flagged here, so the same rows stay in the grid.
        /// </summary>
        protected void btnPreview_Click(object sender, EventArgs e)
        {
            try
            {
                string idstring = string.Empty;

                for (int i = 0; i < gvItems.Rows.Count; i++)
                {
                    CheckBox chk = (CheckBox)gvItems.Rows[i].FindControl("cbSelect");
                    Label lblID = (Label)gvItems.Rows[i].FindControl("lblID");
                    if (chk.Checked)
                    {
                        idstring += "," + lblID.Text;
                    }


                    Label lblType = (Label)gvItems.Rows[i].FindControl("lblType");
                    TextBox txtQty = (TextBox)gvItems.Rows[i].FindControl("txtQty");
                    TextBox txtDescr = (TextBox)gvItems.Rows[i].FindControl("txtDescription");
                    TextBox txtPrice = (TextBox)gvItems.Rows[i].FindControl("txtPrice");
                    renretroHrsMins qHours = (renretroHrsMins)gvItems.Rows[i].FindControl("qHours");
                    Label lblTotal = (Label)gvItems.Rows[i].FindControl("lblTotal");
                    Label qtyHour = (Label)gvItems.Rows[i].FindControl("lblQtyHour");

                    // A failed save throws to the handlers below, so no window opens after a
                    // partial save.
                    UpdateBillings(lblID.Text, lblType.Text, txtQty.Text, qHours.EnteredMinutes, txtDescr.Text, txtPrice.Text, lblTotal, qtyHour);
                }

                idstring = idstring.Trim(",".ToCharArray());
                if (idstring != "")
                {
                    // The URL carries the project id, the organization name and the ticked ids as
                    // a comma list, for example billingId=a,b. The organization name is
                    // URL-encoded for the query string, then JavaScript-encoded because it sits
                    // inside a quoted script literal. The script is registered on the button, so
                    // it is emitted with the partial update that holds the button.
                    ScriptManager.RegisterStartupScript(btnPreview, btnPreview.GetType(), "preview", "window.open('InvoicePreview.aspx?id=" + ProjectId +
                                                        "&orgname=" + HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(Request.QueryString["orgname"])) + "&billingId=" + idstring + "', null, " +
                                                        "'location=no,menubar=no,toolbar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes," +
                                                        "width=750,height=700,modal=yes');", true);
                }
                else
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('No items selected.');", true);
            }
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Cannot preview invoice. An item could not be saved.');", true);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Cannot preview invoice. An item could not be saved.');", true);
            }
        }


        /// <summary>
        /// Names an invoice that was created without a name, using the number the server gave it up
        /// to its second hyphen. For example, "A-B-C" becomes "A-B" and "A-B" stays "A-B". A number
        /// with no hyphen makes arrNum[1] throw, which is logged and leaves the invoice unnamed.
        /// Failures never reach the caller.
        /// </summary>
        private void InvoiceNumber(Guid invId)
        {
            try
            {
                ColumnSet cols = new ColumnSet();
                cols.Attributes = new string[] { "invoicenumber" };
                invoice inv = (invoice)serviceWrapper.crmService.Retrieve(EntityName.invoice.ToString(), invId, cols);

                // Only the id and the new name are sent, so the update changes just the name.
                invoice updInv = new invoice();
                updInv.invoiceid = inv.invoiceid;
                string invoicenumber = inv.invoicenumber;
                string[] arrNum = invoicenumber.Split("-".ToCharArray());
                if (arrNum[0] != null && arrNum[1] != null)
                {
                    string invNum = arrNum[0] + "-" + arrNum[1];
                    updInv.name = invNum;
                    serviceWrapper.crmService.Update(updInv);
                }
            }
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns a price list id as text. It returns an empty string when none exists or the
        /// query fails, and a failure is logged. Only the id column is requested, and no filter or
        /// order is set, so the list used is whichever the service returns first.
        /// </summary>
        private string GetPriceList()
        {
            try
            {
                ColumnSet cols = new ColumnSet();
                cols.Attributes = new string[] { "pricelevelid" };

                QueryExpression query = new QueryExpression();
                query.EntityName = EntityName.pricelevel.ToString();
                query.ColumnSet = cols;

                BusinessEntityCollection pricelists = serviceWrapper.crmService.RetrieveMultiple(query);

                if (pricelists.BusinessEntities.Length > 0)
                {
                    // The enumerator is advanced once to take the first element. The length test
                    // above ensures that element exists.
                    System.Collections.IEnumerator ie = pricelists.BusinessEntities.GetEnumerator();
                    ie.MoveNext();
                    pricelevel pricelist = (pricelevel)ie.Current;
                    return pricelist.pricelevelid.Value.ToString();
                }
                else
                    return "";
            }
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
                return "";
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                return "";
            }
        }

        /// <summary>
        /// Runs only when the grid is data-bound, that is, from LoadBilling. Rows whose template
        /// lacks lblType are skipped by the null check.
        /// </summary>
        protected void gvItems_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType != DataControlRowType.Header && e.Row.RowType != DataControlRowType.Footer)
            {
                Label lblType = (Label)e.Row.FindControl("lblType");

                if (lblType != null)
                {
                    // Time rows (type 1) show the hour-and-minute control and hide the plain
                    // quantity box. The HH:MM text from LoadBilling is split at the colon, so
                    // "01:45" puts 01 in the hour box and 45 in the minute box.
                    if (lblType.Text == "1")    // Time
                    {
                        ((renretroHrsMins)e.Row.FindControl("qHours")).Visible = true;
                        TextBox txtHrs = (TextBox)e.Row.FindControl("qHours").FindControl("txtHours");
                        TextBox txtMins = (TextBox)e.Row.FindControl("qHours").FindControl("txtMins");

                        Label lblQty = (Label)e.Row.FindControl("lblQty");

                        string[] timearr = lblQty.Text.Split(":".ToCharArray());
                        txtHrs.Text = timearr[0];
                        txtMins.Text = timearr[1];

                        ((TextBox)e.Row.FindControl("txtQty")).Visible = false;

                        TextBox txtPrice = (TextBox)e.Row.FindControl("txtPrice");

                        Label lblTotal = (Label)e.Row.FindControl("lblTotal");

                        // A change to hours, minutes or price calls the client function
                        // CalculateTotal. It is passed mode 1, the hour and minute box ids, an
                        // empty quantity id, the price box id and the total label id.
                        // UpdateBillings still recomputes the stored total on the next click.
                        txtHrs.Attributes.Add("onchange", "javascript:CalculateTotal('" + 1 + "','" + txtHrs.ClientID + "','" + txtMins.ClientID + "','','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                        txtMins.Attributes.Add("onchange", "javascript:CalculateTotal('" + 1 + "','" + txtHrs.ClientID + "','" + txtMins.ClientID + "','','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                        txtPrice.Attributes.Add("onchange", "javascript:CalculateTotal('" + 1 + "','" + txtHrs.ClientID + "','" + txtMins.ClientID + "','','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                        
                    }
                    else
                    {
                        ((renretroHrsMins)e.Row.FindControl("qHours")).Visible = false;

                        // Other rows show the quantity box, filled from the label text, and hide
                        // the time control.
                        Label lblQty = (Label)e.Row.FindControl("lblQty");
                        ((TextBox)e.Row.FindControl("txtQty")).Visible = true;
                        ((TextBox)e.Row.FindControl("txtQty")).Text = lblQty.Text;

                        TextBox txtQty = (TextBox)e.Row.FindControl("txtQty");
                        TextBox txtPrice = (TextBox)e.Row.FindControl("txtPrice");

                        Label lblTotal = (Label)e.Row.FindControl("lblTotal");

                        // Mode 2 passes empty hour and minute ids and the quantity box id instead.
                        txtQty.Attributes.Add("onchange", "javascript:CalculateTotal('" + 2 + "','','','" + txtQty.ClientID + "','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");
                        txtPrice.Attributes.Add("onchange", "javascript:CalculateTotal('" + 2 + "','','','" + txtQty.ClientID + "','" + txtPrice.ClientID + "','" + lblTotal.ClientID + "')");

                    }
                }
            }
        }


        /// <summary>
        /// Saves one grid row back to its billing record and refreshes the row's total and quantity
        /// labels. Price and quantity are parsed with the server culture; text that does not parse
        /// leaves the record unchanged and is logged and rethrown, so the click stops there.
        /// </summary>
        private void UpdateBillings(string Id, string type, string qty, int duration, string desc, string price, Label lblTotal, Label lblQtyHour)
        {
            try
            {

                // The record is read with all columns to learn its stored non-billable flag. The
                // write uses a fresh entity holding only the id and the changed fields, so other
                // fields keep their stored values.
                obvaza_q_projectbilling bill =  (obvaza_q_projectbilling)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectbilling.ToString(), new Guid(Id),
                                                                                     new AllColumns());
                obvaza_q_projectbilling updbill = new obvaza_q_projectbilling();
                updbill.obvaza_q_projectbillingid = bill.obvaza_q_projectbillingid;
                updbill.obvaza_price = new CrmMoney();
                // The price is parsed before any write, so bad price text leaves the record
                // untouched.
                updbill.obvaza_price.Value = Decimal.Parse(price);
                
                updbill.obvaza_description = desc;
                // A non-billable line keeps its price, but its total stays 0.
                bool nonBill = bill.obvaza_nonbill != null && bill.obvaza_nonbill.Value;

                double hours = 0.0;
                if (type == "1")    // time
                {
                    // duration is in minutes, and 90 minutes gives exactly 1.5 hours. 100 minutes
                    // gives 1.6666666666666667 hours. At a price of 90.00 the decimal product is
                    // 150.0000000000003, which is stored as 150.00.
                    hours = (double)duration / 60;
                    updbill.obvaza_noofhours = new CrmFloat(hours);

                    updbill.obvaza_totalamount = new CrmMoney();
                    // The multiplication is done in decimal and rounded to two places for storage.
                    // The label shows the same value formatted as "0.00".
                    decimal totalPrice = nonBill ? 0 : (decimal)hours * Decimal.Parse(price);
                    updbill.obvaza_totalamount.Value = Math.Round(totalPrice, 2);

                    lblTotal.Text = totalPrice.ToString("0.00");
                    // The unrounded hours, as stored, are the invoice line's quantity.
                    lblQtyHour.Text = hours.ToString();
                }
                else
                {
                    // Non-time rows store the typed quantity as a double. The total uses decimal
                    // arithmetic and is not rounded before storing. For example, price 12.50 and
                    // quantity 3 give 37.50, and a non-billable row stores 0.
                    updbill.obvaza_quantity = new CrmFloat();
                    updbill.obvaza_quantity.Value = Double.Parse(qty);

                    updbill.obvaza_totalamount = new CrmMoney();
                    decimal totalPrice = nonBill ? 0 : Decimal.Parse(price) * Decimal.Parse(qty);
                    updbill.obvaza_totalamount.Value = totalPrice;

                    // The raw text is copied so that the invoice line later parses exactly what
                    // was entered.
                    lblTotal.Text = totalPrice.ToString("0.00");
                    lblQtyHour.Text = qty;
                }
                // One update carries the price, description, hours or quantity, and total. The
                // labels are set before it runs, so if it fails they show new values while the
                // record is unchanged. The caller's handlers then stop the click.
                serviceWrapper.crmService.Update(updbill);
            }
            catch (SoapException see)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + see.Detail.InnerText + " =:= " + see.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodInfo.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                throw;
            }
        }
    }
}
