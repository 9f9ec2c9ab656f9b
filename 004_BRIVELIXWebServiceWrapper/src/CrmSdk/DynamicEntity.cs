/*
 * Untyped form of a record: a DynamicEntity carries the entity's name and an array of Property
 * objects, each a named attribute whose subclass fixes the value type. The XmlInclude list on
 * Property lets each subclass go out and come back with its xsi:type, and a subclass missing from
 * it makes XmlSerializer throw. A reader finds a property by Name and casts it to the subclass for
 * its type, such as CrmMoneyProperty for a money attribute, then reads Value.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Xml.Serialization;

    // DynamicEntity and its property types, as CRM sends them when ReturnDynamicEntities is set.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [Serializable]
    public class DynamicEntity : BusinessEntity
    {
        /// <summary>
        /// Name is the entity's schema name, written as an XML attribute; if the XML has no
        /// Properties element the array stays null.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public Property[] Properties { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    [XmlInclude(typeof(StringProperty)), XmlInclude(typeof(CrmBooleanProperty)), XmlInclude(typeof(CrmNumberProperty))]
    [XmlInclude(typeof(CrmFloatProperty)), XmlInclude(typeof(CrmMoneyProperty)), XmlInclude(typeof(CrmDecimalProperty))]
    [XmlInclude(typeof(CrmDateTimeProperty)), XmlInclude(typeof(LookupProperty)), XmlInclude(typeof(OwnerProperty))]
    [XmlInclude(typeof(CustomerProperty)), XmlInclude(typeof(PicklistProperty)), XmlInclude(typeof(StatusProperty))]
    [XmlInclude(typeof(StateProperty)), XmlInclude(typeof(KeyProperty)), XmlInclude(typeof(UniqueIdentifierProperty))]
    [XmlInclude(typeof(EntityNameReferenceProperty))]
    [Serializable]
    public abstract class Property
    {
        /// <summary>
        /// Name is the attribute's schema name and the only way to find a value in Properties.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class StringProperty : Property { public string Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmBooleanProperty : Property { public CrmBoolean Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmNumberProperty : Property { public CrmNumber Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmFloatProperty : Property { public CrmFloat Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmMoneyProperty : Property { public CrmMoney Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmDecimalProperty : Property { public CrmDecimal Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmDateTimeProperty : Property { public CrmDateTime Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class LookupProperty : Property { public Lookup Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class OwnerProperty : Property { public Owner Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CustomerProperty : Property { public Customer Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class PicklistProperty : Property { public Picklist Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class StatusProperty : Property { public Status Value { get; set; } }

    /// <summary>
    /// The state is text, the state's name such as Active, not an enum or integer.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class StateProperty : Property { public string Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class KeyProperty : Property { public Key Value { get; set; } }

    /// <summary>
    /// KeyProperty carries the record's primary key and UniqueIdentifierProperty any other Guid
    /// attribute, neither with the entity type a Lookup has.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class UniqueIdentifierProperty : Property { public UniqueIdentifier Value { get; set; } }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/WebServices")]
    public class EntityNameReferenceProperty : Property { public EntityNameReference Value { get; set; } }
}
