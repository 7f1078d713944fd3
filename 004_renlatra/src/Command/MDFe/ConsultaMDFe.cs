/*
 * Queries an MDF-e's status at a SOAP web service in one of two ways: by access key, sending a
 * consSitMDFe request through MDFeConsulta, or by receipt number, sending a consReciMDFe request
 * through MDFeRetRecepcao. Prepare must run before Execute, because both XML builders and both
 * send methods read the URL, environment, version and UF values it captures. Execute picks the
 * query, builds its XML by string concatenation and sends it, attaching the global certificate
 * when one is loaded. It then flattens the reply's status codes and protocol fields into output
 * values.
 */
using renlatra.IO;
using System;
using System.Xml;
using static renlatra.Certificate;
using renlatra.Xml;
using System.Security.Cryptography.X509Certificates;
using Sefaz.MDFeConsulta;
using Sefaz.WSMDFeRetRecepcao;
using WS_MDFeConsultaRS = Sefaz.MDFeConsulta;
using WS_MDFeRetRecepcaoRS = Sefaz.WSMDFeRetRecepcao;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Corresponde ao comando para consultar situação de MDF-e
    /// </summary>
    internal class ConsultaMDFe : WebServiceCommand
    {

        #region parametros

        /// <summary>
        /// Parâmetro ChaveAcessoMDFe do WebService.
        /// </summary>      
        private CommandParam ChaveAcessoMDFe;

        /// <summary>
        /// Parâmetro ReciboParam do WebService.
        /// </summary>
        private CommandParam ReciboParam;

        /// <summary>
        /// Parâmetro Url do WebService.
        /// </summary>
        private CommandParam UrlParam;

        /// <summary>
        /// Parâmetro Ambiente do WebService.
        /// </summary>
        private CommandParam AmbienteParam;

        /// <summary>
        /// Parâmetro Versão do WebService.
        /// </summary>
        private CommandParam VersaoParam;

        /// <summary>
        /// Parâmetro Uf do WebService.
        /// </summary>
        private CommandParam UfParam;

        #endregion parametros

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="ConsultaMDFe"/>.
        /// </summary>
        public ConsultaMDFe() : base("ConsultaMDFe") { }

        /// <summary>
        /// Preenche todos os atributos disponíveis para este comando com os valores presentes nos argumentos da linha de comando.
        /// </summary>        
        /// <param name="args"></param>
        override protected void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            // The receipt and the access key are both optional at this point. Execute enforces
            // that at least one of them is given.
            this.ReciboParam = new CommandParam(args, "recibo", 1, 1, false);

            this.ChaveAcessoMDFe = new CommandParam(args, new string[] { "chaveacesso", "chmdfe", "ca" }, 1, 1, false);

            // URL, environment, version and UF are used on every request path, so the builders and
            // senders read their first value without checking Exists.
            this.UrlParam = new CommandParam(args, "url", 1, 1, true);

            this.AmbienteParam = new CommandParam(args, new string[] { "ambiente", "amb" }, 1, 1, true);

            this.VersaoParam = new CommandParam(args, new string[] { "versao", "v" }, 1, 1, true);

            this.UfParam = new CommandParam(args, "uf", 1, 1, true);
        }

        /// <summary>
        /// Consulta o MDF-e 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        override protected CommandResponseOutput Execute(CommandLineArgs args)
        {
            // Stops the command before any certificate lookup or network traffic when neither
            // query key was supplied.
            if (!this.ReciboParam.Exists && !this.ChaveAcessoMDFe.Exists)
                throw new Exception("Recibo ou chave de acesso não informados");

            // Asks Certificate to locate a certificate when none is loaded yet.
            if (Certificate.GlobalCertificate.Empty)
                GlobalCertificate.FindManually();

            XmlNodeWrapper retorno = null;

            // When both the access key and the receipt are given, the access-key status query wins
            // and the receipt is ignored.
            if (this.ChaveAcessoMDFe.Exists)
            {
                XmlNode retornoNode = EnviaWebServiceConsulta(GeraXmlConsultaSituacao());
                retorno = new XmlNodeWrapper(retornoNode);
            }
            else
            {
                XmlNode retornoNode = EnviaWebServiceRetAutorizacao(GeraXmlConsultaRecibo());
                retorno = new XmlNodeWrapper(retornoNode);
            }

            var output = new CommandResponseOutput(this);
            // Both kinds of query answer with cStat and xMotivo at the top of the reply. These two
            // are read unconditionally and reported as the lote-level status.
            var cStatLoteAtributo = retorno.SelectSingleNode("/cStat");
            var xMotivoLoteAtributo = retorno.SelectSingleNode("/xMotivo");
            output.Values["cStatLote"] = cStatLoteAtributo.InnerText;
            output.Values["xMotivoLote"] = xMotivoLoteAtributo.InnerText;

            // A top-level cStat of 104 or 100 counts as processed. For example, a receipt query
            // answered with 104 goes on to read the inner protocol, while any other code leaves
            // LoteProcessado at "0".
            var loteProcessado = cStatLoteAtributo.InnerText == "104" || cStatLoteAtributo.InnerText == "100" ? "1" : "0";
            output.Values["LoteProcessado"] = loteProcessado;

            if (loteProcessado == "1")
            {
                // In a processed reply, the per-document result lives under protMDFe/infProt. Its
                // cStat and xMotivo are reported next to the lote-level values.
                XmlNode cStatAtributo = retorno.SelectSingleNode("/protMDFe/infProt/cStat");
                XmlNode xMotivoAtributo = retorno.SelectSingleNode("/protMDFe/infProt/xMotivo");
                output.Values["cStat"] = cStatAtributo.InnerText;
                output.Values["xMotivo"] = xMotivoAtributo.InnerText;

                // Only an inner cStat of 100 marks the MDF-e as authorized. A processed lote with
                // any other inner code still reports cStat and xMotivo, but no protocol data.
                var mdfeAutorizado = cStatAtributo.InnerText == "100" ? "1" : "0";
                output.Values["MDFeAutorizado"] = mdfeAutorizado;

                if (mdfeAutorizado == "1")
                {
                    XmlNode protMDFeNode = retorno.SelectSingleNode("/protMDFe");
                    // The whole reply is exposed as raw-xml only for authorized documents.
                    output.FormatValues["raw-xml"] = retorno.Node.OuterXml;

                    output.Values["protMDFe"] = protMDFeNode.OuterXml;

                    XmlNode chMDFeNode = retorno.SelectSingleNode("/protMDFe/infProt/chMDFe");
                    XmlNode dhRecbtoNode = retorno.SelectSingleNode("/protMDFe/infProt/dhRecbto");
                    XmlNode nProtNode = retorno.SelectSingleNode("/protMDFe/infProt/nProt");
                    DateTime dhRecbto;

                    if (chMDFeNode != null) output.Values["chMDFe"] = chMDFeNode.InnerText;
                    // dhRecbto is rewritten as dd/MM/yyyy HH:mm:ss when it parses. A missing or
                    // unparseable value leaves the key unset instead of failing the command.
                    if (dhRecbtoNode != null && DateTime.TryParse(dhRecbtoNode.InnerText, out dhRecbto)) output.Values["dhRecbto"] = dhRecbto.ToString("dd/MM/yyyy HH:mm:ss");
                    if (nProtNode != null) output.Values["nProt"] = nProtNode.InnerText;
                    if (cStatAtributo != null) output.Values["cStat"] = cStatAtributo.InnerText;
                    if (xMotivoAtributo != null) output.Values["xMotivo"] = xMotivoAtributo.InnerText;
                }

            }
            else
            {
                // Unprocessed replies copy the lote status into cStat and xMotivo, so callers find
                // those two keys in every outcome.
                output.Values["cStat"] = cStatLoteAtributo.InnerText;
                output.Values["xMotivo"] = xMotivoLoteAtributo.InnerText;
            }
            return output;
        }

       /// <summary>
       /// Consulta retorno de autorização do MDF-e
       /// </summary>
       /// <param name="xml"></param>
       /// <returns></returns>
        private XmlNode EnviaWebServiceRetAutorizacao(string xml)
        {
            // The header and client types come from a different generated namespace than those in
            // EnviaWebServiceConsulta (see the aliases above). The two mdfeCabecMsg classes are
            // therefore distinct types.
            WS_MDFeRetRecepcaoRS.mdfeCabecMsg cabecalho = new WS_MDFeRetRecepcaoRS.mdfeCabecMsg();
            // IBGE.CodigoUF turns the UF argument into the numeric code that the SOAP header
            // carries in cUF.
            cabecalho.cUF = IBGE.CodigoUF(UfParam.Values[0]).ToString();
            cabecalho.versaoDados = VersaoParam.Values[0];

            MDFeRetRecepcao envio = new MDFeRetRecepcao();
            envio.mdfeCabecMsgValue = cabecalho;
            envio.Url = UrlParam.Values[0];

            // The certificate may still be empty after FindManually. In that case the request is
            // sent without a client certificate.
            if (!Certificate.GlobalCertificate.Empty)
                envio.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

            XmlDocument docEnvio = new XmlDocument();

            // With PreserveWhitespace off, whitespace-only text between elements is dropped on
            // parsing. The generated proxy takes the root element, not the document.
            docEnvio.PreserveWhitespace = false;
            docEnvio.LoadXml(xml);

            return envio.mdfeRetRecepcao(docEnvio.DocumentElement);
        }

        /// <summary>
        /// Consulta situação atual do MDF-e
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private XmlNode EnviaWebServiceConsulta(string xml)
        {
            WS_MDFeConsultaRS.mdfeCabecMsg cabecalho = new WS_MDFeConsultaRS.mdfeCabecMsg();
            cabecalho.cUF = IBGE.CodigoUF(UfParam.Values[0]).ToString();
            cabecalho.versaoDados = VersaoParam.Values[0];

            // Same flow as EnviaWebServiceRetAutorizacao, but aimed at mdfeConsultaMDF for
            // access-key queries.
            MDFeConsulta envio = new MDFeConsulta();
            envio.mdfeCabecMsgValue = cabecalho;
            envio.Url = UrlParam.Values[0];

            if (!Certificate.GlobalCertificate.Empty)
                envio.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

            XmlDocument docEnvio = new XmlDocument();

            docEnvio.PreserveWhitespace = false;
            docEnvio.LoadXml(xml);

            return envio.mdfeConsultaMDF(docEnvio.DocumentElement);
        }

        /// <summary>
        /// Gera Xml de consulta de recibo
        /// </summary>
        /// <note><a href="http://www.nfe.fazenda.gov.br/portal/exibirArquivo.aspx?conteudo=BMNXbzrW+6o=">Reunião WEBNFE</a></note>
        /// <returns></returns>
        private string GeraXmlConsultaRecibo()
        {
            // The version goes into the versao attribute, and the environment and receipt values
            // are inserted verbatim into tpAmb and nRec.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + VersaoParam.Values[0] + "\">" +
                        " <tpAmb>" + AmbienteParam.Values[0] + "</tpAmb>" +
                        "<nRec>" + ReciboParam.Values[0] + "</nRec>" +
                        "</consReciMDFe>";
            return xml;
        }

        /// <summary>
        /// Gera Xml de consulta de situação de MDF-e
        /// </summary>
        /// <note><a href="https://dfe-portal.svrs.rs.gov.br/Mdfe/ConsultaProtocolo">Consulta Situação WS MDF-e</a></note>
        /// <returns></returns>
        public string GeraXmlConsultaSituacao()
        {
            // xServ is always CONSULTAR, and the access key is placed in chMDFe exactly as given
            // on the command line.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                    "<consSitMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + VersaoParam.Values[0] + "\">" +
                    "   <tpAmb>" + AmbienteParam.Values[0] + "</tpAmb>" +
                    "   <xServ>CONSULTAR</xServ>" +
                    "   <chMDFe>" + ChaveAcessoMDFe.Values[0] + "</chMDFe>" +
                    "</consSitMDFe>";
            return xml;
        }
    }
}
