/*
 * Parses a distribution reply (retDistDFeInt) into readonly fields. The status fields and the
 * ultNSU and maxNSU values are always read. When a loteDistDFeInt block holds a docZip node, its
 * text is Base64-decoded and GZip-decompressed into NFeXml, and the node's NSU attribute is
 * stored. DocumentoLocalizado and DocumentoNaoLocalizado compare cStat with fixed codes.
 */
using Sefaz.Xml;
using Sefaz.Extensions;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.DistribuicaoDFeResposta")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DistribuicaoDFeResposta : WebServiceResponse
    {
        public readonly Ambiente Ambiente;
        public readonly string verAplic;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string dhResp;
        public readonly string ultNSU;
        public readonly string maxNSU;
        public readonly string NFeXml;
        public readonly string NSU;

        public DistribuicaoDFeResposta(string resposta) : base(resposta)
        {
            XmlFile xml = new XmlFile(resposta);
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retDistDFeInt"));
            // int.Parse throws if tpAmb is missing or not numeric, before any document is
            // unpacked.
            this.Ambiente = (Ambiente)int.Parse(xmlRetorno.getTagText("#tpAmb"));
            this.verAplic = xmlRetorno.getTagText("#verAplic");
            this.cStat = xmlRetorno.getTagText("#cStat");
            this.xMotivo = xmlRetorno.getTagText("#xMotivo");
            // dhResp is read with getTagDate and kept as a string.
            this.dhResp = xmlRetorno.getTagDate("#dhResp");
            this.ultNSU = xmlRetorno.getTagText("#ultNSU");
            this.maxNSU = xmlRetorno.getTagText("#maxNSU");
            // The empty defaults remain when no document is returned, so callers can test for
            // empty instead of null.
            this.NFeXml = string.Empty;
            this.NSU = string.Empty;

            XmlFile xmlLote = new XmlFile(xmlRetorno.getTag("#loteDistDFeInt"));
            if (!xmlLote.endOfFile()) {
                // Only the node getTag returns is unpacked, so NFeXml holds a single document.
                var docZip = xmlLote.getTag("#docZip");
                if (docZip != null) {
                    this.NFeXml = docZip.InnerText.DecodeBase64().DecompressGZipToString();
                    // docZip is expected to carry an NSU attribute, because its Value is read
                    // without a check.
                    this.NSU = docZip.Attributes["NSU"].Value;
                }
            }
        }

        public bool DocumentoLocalizado
        {
            // Each check matches a single code, so for any other cStat both properties are false.
            get { return (this.cStat == "138"); }
        }

        public bool DocumentoNaoLocalizado
        {
            get { return (this.cStat == "137"); }
        }
    }
}
