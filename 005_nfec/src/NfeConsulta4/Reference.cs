//------------------------------------------------------------------------------
// Cliente SOAP do serviço NFeConsultaProtocolo4 da SEFAZ (versão 4, SOAP 1.2): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NfeConsulta4
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NFeConsultaProtocolo4Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4")]
    public partial class NfeConsulta4 : SoapHttpClientProtocol
    {
        public NfeConsulta4()
        {
            // Requests use SOAP 1.2. The endpoint Url is left for the caller to set.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// This version 4 binding has no header. Under bare literal style, nfeDadosMsg is the
        /// entire body content, and the action is sent in the SOAP 1.2 content type.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4/nfeConsultaNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4")]
        public System.Xml.XmlNode nfeConsultaNF([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4")] System.Xml.XmlNode nfeDadosMsg)
        {
            // The string must match the method name for Invoke to find its metadata. The single
            // nfeResultMsg element comes back as results[0], and faults raise SoapException.
            object[] results = this.Invoke("nfeConsultaNF", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
