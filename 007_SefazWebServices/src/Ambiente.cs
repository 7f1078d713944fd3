using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Identificação do ambiente (tpAmb): 1 - Produção / 2 - Homologação.
    /// </summary>
    [ComVisible(true)]
    public enum Ambiente
    {
        KProducao = 1,
        KHomologacao = 2
    }
}
