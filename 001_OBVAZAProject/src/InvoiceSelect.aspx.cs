/*
 * Page whose load builds a CrmWrapper from the "orgname" query-string value when none exists yet
 * and copies that value into a public field. Any exception from building the wrapper is swallowed.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

using BRIVELIX.WebServiceWrapper;

namespace OBVAZA.Project
{
    public class InvoiceSelect : System.Web.UI.Page
    {
        private CrmWrapper serviceWrapper;

        public string orgname = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (serviceWrapper == null) { serviceWrapper = new CrmWrapper(Request.QueryString["orgname"]); }
            }
            catch { }
            // This runs after the try block, so orgname is set even when the wrapper constructor
            // throws, and it is null when the parameter is absent.
            orgname = Request.QueryString["orgname"];
        }
    }
}
