using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Sefaz.WebServices;
using Xunit;

namespace SefazWebServices.Tests
{
    // Each job of 007 against the SEFAZ stand-in on 127.0.0.1:8085 (setup.sh starts it), with the
    // Sefaz.xml that Sefaz.targets puts in the output folder. Run with LANG=pt_BR.UTF-8.
    public class JobsTests
    {
        /// <summary>
        /// Public so that RulesTests can build requests with the issuer's CNPJ.
        /// </summary>
        public const string Emitente = "12345678000195", Destinatario = "11222333000181";
        /// <summary>
        /// The output folder; data files and Sefaz.xml are read from it.
        /// </summary>
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Shared by every caller of Novo, including RulesTests. Random is not thread-safe and
        /// xUnit may run test classes in parallel, hence the lock below.
        /// </summary>
        static readonly Random Rnd = new Random();

        /// <summary>
        /// Environment.CurrentDirectory is process-wide; RulesTests sets the same folder, so
        /// classes running in parallel agree on it.
        /// </summary>
        public JobsTests()
        {
            // The requests read ./Sefaz.xml from the working folder.
            Environment.CurrentDirectory = Base;
        }

        /// <summary>A copy of a data document under a new access key (the stand-in keeps what it authorised).</summary>
        public static string Novo(string arquivo, out string chave)
        {
            string xml = File.ReadAllText(Path.Combine(Base, "data", arquivo));
            // Captures the 44 digits that follow the letters opening the Id attribute, which is
            // the key the document already holds.
            string antiga = Regex.Match(xml, "Id=\"[A-Za-z]+([0-9]{44})\"").Groups[1].Value;
            // Keeps the first 35 digits and appends eight random ones (10000000 to 99999999),
            // giving 43 digits.
            lock (Rnd) chave = antiga.Substring(0, 35) + Rnd.Next(10000000, 100000000);
            int soma = 0, peso = 2;
            // Weights run from 2 to 9 starting at the rightmost digit and moving left, restarting
            // at 2 after 9; each digit is multiplied by its weight and the products are summed.
            for (int i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1) soma += (chave[i] - '0') * peso;
            // A remainder of 0 or 1 gives check digit 0; otherwise the digit is 11 minus the
            // remainder. A sum of 100 leaves 1 and gives 0; a sum of 105 leaves 6 and gives 5.
            chave += soma % 11 < 2 ? 0 : 11 - soma % 11;
            string caminho = Path.Combine(Path.GetTempPath(), chave + ".xml");
            // Every occurrence of the old key is replaced, so all copies of it agree; the file
            // goes to the temp folder, named after the new key.
            File.WriteAllText(caminho, xml.Replace(antiga, chave));
            return caminho;
        }

        /// <summary>Authorises an NFC-e file and returns its protocol.</summary>
        public static AutorizacaoNFe AutorizaNFCe(string arquivo)
        {
            // Fails with the service's reason when the lot isn't received or processed; whether
            // the note itself was authorised is left to the caller.
            AutorizaNFeResposta lote = new AutorizaNFCe { NomeArquivoXml = arquivo }.EnviaNFCe();
            Assert.True(lote.LoteRecebido, lote.xMotivo);
            // The receipt number from the send identifies the lot for the query.
            ConsultaAutorizacaoNFeResposta resultado = new ConsultaAutorizacaoNFCe { NumeroRecibo = lote.nRec }.EnviaConsulta();
            Assert.True(resultado.LoteProcessado, resultado.xMotivo);
            return resultado.protNFe;
        }

        [Fact]
        public void NFCe_AutorizaComQRCode_ConsultaLote_Cancela()
        {
            string chave, arquivo = Novo("nfce.xml", out chave);
            AutorizaNFCe autoriza = new AutorizaNFCe { NomeArquivoXml = arquivo };
            AutorizaNFeResposta lote = autoriza.EnviaNFCe();
            Assert.True(lote.LoteRecebido, lote.xMotivo);
            Assert.Equal("43", lote.cUf);

            // QR code 2.00: key|version|tpAmb|token id|SHA-1(those + token), with Sefaz.xml's url, token and id.
            string parametros = chave + "|2|2|1";
            // BitConverter writes upper-case hex pairs joined by dashes; removing the dashes gives
            // the 40-character digest the URL carries.
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(
                parametros + "0123456789ABCDEF0123456789ABCDEF0123"))).Replace("-", "");
            string url = "http://127.0.0.1:8085/nfce/consulta";
            Assert.Equal(url + "?p=" + parametros + "|" + hash, autoriza.QRCodeUrl);
            // The QR code URL must also be written, inside CDATA, into the supplement block of the
            // signed document.
            Assert.Contains("<infNFeSupl><qrCode><![CDATA[" + autoriza.QRCodeUrl + "]]></qrCode><urlChave>" + url + "</urlChave></infNFeSupl>", autoriza.Xml);

            ConsultaAutorizacaoNFeResposta resultado = new ConsultaAutorizacaoNFCe { NumeroRecibo = lote.nRec }.EnviaConsulta();
            Assert.True(resultado.LoteProcessado, resultado.xMotivo);
            Assert.True(resultado.protNFe.NFeAutorizada, resultado.protNFe.xMotivo);
            Assert.Equal(chave, resultado.protNFe.chNFe);

            // The cancellation needs the protocol number from the authorisation.
            RecepcaoEventoResposta cancelamento = new CancelamentoNFCe { Cnpj = Emitente, ChaveAcessoNFe = chave,
                ProtocoloAutorizacao = resultado.protNFe.nProt, Justificativa = "Venda desfeita pelo cliente" }.EnviaCancelamento();
            Assert.True(cancelamento.LoteEventoProcessado, cancelamento.xMotivo);
            Assert.True(cancelamento.Evento.EventoRegistrado, cancelamento.Evento.xMotivo);
        }

        [Fact]
        public void NFe_Manifestacao_Distribuicao_Download_Cadastro_Status()
        {
            string chave;
            // Only the key is used here; AutorizaNFCe's own assertions stop the test if the lot
            // fails.
            AutorizaNFCe(Novo("nfce.xml", out chave));

            // All four manifestation types are sent for the same key, and each is expected to
            // register.
            foreach (TipoEventoManifestacao tipo in new[] { TipoEventoManifestacao.CienciaOperacao, TipoEventoManifestacao.ConfirmacaoOperacao,
                TipoEventoManifestacao.DesconhecimentoOperacao, TipoEventoManifestacao.OperacaoNaoRealizada })
            {
                ManifestacaoDestinatarioResposta manifestacao = new ManifestacaoDestinatario { Cnpj = Destinatario, ChaveAcessoNFe = chave,
                    TipoManifestacao = tipo, LoteId = "1", Justificativa = "Mercadoria devolvida na portaria da Silva & Filhos" }.EnviaManifestacao();
                Assert.True(manifestacao.LoteEventoProcessado, manifestacao.xMotivo);
                Assert.True(manifestacao.Evento.EventoRegistrado, manifestacao.Evento.xMotivo);
                // The answer echoes the event type, which must match the one sent.
                Assert.Equal(tipo, manifestacao.Evento.TipoManifestacao);
                Assert.Equal("91", manifestacao.Evento.cUf);
            }

            DistribuicaoDFeResposta distribuicao = new DistribuicaoDFe { Cnpj = Destinatario, ChaveAcessoNFe = chave }.EnviaConsulta();
            Assert.True(distribuicao.DocumentoLocalizado, distribuicao.xMotivo);
            Assert.StartsWith("<nfeProc", distribuicao.NFeXml);
            Assert.Contains(chave, distribuicao.NFeXml);
            // The NSU is expected to be exactly 15 digits.
            Assert.Matches("^[0-9]{15}$", distribuicao.NSU);

            DownloadNFeXmlResposta download = new DownloadNFeXml { Cnpj = Destinatario, ChaveAcessoNFe = chave }.EnviaConsulta();
            Assert.True(download.PedidoProcessado, download.xMotivo);
            Assert.True(download.NFe.DownloadDisponibilizado, download.NFe.xMotivo);
            Assert.Contains("<protNFe", download.NFe.Xml);

            // The state registration and the CNPJ are looked up each way, and each must lead to
            // the other.
            ConsultaCadastroContribuinteResposta porIe = new ConsultaCadastroContribuinte { InscricaoEstadual = "0960000001" }.EnviaConsulta();
            Assert.Equal("111", porIe.cStat);
            Assert.Equal(Emitente, porIe.Cadastro.Cnpj);
            ConsultaCadastroContribuinteResposta porCnpj = new ConsultaCadastroContribuinte { Cnpj = Emitente }.EnviaConsulta();
            Assert.Equal("0960000001", porCnpj.Cadastro.InscricaoEstadual);
            // No taxpayer has this CPF: the answer is the registry's "CPF not registered".
            ConsultaCadastroContribuinteResposta porCpf = new ConsultaCadastroContribuinte { Cpf = "52998224725" }.EnviaConsulta();
            Assert.Equal("264", porCpf.cStat);
            Assert.Null(porCpf.Cadastro);

            // With no settings of its own, the status request reads the Sefaz.xml in the working
            // folder.
            StatusServico status = new ConsultaStatusServico().EnviaConsulta();
            Assert.Equal("107", status.cStat);
            Assert.Equal("43", status.cUF);
        }

        [Fact]
        public void CTe_Autoriza_ConsultaLote_Cancela_ConsultaSituacao()
        {
            string chave, arquivo = Novo("cte.xml", out chave);
            AutorizaCTeResposta lote = new AutorizaCTe { NomeArquivoXml = arquivo }.EnviaCTe();
            Assert.True(lote.LoteRecebido, lote.xMotivo);
            ConsultaAutorizacaoCTeResposta resultado = new ConsultaAutorizacaoCTe { NumeroRecibo = lote.nRec }.EnviaConsulta();
            Assert.True(resultado.LoteProcessado, resultado.xMotivo);
            Assert.Equal("43", lote.cUf);
            Assert.Equal("43", resultado.cUf);
            Assert.True(resultado.protCTe.CTeAutorizada, resultado.protCTe.xMotivo);
            // The situation query by key is expected to answer 100 here and 101 after the
            // cancellation below.
            Assert.Equal("100", new ConsultaSituacaoCTe { ChaveAcessoCTe = chave }.EnviaConsulta().cStat);

            CancelaCTe cancela = new CancelaCTe();
            cancela.Cnpj = Emitente;
            cancela.ChaveAcessoCTe = chave;
            cancela.ProtocoloAutorizacao = resultado.protCTe.nProt;
            cancela.Justificativa = "Frete cancelado pelo tomador";
            CancelamentoCTeResposta cancelamento = cancela.EnviaCancelamento();
            Assert.True(cancelamento.EventoRegistrado, cancelamento.xMotivo);

            ConsultaSituacaoCTeResposta situacao = new ConsultaSituacaoCTe { ChaveAcessoCTe = chave }.EnviaConsulta();
            Assert.Equal("101", situacao.cStat);
            // The cancelled CTe's situation still carries its authorisation protocol.
            Assert.Equal(resultado.protCTe.nProt, situacao.protCTe.nProt);
        }

        /// <summary>
        /// Authorises a fresh copy of mdfe.xml and returns its protocol, with the new key as the
        /// out value; the send method here is named EnviaCTe.
        /// </summary>
        static AutorizacaoMDFe AutorizaMDFe(out string chave)
        {
            AutorizaMDFeResposta lote = new AutorizaMDFe { NomeArquivoXml = Novo("mdfe.xml", out chave) }.EnviaCTe();
            Assert.True(lote.LoteRecebido, lote.xMotivo);
            Assert.Equal("43", lote.cUf);
            ConsultaAutorizacaoMDFeResposta resultado = new ConsultaAutorizacaoMDFe { NumeroRecibo = lote.nRec }.EnviaConsulta();
            Assert.True(resultado.LoteProcessado, resultado.xMotivo);
            return resultado.protMDFe;
        }

        [Fact]
        public void MDFe_Autoriza_ConsultaLote_Encerra_Cancela_ConsultaSituacao()
        {
            string encerrado, cancelado;
            // Two manifests are authorised: the first is closed and the second cancelled, and each
            // is followed by a situation query.
            AutorizacaoMDFe prot = AutorizaMDFe(out encerrado);
            Assert.True(prot.MDFeAutorizada, prot.xMotivo);
            Assert.True(new ConsultaSituacaoMDFe { ChaveAcessoMDFe = encerrado }.EnviaConsulta().MDFeAutorizado);

            // Closing needs the authorisation protocol, a date in yyyy-MM-dd form, and the state
            // and municipality codes of the closing place.
            EncerramentoMDFeResposta encerramento = new EncerramentoMDFe { Cnpj = Emitente, ChaveAcessoMDFe = encerrado, ProtocoloAutorizacao = prot.nProt,
                DataEncerramento = DateTime.Today.ToString("yyyy-MM-dd"), CodigoUfEncerramento = "42", CodigoMunicipioEncerramento = "4205407" }.EnviaEncerramento();
            Assert.True(encerramento.EventoRegistrado, encerramento.xMotivo);
            Assert.Equal("110112", encerramento.tpEvento);
            Assert.Equal("132", new ConsultaSituacaoMDFe { ChaveAcessoMDFe = encerrado }.EnviaConsulta().cStat);

            prot = AutorizaMDFe(out cancelado);
            CancelaMDFe cancela = new CancelaMDFe();
            cancela.Cnpj = Emitente;
            cancela.ChaveAcessoMDFe = cancelado;
            cancela.ProtocoloAutorizacao = prot.nProt;
            cancela.Justificativa = "Viagem cancelada pelo emitente";
            // The cancellation answers with the same type as the closing.
            EncerramentoMDFeResposta cancelamento = cancela.EnviaCancelamento();
            Assert.True(cancelamento.EventoRegistrado, cancelamento.xMotivo);
            Assert.Equal("101", new ConsultaSituacaoMDFe { ChaveAcessoMDFe = cancelado }.EnviaConsulta().cStat);
        }
    }
}
