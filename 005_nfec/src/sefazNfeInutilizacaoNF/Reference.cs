//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeInutilizacao da SEFAZ (versão 1, SOAP 1.1): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.sefazNfeInutilizacaoNF
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeInutilizacaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao")]
    public partial class NfeInutilizacao : SoapHttpClientProtocol
    {
        /// <summary>
        /// The SOAPAction URI and the request and response namespaces are taken from this
        /// attribute. Wrapped style puts both string parameters inside a single nfeInutilizacaoNF
        /// element.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao/nfeInutilizacaoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string nfeInutilizacaoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            // The string passed here must stay equal to the method name, because Invoke uses it to
            // look up this method's attributes. Header and data are serialized as escaped text
            // content, not as child XML.
            object[] results = this.Invoke("nfeInutilizacaoNF", new object[] { nfeCabecMsg, nfeDadosMsg });
            // Invoke returns the reply's values in an array, and the string result is at index 0.
            return ((string)(results[0]));
        }
    }
}
