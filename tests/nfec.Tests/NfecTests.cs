/*
 * Tests nfecsharp, which reads its settings from the HKCU registry key nfectests and writes files
 * under a temp folder of the same name; the constructor runs setup-registry.sh once per run to
 * create both. Gera fills the positional string arrays that GeraNFe takes and returns the new
 * access key; the signed file is at Assinado's path, which GerarLote reads and renames. Autoriza
 * chains the lot, the receipt query and the key query to give the tests an authorised key, with
 * its receipt number and protocol, for events, cancellation and distribution. SemAvisos closes the
 * message boxes failing calls show, so a failure reaches the assertion instead of blocking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using nfec;
using Xunit;

// One registry key and one folder tree for every test here.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nfec.Tests
{
    // Run with MONO_IOMAP=all LANG=pt_BR.UTF-8 under xvfb-run, with setup.sh's stand-in (127.0.0.1:8085)
    // and test certificate. Settings come from 005_nfec/setup-registry.sh.
    public class NfecTests
    {
        /// <summary>
        /// Used both as the registry subkey under HKCU and as the folder name under Home.
        /// </summary>
        const String Chave = "nfectests";
        /// <summary>
        /// Five levels above the output folder, where the 005_nfec folder holding setup-registry.sh
        /// is expected.
        /// </summary>
        static readonly String Raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        static readonly String Home = Path.Combine(Path.GetTempPath(), "nfec.tests");
        /// <summary>
        /// The folder tree the settings point to; signed files, lots and events are written under
        /// it.
        /// </summary>
        static readonly String P = Path.Combine(Home, Chave);
        /// <summary>
        /// Shared random source for invoice numbers, codes and voiding ranges; tests here never run
        /// in parallel, so it needs no lock.
        /// </summary>
        static readonly Random Sorteio = new Random();
        /// <summary>
        /// Static so that the setup script runs once for all test instances, since xUnit builds one
        /// instance per test.
        /// </summary>
        static bool configurado;
        /// <summary>
        /// A new nfecsharp per test, so state kept in one instance does not carry over to the next
        /// test.
        /// </summary>
        readonly nfecsharp nfe = new nfecsharp(Chave);

        public NfecTests()
        {
            if (configurado) return;
            // The script path is quoted in case it holds spaces; the registry key name is passed
            // as its argument, and NFEC_HOME gives it the root folder.
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(Raiz, "005_nfec", "setup-registry.sh") + "\" " + Chave) { UseShellExecute = false };
            psi.EnvironmentVariables["NFEC_HOME"] = Home;
            // A nonzero exit fails this test; configurado is set only after success, so the next
            // test runs the script again.
            using (Process setup = Process.Start(psi)) { setup.WaitForExit(); Assert.Equal(0, setup.ExitCode); }
            configurado = true;
        }

        static void Registro(String nome, String valor)
        {
            // Opened writable; Close writes the change out and frees the handle.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(Chave, true);
            key.SetValue(nome, valor);
            key.Close();
        }

        // Runs a call that shows a message box when it fails, closing each box as it opens.
        static T SemAvisos<T>(Func<T> chamada)
        {
            // The Windows Forms timer ticks only while a message loop runs, which a message box's
            // modal loop provides; every 100 ms it closes all open forms.
            using (System.Windows.Forms.Timer relogio = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // The forms are copied to a list first because closing a form removes it from
                // Application.OpenForms.
                relogio.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close(); };
                relogio.Start();
                // Returns or throws whatever the call does; leaving the using block stops the
                // timer.
                return chamada();
            }
        }

        // A new NF-e (number and cNF drawn at random, so the stand-in has not seen its key), signed.
        // camposDest below 21 leaves out the last customer fields, as 001's sample data does.
        String Gera(out int nNF, int camposDest = 21)
        {
            // Random.Next excludes its upper bound, so nNF runs from 100000 to 999999998 and fits
            // the key's nine-digit number field.
            nNF = Sorteio.Next(100000, 999999999);
            // Every field starts empty; only the indexes set below carry values, and GeraNFe reads
            // the fields by position.
            String[] ide = Vazio(17), emit = Vazio(15), dest = Vazio(camposDest), total = Vazio(19), transp = Vazio(15);
            // ide[1], drawn from 1 to 99999998, is the second random draw the comment above names,
            // and it is found zero-padded to eight digits in the key.
            ide[1] = Sorteio.Next(1, 99999999).ToString(); ide[2] = "VENDA"; ide[3] = "0"; ide[4] = "55"; ide[5] = "1"; ide[6] = nNF.ToString();
            ide[7] = DateTime.Now.ToString("yyyy-MM-dd"); ide[8] = ide[7]; ide[9] = "1"; ide[10] = "4314902"; ide[11] = "1"; ide[12] = "1"; ide[14] = "10:00:00";
            emit[0] = "EMPRESA TESTE LTDA"; emit[2] = "RUA A"; emit[3] = "1"; emit[5] = "CENTRO"; emit[6] = "4314902"; emit[7] = "PORTO ALEGRE";
            emit[8] = "90020-000"; emit[10] = "0960000001"; emit[14] = "3";
            dest[0] = "11.222.333/0001-81"; dest[1] = "CLIENTE TESTE SA"; dest[2] = "RUA B"; dest[3] = "2"; dest[5] = "CENTRO"; dest[6] = "4205407";
            dest[7] = "FLORIANOPOLIS"; dest[8] = "SC"; dest[9] = "88010-001"; dest[10] = "1058"; dest[11] = "BRASIL"; dest[13] = "ISENTO";
            // One item row of 82 fields, all empty before the item values are copied over the
            // first 23.
            String[,] det = new String[1, 82];
            for (int i = 0; i < 82; i++) det[0, i] = "";
            String[] item = { "P1", "", "PRODUTO", "84713012", "", "6102", "UN", "2", "50.00", "100.00", "", "UN", "2", "50.00", "0", "0", "0", "0", "00", "3", "100.00", "12.00", "12.00" };
            for (int i = 0; i < item.Length; i++) det[0, i] = item[i];
            // Sets three more positions beyond the first 23.
            det[0, 31] = "07"; det[0, 35] = "07"; det[0, 76] = "1";
            String[] valores = { "100.00", "12.00", "0", "0", "100.00", "0", "0", "0", "0", "0", "0", "0", "0", "100.00" };
            // The 14 totals fill the first 14 of the 19 total fields; the rest stay empty.
            Array.Copy(valores, total, valores.Length);
            transp[0] = "0";
            // The first three characters of GeraNFe's result are dropped, and the rest is used as
            // the 44-digit access key.
            return nfe.GeraNFe(ide, emit, dest, det, total, transp, Vazio(6), Vazio(2), true).Substring(3);
        }

        static String[] Vazio(int n) { return Enumerable.Repeat("", n).ToArray(); }

        /// <summary>
        /// Path of the signed file that GeraNFe writes for a key; GerarLote renames it.
        /// </summary>
        static String Assinado(String chNFe) { return Path.Combine(P, "arquivos", "assinado", "NFe" + chNFe + "-assinado.xml"); }

        // Signed, sent and authorised: returns the key; nRec and nProt out.
        String Autoriza(out String nRec, out String nProt)
        {
            int nNF;
            String chNFe = Gera(out nNF);
            // The lot id is the invoice number's last six digits: 123456789 gives 456789.
            String resposta = nfe.NfeRecepcao(nfe.GerarLote(Assinado(chNFe), nNF % 1000000));
            Assert.StartsWith("Lote recebido com sucesso#", resposta);
            // The receipt number is the text after the first '#'.
            nRec = resposta.Split('#')[1];
            // The receipt query answers with CRLF-separated lines: the lot status, the key, the
            // note's result and an empty line.
            Assert.Equal("Lote processado\r\n" + chNFe + "\r\nAutorizado o uso da NF-e\r\n\r\n", nfe.NfeRetRecepcao(nRec));
            // The protocol is the text after the first '#' in the key query's answer.
            nProt = nfe.NfeConsulta(chNFe).Split('#')[1];
            return chNFe;
        }

        [Fact]
        public void AccessKeyEndsWithModulo11CheckDigitAndZeroWhenRemainderBelowTwo()
        {
            Assert.Equal("35240111222333000181550010000000011000000018", nfe.ChaveAcessoNFe("35", "2024-01-15", "11.222.333/0001-81", 55, 1, 1, 1, 1));
            Assert.Equal("35240111222333000181550010000000041000000010", nfe.ChaveAcessoNFe("35", "2024-01-15", "11222333000181", 55, 1, 4, 1, 1)); // remainder 1
            Assert.Equal("35240111222333000181550010000000161000000010", nfe.ChaveAcessoNFe("35", "2024-01-15", "11222333000181", 55, 1, 16, 1, 1)); // remainder 0
        }

        [Fact]
        public void GeraNFeWritesKeyAndPaddedCodeAndSignsValidXml()
        {
            int nNF;
            String chNFe = Gera(out nNF);
            XmlDocument xml = new XmlDocument();
            xml.Load(Assinado(chNFe));
            Assert.Equal("NFe" + chNFe, xml.GetElementsByTagName("infNFe")[0].Attributes["Id"].Value);
            // In the key, characters 35 to 42 hold the eight-digit code and character 43 the check
            // digit.
            Assert.Equal(chNFe.Substring(35, 8), xml.GetElementsByTagName("cNF")[0].InnerText);
            Assert.Equal(chNFe.Substring(43), xml.GetElementsByTagName("cDV")[0].InnerText);
            Assert.Equal("http://www.w3.org/2000/09/xmldsig#rsa-sha1", ((XmlElement)xml.GetElementsByTagName("SignatureMethod")[0]).GetAttribute("Algorithm"));
            // Both validation methods check the file against the same 2.00 schema: one answers
            // true, the other null.
            Assert.True(nfe.ValidarArquivoXML(Assinado(chNFe), "nfe_v2.00.xsd"));
            Assert.Null(nfe.ValidarArquivoXMLNew(Assinado(chNFe), "nfe_v2.00.xsd", false));

            // A field missing from the arrays ends the writing: the error reaches the caller, no key.
            Assert.Throws<IndexOutOfRangeException>(() => SemAvisos(() => Gera(out nNF, 16)));
        }

        [Fact]
        public void InvalidFileGivesFalseAndItsErrorListOnceThreeLinesEach()
        {
            int nNF;
            String chNFe = Gera(out nNF);
            String invalido = Path.Combine(P, "invalido.xml");
            // Two edits break two fields: an x inside cNF and a CEP cut to four digits.
            File.WriteAllText(invalido, File.ReadAllText(Assinado(chNFe)).Replace("<cNF>", "<cNF>x").Replace("<CEP>88010001", "<CEP>8801"));

            Assert.False(nfe.ValidarArquivoXML(invalido, "nfe_v2.00.xsd"));
            List<nfeErro> erros = nfe.ValidarArquivoXMLNew(invalido, "nfe_v2.00.xsd", false);

            // One entry per broken field, and each part of an entry is a line ending in CRLF.
            Assert.Equal(2, erros.Count);
            Assert.All(erros, e => Assert.StartsWith("* ", e.Erro));
            Assert.All(erros, e => Assert.Matches("^Posicao: [0-9]+\r\n$", e.Posicao));
            Assert.All(erros, e => Assert.Matches("^Linha: 1\r\n$", e.Linha));
            // A fresh instance and a repeated call on the same instance both give null.
            Assert.Null(new nfecsharp(Chave).ValidarArquivoXMLNew(invalido, "nfe_v2.00.xsd", false));
            Assert.Null(nfe.ValidarArquivoXMLNew(invalido, "nfe_v2.00.xsd", false)); // not the list read before
        }

        [Fact]
        public void LotWrapsEachSignedNFeWithoutDeclarationAndRenamesIt()
        {
            int n1, n2;
            String ch1 = Gera(out n1), ch2 = Gera(out n2);
            // Paths are joined with ';'; the lot id 7 is padded to twelve digits.
            String lote = nfe.GerarLote(Assinado(ch1) + ";" + Assinado(ch2), 7);

            XmlDocument xml = new XmlDocument();
            xml.Load(lote);
            Assert.Equal("enviNFe", xml.DocumentElement.LocalName);
            Assert.Equal("000000000007", xml.DocumentElement["idLote"].InnerText);
            Assert.Equal(new[] { "NFe" + ch1, "NFe" + ch2 }, xml.GetElementsByTagName("infNFe").Cast<XmlElement>().Select(e => e.GetAttribute("Id")));
            Assert.Equal(2, xml.GetElementsByTagName("Signature").Count);
            Assert.False(File.Exists(Assinado(ch1)));
            // Each signed file is renamed: assinado.xml is replaced by the padded lot id followed
            // by -env-lot.xml.
            Assert.True(File.Exists(Assinado(ch1).Replace("assinado.xml", "000000000007-env-lot.xml")));

            // A signed file saved again with a line break before its last tag: a short line the lot cannot take.
            int n3;
            String ch3 = Gera(out n3);
            File.WriteAllText(Assinado(ch3), File.ReadAllText(Assinado(ch3)).Replace("</NFe>", "\r\n</NFe>"));
            Assert.Throws<ArgumentOutOfRangeException>(() => SemAvisos(() => nfe.GerarLote(Assinado(ch3), 8)));
        }

        [Fact]
        public void SendQueryAndDistributeAuthorisedNFe()
        {
            String nRec, nProt;
            String chNFe = Autoriza(out nRec, out nProt);

            // The key query answers with the result text and a timestamp, then '#' and the
            // protocol.
            Assert.Matches("^Autorizado o uso da NF-e [0-9T:+-]+#" + nProt + "$", nfe.NfeConsulta(chNFe));
            XmlDocument proc = new XmlDocument();
            // The distribution file joins the signed note and its protocol under nfeProc.
            proc.Load(nfe.DistribuicaoNFe(chNFe, nRec));
            Assert.Equal("nfeProc", proc.DocumentElement.LocalName);
            Assert.Equal(nProt, proc.GetElementsByTagName("nProt")[0].InnerText);
            Assert.Equal(chNFe, proc.GetElementsByTagName("chNFe")[0].InnerText);
        }

        [Fact]
        public void CorrectionLetterAndCancellationEventsAreRegisteredAndDistributed()
        {
            String nRec, nProt;
            String chNFe = Autoriza(out nRec, out nProt);
            String pastaLote = Path.Combine(P, "arquivos", "assinado");

            // Sequence 1 and offset -03:00 go into the event; "ok" means the signed event file was
            // written.
            Assert.Equal("ok", SemAvisos(() => nfe.NfeCartaDeCorrecao(chNFe, 1, "Correcao do endereco de entrega: Silva & Filhos", 1, "-03:00")));
            Assert.True(SemAvisos(() => nfe.ValidarArquivoXML(Path.Combine(pastaLote, "110110-" + chNFe + "01-EventoNfe-assinado.xml"), "evento_v1.00.xsd")));
            nfe.GerarLoteEvento(chNFe, 1, 1, "110110");
            // The lot file name joins the event type, the key, the two-digit sequence 01 and lot
            // id 1 padded to twelve digits.
            String cce = nfe.NfeRecepcaoEvento(Path.Combine(pastaLote, "110110-" + chNFe + "01000000000001-EventoNfe-env-lot.xml"), "110110");
            // The third '#' field is the event's protocol, which is checked against the
            // distributed file below.
            Assert.Matches("^135#Evento registrado e vinculado a NF-e#[0-9]{15}$", cce);
            XmlDocument proc = new XmlDocument();
            proc.Load(nfe.DistribuicaoCCeNFe(chNFe, nProt, 1));
            Assert.Equal(cce.Split('#')[2], proc.GetElementsByTagName("nProt")[0].InnerText);
            Assert.Equal("Correcao do endereco de entrega: Silva & Filhos", proc.GetElementsByTagName("xCorrecao")[0].InnerText);
            // The event file cannot be written (a folder holds its name): the letter is not ok.
            Directory.CreateDirectory(Path.Combine(P, "arquivos", "110110-" + chNFe + "02-EventoNfe.xml"));
            Assert.Equal("Erro", SemAvisos(() => nfe.NfeCartaDeCorrecao(chNFe, 2, "Correcao do endereco de entrega", 2, "-03:00")));

            // The cancellation event returns an empty string on success, unlike the correction
            // letter's "ok".
            Assert.Equal("", nfe.NfeCancelamentoEvento(chNFe, 1, 1, "-03:00", nProt, "Cancelamento por erro de digitacao"));
            nfe.GerarLoteEvento(chNFe, 1, 1, "110111");
            Assert.StartsWith("135#", nfe.NfeRecepcaoEvento(Path.Combine(pastaLote, "110111-" + chNFe + "01000000000001-EventoNfe-env-lot.xml"), "110111"));
            proc.Load(nfe.DistribuicaoCancNFe(chNFe, nProt));
            Assert.Equal("procEventoNFe", proc.DocumentElement.LocalName);
            // After the cancellation event, the key query reports the note cancelled.
            Assert.StartsWith("Cancelamento de NF-e homologado ", nfe.NfeConsulta(chNFe));
        }

        [Fact]
        public void CancellationV2AndItsRepeatReadBackAsRejection()
        {
            String nRec, nProt;
            String chNFe = Autoriza(out nRec, out nProt);

            // The older cancellation request answers with the result, then '#' and a 15-digit
            // protocol.
            Assert.Matches("^Cancelamento de NF-e homologado#[0-9]{15}$", nfe.NfeCancelamento(chNFe, nProt, "Cancelamento por erro de digitacao"));
            Assert.StartsWith("Rejeição: NF-e já está cancelada na base de dados da SEFAZ", nfe.NfeCancelamento(chNFe, nProt, "Cancelamento por erro de digitacao"));
            // Characters 25 to 33 of the key hold the nine-digit invoice number; replacing them
            // with 999999999 asks about a note that was never sent.
            Assert.StartsWith("Rejeição: NF-e não consta na base de dados da SEFAZ 20", nfe.NfeConsulta(chNFe.Substring(0, 25) + "999999999" + chNFe.Substring(34)));
        }

        [Fact]
        public void VoidingUsesTwoDigitYearInIdAndSecondRequestIsRejected()
        {
            // A random start, so this range has not been voided before; the range runs from ini to
            // ini + 2.
            int ini = Sorteio.Next(100000, 900000000);
            String resposta = nfe.NfeInutilizacao(DateTime.Now.Year.ToString(), ini.ToString(), (ini + 2).ToString(), "Numeracao pulada por falha do sistema");

            // The answer's fields are numbered #1 to #5.
            Assert.Matches("^#1102#2Inutilização de número homologado#3[0-9T:+-]+#4[0-9]{15}#5", resposta);
            // Two-digit year of the request, then the issuer CNPJ, model 55, series 001, and both
            // numbers zero-padded to nine digits, so 123456 becomes 000123456.
            String id = "ID43" + DateTime.Now.ToString("yy") + "12345678000195" + "55" + "001" + ini.ToString("D9") + (ini + 2).ToString("D9");
            Assert.True(File.Exists(Path.Combine(P, "arquivos", "assinado", id + "-ped-inu-assinado.xml")));
            // The same range requested again is expected to be rejected.
            Assert.StartsWith("#1256#2Rejeição", nfe.NfeInutilizacao(DateTime.Now.Year.ToString(), ini.ToString(), (ini + 2).ToString(), "Numeracao pulada por falha do sistema"));
        }

        [Fact]
        public void StatusAndCertificate()
        {
            Assert.Equal("Serviço em Operação", nfe.NfeStatusServico());
            // The certificate's expiry date comes back as text and must lie in the future.
            Assert.True(DateTime.Parse(nfe.DataValidadeCertificado()) > DateTime.Now);
        }

        [Fact]
        public void EnviaEmailSendsTheFileToTheRecipient()
        {
            // Through setup.sh's SMTP server on SMTP's own port (the settings under HKCU\nfe\eMail name no port).
            String assunto = "NF-e " + Guid.NewGuid().ToString("N"), anexo = Path.Combine(P, "anexo.xml");
            File.WriteAllText(anexo, "<NFe/>");
            // The connection opens and closes at once; if nothing listens on port 25 it throws
            // SocketException and the test stops here.
            using (new System.Net.Sockets.TcpClient("127.0.0.1", 25)) { } // else EnviaEmail's message box would wait
            Assert.True(nfe.EnviaEmail("cliente@exemplo.com.br", assunto, "Segue a NF-e.", anexo));
            String caixa = Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/tmp/enterprise-mail", "new");
            String recebida = null;
            for (int i = 0; i < 50 && recebida == null; i++, System.Threading.Thread.Sleep(100))
                recebida = Directory.GetFiles(caixa).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(assunto));
            Assert.NotNull(recebida);
            Assert.Contains("X-RcptTo: cliente@exemplo.com.br", recebida);
            Assert.Contains("filename=anexo.xml", recebida);

            // With SSL set, nothing goes in clear: this server offers no TLS, so the sending fails.
            RegistryKey email = Registry.CurrentUser.OpenSubKey("nfe\\eMail", true);
            // SSL is set back to "0" in the finally block, so later sends go in clear again.
            email.SetValue("SSL", "1");
            try { Assert.False(SemAvisos(() => nfe.EnviaEmail("cliente@exemplo.com.br", assunto, "Segue a NF-e.", anexo))); }
            finally { email.SetValue("SSL", "0"); email.Close(); }
        }

        // The client is chosen from the URL text: "…4" service name, then "Autorizacao", then any '2'.
        [Theory]
        [InlineData("NFeRetAutorizacao4.asmx", "NFeRetAutorizacao4/nfeRetAutorizacaoLote")]
        [InlineData("NfeRetAutorizacao.asmx", "NfeRetAutorizacao/nfeRetAutorizacaoLote")]
        [InlineData("NfeRetRecepcao2.asmx", "NfeRetRecepcao2/nfeRetRecepcao2")]
        public void BatchResultClientFollowsUrl(String servico, String acao)
        {
            // Written on the listener's thread before the request is forwarded, so it is set by
            // the time NfeRetRecepcao returns.
            String recebida = null;
            HttpListener escuta = new HttpListener();
            // A one-shot proxy: the single BeginGetContext below accepts one request.
            escuta.Prefixes.Add("http://127.0.0.1:18091/");
            escuta.Start();
            // Records the SOAP action and hands the request on to the stand-in.
            escuta.BeginGetContext(r =>
            {
                HttpListenerContext ctx = escuta.EndGetContext(r);
                recebida = ctx.Request.ContentType;
                using (WebClient wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = ctx.Request.ContentType;
                    MemoryStream pedido = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(pedido);
                    byte[] resposta = wc.UploadData("http://127.0.0.1:8085/ws/" + servico, pedido.ToArray());
                    ctx.Response.ContentType = wc.ResponseHeaders[HttpResponseHeader.ContentType];
                    ctx.Response.OutputStream.Write(resposta, 0, resposta.Length);
                }
                ctx.Response.Close();
            }, null);
            try
            {
                // Points nfecsharp's batch result URL at the proxy, under the service name being
                // tested.
                Registro("NfeRetRecepcao", "http://127.0.0.1:18091/ws/" + servico);
                Assert.Equal("Lote não localizado\r\n\r\n", nfe.NfeRetRecepcao("430000000000000"));
                // The SOAP action is sent as a parameter of the Content-Type, so it shows which
                // client built the request.
                Assert.Contains("action=\"http://www.portalfiscal.inf.br/nfe/wsdl/" + acao + "\"", recebida);
            }
            finally
            {
                escuta.Close();
                // Restores the URL that the other tests use.
                Registro("NfeRetRecepcao", "http://127.0.0.1:8085/ws/NFeRetAutorizacao4.asmx");
            }
        }
    }
}
