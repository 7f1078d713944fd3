//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeConsulta2 da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeConsulta2BA
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeConsulta2Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")]
    public partial class NfeConsulta2 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Selects SOAP 1.2 for every request from this instance. No Url is set here, so the caller
        /// must supply the endpoint.
        /// </summary>
        public NfeConsulta2()
        {
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// The string must name the nfeCabecMsgValue member exactly, because the framework binds
        /// the header to it by reflection. Renaming only the property breaks the proxy at runtime.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2/nfeConsultaNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeConsultaNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")]
        public System.Xml.XmlNode nfeConsultaNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")] System.Xml.XmlNode nfeDadosMsg)
        {
            object[] results = this.Invoke("nfeConsultaNF2", new object[] { nfeDadosMsg });
            // With bare literal style, the response body holds a single nfeConsultaNF2Result
            // element, which is returned here as the sole result entry.
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        /// <summary>
        /// Field names become the element names inside the header, and the serializer omits null
        /// fields.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}
