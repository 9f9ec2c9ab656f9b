// Stands in for the entity base and attribute value types of the Microsoft Dynamics CRM 4.0 SDK
// (microsoft.crm.sdk.dll); they carry the XML names of CRM's 2006 web service schema.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Microsoft.Crm.SdkTypeProxy;

namespace Microsoft.Crm.Sdk
{
    internal static class Ns
    {
        public const string Types = "http://schemas.microsoft.com/crm/2006/WebServices";
        public const string Query = "http://schemas.microsoft.com/crm/2006/Query";
        public const string Service = "http://schemas.microsoft.com/crm/2007/WebServices";
        public const string Core = "http://schemas.microsoft.com/crm/2007/CoreTypes";
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(DynamicEntity)), XmlInclude(typeof(organization)), XmlInclude(typeof(calendar)), XmlInclude(typeof(calendarrule))]
    public abstract class BusinessEntity
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class BusinessEntityCollection
    {
        [XmlArrayItem(IsNullable = false)]
        public List<BusinessEntity> BusinessEntities { get; set; } = new List<BusinessEntity>();
    }

    /// <summary>
    /// Like the other value types in this file, CrmBoolean here lacks the SDK's IsNull and
    /// IsNullSpecified, so it cannot mark a value as null.
    /// </summary>
    [XmlType(Namespace = Ns.Types)]
    public class CrmBoolean
    {
        public CrmBoolean() { }
        public CrmBoolean(bool value) { Value = value; }
        [XmlText] public bool Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class CrmNumber
    {
        /// <summary>
        /// The SDK's CrmNumber also has a constructor taking the int, and this one has only the
        /// parameterless one; CrmDecimal, Key, UniqueIdentifier, Picklist, Status and
        /// EntityNameReference here also lack the SDK's value constructors.
        /// </summary>
        [XmlText] public int Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class CrmFloat
    {
        public CrmFloat() { }
        public CrmFloat(double value) { Value = value; }
        [XmlText] public double Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class CrmMoney
    {
        public CrmMoney() { }
        public CrmMoney(decimal value) { Value = value; }
        [XmlText] public decimal Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class CrmDecimal
    {
        [XmlText] public decimal Value { get; set; }
    }

    /// <summary>Value is CRM's text "yyyy-MM-ddTHH:mm:ss" in the user's time.</summary>
    [XmlType(Namespace = Ns.Types)]
    public class CrmDateTime
    {
        [XmlText] public string Value { get; set; }
        [XmlIgnore] public DateTime UserTime { get { return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal); } }
        [XmlIgnore] public DateTime UniversalTime { get { return UserTime.ToUniversalTime(); } }
    }

    [XmlType(Namespace = Ns.Types)]
    public class Key
    {
        [XmlText] public Guid Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class UniqueIdentifier
    {
        [XmlText] public Guid Value { get; set; }
    }

    /// <summary>A reference to a record: its entity name and id.</summary>
    [XmlType(Namespace = Ns.Types)]
    public abstract class CrmReference
    {
        [XmlAttribute] public string type { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlText] public Guid Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class Lookup : CrmReference { }

    [XmlType(Namespace = Ns.Types)]
    public class Owner : CrmReference { }

    [XmlType(Namespace = Ns.Types)]
    public class Customer : CrmReference { }

    [XmlType(Namespace = Ns.Types)]
    public class Picklist
    {
        [XmlText] public int Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class Status
    {
        [XmlText] public int Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class EntityNameReference
    {
        [XmlText] public string Value { get; set; }
    }
}
