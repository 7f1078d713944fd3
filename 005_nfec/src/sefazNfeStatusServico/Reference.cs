//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeStatusServico da SEFAZ (versão 1, SOAP 1.1): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.sefazNfeStatusServico
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeStatusServicoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico")]
    public partial class NfeStatusServico : SoapHttpClientProtocol
    {
        /// <summary>
        /// The attribute gives the SOAPAction and namespaces. Wrapped literal style sends one
        /// nfeStatusServicoNF element whose children carry the header and data strings.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico/nfeStatusServicoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string nfeStatusServicoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            // The operation name passed to Invoke has to match this method's name, or the
            // attribute lookup fails. Each string argument becomes the text of its element, with
            // markup escaped.
            object[] results = this.Invoke("nfeStatusServicoNF", new object[] { nfeCabecMsg, nfeDadosMsg });
            // The reply string is the first, and here only, entry Invoke returns.
            return ((string)(results[0]));
        }
    }
}
