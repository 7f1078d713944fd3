/*
 * Asks the UF's NF-e service for its status. GenerateXml builds consStatServ from the base class's
 * Versao, Ambiente and cUf. SendToWebService posts that document to NFeStatusServico4 and wraps
 * the returned node in StatusServico. EnviaConsulta runs the base class's SendRequest and returns
 * Resposta. Resposta stays null unless SendToWebService ran. The class is exposed to COM under the
 * ProgId Sefaz.ConsultaStatusServico with an AutoDual class interface.
 */
using System.Xml;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Consulta o status do serviço de NF-e da UF (consStatServ).
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaStatusServico")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaStatusServico : SefazRequisicao
    {
        /// <summary>
        /// Only SendToWebService sets this value.
        /// </summary>
        public StatusServico Resposta { get; private set; }

        public ConsultaStatusServico() : base("NFeStatusServico")
        {
        }

        public override void GenerateXml()
        {
            // tpAmb is written as the enum's number: KProducao gives 1 and KHomologacao gives 2.
            this.Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                      "<consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + this.Versao + "\">" +
                      "   <tpAmb>" + (int)this.Ambiente + "</tpAmb>" +
                      "   <cUF>" + this.cUf + "</cUF>" +
                      "   <xServ>STATUS</xServ></consStatServ>";
        }

        public StatusServico EnviaConsulta()
        {
            this.SendRequest();
            return this.Resposta;
        }

        public override void SendToWebService()
        {
            Sefaz.NFeStatusServico4.NFeStatusServico4 WSStatus = new Sefaz.NFeStatusServico4.NFeStatusServico4();
            WSStatus.Url = this.WebServiceUrl;
            // A client certificate is attached only when the base class holds one.
            if (this.Certificate.X509Certificate != null)
            {
                WSStatus.ClientCertificates.Add(this.Certificate.X509Certificate);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // The whitespace runs between tags in the built string are insignificant, and with
            // PreserveWhitespace false they are dropped on load.
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.LoadXml(this.Xml);
            // The SOAP method takes an XmlNode, so the consStatServ root element itself is sent as
            // the message content.
            XmlNode result = WSStatus.nfeStatusServicoNF(xmlDoc.DocumentElement);
            // The whole returned element, as text, is what StatusServico receives.
            this.Resposta = new StatusServico(result.OuterXml);
        }
    }
}
