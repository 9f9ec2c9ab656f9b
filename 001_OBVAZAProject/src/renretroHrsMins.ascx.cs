/*
 * User control pairing an hours box and a minutes box. It reports the entry as total minutes or as
 * fractional hours and writes fractional hours back as two-digit hour and minute text. Minutes of
 * 60 or more are carried into hours by a text-change handler. On load, the minutes box gets a
 * client onchange call built from the shared client-ID prefix.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using BRIVELIX.WebServiceWrapper;

namespace OBVAZA.Project
{
    public partial class renretroHrsMins : System.Web.UI.UserControl
    {
        /// <summary>
        /// Read only by the EnteredHours setter.
        /// </summary>
        private bool bClearOnZero = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            // This cuts the ClientID at its last underscore, so "ctl00_x_txtMins" gives "ctl00_x",
            // and that prefix is passed to processHrsMins.
            string txtMinsClientID = txtMins.ClientID.Substring(0, txtMins.ClientID.LastIndexOf("_"));
            txtMins.Attributes.Add("onchange", "processHrsMins('" + txtMinsClientID + "');");
        }

        #region "Control Properties "
        public string HrsClientID
        {
            get { return txtHours.ClientID; }
        }
        public string MinsClientID
        {
            get { return txtMins.ClientID; }
        }
        /// <summary>
        /// Empty boxes count as 0, so 2 and 15 give 135. Non-numeric text makes int.Parse throw,
        /// and that exception is not caught here.
        /// </summary>
        public int EnteredMinutes
        {
            get
            {
                int Mins = (txtMins.Text == string.Empty) ? 0 : int.Parse(txtMins.Text);
                int Hrs = (txtHours.Text == string.Empty) ? 0 : int.Parse(txtHours.Text);
                return (Hrs * 60) + Mins;
            }

        }
        public bool ClearOnZero
        {
            get
            {
                return bClearOnZero;
            }
            set
            {
                bClearOnZero = value;
            }
        }
        /// <summary>
        /// The getter reports only the hours box, while the setter changes both boxes together.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return txtHours.Enabled;
            }
            set
            {
                txtHours.Enabled = value;
                txtMins.Enabled = value;
            }

        }
        /// <summary>
        /// The getter parses doubles, so 1 and 30 give 1.5. The setter swallows any exception.
        /// </summary>
        public double EnteredHours
        {
            get
            {
                double Mins = (txtMins.Text == string.Empty) ? 0.00 : double.Parse(txtMins.Text);
                double Hrs = (txtHours.Text == string.Empty) ? 0.00 : double.Parse(txtHours.Text);

                return Hrs + (Mins / 60);
            }
            set
            {
                try
                {
                    double value2 = value;
                    // Only an exact zero clears the boxes, and only when ClearOnZero is set;
                    // otherwise zero shows as 00 and 00.
                    if (value2 == 0 && ClearOnZero)
                    {
                        txtHours.Text = string.Empty;
                        txtMins.Text = string.Empty;
                    }
                    else
                    {
                        int hrs = 0;
                        int mins = 0;

                        // The value is converted to whole minutes, then whole hours are peeled off
                        // in steps of 60, so 1.75 gives 105, then hrs 1 and mins 45.
                        value2 = Math.Round(value2 * 60, 0);
                        while (value2 >= 60)
                        {
                            hrs++;
                            value2 -= 60;
                        }
                        // The minutes are rounded before the hours are peeled off, so 1.999 shows
                        // as 02:00 rather than 01:60.
                        mins = (int)Math.Round(value2, 0);
                        // The "00" format pads to two digits, so 5 becomes "05", and longer values
                        // such as 123 keep all their digits.
                        txtHours.Text = hrs.ToString("00");
                        txtMins.Text = mins.ToString("00");
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Whole hours are carried out of the minutes, so 1 and 135 become 03 and 15. Empty minutes
        /// leave both boxes unchanged, and parse failures are swallowed.
        /// </summary>
        protected void txtMins_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (txtMins.Text != string.Empty)
                {
                    int mins = int.Parse(txtMins.Text);
                    int hrs = (txtHours.Text == string.Empty) ? 0 : int.Parse(txtHours.Text);

                    while (mins >= 60)
                    {
                        hrs++;
                        mins -= 60;
                    }

                    txtHours.Text = hrs.ToString("00");
                    txtMins.Text = mins.ToString("00");
                }
            }
            catch { }
        }
        #endregion

    }




}
