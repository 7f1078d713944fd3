/*
 * Queries the current status of one MDF-e by access key. The caller sets ChaveAcessoMDFe, and
 * GenerateXml writes a consSitMDFe request into Xml. SendToWebService posts its root element to
 * the MDFeConsulta client under a cUF/version header and wraps the answer as
 * ConsultaSituacaoMDFeResposta. EnviaConsulta refuses an empty key, then calls the inherited
 * SendRequest and returns Resposta.
 */
using System;
using System.Xml;
using Sefaz.WebServices;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaSituacaoMDFe")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaSituacaoMDFe : SefazRequisicao
    {
        public string ChaveAcessoMDFe { get; set; }
        public ConsultaSituacaoMDFeResposta Resposta { get; private set; }

        public ConsultaSituacaoMDFe() : base("MDFeConsulta")
        {
            // Starting from empty makes EnviaConsulta refuse to send until a key has been set.
            ChaveAcessoMDFe = string.Empty;
        }

        public override void GenerateXml()
        {
            // xServ is always CONSULTAR; the spaces between elements are dropped when
            // SendToWebService loads the string with PreserveWhitespace off.
            this.Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                      "<consSitMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + this.Versao + "\">" +
                      "   <tpAmb>" + (int)this.Ambiente + "</tpAmb>" +
                      "   <xServ>CONSULTAR</xServ>" +
                      "   <chMDFe>" + ChaveAcessoMDFe + "</chMDFe></consSitMDFe>";
        }

        public override void SendToWebService()
        {
            // The header object carries the UF code and layout version alongside the request body.
            Sefaz.MDFeConsulta.mdfeCabecMsg cabecMsg = new Sefaz.MDFeConsulta.mdfeCabecMsg();
            cabecMsg.cUF = this.cUf;
            cabecMsg.versaoDados = this.Versao;

            Sefaz.MDFeConsulta.MDFeConsulta WSConsulta = new Sefaz.MDFeConsulta.MDFeConsulta();
            WSConsulta.mdfeCabecMsgValue = cabecMsg;
            WSConsulta.Url = this.WebServiceUrl;
            // The certificate is attached only when one is loaded.
            if (this.Certificate.X509Certificate != null)
            {
                WSConsulta.ClientCertificates.Add(this.Certificate.X509Certificate);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.LoadXml(this.Xml);
            // mdfeConsultaMDF receives only the root element; the OuterXml of the returned node is
            // then parsed into the reply type.
            System.Xml.XmlNode result = WSConsulta.mdfeConsultaMDF(xmlDoc.DocumentElement);
            this.Resposta = new ConsultaSituacaoMDFeResposta(result.OuterXml);
        }

        public ConsultaSituacaoMDFeResposta EnviaConsulta()
        {
            // Only the empty string is rejected; the key goes into chMDFe as given, with no length
            // or format check.
            if (ChaveAcessoMDFe != string.Empty)
            {
                this.SendRequest();
                return this.Resposta;
            }
            else
            {
                throw new Exception("Informe a chave de acesso do MDF-e.");
            }
        }
    }
}
