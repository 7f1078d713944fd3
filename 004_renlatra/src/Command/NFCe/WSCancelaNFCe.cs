/*
 * Cancels an authorized NFCe by sending a signed event to the event reception web service. Prepare
 * reads the parameters, requires a CNPJ or a CPF, and loads the certificate. Execute builds the
 * envEvento XML in GeraXmlEvento, signs its infEvento element, posts it in EnviaWebService, and
 * maps the reply into output values. The EventoId, SequencialEvento and Versao properties derive
 * their values from the parameters on each read, so they work only after Prepare has run. The
 * batch result and the event result are reported separately; the event result appears only when
 * the reply holds an infEvento element.
 */
using static renlatra.Certificate;
using renlatra.IO;
using renlatra.NFCeRecepcaoEvento4;
using renlatra.Xml;
using System;
using System.Xml;

namespace renlatra.Command.NFCe
{
    internal class CancelaNFCe : BaseCommand
    {
        private CommandParam JustificativaParam;
        private CommandParam ProtocoloParam;
        private CommandParam CnpjParam;
        private CommandParam CpfParam;
        private CommandParam ChaveAcessoParam;
        private CommandParam SequencialEventoParam;
        private CommandParam VersaoParam;
        private CommandParam AmbienteParam;
        private CommandParam UfParam;
        private CommandParam UrlParam;
        /// <summary>
        /// TipoEvento and LoteId are fixed in the constructor and go into the event id, tpEvento
        /// and idLote.
        /// </summary>
        private string TipoEvento;
        private int LoteId;

        public string EventoId
        {
            get
            {
                // For example, with access key K and no -sequencial, the id is "ID" + "110111" + K
                // + "01"; the "00" format pads sequence numbers below 10 to two digits.
                return "ID" + TipoEvento + ChaveAcessoParam.Values[0] + SequencialEvento.ToString("00");
            }
        }

        public int SequencialEvento
        {
            get
            {
                if (SequencialEventoParam.Exists)
                {
                    // int.Parse throws when the value is not an integer; without the parameter,
                    // the sequence is 1.
                    return int.Parse(SequencialEventoParam.Values[0]);
                }
                return 1;
            }
        }

        public string Versao
        {
            get
            {
                // This value fills the versao attributes of envEvento, evento and detEvento, and
                // also the verEvento element.
                if (VersaoParam.Exists)
                {
                    return VersaoParam.Values[0];
                }
                return "1.00";
            }
        }

        public CancelaNFCe() : base("CancelaNFCe")
        {
            TipoEvento = "110111";
            LoteId = 1;
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new DictionaryResponseFormat();
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            JustificativaParam = new CommandParam(args, new string[] { "justificativa", "just" }, 1, 1, true);
            ProtocoloParam = new CommandParam(args, new string[] { "protocolo", "prot" }, 1, 1, true);
            ChaveAcessoParam = new CommandParam(args, new string[] { "chave", "chaveacesso", "chnfce" }, 1, 1, true);
            SequencialEventoParam = new CommandParam(args, new string[] { "sequencial", "seq" });
            VersaoParam = new CommandParam(args, new string[] { "versao", "v" });
            AmbienteParam = new CommandParam(args, new string[] { "ambiente", "amb" }, 1, 1, true);
            UrlParam = new CommandParam(args, "url", 1, 1, true);
            UfParam = new CommandParam(args, "uf");
            CnpjParam = new CommandParam(args, "cnpj");
            CpfParam = new CommandParam(args, "cpf");

            // Para cancelar é obrigatório informar o CNPJ ou o CPF.
            if (!CnpjParam.Exists && !CpfParam.Exists) { throw new Exception("missing -cnpj and -cpf params."); }

            // Certificado
            if (GlobalCertificate.Empty)
            {
                // The certificate is loaded here in Prepare, before Execute signs the event and
                // EnviaWebService attaches the certificate to the request.
                GlobalCertificate.FindManually();
            }
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            var output = new CommandResponseOutput(this);

            // Monta dados para enviar
            var evento = GeraXmlEvento();

            // Assina XML
            string eventoAssinado = GlobalCertificate.Sign(evento, "infEvento");

            // Envia pedido de cancelamento e guarda resultado.
            var xmlRetEnvento = new XmlNodeWrapper(EnviaWebService(eventoAssinado));

            // Retorna os dados
            output.FormatValues["raw-xml"] = xmlRetEnvento.Node.OuterXml;

            // cStat and xMotivo at the root are dereferenced without checks, so the reply must
            // carry them; the fields inside infEvento below are copied only when present.
            var cStat = xmlRetEnvento.SelectSingleNode("/cStat");
            var xMotivo = xmlRetEnvento.SelectSingleNode("/xMotivo");

            // 128 is the only batch status that sets LoteEventoProcessado to 1; the event's own
            // status is checked separately below.
            output.Values["LoteEventoProcessado"] = cStat.InnerText == "128" ? "1" : "0";
            output.Values["cStatLote"] = cStat.InnerText;
            output.Values["xMotivoLote"] = xMotivo.InnerText;

            // The batch values use the keys cStatLote and xMotivoLote, so cStat and xMotivo are
            // free to hold the event's own status when infEvento exists.
            var infEvento = new XmlNodeWrapper(xmlRetEnvento.SelectSingleNode("/retEvento/infEvento"));
            if (!infEvento.Empty)
            {
                var tpAmb = infEvento.SelectSingleNode("tpAmb");
                var cStatEvento = infEvento.SelectSingleNode("cStat");
                var xMotivoEvento = infEvento.SelectSingleNode("xMotivo");
                var chNFe = infEvento.SelectSingleNode("chNFe");
                var tpEvento = infEvento.SelectSingleNode("tpEvento");
                var xEvento = infEvento.SelectSingleNode("xEvento");
                var nSeqEvento = infEvento.SelectSingleNode("nSeqEvento");
                var cnpjDest = infEvento.SelectSingleNode("CNPJDest");
                var cpfDest = infEvento.SelectSingleNode("CPFDest");
                var emailDest = infEvento.SelectSingleNode("emailDest");
                var dhRegEvento = infEvento.SelectSingleNode("dhRegEvento");
                var nProt = infEvento.SelectSingleNode("nProt");

                // Only event cStat 135 sets EventoRegistrado to 1.
                output.Values["EventoRegistrado"] = cStatEvento.InnerText == "135" ? "1" : "0";
                output.Values["cStat"] = cStatEvento.InnerText;
                output.Values["xMotivo"] = xMotivoEvento.InnerText;

                if (tpAmb != null) { output.Values["tpAmb"] = tpAmb.InnerText; }
                if (chNFe != null) { output.Values["chNFe"] = chNFe.InnerText; }
                if (tpEvento != null) { output.Values["tpEvento"] = tpEvento.InnerText; }
                if (xEvento != null) { output.Values["xEvento"] = xEvento.InnerText; }
                if (nSeqEvento != null) { output.Values["nSeqEvento"] = nSeqEvento.InnerText; }
                if (cnpjDest != null) { output.Values["CNPJDest"] = cnpjDest.InnerText; }
                if (cpfDest != null) { output.Values["CPFDest"] = cpfDest.InnerText; }
                if (emailDest != null) { output.Values["emailDest"] = emailDest.InnerText; }
                // TryParse converts a time that carries a UTC offset into local time; a value it
                // cannot parse leaves dhRegEvento out of the output.
                if (dhRegEvento != null && DateTime.TryParse(dhRegEvento.InnerText, out var dt))
                {
                    output.Values["dhRegEvento"] = dt.ToString("dd/MM/yyyy HH:mm:ss");
                }
                if (nProt != null) { output.Values["nProt"] = nProt.InnerText; }
            }

            return output;
        }

        private string GeraXmlEvento()
        {
            string evento;
            // RS is the default state when -uf is absent; IBGE.CodigoUF turns the state into the
            // cOrgao value.
            string uf = "RS";
            if (UfParam.Exists)
            {
                uf = UfParam.Values[0];
            }

            // The indentation spaces are part of the string, but EnviaWebService later loads it
            // with PreserveWhitespace false, which drops whitespace-only text between elements.
            // idLote is written without padding here.
            evento = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                "<envEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                "   <idLote>" + LoteId + "</idLote>" +
                "   <evento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                "       <infEvento Id=\"" + EventoId + "\">" +
                "           <cOrgao>" + IBGE.CodigoUF(uf) + "</cOrgao>" +
                "           <tpAmb>" + AmbienteParam.Values[0] + "</tpAmb>";

            // When both -cnpj and -cpf are given, only the CNPJ is written.
            if (CnpjParam.Exists)
            {
                evento += "           <CNPJ>" + CnpjParam.Values[0] + "</CNPJ>";
            }
            else if (CpfParam.Exists)
            {
                evento += "           <CPF>" + CpfParam.Values[0] + "</CPF>";
            }

            // dhEvento uses the local clock: the escaped \T puts a literal T between the date and
            // the time, and zzz appends the UTC offset, such as -03:00. Only the justification is
            // passed through SecurityElement.Escape; every other parameter value is inserted as
            // given.
            evento += "           <chNFe>" + ChaveAcessoParam.Values[0] + "</chNFe>" +
                "           <dhEvento>" + DateTime.Now.ToString("yyyy-MM-dd\\THH:mm:sszzz") + "</dhEvento>" +
                "           <tpEvento>" + TipoEvento + "</tpEvento>" +
                "           <nSeqEvento>" + SequencialEvento + "</nSeqEvento>" +
                "           <verEvento>" + Versao + "</verEvento>" +
                "           <detEvento versao=\"" + Versao + "\">" +
                "               <descEvento>Cancelamento</descEvento>" +
                "               <nProt>" + ProtocoloParam.Values[0] + "</nProt>" +
                "               <xJust>" + System.Security.SecurityElement.Escape(JustificativaParam.Values[0]) + "</xJust>" +
                "           </detEvento>" +
                "       </infEvento>" +
                "   </evento>" +
                "</envEvento>";

            return evento;
        }

        private XmlNode EnviaWebService(string xml)
        {
            // The client's URL comes from -url, and the global certificate is added as its client
            // certificate before the call.
            var nfCancel = new NFCeRecepcaoEvento4.NFeRecepcaoEvento4();
            nfCancel.Url = UrlParam.Values[0];
            nfCancel.ClientCertificates.Add(GlobalCertificate.X509);

            var doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            doc.LoadXml(xml);

            return nfCancel.nfeRecepcaoEvento(doc.DocumentElement);
        }
    }

    internal class CancelaNFCeFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new CancelaNFCe();
        }

        public override string[] GetCommandKeys()
        {
            return new string[] { "cancelanfce", "cancelarnfce" };
        }
    }
}
