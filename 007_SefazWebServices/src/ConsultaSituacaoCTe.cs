/*
 * Queries the current status of one CT-e by access key. The caller sets ChaveAcessoCTe, and
 * GenerateXml writes a consSitCTe request into Xml. SendToWebService posts its root element to the
 * CteConsulta client under a cUF/version header and wraps the answer as
 * ConsultaSituacaoCTeResposta. EnviaConsulta refuses an empty key, then calls the inherited
 * SendRequest and returns Resposta.
 */
using System;
using System.Xml;
using Sefaz.WebServices;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaSituacaoCTe")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaSituacaoCTe : SefazRequisicao
    {
        public string ChaveAcessoCTe { get; set; }
        public ConsultaSituacaoCTeResposta Resposta { get; private set; }

        public ConsultaSituacaoCTe() : base("CTeConsultaSituacao")
        {
            // Starting from empty makes EnviaConsulta refuse to send until a key has been set.
            ChaveAcessoCTe = string.Empty;
        }

        public override void GenerateXml()
        {
            // xServ is always CONSULTAR; the spaces between elements are dropped when
            // SendToWebService loads the string with PreserveWhitespace off.
            this.Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                      "<consSitCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + this.Versao + "\">" +
                      "   <tpAmb>" + (int)this.Ambiente + "</tpAmb>" +
                      "   <xServ>CONSULTAR</xServ>" +
                      "   <chCTe>" + ChaveAcessoCTe + "</chCTe></consSitCTe>";
        }

        public ConsultaSituacaoCTeResposta EnviaConsulta()
        {
            // Only the empty string is rejected; the key goes into chCTe as given, with no length
            // or format check.
            if (this.ChaveAcessoCTe != string.Empty)
            {
                this.SendRequest();
                // Resposta is assigned only in SendToWebService, so this is what that method last
                // stored.
                return this.Resposta;
            }
            else
            {
                throw new Exception("Informe a chave de acesso do CT-e.");
            }
        }

        public override void SendToWebService()
        {
            // The header object carries the UF code and layout version alongside the request body.
            Sefaz.CteConsulta.cteCabecMsg cabecMsg = new Sefaz.CteConsulta.cteCabecMsg();
            cabecMsg.cUF = this.cUf;
            cabecMsg.versaoDados = this.Versao;

            Sefaz.CteConsulta.CteConsulta WSConsulta = new Sefaz.CteConsulta.CteConsulta();
            WSConsulta.cteCabecMsgValue = cabecMsg;
            WSConsulta.Url = this.WebServiceUrl;
            // The certificate is attached only when one is loaded.
            if (this.Certificate.X509Certificate != null)
            {
                WSConsulta.ClientCertificates.Add(this.Certificate.X509Certificate);
            }

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.LoadXml(this.Xml);
            // cteConsultaCT receives only the root element; the OuterXml of the returned node is
            // then parsed into the reply type.
            System.Xml.XmlNode result = WSConsulta.cteConsultaCT(xmlDoc.DocumentElement);
            this.Resposta = new ConsultaSituacaoCTeResposta(result.OuterXml);
        }
    }
}
