/*
 * Builds the reply to an event submission from the webservice's raw XML string. The base keeps the
 * full text, and the lot-level fields are read from the retEnvEvento element. Any retEvento child
 * is handed to RetornoEvento for the per-event result. If retEnvEvento is not found, every field
 * keeps its default: null strings, a zero Ambiente and a null Evento.
 */
using System.Runtime.InteropServices;
using System.Xml;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Representa a resposta do webservice de manifestação do destinatário do NF-e.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.RecepcaoEventoResposta")]
    [ComVisible(true)]
    public class RecepcaoEventoResposta : WebServiceResponse
    {
        public readonly string IdLote;
        public readonly Ambiente Ambiente;
        public readonly string verAplic;
        public readonly string cOrgao;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly RetornoEvento Evento;


        public RecepcaoEventoResposta(string resposta)
            : base(resposta)
        {
            XmlFile XmlResposta = new XmlFile(resposta);

            // The leading slash anchors the search at the document root, so the lot fields are
            // only read when retEnvEvento is the top element.
            XmlFile XmlRetEnvEvento = new XmlFile(XmlResposta.getTag("/#retEnvEvento"));

            if (!XmlRetEnvEvento.endOfFile())
            {
                IdLote = XmlRetEnvEvento.getTagText("#idLote");
                // int.Parse throws if the tpAmb text is not an integer, so a malformed reply fails
                // here instead of yielding a partial object.
                Ambiente = (Ambiente)int.Parse(XmlRetEnvEvento.getTagText("#tpAmb"));
                verAplic = XmlRetEnvEvento.getTagText("#verAplic");
                cOrgao = XmlRetEnvEvento.getTagText("#cOrgao");
                cStat = XmlRetEnvEvento.getTagText("#cStat");
                xMotivo = XmlRetEnvEvento.getTagText("#xMotivo");

                // When the reply has no retEvento, Evento stays null and callers must check it
                // before reading per-event fields.
                XmlNode retEvento = XmlRetEnvEvento.getTag("#retEvento");
                if (retEvento != null)
                {
                    Evento = new RetornoEvento(retEvento);
                }
                else
                {
                    Evento = null;
                }
            }
        }

        public bool LoteEventoProcessado
        {
            // This is a plain string comparison, so a cStat with spaces or other padding counts as
            // not processed.
            get { return (cStat == "128"); }
        }

    }
}
