//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeRetRecepcao da SEFAZ (versão 1, SOAP 1.1): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.sefazNfeRetRecepcao
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeRetRecepcaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao")]
    public partial class NfeRetRecepcao : SoapHttpClientProtocol
    {
        /// <summary>
        /// The SOAPAction URI ends in nfeRetRecepcao. Wrapped style places nfeCabecMsg and
        /// nfeDadosMsg as children of an nfeRetRecepcao element in the service namespace.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao/nfeRetRecepcao", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string nfeRetRecepcao(string nfeCabecMsg, string nfeDadosMsg)
        {
            // Invoke resolves this method's SOAP description from the name string, so the name and
            // the method must agree. The parameters travel as escaped text inside their elements.
            object[] results = this.Invoke("nfeRetRecepcao", new object[] { nfeCabecMsg, nfeDadosMsg });
            // Cast of the single return value, which sits first in the results array.
            return ((string)(results[0]));
        }
    }
}
