//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeCancelamento da SEFAZ (versão 1, SOAP 1.1): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.sefazNfeCancelamento
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeCancelamentoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento")]
    public partial class NfeCancelamento : SoapHttpClientProtocol
    {
        /// <summary>
        /// Wrapped style makes both strings child elements of a nfeCancelamentoNF element in the
        /// given namespace, so the header data travels as body text rather than as a SOAP header.
        /// With no constructor, the proxy keeps the base class default of SOAP 1.1.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento/nfeCancelamentoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string nfeCancelamentoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            // XML passed in either string is escaped as character data, not embedded as markup.
            object[] results = this.Invoke("nfeCancelamentoNF", new object[] { nfeCabecMsg, nfeDadosMsg });
            return ((string)(results[0]));
        }
    }
}
