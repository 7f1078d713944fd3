//------------------------------------------------------------------------------
// Cliente SOAP do serviço NFeInutilizacao4 da SEFAZ (versão 4, SOAP 1.2): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeInutilizacao4sp
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NFeInutilizacao4Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4")]
    public partial class NFeInutilizacao4 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Sets SOAP 1.2. The endpoint Url is not assigned here and must come from the caller.
        /// </summary>
        public NFeInutilizacao4()
        {
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// No SoapHeader binding exists here, so the body is sent alone. Because the style is bare
        /// literal, nfeDadosMsg is the only element under the SOAP body.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4/nfeInutilizacaoNF", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4")]
        public System.Xml.XmlNode nfeInutilizacaoNF([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4")] System.Xml.XmlNode nfeDadosMsg)
        {
            // Invoke finds this method's metadata by name. It throws SoapException on a fault or
            // WebException on a transport error.
            object[] results = this.Invoke("nfeInutilizacaoNF", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
