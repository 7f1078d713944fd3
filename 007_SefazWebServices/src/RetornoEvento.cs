/*
 * Reads the per-event result from a retEvento node, which is usually passed in by
 * RecepcaoEventoResposta. The base constructor keeps the node's outer XML, or an empty string when
 * the node is null. The fields are filled only when an infEvento child is found; otherwise every
 * field keeps its default (null strings, a zero Ambiente and a zero SequencialEvento). The text
 * values are copied as returned, with no formatting.
 */
using System;
using System.Runtime.InteropServices;
using Sefaz.Xml;
using System.Xml;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Retorno do evento
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.RetornoEvento")]
    [ComVisible(true)]
    public class RetornoEvento : WebServiceResponse
    {
        #region Propriedades do retorno do evento

        public readonly Ambiente Ambiente;
        public readonly string verAplic;
        public readonly string cOrgao;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string ChaveAcessoNFe;
        public readonly string TipoEvento;
        public readonly string DescricaoEvento;
        public readonly int SequencialEvento;
        public readonly string CnpjDestinatario;
        public readonly string CpfDestinatario;
        public readonly string EmailDestinatario;
        public readonly string DataHoraRegistroEvento;
        public readonly string ProtocoloAutorizacao;

        #endregion

        public RetornoEvento(XmlNode retEvento)
            : base(retEvento)
        {
            XmlFile XmlRetEvento = new XmlFile(retEvento);
            // All fields come from infEvento, not from retEvento itself, so a retEvento without
            // that child yields an object with only Xml set.
            XmlFile XmlInfEvento = new XmlFile(XmlRetEvento.getTag("#infEvento"));

            if (!XmlInfEvento.endOfFile())
            {
                // int.Parse throws if tpAmb is missing or not numeric, so a bad reply aborts
                // construction.
                Ambiente = (Ambiente)int.Parse(XmlInfEvento.getTagText("#tpAmb"));
                verAplic = XmlInfEvento.getTagText("#verAplic");
                cOrgao = XmlInfEvento.getTagText("#cOrgao");
                cStat = XmlInfEvento.getTagText("#cStat");
                xMotivo = XmlInfEvento.getTagText("#xMotivo");
                ChaveAcessoNFe = XmlInfEvento.getTagText("#chNFe");
                TipoEvento = XmlInfEvento.getTagText("#tpEvento");
                DescricaoEvento = XmlInfEvento.getTagText("#xEvento");
                String nSeqEvento = XmlInfEvento.getTagText("#nSeqEvento");
                // Unlike tpAmb, a missing or empty sequence number is accepted: for example an
                // absent nSeqEvento gives 0, while "01" gives 1.
                if (nSeqEvento != null && nSeqEvento != string.Empty)
                {
                    SequencialEvento = int.Parse(XmlInfEvento.getTagText("#nSeqEvento"));
                }
                else
                {
                    SequencialEvento = 0;
                }
                CnpjDestinatario = XmlInfEvento.getTagText("#CNPJDest");
                CpfDestinatario = XmlInfEvento.getTagText("#CPFDest");
                EmailDestinatario = XmlInfEvento.getTagText("#emailDest");
                // getTagDate returns a string here, so the registration timestamp stays text and
                // is not a DateTime.
                DataHoraRegistroEvento = XmlInfEvento.getTagDate("#dhRegEvento");
                ProtocoloAutorizacao = XmlInfEvento.getTagText("#nProt");
            }            
        }

        public bool EventoRegistrado
        {
            // True only when cStat is exactly "135"; any other status, or a null cStat, gives
            // false.
            get { return (cStat == "135"); }
        }
    }
}
