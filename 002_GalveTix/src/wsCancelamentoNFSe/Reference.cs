namespace GalveTix.wsCancelamentoNFSe {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mCancelamentoNFSeCompletedEventHandler(object sender, mCancelamentoNFSeCompletedEventArgs e);
    
    /// <summary>
    /// SOAP 1.1 client of the CancelamentoNFSe service. The address is set by the caller from Config.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CancelamentoNFSeSoap", Namespace="http://tempuri.org/")]
    public partial class CancelamentoNFSe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public CancelamentoNFSe() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/mCancelamentoNFSe", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string mCancelamentoNFSe(string remessa, string cabecalho) {
            object[] results = this.Invoke("mCancelamentoNFSe", new object[] {
                        remessa,
                        cabecalho});
            return ((string)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class mCancelamentoNFSeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal mCancelamentoNFSeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
namespace GalveTix.wsConsultaLoteRPS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mConsultaLoteRPSCompletedEventHandler(object sender, mConsultaLoteRPSCompletedEventArgs e);
}
namespace GalveTix.wsConsultaNFSePorFaixa {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mConsultaNFSePorFaixaCompletedEventHandler(object sender, mConsultaNFSePorFaixaCompletedEventArgs e);
}
namespace GalveTix.wsConsultaNFSePorRPS {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mConsultaNFSePorRPSCompletedEventHandler(object sender, mConsultaNFSePorRPSCompletedEventArgs e);
}
namespace GalveTix.wsConsultaNFSeServicosPrestados {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mConsultaNFSeServicosPrestadosCompletedEventHandler(object sender, mConsultaNFSeServicosPrestadosCompletedEventArgs e);
}
namespace GalveTix.wsConsultaNFSeServicosTomadosIntermediados {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mConsultaNFSeServicosTomadosIntermediadosCompletedEventHandler(object sender, mConsultaNFSeServicosTomadosIntermediadosCompletedEventArgs e);
}
namespace GalveTix.wsEnvioLivroFiscal {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mEnvioLivroFiscalCompletedEventHandler(object sender, mEnvioLivroFiscalCompletedEventArgs e);
}
namespace GalveTix.wsEnvioLoteRPSSincrono {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mEnvioLoteRPSSincronoCompletedEventHandler(object sender, mEnvioLoteRPSSincronoCompletedEventArgs e);
}
namespace GalveTix.wsGetLivroFiscalXML {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mGetLivroFiscalXMLCompletedEventHandler(object sender, mGetLivroFiscalXMLCompletedEventArgs e);
}
