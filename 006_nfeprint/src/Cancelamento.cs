/*
 * Document type whose MontaHtml returns the template page unchanged and whose name is
 * Cancelamento.
 */
using System;

namespace nfeprint
{
    public class Cancelamento : DocumentoEletronico
    {
        public Cancelamento(string ChaveRegistro) : base(ChaveRegistro) { }

        protected override String MontaHtml(String pagina)
        {
            return pagina;
        }

        public override string getDocumentName()
        {
            return "Cancelamento";
        }
    }
}
