//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeAutorizacao da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NfeAutorizacao
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeAutorizacaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao")]
    public partial class NfeAutorizacao : SoapHttpClientProtocol
    {
        public NfeAutorizacao()
        {
            // Sets SOAP 1.2 instead of the default SOAP 1.1. The Url must be assigned before
            // nfeAutorizacaoLote is called.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Header carried with the lot request; fill cUF and versaoDados before the call. Because
        /// the direction is InOut, the framework can overwrite it with the response header
        /// afterwards.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// This string must equal the property name, because the header is bound to the member by
        /// reflection.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao/nfeAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeAutorizacaoLoteResult", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao")]
        public System.Xml.XmlNode nfeAutorizacaoLote([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao")] System.Xml.XmlNode nfeDadosMsg)
        {
            // Invoke finds the method metadata by this name and places nfeDadosMsg unwrapped in
            // the body. It returns the nfeAutorizacaoLoteResult element as the only result.
            object[] results = this.Invoke("nfeAutorizacaoLote", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeAutorizacao", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}
