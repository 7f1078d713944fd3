/*
 * Queries the processing result of an NFC-e batch by receipt number. GenerateXml writes a
 * consReciNFe request into Xml. SendToWebService chooses a service client by the numeric Versao:
 * layout 4 and above use NFeRetAutorizacao4 with no header object, while older layouts use
 * NfeRetAutorizacao with an nfeCabecMsg carrying cUF and versaoDados. Both paths post the
 * request's root element and wrap the reply in the shared ConsultaAutorizacaoNFeResposta.
 * EnviaConsulta checks NumeroRecibo before calling SendRequest.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

using Sefaz.WebServices;
using Sefaz.Xml;
using Sefaz.Extensions;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaAutorizacaoNFCe")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaAutorizacaoNFCe : SefazRequisicao
    {
        public string NumeroRecibo { get; set; }
        /// <summary>
        /// Typed as the NF-e reply class, which reads the retConsReciNFe element that answers the
        /// consReciNFe request built below.
        /// </summary>
        public ConsultaAutorizacaoNFeResposta Resposta { get; private set; }

        public ConsultaAutorizacaoNFCe() : base("NFCeRetAutorizacao")
        {
        }

        public override void GenerateXml()
        {
            // Ambiente is written as its integer value and NumeroRecibo is copied into nRec as
            // given.
            this.Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + this.Versao + "\">" +
                " <tpAmb>" + (int)this.Ambiente + "</tpAmb>" +
                "<nRec>" + NumeroRecibo + "</nRec>" +
                "</consReciNFe>";
        }

        public override void SendToWebService()
        {

            XmlNode result;
            // Parsing with the invariant culture makes "4.00" read as 4.0 even where the machine's
            // decimal separator is a comma. "4.00" takes this branch and "3.10" (3.1) the other
            // one. A Versao that is null or not a number makes float.Parse throw before any call
            // is made.
            if (float.Parse(this.Versao, CultureInfo.InvariantCulture) >= 4)
            {
                Sefaz.NFeRetAutorizacao4.NFeRetAutorizacao4 nfeRetAutorizacao4 = new Sefaz.NFeRetAutorizacao4.NFeRetAutorizacao4();
                nfeRetAutorizacao4.Url = this.WebServiceUrl;
                // The certificate is attached only when one is loaded.
                if (this.Certificate.X509Certificate != null)
                {
                    nfeRetAutorizacao4.ClientCertificates.Add(this.Certificate.X509Certificate);
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.PreserveWhitespace = false;
                xmlDoc.LoadXml(this.Xml);
                result = nfeRetAutorizacao4.nfeRetAutorizacaoLote(xmlDoc.DocumentElement);
            }
            else
            {
                // The pre-4 client takes a header object, so cUF and the layout version travel in
                // nfeCabecMsg rather than in the request body.
                Sefaz.NFeRetAutorizacao.nfeCabecMsg nfeCabec = new Sefaz.NFeRetAutorizacao.nfeCabecMsg();
                nfeCabec.cUF = this.cUf;
                nfeCabec.versaoDados = this.Versao;

                Sefaz.NFeRetAutorizacao.NfeRetAutorizacao nfeRetAutorizacao = new Sefaz.NFeRetAutorizacao.NfeRetAutorizacao();
                nfeRetAutorizacao.nfeCabecMsgValue = nfeCabec;
                nfeRetAutorizacao.Url = this.WebServiceUrl;
                if (this.Certificate.X509Certificate != null)
                {
                    nfeRetAutorizacao.ClientCertificates.Add(this.Certificate.X509Certificate);
                }

                // With PreserveWhitespace off, the space before tpAmb is dropped on load in both
                // branches.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.PreserveWhitespace = false;
                xmlDoc.LoadXml(this.Xml);
                result = nfeRetAutorizacao.nfeRetAutorizacaoLote(xmlDoc.DocumentElement);
            }

            // result is assigned in both branches, so the reply is parsed the same way whichever
            // client answered.
            this.Resposta = new ConsultaAutorizacaoNFeResposta(result.OuterXml);
        }

        public ConsultaAutorizacaoNFeResposta EnviaConsulta()
        {
            // A missing (null) or empty receipt number is rejected here.
            if (!string.IsNullOrEmpty(NumeroRecibo))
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
