/*
 * Builds and sends an MDF-e receipt query. The caller sets NumeroRecibo, and GenerateXml writes
 * the consReciMDFe request into Xml. SendToWebService posts that request to the MDFeRetRecepcao
 * client with a cUF/version header and wraps the answer as ConsultaAutorizacaoMDFeResposta.
 * EnviaConsulta checks the receipt number, calls the inherited SendRequest and returns Resposta,
 * which only SendToWebService assigns.
 */
using System;
using System.Xml;

using Sefaz.WebServices;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaAutorizacaoMDFe")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaAutorizacaoMDFe : SefazRequisicao
    {
        public string NumeroRecibo { get; set; }
        public ConsultaAutorizacaoMDFeResposta Resposta { get; private set; }

        public ConsultaAutorizacaoMDFe() : base("MDFeRetRecepcao")
        {
        }

        public override void GenerateXml()
        {
            // Ambiente is cast to int, so the enum's numeric value goes into tpAmb; Versao fills
            // both the versao attribute here and versaoDados in the header.
            this.Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<consReciMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + this.Versao + "\">" +
                " <tpAmb>" + (int)this.Ambiente + "</tpAmb>" +
                "<nRec>" + NumeroRecibo + "</nRec>" +
                "</consReciMDFe>";
        }

        public override void SendToWebService()
        {
            Sefaz.WSMDFeRetRecepcao.mdfeCabecMsg mdfeCabec = new Sefaz.WSMDFeRetRecepcao.mdfeCabecMsg();
            mdfeCabec.cUF = this.cUf;
            mdfeCabec.versaoDados = this.Versao;

            Sefaz.WSMDFeRetRecepcao.MDFeRetRecepcao mdfeRetRecepcao = new Sefaz.WSMDFeRetRecepcao.MDFeRetRecepcao();
            mdfeRetRecepcao.mdfeCabecMsgValue = mdfeCabec;
            mdfeRetRecepcao.Url = this.WebServiceUrl;
            // The client certificate is attached only when one is loaded; otherwise the call goes
            // out without it.
            if (this.Certificate.X509Certificate != null) {
                mdfeRetRecepcao.ClientCertificates.Add(this.Certificate.X509Certificate);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With PreserveWhitespace off, the space before tpAmb is dropped on load, and only the
            // root element is passed as the message body.
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.LoadXml(this.Xml);
            XmlNode result = mdfeRetRecepcao.mdfeRetRecepcao(xmlDoc.DocumentElement);
            this.Resposta = new ConsultaAutorizacaoMDFeResposta(result.OuterXml);
        }

        public ConsultaAutorizacaoMDFeResposta EnviaConsulta()
        {
            // A missing (null) or empty receipt number is rejected here.
            if (!string.IsNullOrEmpty(this.NumeroRecibo))
            {
                this.SendRequest();
                // Resposta is set only in SendToWebService, so this returns what that method last
                // stored, or null if it never ran on this instance.
                return this.Resposta;
            }
            else {
                throw new Exception("Informe o número do recibo.");
            }
        }
    }
}
