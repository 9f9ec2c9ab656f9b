/*
 * Typed CRM entity classes, each a BusinessEntity subclass whose public properties map one to one
 * to the attribute elements of that entity, so a property's name must match the attribute's schema
 * name exactly. These classes take the 2007 WebServices XML namespace while BusinessEntity and the
 * value types use the 2006 one. The XmlInclude list on BusinessEntity lets XmlSerializer write or
 * read any of them where a BusinessEntity is declared, as in Create, Update and Retrieve; a class
 * missing from it makes serialization throw. EntityName and the state enums carry names that reach
 * CRM as text.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Xml.Serialization;

    // The typed entity classes of the CrmService proxy with the attributes the callers use, the
    // entity names, and the state types of the Q-Project entities.

    [XmlInclude(typeof(account)), XmlInclude(typeof(activityparty)), XmlInclude(typeof(annotation)), XmlInclude(typeof(calendar)), XmlInclude(typeof(calendarrule)), XmlInclude(typeof(invoice)), XmlInclude(typeof(invoicedetail))]
    [XmlInclude(typeof(obvaza_q_project)), XmlInclude(typeof(obvaza_q_projectbilling)), XmlInclude(typeof(obvaza_q_projectexpense)), XmlInclude(typeof(obvaza_q_projectjob)), XmlInclude(typeof(obvaza_q_projecttask)), XmlInclude(typeof(obvaza_q_projecttaskdependency)), XmlInclude(typeof(obvaza_qprogressreport)), XmlInclude(typeof(obvaza_qprojectrisk))]
    [XmlInclude(typeof(obvaza_qprojectsettings)), XmlInclude(typeof(organization)), XmlInclude(typeof(pluginassembly)), XmlInclude(typeof(pricelevel)), XmlInclude(typeof(serviceappointment)), XmlInclude(typeof(systemuser)), XmlInclude(typeof(uom)), XmlInclude(typeof(uomschedule))]
    [XmlInclude(typeof(obvaza_customsettings)), XmlInclude(typeof(obvaza_customersatisfactionsurvey)), XmlInclude(typeof(obvaza_courier)), XmlInclude(typeof(obvaza_hwdevice)), XmlInclude(typeof(obvaza_helpdesk))]
    public abstract partial class BusinessEntity
    {
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class account : BusinessEntity
    {
        /// <summary>
        /// Every attribute is a reference that starts as null, and XmlSerializer writes no element
        /// for a null one, so an account built with only name set sends just the name element.
        /// </summary>
        public string address1_city { get; set; }
        public string address1_country { get; set; }
        public string address1_fax { get; set; }
        public string address1_line1 { get; set; }
        public string address1_line2 { get; set; }
        public string address1_line3 { get; set; }
        public string address1_postalcode { get; set; }
        public string address1_stateorprovince { get; set; }
        public string address1_telephone1 { get; set; }
        public string name { get; set; }
        public string obvaza_paymentterms { get; set; }
        /// <summary>
        /// paymenttermscode carries the option's integer with its label in name on a returned
        /// record; obvaza_paymentterms is a separate free-text attribute, and nothing here keeps
        /// the two in step.
        /// </summary>
        public Picklist paymenttermscode { get; set; }
        /// <summary>
        /// A Lookup: the contact's Guid as text, with type naming the entity the Guid belongs to.
        /// </summary>
        public Lookup primarycontactid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class activityparty : BusinessEntity
    {
        /// <summary>
        /// The party of an activity; serviceappointment holds arrays of these, and each partyid's
        /// type tells which entity the Guid belongs to.
        /// </summary>
        public Lookup partyid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class annotation : BusinessEntity
    {
        /// <summary>
        /// annotationid is the note's own key, while objectid points to the record the note is
        /// attached to and objecttypecode carries that record's entity name as text.
        /// </summary>
        public Key annotationid { get; set; }
        /// <summary>
        /// documentbody is the attached file's content as text, which CRM keeps base64-encoded, and
        /// filename, filesize and mimetype describe the same file.
        /// </summary>
        public string documentbody { get; set; }
        public string filename { get; set; }
        public CrmNumber filesize { get; set; }
        public string mimetype { get; set; }
        public string notetext { get; set; }
        public Lookup objectid { get; set; }
        public EntityNameReference objecttypecode { get; set; }
        public string subject { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class calendar : BusinessEntity
    {
        /// <summary>
        /// Each rule is written as a calendarrule element inside calendarrules, and calendarrule is
        /// itself a BusinessEntity subclass in the XmlInclude list.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public calendarrule[] calendarrules { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class calendarrule : BusinessEntity
    {
        /// <summary>
        /// duration is an integer count and starttime is CrmDateTime text, best read through
        /// UserTime or UniversalTime rather than by parsing Value again.
        /// </summary>
        public CrmNumber duration { get; set; }
        public string name { get; set; }
        public CrmDateTime starttime { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class invoice : BusinessEntity
    {
        /// <summary>
        /// The bill-to and ship-to addresses are separate sets of strings; ship-to has no fax or
        /// telephone property, so those attributes cannot be written through this class.
        /// </summary>
        public string billto_city { get; set; }
        public string billto_country { get; set; }
        public string billto_fax { get; set; }
        public string billto_line1 { get; set; }
        public string billto_line2 { get; set; }
        public string billto_line3 { get; set; }
        public string billto_postalcode { get; set; }
        public string billto_stateorprovince { get; set; }
        public string billto_telephone { get; set; }
        /// <summary>
        /// createdon is stamped by CRM, so it has a value only on a retrieved invoice, and left
        /// null it is not sent.
        /// </summary>
        public CrmDateTime createdon { get; set; }
        /// <summary>
        /// customerid is declared as Customer, which adds only its type name to Lookup, so it
        /// carries the same type attribute and Guid.
        /// </summary>
        public Customer customerid { get; set; }
        /// <summary>
        /// discountamount is a CrmMoney and discountpercentage a CrmDecimal; both hold a decimal as
        /// element text.
        /// </summary>
        public CrmMoney discountamount { get; set; }
        public CrmDecimal discountpercentage { get; set; }
        public Key invoiceid { get; set; }
        public string invoicenumber { get; set; }
        /// <summary>
        /// CrmBoolean writes true or false as the element's text.
        /// </summary>
        public CrmBoolean ispricelocked { get; set; }
        public string name { get; set; }
        public string obvaza_billtocompany { get; set; }
        public string obvaza_billtocontact { get; set; }
        public string obvaza_shiptocompany { get; set; }
        public string obvaza_shiptocontact { get; set; }
        /// <summary>
        /// pricelevelid points to a pricelevel record, which this proxy knows only by its Key.
        /// </summary>
        public Lookup pricelevelid { get; set; }
        public string shipto_city { get; set; }
        public string shipto_country { get; set; }
        public string shipto_line1 { get; set; }
        public string shipto_line2 { get; set; }
        public string shipto_postalcode { get; set; }
        public string shipto_stateorprovince { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class invoicedetail : BusinessEntity
    {
        /// <summary>
        /// invoiceid ties the line to its invoice; the amounts are CrmMoney decimals and quantity a
        /// CrmDecimal, and nothing in the class computes extendedamount from the others.
        /// </summary>
        public CrmMoney baseamount { get; set; }
        public CrmMoney extendedamount { get; set; }
        public Lookup invoiceid { get; set; }
        /// <summary>
        /// isproductoverridden goes with productdescription and productid: a line names either a
        /// written-in description or a product through the lookup.
        /// </summary>
        public CrmBoolean isproductoverridden { get; set; }
        public CrmMoney manualdiscountamount { get; set; }
        public CrmMoney priceperunit { get; set; }
        public string productdescription { get; set; }
        public Lookup productid { get; set; }
        public CrmDecimal quantity { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_q_project : BusinessEntity
    {
        /// <summary>
        /// obvaza_accountid and obvaza_serviceid are Lookups to other records, while the project's
        /// own id is the Key obvaza_q_projectid.
        /// </summary>
        public Lookup obvaza_accountid { get; set; }
        public CrmMoney obvaza_accumulatedcost { get; set; }
        public CrmMoney obvaza_budget { get; set; }
        /// <summary>
        /// obvaza_calculateddays is an integer and obvaza_calculateddaysdisplay a separate text
        /// attribute; nothing here keeps the two in step.
        /// </summary>
        public CrmNumber obvaza_calculateddays { get; set; }
        public string obvaza_calculateddaysdisplay { get; set; }
        public CrmNumber obvaza_daysinweek { get; set; }
        /// <summary>
        /// obvaza_starttime and obvaza_endtime are Picklists holding integer option values, not
        /// CrmDateTime, and only obvaza_startdate carries a date.
        /// </summary>
        public Picklist obvaza_endtime { get; set; }
        public CrmNumber obvaza_hoursinday { get; set; }
        public string obvaza_name { get; set; }
        public CrmBoolean obvaza_observebusinessclosuredays { get; set; }
        /// <summary>
        /// CrmFloat also has IsNull and formattedvalue attributes, so a retrieved percentage may
        /// bring formatted text next to its double.
        /// </summary>
        public CrmFloat obvaza_percentageofprojectedcost { get; set; }
        public CrmFloat obvaza_percentageoverprojecteddays { get; set; }
        public Key obvaza_q_projectid { get; set; }
        public Lookup obvaza_serviceid { get; set; }
        public Picklist obvaza_stage { get; set; }
        public CrmDateTime obvaza_startdate { get; set; }
        public Picklist obvaza_starttime { get; set; }
        public CrmFloat obvaza_totaldays { get; set; }
        /// <summary>
        /// XmlText writes the enum's name as the statecode text, so reading succeeds only when CRM
        /// sends Active or Inactive, and any other name throws during deserialization.
        /// </summary>
        public OBVAZA_q_projectStateInfo statecode { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_q_projectbilling : BusinessEntity
    {
        /// <summary>
        /// obvaza_billtype holds an integer option; the Lookups below let a billing line point to
        /// its project and to the job, task or expense it comes from.
        /// </summary>
        public Picklist obvaza_billtype { get; set; }
        public string obvaza_description { get; set; }
        public CrmBoolean obvaza_invoiced { get; set; }
        public string obvaza_name { get; set; }
        public CrmBoolean obvaza_nonbill { get; set; }
        /// <summary>
        /// Hours and quantity are doubles while price and total are decimals, and nothing in the
        /// class derives obvaza_totalamount from them.
        /// </summary>
        public CrmFloat obvaza_noofhours { get; set; }
        public CrmMoney obvaza_price { get; set; }
        public Lookup obvaza_projectexpenseid { get; set; }
        public Lookup obvaza_projectid { get; set; }
        public Lookup obvaza_projectjobid { get; set; }
        public Lookup obvaza_projecttaskid { get; set; }
        public Key obvaza_q_projectbillingid { get; set; }
        public CrmFloat obvaza_quantity { get; set; }
        public CrmMoney obvaza_totalamount { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_q_projectexpense : BusinessEntity
    {
        /// <summary>
        /// obvaza_projectjobid links the expense to a job, and obvaza_billed is its billing flag.
        /// </summary>
        public CrmBoolean obvaza_billed { get; set; }
        public string obvaza_description { get; set; }
        public CrmMoney obvaza_expensecost { get; set; }
        public Picklist obvaza_expensetype { get; set; }
        public string obvaza_name { get; set; }
        public Lookup obvaza_projectjobid { get; set; }
        public Key obvaza_q_projectexpenseid { get; set; }
        public CrmFloat obvaza_quantity { get; set; }
        public CrmMoney obvaza_total { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_q_projectjob : BusinessEntity
    {
        /// <summary>
        /// Here obvaza_starttime and obvaza_endtime are CrmDateTime values, unlike the Picklist
        /// times of the same names on obvaza_q_project.
        /// </summary>
        public CrmBoolean obvaza_billed { get; set; }
        public Lookup obvaza_contactid { get; set; }
        public string obvaza_description { get; set; }
        public CrmDateTime obvaza_endtime { get; set; }
        public Lookup obvaza_equipmentid { get; set; }
        public string obvaza_name { get; set; }
        public string obvaza_projectname { get; set; }
        public Lookup obvaza_projecttaskid { get; set; }
        public Key obvaza_q_projectjobid { get; set; }
        /// <summary>
        /// obvaza_reportedtime is a plain integer, and nothing in the class derives it from the
        /// start and end times.
        /// </summary>
        public CrmNumber obvaza_reportedtime { get; set; }
        public CrmDateTime obvaza_starttime { get; set; }
        /// <summary>
        /// ownerid is an Owner, whose type attribute names the entity that owns the job.
        /// </summary>
        public Owner ownerid { get; set; }
        /// <summary>
        /// statuscode is the integer status reason, the value the ProjectJobStatus members are
        /// compared with.
        /// </summary>
        public Status statuscode { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_q_projecttask : BusinessEntity
    {
        /// <summary>
        /// The planned dates, duration and days and the actual start, end and hours are separate
        /// attributes, and nothing in this class derives one from another.
        /// </summary>
        public string obvaza_activities { get; set; }
        public CrmDateTime obvaza_actualendtime { get; set; }
        public CrmNumber obvaza_actualhours { get; set; }
        /// <summary>
        /// obvaza_actualhoursdisplay is text kept apart from the integer obvaza_actualhours.
        /// </summary>
        public string obvaza_actualhoursdisplay { get; set; }
        public CrmDateTime obvaza_actualstarttime { get; set; }
        public CrmMoney obvaza_allowance { get; set; }
        public CrmBoolean obvaza_deadlinemilestone { get; set; }
        /// <summary>
        /// obvaza_deliverables holds an integer option, the value deliverablemilestone is compared
        /// with.
        /// </summary>
        public Picklist obvaza_deliverables { get; set; }
        public CrmNumber obvaza_duration { get; set; }
        public string obvaza_instructions { get; set; }
        public string obvaza_name { get; set; }
        public CrmFloat obvaza_noofdays { get; set; }
        /// <summary>
        /// The property name is the element name, so it must stay spelled exactly as it is.
        /// </summary>
        public CrmNumber obvaza_numberofdepedencies { get; set; }
        public CrmNumber obvaza_numberofresources { get; set; }
        public CrmBoolean obvaza_paymentmilestone { get; set; }
        /// <summary>
        /// obvaza_progress is a double inside CrmFloat, with IsNull and formattedvalue beside it on
        /// returned records.
        /// </summary>
        public CrmFloat obvaza_progress { get; set; }
        public Picklist obvaza_projectphase { get; set; }
        public Key obvaza_q_projecttaskid { get; set; }
        public CrmDateTime obvaza_taskenddate { get; set; }
        /// <summary>
        /// obvaza_taskprojectid is the Lookup to the project the task belongs to.
        /// </summary>
        public Lookup obvaza_taskprojectid { get; set; }
        public CrmDateTime obvaza_taskstartdate { get; set; }
        public string obvaza_tasksummary { get; set; }
        public CrmNumber obvaza_tasktocomplete { get; set; }
        /// <summary>
        /// statuscode holds the integer status reason of the task.
        /// </summary>
        public Status statuscode { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_q_projecttaskdependency : BusinessEntity
    {
        /// <summary>
        /// obvaza_projecttaskid and obvaza_dependenttaskid are the two tasks of the link, and
        /// obvaza_dependencytype holds an integer such as 1 for FinishtoStart in
        /// obvaza_q_projecttaskdependency_obvaza_dependencytype.
        /// </summary>
        public CrmNumber obvaza_daysfromzero { get; set; }
        public Picklist obvaza_dependencytype { get; set; }
        public Lookup obvaza_dependenttaskid { get; set; }
        /// <summary>
        /// obvaza_lag and obvaza_daysfromzero are plain integers, and obvaza_taskdate a
        /// CrmDateTime; nothing here ties them to the dependency type.
        /// </summary>
        public CrmNumber obvaza_lag { get; set; }
        public string obvaza_name { get; set; }
        public Lookup obvaza_projectid { get; set; }
        public Lookup obvaza_projecttaskid { get; set; }
        public Key obvaza_q_projecttaskdependencyid { get; set; }
        public CrmDateTime obvaza_taskdate { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_qprogressreport : BusinessEntity
    {
        /// <summary>
        /// obvaza_impactqlty and obvaza_impactquality are two distinct attributes, each mapped to
        /// its own element.
        /// </summary>
        public CrmMoney obvaza_budget { get; set; }
        public CrmNumber obvaza_delay { get; set; }
        public string obvaza_description { get; set; }
        public Picklist obvaza_impactbudget { get; set; }
        public Picklist obvaza_impactqlty { get; set; }
        public Picklist obvaza_impactquality { get; set; }
        public Picklist obvaza_impactschedule { get; set; }
        public string obvaza_name { get; set; }
        public Picklist obvaza_probability { get; set; }
        public Lookup obvaza_projectid { get; set; }
        /// <summary>
        /// obvaza_projectionriskalerts is a CrmBoolean flag, written as true or false text.
        /// </summary>
        public CrmBoolean obvaza_projectionriskalerts { get; set; }
        public Lookup obvaza_projectjobid { get; set; }
        public Lookup obvaza_projecttaskid { get; set; }
        public Key obvaza_qprogressreportid { get; set; }
        public string obvaza_summaryofcompletedworks { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_qprojectrisk : BusinessEntity
    {
        /// <summary>
        /// Only the key is mapped, so this class can carry nothing but the record's id.
        /// </summary>
        public Key obvaza_qprojectriskid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class obvaza_qprojectsettings : BusinessEntity
    {
        public CrmDateTime createdon { get; set; }
        /// <summary>
        /// These settings attributes are mostly strings; the number attributes below, such as
        /// obvaza_invoicenumber and obvaza_projectnumber, are text rather than CrmNumber, so any
        /// arithmetic on them needs parsing.
        /// </summary>
        public string obvaza_accountingpackageconnectioninfo { get; set; }
        public string obvaza_accountingpackageserviceitem { get; set; }
        public Picklist obvaza_accountingtype { get; set; }
        public string obvaza_businessname { get; set; }
        public string obvaza_city { get; set; }
        public string obvaza_companyno { get; set; }
        public string obvaza_companynolabel { get; set; }
        public string obvaza_country { get; set; }
        public string obvaza_crminvoicetemplate { get; set; }
        public Lookup obvaza_defaultunitid { get; set; }
        public string obvaza_fax { get; set; }
        public string obvaza_invoicenumber { get; set; }
        /// <summary>
        /// obvaza_licensekey is plain text sent and read like any other string attribute.
        /// </summary>
        public string obvaza_licensekey { get; set; }
        public string obvaza_logolocation { get; set; }
        public string obvaza_message1 { get; set; }
        public string obvaza_paymentdetails { get; set; }
        public string obvaza_postcode { get; set; }
        /// <summary>
        /// obvaza_productdecimalplaces is an integer and obvaza_taxvalue a double, each in its
        /// wrapper type.
        /// </summary>
        public CrmNumber obvaza_productdecimalplaces { get; set; }
        public string obvaza_projectjobnumber { get; set; }
        public string obvaza_projectnumber { get; set; }
        public Key obvaza_qprojectsettingsid { get; set; }
        public string obvaza_risknumber { get; set; }
        public CrmBoolean obvaza_showlicencemessage { get; set; }
        public string obvaza_state { get; set; }
        public string obvaza_streetaddress { get; set; }
        public string obvaza_tasknumber { get; set; }
        public string obvaza_taxlabel { get; set; }
        public CrmFloat obvaza_taxvalue { get; set; }
        public string obvaza_telephone { get; set; }
        /// <summary>
        /// obvaza_defaultunitid and obvaza_unitgroupid are Lookups whose type attribute names the
        /// entity each Guid belongs to.
        /// </summary>
        public Lookup obvaza_unitgroupid { get; set; }
        public CrmBoolean obvaza_usecustomertaxvalue { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class organization : BusinessEntity
    {
        /// <summary>
        /// businessclosurecalendarid is a bare Guid with no type attribute, unlike a Lookup.
        /// </summary>
        public UniqueIdentifier businessclosurecalendarid { get; set; }
        public Picklist isvintegrationcode { get; set; }
        public string name { get; set; }
        public Key organizationid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class pluginassembly : BusinessEntity
    {
        /// <summary>
        /// version and culture are text; isolationmode and sourcetype are Picklists holding CRM's
        /// integer options.
        /// </summary>
        public string culture { get; set; }
        public Picklist isolationmode { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public Key pluginassemblyid { get; set; }
        public Picklist sourcetype { get; set; }
        public string version { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class pricelevel : BusinessEntity
    {
        public Key pricelevelid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class serviceappointment : BusinessEntity
    {
        /// <summary>
        /// activityid is the appointment's key; the scheduled start, end and duration in minutes
        /// and the actual start and end are separate attributes that nothing here keeps consistent.
        /// </summary>
        public Key activityid { get; set; }
        public CrmDateTime actualend { get; set; }
        public CrmDateTime actualstart { get; set; }
        /// <summary>
        /// customers and resources are arrays of activityparty elements, each party naming its
        /// record through partyid.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public activityparty[] customers { get; set; }
        public Owner ownerid { get; set; }
        public Lookup regardingobjectid { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public activityparty[] resources { get; set; }
        public CrmNumber scheduleddurationminutes { get; set; }
        public CrmDateTime scheduledend { get; set; }
        public CrmDateTime scheduledstart { get; set; }
        public Lookup serviceid { get; set; }
        /// <summary>
        /// statuscode holds the integer status reason, while the state itself goes by the
        /// ServiceAppointmentState names.
        /// </summary>
        public Status statuscode { get; set; }
        public string subject { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class systemuser : BusinessEntity
    {
        /// <summary>
        /// fullname and the key are all this proxy reads of a user.
        /// </summary>
        public string fullname { get; set; }
        public Key systemuserid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class uom : BusinessEntity
    {
        public string name { get; set; }
        /// <summary>
        /// A unit is known here by its name and its key uomid.
        /// </summary>
        public Key uomid { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class uomschedule : BusinessEntity
    {
        public string name { get; set; }
        /// <summary>
        /// A unit group is known here by its name and its key uomscheduleid.
        /// </summary>
        public Key uomscheduleid { get; set; }
    }

    /// <summary>
    /// Members are written by name and their ToString gives the schema name, e.g.
    /// EntityName.obvaza_q_project.ToString() is "obvaza_q_project", the string Retrieve and Delete
    /// take; the order only fixes integer values the XML never uses.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum EntityName
    {
        account, annotation, calendar, contact, equipment, invoice, invoicedetail,
        obvaza_q_project, obvaza_q_projectbilling, obvaza_q_projectexpense, obvaza_q_projectjob, obvaza_q_projecttask,
        obvaza_q_projecttaskdependency, obvaza_qprogressreport, obvaza_qprojectrisk, obvaza_qprojectsettings,
        organization, pluginassembly, pricelevel, serviceappointment, systemuser, uom, uomschedule
    }

    /// <summary>
    /// Active is 0 and Inactive 1 in C#, but only the names go out in the XML.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_q_projectState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_q_projecttaskState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_q_projectjobState { Active, Inactive }

    /// <summary>
    /// Completed, at 2 in C#, is the one extra state name expenses have.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_q_projectexpenseState { Active, Inactive, Completed }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_q_projectbillingState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_q_projecttaskdependencyState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_qprogressreportState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_qprojectriskState { Active, Inactive }

    /// <summary>
    /// User is the only principal type this proxy knows.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum SecurityPrincipalType { User }

    /// <summary>
    /// Open is 0, Closed 1 and Scheduled 3, skipping 2; the XML carries only the names, so the
    /// numbers matter only when code casts.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum ServiceAppointmentState { Open, Closed, Scheduled = 3 }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class OBVAZA_q_projectStateInfo
    {
        /// <summary>
        /// XmlText makes the enum's name the text of the statecode element, e.g. statecode holding
        /// Active.
        /// </summary>
        [XmlText]
        public OBVAZA_q_projectState Value { get; set; }
    }
}
