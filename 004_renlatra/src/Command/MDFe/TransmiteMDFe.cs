using renlatra.IO;
using System;
using System.Xml;
using static renlatra.Certificate;
using renlatra.Xml;
using System.Security.Cryptography.X509Certificates;
using Sefaz.WSMDFeRecepcao;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Corresponde ao comando para transmitir XML de Manifesto MDF-e
    /// </summary>
    class TransmiteMDFe : WebServiceCommand
    {

        #region parametros

        /// <summary>
        /// Parâmetro url do WebService.
        /// </summary>
        private CommandParam UrlParam;

        /// <summary>
        /// Parâmetro xml recebido.
        /// </summary>
        private CommandParam XmlParam;

        /// <summary>
        /// Parâmetro uf recebido.
        /// </summary>
        private CommandParam UfParam;

        /// Parâmetro versão recebido.
        private CommandParam VersaoParam;

        #endregion parametros


        /// <summary>
        /// ID do Lote de envio.
        /// </summary>
        private string LoteId { get; set; }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="TransmiteMDFe" />.
        /// </summary>
        public TransmiteMDFe() : base("TransmiteMDFe") { }

        /// <summary>
        /// Preenche todos os atributos disponíveis para este comando com os valores presentes nos argumentos da linha de comando.
        /// </summary>        
        /// <param name="args"></param>
        override protected void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            this.UrlParam = new CommandParam(args, "url", 1, 1, true);

            this.XmlParam = new CommandParam(args, "xml", 1, 1, true);

            this.UfParam = new CommandParam(args, "uf", 1, 1, true);

            this.VersaoParam = new CommandParam(args, new string[] { "versao", "v" }, 1, 1, true);

            // Every batch is sent with lote id 1.
            LoteId = "1";
        }

        /// <summary>
        /// Transmite o XML de Manifesto 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        override protected CommandResponseOutput Execute(CommandLineArgs args)
        {
            if (Certificate.GlobalCertificate.Empty)
                Certificate.GlobalCertificate.FindManually();

            string xml = GerarLote(XmlParam.Values[0]);

            XmlNode retornoNode = EnviaWebService(xml);
            XmlNodeWrapper retorno = new XmlNodeWrapper(retornoNode);

            CommandResponseOutput output = new CommandResponseOutput(this);
            // raw-xml carries the full response whatever the status.
            output.FormatValues["raw-xml"] = retorno.Node.OuterXml;

            // cStat, xMotivo, tpAmb and verAplic are read without null checks, so a response
            // missing any of them throws.
            XmlNode cStatAtributo = retorno.SelectSingleNode("/cStat");
            XmlNode xMotivoAtributo = retorno.SelectSingleNode("/xMotivo");
            XmlNode tpAmbNode = retorno.SelectSingleNode("/tpAmb");
            XmlNode verAplicNode = retorno.SelectSingleNode("/verAplic");

            output.Values["cStat"] = cStatAtributo.InnerText;
            output.Values["xMotivo"] = xMotivoAtributo.InnerText;
            output.Values["tpAmb"] = tpAmbNode.InnerText;
            output.Values["verAplic"] = verAplicNode.InnerText;
            // 103 is the only status treated as batch received. The nRec returned with it is the
            // value ConsultaMDFe sends in nRec through -recibo.
            output.Values["LoteRecebido"] = (cStatAtributo.InnerText == "103" ? "1" : "0");

            // infRec is optional in the response. Inside it, nRec and tMed are read without null
            // checks, while dhRecbto may be missing or unparsable.
            if (retorno.SelectSingleNode("/infRec") != null)
            {
                XmlNode nRecNode = retorno.SelectSingleNode("/infRec/nRec");
                XmlNode tMedNode = retorno.SelectSingleNode("/infRec/tMed");
                XmlNode dhRecbtoNode = retorno.SelectSingleNode("/infRec/dhRecbto");

                output.Values["nRec"] = nRecNode.InnerText;
                output.Values["tMed"] = tMedNode.InnerText;

                DateTime dt;
                if (dhRecbtoNode != null && DateTime.TryParse(dhRecbtoNode.InnerText, out dt))
                    output.Values["dhRecbto"] = dt.ToString("dd/MM/yyyy HH:mm:ss");
            }

            return output;
        }

        /// <summary>
        /// Gerar lote a partir de um arquivo xml existente do MDF-e
        /// </summary>
        /// <param name="xmlMdfe">Caminho do Xml do MDF-e</param>
        /// <returns>XML do lote</returns>
        private string GerarLote(string xmlMdfe)
        {
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><enviMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"" + VersaoParam.Values[0] + "\">" +
                        "<idLote>" + LoteId.PadLeft(12, '0') + "</idLote>";
            
            var xdoc = new XmlDocument();

            // The MDF-e file is embedded through its root element only, so its XML declaration is
            // not copied inside enviMDFe.
            xdoc.Load(xmlMdfe);
            
            var xmlEnviMDFe = xdoc.DocumentElement.OuterXml;

            return xml + xmlEnviMDFe + "</enviMDFe>";
        }

        /// <summary>
        /// Envia XML de Manifesto para o WebService
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public XmlNode EnviaWebService(string xml)
        {
            var cabecalho = new mdfeCabecMsg();

            cabecalho.cUF = IBGE.CodigoUF(UfParam.Values[0]).ToString();
            cabecalho.versaoDados = VersaoParam.Values[0];

            var envio = new MDFeRecepcao();
            envio.mdfeCabecMsgValue = cabecalho;
            envio.Url = UrlParam.Values[0];

            if (!Certificate.GlobalCertificate.Empty)
                envio.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

            var docEnvio = new XmlDocument();

            docEnvio.PreserveWhitespace = false;
            // Whitespace-only nodes are dropped when the batch text is loaded, before it is sent.
            docEnvio.LoadXml(xml);
                        
            return envio.mdfeRecepcaoLote(docEnvio.DocumentElement);
        }
    }
}
