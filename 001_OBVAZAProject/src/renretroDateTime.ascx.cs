/*
 * Combines a date text box with a calendar popup and a masked time box into one date-and-time
 * picker whose value is read and written through SelectedDateTime. The setter splits a DateTime
 * into date text in DateFormat and a 12-hour time with AM or PM, and the getter parses both boxes
 * back into one value. The _selected flag set by the setter stops Page_Load, which runs after the
 * hosting page's Load, from overwriting a value the page assigned with the current time.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AjaxControlToolkit;
using System.Globalization;
using BRIVELIX.WebServiceWrapper;
using BRIVELIX.WebServiceWrapper.CrmSdk;

namespace OBVAZA.Project
{
    public partial class renretroDateTime : System.Web.UI.UserControl
    {
        bool _selected = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Setting the HTML attribute rather than the ReadOnly property blocks typing in the
            // browser while ASP.NET still loads the posted text into txtDate.
            txtDate.Attributes.Add("readonly", "readonly");

            if (!Page.IsPostBack)
                if (!_selected)
                    this.SelectedDateTime = DateTime.Now;
        }

        public string DateFormat
        {
            get { return CalendarExtender1.Format; }
            set { this.CalendarExtender1.Format = value; }
        }

        /// <summary>
        /// Hides the time box and switches its mask and validator off together, so a hidden time
        /// box does not take part in validation.
        /// </summary>
        public bool DateOnly
        {
            get { return !txtTime.Visible; }
            set { 
                txtTime.Visible = !value;
                this.MaskedEditExtender3.Enabled = !value;
                this.MaskedEditValidator3.Enabled = !value;
            }
        }

        public AjaxControlToolkit.CalendarPosition PopupPosition
        {
            get { return CalendarExtender1.PopupPosition; }
            set { CalendarExtender1.PopupPosition = value; }
        }

        public bool Enabled
        {
            get { return txtDate.Enabled; }
            set { txtDate.Enabled = value;
                txtTime.Enabled = value;
                CalendarExtender1.Enabled = value;
                CalendarExtender1.EnabledOnClient = value;
                imgDate.Enabled = value;
                }
        }

        public DateTime SelectedDateTime
        {
            get
            {
                // Both boxes empty means no value, returned as CrmDateTime.MinValue; a parse
                // failure is logged and gives the same value.
                if (txtDate.Text == "" && txtTime.Text == "")
                    return CrmDateTime.MinValue;
                try
                {
                    DateTime newDateTime = DateTime.ParseExact(txtDate.Text, this.DateFormat, CultureInfo.InvariantCulture);

                    newDateTime = newDateTime.AddHours(int.Parse(txtTime.Text.Substring(0, txtTime.Text.IndexOf(":"))));
                    newDateTime = newDateTime.AddMinutes(int.Parse(txtTime.Text.Substring(txtTime.Text.IndexOf(":") + 1, 2).Trim()));

                    // Hours from the text are first added as a 24-hour count and then corrected:
                    // "3:05 PM" gives 03:05, which formats as AM, so 12 hours are added for 15:05;
                    // "12:30 AM" gives 12:30, which formats as PM, so 12 are taken off for 00:30;
                    // "12:30 PM" already formats as PM and stays.
                    if (txtTime.Text.Contains("PM") && !newDateTime.ToString("hh:mm tt", CultureInfo.InvariantCulture).Contains("PM"))
                    {
                        newDateTime = newDateTime.AddHours(12);
                    }
                    else if (txtTime.Text.Contains("AM") && !newDateTime.ToString("hh:mm tt", CultureInfo.InvariantCulture).Contains("AM"))
                    {
                        newDateTime = newDateTime.AddHours(-12);
                    }
                    return newDateTime;
                }
                catch (Exception ex)
                {
                    JobHelper.AddLogItem("renretroDateTime_SelectedDateTime::: DATE:[" + txtDate.Text + "]  TIME:[" + txtTime.Text + "] " + ex, 0, System.Diagnostics.EventLogEntryType.Error);
                }
                return CrmDateTime.MinValue;
            }
            set
            {
                try
                {
                    this.txtDate.Text = value.ToString(this.DateFormat, CultureInfo.InvariantCulture);
                    // Minutes are written without padding, so 15:05 becomes "3:5 PM" and 00:30
                    // becomes "0:30 AM"; the getter still reads these because it trims the two
                    // characters after the colon.
                    if (value.Hour >= 12)
                        this.txtTime.Text = (value.Hour - (value.Hour == 12 ? 0 : 12)) + ":" + value.Minute + " PM";
                    else
                        this.txtTime.Text = value.Hour + ":" + value.Minute + " AM";

                    _selected = true;
                }
                catch (Exception ex)
                {
                    JobHelper.AddLogItem("renretroDateTime_SelectedDateTime::: DATE:[" + txtDate.Text + "]  TIME:[" + txtTime.Text + "] " + ex, 0, System.Diagnostics.EventLogEntryType.Error);
                }
            }
        }
    }
}
