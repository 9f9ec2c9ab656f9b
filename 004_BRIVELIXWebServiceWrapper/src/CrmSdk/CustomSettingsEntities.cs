namespace BRIVELIX.WebServiceWrapper.CrmSdk {
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class obvaza_customsettings : BusinessEntity {
        
        private string obvaza_accountingpackageconnectioninfoField;
        
        private string obvaza_accountingpackageserviceitemField;
        
        private Picklist obvaza_accountingtypeField;
        
        private string obvaza_allotmentbalancetemplateField;
        
        private CrmNumber obvaza_allotmentnoField;
        
        private CrmFloat obvaza_allotmentrateField;
        
        private string obvaza_allotmenttemplateField;
        
        private CrmBoolean obvaza_bimonthlyField;
        
        private CrmBoolean obvaza_biweeklyField;
        
        private string obvaza_casemanageridField;
        
        private string obvaza_casereporttemplateField;
        
        private CrmBoolean obvaza_chkincludenullField;
        
        private string obvaza_cityField;
        
        private string obvaza_companynameField;
        
        private string obvaza_companynoField;
        
        private string obvaza_companynolabelField;
        
        private string obvaza_contracttemplateField;
        
        private string obvaza_countryField;
        
        private string obvaza_crminvoicetemplateField;
        
        private Key obvaza_customsettingsidField;
        
        private CrmDateTime obvaza_datefromField;
        
        private CrmDateTime obvaza_datetoField;
        
        private Lookup obvaza_defaultunitidField;
        
        private string obvaza_escalatoridField;
        
        private CrmBoolean obvaza_fasttrackbillingField;
        
        private string obvaza_faxField;
        
        private string obvaza_googleapikeyField;
        
        private string obvaza_googlemapoptionField;
        
        private CrmNumber obvaza_hdincrementtimeField;
        
        private string obvaza_hdjobnoField;
        
        private CrmNumber obvaza_hdmintimeField;
        
        private string obvaza_helpdeskservicenameField;
        
        private CrmNumber obvaza_ihincrementtimeField;
        
        private string obvaza_ihjobnoField;
        
        private CrmNumber obvaza_ihmintimeField;
        
        private Picklist obvaza_impact1Field;
        
        private Picklist obvaza_impact2Field;
        
        private Picklist obvaza_impact3Field;
        
        private Picklist obvaza_impact4Field;
        
        private string obvaza_inhousedevicehistorytemplateField;
        
        private string obvaza_inhousejobcardtemplateField;
        
        private string obvaza_inhouseservicenameField;
        
        private string obvaza_invoicecustomerField;
        
        private string obvaza_invoicenumberField;
        
        private string obvaza_invoicepreviewtemplateField;
        
        private string obvaza_invoicetemplateField;
        
        private string obvaza_logolocationField;
        
        private CrmBoolean obvaza_mapcheckboxField;
        
        private string obvaza_message1Field;
        
        private CrmNumber obvaza_mintimesheetblockField;
        
        private CrmBoolean obvaza_monthlyField;
        
        private string obvaza_nameField;
        
        private CrmBoolean obvaza_onsitebackdateField;
        
        private Picklist obvaza_onsiteconfirmationField;
        
        private string obvaza_onsitedevicehistorytemplateField;
        
        private string obvaza_onsitejobcardtemplateField;
        
        private string obvaza_onsiteservicenameField;
        
        private CrmNumber obvaza_osincrementtimeField;
        
        private string obvaza_osjobnoField;
        
        private CrmNumber obvaza_osmintimeField;
        
        private string obvaza_outagenoField;
        
        private CrmBoolean obvaza_overtotaltimeField;
        
        private string obvaza_paymentdetailsField;
        
        private string obvaza_pendingjobnoField;
        
        private string obvaza_postcodeField;
        
        private CrmNumber obvaza_productdecimalplacesField;
        
        private string obvaza_rating1Field;
        
        private string obvaza_rating2Field;
        
        private string obvaza_rating3Field;
        
        private string obvaza_rating4Field;
        
        private string obvaza_rating5Field;
        
        private CrmNumber obvaza_remoteincrementtimeField;
        
        private CrmNumber obvaza_remotemintimeField;
        
        private string obvaza_remoteservicenameField;
        
        private string obvaza_reportedtimetypeField;
        
        private Picklist obvaza_responsetime1Field;
        
        private Picklist obvaza_responsetime2Field;
        
        private Picklist obvaza_responsetime3Field;
        
        private Picklist obvaza_responsetime4Field;
        
        private Picklist obvaza_responsetime5Field;
        
        private Picklist obvaza_responsetime6Field;
        
        private Picklist obvaza_responsetime7Field;
        
        private string obvaza_rljobnoField;
        
        private Picklist obvaza_severity1Field;
        
        private Picklist obvaza_severity2Field;
        
        private Picklist obvaza_severity3Field;
        
        private Picklist obvaza_severity4Field;
        
        private CrmBoolean obvaza_sixmonthsField;
        
        private string obvaza_stateField;
        
        private string obvaza_streetaddressField;
        
        private string obvaza_surveyquestion1Field;
        
        private string obvaza_surveyquestion2Field;
        
        private string obvaza_surveyquestion3Field;
        
        private string obvaza_surveyquestion4Field;
        
        private string obvaza_taxlabelField;
        
        private CrmFloat obvaza_taxvalueField;
        
        private string obvaza_telephoneField;
        
        private CrmBoolean obvaza_threemonthsField;
        
        private Lookup obvaza_unitgroupidField;
        
        private CrmBoolean obvaza_usecustomertaxvalueField;
        
        private string obvaza_useridField;
        
        private string obvaza_webmobileaddressField;
        
        private string obvaza_webportaladdressField;
        
        private CrmBoolean obvaza_weeklyField;
        
        private CrmBoolean obvaza_yearlyField;
        
        private CrmBoolean obvaza_zeroinvoiceField;
        
        private Lookup createdbyField;
        
        private CrmDateTime createdonField;
        
        private CrmNumber importsequencenumberField;
        
        private Lookup modifiedbyField;
        
        private CrmDateTime modifiedonField;
        
        private Lookup organizationidField;
        
        private CrmDateTime overriddencreatedonField;
        
        private OBVAZA_CustomSettingsStateInfo statecodeField;
        
        private Status statuscodeField;
        
        /// <remarks/>
        public string obvaza_accountingpackageconnectioninfo {
            get {
                return this.obvaza_accountingpackageconnectioninfoField;
            }
            set {
                this.obvaza_accountingpackageconnectioninfoField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_accountingpackageserviceitem {
            get {
                return this.obvaza_accountingpackageserviceitemField;
            }
            set {
                this.obvaza_accountingpackageserviceitemField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_accountingtype {
            get {
                return this.obvaza_accountingtypeField;
            }
            set {
                this.obvaza_accountingtypeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_allotmentbalancetemplate {
            get {
                return this.obvaza_allotmentbalancetemplateField;
            }
            set {
                this.obvaza_allotmentbalancetemplateField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_allotmentno {
            get {
                return this.obvaza_allotmentnoField;
            }
            set {
                this.obvaza_allotmentnoField = value;
            }
        }
        
        /// <remarks/>
        public CrmFloat obvaza_allotmentrate {
            get {
                return this.obvaza_allotmentrateField;
            }
            set {
                this.obvaza_allotmentrateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_allotmenttemplate {
            get {
                return this.obvaza_allotmenttemplateField;
            }
            set {
                this.obvaza_allotmenttemplateField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_bimonthly {
            get {
                return this.obvaza_bimonthlyField;
            }
            set {
                this.obvaza_bimonthlyField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_biweekly {
            get {
                return this.obvaza_biweeklyField;
            }
            set {
                this.obvaza_biweeklyField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_casemanagerid {
            get {
                return this.obvaza_casemanageridField;
            }
            set {
                this.obvaza_casemanageridField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_casereporttemplate {
            get {
                return this.obvaza_casereporttemplateField;
            }
            set {
                this.obvaza_casereporttemplateField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_chkincludenull {
            get {
                return this.obvaza_chkincludenullField;
            }
            set {
                this.obvaza_chkincludenullField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_city {
            get {
                return this.obvaza_cityField;
            }
            set {
                this.obvaza_cityField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_companyname {
            get {
                return this.obvaza_companynameField;
            }
            set {
                this.obvaza_companynameField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_companyno {
            get {
                return this.obvaza_companynoField;
            }
            set {
                this.obvaza_companynoField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_companynolabel {
            get {
                return this.obvaza_companynolabelField;
            }
            set {
                this.obvaza_companynolabelField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_contracttemplate {
            get {
                return this.obvaza_contracttemplateField;
            }
            set {
                this.obvaza_contracttemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_country {
            get {
                return this.obvaza_countryField;
            }
            set {
                this.obvaza_countryField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_crminvoicetemplate {
            get {
                return this.obvaza_crminvoicetemplateField;
            }
            set {
                this.obvaza_crminvoicetemplateField = value;
            }
        }
        
        /// <remarks/>
        public Key obvaza_customsettingsid {
            get {
                return this.obvaza_customsettingsidField;
            }
            set {
                this.obvaza_customsettingsidField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime obvaza_datefrom {
            get {
                return this.obvaza_datefromField;
            }
            set {
                this.obvaza_datefromField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime obvaza_dateto {
            get {
                return this.obvaza_datetoField;
            }
            set {
                this.obvaza_datetoField = value;
            }
        }
        
        /// <remarks/>
        public Lookup obvaza_defaultunitid {
            get {
                return this.obvaza_defaultunitidField;
            }
            set {
                this.obvaza_defaultunitidField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_escalatorid {
            get {
                return this.obvaza_escalatoridField;
            }
            set {
                this.obvaza_escalatoridField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_fasttrackbilling {
            get {
                return this.obvaza_fasttrackbillingField;
            }
            set {
                this.obvaza_fasttrackbillingField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_fax {
            get {
                return this.obvaza_faxField;
            }
            set {
                this.obvaza_faxField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_googleapikey {
            get {
                return this.obvaza_googleapikeyField;
            }
            set {
                this.obvaza_googleapikeyField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_googlemapoption {
            get {
                return this.obvaza_googlemapoptionField;
            }
            set {
                this.obvaza_googlemapoptionField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_hdincrementtime {
            get {
                return this.obvaza_hdincrementtimeField;
            }
            set {
                this.obvaza_hdincrementtimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_hdjobno {
            get {
                return this.obvaza_hdjobnoField;
            }
            set {
                this.obvaza_hdjobnoField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_hdmintime {
            get {
                return this.obvaza_hdmintimeField;
            }
            set {
                this.obvaza_hdmintimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_helpdeskservicename {
            get {
                return this.obvaza_helpdeskservicenameField;
            }
            set {
                this.obvaza_helpdeskservicenameField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_ihincrementtime {
            get {
                return this.obvaza_ihincrementtimeField;
            }
            set {
                this.obvaza_ihincrementtimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_ihjobno {
            get {
                return this.obvaza_ihjobnoField;
            }
            set {
                this.obvaza_ihjobnoField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_ihmintime {
            get {
                return this.obvaza_ihmintimeField;
            }
            set {
                this.obvaza_ihmintimeField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_impact1 {
            get {
                return this.obvaza_impact1Field;
            }
            set {
                this.obvaza_impact1Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_impact2 {
            get {
                return this.obvaza_impact2Field;
            }
            set {
                this.obvaza_impact2Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_impact3 {
            get {
                return this.obvaza_impact3Field;
            }
            set {
                this.obvaza_impact3Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_impact4 {
            get {
                return this.obvaza_impact4Field;
            }
            set {
                this.obvaza_impact4Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_inhousedevicehistorytemplate {
            get {
                return this.obvaza_inhousedevicehistorytemplateField;
            }
            set {
                this.obvaza_inhousedevicehistorytemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_inhousejobcardtemplate {
            get {
                return this.obvaza_inhousejobcardtemplateField;
            }
            set {
                this.obvaza_inhousejobcardtemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_inhouseservicename {
            get {
                return this.obvaza_inhouseservicenameField;
            }
            set {
                this.obvaza_inhouseservicenameField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_invoicecustomer {
            get {
                return this.obvaza_invoicecustomerField;
            }
            set {
                this.obvaza_invoicecustomerField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_invoicenumber {
            get {
                return this.obvaza_invoicenumberField;
            }
            set {
                this.obvaza_invoicenumberField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_invoicepreviewtemplate {
            get {
                return this.obvaza_invoicepreviewtemplateField;
            }
            set {
                this.obvaza_invoicepreviewtemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_invoicetemplate {
            get {
                return this.obvaza_invoicetemplateField;
            }
            set {
                this.obvaza_invoicetemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_logolocation {
            get {
                return this.obvaza_logolocationField;
            }
            set {
                this.obvaza_logolocationField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_mapcheckbox {
            get {
                return this.obvaza_mapcheckboxField;
            }
            set {
                this.obvaza_mapcheckboxField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_message1 {
            get {
                return this.obvaza_message1Field;
            }
            set {
                this.obvaza_message1Field = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_mintimesheetblock {
            get {
                return this.obvaza_mintimesheetblockField;
            }
            set {
                this.obvaza_mintimesheetblockField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_monthly {
            get {
                return this.obvaza_monthlyField;
            }
            set {
                this.obvaza_monthlyField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_name {
            get {
                return this.obvaza_nameField;
            }
            set {
                this.obvaza_nameField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_onsitebackdate {
            get {
                return this.obvaza_onsitebackdateField;
            }
            set {
                this.obvaza_onsitebackdateField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_onsiteconfirmation {
            get {
                return this.obvaza_onsiteconfirmationField;
            }
            set {
                this.obvaza_onsiteconfirmationField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_onsitedevicehistorytemplate {
            get {
                return this.obvaza_onsitedevicehistorytemplateField;
            }
            set {
                this.obvaza_onsitedevicehistorytemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_onsitejobcardtemplate {
            get {
                return this.obvaza_onsitejobcardtemplateField;
            }
            set {
                this.obvaza_onsitejobcardtemplateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_onsiteservicename {
            get {
                return this.obvaza_onsiteservicenameField;
            }
            set {
                this.obvaza_onsiteservicenameField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_osincrementtime {
            get {
                return this.obvaza_osincrementtimeField;
            }
            set {
                this.obvaza_osincrementtimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_osjobno {
            get {
                return this.obvaza_osjobnoField;
            }
            set {
                this.obvaza_osjobnoField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_osmintime {
            get {
                return this.obvaza_osmintimeField;
            }
            set {
                this.obvaza_osmintimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_outageno {
            get {
                return this.obvaza_outagenoField;
            }
            set {
                this.obvaza_outagenoField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_overtotaltime {
            get {
                return this.obvaza_overtotaltimeField;
            }
            set {
                this.obvaza_overtotaltimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_paymentdetails {
            get {
                return this.obvaza_paymentdetailsField;
            }
            set {
                this.obvaza_paymentdetailsField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_pendingjobno {
            get {
                return this.obvaza_pendingjobnoField;
            }
            set {
                this.obvaza_pendingjobnoField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_postcode {
            get {
                return this.obvaza_postcodeField;
            }
            set {
                this.obvaza_postcodeField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_productdecimalplaces {
            get {
                return this.obvaza_productdecimalplacesField;
            }
            set {
                this.obvaza_productdecimalplacesField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_rating1 {
            get {
                return this.obvaza_rating1Field;
            }
            set {
                this.obvaza_rating1Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_rating2 {
            get {
                return this.obvaza_rating2Field;
            }
            set {
                this.obvaza_rating2Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_rating3 {
            get {
                return this.obvaza_rating3Field;
            }
            set {
                this.obvaza_rating3Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_rating4 {
            get {
                return this.obvaza_rating4Field;
            }
            set {
                this.obvaza_rating4Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_rating5 {
            get {
                return this.obvaza_rating5Field;
            }
            set {
                this.obvaza_rating5Field = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_remoteincrementtime {
            get {
                return this.obvaza_remoteincrementtimeField;
            }
            set {
                this.obvaza_remoteincrementtimeField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber obvaza_remotemintime {
            get {
                return this.obvaza_remotemintimeField;
            }
            set {
                this.obvaza_remotemintimeField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_remoteservicename {
            get {
                return this.obvaza_remoteservicenameField;
            }
            set {
                this.obvaza_remoteservicenameField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_reportedtimetype {
            get {
                return this.obvaza_reportedtimetypeField;
            }
            set {
                this.obvaza_reportedtimetypeField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime1 {
            get {
                return this.obvaza_responsetime1Field;
            }
            set {
                this.obvaza_responsetime1Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime2 {
            get {
                return this.obvaza_responsetime2Field;
            }
            set {
                this.obvaza_responsetime2Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime3 {
            get {
                return this.obvaza_responsetime3Field;
            }
            set {
                this.obvaza_responsetime3Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime4 {
            get {
                return this.obvaza_responsetime4Field;
            }
            set {
                this.obvaza_responsetime4Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime5 {
            get {
                return this.obvaza_responsetime5Field;
            }
            set {
                this.obvaza_responsetime5Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime6 {
            get {
                return this.obvaza_responsetime6Field;
            }
            set {
                this.obvaza_responsetime6Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_responsetime7 {
            get {
                return this.obvaza_responsetime7Field;
            }
            set {
                this.obvaza_responsetime7Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_rljobno {
            get {
                return this.obvaza_rljobnoField;
            }
            set {
                this.obvaza_rljobnoField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_severity1 {
            get {
                return this.obvaza_severity1Field;
            }
            set {
                this.obvaza_severity1Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_severity2 {
            get {
                return this.obvaza_severity2Field;
            }
            set {
                this.obvaza_severity2Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_severity3 {
            get {
                return this.obvaza_severity3Field;
            }
            set {
                this.obvaza_severity3Field = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_severity4 {
            get {
                return this.obvaza_severity4Field;
            }
            set {
                this.obvaza_severity4Field = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_sixmonths {
            get {
                return this.obvaza_sixmonthsField;
            }
            set {
                this.obvaza_sixmonthsField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_state {
            get {
                return this.obvaza_stateField;
            }
            set {
                this.obvaza_stateField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_streetaddress {
            get {
                return this.obvaza_streetaddressField;
            }
            set {
                this.obvaza_streetaddressField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_surveyquestion1 {
            get {
                return this.obvaza_surveyquestion1Field;
            }
            set {
                this.obvaza_surveyquestion1Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_surveyquestion2 {
            get {
                return this.obvaza_surveyquestion2Field;
            }
            set {
                this.obvaza_surveyquestion2Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_surveyquestion3 {
            get {
                return this.obvaza_surveyquestion3Field;
            }
            set {
                this.obvaza_surveyquestion3Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_surveyquestion4 {
            get {
                return this.obvaza_surveyquestion4Field;
            }
            set {
                this.obvaza_surveyquestion4Field = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_taxlabel {
            get {
                return this.obvaza_taxlabelField;
            }
            set {
                this.obvaza_taxlabelField = value;
            }
        }
        
        /// <remarks/>
        public CrmFloat obvaza_taxvalue {
            get {
                return this.obvaza_taxvalueField;
            }
            set {
                this.obvaza_taxvalueField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_telephone {
            get {
                return this.obvaza_telephoneField;
            }
            set {
                this.obvaza_telephoneField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_threemonths {
            get {
                return this.obvaza_threemonthsField;
            }
            set {
                this.obvaza_threemonthsField = value;
            }
        }
        
        /// <remarks/>
        public Lookup obvaza_unitgroupid {
            get {
                return this.obvaza_unitgroupidField;
            }
            set {
                this.obvaza_unitgroupidField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_usecustomertaxvalue {
            get {
                return this.obvaza_usecustomertaxvalueField;
            }
            set {
                this.obvaza_usecustomertaxvalueField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_userid {
            get {
                return this.obvaza_useridField;
            }
            set {
                this.obvaza_useridField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_webmobileaddress {
            get {
                return this.obvaza_webmobileaddressField;
            }
            set {
                this.obvaza_webmobileaddressField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_webportaladdress {
            get {
                return this.obvaza_webportaladdressField;
            }
            set {
                this.obvaza_webportaladdressField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_weekly {
            get {
                return this.obvaza_weeklyField;
            }
            set {
                this.obvaza_weeklyField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_yearly {
            get {
                return this.obvaza_yearlyField;
            }
            set {
                this.obvaza_yearlyField = value;
            }
        }
        
        /// <remarks/>
        public CrmBoolean obvaza_zeroinvoice {
            get {
                return this.obvaza_zeroinvoiceField;
            }
            set {
                this.obvaza_zeroinvoiceField = value;
            }
        }
        
        /// <remarks/>
        public Lookup createdby {
            get {
                return this.createdbyField;
            }
            set {
                this.createdbyField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime createdon {
            get {
                return this.createdonField;
            }
            set {
                this.createdonField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber importsequencenumber {
            get {
                return this.importsequencenumberField;
            }
            set {
                this.importsequencenumberField = value;
            }
        }
        
        /// <remarks/>
        public Lookup modifiedby {
            get {
                return this.modifiedbyField;
            }
            set {
                this.modifiedbyField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime modifiedon {
            get {
                return this.modifiedonField;
            }
            set {
                this.modifiedonField = value;
            }
        }
        
        /// <remarks/>
        public Lookup organizationid {
            get {
                return this.organizationidField;
            }
            set {
                this.organizationidField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime overriddencreatedon {
            get {
                return this.overriddencreatedonField;
            }
            set {
                this.overriddencreatedonField = value;
            }
        }
        
        /// <remarks/>
        public OBVAZA_CustomSettingsStateInfo statecode {
            get {
                return this.statecodeField;
            }
            set {
                this.statecodeField = value;
            }
        }
        
        /// <remarks/>
        public Status statuscode {
            get {
                return this.statuscodeField;
            }
            set {
                this.statuscodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class OBVAZA_CustomSettingsStateInfo {
        
        private string formattedvalueField;
        
        private OBVAZA_CustomSettingsState valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string formattedvalue {
            get {
                return this.formattedvalueField;
            }
            set {
                this.formattedvalueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public OBVAZA_CustomSettingsState Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class obvaza_customersatisfactionsurvey : BusinessEntity {
        
        private Lookup obvaza_accountidField;
        
        private string obvaza_additionalcommentsField;
        
        private Lookup obvaza_caseidField;
        
        private Key obvaza_customersatisfactionsurveyidField;
        
        private CrmDateTime obvaza_firstsubmitField;
        
        private string obvaza_nameField;
        
        private Picklist obvaza_q1promptnessField;
        
        private Picklist obvaza_q2completenessField;
        
        private Picklist obvaza_q3technicalqualityaccuracyField;
        
        private Picklist obvaza_q4courtesyandprofessionalismField;
        
        private Lookup createdbyField;
        
        private CrmDateTime createdonField;
        
        private CrmNumber importsequencenumberField;
        
        private Lookup modifiedbyField;
        
        private CrmDateTime modifiedonField;
        
        private CrmDateTime overriddencreatedonField;
        
        private Owner owneridField;
        
        private Lookup owningbusinessunitField;
        
        private OBVAZA_customersatisfactionsurveyStateInfo statecodeField;
        
        private Status statuscodeField;
        
        private CrmNumber timezoneruleversionnumberField;
        
        private CrmNumber utcconversiontimezonecodeField;
        
        /// <remarks/>
        public Lookup obvaza_accountid {
            get {
                return this.obvaza_accountidField;
            }
            set {
                this.obvaza_accountidField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_additionalcomments {
            get {
                return this.obvaza_additionalcommentsField;
            }
            set {
                this.obvaza_additionalcommentsField = value;
            }
        }
        
        /// <remarks/>
        public Lookup obvaza_caseid {
            get {
                return this.obvaza_caseidField;
            }
            set {
                this.obvaza_caseidField = value;
            }
        }
        
        /// <remarks/>
        public Key obvaza_customersatisfactionsurveyid {
            get {
                return this.obvaza_customersatisfactionsurveyidField;
            }
            set {
                this.obvaza_customersatisfactionsurveyidField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime obvaza_firstsubmit {
            get {
                return this.obvaza_firstsubmitField;
            }
            set {
                this.obvaza_firstsubmitField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_name {
            get {
                return this.obvaza_nameField;
            }
            set {
                this.obvaza_nameField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_q1promptness {
            get {
                return this.obvaza_q1promptnessField;
            }
            set {
                this.obvaza_q1promptnessField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_q2completeness {
            get {
                return this.obvaza_q2completenessField;
            }
            set {
                this.obvaza_q2completenessField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_q3technicalqualityaccuracy {
            get {
                return this.obvaza_q3technicalqualityaccuracyField;
            }
            set {
                this.obvaza_q3technicalqualityaccuracyField = value;
            }
        }
        
        /// <remarks/>
        public Picklist obvaza_q4courtesyandprofessionalism {
            get {
                return this.obvaza_q4courtesyandprofessionalismField;
            }
            set {
                this.obvaza_q4courtesyandprofessionalismField = value;
            }
        }
        
        /// <remarks/>
        public Lookup createdby {
            get {
                return this.createdbyField;
            }
            set {
                this.createdbyField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime createdon {
            get {
                return this.createdonField;
            }
            set {
                this.createdonField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber importsequencenumber {
            get {
                return this.importsequencenumberField;
            }
            set {
                this.importsequencenumberField = value;
            }
        }
        
        /// <remarks/>
        public Lookup modifiedby {
            get {
                return this.modifiedbyField;
            }
            set {
                this.modifiedbyField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime modifiedon {
            get {
                return this.modifiedonField;
            }
            set {
                this.modifiedonField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime overriddencreatedon {
            get {
                return this.overriddencreatedonField;
            }
            set {
                this.overriddencreatedonField = value;
            }
        }
        
        /// <remarks/>
        public Owner ownerid {
            get {
                return this.owneridField;
            }
            set {
                this.owneridField = value;
            }
        }
        
        /// <remarks/>
        public Lookup owningbusinessunit {
            get {
                return this.owningbusinessunitField;
            }
            set {
                this.owningbusinessunitField = value;
            }
        }
        
        /// <remarks/>
        public OBVAZA_customersatisfactionsurveyStateInfo statecode {
            get {
                return this.statecodeField;
            }
            set {
                this.statecodeField = value;
            }
        }
        
        /// <remarks/>
        public Status statuscode {
            get {
                return this.statuscodeField;
            }
            set {
                this.statuscodeField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber timezoneruleversionnumber {
            get {
                return this.timezoneruleversionnumberField;
            }
            set {
                this.timezoneruleversionnumberField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber utcconversiontimezonecode {
            get {
                return this.utcconversiontimezonecodeField;
            }
            set {
                this.utcconversiontimezonecodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class OBVAZA_customersatisfactionsurveyStateInfo {
        
        private string formattedvalueField;
        
        private OBVAZA_customersatisfactionsurveyState valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string formattedvalue {
            get {
                return this.formattedvalueField;
            }
            set {
                this.formattedvalueField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public OBVAZA_customersatisfactionsurveyState Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class obvaza_courier : BusinessEntity {
        
        private string obvaza_accountnoField;
        
        private string obvaza_contactpersonField;
        
        private Key obvaza_courieridField;
        
        private string obvaza_emailField;
        
        private string obvaza_faxField;
        
        private string obvaza_nameField;
        
        private string obvaza_phoneField;
        
        private string obvaza_websiteField;
        
        private Lookup createdbyField;
        
        private CrmDateTime createdonField;
        
        private CrmNumber importsequencenumberField;
        
        private Lookup modifiedbyField;
        
        private CrmDateTime modifiedonField;
        
        private Lookup organizationidField;
        
        private CrmDateTime overriddencreatedonField;
        
        private OBVAZA_CourierStateInfo statecodeField;
        
        private Status statuscodeField;
        
        /// <remarks/>
        public string obvaza_accountno {
            get {
                return this.obvaza_accountnoField;
            }
            set {
                this.obvaza_accountnoField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_contactperson {
            get {
                return this.obvaza_contactpersonField;
            }
            set {
                this.obvaza_contactpersonField = value;
            }
        }
        
        /// <remarks/>
        public Key obvaza_courierid {
            get {
                return this.obvaza_courieridField;
            }
            set {
                this.obvaza_courieridField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_email {
            get {
                return this.obvaza_emailField;
            }
            set {
                this.obvaza_emailField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_fax {
            get {
                return this.obvaza_faxField;
            }
            set {
                this.obvaza_faxField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_name {
            get {
                return this.obvaza_nameField;
            }
            set {
                this.obvaza_nameField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_phone {
            get {
                return this.obvaza_phoneField;
            }
            set {
                this.obvaza_phoneField = value;
            }
        }
        
        /// <remarks/>
        public string obvaza_website {
            get {
                return this.obvaza_websiteField;
            }
            set {
                this.obvaza_websiteField = value;
            }
        }
        
        /// <remarks/>
        public Lookup createdby {
            get {
                return this.createdbyField;
            }
            set {
                this.createdbyField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime createdon {
            get {
                return this.createdonField;
            }
            set {
                this.createdonField = value;
            }
        }
        
        /// <remarks/>
        public CrmNumber importsequencenumber {
            get {
                return this.importsequencenumberField;
            }
            set {
                this.importsequencenumberField = value;
            }
        }
        
        /// <remarks/>
        public Lookup modifiedby {
            get {
                return this.modifiedbyField;
            }
            set {
                this.modifiedbyField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime modifiedon {
            get {
                return this.modifiedonField;
            }
            set {
                this.modifiedonField = value;
            }
        }
        
        /// <remarks/>
        public Lookup organizationid {
            get {
                return this.organizationidField;
            }
            set {
                this.organizationidField = value;
            }
        }
        
        /// <remarks/>
        public CrmDateTime overriddencreatedon {
            get {
                return this.overriddencreatedonField;
            }
            set {
                this.overriddencreatedonField = value;
            }
        }
        
        /// <remarks/>
        public OBVAZA_CourierStateInfo statecode {
            get {
                return this.statecodeField;
            }
            set {
                this.statecodeField = value;
            }
        }
        
        /// <remarks/>
        public Status statuscode {
            get {
                return this.statuscodeField;
            }
            set {
                this.statuscodeField = value;
            }
        }
    }
}
