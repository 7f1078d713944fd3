/*
 * Parses a CT-e status reply (retConsSitCTe) into readonly public fields exposed to COM. The
 * status fields are read directly through XmlFile. An embedded protCTe node, when present, becomes
 * an AutorizacaoCTe.
 */
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaSituacaoCTeResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaSituacaoCTeResposta : WebServiceResponse
    {
        /// <summary>
        /// Readonly fields, so they can be assigned only in the constructor below.
        /// </summary>
        public readonly Ambiente tpAmb;
        public readonly string verAplic;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string cUF;
        public readonly AutorizacaoCTe protCTe;

        public ConsultaSituacaoCTeResposta(string resposta) : base(resposta)
        {
            XmlFile xml = new XmlFile(resposta);
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retConsSitCTe"));

            // There is no endOfFile check: tpAmb is parsed every time, and int.Parse throws if its
            // text is missing or not numeric.
            tpAmb = (Ambiente)int.Parse(xmlRetorno.getTagText("#tpAmb"));
            verAplic = xmlRetorno.getTagText("#verAplic");
            cStat = xmlRetorno.getTagText("#cStat");
            xMotivo = xmlRetorno.getTagText("#xMotivo");
            cUF = xmlRetorno.getTagText("#cUF");

            var nodeProtCTe = xmlRetorno.getTag("#protCTe");
            // protCTe stays null when the reply has no protCTe node.
            if (nodeProtCTe != null)
            {
                protCTe = new AutorizacaoCTe(nodeProtCTe);
            }
        }
    }
}
