//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeRecepcao2 da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeRecepcao2
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeRecepcao2Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao2")]
    public partial class NfeRecepcao2 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Switches this proxy to SOAP 1.2. The endpoint Url is left to the caller, who must set it
        /// before nfeRecepcaoLote2 is called.
        /// </summary>
        public NfeRecepcao2()
        {
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// The string must name the nfeCabecMsgValue property exactly, because the framework binds
        /// the header to it by reflection. Renaming only the property makes the proxy fail at
        /// runtime.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao2/nfeRecepcaoLote2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeRecepcaoLote2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao2")]
        public System.Xml.XmlNode nfeRecepcaoLote2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao2")] System.Xml.XmlNode nfeDadosMsg)
        {
            // Under bare literal style, the XmlNode becomes the body content unwrapped. Transport
            // errors surface as WebException and faults as SoapException.
            object[] results = this.Invoke("nfeRecepcaoLote2", new object[] { nfeDadosMsg });
            // The response body holds one nfeRecepcaoLote2Result element, so the result array has
            // a single entry.
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}
