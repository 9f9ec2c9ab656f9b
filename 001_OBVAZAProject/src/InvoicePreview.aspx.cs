/*
 * Builds an HTML invoice preview for one project. It reads the org name, the project id and a
 * comma-separated list of billing record ids from the query string, then loads the project, its
 * customer account and each billing record through the CRM service. It writes them as an XML
 * document and runs that through an XSLT template into the response. Page_Load drives the whole
 * path; GetAccountDetails fetches the account and CData escapes each text value placed inside a
 * CDATA section. Any exception is logged together with the `step` value, which shows the last
 * stage reached.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BRIVELIX.WebServiceWrapper.CrmSdk;
using BRIVELIX.WebServiceWrapper;
using System.Xml;
using System.IO;
using System.Text;
using System.Xml.Xsl;
using System.Web.Services.Protocols;
using System.Diagnostics;
using System.Xml.XPath;
using System.Reflection;


namespace OBVAZA.Project
{
    public partial class InvoicePreview : System.Web.UI.Page
    {


        string invoiceId = "";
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

        // VAT
        public string taxLabel = "";
        public string taxAmount = "";

        public string total = "";

        double taxPer = 0.00;
        decimal totalprice = 0;
        


       
       
       
        /// <summary>
        /// When this holds text, the transformed HTML is followed by a body and form that wrap that
        /// text, and a frame-resizing script is added to the head.
        /// </summary>
        StringBuilder legacyout = new StringBuilder();



        /// <summary>
        /// ASP.NET creates a new page object for each request, so this starts null and is set in
        /// Page_Load from the orgname query value.
        /// </summary>
        private CrmWrapper serviceWrapper = null;
        private string projectId;
        private string billingId;
        private string orgname;

        /// <summary>
        /// Progress marker passed to the log by the catch blocks: 1 settings, 2 id parsing, 3
        /// currency, 5 record retrieval and XML building, 6–8 template loading and parsing, 10–11
        /// head edits.
        /// </summary>
        int step;
        protected void Page_Load(object sender, EventArgs e)
        {
            
            try
            {


                step = 11;



                if (serviceWrapper == null)
                {
                    // A missing billingId makes the Split below throw on null, and a missing id
                    // makes `new Guid` throw at step 5; both are caught and logged, and nothing is
                    // written.
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);
                    projectId = Request.QueryString["id"];
                    billingId = Request.QueryString["billingId"];
                    orgname = Request.QueryString["orgname"];
                }


                step = 1;
                // Retrieve Custom Settings
                obvaza_qprojectsettings renretro_settings = JobHelper.GetCustomSettings(serviceWrapper);
                // An empty id or missing settings leaves the response without any invoice output.
                if (projectId != "" && renretro_settings != null)
                {
                    step = 2;
                    // "a,b" yields two ids, each becoming one Line in that order. An empty entry,
                    // for example from a trailing comma, makes `new Guid` fail inside the loop,
                    // and the whole preview is logged as a step 5 error.
                    string[] billingIds = billingId.Split(",".ToCharArray());
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<Data>");

                    string currencySymbol;

                    // A failure here only drops the CurrencySymbol element; the invoice still
                    // renders.
                    try
                    {
                        step = 3;
                        currencySymbol = JobHelper.GetCurrencySymbol(serviceWrapper);
                        sb.Append("<CurrencySymbol><![CDATA[" + CData(currencySymbol) + "]]></CurrencySymbol>");
                    }

                    catch
                    {
                    }
                    sb.Append("<Invoices>");
                    step = 5;
                    obvaza_q_project project = (obvaza_q_project)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_project.ToString(), new Guid(projectId), new AllColumns());

                    sb.Append("<Invoice>");
                    sb.Append("<Title><![CDATA[TAX INVOICE]]></Title>");
                    // The invoice number is a fixed text, not one taken from a record.
                    sb.Append("<InvoiceNumber><![CDATA[INV-???]]></InvoiceNumber>");


                    // If anything in this block throws, the elements after that point are left
                    // out, but the XML is still completed.
                    try
                    {
                        sb.Append("<Logo><![CDATA[" + CData(renretro_settings.obvaza_logolocation) + "]]></Logo>");
                        sb.Append("<Message><![CDATA[" + CData(renretro_settings.obvaza_message1) + "]]></Message>");
                        sb.Append("<PaymentDetails><![CDATA[" + CData(renretro_settings.obvaza_paymentdetails) + "]]></PaymentDetails>");
                        sb.Append("<FromCompany><![CDATA[" + CData(renretro_settings.obvaza_businessname) + "]]></FromCompany>");
                        sb.Append("<FromCompanyNo><![CDATA[" + CData(renretro_settings.obvaza_companyno) + "]]></FromCompanyNo>");
                        sb.Append("<FromCompanyNoText><![CDATA[" + CData(renretro_settings.obvaza_companynolabel) + "]]></FromCompanyNoText>");
                        sb.Append("<FromAddressLine><![CDATA[" + CData(renretro_settings.obvaza_streetaddress) + "]]></FromAddressLine>");
                        sb.Append("<FromSuburb><![CDATA[" + CData(renretro_settings.obvaza_city) + "]]></FromSuburb>");
                        sb.Append("<FromState><![CDATA[" + CData(renretro_settings.obvaza_state) + "]]></FromState>");
                        sb.Append("<FromPostCode><![CDATA[" + CData(renretro_settings.obvaza_postcode) + "]]></FromPostCode>");
                        sb.Append("<FromCountry><![CDATA[" + CData(renretro_settings.obvaza_country) + "]]></FromCountry>");

                        sb.Append("<InvoiceTaxText><![CDATA[" + CData(renretro_settings.obvaza_taxlabel) + "]]></InvoiceTaxText>");
                    }
                    catch
                    {

                    }



                    // If the retrieve fails, GetAccountDetails returns an empty account, so the
                    // fields below are null and CData writes them as empty text.
                    account CustomerAccount = GetAccountDetails(project.obvaza_accountid.Value.ToString());
                    // The payment-terms option name wins. Otherwise the free-text terms are used
                    // when they are non-empty, and if neither is present no PaymentTerms element
                    // is written.
                    if (CustomerAccount.paymenttermscode != null)
                        sb.Append("<PaymentTerms><![CDATA[" + CData(CustomerAccount.paymenttermscode.name) + "]]></PaymentTerms>");
                    else
                        if (CustomerAccount.obvaza_paymentterms != null && CustomerAccount.obvaza_paymentterms.Length > 0)
                            sb.Append("<PaymentTerms><![CDATA[" + CData(CustomerAccount.obvaza_paymentterms) + "]]></PaymentTerms>");

                    if (CustomerAccount.name != null)
                        sb.Append("<BillToCompany><![CDATA[" + CData(CustomerAccount.name) + "]]></BillToCompany>");
                    if (CustomerAccount.primarycontactid != null)
                        sb.Append("<BillToContact><![CDATA[" + CData(CustomerAccount.primarycontactid.name) + "]]></BillToContact>");
                    if (CustomerAccount.address1_line1 != null)
                        sb.Append("<BillToLine1><![CDATA[" + CData(CustomerAccount.address1_line1) + "]]></BillToLine1>");
                    if (CustomerAccount.address1_line2 != null)
                        sb.Append("<BillToLine2><![CDATA[" + CData(CustomerAccount.address1_line2) + "]]></BillToLine2>");
                    if (CustomerAccount.address1_line3 != null)
                        sb.Append("<BillToLine3><![CDATA[" + CData(CustomerAccount.address1_line3) + "]]></BillToLine3>");
                    // Unlike the optional lines above, city through fax are always written, as
                    // empty elements when null.
                    sb.Append("<BillToCity><![CDATA[" + CData(CustomerAccount.address1_city) + "]]></BillToCity>");
                    sb.Append("<BillToState><![CDATA[" + CData(CustomerAccount.address1_stateorprovince) + "]]></BillToState>");
                    sb.Append("<BillToPostcode><![CDATA[" + CData(CustomerAccount.address1_postalcode) + "]]></BillToPostcode>");
                    sb.Append("<BillToCountry><![CDATA[" + CData(CustomerAccount.address1_country) + "]]></BillToCountry>");
                    sb.Append("<BillToPhone><![CDATA[" + CData(CustomerAccount.address1_telephone1) + "]]></BillToPhone>");
                    sb.Append("<BillToFax><![CDATA[" + CData(CustomerAccount.address1_fax) + "]]></BillToFax>");

                    sb.Append("<Lines>");
                    // The subtotal is the sum of each line's obvaza_totalamount, in the order of
                    // billingIds.
                    totalprice = 0;
                    for (int j = 0; j < billingIds.Length; j++)
                    {

                        string currentId = billingIds[j];
                        obvaza_q_projectbilling projectBilling = (obvaza_q_projectbilling)serviceWrapper.crmService.Retrieve(EntityName.obvaza_q_projectbilling.ToString(), new Guid(currentId), new AllColumns());
                        sb.Append("<Line>");


                        // Non-billable lines are only prefixed in their description; their amount
                        // still adds to the subtotal below.
                        if (projectBilling.obvaza_nonbill.Value)
                        {
                            sb.Append("<description><![CDATA[Non billable: " + CData(projectBilling.obvaza_description) + "]]></description>");
                        }
                        else
                        {
                            sb.Append("<description><![CDATA[" + CData(projectBilling.obvaza_description) + "]]></description>");
                        }
                        // Bill type 1 shows obvaza_noofhours as hh:mm, with minutes rounded to
                        // whole numbers. For example, 1.75 hours becomes 105 minutes and "01:45",
                        // while 0.999 hours becomes 59.94, rounds to 60 and shows "01:00". The
                        // "00" format pads but does not cap, so 125 hours shows "125:00".
                        if (projectBilling.obvaza_billtype.Value == 1)
                        {
                            int hours = 0;
                            int mins = 0;
                            double minutes = projectBilling.obvaza_noofhours.Value * 60;
                            hours = (int)(Math.Round(minutes, 0)) / 60;
                            mins = (int)(Math.Round(minutes, 0)) % 60;
                            string strtime = hours.ToString("00") + ":" + mins.ToString("00");
                            sb.Append("<quantity><![CDATA[" + strtime + "]]></quantity>");
                        }
                        else
                        {
                            sb.Append("<quantity><![CDATA[" + projectBilling.obvaza_quantity.Value + "]]></quantity>");
                        }
                        // Both amounts are formatted to two decimals with the current culture's
                        // decimal separator.
                        sb.Append("<PricePerUnit><![CDATA[" + (projectBilling.obvaza_price.Value).ToString("0.00") + "]]></PricePerUnit>");


                        sb.Append("<Total><![CDATA[" + (projectBilling.obvaza_totalamount.Value).ToString("0.00") + "]]></Total>");

                        sb.Append("</Line>");
                        totalprice = totalprice + projectBilling.obvaza_totalamount.Value;
                        
                    }
                    sb.Append("</Lines>");
                    // The subtotal is written with the decimal's own scale and no fixed format,
                    // unlike the per-line values.
                    sb.Append("<InvoiceSubTotal>" + totalprice + "</InvoiceSubTotal>");

                    decimal totaltaxvalue = 0;

                    // When customer tax is enabled, the settings rate (0 if unset) is the fallback
                    // for the account's rate. Otherwise only the settings rate applies, and with
                    // no rate the tax is 0.
                    if (renretro_settings.obvaza_usecustomertaxvalue != null && renretro_settings.obvaza_usecustomertaxvalue.Value == true)
                    {
                        decimal taxpercentage = 0;
                        if (renretro_settings.obvaza_taxvalue != null)
                            taxpercentage = (decimal)renretro_settings.obvaza_taxvalue.Value;
                        // The account's own tax value, where it has one, replaces the settings rate.
                        taxpercentage = ProjectHelper.CustomerTaxValue(serviceWrapper, EntityName.account.ToString(), project.obvaza_accountid.Value, taxpercentage);
                        // Math.Round on a decimal rounds exact midpoints to even. For example,
                        // 99.99 at 12.5% gives 12.49875, which becomes 12.50, but 1.25 at 10%
                        // gives 0.125, which becomes 0.12.
                        totaltaxvalue = Math.Round(totalprice * (taxpercentage / 100), 2);

                    }
                    else

                        if (renretro_settings.obvaza_taxvalue != null)
                            totaltaxvalue = Math.Round(totalprice * ((decimal)renretro_settings.obvaza_taxvalue.Value / 100), 2);



                    sb.Append("<InvoiceTax>" + totaltaxvalue + "</InvoiceTax>");
                    // The total adds the already-rounded tax, so for a 250.00 subtotal at 10% it
                    // is 250.00 + 25.00 = 275.00.
                    sb.Append("<InvoiceTotal>" + (totalprice + totaltaxvalue) + "</InvoiceTotal>");

                    sb.Append("</Invoice>");
                    sb.Append("</Invoices>");
                    sb.Append("</Data>");

                    step = 6;
                    XslTransform myXslTransform = null;
                    string strPath = string.Empty;
                    // With no template set, Invoice-CRM.xslt in the application root is used;
                    // otherwise the setting is taken as a path relative to that root.
                    if (renretro_settings.obvaza_crminvoicetemplate == null || renretro_settings.obvaza_crminvoicetemplate == string.Empty)
                    {
                        strPath = Server.MapPath("~/Invoice-CRM.xslt");
                    }
                    else
                    {
                        strPath = Server.MapPath("~/" + renretro_settings.obvaza_crminvoicetemplate);
                    }
                    step = 7;
                    myXslTransform = new XslTransform();
                    myXslTransform.Load(strPath);
                    step = 8;
                    XmlDocument myXmlDocument = new XmlDocument();
                    myXmlDocument.PreserveWhitespace = true;

                    // Parsing depends on CData having split every "]]>" in text values; the
                    // numeric values are appended unescaped.
                    myXmlDocument.LoadXml(sb.ToString());


                    StringWriter sw = new StringWriter();
                    // The transform runs with no arguments and writes into an in-memory string, so
                    // nothing reaches the response if it throws.
                    myXslTransform.Transform(myXmlDocument, null, sw);


                    Response.BufferOutput = true;
                    if (legacyout.Length > 0)
                    {
                        step = 10;
                        string html = sw.ToString();
                        //Adding Scripting to the Head tag to facilitate resizing of the frames
                        html = html.Replace("</head>", "<SCRIPT LANGUAGE=\"javascript\"> function reSize() { for (var i = 0; i < window.frames.length ; i++) { var oBody = document.frames[i].document.body; var oFrame = document.frames[i]; document.getElementById(oFrame.name).style.height = oBody.scrollHeight + 1; /*(oBody.offsetHeight - oBody.clientHeight) + 1;*/ } } </SCRIPT></head>");
                        step = 11;
                        // The IE7 emulation meta tag is inserted only where the output contains
                        // the exact lowercase text "<head>"; a head tag with attributes is not
                        // matched.
                        html = html.Replace("<head>", "<head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=EmulateIE7\" />");
                        Response.Write(html);
                        Response.Write("<body onload=\"reSize()\">");
                        Response.Write("<form id=\"Form1\" method=\"post\">");
                        Response.Write(legacyout.ToString());
                        Response.Write("</form>");
                        Response.Write("</body>");
                    }
                    else
                    {
                        Response.Write(sw.ToString().Replace("<head>", "<head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=EmulateIE7\" />"));
                    }
                }
            }
            catch (SoapException ex)
            {
                // For SOAP faults, the detail node's text is logged in preference to the message
                // when present; the response gets no output from this method.
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + (ex.Detail == null ? ex.Message : ex.Detail.InnerText) + " =:= " + ex.ToString(), step, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + MethodBase.GetCurrentMethod().Name + ex.ToString(), step, EventLogEntryType.Error);
            }
        }


        /// <summary>
        /// Any failure, including a malformed id, yields an empty account instead of an exception,
        /// so the caller always gets an object whose fields may all be null.
        /// </summary>
        private account GetAccountDetails(string accountId)
        {

            try
            {
                return (account)serviceWrapper.crmService.Retrieve(EntityName.account.ToString(), new Guid(accountId), new AllColumns());
            }
            catch
            {
                return new account();
            }
        }

        /// <summary>
        /// Splits each "]]&gt;" across two adjacent CDATA sections so a value cannot close its
        /// section early. For example, "a]]&gt;b" becomes "a]]]]&gt;&lt;![CDATA[&gt;b", which
        /// parses back to "a]]&gt;b". A null value becomes an empty string.
        /// </summary>
        private static string CData(string value)
        {
            if (value == null)
                return string.Empty;
            return value.Replace("]]>", "]]]]><![CDATA[>");
        }
    }
}
