/*
 * Wraps one retEvento node from a recipient-manifestation reply. ManifestacaoDestinatarioResposta
 * creates it. It keeps the node's raw XML and copies the infEvento values into read-only fields,
 * which stay at their defaults when infEvento is missing.
 */
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.EventoManifestacaoDestinatario")]
    [ComVisible(true)]
    public class EventoManifestacaoDestinatario
    {
        public readonly Ambiente Ambiente;
        public readonly string verAplic;
        public readonly string cUf;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string ChaveAcessoNFe;
        public readonly TipoEventoManifestacao TipoManifestacao;
        public readonly int SequencialEvento;
        public readonly string CnpjDestinatario;
        public readonly string CpfDestinatario;
        public readonly string EmailDestinatario;
        public readonly string DataHoraRegistroEvento;
        public readonly string Protocolo;
        public string Xml { get; private set; }

        public EventoManifestacaoDestinatario(System.Xml.XmlNode retEvento)
        {
            // Xml is captured before any parsing, so it is set even when infEvento is absent.
            this.Xml = retEvento.OuterXml;
            Sefaz.Xml.XmlFile responseXml = new Sefaz.Xml.XmlFile(retEvento);
            Sefaz.Xml.XmlFile infEvento = new Sefaz.Xml.XmlFile(responseXml.getTag("#infEvento"));

            if (!infEvento.endOfFile())
            {
                this.Ambiente = (Ambiente)int.Parse(infEvento.getTagText("#tpAmb"));
                verAplic = infEvento.getTagText("#verAplic");
                // The UF code field takes its value from cOrgao.
                cUf = infEvento.getTagText("#cOrgao");
                cStat = infEvento.getTagText("#cStat");
                xMotivo = infEvento.getTagText("#xMotivo");
                ChaveAcessoNFe = infEvento.getTagText("#chNFe");
                // Any integer is accepted. A code with no matching TipoEventoManifestacao member
                // still casts without error, while a missing or non-numeric tpEvento throws.
                TipoManifestacao = (TipoEventoManifestacao)int.Parse(infEvento.getTagText("#tpEvento"));

                //Não é obrigatório voltar o nSeqEvento, o numSequencialEvento do retorno também não é obrigatório
                var nSeqEvento = infEvento.getTagText("#nSeqEvento");
                // A missing or empty nSeqEvento gives 0, so 0 means the sequence was not returned.
                if (nSeqEvento != null && nSeqEvento != string.Empty)
                {
                    this.SequencialEvento = int.Parse(infEvento.getTagText("#nSeqEvento"));
                }
                else
                {
                    this.SequencialEvento = 0;
                }
                
                // Each of these can be null, since the reply usually names the recipient by only
                // one of them.
                this.CnpjDestinatario = infEvento.getTagText("#CNPJDest");
                this.CpfDestinatario = infEvento.getTagText("#CPFDest");
                this.EmailDestinatario = infEvento.getTagText("#emailDest");
                this.DataHoraRegistroEvento = infEvento.getTagDate("#dhRegEvento");
                this.Protocolo = infEvento.getTagText("#nProt");
            }
        }


        public bool EventoRegistrado
        {
            get
            {
                // True only for cStat "135".
                return this.cStat == "135";
            }
        }
    }
}
