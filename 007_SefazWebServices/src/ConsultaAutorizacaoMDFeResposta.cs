/*
 * Parses the XML reply to an MDF-e receipt query into read-only properties exposed to COM. The
 * constructor gives the raw reply to the base class, then reads it back through the inherited Xml
 * property. It takes the retConsReciMDFe fields through XmlFile, turns an embedded protMDFe node
 * into an AutorizacaoMDFe, and LoteProcessado tests the stored status code.
 */
using System.Xml;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaAutorizacaoMDFeResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaAutorizacaoMDFeResposta : WebServiceResponse
    {
        public Sefaz.WebServices.Ambiente tpAmb { get; private set; }
        public string verAplic { get; private set; }
        public string nRec { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string cUf { get; private set; }
        public string versao { get; private set; }
        public AutorizacaoMDFe protMDFe { get; private set; }

        public ConsultaAutorizacaoMDFeResposta(string resposta) : base(resposta)
        {
            XmlFile xml = new XmlFile(this.Xml);
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retConsReciMDFe"));
            // Fields are filled only when endOfFile() is false for the retConsReciMDFe wrapper;
            // otherwise every string property stays null and tpAmb keeps the enum's zero value.
            if (!xmlRetorno.endOfFile()) {
                // int.Parse throws when the tpAmb text is missing or not an integer, so such a
                // reply fails construction.
                this.tpAmb = (Ambiente)int.Parse(xmlRetorno.getTagText("#tpAmb"));
                this.verAplic = xmlRetorno.getTagText("#verAplic");
                this.nRec = xmlRetorno.getTagText("#nRec");
                this.cStat = xmlRetorno.getTagText("#cStat");
                this.xMotivo = xmlRetorno.getTagText("#xMotivo");
                this.cUf = xmlRetorno.getTagText("#cUF");
                this.versao = xmlRetorno.getTagText("@versao");

                XmlNode nodeProtMDFe = xmlRetorno.getTag("#protMDFe");
                // protMDFe stays null when the reply carries no protMDFe node.
                if (nodeProtMDFe != null) {
                    this.protMDFe = new AutorizacaoMDFe(nodeProtMDFe);
                }
            }
        }

        public bool LoteProcessado
        {
            // True only for the exact string "104"; a null cStat, as left by the skipped branch
            // above, gives false.
            get { return (this.cStat == "104"); }
        }
    }
}
