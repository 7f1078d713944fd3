//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeRetAutorizacao da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NfeRetAutorizacao
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeRetAutorizacaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao")]
    public partial class NfeRetAutorizacao : SoapHttpClientProtocol
    {
        public NfeRetAutorizacao()
        {
            // Chooses SOAP 1.2 over the base class default of SOAP 1.1. The endpoint Url is
            // assigned by the caller.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Header for nfeRetAutorizacaoLote; set cUF and versaoDados before the call. Because the
        /// direction is InOut, the framework may replace it with the header from the response.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// The header binding uses this member name by reflection, so any rename of the property
        /// must be mirrored here.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao/nfeRetAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeRetAutorizacaoLoteResult", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao")]
        public System.Xml.XmlNode nfeRetAutorizacaoLote([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao")] System.Xml.XmlNode nfeDadosMsg)
        {
            // nfeDadosMsg goes into the body unwrapped, and the single nfeRetAutorizacaoLoteResult
            // element comes back as results[0].
            object[] results = this.Invoke("nfeRetAutorizacaoLote", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        /// <summary>
        /// Serialized as header child elements in the NfeRetAutorizacao namespace; null fields are
        /// omitted.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}
