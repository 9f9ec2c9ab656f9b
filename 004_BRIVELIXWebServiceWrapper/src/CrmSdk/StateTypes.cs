namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Xml.Serialization;

    // The state enums of the entity classes in CustomSettingsEntities.cs and CrmSchema.cs (Active: the state CRM
    // gives a new record), and the courier's StateInfo.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_CustomSettingsState { Active }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_customersatisfactionsurveyState { Active }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_HWDeviceState { Active }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_HelpDeskState { Active }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    public enum OBVAZA_CourierState { Active }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2007/WebServices")]
    [Serializable]
    public partial class OBVAZA_CourierStateInfo
    {
        [XmlText]
        public OBVAZA_CourierState Value { get; set; }
    }
}
