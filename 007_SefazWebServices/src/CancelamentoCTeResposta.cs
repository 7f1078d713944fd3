using System;
using Sefaz.Xml;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Fornece acesso aos dados retornados pelo webservice ao efetuar o envio de um evento de cancelamento de CTe.
    /// Esta classe é imutável.
    /// </summary>
    [ProgId("Sefaz.CancelamentoCTeResposta")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CancelamentoCTeResposta : WebServiceResponse
    {
        /// <summary>
        /// 1 - Produção / 2 - Homologação.
        /// </summary>
        public readonly Ambiente tpAmb;
        /// <summary>
        /// Versão da aplicação que processou o evento.
        /// </summary>
        public readonly string verAplic;
        /// <summary>
        /// Código do órgão que recebeu o evento.
        /// </summary>
        public readonly string cOrgao;
        /// <summary>
        /// Código do status da resposta.
        /// </summary>
        public readonly string cStat;
        /// <summary>
        /// Descrição do status da resposta.
        /// </summary>
        public readonly string xMotivo;
        /// <summary>
        /// Chave da CTe.
        /// </summary>
        public readonly string chCTe;
        /// <summary>
        /// Tipo do evento.
        /// </summary>
        public readonly string tpEvento;
        /// <summary>
        /// Descrição do evento.
        /// </summary>
        public readonly string xEvento;
        /// <summary>
        /// Sequencial do evento.
        /// </summary>
        public readonly string nSeqEvento;
        /// <summary>
        /// Data de registro do evento no órgão.
        /// </summary>
        public readonly string dhRegEvento;
        /// <summary>
        /// Número do protocolo de registro do evento.
        /// </summary>
        public readonly string nProt;

        /// <summary>
        /// Inicializa uma nova instância da classe CancelamentoCTeResposta com a resposta do webservice.
        /// </summary>
        /// <param name="resposta">Resposta do webservice.</param>
        public CancelamentoCTeResposta(string resposta)
            : base(resposta)
        {
            // The reply is narrowed in three steps: the whole response, then its retEventoCTe
            // element, then that element's infEvento child. Each step parses the text the step
            // before it returned.
            XmlFile xmlResposta = new XmlFile(resposta);
            XmlFile xmlRetorno = new XmlFile(xmlResposta.getTag("/#retEventoCTe"));
            XmlFile xmlEvento = new XmlFile(xmlRetorno.getTag("#infEvento"));

            // When infEvento is absent, every field keeps its default: the strings stay null and
            // tpAmb holds the enum's zero value.
            if (!xmlEvento.endOfFile())
            {
                // Int32.Parse throws if the tag text is not an integer, which fails the whole
                // constructor. The parsed number is cast to Ambiente without checking that it is a
                // defined value.
                tpAmb = (Ambiente)Int32.Parse(xmlEvento.getTagText("#tpAmb"));
                verAplic = xmlEvento.getTagText("#verAplic");
                cOrgao = xmlEvento.getTagText("#cOrgao");
                cStat = xmlEvento.getTagText("#cStat");
                xMotivo = xmlEvento.getTagText("#xMotivo");
                chCTe = xmlEvento.getTagText("#chCTe");
                tpEvento = xmlEvento.getTagText("#tpEvento");
                xEvento = xmlEvento.getTagText("#xEvento");
                nSeqEvento = xmlEvento.getTagText("#nSeqEvento");
                // This is read with getTagDate rather than getTagText, but it is still stored as a
                // string.
                dhRegEvento = xmlEvento.getTagDate("#dhRegEvento");
                nProt = xmlEvento.getTagText("#nProt");
            }
        }

        /// <summary>
        /// Retorna um valor lógico indicando se o evento foi registrado no órgão.
        /// </summary>
        public bool EventoRegistrado
        {
            get
            {
                // Only status "135" counts as registered. Any other code gives false, and so does
                // null when infEvento was missing.
                return (cStat == "135");
            }
        }
    }
}
