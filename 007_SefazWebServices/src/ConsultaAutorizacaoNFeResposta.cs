/*
 * Parses the reply to an NF-e or NFC-e receipt query into read-only properties exposed to COM. It
 * reads the retConsReciNFe fields, including the receipt time, through XmlFile. An embedded
 * protNFe node becomes an AutorizacaoNFe, and LoteProcessado tests the stored status code.
 */
using System.Xml;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaAutorizacaoNFeResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaAutorizacaoNFeResposta : WebServiceResponse
    {
        public Sefaz.WebServices.Ambiente tpAmb { get; private set; }
        public string verAplic { get; private set; }
        public string nRec { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string cUf { get; private set; }
        public string dhRecbto { get; private set; }
        public string versao { get; private set; }
        public AutorizacaoNFe protNFe { get; private set; }

        public ConsultaAutorizacaoNFeResposta(string resposta) : base(resposta)
        {
            // Parses the resposta argument directly; the base constructor has received the same
            // string.
            XmlFile xml = new XmlFile(resposta);
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retConsReciNFe"));
            // Fields are filled only when endOfFile() is false for the retConsReciNFe wrapper;
            // otherwise the strings stay null and tpAmb keeps the enum's zero value.
            if (!xmlRetorno.endOfFile()) {
                // int.Parse throws when the tpAmb text is missing or not an integer.
                this.tpAmb = (Ambiente)int.Parse(xmlRetorno.getTagText("#tpAmb"));
                this.verAplic = xmlRetorno.getTagText("#verAplic");
                this.nRec = xmlRetorno.getTagText("#nRec");
                this.cStat = xmlRetorno.getTagText("#cStat");
                this.xMotivo = xmlRetorno.getTagText("#xMotivo");
                this.cUf = xmlRetorno.getTagText("#cUF");
                // dhRecbto is read with getTagDate rather than getTagText and kept as a string.
                this.dhRecbto = xmlRetorno.getTagDate("#dhRecbto");
                this.versao = xmlRetorno.getTagText("@versao");

                XmlNode nodeProtNFe = xmlRetorno.getTag("#protNFe");
                if (nodeProtNFe != null) {
                    // protNFe stays null when the reply has no protNFe node.
                    this.protNFe = new AutorizacaoNFe(nodeProtNFe);
                }
            }
        }

        public bool LoteProcessado
        {
            // True only for the exact string "104"; any other status, or null, gives false.
            get { return (this.cStat == "104"); }
        }
    }
}
