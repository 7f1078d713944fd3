//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeCancelamento2 da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeCancelamento2
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeCancelamento2Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
    public partial class NfeCancelamento2 : SoapHttpClientProtocol
    {
        public NfeCancelamento2()
        {
            // Makes the proxy send SOAP 1.2 instead of the 1.1 default.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Header sent with each nfeCancelamentoNF2 call, so set it before calling; because the
        /// direction is InOut, a header in the response may overwrite it.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// The header is bound by this member-name string, so renaming nfeCabecMsgValue without
        /// updating the text makes the proxy fail at runtime.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2/nfeCancelamentoNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeCancelamentoNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
        public System.Xml.XmlNode nfeCancelamentoNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")] System.Xml.XmlNode nfeDadosMsg)
        {
            // Bare style sends nfeDadosMsg directly in the Body; results[0] is the
            // nfeCancelamentoNF2Result element.
            object[] results = this.Invoke("nfeCancelamentoNF2", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        /// <summary>
        /// Public fields serialize as child elements of the header in its namespace, and
        /// XmlSerializer leaves out any field that is null.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}
