/*
 * Builds, signs and sends MDF-e events to a SOAP reception service. Only two kinds are accepted:
 * encerramento, mapped to code 110112, and cancelamento, mapped to 110111, chosen by the -evento
 * text. Prepare validates the event name before reading anything else, then enforces the extra
 * arguments each kind needs. Execute generates the event XML from the captured parameters and has
 * the global certificate sign its infEvento element. It then posts the result through
 * MDFeRecepcaoEvento and copies whichever fields of the returned infEvento exist into output
 * values. GetTipoEvento is the one mapping from name to code, used for validation, the event ID
 * and the tpEvento element.
 */
using renlatra.IO;
using System;
using System.Xml;
using static renlatra.Certificate;
using renlatra.Xml;
using System.Security.Cryptography.X509Certificates;
using Sefaz.WSMDFeRecepcaoEvento;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Corresponde ao comando para transmitir XML de Evento de MDF-e
    /// </summary>
    class EventoMDFe : WebServiceCommand
    {
        #region parametros

        /// <summary>
        /// Parâmetro de eventos.
        /// </summary>
        private CommandParam DescricaoEventoParam;

        /// <summary>
        /// Parâmetro ChaveDeAcessoMDFe
        /// </summary>
        private CommandParam ChaveAcessoMDFeParam;

        /// <summary>
        /// Parâmetro Protocolo
        /// </summary>
        private CommandParam ProtocoloParam;
        
        /// <summary>
        /// Parâmetro Sequencial do evento
        /// </summary>
        private CommandParam SequencialEventoParam;
        
        /// <summary>
        /// Parâmetro Versão
        /// </summary>
        private CommandParam VersaoParam;
        
        /// <summary>
        /// Parâmetro UF
        /// </summary>
        private CommandParam UfParam;

        /// <summary>
        /// Parâmetro Ambiente
        /// </summary>
        private CommandParam AmbienteParam;

        /// <summary>
        /// Parâmetro Url
        /// </summary>
        private CommandParam UrlParam;
       
        /// <summary>
        /// Parâmetro UF do Encerramento
        /// </summary>
        private CommandParam UfEncerramentoParam;

        /// <summary>
        /// Parâmetro Cidade do Encerramento.
        /// </summary>
        private CommandParam MunicipioEncerramentoParam;
       
        /// <summary>
        /// Parâmetro justificativa do Cancelamento.
        /// </summary>
        private CommandParam JustificativaParam;

        /// <summary>
        /// The ID is "ID" + event code + access key + sequence formatted with at least two digits.
        /// For example, cancelamento with sequence "1" gives "ID110111", then the key, then "01",
        /// while a sequence of 123 stays "123". nSeqEvento in the XML carries the raw text, not
        /// this padded form.
        /// </summary>
        public string EventoId
        {
            get
            {
                // int.Parse throws FormatException when the sequence argument is not numeric, so
                // building either event fails at this point.
                int seq = int.Parse(SequencialEventoParam.Values[0]);
                return "ID" + GetTipoEvento(DescricaoEventoParam.Values[0]) + ChaveAcessoMDFeParam.Values[0] + seq.ToString("00");
            }
        }

        public string Cnpj
        {
            get
            {
                // The 14 characters starting at index 6 of the access key are sent as the CNPJ. A
                // key shorter than 20 characters makes Substring throw
                // ArgumentOutOfRangeException.
                return ChaveAcessoMDFeParam.Values[0].Substring(6, 14);
            }
        }
        #endregion parametros

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="EventoMDFe"/>.
        /// </summary>
        public EventoMDFe() : base("EventoMDFe") { }

        /// <summary>
        /// Peenche todos os atributos disponíveis para este comando com os valores presentes nos argumentos da linha de comando.
        /// </summary>        
        /// <param name="args"></param>
        override protected void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            // The event name is read first, so an unknown event fails before any other argument is
            // inspected.
            this.DescricaoEventoParam = new CommandParam(args, new string[] { "evento", "e" }, 1, 1, true);

            //retorna erro caso evento diferente dos permitidos
            string cod = GetTipoEvento(DescricaoEventoParam.Values[0]);
            // GetTipoEvento returns an empty string for every name other than the two supported
            // ones.
            if(cod == string.Empty) throw new Exception("Evento inválido");

            this.ChaveAcessoMDFeParam = new CommandParam(args, new string[] { "chaveacesso", "chmdfe", "ca" }, 1, 1, true);

            this.ProtocoloParam = new CommandParam(args, new string[] { "protocolo", "prot", "protmdfe", "nprot"}, 1, 1, true);

            this.SequencialEventoParam = new CommandParam(args, new string[] { "sequencial", "seq" }, 1, 1, true);

            this.VersaoParam = new CommandParam(args, new string[] { "versao", "v" }, 1, 1, true);

            this.UfParam = new CommandParam(args, new string[] { "uf"}, 1, 1, true);

            this.AmbienteParam = new CommandParam(args, new string[] {"ambiente", "amb"}, 1, 1, true);

            this.UrlParam = new CommandParam(args, "url", 1, 1, true);
            
            // The closing UF and municipality are optional at parse time and are enforced only
            // below, for closing events.
            this.UfEncerramentoParam = new CommandParam(args, new string[] { "ufencerramento", "ufenc" }, 1, 1, false);

            this.MunicipioEncerramentoParam = new CommandParam(args, new string[] { "munencerramento", "munenc" }, 1, 1, false);
            if (cod == "110112") //encerramento
            {
                // A closing event needs both the closing UF and the closing municipality. If
                // either is missing, the command aborts here.
                if (!this.UfEncerramentoParam.Exists || !this.MunicipioEncerramentoParam.Exists) throw new Exception("Evento encerramento precisa informar UF e município encerramento");
            } 

            this.JustificativaParam = new CommandParam(args, new string[] { "justificativa", "just", "j"}, 1, 1, false);
            // A justification is demanded only for cancellation. For a closing event it is read
            // but never used.
            if (cod == "110111" && !this.JustificativaParam.Exists) throw new Exception("Evento cancelamento precisa informar justificativa do cancelamento");
        }

        /// <summary>
        /// Executa eventos do MDF-e, possíveis encerramentos e cancelamentos
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        override protected CommandResponseOutput Execute(CommandLineArgs args)
        {   
            XmlNodeWrapper retorno = null;

            // Asks Certificate to locate a certificate when none is loaded. Signing below still
            // uses GlobalCertificate whatever the outcome.
            if (Certificate.GlobalCertificate.Empty)
                Certificate.GlobalCertificate.FindManually();
            
            string xml = string.Empty;

            // The code is recomputed from the event name. Once Prepare's check has passed, one of
            // the two branches below always fills xml.
            string evento = GetTipoEvento(DescricaoEventoParam.Values[0]);

            if(evento == "110112")
            {
                xml = GeraXmlEncerramento();
            }            
            else if(evento == "110111")
            {
                xml = GeraXmlCancelamento();
            }

            // Sign receives the name infEvento, the element whose Id attribute is EventoId. The
            // string it returns is what gets sent.
            var signResult = GlobalCertificate.Sign(xml, "infEvento");

            XmlNode retornoNode = EnviaWebService(signResult);
            retorno = new XmlNodeWrapper(retornoNode);

            var output = new CommandResponseOutput(this);

            // Each field is looked up under infEvento in the reply and copied only when present.
            // Absent fields simply leave their keys unset.
            var tpAmb = retorno.SelectSingleNode("/infEvento/tpAmb");
            var verAplic = retorno.SelectSingleNode("/infEvento/verAplic");
            var cOrgao = retorno.SelectSingleNode("/infEvento/cOrgao");
            var cStat = retorno.SelectSingleNode("/infEvento/cStat");
            var xMotivo = retorno.SelectSingleNode("/infEvento/xMotivo");
            var chMDFe = retorno.SelectSingleNode("/infEvento/chMDFe");
            var tpEvento = retorno.SelectSingleNode("/infEvento/tpEvento");
            var xEvento = retorno.SelectSingleNode("/infEvento/xEvento");
            var nSeqEvento = retorno.SelectSingleNode("/infEvento/nSeqEvento");
            var dhRegEvento = retorno.SelectSingleNode("/infEvento/dhRegEvento");
            var nProt = retorno.SelectSingleNode("/infEvento/nProt");

            if (tpAmb != null) output.Values["tpAmb"] = tpAmb.InnerText;                        
            if (verAplic != null) output.Values["verAplic"] = verAplic.InnerText;                       
            if (cOrgao != null) output.Values["cOrgao"] = cOrgao.InnerText;                      
            if (cStat != null) output.Values["cStat"] = cStat.InnerText;                                     
            if (xMotivo != null) output.Values["xMotivo"] = xMotivo.InnerText;                       
            if (chMDFe != null) output.Values["chMDFe"] = chMDFe.InnerText;                      
            if (tpEvento != null) output.Values["tpEvento"] = tpEvento.InnerText;
            if (xEvento != null) output.Values["xEvento"] = xEvento.InnerText;
            if (nSeqEvento != null) output.Values["nSeqEvento"] = nSeqEvento.InnerText;                      

            DateTime dt;

            // dhRegEvento is rewritten as dd/MM/yyyy HH:mm:ss only when it parses. Otherwise the
            // key is omitted.
            if (dhRegEvento != null && DateTime.TryParse(dhRegEvento.InnerText, out dt))
                output.Values["dhRegEvento"] = dt.ToString("dd/MM/yyyy HH:mm:ss");

            if (nProt != null) output.Values["nProt"] = nProt.InnerText;

            // EventoRegistrado is "1" only when cStat is 135. A missing cStat also yields "0".
            output.Values["EventoRegistrado"] = cStat != null ? (cStat.InnerText == "135" ? "1" : "0") : "0";

            return output;
        } 

        /// <summary>
        /// Gera o XML de evento de Encerramento. 
        /// </summary>
        /// <note><a href="ftp://ftp.fazenda.sp.gov.br/NFe/comunicado_tecnico_268.pdf">Comunicado Técnico 268</a></note>
        /// <returns></returns>
        private string GeraXmlEncerramento() {

            // cOrgao carries the numeric code of the UF argument, not its letters.
            var uf = IBGE.CodigoUF(UfParam.Values[0]).ToString();

            // dhEvento is local time with a literal T separator and a zzz offset such as -03:00.
            var now = DateTime.Now.ToString("yyyy-MM-dd\\THH:mm:sszzz");

            // dtEnc is the current local date, taken from a separate DateTime.Now read than
            // dhEvento.
            var dt = DateTime.Now.ToString("yyyy-MM-dd");

            // The closing UF is converted to its numeric code for cUF, while the closing
            // municipality is inserted as given.
            var ufEnc = IBGE.CodigoUF(UfEncerramentoParam.Values[0]).ToString();

            // descEvento is the fixed text "Encerramento" whatever the casing of -evento, while
            // tpEvento carries the numeric code.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                            "<eventoMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + VersaoParam.Values[0] + "\">" +
                            "   <infEvento Id=\"" + EventoId + "\">" +
                            "      <cOrgao>" + uf + "</cOrgao>" +
                            "      <tpAmb>" + AmbienteParam.Values[0] + "</tpAmb>" +
                            "      <CNPJ>" + Cnpj + "</CNPJ>" +
                            "      <chMDFe>" + ChaveAcessoMDFeParam.Values[0] + "</chMDFe>" +
                            "      <dhEvento>" + now + "</dhEvento>" +
                            "      <tpEvento>" + GetTipoEvento(DescricaoEventoParam.Values[0]) + "</tpEvento>" +
                            "      <nSeqEvento>" + SequencialEventoParam.Values[0] + "</nSeqEvento>" +
                            "      <detEvento versaoEvento=\"" + VersaoParam.Values[0] + "\">" +
                            "         <evEncMDFe>" +
                            "            <descEvento>Encerramento</descEvento>" + 
                            "            <nProt>" + ProtocoloParam.Values[0] + "</nProt>" + 
                            "            <dtEnc>" + dt + "</dtEnc>" + 
                            "            <cUF>" + ufEnc + "</cUF>" + 
                            "            <cMun>" + MunicipioEncerramentoParam.Values[0] + "</cMun>" + 
                            "         </evEncMDFe>" +
                            "      </detEvento>" +
                            "   </infEvento>" +
                            "</eventoMDFe>";
        
            return xml;
        }

         /// <summary>
         /// Gera o XML de evento de Cancelamento 
         /// </summary>
         /// <note><a href="ftp://ftp.fazenda.sp.gov.br/NFe/comunicado_tecnico_268.pdf">Comunicado Técnico 268</a></note>
         /// <returns></returns>
        private string GeraXmlCancelamento()
        {
           // The header fields match the closing event. Only the detEvento body differs, carrying
           // nProt and the justification.
           var uf = IBGE.CodigoUF(UfParam.Values[0]).ToString();

            var now = DateTime.Now.ToString("yyyy-MM-dd\\THH:mm:sszzz");

            // The justification is free text, so SecurityElement.Escape turns &, <, >, quotes and
            // apostrophes into entities before it is concatenated. The other values are inserted
            // verbatim.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                        "<eventoMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + VersaoParam.Values[0] + "\">" +
                        "   <infEvento Id=\"" + EventoId + "\">" +
                        "      <cOrgao>" + uf + "</cOrgao>" +
                        "      <tpAmb>" + AmbienteParam.Values[0] + "</tpAmb>" +
                        "      <CNPJ>" + Cnpj + "</CNPJ>" +
                        "      <chMDFe>" + ChaveAcessoMDFeParam.Values[0] + "</chMDFe>" +
                        "      <dhEvento>" + now + "</dhEvento>" +
                        "      <tpEvento>" + GetTipoEvento(DescricaoEventoParam.Values[0]) + "</tpEvento>" +
                        "      <nSeqEvento>" + SequencialEventoParam.Values[0] + "</nSeqEvento>" +
                        "      <detEvento versaoEvento=\"" + VersaoParam.Values[0] + "\">" +
                        "         <evCancMDFe>" +
                        "            <descEvento>Cancelamento</descEvento>" +
                        "            <nProt>" + ProtocoloParam.Values[0] + "</nProt>" +
                        "            <xJust>" + System.Security.SecurityElement.Escape(JustificativaParam.Values[0]) + "</xJust>" +
                        "         </evCancMDFe>" +
                        "      </detEvento>" +
                        "   </infEvento>" +
                        "</eventoMDFe>";

            return xml;

        }

        /// <summary>
        /// Envia XML para WebService de Eventos
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public XmlNode EnviaWebService(string xml)
        {
            var cabecalho = new mdfeCabecMsg();

            // The header's cUF uses the same UF-to-code conversion as cOrgao, and versaoDados uses
            // the version argument.
            cabecalho.cUF = IBGE.CodigoUF(UfParam.Values[0]).ToString();
            cabecalho.versaoDados = VersaoParam.Values[0];

            var envio = new MDFeRecepcaoEvento();
            envio.mdfeCabecMsgValue = cabecalho;
            envio.Url = UrlParam.Values[0];

            // If no certificate could be found, the request goes out without a client certificate.
            if(!Certificate.GlobalCertificate.Empty)
                envio.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

            var docEnvio = new XmlDocument();

            // With PreserveWhitespace off, the indentation spaces of the template are dropped on
            // parsing. The proxy receives the root element.
            docEnvio.PreserveWhitespace = false;
            docEnvio.LoadXml(xml);

            return envio.mdfeRecepcaoEvento(docEnvio.DocumentElement);
        }

        /// <summary>
        /// Pega o código do tipo do evento a  partir de sua descrição
        /// </summary>
        /// <note><a href="https://cte.fazenda.sp.gov.br/arquivos/Nota_Tecnica_2016_002_v1.00_Manual_de_Orientacao_dos_Eventos_(Rejeicao__de_Operacao_nao_realizada__de_ND_de_CTe_de_Cancelamento_de_CTe_de_EPEC_de_Multimodal__e_de_CCe_do_CTe)_v1.00.pdf">Manual de Orientação dos Eventos CT-e</a></note>
        /// <param name="descricao"></param>
        /// <returns></returns>
        public string GetTipoEvento(string descricao)
        {
            // Upper-casing makes matching case-insensitive. For example, "Cancelamento",
            // "cancelamento" and "CANCELAMENTO" all map to 110111.
            string tipo = descricao.ToUpper();

            switch (tipo)
            {
                case "ENCERRAMENTO":
                    return "110112";
                    
                case "CANCELAMENTO":
                    return "110111";                    

                // Any other name yields an empty string, which Prepare rejects as an invalid
                // event.
                default:
                    return string.Empty;
            }
        }
    }
}
