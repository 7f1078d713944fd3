/*
 * Wraps the reply to an NF-e XML download request for COM callers. It keeps the raw text in Xml
 * and reads the status fields from retDownloadNFe. When a retNFe node is present, it becomes a
 * NotaFiscalEletronicaXml in NFe, and PedidoProcessado tests the stored status code.
 */
using System.Xml;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.DownloadNFeXmlResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DownloadNFeXmlResposta
    {
        public Ambiente Ambiente { get; private set; }
        public string verAplic { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string dhResposta { get; private set; }
        public NotaFiscalEletronicaXml NFe { get; private set; }
        public string Xml { get; private set; }

        public DownloadNFeXmlResposta(string resposta)
        {
            this.Xml = resposta;

            XmlFile xml = new XmlFile(resposta);
            // These reads run without an endOfFile check, and int.Parse on the next line throws if
            // tpAmb is missing or not numeric.
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retDownloadNFe"));
            this.Ambiente = (Ambiente)int.Parse(xmlRetorno.getTagText("#tpAmb"));
            this.verAplic = xmlRetorno.getTagText("#verAplic");
            this.cStat = xmlRetorno.getTagText("#cStat");
            this.xMotivo = xmlRetorno.getTagText("#xMotivo");
            // dhResp is read with getTagDate and stored as a string.
            this.dhResposta = xmlRetorno.getTagDate("#dhResp");

            XmlNode nodeNFe = xmlRetorno.getTag("#retNFe");
            if (nodeNFe != null)
            {
                this.NFe = new NotaFiscalEletronicaXml(nodeNFe);
            }
            else
            {
                // NFe is null when the reply has no retNFe node, so callers must check it before
                // use.
                this.NFe = null;
            }
        }

        public bool PedidoProcessado
        {
            // True only for the exact string "139"; any other status gives false.
            get { return (this.cStat == "139"); }
        }
    }
}
