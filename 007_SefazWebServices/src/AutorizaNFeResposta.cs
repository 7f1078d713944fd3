/*
 * Reads the reply to an NF-e batch submission. It keeps the raw text in Xml, then takes the status
 * fields from the retEnviNFe root and, when an infRec block exists, the receipt number and average
 * time. Fields whose tags are absent stay null, and the object exposes no setters to callers.
 */
using System.Runtime.InteropServices;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.AutorizaNFeResposta")]
    [ComVisible(true)]
    public class AutorizaNFeResposta
    {
        public Ambiente tpAmb { get; private set; }
        public string verAplic { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string cUf { get; private set; }
        public string dhRecbto { get; private set; }
        public string nRec { get; private set; }
        public string tMed { get; private set; }
        public string Xml { get; private set; }

        public AutorizaNFeResposta(string resposta)
        {
            Xml = resposta;
            XmlFile responseXml = new XmlFile(resposta);

            XmlFile retEnvi = new XmlFile(responseXml.getTag("/#retEnviNFe"));
            // When the reply has no retEnviNFe, every field but Xml keeps its default.
            if (!retEnvi.endOfFile())
            {
                // A missing or non-numeric tpAmb makes int.Parse throw and aborts construction.
                tpAmb = (Ambiente)int.Parse(retEnvi.getTagText("#tpAmb"));
                verAplic = retEnvi.getTagText("#verAplic");
                cStat = retEnvi.getTagText("#cStat");
                xMotivo = retEnvi.getTagText("#xMotivo");
                cUf = retEnvi.getTagText("#cUF");
                dhRecbto = retEnvi.getTagDate("#dhRecbto");

                XmlFile infRec = new XmlFile(retEnvi.getTag("#infRec"));
                // nRec and tMed stay null when the batch was rejected without a receipt block.
                if (!infRec.endOfFile())
                {
                    nRec =  infRec.getTagText("#nRec");
                    tMed =  infRec.getTagText("#tMed");
                }
            }
        }

        public bool LoteRecebido
        {
            get
            {
                // True only for cStat "103". Any other status, or a reply without retEnviNFe,
                // gives false.
                return this.cStat == "103";
            }
        }
    }
}
