//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeStatusServico2 da SEFAZ (SOAP 1.2 com cabeçalho nfeCabecMsg): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.NFeStatusServico2
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeStatusServico2Soap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")]
    public partial class NfeStatusServico2 : SoapHttpClientProtocol
    {
        public NfeStatusServico2()
        {
            // SOAP 1.2 is set here because the base class default is SOAP 1.1. The caller supplies
            // the Url.
            this.SoapVersion = SoapProtocolVersion.Soap12;
        }

        /// <summary>
        /// Serialized as the SOAP header of each nfeStatusServicoNF2 request. Because the direction
        /// is InOut, the framework writes the response header back into it.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue { get; set; }

        /// <summary>
        /// The header is bound by member name through reflection, so renaming the property without
        /// changing this string breaks the proxy at runtime.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2/nfeStatusServicoNF2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("nfeStatusServicoNF2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")]
        public System.Xml.XmlNode nfeStatusServicoNF2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")] System.Xml.XmlNode nfeDadosMsg)
        {
            // Invoke posts nfeDadosMsg as the bare body element. It throws SoapException on a
            // fault or WebException on a transport failure.
            object[] results = this.Invoke("nfeStatusServicoNF2", new object[] { nfeDadosMsg });
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        /// <summary>
        /// Each field becomes an element of the header in the NfeStatusServico2 namespace, and a
        /// null field is left out of the XML.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}
