/*
 * Queries the NF-e service status through ConsultaStatusServico and returns its fields. The
 * apelido and certificate parameters come from WebServiceCommand.Prepare. The raw response XML
 * travels in FormatValues, and the parsed fields go in Values.
 */
using renlatra.IO;
using Sefaz.WebServices;

namespace renlatra.Command
{
    class NFeStatusServico : WebServiceCommand
    {
        public NFeStatusServico(): base("NFeStatusServico")
        { 
        }

        /// <summary>
        /// The default reply is dictionary-formatted, so each Values key shows as its own entry.
        /// </summary>
        public override ResponseFormat DefaultResponseFormat()
        {
            return new DictionaryResponseFormat();
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            ConsultaStatusServico consulta = new ConsultaStatusServico();
            // -apelido picks the Sefaz.xml entries; -certificate overrides the configured serial
            // once the configuration is loaded.
            if (ApelidoParam.Exists)
                consulta.Apelido = ApelidoParam.Values[0];
            if (CertificateParam.Exists)
            {
                consulta.CarregaXmlSefaz();
                consulta.CertificadoNumeroSerie = CertificateParam.Values[0];
            }
            StatusServico statusServico = consulta.EnviaConsulta();

            CommandResponseOutput output = new CommandResponseOutput(this);
            // The raw XML goes in FormatValues, separate from the field values listed below.
            output.FormatValues["raw-xml"] = statusServico.Xml;

            output.Values["tpAmb"] = statusServico.tpAmb;
            output.Values["verAplic"] = statusServico.verAplic;
            output.Values["cUF"] = statusServico.cUF;
            // The output key is spelled dhRecebto while the source property is dhRecbto.
            output.Values["dhRecebto"] = statusServico.dhRecbto;
            output.Values["dhRetorno"] = statusServico.dhRetorno;
            output.Values["tMed"] = statusServico.tMed;
            output.Values["cStat"] = statusServico.cStat;
            output.Values["xMotivo"] = statusServico.xMotivo;
            output.Values["xObs"] = statusServico.xObs;

            return output;
        }

        public override bool Help(BufferedOutput output)
        {
            output.WriteLine("Name       : NFeStatusServico, NFeStatus");
            output.WriteLine("Parameters : output, certificate, apelido");

            return true;
        }
    }

    class NFeStatusServicoFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new NFeStatusServico();
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                    "NFeStatusServico",
                    "NFeStatus",
                    "StatusNFe"
            };
        }
    }
}
