/*
 * Value types of CRM attributes and the base of every entity, serialized by XmlSerializer for the
 * CrmService proxy. Each wrapper keeps its value as element text through XmlText, with XML
 * attributes such as IsNull, name, type or formattedvalue where CRM sends them. Each has a public
 * parameterless constructor, which XmlSerializer needs to rebuild it, and a constructor taking the
 * value for callers. CrmDateTime stores its value as text and turns it into a DateTime only when
 * read.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    // The CRM 2006 property types of the CrmService proxy (BusinessEntity and the attribute value
    // types), with the constructors and helpers the callers use.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [XmlInclude(typeof(DynamicEntity))]
    [Serializable]
    public abstract partial class BusinessEntity
    {
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class BusinessEntityCollection
    {
        /// <summary>
        /// Each item is written with the xsi:type of its subclass, and EntityName goes out as an
        /// XML attribute rather than an element.
        /// </summary>
        [XmlArrayItem(IsNullable = false)]
        public BusinessEntity[] BusinessEntities { get; set; }
        [XmlAttribute]
        public string EntityName { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class CrmBoolean
    {
        /// <summary>
        /// The empty constructor is for XmlSerializer; new CrmBoolean(true) writes true as the
        /// element's text.
        /// </summary>
        public CrmBoolean() { }
        public CrmBoolean(bool value) { this.Value = value; }
        [XmlText]
        public bool Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class CrmNumber
    {
        public CrmNumber() { }
        public CrmNumber(int value) { this.Value = value; }
        [XmlText]
        public int Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class CrmFloat
    {
        public CrmFloat() { }
        public CrmFloat(double value) { this.Value = value; }
        /// <summary>
        /// IsNullSpecified follows XmlSerializer's Specified pattern: the IsNull attribute is
        /// written only when IsNullSpecified is true, and after reading it tells whether IsNull was
        /// sent at all.
        /// </summary>
        [XmlAttribute]
        public bool IsNull { get; set; }
        [XmlIgnore]
        public bool IsNullSpecified { get; set; }
        /// <summary>
        /// formattedvalue is text CRM adds to a returned value; the double itself is written as
        /// element text.
        /// </summary>
        [XmlAttribute]
        public string formattedvalue { get; set; }
        [XmlText]
        public double Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class CrmMoney
    {
        /// <summary>
        /// CrmMoney and CrmDecimal below both hold a decimal as text and differ only by type name.
        /// </summary>
        public CrmMoney() { }
        public CrmMoney(decimal value) { this.Value = value; }
        [XmlText]
        public decimal Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class CrmDecimal
    {
        public CrmDecimal() { }
        public CrmDecimal(decimal value) { this.Value = value; }
        [XmlText]
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Value is the ISO text CRM sends ("yyyy-MM-ddTHH:mm:ss", in the user's time); date and time
    /// are the formatted parts CRM adds when it returns a record.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class CrmDateTime
    {
        /// <summary>
        /// UserTime returns this when Value is null or empty, so callers compare with it to spot an
        /// unset date.
        /// </summary>
        public static readonly DateTime MinValue = DateTime.MinValue;

        public CrmDateTime() { }
        /// <summary>
        /// The format keeps seconds but drops milliseconds, Kind and offset, so a UTC DateTime is
        /// written as its bare clock reading; convert it to the intended zone before passing it in.
        /// </summary>
        public CrmDateTime(DateTime value) { this.Value = value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); }
        [XmlAttribute]
        public string date { get; set; }
        [XmlAttribute]
        public string time { get; set; }
        [XmlText]
        public string Value { get; set; }

        [XmlIgnore]
        public DateTime UserTime
        {
            // Parsing with AssumeLocal yields a Local DateTime: text without an offset is taken as
            // the server's local time, text with one is converted to it, and text that is not a
            // date throws FormatException.
            get { return string.IsNullOrEmpty(this.Value) ? MinValue : DateTime.Parse(this.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal); }
        }

        [XmlIgnore]
        public DateTime UniversalTime
        {
            // The conversion uses the server's own time zone, so it is exact only when that zone
            // is the one Value was written in.
            get { return this.UserTime.ToUniversalTime(); }
        }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Key
    {
        public Key() { }
        /// <summary>
        /// Key is the record's own primary key, while UniqueIdentifier below holds a Guid the same
        /// way for an attribute that is not the key.
        /// </summary>
        public Key(Guid value) { this.Value = value; }
        [XmlText]
        public Guid Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class UniqueIdentifier
    {
        public UniqueIdentifier() { }
        public UniqueIdentifier(Guid value) { this.Value = value; }
        [XmlText]
        public Guid Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [XmlInclude(typeof(Owner))]
    [XmlInclude(typeof(Customer))]
    [Serializable]
    public class Lookup
    {
        public Lookup() { }
        /// <summary>
        /// type names the entity the Guid belongs to and name is the display name CRM returns; the
        /// XmlInclude attributes let an Owner or Customer stand where a Lookup is declared, written
        /// with its xsi:type.
        /// </summary>
        public Lookup(string type, Guid value) { this.type = type; this.Value = value; }
        [XmlAttribute]
        public bool IsNull { get; set; }
        [XmlIgnore]
        public bool IsNullSpecified { get; set; }
        [XmlAttribute]
        public string type { get; set; }
        [XmlAttribute]
        public string name { get; set; }
        [XmlText]
        public Guid Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Owner : Lookup
    {
        public Owner() { }
        public Owner(string type, Guid value) : base(type, value) { }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Customer : Lookup
    {
        public Customer() { }
        public Customer(string type, Guid value) : base(type, value) { }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Picklist
    {
        public Picklist() { }
        /// <summary>
        /// Value is the option's integer, and name carries its label on a returned record.
        /// </summary>
        public Picklist(int value) { this.Value = value; }
        [XmlAttribute]
        public bool IsNull { get; set; }
        [XmlIgnore]
        public bool IsNullSpecified { get; set; }
        [XmlAttribute]
        public string name { get; set; }
        [XmlText]
        public int Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Status
    {
        public Status() { }
        /// <summary>
        /// Value is the integer status reason, with its label in name on a returned record.
        /// </summary>
        public Status(int value) { this.Value = value; }
        [XmlAttribute]
        public string name { get; set; }
        [XmlText]
        public int Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class EntityNameReference
    {
        public EntityNameReference() { }
        /// <summary>
        /// The text is an entity's schema name, the same string an EntityName member's ToString
        /// gives.
        /// </summary>
        public EntityNameReference(string value) { this.Value = value; }
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class Moniker
    {
        public Moniker() { }
        /// <summary>
        /// Unlike the wrappers above, Moniker writes Id and Name as child elements, naming a record
        /// by entity name and Guid.
        /// </summary>
        public Moniker(string name, Guid id) { this.Name = name; this.Id = id; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
