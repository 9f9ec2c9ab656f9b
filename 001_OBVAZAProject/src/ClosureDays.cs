/*
 * Pairs a date with a string name in a small, mutable value type.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;

namespace OBVAZA.Project
{
    internal struct ClosureDays
    {
        public DateTime closeDate;
        /// <summary>
        /// Left null, and closeDate left at DateTime.MinValue, when the struct is
        /// default-initialized.
        /// </summary>
        public string name;
    }
}
