/*
 * Renders one or more CRM invoices as a single HTML page. Page_Load reads comma-separated invoice
 * ids, builds a <Data> XML document holding the currency symbol and one <Invoice> element per id
 * from GetXMLForInvoice, then runs it through an XSLT template named in the project settings and
 * writes the result to the response. GetXMLForInvoice pulls the invoice, settings, customer
 * account and detail lines through the shared serviceWrapper, and works out line amounts,
 * discount, subtotal, tax and total in the totalprice field. CData makes every text value safe to
 * embed in a CDATA section. Exceptions are logged through JobHelper.AddLogItem and are not shown
 * on the page.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Web.Security;
using System.Xml.Xsl;

using BRIVELIX.WebServiceWrapper;
using c = BRIVELIX.WebServiceWrapper.CrmSdk;

namespace OBVAZA.Project
{
    public class CreateInvoice : System.Web.UI.Page
    {

        private double taxPer=0.0;
        /// <summary>
        /// Running amount for the invoice being built. GetXMLForInvoice sets it to zero before the
        /// lines, adds line and line-discount amounts, subtracts the invoice discount, and leaves
        /// it as the pre-tax subtotal.
        /// </summary>
        private decimal totalprice=0;
        /// <summary>
        /// Every CRM call in the helpers goes through this wrapper, so Page_Load must create it
        /// before any helper runs.
        /// </summary>
        private CrmWrapper serviceWrapper = null;
        private string orgname;
        private int step;
        private string invoiceId = "";
        public string orderno = "";
        public string caseno = "";
        public string invoiceno = "";
        public string displayItems = "";
        public string billCompany = "";
        public string billContact = "";
        public string billStreet1 = "";
        public string billStreet2 = "";
        public string billCity = "";
        public string billState = "";
        public string billPostcode = "";
        public string shipCompany = "";
        public string shipContact = "";
        public string shipStreet1 = "";
        public string shipStreet2 = "";
        public string shipCity = "";
        public string shipState = "";
        public string shipPostcode = "";
        public string logoLocation = "";
        public string companyNo = "";
        public string streetAddress = "";
        public string city = "";
        public string state = "";
        public string postcode = "";
        public string phone = "";
        public string fax = "";
        public string date = "";
        public string msg1 = "";
        public string creditTerms = "";
        public string paymentDetails = "";
        public string taxLabel = "";
        public string taxAmount = "";
        public string total = "";
        /// <summary>
        /// When this holds content, Page_Load writes it inside a form after the transformed HTML
        /// and adds a frame-resizing script to the head.
        /// </summary>
        StringBuilder legacyout = new StringBuilder();

        #region Events
        #region Page Load
        /// <summary>
        /// If ids is empty or no settings record is found, nothing is written to the response. A
        /// request with neither txtValues nor id leaves ids null, so Split throws and the general
        /// catch logs it.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // step records the current step and is passed to the log when a SOAP error is caught,
                // to show how far the request got.
                step = 11;
                if (serviceWrapper == null)
                {
                    // The organisation name from the query string picks the CRM organisation for
                    // every later call.
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    orgname = Request.QueryString["orgname"];
                }
                string ids = string.Empty;
                // A posted txtValues field takes precedence over the id query string. For example,
                // a post of "idA,idB" renders two invoices in that order.
                if (Request.Form["txtValues"] == null)
                {
                    ids = Request.QueryString["id"];
                }
                else
                {
                    ids = Request.Form["txtValues"];
                }
                step = 1;
                // These settings choose the XSLT template. GetXMLForInvoice fetches its own copy
                // for each invoice's header fields.
                c.obvaza_qprojectsettings customSettings = JobHelper.GetCustomSettings(serviceWrapper);

                if (ids != "" && customSettings != null)
                {
                    step = 2;
                    // The pieces are not checked here. An empty piece, for example from a trailing
                    // comma, reaches new Guid in GetXMLForInvoice and throws, which aborts the
                    // whole page.
                    string[] invoices = ids.Split(",".ToCharArray());

                    StringBuilder XML = new StringBuilder();
                    XML.Append("<Data>");
                    // The currency symbol is optional: any failure leaves the CurrencySymbol
                    // element out and rendering carries on.
                    try
                    {
                        step = 3;
                        string cs = JobHelper.GetCurrencySymbol(serviceWrapper);
                        XML.Append("<CurrencySymbol><![CDATA[" + CData(cs) + "]]></CurrencySymbol>");
                    }
                    catch
                    {
                    }

                    XML.Append("<Invoices>");
                    step = 5;
                    // Invoices are appended in the order given. An exception from any one invoice
                    // propagates to the outer catch, so no partial page is written.
                    foreach (string invId in invoices)
                    {
                        StringBuilder invoiceXml = GetXMLForInvoice(invId);
                        if (invoiceXml != null)
                            XML.Append(invoiceXml.ToString());
                    }

                    XML.Append("</Invoices>");
                    XML.Append("</Data>");


                    step = 6;

                    XslTransform xslTrans = null;
                    {
                        string xsltFile = string.Empty;
                        // An empty template setting falls back to Invoice-CRM.xslt. A custom
                        // template name is resolved relative to the same Project folder.
                        if (customSettings.obvaza_crminvoicetemplate == null || customSettings.obvaza_crminvoicetemplate == string.Empty)
                            xsltFile = Server.MapPath("~/Invoice-CRM.xslt");
                        else
                            xsltFile = Server.MapPath("~/" + customSettings.obvaza_crminvoicetemplate);

                        step = 7;
                        xslTrans = new XslTransform();
                        // A missing or invalid template throws here. Only SoapExceptions are
                        // logged with the step value; other exceptions are logged with 0.
                        xslTrans.Load(xsltFile);
                        step = 8;

                        XmlDocument xd = new XmlDocument();
                        xd.PreserveWhitespace = true;
                        // The XML is built as a string and then parsed, so any malformed markup
                        // fails here. Text values pass through CData, so their content cannot end
                        // a section early.
                        xd.LoadXml(XML.ToString());

                        StringWriter stringWriter = new StringWriter();
                        // The transform goes to a StringWriter rather than the response, so the
                        // head element can be patched before writing.
                        xslTrans.Transform(xd, null, stringWriter);
                        Response.BufferOutput = true;

                        //convert this to old school Legacy Output display
                        if (legacyout.Length > 0)
                        {
                            step = 10;

                            //convert the result into a string 
                            string html = stringWriter.ToString();
                            // Every "</head>" gets the reSize script put in front of it. The
                            // script sets each frame element's height to its document body's
                            // scrollHeight plus one, and runs from the body onload written below.
                            // If the template has no "</head>", no script is added.
                            html = html.Replace("</head>", "<SCRIPT LANGUAGE=\"javascript\"> function reSize() { for (var i = 0; i < window.frames.length ; i++) { var oBody = document.frames[i].document.body; var oFrame = document.frames[i]; document.getElementById(oFrame.name).style.height = oBody.scrollHeight + 1; /*(oBody.offsetHeight - oBody.clientHeight) + 1;*/ } } </SCRIPT></head>");
                            //Mark the HTML output for MSIE 7 emulation
                            step = 11;
                            // Only the exact text "<head>" matches. A head tag with attributes
                            // gets no compatibility meta tag.
                            html = html.Replace("<head>", "<head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=EmulateIE7\" />");
                            Response.Write(html);

                            //now write out the legacy content
                            Response.Write("<body onload=\"reSize()\">");
                            Response.Write("<form id=\"Form1\" method=\"post\">");
                            Response.Write(legacyout.ToString());
                            Response.Write("</form>");
                            Response.Write("</body>");
                        }
                        else
                        {
                            //Mark the HTML output for MSIE 7 emulation
                            Response.Write(stringWriter.ToString().Replace("<head>", "<head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=EmulateIE7\" />"));
                        }
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Detail.InnerText carries the fault detail that the CRM service returned, and
                // step shows how far the request got.
                JobHelper.AddLogItem("CreateInvoice:Page_Load= " + ex.Detail.InnerText + " =:= " + ex.ToString(), step, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                // Non-SOAP errors are logged with 0 in place of the step, so the log gives no
                // progress for them.
                JobHelper.AddLogItem("CreateInvoice:Page_Load:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// InitializeComponent is empty, so this only hands on to the base page initialisation.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{   

		}
        #endregion
        #endregion

        #region Helper Methods
        /// <summary>
        /// Builds one &lt;Invoice&gt; element. A non-Guid id or a failed retrieve throws to the
        /// caller, because nothing here catches. The method resets and changes the shared
        /// totalprice, so calls must not overlap.
        /// </summary>
        public StringBuilder GetXMLForInvoice(string invoiceId)
        {
            StringBuilder xml = new StringBuilder();

            c.invoice invoice = (c.invoice)this.serviceWrapper.crmService.Retrieve(c.EntityName.invoice.ToString(), new Guid(invoiceId), new c.AllColumns());
            // The settings are read again for each invoice and used without a null check.
            // Page_Load has already checked its own copy.
            c.obvaza_qprojectsettings cs = JobHelper.GetCustomSettings(serviceWrapper);

            xml.Append("<Invoice>");
            xml.Append("<Logo><![CDATA[" + CData(cs.obvaza_logolocation) + "]]></Logo>");
            // The title is fixed text and does not come from settings.
            xml.Append("<Title><![CDATA[TAX INVOICE]]></Title>");
            xml.Append("<InvoiceNumber><![CDATA[" + CData(invoice.name) + "]]></InvoiceNumber>");
            xml.Append("<Message><![CDATA[" + CData(cs.obvaza_message1) + "]]></Message>");
            xml.Append("<PaymentDetails><![CDATA[" + CData(cs.obvaza_paymentdetails) + "]]></PaymentDetails>");
            xml.Append("<InvoiceDate><![CDATA[" + CData(invoice.createdon.date) + "]]></InvoiceDate>");

            xml.Append("<FromCompany><![CDATA[" + CData(cs.obvaza_businessname) + "]]></FromCompany>");
            xml.Append("<FromCompanyNo><![CDATA[" + CData(cs.obvaza_companyno) + "]]></FromCompanyNo>");
            xml.Append("<FromCompanyNoText><![CDATA[" + CData(cs.obvaza_companynolabel) + "]]></FromCompanyNoText>");
            xml.Append("<FromAddressLine><![CDATA[" + CData(cs.obvaza_streetaddress) + "]]></FromAddressLine>");
            xml.Append("<FromSuburb><![CDATA[" + CData(cs.obvaza_city) + "]]></FromSuburb>");
            xml.Append("<FromState><![CDATA[" + CData(cs.obvaza_state) + "]]></FromState>");
            xml.Append("<FromPostCode><![CDATA[" + CData(cs.obvaza_postcode) + "]]></FromPostCode>");
            xml.Append("<FromCountry><![CDATA[" + CData(cs.obvaza_country) + "]]></FromCountry>");
            xml.Append("<InvoiceTaxText><![CDATA[" + CData(cs.obvaza_taxlabel) + "]]></InvoiceTaxText>");

            // Payment terms only come from an account customer. The option-set value is preferred,
            // and the free-text obvaza_paymentterms is the fallback. Without either, the PaymentTerms
            // element is left out.
            if(invoice.customerid.type == c.EntityName.account.ToString())
            {
                // GetAccountDetails returns an empty account on failure. Both terms fields are
                // then null, so no PaymentTerms element is written.
                c.account account = GetAccountDetails(invoice.customerid.Value.ToString());

                if (account.paymenttermscode != null)
                    xml.Append("<PaymentTerms><![CDATA[" + CData(account.paymenttermscode.name) + "]]></PaymentTerms>");
                else
                {
                    if(account.obvaza_paymentterms != null && account.obvaza_paymentterms.Length > 0)
                        xml.Append("<PaymentTerms><![CDATA[" + CData(account.obvaza_paymentterms) + "]]></PaymentTerms>");
                }
            }
           
            // The bill-to company and contact (as Billings stores them) and address lines 1 to 3
            // are left out when null. The other bill-to fields are always written, as empty text
            // when missing.
            if (invoice.obvaza_billtocompany != null)
                xml.Append("<BillToCompany><![CDATA[" + CData(invoice.obvaza_billtocompany) + "]]></BillToCompany>");

            if (invoice.obvaza_billtocontact != null)
                xml.Append("<BillToContact><![CDATA[" + CData(invoice.obvaza_billtocontact) + "]]></BillToContact>");

            if (invoice.billto_line1 != null)
                xml.Append("<BillToLine1><![CDATA[" + CData(invoice.billto_line1) + "]]></BillToLine1>");

            if (invoice.billto_line2 != null)
                xml.Append("<BillToLine2><![CDATA[" + CData(invoice.billto_line2) + "]]></BillToLine2>");

            if (invoice.billto_line3 != null)
                xml.Append("<BillToLine3><![CDATA[" + CData(invoice.billto_line3) + "]]></BillToLine3>");

            // These are written even when null, because CData turns null into an empty string.
            xml.Append("<BillToCity><![CDATA[" + CData(invoice.billto_city) + "]]></BillToCity>");
            xml.Append("<BillToState><![CDATA[" + CData(invoice.billto_stateorprovince) + "]]></BillToState>");
            xml.Append("<BillToPostcode><![CDATA[" + CData(invoice.billto_postalcode) + "]]></BillToPostcode>");
            xml.Append("<BillToCountry><![CDATA[" + CData(invoice.billto_country) + "]]></BillToCountry>");
            xml.Append("<BillToPhone><![CDATA[" + CData(invoice.billto_telephone) + "]]></BillToPhone>");
            xml.Append("<BillToFax><![CDATA[" + CData(invoice.billto_fax) + "]]></BillToFax>");

            // Fetches the invoicedetail records whose invoiceid matches this invoice.
            c.BusinessEntityCollection bec = GetInvoiceProducts(invoiceId);

            xml.Append("<Lines>");

            // Reset so that amounts from a previous invoice in the same request do not carry over.
            totalprice = 0;
            if (bec.BusinessEntities.Length > 0)
            {
                foreach (c.BusinessEntity be in bec.BusinessEntities)
                {
                    c.invoicedetail invDetail = (c.invoicedetail)be;
                    xml.Append("<Line>");
                    // A catalogue product shows its product name. A write-in line shows its own
                    // description.
                    if (invDetail.productid != null)
                        xml.Append("<description><![CDATA[" + CData(invDetail.productid.name) + "]]></description>");
                    else
                        xml.Append("<description><![CDATA[" + CData(invDetail.productdescription) + "]]></description>");
                    // Quantity uses plain decimal ToString, while price and line total are fixed
                    // to two decimal places.
                    xml.Append("<quantity><![CDATA[" + invDetail.quantity.Value + "]]></quantity>");
                    xml.Append("<PricePerUnit><![CDATA[" + invDetail.priceperunit.Value.ToString("0.00") + "]]></PricePerUnit>");
                    xml.Append("<Total><![CDATA[" + invDetail.baseamount.Value.ToString("0.00") + "]]></Total>");
                    xml.Append("</Line>");

                    // The stored baseamount is always added first. The credit branches below add
                    // the negated discount on top. For example, a credit line with baseamount 0
                    // and a discount of 50 contributes -50 in all.
                    totalprice += invDetail.baseamount.Value;

                        // First credit form: quantity 0, unit price 1, a positive manual discount
                        // and a description of exactly "CREDIT". The line just written is replaced
                        // by quantity 1 at minus the discount, so a discount of 50 shows -50.00 as
                        // price and total.
                        if (invDetail.quantity.Value == 0 & invDetail.priceperunit.Value == 1 && invDetail.manualdiscountamount != null && invDetail.manualdiscountamount.Value > 0 && invDetail.productdescription == "CREDIT")
                        {
                            //we need to change the "credit" line
                            // remove the loast line
                            int lastIndex = xml.ToString().LastIndexOf("<Line>");
                            int length = xml.ToString().Length - lastIndex;
                            // The last "<Line>" is the one appended in this pass, so removing from
                            // there to the end drops only the current line.
                            xml.Remove(lastIndex, length);

                            xml.Append("<Line>");
                            xml.Append("<description><![CDATA[" + CData(invDetail.productdescription) + "]]></description>");
                            xml.Append("<quantity><![CDATA[" + 1 + "]]></quantity>");
                            xml.Append("<PricePerUnit><![CDATA[" + (invDetail.manualdiscountamount.Value * -1).ToString("0.00") + "]]></PricePerUnit>");
                            xml.Append("<Total><![CDATA[" + (invDetail.manualdiscountamount.Value * -1).ToString("0.00") + "]]></Total>");
                            xml.Append("</Line>");

                            totalprice += invDetail.manualdiscountamount.Value * -1;
                        }
                        else if (invDetail.quantity.Value == 0 && invDetail.manualdiscountamount != null && invDetail.manualdiscountamount.Value > 0 && invDetail.productdescription.Contains("MAINTENANCECREDIT"))
                        {
                            //we need to change the "credit" line
                            // remove the loast line
                            int lastIndex = xml.ToString().LastIndexOf("<Line>");
                            int length = xml.ToString().Length - lastIndex;
                            xml.Remove(lastIndex, length);

                            xml.Append("<Line>");
                            xml.Append("<description><![CDATA[" + CData(invDetail.productdescription.Replace("MAINTENANCECREDIT", "CREDIT")) + "]]></description>");
                            xml.Append("<quantity><![CDATA[" + 1 + "]]></quantity>");
                            xml.Append("<PricePerUnit><![CDATA[" + (invDetail.manualdiscountamount.Value * -1).ToString("0.00") + "]]></PricePerUnit>");
                            xml.Append("<Total><![CDATA[" + (invDetail.manualdiscountamount.Value * -1).ToString("0.00") + "]]></Total>");
                            xml.Append("</Line>");

                            totalprice += invDetail.manualdiscountamount.Value * -1;
                        }
                        else
                        {
                            // Any other priced line with a nonzero manual discount keeps its line
                            // and gets a separate negated discount line after it. A discount of 20
                            // adds a -20.00 line and lowers totalprice by 20. A negative discount
                            // gives a positive line.
                            if (invDetail.priceperunit.Value != 0 && invDetail.manualdiscountamount != null && invDetail.manualdiscountamount.Value != 0)
                            {
                                xml.Append("<Line>");
                                xml.Append("<description><![CDATA[DISCOUNT - see item above]]></description>");
                                xml.Append("<quantity><![CDATA[" + 1 + "]]></quantity>");
                                xml.Append("<PricePerUnit><![CDATA[" + (invDetail.manualdiscountamount.Value * -1).ToString("0.00") + "]]></PricePerUnit>");
                                xml.Append("<Total><![CDATA[" + (invDetail.manualdiscountamount.Value * -1).ToString("0.00") + "]]></Total>");
                                xml.Append("</Line>");

                                totalprice += invDetail.manualdiscountamount.Value * -1;
                            }
                        }
                }
            }

            xml.Append("</Lines>");

            // A fixed discount amount takes precedence over a percentage and is written
            // unformatted.
            if (invoice.discountamount != null)
            {
                xml.Append("<InvoiceDiscount>" + invoice.discountamount.Value + "</InvoiceDiscount>");
                totalprice -= invoice.discountamount.Value;
            }
            else if (invoice.discountpercentage != null)
            {
                // The percentage applies to the total after line discounts. For example, 200 at
                // 10% gives 20, leaving 180. Math.Round rounds to even, so 2.345 becomes 2.34.
                decimal discountAmount = totalprice * (invoice.discountpercentage.Value / 100);
                discountAmount = Math.Round(discountAmount, 2);
                xml.Append("<InvoiceDiscount>" + discountAmount + "</InvoiceDiscount>");
                totalprice -= discountAmount;
            }
            else
                xml.Append("<InvoiceDiscount>" + "0.00" + "</InvoiceDiscount>");

            // The subtotal is after the invoice discount and before tax. Values are written with
            // decimal ToString, not "0.00", so the XSLT receives unformatted numbers.
            xml.Append("<InvoiceSubTotal>" + totalprice + "</InvoiceSubTotal>");

            decimal invoiceTax = 0;
            // Both branches take a tax rate as a percentage of the discounted subtotal, rounded to
            // 2 places. For example, 180 at 10% gives 18, and the invoice total is 198. With the
            // customer's rate switched on, the customer's own obvaza_taxvalue, where it has one,
            // replaces the settings rate.
            if (cs.obvaza_usecustomertaxvalue != null && cs.obvaza_usecustomertaxvalue.Value)
            {
                decimal cTax = 0;
                if (cs.obvaza_taxvalue != null)
                    cTax = (decimal)cs.obvaza_taxvalue.Value;
                // The settings rate, or 0 when none is set, is passed as the value to use if the
                // customer record supplies none.
                cTax = ProjectHelper.CustomerTaxValue(serviceWrapper, invoice.customerid.type, invoice.customerid.Value, cTax);

                // Like the other branch, this rounds half to even to two places.
                invoiceTax = Math.Round(totalprice * (cTax / 100), 2);
            }
            else
            {
                if (cs.obvaza_taxvalue != null)
                    invoiceTax = Math.Round(totalprice * ((decimal)cs.obvaza_taxvalue.Value / 100), 2);
            }

            xml.Append("<InvoiceTax>" + invoiceTax + "</InvoiceTax>");
            // The total is the subtotal plus the rounded tax, written with plain decimal ToString.
            xml.Append("<InvoiceTotal>" + (totalprice + invoiceTax) + "</InvoiceTotal>");
            xml.Append("</Invoice>");

            return xml;
        }

        /// <summary>
        /// Queries invoicedetail with a single equality condition on invoiceid and all columns. Any
        /// failure returns a new collection instead of throwing.
        /// </summary>
        private c.BusinessEntityCollection GetInvoiceProducts(string invoiceId)
        {
            try
            {
                c.ConditionExpression _condition = new c.ConditionExpression();
                _condition.AttributeName = "invoiceid";
                _condition.Operator = c.ConditionOperator.Equal;
                _condition.Values = new string[] { invoiceId };


                c.FilterExpression _filter = new c.FilterExpression();
                _filter.FilterOperator = c.LogicalOperator.And;
                _filter.Conditions = new c.ConditionExpression[] { _condition };

                c.QueryExpression _query = new c.QueryExpression();
                _query.EntityName = c.EntityName.invoicedetail.ToString();
                _query.ColumnSet = new c.AllColumns();
                _query.Criteria = _filter;

                c.BusinessEntityCollection allInvoiceProducts = serviceWrapper.crmService.RetrieveMultiple(_query);

                return allInvoiceProducts;
            }
            catch
            {
                return new c.BusinessEntityCollection();
            }

        }

        /// <summary>
        /// Fetches every obvaza_qprojectsettings record with all columns, or a new collection if
        /// the query fails.
        /// </summary>
        private c.BusinessEntityCollection GetCustomSettings()
        {
            try
            {
                c.QueryExpression qexp = new c.QueryExpression();
                qexp.EntityName = c.EntityName.obvaza_qprojectsettings.ToString();
                qexp.ColumnSet = new c.AllColumns();

                return serviceWrapper.crmService.RetrieveMultiple(qexp);
            }
            catch
            {
                return new c.BusinessEntityCollection();
            }
        }

        /// <summary>
        /// Returns a new, empty invoice when the id is not a Guid or the retrieve fails, so callers
        /// see null fields instead of an exception.
        /// </summary>
        private c.invoice GetInvoiceDetails(string invoiceId)
        {
            try
            {
                Guid id = new Guid(invoiceId);
                c.invoice invoice = (c.invoice)this.serviceWrapper.crmService.Retrieve(c.EntityName.invoice.ToString(), id, new c.AllColumns());
                return invoice;
            }
            catch
            {
                return new c.invoice();
            }
        }

        /// <summary>
        /// Like GetInvoiceDetails, this turns a bad id or failed retrieve into an empty account
        /// whose fields are all null.
        /// </summary>
        private c.account GetAccountDetails(string accountId)
        {
            try
            {
                Guid id = new Guid(accountId);
                c.account account = (c.account)this.serviceWrapper.crmService.Retrieve(c.EntityName.account.ToString(), id, new c.AllColumns());
                return account;
            }
            catch
            {
                return new c.account();
            }
        }

        /// <summary>
        /// Null becomes an empty string, and other values use ToString under the current culture.
        /// Each "]]&gt;" is split across two CDATA sections, so "a]]&gt;b" becomes
        /// "a]]]]&gt;&lt;![CDATA[&gt;b" and still reads back as "a]]&gt;b".
        /// </summary>
        private static string CData(object value)
        {
            string s = value == null ? string.Empty : value.ToString();
            return s.Replace("]]>", "]]]]><![CDATA[>");
        }
        #endregion
    }
}
