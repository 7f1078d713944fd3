/*
 * Numeric codes for an RPS's status and for the reason given when cancelling one.
 */
namespace GalveTix.WebServices
{
    public enum StatusRps
    {
        Indefinido = 0,
        Normal = 1,
        Cancelado = 2
    }

    public enum TipoCancelamento
    {
        ErroEmissao = 1,
        ServicoNaoPrestado = 2,
        ErroAssinatura = 3,
        DuplicidadeNota = 4,
        ErroProcessamento = 5
    }
}
