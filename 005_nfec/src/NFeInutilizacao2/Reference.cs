//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeInutilizacao2 da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeInutilizacao2
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeInutilizacao2Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2")]
    public partial class NfeInutilizacao2 : SoapHttpClientProtocol
    {
        public NfeInutilizacao2()
        {
            // SOAP 1.2 is set explicitly because the base class otherwise sends SOAP 1.1
            // envelopes.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Assign it, with cUF and versaoDados filled, before calling nfeInutilizacaoNF2. Because
        /// the header direction is InOut, the framework may replace it after the call with the
        /// header the service returned.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2/nfeInutilizacaoNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeInutilizacaoNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2")]
        public System.Xml.XmlNode nfeInutilizacaoNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2")] System.Xml.XmlNode nfeDadosMsg)
        {
            // Invoke writes nfeDadosMsg directly as the body element in the NfeInutilizacao2
            // namespace, posts it and returns the deserialized response parts. The name string
            // must match this method's name.
            object[] results = this.Invoke("nfeInutilizacaoNF2", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeInutilizacao2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        /// <summary>
        /// The serializer writes each header field as an element in the same namespace and skips it
        /// when null.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}
