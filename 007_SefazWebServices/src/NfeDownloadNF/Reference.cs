#pragma warning disable 1591

namespace Sefaz.NfeDownloadNF {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="NfeDownloadNFSoap12", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NfeDownloadNF")]
    public partial class NfeDownloadNF : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public nfeCabecMsg nfeCabecMsgValue;
        
        /// <remarks/>
        public NfeDownloadNF() {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("nfeCabecMsgValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/NfeDownloadNF/nfeDownloadNF", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("nfeDownloadNFResult", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NfeDownloadNF")]
        public System.Xml.XmlNode nfeDownloadNF([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NfeDownloadNF")] System.Xml.XmlNode nfeDadosMsg) {
            object[] results = this.Invoke("nfeDownloadNF", new object[] {
                        nfeDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3062.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NfeDownloadNF")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NfeDownloadNF", IsNullable=false)]
    public partial class nfeCabecMsg : System.Web.Services.Protocols.SoapHeader {
        
        /// <remarks/>
        public string cUF;
        
        /// <remarks/>
        public string versaoDados;
    }
}

#pragma warning restore 1591
