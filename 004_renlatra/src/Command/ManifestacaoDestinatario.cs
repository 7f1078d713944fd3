/*
 * Sends a recipient manifestation event for an NF-e access key to the event-reception web service
 * given by -url, and flattens the reply into output values. Prepare reads the parameters and calls
 * FindManually when no global certificate is set. Execute builds the envEvento XML with GeraXml.
 * When a certificate is present, it adds the certificate to the client and signs the infEvento
 * element. It then posts the document and copies the lot-level fields, followed by the
 * retEvento/infEvento fields. The type may be given as a name or a numeric code, and
 * CodigoTipoManifestacao and DescricaoManifestacao map between the two.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using renlatra.IO;

namespace renlatra.Command
{
    class ManifestacaoDestinatario : WebServiceCommand
    {
        private CommandParam Cnpj;
        private CommandParam ChaveAcesso;
        private CommandParam TipoManifestacao;
        private CommandParam Orgao;
        private CommandParam Uf;
        private CommandParam Versao;
        private CommandParam LoteId;
        private CommandParam SequencialEvento;
        private CommandParam Ambiente;
        private CommandParam Justificativa;
        private CommandParam Url;

        /// <summary>
        /// Built as "ID" + type code + access key + sequence padded to two digits. For example,
        /// tipo "ciencia", key K and no seq give "ID210210" + K + "01". A seq of 12 gives "12", and
        /// values of 100 or more give three digits.
        /// </summary>
        public String EventoId
        {
            get
            {
                Int32 sequencial = 1;

                if (SequencialEvento.Exists) {
                    sequencial = Int32.Parse(SequencialEvento.Values[0]);
                }
                return "ID" + CodigoTipoManifestacao(TipoManifestacao.Values[0]).ToString() + ChaveAcesso.Values[0] + sequencial.ToString("00");
            }
        }

        public ManifestacaoDestinatario() : base("ManifestacaoDestinatario")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            Cnpj = new CommandParam(args, "cnpj", 1, 1, true);
            ChaveAcesso = new CommandParam(args, new[] { "chave", "chnfe" }, 1, 1, true);
            TipoManifestacao = new CommandParam(args, new[] { "tipo" }, 1, 1, true);
            Ambiente = new CommandParam(args, new[] { "ambiente", "amb" }, 1, 1, true);
            Url = new CommandParam(args, "url", 1, 1, true);

            Orgao = new CommandParam(args, "orgao", 1, 1);
            Uf = new CommandParam(args, "uf", 1, 1);
            Versao = new CommandParam(args, new[] { "versao", "ver", "v" }, 1, 1);
            LoteId = new CommandParam(args, new[] { "loteid", "lote" }, 1, 1);
            SequencialEvento = new CommandParam(args, new[] { "sequencial", "seq" }, 1, 1);
            Justificativa = new CommandParam(args, new[] { "justificativa", "just" }, 1, 1);

            // The certificate is chosen during Prepare, so it is in place before Execute decides
            // whether to sign.
            if (Certificate.GlobalCertificate.Empty)
            {
                Certificate.GlobalCertificate.FindManually();
            }
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {            
            if (Uf.Exists)
            {
                String param = Uf.Values[0].ToUpper();
            }

            // The version defaults to "1.00". It is parsed with the invariant culture so the dot
            // is read the same on any locale, and GeraXml reformats it as "0.00", turning "1" into
            // "1.00".
            String ver = "1.00";
            if (Versao.Exists)
            {
                ver = Versao.Values[0];
            }

            Single versao = Single.Parse(ver, System.Globalization.CultureInfo.InvariantCulture);

            NFeRecepcaoEvento4.NFeRecepcaoEvento4 server = new NFeRecepcaoEvento4.NFeRecepcaoEvento4();
            server.Url = Url.Values[0];
            String xml = GeraXml(versao);

            // Without a certificate the XML is sent unsigned and no client certificate is
            // attached.
            if (!Certificate.GlobalCertificate.Empty)
            {
                server.ClientCertificates.Add(Certificate.GlobalCertificate.X509);
                // The signature covers the infEvento element, whose Id attribute is EventoId.
                xml = Certificate.GlobalCertificate.Sign(xml, "infEvento");
            }

            XmlDocument doc = new XmlDocument();
            // With PreserveWhitespace off, the whitespace-only text between the template's
            // elements is not kept when the string is loaded.
            doc.PreserveWhitespace = false;

            doc.LoadXml(xml);

            // The service receives the document element and returns the reply node, which is
            // wrapped for the relative lookups below.
            Xml.XmlNodeWrapper retEnvEvento = new Xml.XmlNodeWrapper(server.nfeRecepcaoEventoNF(doc.DocumentElement));
            CommandResponseOutput output = new CommandResponseOutput(this);

            XmlNode nidLote = retEnvEvento.SelectSingleNode("idLote");
            XmlNode ntpAmb = retEnvEvento.SelectSingleNode("tpAmb");
            XmlNode ncStatLote = retEnvEvento.SelectSingleNode("cStat");
            XmlNode nxMotivoLote = retEnvEvento.SelectSingleNode("xMotivo");

            // LoteEventoProcessado is "1" only when the lot cStat is exactly "128". A missing node
            // or any other code gives "0".
            if (ncStatLote != null)
            {
                output.Values["LoteEventoProcessado"] = (ncStatLote.InnerText == "128") ? "1" : "0";
            }
            else
            {
                output.Values["LoteEventoProcessado"] = "0";
            }

            // Optional reply fields are copied only when present, so callers must expect these
            // keys to be missing.
            if (nidLote != null)
            {
                output.Values["idLote"] = nidLote.InnerText;
            }
            if (ntpAmb != null)
            {
                output.Values["tpAmbLote"] = ntpAmb.InnerText;
            }
            if (ncStatLote != null)
            {
                output.Values["cStatLote"] = ncStatLote.InnerText;
            }
            if (nxMotivoLote != null)
            {
                output.Values["xMotivoLote"] = nxMotivoLote.InnerText;
            }

            // The event-level result sits under retEvento/infEvento, and this whole block is
            // skipped when the wrapper reports Empty.
            Xml.XmlNodeWrapper infEvento = new Xml.XmlNodeWrapper(retEnvEvento.SelectSingleNode("retEvento/infEvento"));
            if (!infEvento.Empty)
            {
                XmlNode ntpAmbEvento = infEvento.SelectSingleNode("tpAmb");
                XmlNode ncOrgao = infEvento.SelectSingleNode("cOrgao");
                XmlNode ncStat = infEvento.SelectSingleNode("cStat");
                XmlNode nxMotivo = infEvento.SelectSingleNode("xMotivo");
                XmlNode nchNFe = infEvento.SelectSingleNode("chNFe");
                XmlNode ntpEvento = infEvento.SelectSingleNode("tpEvento");
                XmlNode nxEvento = infEvento.SelectSingleNode("xEvento");
                XmlNode nnSeqEvento = infEvento.SelectSingleNode("nSeqEvento");
                XmlNode nCNPJDest = infEvento.SelectSingleNode("CNPJDest");
                XmlNode nCPFDest = infEvento.SelectSingleNode("CPFDest");
                XmlNode nemailDest = infEvento.SelectSingleNode("emailDest");
                XmlNode ndhRegEvento = infEvento.SelectSingleNode("dhRegEvento");
                XmlNode nnProt = infEvento.SelectSingleNode("nProt");

                if (ncStat != null)
                {
                    // EventoRegistrado is "1" only when the event cStat is exactly "135".
                    output.Values["EventoRegistrado"] = (ncStat.InnerText == "135") ? "1" : "0";
                }
                else
                {
                    output.Values["EventoRegistrado"] = "0";
                }

                if (ntpAmbEvento != null)
                {
                    output.Values["tpAmb"] = ntpAmbEvento.InnerText;
                }
                if (ncOrgao != null)
                {
                    output.Values["cOrgao"] = ncOrgao.InnerText;
                }
                if (ncStat != null)
                {
                    output.Values["cStat"] = ncStat.InnerText;
                }
                if (nxMotivo != null)
                {
                    output.Values["xMotivo"] = nxMotivo.InnerText;
                }
                if (nchNFe != null)
                {
                    output.Values["chNFe"] = nchNFe.InnerText;
                }
                if (ntpEvento != null)
                {
                    output.Values["tpEvento"] = ntpEvento.InnerText;
                }
                if (nxEvento != null)
                {
                    output.Values["xEvento"] = nxEvento.InnerText;
                }
                if (nnSeqEvento != null)
                {
                    output.Values["nSeqEvento"] = nnSeqEvento.InnerText;
                }
                if (nCNPJDest != null)
                {
                    output.Values["CNPJDest"] = nCNPJDest.InnerText;
                }
                if (nCPFDest != null)
                {
                    output.Values["CPFDest"] = nCPFDest.InnerText;
                }
                if (nemailDest != null)
                {
                    output.Values["emailDest"] = nemailDest.InnerText;
                }
                DateTime dhRegEvento;
                // A parseable registration time is rewritten as dd/MM/yyyy HH:mm:ss. A value
                // carrying an offset is converted to local time by TryParse, and an unparseable
                // value is left out.
                if (ndhRegEvento != null && DateTime.TryParse(ndhRegEvento.InnerText, out dhRegEvento))
                {
                    output.Values["dhRegEvento"] = dhRegEvento.ToString("dd/MM/yyyy HH:mm:ss");
                }
                if (nnProt != null)
                {
                    output.Values["nProt"] = nnProt.InnerText;
                }
            }

            return output;
        }

        /// <summary>
        /// Builds the envEvento request by string concatenation. idLote defaults to "1", cOrgao to
        /// "91" and the sequence to 1. Only the justification is XML-escaped; every other value is
        /// inserted as given.
        /// </summary>
        private String GeraXml(Single versao)
        {
            String strVersao = versao.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            String idLote = "1";
            String cOrgao = "91";
            Int32 sequencial = 1;
            
            if (LoteId.Exists)
            {
                idLote = LoteId.Values[0];
            }
            if (Orgao.Exists)
            {
                cOrgao = Orgao.Values[0];
            }
            if (SequencialEvento.Exists)
            {
                sequencial = Int32.Parse(SequencialEvento.Values[0]);
            }
            // An unrecognized type throws here, before any XML is built.
            Int32 tpManifestacao = CodigoTipoManifestacao(TipoManifestacao.Values[0]);

            // dhEvento uses the local clock with its UTC offset (zzz, such as -03:00) after a
            // literal T.
            String xmlEvento = @"<?xml version=""1.0"" encoding=""UTF-8"" ?>" +
            @"<envEvento xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""" + strVersao + @""">" +
            @"   <idLote>" + idLote + @"</idLote>" +
            @"   <evento xmlns=""http://www.portalfiscal.inf.br/nfe"" versao=""" + strVersao + @""">" +
            @"       <infEvento Id=""" + EventoId + @""">" +
            @"           <cOrgao>" + cOrgao + @"</cOrgao>" +
            @"           <tpAmb>" + Ambiente.Values[0] + @"</tpAmb>" +
            @"           <CNPJ>" + Cnpj.Values[0] + @"</CNPJ>" +
            @"           <chNFe>" + ChaveAcesso.Values[0] + @"</chNFe>" +
            @"           <dhEvento>" + DateTime.Now.ToString(@"yyyy-MM-dd\THH:mm:sszzz") + @"</dhEvento>" +
            @"           <tpEvento>" + tpManifestacao + @"</tpEvento>" +
            @"           <nSeqEvento>" + sequencial + @"</nSeqEvento>" +
            @"           <verEvento>" + strVersao + @"</verEvento>" +
            @"           <detEvento versao=""" + strVersao + @"""> " +
            @"               <descEvento>" + DescricaoManifestacao(tpManifestacao) + @"</descEvento>";
            if (Justificativa.Exists)
            {
                // SecurityElement.Escape turns &, <, >, quotes and apostrophes into entities so
                // free text cannot break the XML.
                xmlEvento += @"               <xJust>" + System.Security.SecurityElement.Escape(Justificativa.Values[0]) + @"</xJust>";
            }
            xmlEvento +=
            @"           </detEvento> " +
            @"       </infEvento>" +
            @"   </evento>" +
            @"</envEvento>";

            return xmlEvento;
        }

        /// <summary>
        /// Accents are removed and the text lower-cased, so "Ciência", "CIENCIA" and "210210" all
        /// give 210210. Anything outside the four names or codes throws.
        /// </summary>
        private static int CodigoTipoManifestacao(string input)
        {
            var strip = input.RemoveAccents().ToLower();

            if (strip == "confirmacao" || strip == "210200")
            {
                return 210200;
            }
            else if (strip == "ciencia" || strip == "210210")
            {
                return 210210;
            }
            else if (strip == "desconhecimento" || strip == "210220")
            {
                return 210220;
            }
            else if (strip == "negacao" || strip == "210240")
            {
                return 210240;
            }
            else
            {
                throw new Exception("Tipo manifestação inválida.");
            }
        }

        /// <summary>
        /// Gives the descEvento text for each of the four codes accepted by CodigoTipoManifestacao,
        /// and throws for any other code.
        /// </summary>
        private static String DescricaoManifestacao(Int32 tipoManifestacao)
        {
            switch (tipoManifestacao)
            {
                case 210200:
                    return "Confirmacao da Operacao";

                case 210210:
                    return "Ciencia da Operacao";

                case 210220:
                    return "Desconhecimento da Operacao";

                case 210240:
                    return "Operacao nao Realizada";

                default:
                    throw new Exception("Tipo manifestação inválida.");
            }
        }
    }

    class ManifestacaoDestinatarioFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new ManifestacaoDestinatario();
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                "ManifestacaoDestinatario",
                "Manifestacao",
                "Manifestar"
            };
        }
    }
}
