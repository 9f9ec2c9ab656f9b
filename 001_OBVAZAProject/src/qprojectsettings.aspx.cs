/*
 * Backs an ASP.NET page that loads and saves one organisation's settings record through a CRM web
 * service wrapper, which is built on each request from the orgname query value. On the first
 * request, Page_Load decides whether the RENRETRO link is shown. LoadSettings then reads the
 * record, decodes the stored license key and fills the form. On postbacks, SaveSettings checks the
 * key against the organisation's name again, copies the form fields back and updates the record.
 * The accounting type handler and the unit group handler cascade: type "2" fills the unit group
 * list, and that in turn fills the default unit list.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics;
using System.IO;
using BRIVELIX.WebServiceWrapper;

namespace OBVAZA.Project
{
    public partial class qprojectsettings : System.Web.UI.Page
    {
        /// <summary>
        /// Organisation name compared case-insensitively with the orgname query value. For that
        /// organisation, the key box, its label and its edit button are hidden, and the typed key
        /// is not written to the record.
        /// </summary>
        private string keyhideOrg = "project";

        /// <summary>
        /// ASP.NET creates a new page object for each request, so this starts null every time and
        /// is rebuilt in Page_Load, postbacks included, before any handler uses it.
        /// </summary>
        private BRIVELIX.WebServiceWrapper.CrmWrapper serviceWrapper;
        protected void Page_Load(object sender, EventArgs e)
        {
           // Set on every request so the progress indicator follows UpdatePanel2's partial
           // postbacks by that panel's unique ID.
           updateProgress2.AssociatedUpdatePanelID = UpdatePanel2.UniqueID;
           if (serviceWrapper == null)
            {
                // The orgname query value picks the organisation; every CRM call on this page goes
                // through this instance.
                serviceWrapper = new BRIVELIX.WebServiceWrapper.CrmWrapper(this.Request.QueryString["orgname"]);
            }
            // Loading only on the first request keeps the user's edits on postback; otherwise
            // LoadSettings would overwrite the form with stored values before the save handler
            // reads it.
            if (!this.Page.IsPostBack)
            {
                try
                {
                    // The empty catch swallows any exception from the check, leaving both controls
                    // at their markup visibility. The check runs once per control, so the probe
                    // query is sent twice.
                    lnkbtnQProject.Visible = isRENRETROInstalled(serviceWrapper);
                    imgbtnQProject.Visible = isRENRETROInstalled(serviceWrapper);

                }
                catch
                {
                }
                TabContainer1.ActiveTabIndex = 0;
                this.LoadSettings();
            }

            // Hide License key
            if (Request.QueryString["orgname"].ToLower() == keyhideOrg)
            {
                // This runs on every request, postbacks included, so the key controls stay hidden
                // for keyhideOrg after each round trip. A missing orgname value makes the ToLower
                // call above throw.
                txtKey.Visible = false;
                Label2.Visible = false;
                btnEditKey.Visible = false;
            }


        }

        /// <summary>
        /// Logs anything SaveSettings lets escape, prefixed with the declaring type and method
        /// name. For SOAP faults, the fault detail text is logged ahead of the full exception.
        /// </summary>
        protected void imgbtnSave_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                this.SaveSettings();
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Checks the key in txtKey again, then copies the form fields onto the settings record
        /// fetched fresh from CRM and updates it. A key that fails to decrypt, parse or
        /// deserialize, or that names another organisation, is blanked in both the record and the
        /// box and turns chkLicense off, yet the other settings are still saved. A rejected tax
        /// rate is saved as 0 and reported in one alert after the update.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Puts the key box back to its read-only look, undoing btnEditKey_Click once the
                // edited key has been submitted.
                txtKey.ReadOnly = true;
                txtKey.BackColor = System.Drawing.ColorTranslator.FromHtml("#EAF3FF");

                string message = string.Empty;
                // This fetched record is the object updated at the end, so any field not assigned
                // below keeps its stored value.
                BRIVELIX.WebServiceWrapper.CrmSdk.obvaza_qprojectsettings qpsettings = JobHelper.GetCustomSettings(serviceWrapper);

                // The license read-outs are cleared first, so a key that fails below leaves them
                // empty instead of showing earlier values.
                txtLicenseEnd.Text = "";
                txtLicenseStart.Text = "";
                txtLicense.Text = "";
                txtLicenseUsers.Text = "";
                // Starting values; the decode below replaces license, size and buffer when the key
                // is readable.
                License license = new License();

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter;
                long size = 0;

                byte[] buffer;

                // Create a MemoryStream.
                System.IO.MemoryStream mStream = new System.IO.MemoryStream();

                // Create a BinaryFormatter object to perform the serialization.
                formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // Use the BinaryFormatter object to serialize the myObject object to the memory stream.
                formatter.Serialize(mStream, license);

                // To prevent the buffer from being resized during the writing operation, get the
                // buffer size and assign the size to the size variable.
                // The Position property represents the current position in the stream.
                size = mStream.Length;

                // The GetBuffer method returns the array of unsigned bytes created from the memory stream.
                // The buffer object is now a copy of the serialized object. There is no difference between
                // using this method versus using the ToArray method, which also returns an array of bytes
                // created from the current memory stream.
                buffer = mStream.GetBuffer();
                // The key exactly as it sits in the box, whether typed by the user or filled in by
                // LoadSettings.
                string value = txtKey.Text;

                try
                {
                    // The decrypted text must hold a decimal byte count, a colon, then Base64 of
                    // the serialized License. For example, a leading "412:" limits the stream to
                    // the first 412 decoded bytes. Without a colon, IndexOf gives -1 and
                    // Substring(0, -1) throws into the catch that blanks the key.
                    string decrypted_value = JobHelper.Decrypt(value);

                    // Find the separator.
                    int pos = decrypted_value.IndexOf(':');

                    // Extract the length.
                    size = Convert.ToInt32(decrypted_value.Substring(0, pos));

                    // Extract the Base 64 encoded serialized object.
                    buffer = Convert.FromBase64String(decrypted_value.Substring(pos + 1));

                    // Create a MemoryStream object on this data.
                    mStream = new System.IO.MemoryStream(buffer, 0, (int)size);

                    // Create a BinaryFormatter object to perform the deserialization.
                    formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                    //  Use the Deserialize method to restore the object's state from the memory stream.
                    Object o = formatter.Deserialize(mStream);
                    // A payload of any other type makes this cast throw, which also ends in the
                    // catch that blanks the key.
                    license = (License)o;


                    // Check if organisation name is match
                    BRIVELIX.WebServiceWrapper.CrmSdk.WhoAmIRequest request = new BRIVELIX.WebServiceWrapper.CrmSdk.WhoAmIRequest();
                    // WhoAmI returns the caller's organisation ID, which the next call uses to
                    // read only that organisation's name column.
                    BRIVELIX.WebServiceWrapper.CrmSdk.WhoAmIResponse response = (BRIVELIX.WebServiceWrapper.CrmSdk.WhoAmIResponse)serviceWrapper.crmService.Execute(request);

                    BRIVELIX.WebServiceWrapper.CrmSdk.ColumnSet orgCol = new BRIVELIX.WebServiceWrapper.CrmSdk.ColumnSet();
                    orgCol.Attributes = new string[] { "name" };

                    BRIVELIX.WebServiceWrapper.CrmSdk.organization org = (BRIVELIX.WebServiceWrapper.CrmSdk.organization)serviceWrapper.crmService.Retrieve(BRIVELIX.WebServiceWrapper.CrmSdk.EntityName.organization.ToString(), response.OrganizationId, orgCol);

                    // The names match case-insensitively, so a key issued to "Sample" is accepted
                    // by an organisation named "SAMPLE".
                    if (org.name.ToLower() == license.OrgName.ToLower())
                    {
                        if (Request.QueryString["orgname"].ToLower() != keyhideOrg)
                        {
                            // The stored key is cut to its first 1000 characters: a 1200-character
                            // key keeps characters 0 to 999 only.
                            if (txtKey.Text.Length > 1000)
                            {
                                qpsettings.obvaza_licensekey = txtKey.Text.Substring(0, 1000);
                            }
                            else
                            {
                                qpsettings.obvaza_licensekey = txtKey.Text;
                            }
                        }
                        else
                        { 
                            // Don't save the key for the organisation whose key is hidden
                            txtKey.Visible = false;
                            // obvaza_licensekey is left untouched in this branch, so the record
                            // keeps whatever key it already held.
                            Label2.Visible = false;
                            btnEditKey.Visible = false;

                        }
                        // Users counted for the license period, shown next to the licensed total.
                        int totalUsers = JobHelper.GetUserCount(license.startDate, license.endDate, serviceWrapper);

                        string dateFormat = JobHelper.UserDateFormatString(serviceWrapper);
                        // The start date is rendered in the current CRM user's date format.
                        txtLicenseStart.Text = license.startDate.ToString(dateFormat);

                    

                        // Active while now is at or before endDate; CompareTo returns a positive
                        // value only once now is later.
                        if ((System.DateTime.Now.CompareTo(license.endDate) > 0) == false)
                        {
                            txtLicenseEnd.Text = "Active";

                        }
                        else
                        {
                            txtLicenseEnd.Text = "Expired";
                        }

                        // Unlimited if the entity can be retrieved, otherwise the licensed user count applies
                        bool isUnlimited = false;
                        // Only the success of this metadata call for obvaza_customsettings decides
                        // the result. The returned metadata is not inspected, and any exception,
                        // whatever its cause, shows the licensed user count instead.
                        try
                        {
                            BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityRequest retrieveEntityRequest1 = new BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityRequest();
                            retrieveEntityRequest1.RetrieveAsIfPublished = true;
                            retrieveEntityRequest1.LogicalName = "obvaza_customsettings";
                            retrieveEntityRequest1.EntityItems = BRIVELIX.WebServiceWrapper.MetadataSdk.EntityItems.EntityOnly;

                            BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityResponse retrieveEntityResponse1 = (BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest1);

                            BRIVELIX.WebServiceWrapper.MetadataSdk.EntityMetadata entityMetadata = retrieveEntityResponse1.EntityMetadata;

                            isUnlimited = true;

                        }
                        catch
                        {
                            isUnlimited = false;
                        }

                        if (isUnlimited)
                        {
                            txtLicense.Text = "Unlimited";
                        }
                        else
                        {
                            txtLicense.Text = license.licensedUsers.ToString();
                        }
                        txtLicenseUsers.Text = totalUsers.ToString();
                    }
                    else
                    {
                        // Wrong organisation: the key is dropped from both the record and the box,
                        // and the message names the organisation the key belongs to.
                        qpsettings.obvaza_licensekey = "";
                        txtKey.Text = "";
                        txtLicense.Text = "Invalid organization name. The key is registered to " + license.OrgName;

                        chkLicense.Checked = false;
                    }
                }
                catch
                {
                    // Reached on any failure from decryption through the organisation lookup. The
                    // key is dropped and the license message switched off, while the settings
                    // below are still saved.
                    qpsettings.obvaza_licensekey = "";
                    txtKey.Text = "";
                    chkLicense.Checked = false;
                    
                }

                qpsettings.obvaza_showlicencemessage = new  BRIVELIX.WebServiceWrapper.CrmSdk.CrmBoolean();
                // Both failure paths above force chkLicense off, so an unreadable or foreign key
                // always saves obvaza_showlicencemessage as false.
                if (chkLicense.Checked)
                {
                    qpsettings.obvaza_showlicencemessage.Value = true;
                }
                else
                {
                    qpsettings.obvaza_showlicencemessage.Value = false;
                }

                // Text fields are copied exactly as typed, with no trimming or validation.
                qpsettings.obvaza_businessname = txtBusinessName.Text;
                qpsettings.obvaza_companyno = txtRegistrationNo.Text;
                qpsettings.obvaza_companynolabel = txtRegistrationNoLabel.Text;
                qpsettings.obvaza_streetaddress = txtAddressStreet.Text;
                qpsettings.obvaza_city = txtAddressCity.Text;
                qpsettings.obvaza_state = txtAddressState.Text;
                qpsettings.obvaza_postcode = txtAddressPostcode.Text;
                qpsettings.obvaza_country = txtAddressCountry.Text;
                qpsettings.obvaza_telephone = txtTelephone.Text;
                qpsettings.obvaza_fax = txtFax.Text;
                qpsettings.obvaza_logolocation = txtLogoUrl.Text;
                qpsettings.obvaza_taxlabel = txtTaxlabel.Text;
                // A new CrmFloat is assigned on every save, so the previous tax value is always
                // replaced.
                qpsettings.obvaza_taxvalue = new BRIVELIX.WebServiceWrapper.CrmSdk.CrmFloat();
                // A blank or whitespace-only rate stores an explicit null rather than 0.
                if (txtTaxRate.Text.Trim() == string.Empty)
                {
                    qpsettings.obvaza_taxvalue.IsNull = true;
                    qpsettings.obvaza_taxvalue.IsNullSpecified = true;
                }
                else
                {
                    double taxvalue = 0;
                    // Parsed with the server's current culture; for example "abc" fails, stores 0
                    // and adds a line to the alert text.
                    if (double.TryParse(txtTaxRate.Text, out taxvalue))
                    {
                        qpsettings.obvaza_taxvalue.Value = taxvalue;
                    }
                    else
                    {
                        // The doubled backslash puts a literal \n into the script text, which the
                        // JavaScript alert shows as a line break.
                        message += "Tax Rate (%) is not a valid number. Entered value : " + txtTaxRate.Text + "\\n";
                        qpsettings.obvaza_taxvalue.Value = 0;
                    }
                }
                qpsettings.obvaza_usecustomertaxvalue = new  BRIVELIX.WebServiceWrapper.CrmSdk.CrmBoolean();
                // The radio values "Yes" and "No" map to the boolean; any other value also saves
                // false.
                if (rbolUseTaxRateFromAccCont.SelectedValue == "Yes")
                {
                    qpsettings.obvaza_usecustomertaxvalue.Value = true;
                }
                else
                {
                    qpsettings.obvaza_usecustomertaxvalue.Value = false;
                }
                qpsettings.obvaza_crminvoicetemplate = drpTemplateCRMinvoice.SelectedValue;
                qpsettings.obvaza_message1 = txtInvoiceMessage.Text;
                qpsettings.obvaza_paymentdetails = txtBankingDetails.Text;
                // Each counter is stored as prefix, hyphen, number. AutoNumber splits at the last
                // hyphen on load, so a prefix that contains hyphens survives: "AB-CD" with "17"
                // saves as "AB-CD-17" and loads back unchanged.
                qpsettings.obvaza_projectnumber = txtPrefixPRJ.Text + "-" + txtCurrentNumberPRJ.Text;
                qpsettings.obvaza_tasknumber = txtPrefixTSK.Text + "-" + txtCurrentNumberTSK.Text;
                qpsettings.obvaza_risknumber = txtPrefixRSK.Text + "-" + txtCurrentNumberRSK.Text;
                qpsettings.obvaza_projectjobnumber = txtPrefixPJB.Text + "-" + txtCurrentNumberPJB.Text;
                qpsettings.obvaza_invoicenumber = txtPrefixINV.Text + "-" + txtCurrentNumberINV.Text;

                // Type "1" clears the connection fields, type "2" builds them from the form, and
                // any other value saves a null picklist and clears them.
                if (drpAccountingType.SelectedValue == "1")
                {
                    qpsettings.obvaza_accountingtype = new BRIVELIX.WebServiceWrapper.CrmSdk.Picklist(1);
                    qpsettings.obvaza_accountingpackageconnectioninfo = string.Empty;
                    qpsettings.obvaza_accountingpackageserviceitem = string.Empty;
                }
                else if (drpAccountingType.SelectedValue == "2")
                {
                    qpsettings.obvaza_accountingtype = new BRIVELIX.WebServiceWrapper.CrmSdk.Picklist(2);

                    // The DSN text is wrapped in a fixed prefix and suffix that LoadSettings
                    // strips again: DSN "Books" becomes "DSN=Books; ACCESS_TYPE=READ_WRITE;
                    // SUPPRESS_WARNINGS=TRUE;".
                    qpsettings.obvaza_accountingpackageconnectioninfo = "DSN=" + txtMYOBDSN.Text + "; ACCESS_TYPE=READ_WRITE; SUPPRESS_WARNINGS=TRUE;";
                    qpsettings.obvaza_accountingpackageserviceitem = txtMYOBDefaultProduct.Text;
                    // Both lookups need a selected item holding a GUID. An empty list makes
                    // SelectedItem null, and the resulting throw is logged by the outer catch
                    // without saving anything.
                    qpsettings.obvaza_defaultunitid = new BRIVELIX.WebServiceWrapper.CrmSdk.Lookup(BRIVELIX.WebServiceWrapper.CrmSdk.EntityName.uom.ToString(), new Guid(drpDefaultUnit.SelectedItem.Value));

                    qpsettings.obvaza_unitgroupid = new BRIVELIX.WebServiceWrapper.CrmSdk.Lookup(BRIVELIX.WebServiceWrapper.CrmSdk.EntityName.uomschedule.ToString(), new Guid(dtpUnitGroup.SelectedItem.Value));
                    try
                    {
                        // A blank or non-numeric TextBox1 falls back to 2 decimal places.
                        qpsettings.obvaza_productdecimalplaces = new BRIVELIX.WebServiceWrapper.CrmSdk.CrmNumber(int.Parse(TextBox1.Text));
                    }
                    catch
                    {
                        qpsettings.obvaza_productdecimalplaces = new BRIVELIX.WebServiceWrapper.CrmSdk.CrmNumber(2);
                    }
                }
                else
                {
                    // An explicit null picklist clears the stored type instead of leaving the
                    // earlier one in place.
                    qpsettings.obvaza_accountingtype = new BRIVELIX.WebServiceWrapper.CrmSdk.Picklist();
                    qpsettings.obvaza_accountingtype.IsNull = true;
                    qpsettings.obvaza_accountingtype.IsNullSpecified = true;
                    qpsettings.obvaza_accountingpackageconnectioninfo = string.Empty;
                    qpsettings.obvaza_accountingpackageserviceitem = string.Empty;
                }

                // The CRM record is updated first; JobHelper.UpdateRenreTroSettings then receives
                // the same object.
                serviceWrapper.crmService.Update(qpsettings);
                JobHelper.UpdateRenreTroSettings(serviceWrapper, qpsettings);

                // Only tax-rate parsing adds to message, so the alert appears only when a rate was
                // rejected.
                if (message.Trim().Length > 0)
                {
                    // Registered on txtTaxRate under the fixed key "errorMessage"; ScriptManager
                    // emits only the first block registered under a given type and key in one
                    // response.
                    ScriptManager.RegisterClientScriptBlock(txtTaxRate, txtTaxRate.GetType(), "errorMessage", "alert('Settings have been saved with the following errors:\\n\\n" + message + "');", true);
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Both catches log and show a generic alert; neither checks whether the update had
                // already run before the failure.
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterClientScriptBlock(txtTaxRate, txtTaxRate.GetType(), "errorMessage", "alert('Settings have not been saved.');", true);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
                ScriptManager.RegisterClientScriptBlock(txtTaxRate, txtTaxRate.GetType(), "errorMessage", "alert('Settings have not been saved.');", true);
            }
        }

        /// <summary>
        /// Reads the settings record once and fills the form. The license status comes from the
        /// stored key or, when there is no key, from the trial window; the company, tax, template,
        /// numbering and accounting fields follow. Any exception stops the fill at that point and
        /// is logged, so later controls keep their markup values.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                BRIVELIX.WebServiceWrapper.CrmSdk.obvaza_qprojectsettings qpsettings = JobHelper.GetCustomSettings(serviceWrapper);

                // A null or empty key takes the trial branch further down.
                if (qpsettings.obvaza_licensekey != null && qpsettings.obvaza_licensekey != "")
                {
                    if (Request.QueryString["orgname"].ToLower() != keyhideOrg)
                    {
                        // The key is shown for every organisation except keyhideOrg, whose key
                        // controls are hidden instead.
                        txtKey.Text = qpsettings.obvaza_licensekey;
                    }
                    else
                    {
                        // Don't show the key for the organisation whose key is hidden
                        txtKey.Visible = false;
                        Label2.Visible = false;
                        btnEditKey.Visible = false;

                    }

                    License license = new License();


                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter;
                    long size = 0;

                    byte[] buffer;

                    // Create a MemoryStream.
                    System.IO.MemoryStream mStream = new System.IO.MemoryStream();

                    // Create a BinaryFormatter object to perform the serialization.
                    formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                    // Use the BinaryFormatter object to serialize the myObject object to the memory stream.
                    formatter.Serialize(mStream, license);

                    // To prevent the buffer from being resized during the writing operation, get the
                    // buffer size and assign the size to the size variable.
                    // The Position property represents the current position in the stream.
                    size = mStream.Length;

                    // The GetBuffer method returns the array of unsigned bytes created from the memory stream.
                    // The buffer object is now a copy of the serialized object. There is no difference between
                    // using this method versus using the ToArray method, which also returns an array of bytes
                    // created from the current memory stream.
                    buffer = mStream.GetBuffer();

                    // Decoding mirrors SaveSettings, but here the empty catch ignores a bad key:
                    // the read-outs stay blank and the stored key is not cleared.
                    string value = qpsettings.obvaza_licensekey;
                    string decrypted_value = "";

                    try
                    {
                        decrypted_value = JobHelper.Decrypt(value);

                        // Find the separator.
                        int pos = decrypted_value.IndexOf(':');

                        // Extract the length.
                        size = Convert.ToInt32(decrypted_value.Substring(0, pos));

                        // Extract the Base 64 encoded serialized object.
                        buffer = Convert.FromBase64String(decrypted_value.Substring(pos + 1));

                        // Create a MemoryStream object on this data.
                        mStream = new System.IO.MemoryStream(buffer, 0, (int)size);

                        // Create a BinaryFormatter object to perform the deserialization.
                        formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                        //  Use the Deserialize method to restore the object's state from the memory stream.
                        Object o = formatter.Deserialize(mStream);
                        license = (License)o;
                        // Same display steps as SaveSettings after decoding, without the
                        // organisation check and without touching the stored key.
                        int totalUsers = JobHelper.GetUserCount(license.startDate, license.endDate, serviceWrapper);
                        string dateFormat = JobHelper.UserDateFormatString(serviceWrapper);
                        txtLicenseStart.Text = license.startDate.ToString(dateFormat);
                        if ((System.DateTime.Now.CompareTo(license.endDate) > 0) == false)
                        {
                            txtLicenseEnd.Text = "Active";
                        }
                        else
                        {
                            txtLicenseEnd.Text = "Expired";

                        }

                        // Unlimited if the entity can be retrieved, otherwise the licensed user count applies
                        bool isUnlimited = false;
                        try
                        {
                            BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityRequest retrieveEntityRequest1 = new BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityRequest();
                            retrieveEntityRequest1.RetrieveAsIfPublished = true;
                            retrieveEntityRequest1.LogicalName = "obvaza_customsettings";
                            retrieveEntityRequest1.EntityItems = BRIVELIX.WebServiceWrapper.MetadataSdk.EntityItems.EntityOnly;

                            //  Execute the request.
                            BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityResponse retrieveEntityResponse1 = (BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest1);
                            //  Access the results.
                            BRIVELIX.WebServiceWrapper.MetadataSdk.EntityMetadata entityMetadata = retrieveEntityResponse1.EntityMetadata;

                            isUnlimited = true;

                        }
                        catch
                        {
                            isUnlimited = false;
                        }

                        if (isUnlimited)
                        {
                            txtLicense.Text = "Unlimited";
                        }
                        else
                        {
                            txtLicense.Text = license.licensedUsers.ToString();
                        }
                        txtLicenseUsers.Text = totalUsers.ToString();
                    }
                    catch (System.Exception)
                    {
                    }

                }
                else
                {


                    // Unlimited if the entity can be retrieved, otherwise the trial applies
                    bool isUnlimited = false;
                    // Without a key, the same metadata probe decides: success shows "Unlimited",
                    // and failure falls back to the trial window.
                    try
                    {
                        BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityRequest retrieveEntityRequest1 = new BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityRequest();
                        retrieveEntityRequest1.RetrieveAsIfPublished = true;
                        retrieveEntityRequest1.LogicalName = "obvaza_customsettings";
                        retrieveEntityRequest1.EntityItems = BRIVELIX.WebServiceWrapper.MetadataSdk.EntityItems.EntityOnly;

                        //  Execute the request.
                        BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityResponse retrieveEntityResponse1 = (BRIVELIX.WebServiceWrapper.MetadataSdk.RetrieveEntityResponse)serviceWrapper.metaService.Execute(retrieveEntityRequest1);
                        //  Access the results.
                        BRIVELIX.WebServiceWrapper.MetadataSdk.EntityMetadata entityMetadata = retrieveEntityResponse1.EntityMetadata;

                        isUnlimited = true;

                    }
                    catch
                    {
                        isUnlimited = false;
                    }


                    if (isUnlimited)
                    {
                        txtLicense.Text = "Unlimited";
                    }
                    else
                    {
                        // diff counts from the record's creation time in user time. The trial ends
                        // at midnight of the creation day plus 30 days.
                        TimeSpan diff = System.DateTime.Now.Subtract(qpsettings.createdon.UserTime);
                        DateTime trialEndDate = new DateTime(qpsettings.createdon.UserTime.Year, qpsettings.createdon.UserTime.Month, qpsettings.createdon.UserTime.Day, 0, 0, 0).AddDays(30);
                        // Still in trial
                        if (diff.Days < 31)
                        {
                            // The trial holds while fewer than 31 whole days have passed. For a
                            // record created 10 days ago, diff.Days is 10, and the end date minus
                            // today's midnight leaves 20 days.
                            txtLicense.Text = "5";

                            DateTime currentDate = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 0, 0, 0);
                            TimeSpan tsDiff = trialEndDate.Subtract(currentDate);

                            // trialEndDate.Date is concatenated using default DateTime formatting,
                            // so the text includes a midnight time part.
                            txtLicenseUsers.Text = "Trail end date " + trialEndDate.Date + ". Trial ends in " + tsDiff.Days + " days.";

                        }
                        else
                        {
                            // After 31 or more days only the expiry notice is written, and
                            // txtLicense keeps its markup text.
                            txtLicenseUsers.Text = "Trail expired on date " + trialEndDate.Date;
                        }

                    }

                }
                // A missing flag defaults the checkbox to checked.
                if (qpsettings.obvaza_showlicencemessage != null)
                {

                    if (qpsettings.obvaza_showlicencemessage.Value == true)
                    {
                        chkLicense.Checked = true;
                    }
                    else
                    {

                        chkLicense.Checked = false;
                    }
                }
                else
                {
                    chkLicense.Checked = true;
                }

                txtBusinessName.Text = qpsettings.obvaza_businessname;
                txtRegistrationNo.Text = qpsettings.obvaza_companyno;
                txtRegistrationNoLabel.Text = qpsettings.obvaza_companynolabel;
                txtAddressStreet.Text = qpsettings.obvaza_streetaddress;
                txtAddressCity.Text = qpsettings.obvaza_city;
                txtAddressState.Text = qpsettings.obvaza_state;
                txtAddressPostcode.Text = qpsettings.obvaza_postcode;
                txtAddressCountry.Text = qpsettings.obvaza_country;
                txtTelephone.Text = qpsettings.obvaza_telephone;
                txtFax.Text = qpsettings.obvaza_fax;
                txtLogoUrl.Text = qpsettings.obvaza_logolocation;
                // Called with null arguments only to refresh the preview image from the URL just
                // loaded.
                lnkLogoPreview_Click(null, null);

                txtTaxlabel.Text = qpsettings.obvaza_taxlabel;
                // A null tax value leaves the box empty, matching the way SaveSettings stores a
                // blank rate.
                txtTaxRate.Text = qpsettings.obvaza_taxvalue != null ? qpsettings.obvaza_taxvalue.Value.ToString() : string.Empty;
                // Expects obvaza_usecustomertaxvalue to be set; a null value throws, the final
                // catch logs it, and the fields below stay unfilled.
                rbolUseTaxRateFromAccCont.SelectedValue = qpsettings.obvaza_usecustomertaxvalue.Value ? "Yes" : "No";

                // Lists the .xslt files in the site root, selecting the stored template or
                // otherwise Invoice-CRM.xslt.
                this.LoadFileDropDown(drpTemplateCRMinvoice, qpsettings.obvaza_crminvoicetemplate, "Invoice-CRM.xslt");
                txtInvoiceMessage.Text = qpsettings.obvaza_message1;
                txtBankingDetails.Text = qpsettings.obvaza_paymentdetails;
                // Number control
                string prefix = string.Empty;
                int currentNumber = 0;
                // A missing counter falls back to a fixed starting value: "PRJ-1000" gives prefix
                // "PRJ" and number 1000.
                this.AutoNumber(qpsettings.obvaza_projectnumber == null ? "PRJ-1000" : qpsettings.obvaza_projectnumber, out prefix, out currentNumber);
                txtPrefixPRJ.Text = prefix;
                txtCurrentNumberPRJ.Text = currentNumber.ToString();

                

                this.AutoNumber(qpsettings.obvaza_tasknumber == null ? "TSK-2000" : qpsettings.obvaza_tasknumber, out prefix, out currentNumber);
                txtPrefixTSK.Text = prefix;
                txtCurrentNumberTSK.Text = currentNumber.ToString();

                this.AutoNumber(qpsettings.obvaza_risknumber == null ? "RSK-3000" : qpsettings.obvaza_risknumber, out prefix, out currentNumber);
                txtPrefixRSK.Text = prefix;
                txtCurrentNumberRSK.Text = currentNumber.ToString();

                this.AutoNumber(qpsettings.obvaza_projectjobnumber == null ? "PJB-4000" : qpsettings.obvaza_projectjobnumber, out prefix, out currentNumber);
                txtPrefixPJB.Text = prefix;
                txtCurrentNumberPJB.Text = currentNumber.ToString();

                this.AutoNumber(qpsettings.obvaza_invoicenumber == null ? "INV-6000" : qpsettings.obvaza_invoicenumber, out prefix, out currentNumber);
                txtPrefixINV.Text = prefix;
                txtCurrentNumberINV.Text = currentNumber.ToString();

            
                if (qpsettings.obvaza_accountingtype != null)
                {
                    drpAccountingType.ClearSelection();
                    // The stored picklist value is used as an item index, so the list items must
                    // be in value order, with item 1 meaning "1" and item 2 meaning "2". A value
                    // past the last index throws.
                    drpAccountingType.Items[qpsettings.obvaza_accountingtype.Value].Selected = true;

                    // Runs the change handler to show the matching table and, for type "2", to
                    // fill the unit group and default unit lists from CRM.
                    this.drpAccountingType_SelectedIndexChanged(null, null);
                    if (drpAccountingType.SelectedValue == "2" && qpsettings.obvaza_accountingtype != null)
                    {
                        txtMYOBDSN.Enabled = true;
                        txtMYOBDefaultProduct.Enabled = true;

                        // Stripping the prefix and suffix that SaveSettings adds recovers the DSN
                        // as typed.
                        txtMYOBDSN.Text = qpsettings.obvaza_accountingpackageconnectioninfo.Replace("DSN=", "").Replace("; ACCESS_TYPE=READ_WRITE; SUPPRESS_WARNINGS=TRUE;", "");
                        txtMYOBDefaultProduct.Text = qpsettings.obvaza_accountingpackageserviceitem;

                        // Fills the unit group list again the same way
                        // drpAccountingType_SelectedIndexChanged does, then selects the stored
                        // group.
                        BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression query = new BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression();
                        query.EntityName = "uomschedule";
                        query.ColumnSet = new BRIVELIX.WebServiceWrapper.CrmSdk.AllColumns();
                        BRIVELIX.WebServiceWrapper.CrmSdk.BusinessEntityCollection unitGroups = serviceWrapper.crmService.RetrieveMultiple(query);

                        dtpUnitGroup.ClearSelection();
                        dtpUnitGroup.Items.Clear();

                        foreach (BRIVELIX.WebServiceWrapper.CrmSdk.uomschedule uomSchedule in unitGroups.BusinessEntities)
                        {
                            dtpUnitGroup.Items.Add(new ListItem(uomSchedule.name, uomSchedule.uomscheduleid.Value.ToString()));
                        }
                        // A single group is selected automatically, and a stored group ID below
                        // then takes precedence.
                        if (dtpUnitGroup.Items.Count == 1)
                        {
                            dtpUnitGroup.ClearSelection();
                            dtpUnitGroup.Items[0].Selected = true;
                         
                        }
                        if (qpsettings.obvaza_unitgroupid != null)
                        {
                            dtpUnitGroup.ClearSelection();
                            foreach (ListItem item in dtpUnitGroup.Items)
                            {
                                // Stops at the first match. If the stored group is not in the
                                // list, nothing stays selected, because the selection was cleared
                                // first.
                                if (new Guid(item.Value) == qpsettings.obvaza_unitgroupid.Value)
                                {
                                    item.Selected = true;
                                    break;
                                }
                            }
                        }

                        if (qpsettings.obvaza_defaultunitid != null)
                        {
                            
                            // Passing the stored GUID as sender tells the handler to select the
                            // stored default unit. The handler reads that ID from settings again
                            // and checks only the sender's type.
                            dtpUnitGroup_SelectedIndexChanged(qpsettings.obvaza_defaultunitid.Value, null);
                        }
                        else
                        {
                            dtpUnitGroup_SelectedIndexChanged(null, null);
                        }

                        // Decimal places are shown only when stored; otherwise TextBox1 keeps its
                        // current text.
                        if (qpsettings.obvaza_productdecimalplaces != null)
                        {
                            TextBox1.Text = qpsettings.obvaza_productdecimalplaces.Value.ToString();
                        }




                    }
                }
                else
                {
                    // With no accounting type stored, the connection controls are reset to
                    // editable before the handler sets table visibility from the drop-down's
                    // current selection.
                    txtCompanyFile.Enabled = true;
                    txtURL.Enabled = true;
                    nudPort.Enabled = true;
                    nudPort_NumericUpDownExtender.Enabled = true;
                    chkPassword.Enabled = true;
                    chkPassword.Checked = false;
                    // Username and password start disabled with chkPassword unchecked;
                    // chkPassword_CheckedChanged enables them.
                    txtUsername.Enabled = false;
                    txtPassword.Enabled = false;
                    lblQBServiceItem.Visible = false;
                    drpQBServiceItem.Visible = false;
                    drpQBServiceItem.Enabled = true;
                    txtMYOBDSN.Enabled = true;
                    txtMYOBDefaultProduct.Enabled = true;

                    this.drpAccountingType_SelectedIndexChanged(null, null);
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// An empty URL hides the image; any other text becomes the image URL without any check
        /// that it loads.
        /// </summary>
        protected void lnkLogoPreview_Click(object sender, EventArgs e)
        {
            try
            {
                if (txtLogoUrl.Text == string.Empty)
                {
                    imgLogoPreview.ImageUrl = string.Empty;
                    imgLogoPreview.Visible = false;
                }
                else
                {
                    imgLogoPreview.ImageUrl = txtLogoUrl.Text;
                    imgLogoPreview.Visible = true;
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Rebuilds ctrl from the *.xslt files in the application root. The file named by
        /// currentXSLT is selected by case-insensitive name. defaultXSLT gets the label suffix " -
        /// Default" and is selected only when currentXSLT is null or empty. For example, with
        /// current "custom.xslt", the items are "custom.xslt" (selected) and "Invoice-CRM.xslt -
        /// Default". Item values stay the bare file names, which SaveSettings stores.
        /// </summary>
        private void LoadFileDropDown(DropDownList ctrl, string currentXSLT, string defaultXSLT)
        {
            try
            {
                ctrl.ClearSelection();
                ctrl.Items.Clear();
                // MapPath("~/") gives the site's root folder, and this GetFiles overload does not
                // search subfolders.
                string basedir = Server.MapPath("~/");
                string[] xsltfiles = System.IO.Directory.GetFiles(basedir, "*.xslt");
                foreach (string file in xsltfiles)
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(file);

                    ListItem li = new ListItem(f.Name, f.Name);

                    // If currentXSLT names a file that is not listed, no item is marked selected.
                    if (currentXSLT != null && f.Name.ToUpper() == currentXSLT.ToUpper())
                    {
                        li.Selected = true;
                    }

                    if (f.Name.ToUpper() == defaultXSLT.ToUpper())
                    {
                        if (currentXSLT == null || currentXSLT == string.Empty)
                        {
                            li.Selected = true;
                        }
                        li.Text += " - Default";
                    }

                    ctrl.Items.Add(li);
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(ctrl.ID + " " +System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(ctrl.ID + " " +System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Splits a counter such as "INV-6000" at its last hyphen into prefix "INV" and 6000. Text
        /// with no hyphen becomes the prefix with 1000, and a non-numeric tail also gives 1000:
        /// "X-abc" yields "X" and 1000. Extra hyphens stay in the prefix: "A-B-7" yields "A-B" and
        /// 7.
        /// </summary>
        private void AutoNumber(string input, out string prefix, out int currentNumber)
        {
            string[] splitter = new string[2];
            if (input.IndexOf("-") != -1)
            {
                splitter = new string[] { input.Substring(0, input.LastIndexOf('-')), input.Substring(input.LastIndexOf('-') + 1) };
            }
            else
            {
                splitter = new string[] { input, "1000" };
            }

            prefix = splitter[0];
            if (!int.TryParse(splitter[1], out currentNumber))
            {
                currentNumber = 1000;
            }
        }

        /// <summary>
        /// Passes a null ImageClickEventArgs, which imgbtnSave_Click never reads.
        /// </summary>
        protected void lnkbtnSave_Click(object sender, EventArgs e)
        {
            this.imgbtnSave_Click(sender, null);
        }

        /// <summary>
        /// The username and password boxes are enabled only while the checkbox is checked.
        /// </summary>
        protected void chkPassword_CheckedChanged(object sender, EventArgs e)
        {
            txtUsername.Enabled = chkPassword.Checked;
            txtPassword.Enabled = chkPassword.Checked;
        }

        protected void btnMessageOK_Click(object sender, EventArgs e)
        {
            pnlMessage_ModalPopupExtender.Hide();
        }

        protected void btnTest_Click(object sender, EventArgs e)
        {
        }

        protected void drpQBServiceItem_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any selection other than the first item locks the connection fields and turns
            // btnTest into "Clear". Choosing the first item only resets the button text and leaves
            // the fields as they were.
            if (drpQBServiceItem.SelectedItem != null && drpQBServiceItem.SelectedItem != drpQBServiceItem.Items[0])
            {
                btnTest.Text = "Clear";
                txtCompanyFile.Enabled = false;
                txtURL.Enabled = false;
                nudPort.Enabled = false;
                nudPort_NumericUpDownExtender.Enabled = false;
                chkPassword.Enabled = false;
                txtUsername.Enabled = false;
                txtPassword.Enabled = false;
                lblQBServiceItem.Visible = true;
                drpQBServiceItem.Visible = true;
                drpQBServiceItem.Enabled = false;
            }
            else
            {
                btnTest.Text = "Test";
            }
        }

        /// <summary>
        /// Shows tblQB2 for type "1" and tblMYOBAU for type "2"; tblQB is always hidden. For "2" it
        /// reloads all unit groups from CRM and restores the stored group, default unit and decimal
        /// places. Each call reads a fresh settings record, so the restored values come from CRM,
        /// not from unsaved form edits.
        /// </summary>
        protected void drpAccountingType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                tblQB.Visible = false;
                tblQB2.Visible = (drpAccountingType.SelectedValue == "1");
                tblMYOBAU.Visible = (drpAccountingType.SelectedValue == "2");

                if (tblMYOBAU.Visible)
                {
                    BRIVELIX.WebServiceWrapper.CrmSdk.obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(serviceWrapper);
                    BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression query = new BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression();
                    query.EntityName = "uomschedule";
                    query.ColumnSet = new BRIVELIX.WebServiceWrapper.CrmSdk.AllColumns();
                    BRIVELIX.WebServiceWrapper.CrmSdk.BusinessEntityCollection unitGroups = serviceWrapper.crmService.RetrieveMultiple(query);

                    dtpUnitGroup.ClearSelection();
                    dtpUnitGroup.Items.Clear();

                    foreach (BRIVELIX.WebServiceWrapper.CrmSdk.uomschedule uomSchedule in unitGroups.BusinessEntities)
                    {
                        dtpUnitGroup.Items.Add(new ListItem(uomSchedule.name, uomSchedule.uomscheduleid.Value.ToString()));
                    }
                    if (dtpUnitGroup.Items.Count == 1)
                    {
                        dtpUnitGroup.ClearSelection();
                        dtpUnitGroup.Items[0].Selected = true;
                    }
                    if (settings.obvaza_unitgroupid != null)
                    {
                        dtpUnitGroup.ClearSelection();
                        foreach (ListItem item in dtpUnitGroup.Items)
                        {
                            if (new Guid(item.Value) == settings.obvaza_unitgroupid.Value)
                            {
                                item.Selected = true;
                                break;
                            }
                        }
                    }
                    
                    if (settings.obvaza_defaultunitid != null)
                    {

                        dtpUnitGroup_SelectedIndexChanged(settings.obvaza_defaultunitid.Value, null);
                    }
                    else
                    {
                        dtpUnitGroup_SelectedIndexChanged(null, null);
                    }


                    if (settings.obvaza_productdecimalplaces != null)
                    {
                        TextBox1.Text = settings.obvaza_productdecimalplaces.Value.ToString();
                    }

                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Fills drpDefaultUnit with the units whose uomscheduleid equals the selected unit group.
        /// sender acts as a flag: a Guid sender, as passed by LoadSettings and
        /// drpAccountingType_SelectedIndexChanged, selects the stored default unit. A control
        /// sender from a user change keeps only the single-item auto-selection. With no group
        /// selected, SelectedItem is null, the access throws and the catch logs it, leaving the
        /// unit list unchanged.
        /// </summary>
        protected void dtpUnitGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression query = new BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression();
                query.EntityName = "uom";
                query.ColumnSet = new BRIVELIX.WebServiceWrapper.CrmSdk.AllColumns();
                query.Criteria = new BRIVELIX.WebServiceWrapper.CrmSdk.FilterExpression();
                query.Criteria.FilterOperator = BRIVELIX.WebServiceWrapper.CrmSdk.LogicalOperator.And;
                BRIVELIX.WebServiceWrapper.CrmSdk.ConditionExpression conditionExpression;

                conditionExpression = new BRIVELIX.WebServiceWrapper.CrmSdk.ConditionExpression();
                conditionExpression.AttributeName = "uomscheduleid";
                conditionExpression.Operator = BRIVELIX.WebServiceWrapper.CrmSdk.ConditionOperator.Equal;
                // The filter value is the group's GUID as text, taken from the list item's value.
                conditionExpression.Values = new object[] { dtpUnitGroup.SelectedItem.Value };
                query.Criteria.Conditions = new BRIVELIX.WebServiceWrapper.CrmSdk.ConditionExpression[] { conditionExpression };

                BRIVELIX.WebServiceWrapper.CrmSdk.BusinessEntityCollection units = serviceWrapper.crmService.RetrieveMultiple(query);


                drpDefaultUnit.ClearSelection();
                drpDefaultUnit.Items.Clear();

                foreach (BRIVELIX.WebServiceWrapper.CrmSdk.uom  uom in units.BusinessEntities)
                {
                    drpDefaultUnit.Items.Add(new ListItem(uom.name, uom.uomid.Value.ToString()));
                }
                // A group with exactly one unit selects that unit automatically.
                if (drpDefaultUnit.Items.Count == 1)
                {
                    drpDefaultUnit.ClearSelection();
                    drpDefaultUnit.Items[0].Selected = true;

                }
                BRIVELIX.WebServiceWrapper.CrmSdk.obvaza_qprojectsettings settings = JobHelper.GetCustomSettings(serviceWrapper);
                // Only the sender's type is checked; the unit selected is always the one stored in
                // settings, not the GUID passed in.
                if(settings.obvaza_defaultunitid != null && sender!= null && sender.GetType() == typeof(Guid))
                {
                    drpDefaultUnit.ClearSelection();
                    foreach (ListItem item in drpDefaultUnit.Items)
                    {
                        
                        if (new Guid(item.Value) == settings.obvaza_defaultunitid.Value)
                        {
                            item.Selected = true;
                            break;
                        }
                    }
                }
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.Detail.InnerText + " =:= " + ex.ToString(), 0, EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                JobHelper.AddLogItem(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString(), 0, EventLogEntryType.Error);
            }
        }

        protected void lnkbtnQProject_Click(object sender, EventArgs e)
        {

            try
            {
                // Passes the same orgname on. With endResponse true the redirect ends the request;
                // if that throws, the catch repeats the redirect without ending the response.
                Response.Redirect("../WEB2/RENRETROSettings.aspx?orgname=" + Request.QueryString["orgname"], true);
            }
            catch
            {
                Response.Redirect("../WEB2/RENRETROSettings.aspx?orgname=" + Request.QueryString["orgname"], false);
            }
        }

        /// <summary>
        /// Probes for the obvaza_customsettings entity with a RetrieveMultiple request. Only a SOAP
        /// fault whose detail contains the entity-not-found text returns false; success, any other
        /// SOAP fault and any other exception all return true.
        /// </summary>
        private bool isRENRETROInstalled(BRIVELIX.WebServiceWrapper.CrmWrapper serviceWrapper)
        {
            // Test Soap Exception
            BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression q = new BRIVELIX.WebServiceWrapper.CrmSdk.QueryExpression();
            q.EntityName = "obvaza_customsettings";
            q.ColumnSet = new BRIVELIX.WebServiceWrapper.CrmSdk.AllColumns();
            BRIVELIX.WebServiceWrapper.CrmSdk.RetrieveMultipleRequest r = new BRIVELIX.WebServiceWrapper.CrmSdk.RetrieveMultipleRequest();
            r.Query = q;
            r.ReturnDynamicEntities = true;
            try
            {
                // The response is discarded; only whether Execute throws matters.
                BRIVELIX.WebServiceWrapper.CrmSdk.RetrieveMultipleResponse multipleResponse = (BRIVELIX.WebServiceWrapper.CrmSdk.RetrieveMultipleResponse)serviceWrapper.crmService.Execute(r);
            }
            catch (System.Web.Services.Protocols.SoapException se)
            {
                if (se.Detail.InnerText.Contains("The entity with a name = 'obvaza_customsettings' was not found"))
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
            return true;
        }
        /// <summary>
        /// Forwards to the link handler with null arguments, which that handler never reads.
        /// </summary>
        protected void imgbtnQProject_Click(object sender, ImageClickEventArgs e)
        {
            this.lnkbtnQProject_Click(null, null);
        }
        /// <summary>
        /// Makes the key editable on a white background; SaveSettings sets it back to read-only
        /// with the pale blue colour.
        /// </summary>
        protected void btnEditKey_Click(object sender, EventArgs e)
        {
            txtKey.ReadOnly = false;
            txtKey.BackColor = System.Drawing.Color.White;
        }
    }



}
