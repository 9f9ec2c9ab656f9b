/*
 * Reads the organisation name and the invoice id from the query string and exposes them as public
 * fields for the page to use.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;

namespace OBVAZA.Project
{
    public partial class InvoiceFrame : System.Web.UI.Page
    {
        private CrmWrapper serviceWrapper = null;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null)
                {
                    serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]);

                }
            }
            catch
            {

            }
            orgname = Request.QueryString["orgname"];
            // Get returns null when the key is absent, which replaces the empty default.
            invoiceId = Request.QueryString.Get(JobHelper.QueryStringIDKey);

        }

        public string invoiceId = "";
        public string orgname = "";
    }
}
