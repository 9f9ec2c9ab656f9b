namespace BRIVELIX.WebServiceWrapper.ClientService
{
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    // SOAP client of the vendor's client service (installation e-mails). It has no default Url: the caller sets it.

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "BeyondClientServiceSoap", Namespace = BeyondClientService.Ns)]
    public class BeyondClientService : SoapHttpClientProtocol
    {
        internal const string Ns = "http://tempuri.org/";

        [SoapDocumentMethod(Ns + "SendEmail", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SendEmail(string from, string to, string subject, string body, string key)
        {
            this.Invoke("SendEmail", new object[] { from, to, subject, body, key });
        }
    }
}
