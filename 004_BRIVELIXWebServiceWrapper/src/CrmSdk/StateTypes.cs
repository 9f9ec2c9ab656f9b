namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Xml.Serialization;

    // The state enums of the entity classes in CrmSdk.2.cs and CrmSchema.cs, and the courier's
    // StateInfo in the pattern of the other four.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_CustomSettingsState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_customersatisfactionsurveyState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_HWDeviceState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_HelpDeskState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_CourierState { Active, Inactive }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class OBVAZA_CourierStateInfo
    {
        [XmlAttribute]
        public string formattedvalue { get; set; }
        [XmlText]
        public OBVAZA_CourierState Value { get; set; }
    }
}
