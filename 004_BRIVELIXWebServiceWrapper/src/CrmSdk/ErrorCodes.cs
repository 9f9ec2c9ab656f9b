/*
 * Holds a sealed ErrorCodes class that code outside it cannot instantiate.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    public sealed partial class ErrorCodes
    {
        /// <summary>
        /// Being private, this constructor allows no outside "new ErrorCodes()".
        /// </summary>
        private ErrorCodes()
        {
        }
    }
}
