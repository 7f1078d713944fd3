//------------------------------------------------------------------------------
// Cliente SOAP do serviço NFeRetAutorizacao4 da SEFAZ (versão 4, SOAP 1.2): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeRetAutorizacao4
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NFeRetAutorizacao4Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")]
    public partial class NfeRetAutorizacao4 : SoapHttpClientProtocol
    {
        public NfeRetAutorizacao4()
        {
            // Selects SOAP 1.2 envelopes. The caller must still assign Url before
            // nfeRetAutorizacaoLote is called.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// No header is bound for this version, so the request is the nfeDadosMsg element alone
        /// inside the SOAP body, in the NFeRetAutorizacao4 namespace.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4/nfeRetAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")]
        public System.Xml.XmlNode nfeRetAutorizacaoLote([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")] System.Xml.XmlNode nfeDadosMsg)
        {
            // The name passed must equal the method name, because Invoke looks up the method's
            // metadata by it. Errors come back as SoapException or WebException.
            object[] results = this.Invoke("nfeRetAutorizacaoLote", new object[] { nfeDadosMsg });
            // Bare style yields one response element, nfeResultMsg, which is cast here to XmlNode.
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
