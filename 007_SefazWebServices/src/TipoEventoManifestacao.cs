using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Tipo do evento de manifestação do destinatário; o valor é o código tpEvento.
    /// </summary>
    [ComVisible(true)]
    public enum TipoEventoManifestacao
    {
        Indefinido = 0,
        ConfirmacaoOperacao = 210200,
        CienciaOperacao = 210210,
        DesconhecimentoOperacao = 210220,
        OperacaoNaoRealizada = 210240
    }
}
