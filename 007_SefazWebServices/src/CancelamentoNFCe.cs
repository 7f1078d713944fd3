using System;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Cancelamento de uma nota fiscal eletrônica modelo 65 autorizada.
    /// </summary>
    [ProgId("Sefaz.CancelamentoNFCe")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class CancelamentoNFCe : RecepcaoEvento
    {
        /// <summary>
        /// Obtém ou define a justificativa do cancelamento.
        /// O tamanho da justificativa deve ser de no máximo 255 caracteres.
        /// </summary>
        public string Justificativa { get; set; }

        /// <summary>
        /// Obtém ou define o protocolo de autorização da Nota Fiscal que está sendo Cancelada.
        /// </summary>
        public string ProtocoloAutorizacao { get; set; }

        /// <summary>
        /// Inicializa uma nova instância da classe CancelamentoNFCe.
        /// </summary>
        public CancelamentoNFCe()
            : base("NFCeRecepcaoEvento")
        {
            // Starts empty so that the String.Empty checks in GenerateXml and EnviaCancelamento
            // treat an unset justification as missing.
            Justificativa = String.Empty;
        }

        /// <summary>
        /// Retorna o código do tipo de evento que foi utilizado na requisição.
        /// </summary>
        /// <returns>Código do tipo do evento</returns>
        public override string TipoEvento()
        {
            // This code is written into the tpEvento element of the generated xml.
            return "110111";
        }

        /// <summary>
        /// Gera o xml para envio dos eventos.
        /// </summary>
        public override void GenerateXml()
        {
            // One Versao value fills the envEvento, evento, verEvento and detEvento versions.
            // Ambiente is written as its number; for example, a value of 2 gives <tpAmb>2</tpAmb>.
            Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                  "<envEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                  "   <idLote>" + LoteId + "</idLote>" +
                  "   <evento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                  "       <infEvento Id=\"" + EventoId + "\">" +
                  "           <cOrgao>" + cUf + "</cOrgao>" +
                  "           <tpAmb>" + ((int)Ambiente).ToString() + "</tpAmb>";

            // CNPJ takes precedence, and CPF is written only when CNPJ is empty. When both are
            // empty, neither tag appears.
            if (Cnpj != String.Empty)
            {
                Xml += "           <CNPJ>" + Cnpj + "</CNPJ>";
            }
            else if (Cpf != String.Empty)
            {
                Xml += "           <CPF>" + Cpf + "</CPF>";
            }

            Xml += "           <chNFe>" + ChaveAcessoNFe + "</chNFe>" +
                   "           <dhEvento>" + DataHoraEvento + "</dhEvento>" +
                   "           <tpEvento>" + TipoEvento() + "</tpEvento>" +
                   "           <nSeqEvento>" + SequencialEvento + "</nSeqEvento>" +
                   "           <verEvento>" + Versao + "</verEvento>" +
                   "           <detEvento versao=\"" + Versao + "\">" +
                   "               <descEvento>Cancelamento</descEvento>" +
                   "               <nProt>" + ProtocoloAutorizacao + "</nProt>";

            // xJust is left out when the justification is empty. EnviaCancelamento refuses to send
            // in that case, so only direct callers of GenerateXml get xml without it.
            if (Justificativa != String.Empty)
            {
                Xml += "               <xJust>" + System.Security.SecurityElement.Escape(Justificativa) + "</xJust>";
            }

            Xml += "           </detEvento>" +
                   "       </infEvento>" +
                   "   </evento>" +
                   "</envEvento>";
        }

        /// <summary>
        /// Envia o cancelamento da nota fiscal eletrônica e retorna o resultado.
        /// </summary>
        /// <returns>Os resultados obtidos pelo webservice</returns>
        public RecepcaoEventoResposta EnviaCancelamento()
        {
            // Both values must be non-empty before anything is sent. Otherwise a plain Exception
            // is thrown and no request is made.
            if (!String.IsNullOrEmpty(ProtocoloAutorizacao) && !String.IsNullOrEmpty(Justificativa))
            {
                SendRequest();
                return Resposta;
            }
            else
            {
                throw new Exception("Informe a justificativa e o protocolo da nota fiscal a ser cancelada.");
            }
        }
    }
}
