/*
 * Answers the CEP command by looking the given code up through the ViaCEP web service and copying
 * the returned fields into the response values. CepCommand reads one positional value and hands it
 * to a CepApi, which Prepare chooses. ViaCepApi normalises the code, requests the XML form of the
 * record and maps its elements to response keys. The Sucesso key marks whether the code was found.
 */
using renlatra.IO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Xml;

namespace renlatra.Command
{
    class CepCommand : BaseCommand
    {
        CommandParam CepParam;
        CepApi Api;

        public CepCommand() : base("CEP")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            this.Api = new ViaCepApi();
            // The value right after the command is the code, and Execute uses only Values[0] of
            // it.
            this.CepParam = new CommandParam(args, 1, 1);
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            Dictionary<string, string> response = this.Api.ConsultaCep(CepParam.Values[0]);
            CommandResponseOutput cro = new CommandResponseOutput(this);
            foreach (KeyValuePair<string, string> kp in response)
            {
                cro.Values[kp.Key] = kp.Value;
            }
            return cro;
        }
    }

    abstract class CepApi
    {
        public abstract Dictionary<string, string> ConsultaCep(string cep);
    }

    class ViaCepApi : CepApi
    {
        public override Dictionary<string, string> ConsultaCep(string cep)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // Separators are stripped before validation, e.g. '01001-000' becomes '01001000',
            // which is also the value returned under CEP.
            cep = cep.Replace(" ", "").Replace("-", "").Replace("/", "").Replace(".", "");

            dict["CEP"] = cep;

            // A code that fails the eight-character length or IsDigits check throws before any
            // network call is made.
            if (cep.Length != 8 || !cep.IsDigits())
            {
                throw new Exception("Cep inválido.");
            }

            using (WebClient wc = new WebClient())
            {
                // The service replies in XML and the bytes are decoded as UTF-8.
                // The service's base address comes from the ViaCepUrl setting (app.config), the public
                // service when it is not set.
                var json = wc.DownloadData((ConfigurationManager.AppSettings["ViaCepUrl"] ?? "https://viacep.com.br/ws/") + cep + "/xml/");
                string xmlstr = System.Text.Encoding.UTF8.GetString(json);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(xmlstr);

                Xml.XmlNodeWrapper xmlw = new Xml.XmlNodeWrapper(xml.DocumentElement);
                // A reply that contains an erro element is reported as not found. Otherwise each
                // listed element is read and its text is copied under a Portuguese key, with
                // localidade renamed to Municipio.
                if (xmlw.SelectSingleNode("erro") == null)
                {
                    dict["Sucesso"] = "1";
                    dict["Logradouro"] = xmlw.SelectSingleNode("logradouro").InnerText;
                    dict["Complemento"] = xmlw.SelectSingleNode("complemento").InnerText;
                    dict["Bairro"] = xmlw.SelectSingleNode("bairro").InnerText;
                    dict["Municipio"] = xmlw.SelectSingleNode("localidade").InnerText;
                    dict["UF"] = xmlw.SelectSingleNode("uf").InnerText;
                    dict["IBGE"] = xmlw.SelectSingleNode("ibge").InnerText;
                    dict["GIA"] = xmlw.SelectSingleNode("gia").InnerText;
                }
                else
                {
                    dict["Sucesso"] = "0";
                    dict["Motivo"] = "Cep não encontrado.";
                }
            }

            return dict;
        }
    }

    class CepCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new CepCommand();
        }

        /// <summary>
        /// Only 'cep' is registered, and lookup lower-cases the name, so 'CEP' matches as well.
        /// </summary>
        public override string[] GetCommandKeys()
        {
            return new string[] { "cep" };
        }
    }
}
