//------------------------------------------------------------------------------
// Cliente SOAP do serviço NfeConsulta da SEFAZ (versão 1, SOAP 1.1): só a operação que util.cs chama.
//------------------------------------------------------------------------------

namespace nfec.sefazNfeConsulta
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "NfeConsultaSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta")]
    public partial class NfeConsulta : SoapHttpClientProtocol
    {
        /// <summary>
        /// The SOAPAction header and the wrapper element's namespace both come from this attribute.
        /// With Wrapped parameter style the body is one element named nfeConsultaNF holding
        /// nfeCabecMsg and nfeDadosMsg as child elements.
        /// </summary>
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta/nfeConsultaNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string nfeConsultaNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            // Invoke finds this method's SOAP settings by the name in the string, so the string
            // must match the method name. The two strings go out as element text, so any XML
            // inside them is escaped rather than embedded.
            object[] results = this.Invoke("nfeConsultaNF", new object[] { nfeCabecMsg, nfeDadosMsg });
            // The return value comes back as the first element of the array.
            return ((string)(results[0]));
        }
    }
}
