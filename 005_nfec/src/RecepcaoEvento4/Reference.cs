//------------------------------------------------------------------------------
// Cliente SOAP do serviço NFeRecepcaoEvento4 da SEFAZ (versão 4, SOAP 1.2): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.RecepcaoEvento4
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NFeRecepcaoEvento4Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")]
    public partial class RecepcaoEvento4 : SoapHttpClientProtocol
    {
        public RecepcaoEvento4()
        {
            // SOAP 1.2 is set because the base class defaults to SOAP 1.1. The caller sets the
            // Url.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// This version 4 event binding has no header, so the request body is nfeDadosMsg alone, in
        /// the NFeRecepcaoEvento4 namespace.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4/nfeRecepcaoEvento", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")]
        public System.Xml.XmlNode nfeRecepcaoEvento([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")] System.Xml.XmlNode nfeDadosMsg)
        {
            // The name string must match the method for Invoke to locate its metadata. The lone
            // nfeResultMsg element is returned as an XmlNode.
            object[] results = this.Invoke("nfeRecepcaoEvento", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
