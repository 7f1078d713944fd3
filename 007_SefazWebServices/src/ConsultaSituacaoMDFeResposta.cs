/*
 * Parses an MDF-e status reply (retConsSitMDFe) into readonly public fields exposed to COM. An
 * embedded protMDFe node, when present, becomes an AutorizacaoMDFe. MDFeAutorizado tests the
 * stored status code.
 */
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.ConsultaSituacaoMDFeResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConsultaSituacaoMDFeResposta : WebServiceResponse
    {
        /// <summary>
        /// Readonly fields, so they can be assigned only in the constructor below.
        /// </summary>
        public readonly Ambiente tpAmb;
        public readonly string verAplic;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string cUF;
        public readonly AutorizacaoMDFe protMDFe;

        public ConsultaSituacaoMDFeResposta(string resposta) : base(resposta)
        {
            XmlFile xml = new XmlFile(resposta);
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retConsSitMDFe"));

            // There is no endOfFile check: tpAmb is parsed every time, and int.Parse throws if its
            // text is missing or not numeric.
            tpAmb = (Ambiente)int.Parse(xmlRetorno.getTagText("#tpAmb"));
            verAplic = xmlRetorno.getTagText("#verAplic");
            cStat = xmlRetorno.getTagText("#cStat");
            xMotivo = xmlRetorno.getTagText("#xMotivo");
            cUF = xmlRetorno.getTagText("#cUF");

            var nodeProtMDFe = xmlRetorno.getTag("#protMDFe");
            // protMDFe stays null when the reply has no protMDFe node.
            if (nodeProtMDFe != null)
            {
                protMDFe = new AutorizacaoMDFe(nodeProtMDFe);
            }
        }

        public bool MDFeAutorizado
        {
            // True only for the exact string "100"; any other status, or null, gives false.
            get { return (this.cStat == "100"); }
        }
    }
}
