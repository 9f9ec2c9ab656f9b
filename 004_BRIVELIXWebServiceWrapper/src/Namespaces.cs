// Namespaces the pages import: CRM's service paths, attachment attributes, hours/minutes units,
// the CRM 4.0 attribute type names and the namespace of the DynamicEntity property types.

namespace BRIVELIX.WebServiceWrapper.Common
{
    /// <summary>The CRM 2007 service paths under the server's ServerUrl.</summary>
    public static class CrmServicePaths
    {
        public const string CrmService = "/2007/CrmService.asmx";
        public const string MetadataService = "/2007/MetadataService.asmx";
        public const string DiscoveryService = "/2007/AD/CrmDiscoveryService.asmx";
    }
}

namespace BRIVELIX.WebServiceWrapper.AttachmentSdk
{
    /// <summary>The annotation attributes that hold a note's attached file.</summary>
    public static class AnnotationAttributes
    {
        public const string DocumentBody = "documentbody", FileName = "filename", MimeType = "mimetype", FileSize = "filesize";
    }
}

namespace BRIVELIX.WebServiceWrapper.HrMinsControl
{
    public static class HrMinsUnits
    {
        public const int MinutesPerHour = 60;
    }
}

namespace BRIVELIX.WebServiceWrapper.Metadata.AttributeTypes
{
    /// <summary>The attribute type names of CRM 4.0 customizations (&lt;Type&gt;).</summary>
    public static class AttributeTypeNames
    {
        public const string NVarChar = "nvarchar", NText = "ntext", Int = "int", Float = "float", Money = "money", Decimal = "decimal",
            Bit = "bit", DateTime = "datetime", Lookup = "lookup", Customer = "customer", Owner = "owner", Picklist = "picklist",
            State = "state", Status = "status", PrimaryKey = "primarykey", UniqueIdentifier = "uniqueidentifier";
    }
}

namespace BRIVELIX.WebServiceWrapper.Metadata.PropertyTypes
{
    /// <summary>The XML namespace of the DynamicEntity property types.</summary>
    public static class PropertyTypeNamespace
    {
        public const string WebServices = "http://schemas.microsoft.com/crm/2006/WebServices";
    }
}
