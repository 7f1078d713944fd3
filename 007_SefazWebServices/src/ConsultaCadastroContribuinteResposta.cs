/*
 * Wraps a taxpayer registry query reply for COM callers. It keeps the raw text in Xml and reads
 * the status fields from the infCons element under retConsCad. When an infCad node is present, it
 * becomes the Cadastro property.
 */
using System.Xml;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaCadastroContribuinteResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaCadastroContribuinteResposta
    {
        public string verAplic { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string dhConsulta { get; private set; }
        public string Xml { get; private set; }
        public CadastroContribuinte Cadastro { get; private set; }

        public ConsultaCadastroContribuinteResposta(string resposta)
        {
            this.Xml = resposta;

            XmlFile xml = new XmlFile(resposta);
            // A single getTag call descends two levels, retConsCad and then infCons.
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retConsCad/#infCons"));
            // Unlike the receipt replies, these reads run without an endOfFile check.
            this.verAplic = xmlRetorno.getTagText("#verAplic");
            this.cStat = xmlRetorno.getTagText("#cStat");
            this.xMotivo = xmlRetorno.getTagText("#xMotivo");
            // dhCons is read with getTagDate and stored as a string.
            this.dhConsulta = xmlRetorno.getTagDate("#dhCons");

            XmlNode nodeInfCad = xmlRetorno.getTag("#infCad");
            if (nodeInfCad != null)
            {
                this.Cadastro = new CadastroContribuinte(nodeInfCad);
            }
            else
            {
                // Cadastro is null when the reply has no infCad node, so callers must check it
                // before use.
                this.Cadastro = null;
            }
        }
    }
}
