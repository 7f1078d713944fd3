/*
 * Sends an NFCe to the authorization web service as an asynchronous batch. Prepare reads the -xml
 * file path and the -url endpoint and fixes the layout version and batch id. Execute loads the
 * note, wraps its root element in an enviNFe batch through GeraLote, and posts it through
 * EnviaWebService with the global certificate. The reply's status and reason are always copied
 * into the output, but the receipt details are copied only when the batch status is 103. Execute
 * relies on the parameter fields that Prepare sets.
 */
using static renlatra.Certificate;
using renlatra.IO;
using renlatra.NFCeAutorizacao4;
using renlatra.Xml;
using System;
using System.Xml;

namespace renlatra.Command.NFCe
{
    internal class TransmiteNFCe : WebServiceCommand
    {
        private CommandParam XmlParam;
        private CommandParam UrlParam;
        private string Versao;
        private string LoteId;

        public TransmiteNFCe() : base("TransmiteNFCe")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            XmlParam = new CommandParam(args, "xml", 1);
            UrlParam = new CommandParam(args, "url", 1);
            // Versao and LoteId are constants here; GeraLote later pads LoteId with zeros to 12
            // characters.
            Versao = "4.00";
            LoteId = "1";
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            // Both checks throw before any certificate lookup or file access, so a missing
            // parameter stops the command before anything is sent.
            if (!XmlParam.Exists || XmlParam.Values.Length == 0) { throw new System.Exception("missing -xml param."); }
            if (!UrlParam.Exists || UrlParam.Values.Length == 0) { throw new System.Exception("missing -url param."); }

            // Certificado
            if (GlobalCertificate.Empty)
            {
                // A certificate is loaded only when none is loaded yet; EnviaWebService attaches
                // GlobalCertificate.X509 as the request's client certificate.
                GlobalCertificate.FindManually();
            }

            // Monta com NFe
            var doc = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs or entities
            // that the file references.
            doc.XmlResolver = null;
            doc.Load(XmlParam.Values[0]);
            // Only the root element's markup goes into the batch, so the file's own XML
            // declaration is dropped and GeraLote supplies one.
            string nota = GeraLote(doc.DocumentElement.OuterXml);

            // Envia o lote e guarda resultado.
            var xmlRetEnvio = new XmlNodeWrapper(EnviaWebService(nota));

            // Retorna os dados
            var output = new CommandResponseOutput(this);
            output.FormatValues["raw-xml"] = xmlRetEnvio.Node.OuterXml;

            var cStat = xmlRetEnvio.SelectSingleNode("/cStat");
            var xMotivo = xmlRetEnvio.SelectSingleNode("/xMotivo");

            output.Values["cStat"] = cStat.InnerText;
            output.Values["xMotivo"] = xMotivo.InnerText;
            // cStat 103 is the only value that sets LoteRecebido to 1 and enables the receipt
            // fields below.
            output.Values["LoteRecebido"] = cStat.InnerText == "103" ? "1" : "0";

            if (cStat.InnerText == "103")
            {
                var tpAmb = xmlRetEnvio.SelectSingleNode("/tpAmb");
                var verAplic = xmlRetEnvio.SelectSingleNode("/verAplic");
                var cUf = xmlRetEnvio.SelectSingleNode("/cUF");
                var dhRecbto = xmlRetEnvio.SelectSingleNode("/dhRecbto");
                // nRec matches the nRec element that ConsultaNFCe builds from its -recibo value.
                var nRec = xmlRetEnvio.SelectSingleNode("/infRec/nRec");
                var tMed = xmlRetEnvio.SelectSingleNode("/infRec/tMed");

                // Each receipt field is optional and is copied only when the reply contains it.
                if (tpAmb != null) { output.Values["tpAmb"] = tpAmb.InnerText; }
                if (verAplic != null) { output.Values["verAplic"] = verAplic.InnerText; }
                if (cUf != null) { output.Values["cUf"] = cUf.InnerText; }
                if (dhRecbto != null) { output.Values["dhRecbto"] = dhRecbto.InnerText; }
                if (nRec != null) { output.Values["nRec"] = nRec.InnerText; }
                if (tMed != null) { output.Values["tMed"] = tMed.InnerText; }
            }

            return output;
        }

        private string GeraLote(string xml)
        {
            // For example, LoteId "1" becomes <idLote>000000000001</idLote>. indSinc is fixed at
            // 0, and the note's markup is inserted unchanged, so its namespace declaration stays
            // as written in the file.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                "<idLote>" + LoteId.PadLeft(12, '0') + "</idLote>" +
                "<indSinc>0</indSinc>" +
                xml +
                "</enviNFe>";
        }

        private XmlNode EnviaWebService(string xml)
        {
            var nfeAutorizacao = new NFeAutorizacao4();
            nfeAutorizacao.Url = UrlParam.Values[0];
            nfeAutorizacao.ClientCertificates.Add(GlobalCertificate.X509);

            var doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            // Reparsing the string gives the element that the service client takes; with
            // PreserveWhitespace false, whitespace-only text between elements is discarded.
            doc.LoadXml(xml);

            return nfeAutorizacao.nfeAutorizacaoLote(doc.DocumentElement);
        }
    }
}
