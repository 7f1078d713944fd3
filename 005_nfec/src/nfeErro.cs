using System;
using System.Runtime.InteropServices;

namespace nfec
{
    /// <summary>
    /// Um erro de validação (ou rejeição) mostrado ao usuário: mensagem, posição, linha e observação.
    /// </summary>
    [ComVisible(true)]
    public class nfeErro
    {
        private String _erro;
        private String _posicao;
        private String _linha;
        private String _observacao;

        public nfeErro(String erro, String posicao, String linha, String observacao)
        {
            _erro = erro;
            _posicao = posicao;
            _linha = linha;
            _observacao = observacao;
        }

        public String Erro { get { return _erro; } }
        public String Posicao { get { return _posicao; } }
        public String Linha { get { return _linha; } }
        public String Observacao { get { return _observacao; } }
    }
}
