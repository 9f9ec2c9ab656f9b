// Namespaces the pages import: CRM's service paths, and four namespaces of which no type is used (each holds
// one empty class, so that it exists).

namespace BRIVELIX.WebServiceWrapper.Common
{
    /// <summary>The CRM 2007 service paths under the server's ServerUrl.</summary>
    public static class CrmServicePaths
    {
        public const string CrmService = "/2007/CrmService.asmx";
        public const string MetadataService = "/2007/MetadataService.asmx";
    }
}

namespace BRIVELIX.WebServiceWrapper.AttachmentSdk
{
    public static class AnnotationAttributes { }
}

namespace BRIVELIX.WebServiceWrapper.HrMinsControl
{
    public static class HrMinsUnits { }
}

namespace BRIVELIX.WebServiceWrapper.Metadata.AttributeTypes
{
    public static class AttributeTypeNames { }
}

namespace BRIVELIX.WebServiceWrapper.Metadata.PropertyTypes
{
    public static class PropertyTypeNamespace { }
}
