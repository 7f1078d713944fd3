/*
 * Voids a range of NFe or NFCe numbers by sending a signed inutNFe request. Prepare chooses the
 * default model from the command name and reads the range, justification, environment, CNPJ and
 * URL parameters, plus optional year, model, series, state and version. Execute builds the XML in
 * GeraXml, loads a certificate if none is loaded, signs the infInut element, posts it to the -url
 * endpoint, and maps the reply's infInut fields into output values. GeraXml fills any missing
 * optional value from a default and derives the infInut Id from the same values it writes into the
 * body.
 */
using static renlatra.Certificate;
using renlatra.IO;
using renlatra.NFeInutilizacao4;
using renlatra.Xml;
using System;
using System.Xml;

namespace renlatra.Command.NFe
{
    internal class InutilizaNFe : WebServiceCommand
    {
        private CommandParam NotaFiscalInicial;
        private CommandParam NotaFiscalFinal;
        private CommandParam Ano;
        private CommandParam Justificativa;
        private CommandParam Modelo;
        private CommandParam Serie;
        private CommandParam Ambiente;
        private CommandParam Uf;
        private CommandParam Cnpj;
        private CommandParam Versao;
        private CommandParam Url;
        private string ModeloPadrao;

        public InutilizaNFe() : base("InutilizaNFe")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            // Primeiro parametro é "inutilizanfe" ou "inutilizanfce"
            string modeloPadrao = args[0].ToLower();
            // The command name is compared in lower case. The nfe names set model 55, the nfce
            // names set 65, and any other first argument throws, so these names must stay in step
            // with InutilizaNFeFactory.GetCommandKeys.
            if (modeloPadrao == "inutilizanfe" || modeloPadrao == "inutilizarnfe" || modeloPadrao == "inutnfe")
            {
                ModeloPadrao = "55";
            }
            else if (modeloPadrao == "inutilizanfce" || modeloPadrao == "inutilizarnfce" || modeloPadrao == "inutnfce")
            {
                ModeloPadrao = "65";
            }
            else
            {
                throw new Exception("Comando inválido.");
            }

            NotaFiscalInicial = new CommandParam(args, new string[] { "nfinicial", "nfini", "inicio", "inicial", "i" }, 1, 1, true);
            NotaFiscalFinal = new CommandParam(args, new string[] { "nffinal", "nffin", "fim", "final", "f" }, 1, 1, true);
            Justificativa = new CommandParam(args, new string[] { "justificativa", "just" }, 1, 1, true);
            Ambiente = new CommandParam(args, new string[] { "ambiente", "amb" }, 1, 1, true);
            Cnpj = new CommandParam(args, "cnpj", 1, 1, true);
            Url = new CommandParam(args, "url", 1, 1, true);

            // Opcional
            Ano = new CommandParam(args, "ano", 1, 1);
            // An explicit -modelo overrides the model chosen from the command name.
            Modelo = new CommandParam(args, new string[] { "modelo", "mod" }, 1, 1);
            Serie = new CommandParam(args, "serie", 1, 1);
            Uf = new CommandParam(args, "uf", 1, 1);
            Versao = new CommandParam(args, new string[] { "versao", "ver", "v" }, 1, 1);
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new DictionaryResponseFormat();
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            // The XML is built before the certificate lookup, so a non-numeric model, series or
            // note number throws from GeraXml before any certificate is loaded.
            string xml = GeraXml();

            // Certificado
            if (GlobalCertificate.Empty)
            {
                GlobalCertificate.FindManually();
            }
            // Signing targets the infInut element, whose Id attribute GeraXml sets.
            xml = GlobalCertificate.Sign(xml, "infInut");

            var xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            xmlDoc.LoadXml(xml);

            // The collection initializer calls Add on the service's existing ClientCertificates
            // collection instead of replacing that collection.
            var xmlRetorno = new XmlNodeWrapper(new NFeInutilizacao4.NFeInutilizacao4 { Url = Url.Values[0], ClientCertificates = { GlobalCertificate.X509 } }.nfeInutilizacaoNF(xmlDoc.DocumentElement));

            var output = new CommandResponseOutput(this);
            output.FormatValues["raw-xml"] = xmlRetorno.Root.OuterXml;

            var tpAmb = xmlRetorno.SelectSingleNode("/infInut/tpAmb");
            var cStat = xmlRetorno.SelectSingleNode("/infInut/cStat");
            var xMotivo = xmlRetorno.SelectSingleNode("/infInut/xMotivo");
            var dhRecbto = xmlRetorno.SelectSingleNode("/infInut/dhRecbto");
            var nProt = xmlRetorno.SelectSingleNode("/infInut/nProt");
            var serie = xmlRetorno.SelectSingleNode("/infInut/serie");
            var mod = xmlRetorno.SelectSingleNode("/infInut/mod");
            var cnpj = xmlRetorno.SelectSingleNode("/infInut/CNPJ");
            var ano = xmlRetorno.SelectSingleNode("/infInut/ano");

            if (cStat != null)
            {
                // Only cStat 102 gives Resultado 1, and a missing cStat gives 0, so Resultado is
                // present in every reply.
                output.Values["Resultado"] = cStat.InnerText == "102" ? "1" : "0";
            }
            else
            {
                output.Values["Resultado"] = "0";
            }

            if (tpAmb != null) { output.Values["tpAmb"] = tpAmb.InnerText; }
            if (cStat != null) { output.Values["cStat"] = cStat.InnerText; }
            if (xMotivo != null) { output.Values["xMotivo"] = xMotivo.InnerText; }
            // Dates that cannot be parsed are left out; TryParse converts a time that carries an
            // offset to local time.
            if (dhRecbto != null && DateTime.TryParse(dhRecbto.InnerText, out DateTime dt))
            {
                output.Values["dhRecbto"] = dt.ToString("dd/MM/yyyy HH:mm:ss");
            }
            if (nProt != null) { output.Values["nProt"] = nProt.InnerText; }
            if (serie != null) { output.Values["serie"] = serie.InnerText; }
            if (mod != null) { output.Values["mod"] = mod.InnerText; }
            if (cnpj != null) { output.Values["CNPJ"] = cnpj.InnerText; }
            if (ano != null) { output.Values["ano"] = ano.InnerText; }

            return output;
        }

        private string GeraXml()
        {
            string xml;
            // The year defaults to the current year and is then passed through Subright(2); the
            // same value goes into both the Id and the ano element.
            string
            nAno = !Ano.Exists ? DateTime.Now.Year.ToString() : Ano.Values[0];
            nAno = nAno.Subright(2);

            string mod = !Modelo.Exists ? ModeloPadrao : Modelo.Values[0];

            string serie = !Serie.Exists ? "1" : Serie.Values[0];

            // Defaults apply when the parameter is absent: state RS, series 1, version 4.00.
            string uf = !Uf.Exists ? "RS" : Uf.Values[0];

            string versao = !Versao.Exists ? "4.00" : Versao.Values[0];

            // The Id is built from "ID", the state code, the year, the CNPJ, then the model padded
            // to 2 digits, the series padded to 3, and the first and last numbers padded to 9
            // each. For example, model 65, series 1 and range 15 to 20 give the tail
            // 65001000000015000000020. Convert.ToInt32 throws FormatException on non-numeric text,
            // and values wider than their width are not cut, so series 1234 stays 1234.
            string nID = "ID" + IBGE.CodigoUF(uf) + nAno + Cnpj.Values[0] + string.Format("{0:D2}", Convert.ToInt32(mod)) + string.Format("{0:D3}", Convert.ToInt32(serie)) + string.Format("{0:D9}", Convert.ToInt32(NotaFiscalInicial.Values[0])) + string.Format("{0:D9}", Convert.ToInt32(NotaFiscalFinal.Values[0]));

            xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
            xml += "<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao + "\">";
            xml += "<infInut Id=\"" + nID + "\">";
            xml += "<tpAmb>" + Ambiente.Values[0] + "</tpAmb>";
            xml += "<xServ>INUTILIZAR</xServ>";
            xml += "<cUF>" + IBGE.CodigoUF(uf) + "</cUF>";
            xml += "<ano>" + nAno + "</ano>";
            xml += "<CNPJ>" + Cnpj.Values[0] + "</CNPJ>";
            // The model is padded to two digits here as it is in the Id, but serie and the note
            // numbers are written as given, without padding.
            xml += "<mod>" + string.Format("{0:D2}", Convert.ToInt32(mod)) + "</mod>";
            xml += "<serie>" + serie + "</serie>";
            xml += "<nNFIni>" + NotaFiscalInicial.Values[0] + "</nNFIni>";
            xml += "<nNFFin>" + NotaFiscalFinal.Values[0] + "</nNFFin>";
            // The justification passes through RemoveAccents and then SecurityElement.Escape,
            // which replaces &, <, >, quotes and apostrophes with entities.
            xml += "<xJust>" + System.Security.SecurityElement.Escape(Justificativa.Values[0].RemoveAccents()) + "</xJust>";
            xml += "</infInut>";
            xml += "</inutNFe>";

            return xml;
        }
    }

    internal class InutilizaNFeFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new InutilizaNFe();
        }

        public override string[] GetCommandKeys()
        {
            // These six keys are exactly the names that Prepare accepts; a new key needs a
            // matching branch there, or Prepare throws.
            return new string[] { "inutilizanfe", "inutilizarnfe", "inutnfe", "inutilizanfce", "inutilizarnfce", "inutnfce" };
        }
    }
}
