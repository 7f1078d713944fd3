/*
 * Queries the result of a previously sent NFCe batch by receipt number and, when the note is
 * authorized, builds the final nfeProc XML. Execute checks the four parameters, sends the
 * consReciNFe request built by GeraXml to the -url endpoint with the global certificate, and reads
 * the batch status from the reply. It reads the protocol inside protNFe only when the batch status
 * is 104. When the protocol status is 100 or 150, it reloads the -xml file, and MontaXmlFinal
 * joins the note and the protocol. raw-xml is set only in that authorized case.
 */
using static renlatra.Certificate;
using renlatra.IO;
using renlatra.NFCeRetAutorizacao4;
using renlatra.Xml;
using System;
using System.Xml;

namespace renlatra.Command.NFCe
{
    internal class ConsultaNFCe : WebServiceCommand
    {
        private CommandParam XmlParam;
        private CommandParam ReciboParam;
        private CommandParam UrlParam;
        private CommandParam AmbienteParam;
        private string Versao;

        public ConsultaNFCe() : base("ConsultaNFCe")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            XmlParam = new CommandParam(args, "xml", 1);
            ReciboParam = new CommandParam(args, "recibo", 1);
            UrlParam = new CommandParam(args, "url", 1);
            AmbienteParam = new CommandParam(args, new string[] { "ambiente", "amb" }, 1);
            Versao = "4.00";
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            // All four checks run before the certificate lookup and the network call.
            if (!XmlParam.Exists || XmlParam.Values.Length == 0) { throw new System.Exception("missing -xml param."); }
            if (!ReciboParam.Exists || ReciboParam.Values.Length == 0) { throw new System.Exception("missing -recibo param."); }
            if (!UrlParam.Exists || UrlParam.Values.Length == 0) { throw new System.Exception("missing -url param."); }
            if (!AmbienteParam.Exists || AmbienteParam.Values.Length == 0) { throw new System.Exception("missing -ambiente param."); }

            // Certificado
            if (GlobalCertificate.Empty)
            {
                GlobalCertificate.FindManually();
            }

            // Envia
            var ws = new NFeRetAutorizacao4();
            ws.Url = UrlParam.Values[0];
            ws.ClientCertificates.Add(GlobalCertificate.X509);
            string xml = GeraXml();
            var docXml = new XmlDocument();
            docXml.PreserveWhitespace = false;
            // Loading with PreserveWhitespace false drops the space that GeraXml puts before
            // <tpAmb>.
            docXml.LoadXml(xml);
            var xmlRetorno = new XmlNodeWrapper(ws.nfeRetAutorizacaoLote(docXml.DocumentElement));

            var output = new CommandResponseOutput(this);

            var cStatLote = xmlRetorno.SelectSingleNode("/cStat");
            var xMotivoLote = xmlRetorno.SelectSingleNode("/xMotivo");
            output.Values["cStatLote"] = cStatLote.InnerText;
            output.Values["xMotivoLote"] = xMotivoLote.InnerText;

            // 104 is the only batch status that sets LoteProcessado to 1 and leads to the protocol
            // being read.
            output.Values["LoteProcessado"] = cStatLote.InnerText == "104" ? "1" : "0";

            if (cStatLote.InnerText == "104")
            {
                var cStat = xmlRetorno.SelectSingleNode("/protNFe/infProt/cStat");
                var xMotivo = xmlRetorno.SelectSingleNode("/protNFe/infProt/xMotivo");
                output.Values["cStat"] = cStat.InnerText;
                output.Values["xMotivo"] = xMotivo.InnerText;

                // Protocol statuses 100 and 150 both count as authorized; any other status gives
                // NFeAutorizada 0 and no raw-xml.
                string nfeAutorizada = cStat.InnerText == "100" || cStat.InnerText == "150" ? "1" : "0";
                output.Values["NFeAutorizada"] = nfeAutorizada;

                if (nfeAutorizada == "1")
                {
                    // Lê nota para montar o xml final com o protocolo
                    var nfe = new XmlDocument();
                    nfe.XmlResolver = null;
                    // The note is read again from disk, so the final XML holds the file as stored,
                    // and no external resources are resolved during the load.
                    nfe.Load(XmlParam.Values[0]);

                    var protocolo = xmlRetorno.SelectSingleNode("/protNFe");
                    output.FormatValues["raw-xml"] = MontaXmlFinal(nfe, protocolo);

                    var chNfe = xmlRetorno.SelectSingleNode("/protNFe/infProt/chNFe");
                    var dhRecbto = xmlRetorno.SelectSingleNode("/protNFe/infProt/dhRecbto");
                    var nProt = xmlRetorno.SelectSingleNode("/protNFe/infProt/nProt");
                    if (chNfe != null) { output.Values["chNFe"] = chNfe.InnerText; }
                    if (dhRecbto != null && DateTime.TryParse(dhRecbto.InnerText, out DateTime dt)) { output.Values["dhRecbto"] = dt.ToString("dd/MM/yyyy HH:mm:ss"); }
                    if (nProt != null) { output.Values["nProt"] = nProt.InnerText; }
                    if (cStat != null) { output.Values["cStat"] = cStat.InnerText; }
                    if (xMotivo != null) { output.Values["xMotivo"] = xMotivo.InnerText; }
                }
            }
            else
            {
                // When the batch was not processed, cStat and xMotivo repeat the batch values, so
                // both keys are set on every path.
                output.Values["cStat"] = cStatLote.InnerText;
                output.Values["xMotivo"] = xMotivoLote.InnerText;
            }

            return output;
        }

        private string GeraXml()
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                " <tpAmb>" + AmbienteParam.Values[0] + "</tpAmb>" +
                "<nRec>" + ReciboParam.Values[0] + "</nRec>" +
                "</consReciNFe>";
        }

        private string MontaXmlFinal(XmlDocument xmlNFe, XmlNode xmlProt)
        {
            // nfeProc takes the namespace of the note's root element and is created in the note's
            // document, but it is never added to that document as its root.
            var docRetorno = xmlNFe.CreateElement("nfeProc", xmlNFe.DocumentElement.NamespaceURI);
            docRetorno.SetAttribute("versao", Versao);
            // AppendChild moves the root element out of xmlNFe into nfeProc, which leaves xmlNFe
            // without a root.
            docRetorno.AppendChild(xmlNFe.DocumentElement);

            // protNFe belongs to the reply's document, so it must be imported into the note's
            // document before AppendChild, which would otherwise throw ArgumentException; the true
            // argument copies the whole subtree.
            var protocol = docRetorno.OwnerDocument.ImportNode(xmlProt, true);
            docRetorno.AppendChild(protocol);

            // OuterXml has no declaration, so one is prefixed; the result is nfeProc holding the
            // note followed by its protocol.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + docRetorno.OuterXml;
        }
    }

    internal class ConsultaNFCeFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new ConsultaNFCe();
        }

        public override string[] GetCommandKeys()
        {
            return new string[] { "consultanfce", "consultarnfce" };
        }
    }
}
