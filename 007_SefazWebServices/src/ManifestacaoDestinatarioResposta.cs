/*
 * Parses the reply to a recipient-manifestation event batch. Batch status fields come from the
 * retEnvEvento root, and the nested retEvento node, if any, becomes Evento. The raw text goes to
 * the base class. Without retEnvEvento, all fields keep their defaults.
 */
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.ManifestacaoDestinatarioResposta")]
    [ComVisible(true)]
    public class ManifestacaoDestinatarioResposta : WebServiceResponse 
    {
        public readonly string IdLote;
        public readonly Ambiente Ambiente;
        public readonly string verAplic;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly EventoManifestacaoDestinatario Evento;

        public ManifestacaoDestinatarioResposta(string resposta) : base(resposta)
        {
            Sefaz.Xml.XmlFile responseXml = new Sefaz.Xml.XmlFile(resposta);
            Sefaz.Xml.XmlFile retEvento = new Sefaz.Xml.XmlFile(responseXml.getTag("/#retEnvEvento"));
            
            if (!retEvento.endOfFile())
            {
                this.IdLote = retEvento.getTagText("#idLote");
                // A missing or non-numeric tpAmb throws and aborts construction.
                this.Ambiente = (Ambiente)int.Parse(retEvento.getTagText("#tpAmb"));
                verAplic = retEvento.getTagText("#verAplic");
                cStat = retEvento.getTagText("#cStat");
                xMotivo = retEvento.getTagText("#xMotivo");

                System.Xml.XmlNode tagRetEvento = retEvento.getTag("#retEvento");
                // Evento is null when no retEvento is present. Callers should check it before use.
                if (tagRetEvento != null)
                {
                    this.Evento = new EventoManifestacaoDestinatario(tagRetEvento);
                }
                else
                {
                    this.Evento = null;
                }
            }
        }

        public bool LoteEventoProcessado
        {
            get
            {
                // True only for cStat "128". The outcome of the single event is read from
                // Evento.EventoRegistrado.
                return this.cStat == "128";
            }
        }
    }
}
