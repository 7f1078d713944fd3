using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Sefaz.cteRetRecepcao;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Queries by receipt number the authorization result of freight documents. The reply is parsed
    /// into Resposta by SendToWebService.
    /// </summary>
    [ProgId("Sefaz.ConsultaAutorizacaoCTe")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ConsultaAutorizacaoCTe : SefazRequisicao
    {
        /// <summary>
        /// Obtém ou define o número do recibo.
        /// </summary>
        public string NumeroRecibo { get; set; }

        /// <summary>
        /// Retorna a resposta do webservice.
        /// </summary>
        public ConsultaAutorizacaoCTeResposta Resposta { get; private set; }

        /// <summary>
        /// Inicializa uma nova instância da classe ConsultaAutorizacaoCTe.
        /// </summary>
        public ConsultaAutorizacaoCTe()
            : base("CTeRetRecepcao")
        {
        }

        /// <summary>
        /// Gera o xml para realizar a consulta da autorização do Conhecimento de Transporte Eletrônico.
        /// </summary>
        public override void GenerateXml()
        {
            Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                  "<consReciCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + Versao + "\">" + 
                  " <tpAmb>" + ((int)Ambiente).ToString() + "</tpAmb>" +
                  "<nRec>" + NumeroRecibo + "</nRec>" +
                  "</consReciCTe>";
        }

        /// <summary>
        /// Conecta-se ao endereço do webservice e retorna a resposta do mesmo.
        /// </summary>
        public override void SendToWebService()
        {
            // The SOAP header carries the state code and the same Versao used in the consReciCTe
            // versao attribute.
            cteCabecMsg cabec = new cteCabecMsg();
            cabec.cUF = this.cUf;
            cabec.versaoDados = Versao;

            CteRetRecepcao retRecepcao = new CteRetRecepcao();
            retRecepcao.cteCabecMsgValue = cabec;
            retRecepcao.Url = WebServiceUrl;

            // A client certificate is attached only when one is loaded.
            if (Certificate.X509Certificate != null)
            {
                retRecepcao.ClientCertificates.Add(Certificate.X509Certificate);
            }

            // The proxy takes an XmlNode, so the generated text is parsed first. With
            // PreserveWhitespace off, the loose spaces from GenerateXml are not kept as whitespace
            // nodes.
            XmlDocument xmlCte = new XmlDocument();
            xmlCte.PreserveWhitespace = false;
            xmlCte.LoadXml(Xml);

            XmlNode xmlRetorno = retRecepcao.cteRetRecepcao(xmlCte.DocumentElement);

            // Resposta do webservice.
            Resposta = new ConsultaAutorizacaoCTeResposta(xmlRetorno.OuterXml);
        }

        /// <summary>
        /// Realiza a consulta e retorna o resultado da mesma.
        /// </summary>
        /// <returns>Os resultados obtidos pelo webservice</returns>
        public ConsultaAutorizacaoCTeResposta EnviaConsulta()
        {
            // A missing (null) or empty receipt number throws before any request is sent.
            if (!String.IsNullOrEmpty(NumeroRecibo))
            {
                SendRequest();
                return Resposta;
            }
            else
            {
                throw new Exception("Informe o número do recibo.");
            }
        }
    }
}
