using System;
using System.Collections.Generic;
using GalveTix.Exceptions;
using GalveTix.General;
using GalveTix.Models;
using GalveTix.WebServices;

namespace GalveTix.Example
{
    /// <summary>
    /// The jobs of one invoice, in the order the host ran them: load the company, send the RPS batch
    /// (the ERP's nfse-&lt;LoteRps&gt;.xml), query it, cancel the NFS-e, mail the customer.
    /// Usage: GalveTix.Example.exe &lt;company&gt; &lt;invoice&gt; &lt;emission date&gt; [receivers a;b]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("uso: GalveTix.Example.exe <empresa> <nota fiscal> <emissao> [destinatarios a;b]");
                return 2;
            }
            long notaFiscal = long.Parse(args[1]);
            string emissao = args[2];
            try
            {
                Emissor.CarregaEmpresa(long.Parse(args[0]));
                Console.WriteLine("Empresa " + Emissor.Empresa.Codigo + " " + Emissor.Empresa.Fantasia + ", SMTP " + Emissor.Mail.Smtp.Host + ":" + Emissor.Mail.Smtp.Port
                    + ", certificado " + (Emissor.Certificado == null ? "nenhum" : Emissor.Certificado.SerialNumber + " " + Emissor.Certificado.Subject));

                EnvioLoteRPSSincrono envio = new EnvioLoteRPSSincrono { NotaFiscal = notaFiscal, Emissao = emissao };
                envio.Submit();
                NotaFiscalServico nota = new NotaFiscalServico(notaFiscal) { Protocolo = envio.Protocolo, DataAutorizacao = envio.DataRecebimento };
                nota.Update();
                Console.WriteLine("Lote " + envio.GetXmlName() + " enviado: protocolo " + envio.Protocolo + ", recebido em " + envio.DataRecebimento);

                ConsultaLoteRPS consulta = new ConsultaLoteRPS { NotaFiscal = notaFiscal, Emissao = emissao };
                consulta.Submit();
                nota.CodigoVerificacao = consulta.CodigoVerificacao;
                nota.ResultadoSituacaoLoteRps = consulta.SituacaoLoteRps;
                nota.Update();
                Console.WriteLine("Consulta: situação do lote " + consulta.SituacaoLoteRps + ", código de verificação " + consulta.CodigoVerificacao
                    + ", DANFSe " + consulta.DanfseURI + ", RPS " + consulta.StatusRps);

                CancelamentoNFSe cancelamento = new CancelamentoNFSe { NotaFiscal = notaFiscal, Emissao = emissao,
                    TipoCancelamento = TipoCancelamento.ErroEmissao, MotivoCancelamento = "Erro na emissao" };
                cancelamento.Submit();
                Console.WriteLine("Cancelamento " + cancelamento.IdCancelamento + " em " + cancelamento.DataHoraCancelamento);

                string destinatarios = args.Length > 3 ? args[3] : "cliente@exemplo.com.br;" + Emissor.Empresa.EmailContador;
                Emissor.Mail.Send("NFS-e " + notaFiscal, "NFS-e " + notaFiscal + ", código de verificação " + consulta.CodigoVerificacao + ": " + consulta.DanfseURI,
                    destinatarios, false, new List<string> { Emissor.Empresa.DiretorioXmlRetorno + envio.GetXmlName() + ".xml" });
                nota.DataEnvioEmail = DateTime.Now.ToString();
                nota.Update();
                Console.WriteLine("E-mail enviado a " + destinatarios);
                return 0;
            }
            catch (WebServiceException ex) { return Fail(ex, ex.errors); }
            catch (ValidationException ex) { return Fail(ex, ex.errors); }
            catch (SignatureException ex) { return Fail(ex, ex.errors); }
        }

        static int Fail<T>(Exception ex, List<T> errors)
        {
            Console.WriteLine(ex.Message);
            foreach (T item in errors)
                Console.WriteLine("  " + item);
            return 1;
        }
    }
}
