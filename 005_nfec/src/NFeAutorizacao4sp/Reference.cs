//------------------------------------------------------------------------------
// Cliente SOAP do serviço NFeAutorizacao4 da SEFAZ (versão 4, SOAP 1.2): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeAutorizacao4sp
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NFeAutorizacao4Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4")]
    public partial class NFeAutorizacao4 : SoapHttpClientProtocol
    {
        public NFeAutorizacao4()
        {
            // Switches the envelope from the default SOAP 1.1 to SOAP 1.2.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Same action URI and namespaces as nfec.NFeAutorizacao4.NfeAutorizacao4; only the
        /// namespace and the casing of the class name keep the two proxies apart.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4/nfeAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4")]
        public System.Xml.XmlNode nfeAutorizacaoLote([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4")] System.Xml.XmlNode nfeDadosMsg)
        {
            // The XmlNode is written unwrapped into the Body; a SOAP fault surfaces as
            // SoapException, otherwise results[0] is the nfeResultMsg node.
            object[] results = this.Invoke("nfeAutorizacaoLote", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
