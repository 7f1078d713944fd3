//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeRetRecepcao2 da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeRetRecepcao2
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeRetRecepcao2Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao2")]
    public partial class NfeRetRecepcao2 : SoapHttpClientProtocol
    {
        public NfeRetRecepcao2()
        {
            // Chooses SOAP 1.2 for all calls on this instance. No Url is assigned, so the caller
            // sets the endpoint.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Holds the header sent with nfeRetRecepcao2. Fill cUF and versaoDados first, and expect
        /// the framework to replace it with the response header, because the direction is InOut.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// The member name string is resolved by reflection, so it has to stay equal to the
        /// property name.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao2/nfeRetRecepcao2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeRetRecepcao2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao2")]
        public System.Xml.XmlNode nfeRetRecepcao2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao2")] System.Xml.XmlNode nfeDadosMsg)
        {
            // nfeDadosMsg is written directly as the body element. The one nfeRetRecepcao2Result
            // element of the response is returned through results[0].
            object[] results = this.Invoke("nfeRetRecepcao2", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}
