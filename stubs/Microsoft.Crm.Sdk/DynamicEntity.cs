// Stands in for DynamicEntity, its property collection and the property types of the Microsoft
// Dynamics CRM 4.0 SDK (microsoft.crm.sdk.dll), with the XML names CRM's web service uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Microsoft.Crm.Sdk
{
    [XmlType(Namespace = Ns.Types)]
    public class DynamicEntity : BusinessEntity
    {
        public DynamicEntity() { }
        public DynamicEntity(string name) { Name = name; }
        [XmlAttribute] public string Name { get; set; }
        [XmlArrayItem(IsNullable = false)]
        public PropertyCollection Properties { get; set; } = new PropertyCollection();
        /// <summary>
        /// Read-only here, unlike the SDK's DynamicEntity, whose indexer also sets a property;
        /// write through Properties instead.
        /// </summary>
        public object this[string name] { get { return Properties[name]; } }
    }

    /// <summary>
    /// The properties of a DynamicEntity in order. The indexer reads and writes the bare value
    /// (a missing name throws); a value set through it is held as the property type of its type.
    /// </summary>
    public class PropertyCollection : IEnumerable<Property>
    {
        private static readonly Dictionary<Type, Type> kinds = typeof(Property).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Property)) && t != typeof(StateProperty))
            .ToDictionary(t => t.GetProperty("Value").PropertyType);
        private readonly List<Property> items = new List<Property>();

        public object this[string name]
        {
            get
            {
                Property property = items.Find(p => p.Name == name);
                if (property == null) throw new KeyNotFoundException("The property " + name + " is not in the collection.");
                return property.GetType().GetProperty("Value").GetValue(property, null);
            }
            set
            {
                Property property = (Property)Activator.CreateInstance(kinds[value.GetType()]);
                property.Name = name;
                property.GetType().GetProperty("Value").SetValue(property, value, null);
                int i = items.FindIndex(p => p.Name == name);
                if (i < 0) items.Add(property); else items[i] = property;
            }
        }

        public bool Contains(string name) { return items.Exists(p => p.Name == name); }
        public void Add(Property property) { items.Add(property); }
        public IEnumerator<Property> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(StringProperty)), XmlInclude(typeof(CrmBooleanProperty)), XmlInclude(typeof(CrmNumberProperty))]
    [XmlInclude(typeof(CrmFloatProperty)), XmlInclude(typeof(CrmMoneyProperty)), XmlInclude(typeof(CrmDecimalProperty))]
    [XmlInclude(typeof(CrmDateTimeProperty)), XmlInclude(typeof(LookupProperty)), XmlInclude(typeof(OwnerProperty))]
    [XmlInclude(typeof(CustomerProperty)), XmlInclude(typeof(PicklistProperty)), XmlInclude(typeof(StatusProperty))]
    [XmlInclude(typeof(StateProperty)), XmlInclude(typeof(KeyProperty)), XmlInclude(typeof(UniqueIdentifierProperty))]
    [XmlInclude(typeof(EntityNameReferenceProperty))]
    public abstract class Property
    {
        [XmlAttribute] public string Name { get; set; }
    }

    /// <summary>
    /// Of the property types here, only CrmMoneyProperty has the SDK's (name, value) constructor;
    /// the others are built empty and filled through Name and Value.
    /// </summary>
    [XmlType(Namespace = Ns.Types)]
    public class StringProperty : Property { public string Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class CrmBooleanProperty : Property { public CrmBoolean Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class CrmNumberProperty : Property { public CrmNumber Value { get; set; } = new CrmNumber(); }

    [XmlType(Namespace = Ns.Types)]
    public class CrmFloatProperty : Property { public CrmFloat Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class CrmMoneyProperty : Property
    {
        public CrmMoneyProperty() { }
        public CrmMoneyProperty(string name, CrmMoney value) { Name = name; Value = value; }
        public CrmMoney Value { get; set; }
    }

    [XmlType(Namespace = Ns.Types)]
    public class CrmDecimalProperty : Property { public CrmDecimal Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class CrmDateTimeProperty : Property { public CrmDateTime Value { get; set; } = new CrmDateTime(); }

    [XmlType(Namespace = Ns.Types)]
    public class LookupProperty : Property { public Lookup Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class OwnerProperty : Property { public Owner Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class CustomerProperty : Property { public Customer Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class PicklistProperty : Property { public Picklist Value { get; set; } = new Picklist(); }

    [XmlType(Namespace = Ns.Types)]
    public class StatusProperty : Property { public Status Value { get; set; } = new Status(); }

    [XmlType(Namespace = Ns.Types)]
    public class StateProperty : Property { public string Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class KeyProperty : Property { public Key Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class UniqueIdentifierProperty : Property { public UniqueIdentifier Value { get; set; } }

    [XmlType(Namespace = Ns.Types)]
    public class EntityNameReferenceProperty : Property { public EntityNameReference Value { get; set; } }
}
