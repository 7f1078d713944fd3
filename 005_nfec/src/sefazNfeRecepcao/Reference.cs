//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeRecepcao da SEFAZ (versão 1, SOAP 1.1): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.sefazNfeRecepcao
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeRecepcaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao")]
    public partial class NfeRecepcao : SoapHttpClientProtocol
    {
        /// <summary>
        /// The body is a wrapper element nfeRecepcaoLote in the NfeRecepcao namespace. That element
        /// holds the two string parameters as literal child elements.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao/nfeRecepcaoLote", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string nfeRecepcaoLote(string nfeCabecMsg, string nfeDadosMsg)
        {
            // If the method is renamed, this string must change with it, because Invoke reads the
            // method's SOAP metadata by this name. Both strings are written as element text, so
            // XML markup in them is escaped.
            object[] results = this.Invoke("nfeRecepcaoLote", new object[] { nfeCabecMsg, nfeDadosMsg });
            // The first item of the result array is the service's string reply.
            return ((string)(results[0]));
        }
    }
}
