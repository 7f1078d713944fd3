/*
 * Parses the reply to an MDF-e event into read-only fields. The raw text goes to the base class,
 * and the values are read from retEventoMDFe/infEvento. When infEvento is absent, the strings stay
 * null and tpAmb keeps the enum's zero value.
 */
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.EncerramentoMDFeResposta")]
    [ComVisible(true)]
    public class EncerramentoMDFeResposta : WebServiceResponse
    {
        public readonly Ambiente tpAmb;
        public readonly string verAplic;
        public readonly string cOrgao;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string chMDFe;
        public readonly string tpEvento;
        public readonly string xEvento;
        public readonly string nSeqEvento;
        public readonly string dhRegEvento;
        public readonly string nProt;

        public EncerramentoMDFeResposta(string resposta) : base(resposta)
        {
            Sefaz.Xml.XmlFile responseXml = new Sefaz.Xml.XmlFile(resposta);
            Sefaz.Xml.XmlFile retEvento = new Sefaz.Xml.XmlFile(responseXml.getTag("/#retEventoMDFe"));
            Sefaz.Xml.XmlFile infEvento = new Sefaz.Xml.XmlFile(retEvento.getTag("#infEvento"));

            if (!infEvento.endOfFile())
            {
                // A missing or non-numeric tpAmb makes int.Parse throw, so construction fails
                // instead of leaving a default.
                tpAmb = (Ambiente)int.Parse(infEvento.getTagText("#tpAmb"));
                verAplic = infEvento.getTagText("#verAplic");
                cOrgao = infEvento.getTagText("#cOrgao");
                cStat = infEvento.getTagText("#cStat");
                xMotivo = infEvento.getTagText("#xMotivo");
                chMDFe = infEvento.getTagText("#chMDFe");
                tpEvento = infEvento.getTagText("#tpEvento");
                xEvento = infEvento.getTagText("#xEvento");
                nSeqEvento =  infEvento.getTagText("#nSeqEvento");
                // Read through getTagDate rather than getTagText, unlike the other fields.
                dhRegEvento = infEvento.getTagDate("#dhRegEvento");
                nProt = infEvento.getTagText("#nProt");
            }
        }

        public bool EventoRegistrado
        {
            get
            {
                // True only for cStat "135". Any other code, or a missing infEvento, gives false.
                return this.cStat == "135";
            }
        }
    }
}
