namespace BRIVELIX.WebServiceWrapper.CrmSdk {
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class obvaza_hwdevice : BusinessEntity {
        
        private Lookup obvaza_accountidField;
        
        private string obvaza_activationField;
        
        private string obvaza_antivirussoftwareField;
        
        private string obvaza_application1Field;
        
        private string obvaza_application2Field;
        
        private string obvaza_application3Field;
        
        private CrmBoolean obvaza_aspartsField;
        
        private Picklist obvaza_backuptypeField;
        
        private string obvaza_buildingField;
        
        private CrmBoolean obvaza_changerField;
        
        private Picklist obvaza_computertypeField;
        
        private string obvaza_configurationdetailsField;
        
        private string obvaza_configurationtypeField;
        
        private string obvaza_connectiontypeField;
        
        private Lookup obvaza_contactidField;
        
        private string obvaza_contractlineidField;
        
        private string obvaza_contractlinenameField;
        
        private string obvaza_cpuField;
        
        private Picklist obvaza_cpuqtyField;
        
        private CrmFloat obvaza_creditallotmentsField;
        
        private string obvaza_departmentField;
        
        private string obvaza_descriptionField;
        
        private Picklist obvaza_desktoposField;
        
        private string obvaza_detailsField;
        
        private string obvaza_dialupnumberField;
        
        private Lookup obvaza_distributoridField;
        
        private string obvaza_distributorinvoicenoField;
        
        private Picklist obvaza_exchangeField;
        
        private string obvaza_extendedwarrantydetailsField;
        
        private string obvaza_externalipaddress1Field;
        
        private string obvaza_fiberField;
        
        private Picklist obvaza_formfactorField;
        
        private string obvaza_harddiskField;
        
        private CrmNumber obvaza_harddiskqtyField;
        
        private string obvaza_hostnameField;
        
        private Key obvaza_hwdeviceidField;
        
        private CrmBoolean obvaza_internetenabledField;
        
        private string obvaza_ipaddress1Field;
        
        private string obvaza_ispaccountnameField;
        
        private string obvaza_ispnameField;
        
        private string obvaza_isptelephoneField;
        
        private string obvaza_locationField;
        
        private string obvaza_macaddressField;
        
        private string obvaza_manufacturerField;
        
        private string obvaza_medianameField;
        
        private string obvaza_mediaproductcodeField;
        
        private string obvaza_modeltypeField;
        
        private string obvaza_monitorField;
        
        private string obvaza_nameField;
        
        private string obvaza_networktypeField;
        
        private CrmNumber obvaza_nooftapesField;
        
        private string obvaza_nwmaplocationField;
        
        private string obvaza_nwpasswordField;
        
        private string obvaza_nwusernameField;
        
        private string obvaza_osField;
        
        private string obvaza_parallelField;
        
        private string obvaza_pincodeField;
        
        private string obvaza_pop3connectorField;
        
        private CrmNumber obvaza_portqty1Field;
        
        private CrmNumber obvaza_portqty2Field;
        
        private CrmNumber obvaza_portqty3Field;
        
        private string obvaza_portsField;
        
        private string obvaza_porttype1Field;
        
        private string obvaza_porttype2Field;
        
        private string obvaza_porttype3Field;
        
        private string obvaza_productcodeField;
        
        private string obvaza_productkey1Field;
        
        private string obvaza_productkey2Field;
        
        private string obvaza_productkey3Field;
        
        private string obvaza_productkey4Field;
        
        private CrmDateTime obvaza_purchasedateField;
        
        private string obvaza_purchaseordernoField;
        
        private Picklist obvaza_raidField;
        
        private string obvaza_ramField;
        
        private Picklist obvaza_roleField;
        
        private string obvaza_roomField;
        
        private string obvaza_serialField;
        
        private string obvaza_serialnoField;
        
        private Picklist obvaza_serverosField;
        
        private CrmFloat obvaza_servicelevelfactorField;
        
        private string obvaza_settingField;
        
        private CrmFloat obvaza_sizeField;
        
        private string obvaza_smtpconnectorField;
        
        private string obvaza_spamsoftwareField;
        
        private Picklist obvaza_sqlField;
        
        private string obvaza_sqlpasswordField;
        
        private string obvaza_sqlusernameField;
        
        private string obvaza_subnetmaskField;
        
        private string obvaza_trucksisdnField;
        
        private string obvaza_trunkspstnField;
        
        private string obvaza_trunkssipField;
        
        private Picklist obvaza_typeField;
        
        private string obvaza_usbField;
        
        private string obvaza_warrantycoverageField;
        
        private string obvaza_warrantyidentifierField;
        
        private string obvaza_warrantynameField;
        
        private Picklist obvaza_warrantyperiod1Field;
        
        private Picklist obvaza_warrantyperiod2Field;
        
        private string obvaza_warrantyproductcodeField;
        
        private CrmDateTime obvaza_warrantyrenewaldateField;
        
        private string obvaza_warrantyservicelevel1Field;
        
        private string obvaza_warrantyservicelevel2Field;
        
        private string obvaza_webinterfaceField;
        
        private CrmBoolean obvaza_wirelessField;
        
        private string obvaza_wirelessssidField;
        
        private Lookup createdbyField;
        
        private CrmDateTime createdonField;
        
        private CrmNumber importsequencenumberField;
        
        private Lookup modifiedbyField;
        
        private CrmDateTime modifiedonField;
        
        private Lookup organizationidField;
        
        private CrmDateTime overriddencreatedonField;
        
        private OBVAZA_HWDeviceStateInfo statecodeField;
        
        private Status statuscodeField;
        
        public Lookup obvaza_accountid {
            get {
                return this.obvaza_accountidField;
            }
            set {
                this.obvaza_accountidField = value;
            }
        }
        
        public string obvaza_activation {
            get {
                return this.obvaza_activationField;
            }
            set {
                this.obvaza_activationField = value;
            }
        }
        
        public string obvaza_antivirussoftware {
            get {
                return this.obvaza_antivirussoftwareField;
            }
            set {
                this.obvaza_antivirussoftwareField = value;
            }
        }
        
        public string obvaza_application1 {
            get {
                return this.obvaza_application1Field;
            }
            set {
                this.obvaza_application1Field = value;
            }
        }
        
        public string obvaza_application2 {
            get {
                return this.obvaza_application2Field;
            }
            set {
                this.obvaza_application2Field = value;
            }
        }
        
        public string obvaza_application3 {
            get {
                return this.obvaza_application3Field;
            }
            set {
                this.obvaza_application3Field = value;
            }
        }
        
        public CrmBoolean obvaza_asparts {
            get {
                return this.obvaza_aspartsField;
            }
            set {
                this.obvaza_aspartsField = value;
            }
        }
        
        public Picklist obvaza_backuptype {
            get {
                return this.obvaza_backuptypeField;
            }
            set {
                this.obvaza_backuptypeField = value;
            }
        }
        
        public string obvaza_building {
            get {
                return this.obvaza_buildingField;
            }
            set {
                this.obvaza_buildingField = value;
            }
        }
        
        public CrmBoolean obvaza_changer {
            get {
                return this.obvaza_changerField;
            }
            set {
                this.obvaza_changerField = value;
            }
        }
        
        public Picklist obvaza_computertype {
            get {
                return this.obvaza_computertypeField;
            }
            set {
                this.obvaza_computertypeField = value;
            }
        }
        
        public string obvaza_configurationdetails {
            get {
                return this.obvaza_configurationdetailsField;
            }
            set {
                this.obvaza_configurationdetailsField = value;
            }
        }
        
        public string obvaza_configurationtype {
            get {
                return this.obvaza_configurationtypeField;
            }
            set {
                this.obvaza_configurationtypeField = value;
            }
        }
        
        public string obvaza_connectiontype {
            get {
                return this.obvaza_connectiontypeField;
            }
            set {
                this.obvaza_connectiontypeField = value;
            }
        }
        
        public Lookup obvaza_contactid {
            get {
                return this.obvaza_contactidField;
            }
            set {
                this.obvaza_contactidField = value;
            }
        }
        
        public string obvaza_contractlineid {
            get {
                return this.obvaza_contractlineidField;
            }
            set {
                this.obvaza_contractlineidField = value;
            }
        }
        
        public string obvaza_contractlinename {
            get {
                return this.obvaza_contractlinenameField;
            }
            set {
                this.obvaza_contractlinenameField = value;
            }
        }
        
        public string obvaza_cpu {
            get {
                return this.obvaza_cpuField;
            }
            set {
                this.obvaza_cpuField = value;
            }
        }
        
        public Picklist obvaza_cpuqty {
            get {
                return this.obvaza_cpuqtyField;
            }
            set {
                this.obvaza_cpuqtyField = value;
            }
        }
        
        public CrmFloat obvaza_creditallotments {
            get {
                return this.obvaza_creditallotmentsField;
            }
            set {
                this.obvaza_creditallotmentsField = value;
            }
        }
        
        public string obvaza_department {
            get {
                return this.obvaza_departmentField;
            }
            set {
                this.obvaza_departmentField = value;
            }
        }
        
        public string obvaza_description {
            get {
                return this.obvaza_descriptionField;
            }
            set {
                this.obvaza_descriptionField = value;
            }
        }
        
        public Picklist obvaza_desktopos {
            get {
                return this.obvaza_desktoposField;
            }
            set {
                this.obvaza_desktoposField = value;
            }
        }
        
        public string obvaza_details {
            get {
                return this.obvaza_detailsField;
            }
            set {
                this.obvaza_detailsField = value;
            }
        }
        
        public string obvaza_dialupnumber {
            get {
                return this.obvaza_dialupnumberField;
            }
            set {
                this.obvaza_dialupnumberField = value;
            }
        }
        
        public Lookup obvaza_distributorid {
            get {
                return this.obvaza_distributoridField;
            }
            set {
                this.obvaza_distributoridField = value;
            }
        }
        
        public string obvaza_distributorinvoiceno {
            get {
                return this.obvaza_distributorinvoicenoField;
            }
            set {
                this.obvaza_distributorinvoicenoField = value;
            }
        }
        
        public Picklist obvaza_exchange {
            get {
                return this.obvaza_exchangeField;
            }
            set {
                this.obvaza_exchangeField = value;
            }
        }
        
        public string obvaza_extendedwarrantydetails {
            get {
                return this.obvaza_extendedwarrantydetailsField;
            }
            set {
                this.obvaza_extendedwarrantydetailsField = value;
            }
        }
        
        public string obvaza_externalipaddress1 {
            get {
                return this.obvaza_externalipaddress1Field;
            }
            set {
                this.obvaza_externalipaddress1Field = value;
            }
        }
        
        public string obvaza_fiber {
            get {
                return this.obvaza_fiberField;
            }
            set {
                this.obvaza_fiberField = value;
            }
        }
        
        public Picklist obvaza_formfactor {
            get {
                return this.obvaza_formfactorField;
            }
            set {
                this.obvaza_formfactorField = value;
            }
        }
        
        public string obvaza_harddisk {
            get {
                return this.obvaza_harddiskField;
            }
            set {
                this.obvaza_harddiskField = value;
            }
        }
        
        public CrmNumber obvaza_harddiskqty {
            get {
                return this.obvaza_harddiskqtyField;
            }
            set {
                this.obvaza_harddiskqtyField = value;
            }
        }
        
        public string obvaza_hostname {
            get {
                return this.obvaza_hostnameField;
            }
            set {
                this.obvaza_hostnameField = value;
            }
        }
        
        public Key obvaza_hwdeviceid {
            get {
                return this.obvaza_hwdeviceidField;
            }
            set {
                this.obvaza_hwdeviceidField = value;
            }
        }
        
        public CrmBoolean obvaza_internetenabled {
            get {
                return this.obvaza_internetenabledField;
            }
            set {
                this.obvaza_internetenabledField = value;
            }
        }
        
        public string obvaza_ipaddress1 {
            get {
                return this.obvaza_ipaddress1Field;
            }
            set {
                this.obvaza_ipaddress1Field = value;
            }
        }
        
        public string obvaza_ispaccountname {
            get {
                return this.obvaza_ispaccountnameField;
            }
            set {
                this.obvaza_ispaccountnameField = value;
            }
        }
        
        public string obvaza_ispname {
            get {
                return this.obvaza_ispnameField;
            }
            set {
                this.obvaza_ispnameField = value;
            }
        }
        
        public string obvaza_isptelephone {
            get {
                return this.obvaza_isptelephoneField;
            }
            set {
                this.obvaza_isptelephoneField = value;
            }
        }
        
        public string obvaza_location {
            get {
                return this.obvaza_locationField;
            }
            set {
                this.obvaza_locationField = value;
            }
        }
        
        public string obvaza_macaddress {
            get {
                return this.obvaza_macaddressField;
            }
            set {
                this.obvaza_macaddressField = value;
            }
        }
        
        public string obvaza_manufacturer {
            get {
                return this.obvaza_manufacturerField;
            }
            set {
                this.obvaza_manufacturerField = value;
            }
        }
        
        public string obvaza_medianame {
            get {
                return this.obvaza_medianameField;
            }
            set {
                this.obvaza_medianameField = value;
            }
        }
        
        public string obvaza_mediaproductcode {
            get {
                return this.obvaza_mediaproductcodeField;
            }
            set {
                this.obvaza_mediaproductcodeField = value;
            }
        }
        
        public string obvaza_modeltype {
            get {
                return this.obvaza_modeltypeField;
            }
            set {
                this.obvaza_modeltypeField = value;
            }
        }
        
        public string obvaza_monitor {
            get {
                return this.obvaza_monitorField;
            }
            set {
                this.obvaza_monitorField = value;
            }
        }
        
        public string obvaza_name {
            get {
                return this.obvaza_nameField;
            }
            set {
                this.obvaza_nameField = value;
            }
        }
        
        public string obvaza_networktype {
            get {
                return this.obvaza_networktypeField;
            }
            set {
                this.obvaza_networktypeField = value;
            }
        }
        
        public CrmNumber obvaza_nooftapes {
            get {
                return this.obvaza_nooftapesField;
            }
            set {
                this.obvaza_nooftapesField = value;
            }
        }
        
        public string obvaza_nwmaplocation {
            get {
                return this.obvaza_nwmaplocationField;
            }
            set {
                this.obvaza_nwmaplocationField = value;
            }
        }
        
        public string obvaza_nwpassword {
            get {
                return this.obvaza_nwpasswordField;
            }
            set {
                this.obvaza_nwpasswordField = value;
            }
        }
        
        public string obvaza_nwusername {
            get {
                return this.obvaza_nwusernameField;
            }
            set {
                this.obvaza_nwusernameField = value;
            }
        }
        
        public string obvaza_os {
            get {
                return this.obvaza_osField;
            }
            set {
                this.obvaza_osField = value;
            }
        }
        
        public string obvaza_parallel {
            get {
                return this.obvaza_parallelField;
            }
            set {
                this.obvaza_parallelField = value;
            }
        }
        
        public string obvaza_pincode {
            get {
                return this.obvaza_pincodeField;
            }
            set {
                this.obvaza_pincodeField = value;
            }
        }
        
        public string obvaza_pop3connector {
            get {
                return this.obvaza_pop3connectorField;
            }
            set {
                this.obvaza_pop3connectorField = value;
            }
        }
        
        public CrmNumber obvaza_portqty1 {
            get {
                return this.obvaza_portqty1Field;
            }
            set {
                this.obvaza_portqty1Field = value;
            }
        }
        
        public CrmNumber obvaza_portqty2 {
            get {
                return this.obvaza_portqty2Field;
            }
            set {
                this.obvaza_portqty2Field = value;
            }
        }
        
        public CrmNumber obvaza_portqty3 {
            get {
                return this.obvaza_portqty3Field;
            }
            set {
                this.obvaza_portqty3Field = value;
            }
        }
        
        public string obvaza_ports {
            get {
                return this.obvaza_portsField;
            }
            set {
                this.obvaza_portsField = value;
            }
        }
        
        public string obvaza_porttype1 {
            get {
                return this.obvaza_porttype1Field;
            }
            set {
                this.obvaza_porttype1Field = value;
            }
        }
        
        public string obvaza_porttype2 {
            get {
                return this.obvaza_porttype2Field;
            }
            set {
                this.obvaza_porttype2Field = value;
            }
        }
        
        public string obvaza_porttype3 {
            get {
                return this.obvaza_porttype3Field;
            }
            set {
                this.obvaza_porttype3Field = value;
            }
        }
        
        public string obvaza_productcode {
            get {
                return this.obvaza_productcodeField;
            }
            set {
                this.obvaza_productcodeField = value;
            }
        }
        
        public string obvaza_productkey1 {
            get {
                return this.obvaza_productkey1Field;
            }
            set {
                this.obvaza_productkey1Field = value;
            }
        }
        
        public string obvaza_productkey2 {
            get {
                return this.obvaza_productkey2Field;
            }
            set {
                this.obvaza_productkey2Field = value;
            }
        }
        
        public string obvaza_productkey3 {
            get {
                return this.obvaza_productkey3Field;
            }
            set {
                this.obvaza_productkey3Field = value;
            }
        }
        
        public string obvaza_productkey4 {
            get {
                return this.obvaza_productkey4Field;
            }
            set {
                this.obvaza_productkey4Field = value;
            }
        }
        
        public CrmDateTime obvaza_purchasedate {
            get {
                return this.obvaza_purchasedateField;
            }
            set {
                this.obvaza_purchasedateField = value;
            }
        }
        
        public string obvaza_purchaseorderno {
            get {
                return this.obvaza_purchaseordernoField;
            }
            set {
                this.obvaza_purchaseordernoField = value;
            }
        }
        
        public Picklist obvaza_raid {
            get {
                return this.obvaza_raidField;
            }
            set {
                this.obvaza_raidField = value;
            }
        }
        
        public string obvaza_ram {
            get {
                return this.obvaza_ramField;
            }
            set {
                this.obvaza_ramField = value;
            }
        }
        
        public Picklist obvaza_role {
            get {
                return this.obvaza_roleField;
            }
            set {
                this.obvaza_roleField = value;
            }
        }
        
        public string obvaza_room {
            get {
                return this.obvaza_roomField;
            }
            set {
                this.obvaza_roomField = value;
            }
        }
        
        public string obvaza_serial {
            get {
                return this.obvaza_serialField;
            }
            set {
                this.obvaza_serialField = value;
            }
        }
        
        public string obvaza_serialno {
            get {
                return this.obvaza_serialnoField;
            }
            set {
                this.obvaza_serialnoField = value;
            }
        }
        
        public Picklist obvaza_serveros {
            get {
                return this.obvaza_serverosField;
            }
            set {
                this.obvaza_serverosField = value;
            }
        }
        
        public CrmFloat obvaza_servicelevelfactor {
            get {
                return this.obvaza_servicelevelfactorField;
            }
            set {
                this.obvaza_servicelevelfactorField = value;
            }
        }
        
        public string obvaza_setting {
            get {
                return this.obvaza_settingField;
            }
            set {
                this.obvaza_settingField = value;
            }
        }
        
        public CrmFloat obvaza_size {
            get {
                return this.obvaza_sizeField;
            }
            set {
                this.obvaza_sizeField = value;
            }
        }
        
        public string obvaza_smtpconnector {
            get {
                return this.obvaza_smtpconnectorField;
            }
            set {
                this.obvaza_smtpconnectorField = value;
            }
        }
        
        public string obvaza_spamsoftware {
            get {
                return this.obvaza_spamsoftwareField;
            }
            set {
                this.obvaza_spamsoftwareField = value;
            }
        }
        
        public Picklist obvaza_sql {
            get {
                return this.obvaza_sqlField;
            }
            set {
                this.obvaza_sqlField = value;
            }
        }
        
        public string obvaza_sqlpassword {
            get {
                return this.obvaza_sqlpasswordField;
            }
            set {
                this.obvaza_sqlpasswordField = value;
            }
        }
        
        public string obvaza_sqlusername {
            get {
                return this.obvaza_sqlusernameField;
            }
            set {
                this.obvaza_sqlusernameField = value;
            }
        }
        
        public string obvaza_subnetmask {
            get {
                return this.obvaza_subnetmaskField;
            }
            set {
                this.obvaza_subnetmaskField = value;
            }
        }
        
        public string obvaza_trucksisdn {
            get {
                return this.obvaza_trucksisdnField;
            }
            set {
                this.obvaza_trucksisdnField = value;
            }
        }
        
        public string obvaza_trunkspstn {
            get {
                return this.obvaza_trunkspstnField;
            }
            set {
                this.obvaza_trunkspstnField = value;
            }
        }
        
        public string obvaza_trunkssip {
            get {
                return this.obvaza_trunkssipField;
            }
            set {
                this.obvaza_trunkssipField = value;
            }
        }
        
        public Picklist obvaza_type {
            get {
                return this.obvaza_typeField;
            }
            set {
                this.obvaza_typeField = value;
            }
        }
        
        public string obvaza_usb {
            get {
                return this.obvaza_usbField;
            }
            set {
                this.obvaza_usbField = value;
            }
        }
        
        public string obvaza_warrantycoverage {
            get {
                return this.obvaza_warrantycoverageField;
            }
            set {
                this.obvaza_warrantycoverageField = value;
            }
        }
        
        public string obvaza_warrantyidentifier {
            get {
                return this.obvaza_warrantyidentifierField;
            }
            set {
                this.obvaza_warrantyidentifierField = value;
            }
        }
        
        public string obvaza_warrantyname {
            get {
                return this.obvaza_warrantynameField;
            }
            set {
                this.obvaza_warrantynameField = value;
            }
        }
        
        public Picklist obvaza_warrantyperiod1 {
            get {
                return this.obvaza_warrantyperiod1Field;
            }
            set {
                this.obvaza_warrantyperiod1Field = value;
            }
        }
        
        public Picklist obvaza_warrantyperiod2 {
            get {
                return this.obvaza_warrantyperiod2Field;
            }
            set {
                this.obvaza_warrantyperiod2Field = value;
            }
        }
        
        public string obvaza_warrantyproductcode {
            get {
                return this.obvaza_warrantyproductcodeField;
            }
            set {
                this.obvaza_warrantyproductcodeField = value;
            }
        }
        
        public CrmDateTime obvaza_warrantyrenewaldate {
            get {
                return this.obvaza_warrantyrenewaldateField;
            }
            set {
                this.obvaza_warrantyrenewaldateField = value;
            }
        }
        
        public string obvaza_warrantyservicelevel1 {
            get {
                return this.obvaza_warrantyservicelevel1Field;
            }
            set {
                this.obvaza_warrantyservicelevel1Field = value;
            }
        }
        
        public string obvaza_warrantyservicelevel2 {
            get {
                return this.obvaza_warrantyservicelevel2Field;
            }
            set {
                this.obvaza_warrantyservicelevel2Field = value;
            }
        }
        
        public string obvaza_webinterface {
            get {
                return this.obvaza_webinterfaceField;
            }
            set {
                this.obvaza_webinterfaceField = value;
            }
        }
        
        public CrmBoolean obvaza_wireless {
            get {
                return this.obvaza_wirelessField;
            }
            set {
                this.obvaza_wirelessField = value;
            }
        }
        
        public string obvaza_wirelessssid {
            get {
                return this.obvaza_wirelessssidField;
            }
            set {
                this.obvaza_wirelessssidField = value;
            }
        }
        
        public Lookup createdby {
            get {
                return this.createdbyField;
            }
            set {
                this.createdbyField = value;
            }
        }
        
        public CrmDateTime createdon {
            get {
                return this.createdonField;
            }
            set {
                this.createdonField = value;
            }
        }
        
        public CrmNumber importsequencenumber {
            get {
                return this.importsequencenumberField;
            }
            set {
                this.importsequencenumberField = value;
            }
        }
        
        public Lookup modifiedby {
            get {
                return this.modifiedbyField;
            }
            set {
                this.modifiedbyField = value;
            }
        }
        
        public CrmDateTime modifiedon {
            get {
                return this.modifiedonField;
            }
            set {
                this.modifiedonField = value;
            }
        }
        
        public Lookup organizationid {
            get {
                return this.organizationidField;
            }
            set {
                this.organizationidField = value;
            }
        }
        
        public CrmDateTime overriddencreatedon {
            get {
                return this.overriddencreatedonField;
            }
            set {
                this.overriddencreatedonField = value;
            }
        }
        
        public OBVAZA_HWDeviceStateInfo statecode {
            get {
                return this.statecodeField;
            }
            set {
                this.statecodeField = value;
            }
        }
        
        public Status statuscode {
            get {
                return this.statuscodeField;
            }
            set {
                this.statuscodeField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OBVAZA_HWDeviceStateInfo {
        
        private string formattedvalueField;
        
        private OBVAZA_HWDeviceState valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string formattedvalue {
            get {
                return this.formattedvalueField;
            }
            set {
                this.formattedvalueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public OBVAZA_HWDeviceState Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class obvaza_helpdesk : BusinessEntity {
        
        private CrmBoolean obvaza_billedField;
        
        private string obvaza_calldurationField;
        
        private CrmDateTime obvaza_callstarttimeField;
        
        private Lookup obvaza_caseidField;
        
        private Picklist obvaza_chargeField;
        
        private Lookup obvaza_contactidField;
        
        private CrmDateTime obvaza_dateField;
        
        private CrmDateTime obvaza_donebydateField;
        
        private Picklist obvaza_followupField;
        
        private Key obvaza_helpdeskidField;
        
        private Picklist obvaza_impactField;
        
        private string obvaza_invoicenumberField;
        
        private string obvaza_jobbilledField;
        
        private string obvaza_jobnumberField;
        
        private string obvaza_jobsummeryField;
        
        private string obvaza_jobworkdetailsField;
        
        private CrmDateTime obvaza_lasttaskstartingtimeField;
        
        private string obvaza_lasttasktypeField;
        
        private string obvaza_nameField;
        
        private CrmBoolean obvaza_onexitField;
        
        private Picklist obvaza_priorityField;
        
        private string obvaza_problemField;
        
        private string obvaza_resolutionField;
        
        private CrmDateTime obvaza_resolveddateField;
        
        private Picklist obvaza_reworkField;
        
        private string obvaza_serviceidField;
        
        private Picklist obvaza_servicelevelField;
        
        private Picklist obvaza_statusField;
        
        private CrmNumber obvaza_taskcountField;
        
        private Lookup createdbyField;
        
        private CrmDateTime createdonField;
        
        private CrmNumber importsequencenumberField;
        
        private Lookup modifiedbyField;
        
        private CrmDateTime modifiedonField;
        
        private CrmDateTime overriddencreatedonField;
        
        private Owner owneridField;
        
        private Lookup owningbusinessunitField;
        
        private OBVAZA_HelpDeskStateInfo statecodeField;
        
        private Status statuscodeField;
        
        public CrmBoolean obvaza_billed {
            get {
                return this.obvaza_billedField;
            }
            set {
                this.obvaza_billedField = value;
            }
        }
        
        public string obvaza_callduration {
            get {
                return this.obvaza_calldurationField;
            }
            set {
                this.obvaza_calldurationField = value;
            }
        }
        
        public CrmDateTime obvaza_callstarttime {
            get {
                return this.obvaza_callstarttimeField;
            }
            set {
                this.obvaza_callstarttimeField = value;
            }
        }
        
        public Lookup obvaza_caseid {
            get {
                return this.obvaza_caseidField;
            }
            set {
                this.obvaza_caseidField = value;
            }
        }
        
        public Picklist obvaza_charge {
            get {
                return this.obvaza_chargeField;
            }
            set {
                this.obvaza_chargeField = value;
            }
        }
        
        public Lookup obvaza_contactid {
            get {
                return this.obvaza_contactidField;
            }
            set {
                this.obvaza_contactidField = value;
            }
        }
        
        public CrmDateTime obvaza_date {
            get {
                return this.obvaza_dateField;
            }
            set {
                this.obvaza_dateField = value;
            }
        }
        
        public CrmDateTime obvaza_donebydate {
            get {
                return this.obvaza_donebydateField;
            }
            set {
                this.obvaza_donebydateField = value;
            }
        }
        
        public Picklist obvaza_followup {
            get {
                return this.obvaza_followupField;
            }
            set {
                this.obvaza_followupField = value;
            }
        }
        
        public Key obvaza_helpdeskid {
            get {
                return this.obvaza_helpdeskidField;
            }
            set {
                this.obvaza_helpdeskidField = value;
            }
        }
        
        public Picklist obvaza_impact {
            get {
                return this.obvaza_impactField;
            }
            set {
                this.obvaza_impactField = value;
            }
        }
        
        public string obvaza_invoicenumber {
            get {
                return this.obvaza_invoicenumberField;
            }
            set {
                this.obvaza_invoicenumberField = value;
            }
        }
        
        public string obvaza_jobbilled {
            get {
                return this.obvaza_jobbilledField;
            }
            set {
                this.obvaza_jobbilledField = value;
            }
        }
        
        public string obvaza_jobnumber {
            get {
                return this.obvaza_jobnumberField;
            }
            set {
                this.obvaza_jobnumberField = value;
            }
        }
        
        public string obvaza_jobsummery {
            get {
                return this.obvaza_jobsummeryField;
            }
            set {
                this.obvaza_jobsummeryField = value;
            }
        }
        
        public string obvaza_jobworkdetails {
            get {
                return this.obvaza_jobworkdetailsField;
            }
            set {
                this.obvaza_jobworkdetailsField = value;
            }
        }
        
        public CrmDateTime obvaza_lasttaskstartingtime {
            get {
                return this.obvaza_lasttaskstartingtimeField;
            }
            set {
                this.obvaza_lasttaskstartingtimeField = value;
            }
        }
        
        public string obvaza_lasttasktype {
            get {
                return this.obvaza_lasttasktypeField;
            }
            set {
                this.obvaza_lasttasktypeField = value;
            }
        }
        
        public string obvaza_name {
            get {
                return this.obvaza_nameField;
            }
            set {
                this.obvaza_nameField = value;
            }
        }
        
        public CrmBoolean obvaza_onexit {
            get {
                return this.obvaza_onexitField;
            }
            set {
                this.obvaza_onexitField = value;
            }
        }
        
        public Picklist obvaza_priority {
            get {
                return this.obvaza_priorityField;
            }
            set {
                this.obvaza_priorityField = value;
            }
        }
        
        public string obvaza_problem {
            get {
                return this.obvaza_problemField;
            }
            set {
                this.obvaza_problemField = value;
            }
        }
        
        public string obvaza_resolution {
            get {
                return this.obvaza_resolutionField;
            }
            set {
                this.obvaza_resolutionField = value;
            }
        }
        
        public CrmDateTime obvaza_resolveddate {
            get {
                return this.obvaza_resolveddateField;
            }
            set {
                this.obvaza_resolveddateField = value;
            }
        }
        
        public Picklist obvaza_rework {
            get {
                return this.obvaza_reworkField;
            }
            set {
                this.obvaza_reworkField = value;
            }
        }
        
        public string obvaza_serviceid {
            get {
                return this.obvaza_serviceidField;
            }
            set {
                this.obvaza_serviceidField = value;
            }
        }
        
        public Picklist obvaza_servicelevel {
            get {
                return this.obvaza_servicelevelField;
            }
            set {
                this.obvaza_servicelevelField = value;
            }
        }
        
        public Picklist obvaza_status {
            get {
                return this.obvaza_statusField;
            }
            set {
                this.obvaza_statusField = value;
            }
        }
        
        public CrmNumber obvaza_taskcount {
            get {
                return this.obvaza_taskcountField;
            }
            set {
                this.obvaza_taskcountField = value;
            }
        }
        
        public Lookup createdby {
            get {
                return this.createdbyField;
            }
            set {
                this.createdbyField = value;
            }
        }
        
        public CrmDateTime createdon {
            get {
                return this.createdonField;
            }
            set {
                this.createdonField = value;
            }
        }
        
        public CrmNumber importsequencenumber {
            get {
                return this.importsequencenumberField;
            }
            set {
                this.importsequencenumberField = value;
            }
        }
        
        public Lookup modifiedby {
            get {
                return this.modifiedbyField;
            }
            set {
                this.modifiedbyField = value;
            }
        }
        
        public CrmDateTime modifiedon {
            get {
                return this.modifiedonField;
            }
            set {
                this.modifiedonField = value;
            }
        }
        
        public CrmDateTime overriddencreatedon {
            get {
                return this.overriddencreatedonField;
            }
            set {
                this.overriddencreatedonField = value;
            }
        }
        
        public Owner ownerid {
            get {
                return this.owneridField;
            }
            set {
                this.owneridField = value;
            }
        }
        
        public Lookup owningbusinessunit {
            get {
                return this.owningbusinessunitField;
            }
            set {
                this.owningbusinessunitField = value;
            }
        }
        
        public OBVAZA_HelpDeskStateInfo statecode {
            get {
                return this.statecodeField;
            }
            set {
                this.statecodeField = value;
            }
        }
        
        public Status statuscode {
            get {
                return this.statuscodeField;
            }
            set {
                this.statuscodeField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2007/WebServices")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class OBVAZA_HelpDeskStateInfo {
        
        private string formattedvalueField;
        
        private OBVAZA_HelpDeskState valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string formattedvalue {
            get {
                return this.formattedvalueField;
            }
            set {
                this.formattedvalueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public OBVAZA_HelpDeskState Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
