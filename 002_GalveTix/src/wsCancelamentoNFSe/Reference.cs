namespace GalveTix.wsCancelamentoNFSe {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5483")]
    public delegate void mCancelamentoNFSeCompletedEventHandler(object sender, mCancelamentoNFSeCompletedEventArgs e);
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
