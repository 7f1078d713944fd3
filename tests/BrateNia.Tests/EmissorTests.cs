/*
 * Drives the emitter form (frmEmissor) the way a user would, through its toolbar buttons, grid,
 * context menu and private handlers reached by reflection, and checks the results in the database
 * (Valor, Sit), in the configured folders (Pasta), and in the mail folder (Emails). NoEmissor runs
 * each test body inside a window and starts a timer whose ticks call Responde. Responde answers
 * any open message box or input box from the queued Respostas and records every message text in
 * Mensagens. So a test enqueues its answers first, then clicks, then asserts on Mensagens and on
 * the stored state. FontesDefinidas makes DefineFontes run before any emitter code renders a PDF
 * or creates a web service proxy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using BrateNia;
using Xunit;

// The emitter's jobs from its toolbar and grid, on NF-e written by stubs/ERP-NFe, against the SEFAZ stand-in
// (127.0.0.1:8085) through 005_nfec, the SMTP server (127.0.0.1:2525, messages in $SMTP_MAILDIR or
// /tmp/enterprise-mail) and the test certificate. The dialogs are answered as a user would (Responde).
public partial class BrateNiaTests
{
    /// <summary>
    /// Delivered messages are read as files from the "new" subfolder of the mail directory, with
    /// the same fallback path the mail server setup uses.
    /// </summary>
    static readonly string Correio = Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/tmp/enterprise-mail", "new");
    /// <summary>
    /// Filled by Responde with each message box text the current test has seen, in order; NoEmissor
    /// clears it so assertions cover one test only.
    /// </summary>
    static readonly List<string> Mensagens = new List<string>();
    /// <summary>
    /// Answers consumed in order by Responde; they must be queued before the click that opens the
    /// dialogs, because the click blocks until they are answered.
    /// </summary>
    static readonly Queue<string> Respostas = new Queue<string>();
    /// <summary>
    /// A static initializer, so DefineFontes runs once; NoEmissor asserts the field, which forces
    /// that to happen before any emitter code runs.
    /// </summary>
    static readonly bool FontesDefinidas = DefineFontes();

    static bool DefineFontes()
    {
        // As Program.Main does before the first PDF.
        var tipo = typeof(frmInicial).Assembly.GetType("BrateNia.ResolvedorFontes");
        // The resolver type is looked up by name and created with nonPublic set to true, so a
        // non-public constructor is accepted.
        PdfSharp.Fonts.GlobalFontSettings.FontResolver = (PdfSharp.Fonts.IFontResolver)Activator.CreateInstance(tipo, true);

        // Mono's System.Web.Services puts its web configuration system in on first use, and that one reads the
        // test host's .exe.config, not this assembly's: let it, then put the first one back.
        FieldInfo sistema = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        object proprio = sistema.GetValue(null);
        // Any SoapHttpClientProtocol subclass from the nfec assembly will do; creating and
        // disposing one is enough to trigger that first use.
        var proxy = typeof(nfec.nfecsharp).Assembly.GetTypes().First(t => t.IsSubclassOf(typeof(System.Web.Services.Protocols.SoapHttpClientProtocol)));
        ((IDisposable)Activator.CreateInstance(proxy)).Dispose();
        // Writing the saved value back makes later ConfigurationManager reads go to the
        // configuration system that was active before.
        sistema.SetValue(null, proprio);
        return true;
    }

    /// <summary>
    /// Every emitter test goes through here, so the shared Mensagens and Respostas start empty and
    /// dialogs get answered throughout the test body.
    /// </summary>
    static void NoEmissor(Action<frmEmissor> acao)
    {
        Assert.True(FontesDefinidas);
        NaJanela(j =>
        {
            Mensagens.Clear();
            Respostas.Clear();
            // A Windows Forms timer ticks on the UI thread, so Responde still runs every 100 ms
            // while a modal dialog opened by a click is pumping messages.
            var relogio = new Timer { Interval = 100 };
            relogio.Tick += (s, e) => Responde();
            relogio.Start();
            // The first emitter of the window is tested; any failure is rethrown with the
            // collected message texts attached, so the dialogs shown are visible in the report.
            try { acao(Emissores(j)[0]); }
            catch (Exception erro) { throw new Exception("Mensagens: " + string.Join(" | ", Mensagens), erro); }
            finally { relogio.Dispose(); }
        });
    }

    /// <summary>A message box gets the next answer when it has that button ("Yes", "No"), else its first button;
    /// the InputBox gets the next answer typed and confirmed.</summary>
    static void Responde()
    {
        // The open forms are copied to a list first because clicking a button closes its form,
        // which changes OpenForms during the loop.
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
        {
            // Message boxes are recognised by type name, and their text is read from the private
            // msgbox_text field.
            if (f.GetType().Name == "MessageBoxForm")
            {
                Mensagens.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                var botoes = f.Controls.OfType<Button>().ToList();
                // Only the head of the queue is tried: with "Yes" queued and a box that has only
                // OK, OK is clicked and "Yes" stays queued for the next box that has it.
                var botao = Respostas.Count > 0 ? botoes.FirstOrDefault(b => b.Text == Respostas.Peek()) : null;
                if (botao != null) Respostas.Dequeue();
                (botao ?? botoes[0]).PerformClick();
            }
            else if (f.GetType().Name == "_InputBox")
            {
                // An input box always dequeues, so every input box a test expects needs an answer
                // queued for it, an empty string included.
                f.Controls.OfType<TextBox>().Single().Text = Respostas.Dequeue();
                f.Controls.OfType<Button>().Single(b => b.Name == "cmdOK").PerformClick();
            }
        }
    }

    /// <summary>
    /// Writes NF-e number nf for company 1 through the ERP generator and returns the string the
    /// tests use as the access key; invalida gives a note that fails validation.
    /// </summary>
    static string Erp(int nf, int itens = 1, bool invalida = false)
    {
        return ErpNfe.Program.Gera(ErpNfe.Program.DefaultConnection, 1, nf, itens, invalida);
    }

    /// <summary>
    /// The situation code of note nf, as text, so tests compare it with strings such as "3".
    /// </summary>
    static string Sit(int nf) { return Valor("SELECT CodigoSituacao FROM ProcessamentoNFe WHERE NotaFiscal=@p0", nf); }

    /// <summary>
    /// The column name is concatenated into the SQL, so only fixed column names are passed; file
    /// names are appended directly, so the stored folder must end with a separator.
    /// </summary>
    static string Pasta(string coluna) { return Valor("SELECT " + coluna + " FROM Parametro").Replace('\\', '/'); }

    static void Chama(frmEmissor e, string metodo)
    {
        // Handlers whose names end in _Tick get a null sender and EventArgs.Empty; any other
        // method is invoked with no arguments.
        typeof(frmEmissor).GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(e, metodo.EndsWith("_Tick") ? new object[] { null, EventArgs.Empty } : null);
    }

    /// <summary>ERP row and file, then Validar and Transmitir as a user clicks them; waits for the status worker.</summary>
    static string Autoriza(frmEmissor e, int nf, int itens = 1)
    {
        string chave = Erp(nf, itens);
        Clicar(e, "toolStripButtonAssinarValidar");
        Clicar(e, "toolStripButtonTransmitir");
        // Both conditions are needed: the worker may already be idle before it starts, and the
        // situation may still read "2" after it ends.
        Esperar(() => !Campo<BackgroundWorker>(e, "backgroundWorkerConsultaSituacao").IsBusy && Sit(nf) != "2");
        return chave;
    }

    static DataGridViewRow Linha(frmEmissor e, int nf)
    {
        // Column 1 holds the note number; Single fails if the note is missing from the grid or
        // appears twice.
        return Grid(e).Rows.Cast<DataGridViewRow>().Single(r => r.Cells[1].Value.ToString() == nf.ToString());
    }

    static void Marca(frmEmissor e, params int[] nfs)
    {
        // Atualizar reloads the grid, so rows written since the last load exist and earlier
        // checkmarks are cleared; with no numbers, Marca leaves every row unmarked.
        Clicar(e, "toolStripButtonAtualizar");
        foreach (int nf in nfs) Linha(e, nf).Cells[0].Value = true;
    }

    static string[] Emails(string chave)
    {
        // Messages are never removed, so a count covers every message containing the key that has
        // been sent so far.
        return Directory.GetFiles(Correio).Select(File.ReadAllText).Where(m => m.Contains(chave)).ToArray();
    }

    [Fact]
    public void Erp_AtualizacaoMostraNota_ValidarAssinaOuMostraErros()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            string chave = Erp(1);
            Erp(2, invalida: true);
            // The refresh handler is called directly, so the test does not wait for the timer.
            Chama(e, "timerAtualizaGrid_Tick");
            // The newest note comes first: NF-e 2 above NF-e 1.
            Assert.Equal(new[] { "2", "1" }, Grid(e).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value.ToString()));
            Assert.Equal("Gerada", Grid(e).Rows[0].Cells[6].Value);

            Clicar(e, "toolStripButtonAssinarValidar");
            Assert.Equal("1", Sit(1));
            // The signed copy is named "NFe" + key + "-assinado.xml" in the signed-files folder.
            Assert.Contains("<Signature", File.ReadAllText(Pasta("DiretorioNFeAssinado") + "NFe" + chave + "-assinado.xml"));

            // The second click reaches the invalid NF-e 2, whose errors go to the grid of the
            // Erros form.
            Clicar(e, "toolStripButtonAssinarValidar");
            Assert.Equal("5", Sit(2));
            // Program.Erros is a static property read by reflection; its private Grid field holds
            // one row per error.
            var erros = Campo<DataGridView>(typeof(frmInicial).Assembly.GetType("BrateNia.Program").GetProperty("Erros").GetValue(null), "Grid");
            Assert.Contains("indPag", erros.Rows[0].Cells[0].Value.ToString());
        });
    }

    [Fact]
    public void TransmitirEConsultar_Autoriza_GuardaProcNFeDanfeEEnviaEmailAutomatico()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            var trabalhador = Campo<BackgroundWorker>(e, "backgroundWorkerConsultaSituacao");
            string chave = Erp(1);
            Clicar(e, "toolStripButtonAssinarValidar");

            // Issued before today: the user is asked, and "No" keeps it validated.
            Executa("UPDATE ProcessamentoNFe SET Emissao=@p0", DateTime.Today.AddDays(-1));
            // "No" answers the question about the issue date, so transmission is refused.
            Respostas.Enqueue("No");
            Clicar(e, "toolStripButtonTransmitir");
            Assert.StartsWith("A data de emissão da NFe é diferente", Mensagens.Single());
            Assert.Equal("1", Sit(1));
            Executa("UPDATE ProcessamentoNFe SET Emissao=@p0", DateTime.Today);
            // The worker must be idle before the next Transmitir starts it again.
            Esperar(() => !trabalhador.IsBusy);

            // Transmitir sends the lot and starts the status query.
            Clicar(e, "toolStripButtonTransmitir");
            // The receipt number is stored by the time Transmitir returns, before the status
            // worker finishes.
            Assert.Matches("^[0-9]{15}$", Valor("SELECT NumeroReciboNFe FROM ProcessamentoNFe"));
            Esperar(() => !trabalhador.IsBusy && Sit(1) != "2");
            Assert.Equal("3", Sit(1));
            Assert.Matches("^[0-9]{15}$", Valor("SELECT NumeroProtocoloNFe FROM ProcessamentoNFe"));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Valor("SELECT DataAutorizacaoNFe FROM ProcessamentoNFe")).Date);
            Assert.Contains("<protNFe", Valor("SELECT DocumentoXml FROM XmlAutorizacao WHERE Evento=@p0", 0));
            Assert.True(File.Exists(Pasta("DiretorioNFeDanfe") + "Danfe_1.pdf"));
            // Nothing is mailed here, because the company does not yet send mail automatically.
            Assert.Empty(Emails(chave));

            // Consultar situação on a lot still in processing, for a company that mails automatically.
            Executa("UPDATE Empresa SET EnviaEmailAutomatico=@p0, ConfirmacaoLeitura=@p0", "S");
            // The company settings are reloaded into the form so the new flags take effect.
            Chama(e, "CarregaInformacoesEmpresa");
            // Setting the situation back to 2 and deleting the stored authorization XML makes the
            // status query fetch and store the XML again.
            Executa("UPDATE ProcessamentoNFe SET CodigoSituacao=@p0", 2);
            Executa("DELETE FROM XmlAutorizacao");
            Clicar(e, "toolStripButtonConsultarSituacao");
            Esperar(() => !trabalhador.IsBusy && Sit(1) != "2");
            Assert.Equal("3", Sit(1));
            Assert.Contains("<protNFe", Valor("SELECT DocumentoXml FROM XmlAutorizacao WHERE Evento=@p0", 0));
            string email = Emails(chave).Single();
            Assert.Contains("To: \"cliente@teste.com.br\"", email);
            Assert.Contains("Disposition-Notification-To: nfe@empresa.teste", email);
            Assert.NotEqual("", Valor("SELECT DataEnvioEmail FROM ProcessamentoNFe"));
            // The only message in the whole test is the date question; neither the status query
            // nor the mailing shows one.
            Assert.Single(Mensagens);
        });
    }

    [Fact]
    public void Inutilizar_PelaTela_NumeroInutilizadoEhRejeitadoNaConsulta()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            // Picks a new number range on each run.
            int numero = new Random().Next(1000, 999999999);
            Clicar(e, "toolStripButtonInutilizacaoNFe");
            var tela = Application.OpenForms.OfType<frmInutilizacao>().Single();
            Campo<TextBox>(tela, "txtNumeroInicial").Text = numero.ToString();
            Campo<TextBox>(tela, "txtNumeroFinal").Text = (numero + 1).ToString();
            Campo<TextBox>(tela, "txtJustificativa").Text = "Numeracao pulada por falha no sistema";
            Campo<Button>(tela, "btnInutilizar").PerformClick();
            // The return text shown by the screen must contain "102".
            Assert.Contains("102", Campo<TextBox>(tela, "txtRetorno").Text);
            tela.Close();

            // Number + 1 lies inside the range just made unusable, so authorizing it is expected
            // to end in situation 4.
            Autoriza(e, numero + 1);
            Assert.Equal("4", Sit(numero + 1));
            Assert.Contains("inutilizada", Valor("SELECT Descricao FROM ErroNFe"));
            Grid(e).Refresh();
            // Refresh repaints the grid, and the row colours are set during that painting.
            Assert.Equal(System.Drawing.Color.Red, Linha(e, numero + 1).DefaultCellStyle.ForeColor);
        });
    }

    [Fact]
    public void Consultar_DestinatarioIrregular_Denegada()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            // The sixth argument of Gera gives a note that this test expects to end in situation 7
            // with a "Denegado" error.
            ErpNfe.Program.Gera(ErpNfe.Program.DefaultConnection, 1, 1, 1, false, true);
            Clicar(e, "toolStripButtonAssinarValidar");
            Clicar(e, "toolStripButtonTransmitir");
            Esperar(() => !Campo<BackgroundWorker>(e, "backgroundWorkerConsultaSituacao").IsBusy && Sit(1) != "2");
            Assert.Equal("7", Sit(1));
            Assert.Contains("Denegado", Valor("SELECT Descricao FROM ErroNFe"));
        });
    }

    [Fact]
    public void Impressao_DanfeDeMuitosItensEmVariasPaginas_XmlRestauradoDaAutorizacao()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            // With 45 items the DANFE is expected to take two pages.
            string chave = Autoriza(e, 1, 45);
            Assert.Equal("3", Sit(1));
            string xml = Pasta("DiretorioNFeProcessado") + chave + "-procNFe.xml", pdf = Pasta("DiretorioNFeDanfe") + "Danfe_1.pdf";
            // Deleting both files makes printing restore the XML from the stored authorization and
            // render the PDF again.
            File.Delete(xml);
            File.Delete(pdf);
            Campo<ToolStripComboBox>(e, "toolStripComboBoxDanfe").SelectedItem = "PDF";
            Marca(e, 1);
            Clicar(e, "toolStripButtonImpressao");
            Assert.Empty(Mensagens);
            Assert.Contains("<protNFe", File.ReadAllText(xml));
            using (var documento = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(2, documento.PageCount);
            // Reading as ISO-8859-1 maps each byte to one character, so the raw PDF can be
            // searched for the image object marker.
            Assert.Contains("/Subtype/Image", File.ReadAllText(pdf, System.Text.Encoding.GetEncoding("ISO-8859-1")));
        });
    }

    [Fact]
    public void Pdf_CnpjJaFormatado_LinhaQuebradaAbaixoDoMaisAltoDaLinha()
    {
        // A CNPJ that already has its punctuation comes back unchanged.
        Assert.Equal("12.345.678/0001-95", Comum.FormataCnpj("12.345.678/0001-95"));

        // In a 100-wide frame: 40x30, 40x10, then a 40x10 that wraps below the taller first one.
        var tipo = typeof(Comum).Assembly.GetType("BrateNia.PdfHelper.Frame");
        // A 100 by 100 frame at the origin, created by reflection.
        object quadro = Activator.CreateInstance(tipo, 0.0, 0.0, 100.0, 100.0);
        var adiciona = tipo.GetMethod("AddFrame", new[] { typeof(double), typeof(double) });
        foreach (var altura in new[] { 30.0, 10.0 }) adiciona.Invoke(quadro, new object[] { 40.0, altura });
        // 40 + 40 = 80 fits, but a third 40 would reach 120 > 100, so it wraps; the new row starts
        // at Y = 30, the tallest height in the first row, not 10.
        var quebrado = adiciona.Invoke(quadro, new object[] { 40.0, 10.0 });
        Assert.Equal(30.0, ((PdfSharp.Drawing.XPoint)tipo.GetProperty("Position").GetValue(quebrado)).Y);
    }

    [Fact]
    public void Excluir_SoOndeASituacaoPermite()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            Autoriza(e, 1);
            Erp(2);
            Marca(e, 1);
            Clicar(e, "toolStripButtonExcluir");
            // NF-e 1 is authorized, so deletion is refused with a single message.
            Assert.Equal("Não é permitida a exclusão de NF-e com situação: Autorizada", Mensagens.Single());
            Marca(e, 2);
            Respostas.Enqueue("Yes");
            Clicar(e, "toolStripButtonExcluir");
            // Skip(1) drops the refusal message; NF-e 2 only gets the confirmation prompt.
            Assert.Equal("Deseja excluir a NF-e 2?", string.Join("|", Mensagens.Skip(1)));
            Assert.Equal("3", Sit(1));
            // Each related table keeps exactly one row, the one for NF-e 1, after NF-e 2 is
            // deleted.
            foreach (var tabela in new[] { "ProcessamentoNFe", "Emitente", "Destinatario", "Transporte", "Produto", "Total", "Cobranca", "Observacao", "Identificacao" })
                Assert.Equal("1", Valor("SELECT COUNT(*) FROM " + tabela));
            Assert.Single(Grid(e).Rows.Cast<DataGridViewRow>());
        });
    }

    [Fact]
    public void Cancelar_DentroDoPrazoComJustificativa_ForaDoPrazoRecusado()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            string chave = Autoriza(e, 1);
            // Seven days and one hour ago is past the cancellation limit.
            Executa("UPDATE ProcessamentoNFe SET DataAutorizacaoNFe=@p0", DateTime.Now.AddDays(-7).AddHours(-1));
            Marca(e, 1);
            Clicar(e, "toolStripButtonCancelarNFe");
            Assert.StartsWith("Data de autorização da NF-e é superior a 7 dias", Mensagens.Single());

            // NF-e 2 (listed first) gets a short justification, NF-e 1 an empty one: one error, and none repeated or
            // success told for NF-e 1.
            Executa("INSERT INTO ProcessamentoNFe (Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroProtocoloNFe, DataHoraGeracao) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    1, 2, DateTime.Today, 3, "chave2", "135000000000002", DateTime.Now.AddHours(1));
            Executa("INSERT INTO Emitente (Empresa, NotaFiscal, Emissao, NomeFantasia) VALUES (@p0, @p1, @p2, @p3)", 1, 2, DateTime.Today, "Empresa Teste");
            Executa("INSERT INTO Destinatario (Empresa, NotaFiscal, Emissao, RazaoSocial) VALUES (@p0, @p1, @p2, @p3)", 1, 2, DateTime.Today, "Cliente");
            // Six days ago, which is inside the limit, for both notes.
            Executa("UPDATE ProcessamentoNFe SET DataAutorizacaoNFe=@p0", DateTime.Now.AddDays(-6));
            Marca(e, 1, 2);
            // Trace: "Yes" to NF-e 2, "curta demais" as its text; both OK-only error boxes leave
            // "Yes" queued for "cancel NF-e 1?"; "" gives no message; the last two answers wait
            // for the third click.
            foreach (var r in new[] { "Yes", "curta demais", "Yes", "", "Yes", "Mercadoria devolvida & nota emitida em duplicidade" }) Respostas.Enqueue(r);
            Clicar(e, "toolStripButtonCancelarNFe");
            Assert.Equal(new[] { "Deseja cancelar a NF-e 2?", "A justificativa deve conter mais de 15 caracteres.", "Erro no evento de cancelamento:\r\nErro na justificativa.",
                                 "Deseja cancelar a NF-e 1?" }, Mensagens.Skip(1));
            // With NF-e 2 removed, the next click cancels only NF-e 1 and uses the two remaining
            // answers.
            Executa("DELETE FROM ProcessamentoNFe WHERE NotaFiscal=@p0", 2);
            Marca(e, 1);
            Clicar(e, "toolStripButtonCancelarNFe");
            Assert.Equal("NF-e 1 cancelada com sucesso.", Mensagens.Last());
            Assert.Equal("6", Sit(1));
            // The ampersand is stored as a space, so "devolvida & nota" becomes "devolvida"
            // followed by three spaces and "nota".
            Assert.Equal("Mercadoria devolvida   nota emitida em duplicidade", Valor("SELECT JustificativaCancelamento FROM ProcessamentoNFe"));
            Assert.Matches("^[0-9]{15}$", Valor("SELECT NumeroProtocoloCancelamento FROM ProcessamentoNFe"));
            Assert.Equal("110111", Valor("SELECT CodigoEvento FROM RegistroEvento"));
            Assert.Contains(chave, Valor("SELECT DocumentoXml FROM XmlAutorizacao WHERE Evento=@p0", 110111));
        });
    }

    [Fact]
    public void CartaCorrecao_PelaBarraEPeloErp_SequenciaELote_ImpressaoDaCCe()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            string chave = Autoriza(e, 1);
            // An event of lot 41 on another note, so the lots sent next are numbered 42 and 43.
            Executa("INSERT INTO RegistroEvento (CodigoEvento, Data, Empresa, NotaFiscal, Emissao, Texto, NumeroLote) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    110111, DateTime.Now, 1, 99, DateTime.Today, "outro lote", 41);
            // An empty text sends nothing and tells no success.
            Marca(e, 1);
            // The empty text is consumed by the input box.
            foreach (var r in new[] { "Yes", "" }) Respostas.Enqueue(r);
            Clicar(e, "toolStripButtonCCe");
            Assert.Equal("Deseja gerar carta de correção para NF-e 1?", Mensagens.Single());
            Marca(e, 1);
            foreach (var r in new[] { "Yes", "Peso bruto & líquido corretos: 10 kg" }) Respostas.Enqueue(r);
            Clicar(e, "toolStripButtonCCe");
            Assert.Equal("Evento de Carta de Correção da NF-e 1 registrado e vinculado.", Mensagens.Last());

            // The ERP's request (TalteRio's table): the suggested text comes in the InputBox.
            Executa("INSERT INTO MensagemFazerCCe (Empresa, NotaFiscal, Emissao, Correcao, DataMensagem) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    1, 1, DateTime.Today, "Volumes: 3 caixas de papelao", DateTime.Now);
            Respostas.Enqueue("Volumes: 3 caixas de papelao");
            // Recebe processes the ERP request; the queued answer confirms the suggested text in
            // the input box.
            Assert.True(Campo<TalteRio.Mensageiro>(e, "Mensageiro").Recebe());
            Assert.NotEqual("", Valor("SELECT DataProcessamento FROM MensagemFazerCCe"));

            // Sequences 1 and 2 carry lots 42 and 43, one after the 41 inserted above; the stored
            // text has '&' as a space and 'í' as 'i'.
            Assert.Equal("1:42:Peso bruto   liquido corretos: 10 kg|2:43:Volumes: 3 caixas de papelao", Valor(
                "SELECT GROUP_CONCAT(CONCAT(SequencialCCe, ':', NumeroLote, ':', Texto) ORDER BY SequencialCCe SEPARATOR '|') FROM RegistroEvento WHERE CodigoEvento=@p0", 110110));
            Assert.Equal("2", Valor("SELECT COUNT(*) FROM XmlAutorizacao WHERE Evento=@p0", 110110));
            Grid(e).Refresh();
            // A note with a correction letter is shown green.
            Assert.Equal(System.Drawing.Color.Green, Linha(e, 1).DefaultCellStyle.ForeColor);

            // Printing restores the CC-e XML from XmlAutorizacao (the latest sequence) and saves its PDF.
            string xmlCCe = Pasta("DiretorioNFeProcessado") + "110110-" + chave + "-procEventoNfe.xml", pdf = Pasta("DiretorioNFeDanfe") + "CCe_1.pdf";
            File.Delete(xmlCCe);
            File.Delete(pdf);
            Campo<ToolStripComboBox>(e, "toolStripComboBoxDanfe").SelectedItem = "PDF";
            Marca(e, 1);
            Clicar(e, "toolStripButtonImpressao");
            Assert.Contains("Volumes: 3 caixas", File.ReadAllText(xmlCCe));
            Assert.Contains("/Subtype/Image", File.ReadAllText(pdf, System.Text.Encoding.GetEncoding("ISO-8859-1")));
        });
    }

    [Fact]
    public void EnviarEmail_Marcadas_OuNenhumaMarcadaAsDoUltimoMes_ComCopiasEConfirmacao()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            // Copies go to the carrier and the accountant, and a read receipt is requested.
            Executa("UPDATE Empresa SET EnviarEmailTransportadora=@p0, EnviarEmailContador=@p0, EmailContador=@p1, ConfirmacaoLeitura=@p0", "S", "contador@teste.com.br");
            string chave1 = Autoriza(e, 1), chave2 = Autoriza(e, 2);
            Erp(3);
            // NF-e 3 is authorized one month and one day ago, just outside the last month, so the
            // run with no notes marked does not mail it.
            Executa("UPDATE ProcessamentoNFe SET CodigoSituacao=@p0, DataAutorizacaoNFe=@p1 WHERE NotaFiscal=@p2", 3, DateTime.Now.AddMonths(-1).AddDays(-1), 3);
            var enviando = Campo<ToolStripItem>(e, "toolStripStatusSendMail");
            var trabalhador = Campo<BackgroundWorker>(e, "backgroundWorkerEnviaEmail");

            Marca(e, 1);
            Clicar(e, "toolStripButtonEnviaEmail");
            Esperar(() => !trabalhador.IsBusy && !enviando.Visible);
            // The sending indicator is hidden again once the worker ends.
            Assert.False(enviando.Visible);
            string email = Emails(chave1).Single();
            Assert.Contains("Cc: transporte@teste.com.br, contador@teste.com.br", email);
            Assert.Contains("Disposition-Notification-To: nfe@empresa.teste", email);
            Assert.Contains("filename=Danfe_1.pdf", email);
            Assert.Empty(Emails(chave2));

            // No notes are marked, so the notes of the last month are mailed: NF-e 2 gets its
            // message and NF-e 1 is not mailed again.
            Marca(e);
            Clicar(e, "toolStripButtonEnviaEmail");
            Esperar(() => !trabalhador.IsBusy && !enviando.Visible);
            Assert.Single(Emails(chave2));
            Assert.Single(Emails(chave1));
            Assert.Equal("", Valor("SELECT DataEnvioEmail FROM ProcessamentoNFe WHERE NotaFiscal=@p0", 3));
            Assert.Empty(Mensagens);
        });
    }

    [Fact]
    public void Grade_CoresDuploCliqueCopiarEReenviarEmail()
    {
        BancoNovo();
        var hoje = DateTime.Today;
        var agora = DateTime.Now;
        // Notes 3 to 7 use their own number as situation, except NF-e 5, which gets 3; generation
        // times are staggered by minutes.
        for (int nf = 3; nf <= 7; nf++)
        {
            Executa("INSERT INTO ProcessamentoNFe (Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, DataEnvioEmail, DataEnvioEmailCancelamento, JustificativaCancelamento, DataHoraGeracao)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p5, @p6, @p7)", 1, nf, hoje, nf == 5 ? 3 : nf, "chave" + nf, agora, "Justificativa da nota " + nf, agora.AddMinutes(nf));
            Executa("INSERT INTO Emitente (Empresa, NotaFiscal, Emissao, NomeFantasia) VALUES (@p0, @p1, @p2, @p3)", 1, nf, hoje, "Empresa Teste");
            Executa("INSERT INTO Destinatario (Empresa, NotaFiscal, Emissao, RazaoSocial) VALUES (@p0, @p1, @p2, @p3)", 1, nf, hoje, "Cliente");
        }
        // The CC-e event should turn NF-e 5 green, and the error row should turn NF-e 7 dark cyan.
        Executa("INSERT INTO RegistroEvento (CodigoEvento, Data, Empresa, NotaFiscal, Emissao, Texto) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 110110, agora, 1, 5, hoje, "x");
        Executa("INSERT INTO ErroNFe (Empresa, NotaFiscal, Emissao, Codigo, Descricao, Data) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 1, 7, hoje, 0, "Uso Denegado", agora);
        NoEmissor(e =>
        {
            var grid = Grid(e);
            grid.Refresh();
            Assert.Equal(System.Drawing.Color.Red, Linha(e, 4).DefaultCellStyle.ForeColor);
            Assert.Equal(System.Drawing.Color.Green, Linha(e, 5).DefaultCellStyle.ForeColor);
            Assert.Equal(System.Drawing.Color.Silver, Linha(e, 6).DefaultCellStyle.ForeColor);
            Assert.Equal(System.Drawing.Color.DarkCyan, Linha(e, 7).DefaultCellStyle.ForeColor);

            var duplo = typeof(frmEmissor).GetMethod("Grid_CellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
            // A double click on column 1 of NF-e 7's row.
            duplo.Invoke(e, new object[] { grid, new DataGridViewCellEventArgs(1, Linha(e, 7).Index) });
            var erros = Campo<DataGridView>(typeof(frmInicial).Assembly.GetType("BrateNia.Program").GetProperty("Erros").GetValue(null), "Grid");
            Assert.Contains("Erro: Uso Denegado", erros.Rows[0].Cells[0].Value.ToString());
            // The row must be at least four lines of the grid font tall.
            Assert.True(erros.Rows[0].Height >= 4 * erros.Font.Height, "the whole text: number, date, error, time");
            duplo.Invoke(e, new object[] { grid, new DataGridViewCellEventArgs(1, Linha(e, 6).Index) });
            // The message box for NF-e 6 may arrive after the handler returns, so the test waits
            // up to 2000 for it.
            Esperar(() => Mensagens.Count > 0, 2000);
            Assert.Contains("Justificativa: Justificativa da nota 6", Mensagens.Single());

            grid.ClearSelection();
            // Column 7 holds the access key; the copy item copies the selected cell.
            Linha(e, 6).Cells[7].Selected = true;
            Clicar(e, "copiarToolStripMenuItem");
            Assert.Equal("chave6", Clipboard.GetText());
            // Resending clears DataEnvioEmailCancelamento for the selected NF-e 6 only; NF-e 5
            // keeps its date.
            Clicar(e, "reenviarEmailToolStripMenuItem");
            Assert.Equal("", Valor("SELECT DataEnvioEmailCancelamento FROM ProcessamentoNFe WHERE NotaFiscal=@p0", 6));
            Assert.NotEqual("", Valor("SELECT DataEnvioEmailCancelamento FROM ProcessamentoNFe WHERE NotaFiscal=@p0", 5));
        });
    }

    [Fact]
    public void Certificado_ValidadeRealMostradaAoSelecionarEmpresa_SemAvisoComMaisDe62Dias()
    {
        BancoNovo();
        // The serial number written by the certificate stub is used to find the certificate in the
        // user's "My" store.
        string serie = File.ReadAllText(Path.Combine(Raiz, "stubs", "certificate", "out", "serial.txt")).Trim();
        var loja = new X509Store("My", StoreLocation.CurrentUser);
        loja.Open(OpenFlags.ReadOnly);
        var certificado = loja.Certificates.Find(X509FindType.FindBySerialNumber, serie, false)[0];
        // This precondition keeps the certificate more than 62 days from expiry, so no warning box
        // is expected.
        Assert.True((certificado.NotAfter - DateTime.Now).TotalDays > 62);
        NoEmissor(e =>
        {
            // The expected text uses NotAfter.ToString() in the current culture, as the form shows
            // it.
            Assert.Equal("Validade do certificado: " + certificado.NotAfter.ToString(), Campo<ToolStripItem>(e, "toolStripCertificado").Text);
            Assert.Empty(Mensagens);
        });
    }
}
