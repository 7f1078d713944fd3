/*
 * Drives the program's own forms end to end under xUnit, on a database rebuilt by script before
 * each test. Every window action is queued on Fila and run by one background STA thread, so forms
 * are created, pumped and disposed on one thread while the test thread only waits. A test calls
 * BancoNovo, then NaJanela (which opens frmInicial, waits for the first emissor tab to load, runs
 * the check and disposes the window), and then reads the database through Valor and Executa on
 * fresh MySqlConnector connections. Private controls are reached by field name through Campo.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrateNia;
using MySqlConnector;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

// The program's jobs through its own forms, as Program.Main starts them (frmInicial), on the MariaDB database
// that 001_BrateNia/setup-db.sh makes fresh. Needs Xvfb (xvfb-run -a), MariaDB (stubs/OleDb/setup-mariadb.sh),
// 005_nfec/setup-registry.sh and the test certificate (stubs/certificate/make-cert.sh).
public partial class BrateNiaTests
{
    /// <summary>
    /// Walks up from the test binary's folder until a parent holding 001_BrateNia is found; scripts
    /// and paths are resolved from there.
    /// </summary>
    static readonly string Raiz = AcharRaiz();
    /// <summary>
    /// Holds the actions NaJanela queues; the UI thread takes them one at a time in the order they
    /// were added.
    /// </summary>
    static readonly BlockingCollection<Action> Fila = new BlockingCollection<Action>();

    /// <summary>
    /// Started once per process; STA because WinForms forms and controls need it, and background so
    /// the endless consuming loop does not keep the process alive.
    /// </summary>
    static BrateNiaTests()
    {
        var ui = new Thread(() => { foreach (var a in Fila.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
    }

    static string AcharRaiz()
    {
        var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!Directory.Exists(Path.Combine(d.FullName, "001_BrateNia"))) d = d.Parent;
        return d.FullName;
    }

    static void BancoNovo()
    {
        // Output is redirected and read to the end before WaitForExit, so a full output pipe
        // cannot stall the script while the test waits on it.
        var p = Process.Start(new ProcessStartInfo("bash", Path.Combine(Raiz, "001_BrateNia", "setup-db.sh")) { UseShellExecute = false, RedirectStandardOutput = true });
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    /// <summary>Starts the main window as Program.Main does, runs the check on the UI thread, closes it however the
    /// check ends.</summary>
    static void NaJanela(Action<frmInicial> acao)
    {
        // Carries an exception thrown on the UI thread back to the test thread, which rethrows it
        // after fim is set.
        Exception erro = null;
        var fim = new ManualResetEventSlim();
        Fila.Add(() =>
        {
            frmInicial janela = null;
            try
            {
                janela = new frmInicial();
                // Program is found by name and FrmMain set by reflection, so the forms that read
                // it see this window as they would after Program.Main.
                typeof(frmInicial).Assembly.GetType("BrateNia.Program").GetProperty("FrmMain").SetValue(null, janela);
                janela.Show();
                // Ready once an emissor tab exists and its grid has columns; gives up silently
                // after the default 20 s.
                Esperar(() => Emissores(janela).Length > 0 && Grid(Emissores(janela)[0]).Columns.Count > 0);
                // A condition that is never true makes this a plain one-second pause that still
                // pumps messages, letting pending loads settle before the check runs.
                Esperar(() => false, 1000);
                acao(janela);
            }
            catch (Exception e) { erro = e; }
            finally
            {
                // Disposed in finally even when the check fails, so the next test starts with no
                // main window left over.
                if (janela != null && !janela.IsDisposed) janela.Dispose();
                fim.Set();
            }
        });
        // A modal message box would block the queued action, so after 120 s the test fails instead
        // of hanging.
        Assert.True(fim.Wait(120000), "the window did not finish (a message box open?)");
        // Wrapped with ToString so the UI thread's stack trace survives into the test failure.
        if (erro != null) throw new Exception(erro.ToString());
    }

    /// <summary>
    /// Polls the condition, calling DoEvents every 20 ms so timers and queued messages on the UI
    /// thread keep running; on timeout it just returns, and the caller's asserts decide.
    /// </summary>
    static void Esperar(Func<bool> condicao, int ms = 20000)
    {
        var relogio = Stopwatch.StartNew();
        while (!condicao() && relogio.ElapsedMilliseconds < ms)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    static T Campo<T>(object o, string nome)
    {
        // GetField returns null for an unknown name, so a misspelled field fails here with a
        // NullReferenceException.
        return (T)o.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    static frmEmissor[] Emissores(frmInicial j)
    {
        return j.dockPanel.Contents.OfType<frmEmissor>().ToArray();
    }

    static DataGridView Grid(frmEmissor e) { return Campo<DataGridView>(e, "Grid"); }

    /// <summary>Runs <paramref name="sql"/> on the program's database (MariaDB, where the ERP stand-in writes), its
    /// values bound as @p0, @p1…</summary>
    static MySqlCommand Comando(MySqlConnection c, string sql, object[] valores)
    {
        var comando = new MySqlCommand(sql, c);
        // Values bind by position as @p0, @p1…; a placeholder may repeat, as the seeding in
        // PassosDaAtualizacao reuses @p1 and @p2.
        for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("@p" + i, valores[i]);
        return comando;
    }

    static string Valor(string sql, params object[] valores)
    {
        using (var c = new MySqlConnection(ErpNfe.Program.DefaultConnection))
        {
            c.Open();
            // A query with no row gives null, while a SQL NULL comes back as DBNull, whose
            // ToString is "", which is why tests compare NULL columns with "".
            return Comando(c, sql, valores).ExecuteScalar()?.ToString();
        }
    }

    static void Executa(string sql, params object[] valores)
    {
        using (var c = new MySqlConnection(ErpNfe.Program.DefaultConnection))
        {
            c.Open();
            Comando(c, sql, valores).ExecuteNonQuery();
        }
    }

    static void Clicar(Form f, string item)
    {
        Campo<ToolStripItem>(f, item).PerformClick();
        // Pumps 300 ms after the click so a form the item opens can load before the next step.
        Esperar(() => false, 300);
    }

    [Fact]
    public void Inicio_AtualizaBancoNovoEmQuatorzePassos_ESegundoInicioNadaFaz()
    {
        // A fresh database must get one emissor tab, named after the company and docked as a
        // document, with the structure at version 14.
        BancoNovo();
        NaJanela(j =>
        {
            Assert.Single(Emissores(j));
            Assert.Equal("Empresa Teste", Emissores(j)[0].TabText);
            Assert.Equal(DockState.Document, Emissores(j)[0].DockState);
        });
        Assert.Equal("14", Valor("SELECT Versao FROM Parametro"));
        // A second start: every step is skipped (a repeated step would fail on its ALTER and show a message box).
        NaJanela(j => Assert.Single(Emissores(j)));
        Assert.Equal("14", Valor("SELECT Versao FROM Parametro"));
    }

    [Fact]
    public void PassosDaAtualizacao_MudamEstruturaEDados()
    {
        BancoNovo();
        string pasta = Path.Combine(Path.GetTempPath(), "bratenia-" + Guid.NewGuid().ToString("N"));
        var emissao = new DateTime(2024, 3, 5);
        Executa("INSERT INTO Empresa (Empresa, Fantasia) VALUES (@p0, @p1)", 87, "Filial");
        // Company 87 gets a Danfe folder and 88 none (@p1 is reused for both rows); 88 has no
        // Empresa row.
        Executa("INSERT INTO Parametro (Empresa, ChaveDeRegistro, DiretorioNFeDanfe) VALUES (@p0, @p1, @p2), (@p3, @p1, NULL)", 87, "nfe", pasta + "/Danfe/", 88);
        // Two invoices for company 87: @p1 and @p6 give notes 1 and 2, sharing issue date,
        // situation and times.
        Executa("INSERT INTO ProcessamentoNFe (Empresa, NotaFiscal, Emissao, CodigoSituacao, DataEnvioEmail, DataHoraGeracao) VALUES " +
                "(@p0, @p1, @p2, @p3, @p4, @p5), (@p0, @p6, @p2, @p3, @p4, @p5)", 87, 1, emissao, 3, emissao.AddHours(10), emissao.AddHours(9), 2);
        // Only note 1 gets a 110110 event, a day after issue.
        Executa("INSERT INTO RegistroEvento (CodigoEvento, Data, Empresa, NotaFiscal, Emissao, Texto) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", 110110, emissao.AddDays(1), 87, 1, emissao, "x");

        NaJanela(j => { });

        // Note 1, which has the event, gets 1970-01-01 as its CC-e mail date; note 2 stays NULL,
        // read as "".
        Assert.Equal("1970-01-01", Convert.ToDateTime(Valor("SELECT DataEnvioEmailCCe FROM ProcessamentoNFe WHERE NotaFiscal=@p0", 1)).ToString("yyyy-MM-dd"));
        Assert.Equal("", Valor("SELECT DataEnvioEmailCCe FROM ProcessamentoNFe WHERE NotaFiscal=@p0", 2));
        // The Modelos folder is derived from the Danfe one, e.g. pasta + "/Danfe/" becomes pasta +
        // "/Modelos/", and the folder is created on disk.
        Assert.Equal(pasta + "/Modelos/", Valor("SELECT DiretorioNFeModelos FROM Parametro WHERE Empresa=@p0", 87));
        Assert.True(Directory.Exists(pasta + "/Modelos/"));
        Assert.Equal("7", Valor("SELECT DiasValidadeCancelamento FROM Parametro WHERE Empresa=@p0", 87));
        Assert.Equal("S", Valor("SELECT EnviaEmailAutomatico FROM Empresa WHERE Empresa=@p0", 87));
        Assert.Equal("", Valor("SELECT EnviaEmailAutomatico FROM Empresa WHERE Empresa=@p0", 1));
        // MIN makes every Parametro row, the seeded ones included, reach 14.
        Assert.Equal("14", Valor("SELECT MIN(Versao) FROM Parametro"));
        using (var c = Conexao.getInstancia().AbreConexao())
        {
            c.Open();
            Assert.False(Conexao.ExisteColuna("Parametro", "StringConexaoSIGDelta", c));
            Assert.True(Conexao.ExisteColuna("Empresa", "EmailUsuario", c));
            Assert.True(Conexao.ExisteColuna("Destinatario", "Fantasia", c));
            Assert.True(Conexao.ExisteColuna("XmlAutorizacao", "DocumentoXml", c));
            Assert.True(Conexao.ExisteColuna("MensagemFazerCCe", "DataProcessamento", c));
        }
        // SEQ_IN_INDEX=1 counts each index once however many columns it has, so exactly two
        // IND_ProcessamentoNFe_ indexes must exist.
        Assert.Equal("2", Valor("SELECT COUNT(*) FROM information_schema.STATISTICS WHERE TABLE_SCHEMA=DATABASE() AND INDEX_NAME LIKE @p0 AND SEQ_IN_INDEX=@p1", "IND_ProcessamentoNFe_%", 1));
        Directory.Delete(pasta, true);
    }

    [Fact]
    public void Emissor_ListaCemPorPagina_ComPaginacaoEFiltroDeSituacao()
    {
        BancoNovo();
        var hora = new DateTime(2024, 3, 5, 8, 0, 0);
        // 250 invoices: even numbers get situation 3, odd ones 0, generated 8:00 plus n minutes.
        for (int n = 1; n <= 250; n++)
        {
            Executa("INSERT INTO ProcessamentoNFe (Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, DataHoraGeracao) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    1, n, hora.Date, n % 2 == 0 ? 3 : 0, "chave" + n, hora.AddMinutes(n));
            Executa("INSERT INTO Emitente (Empresa, NotaFiscal, Emissao, NomeFantasia) VALUES (@p0, @p1, @p2, @p3)", 1, n, hora.Date, "Empresa Teste");
            Executa("INSERT INTO Destinatario (Empresa, NotaFiscal, Emissao, RazaoSocial, NomeMunicipio) VALUES (@p0, @p1, @p2, @p3, @p4)", 1, n, hora.Date, "Cliente " + n, "Porto Alegre");
        }

        NaJanela(j =>
        {
            var emissor = Emissores(j)[0];
            var grid = Grid(emissor);
            Func<string> primeira = () => grid.Rows[0].Cells[1].Value.ToString();
            // Pages hold 100 rows: the first runs 250 down to 151, the next 150 down to 51.
            Assert.Equal(100, grid.Rows.Count);
            Assert.Equal("250", primeira());

            Campo<Button>(emissor, "btnAvancar").PerformClick();
            Assert.Equal(100, grid.Rows.Count);
            Assert.Equal("150", primeira());
            Assert.Equal("51", grid.Rows[99].Cells[1].Value.ToString());

            Campo<Button>(emissor, "btnVoltar").PerformClick();
            Assert.Equal("250", primeira());

            // Every tool strip (the filter's too) lies on its own row inside the tool strip panel, where the user sees it.
            ToolStripPanel barras = Campo<ToolStripContainer>(emissor, "toolStripContainer1").TopToolStripPanel;
            // Each tool strip in a panel row must share that row's top, and no strip may reach
            // below the panel's height.
            Assert.All(barras.Rows, linha => Assert.All(linha.Controls, b => Assert.Equal(linha.Bounds.Top, b.Top)));
            Assert.All(barras.Controls.Cast<Control>(), b => Assert.True(b.Bottom <= barras.Height, b.Name + " " + b.Bounds + " " + barras.Height));
            // Filtering on situation 0 leaves the 125 odd invoices, so the first page shows 100
            // rows starting at 249, all shown as "Gerada".
            Campo<ToolStripComboBox>(emissor, "toolStripComboBoxSituacao").ComboBox.SelectedValue = 0;
            Esperar(() => false, 300);
            Assert.Equal(100, grid.Rows.Count);
            Assert.Equal("249", primeira());
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal("Gerada", r.Cells[6].Value));
        });
    }

    [Fact]
    public void Gerenciador_AbreSegundaAba()
    {
        BancoNovo();
        NaJanela(j =>
        {
            // The menu item opens a second emissor tab, also docked as a document.
            Clicar(j, "emissorNFeToolStripMenuItem");
            Esperar(() => Emissores(j).Length == 2);
            Assert.Equal(2, Emissores(j).Length);
            Assert.All(Emissores(j), e => Assert.Equal(DockState.Document, e.DockState));
        });
    }

    [Fact]
    public void MenusAbremSeusFormularios()
    {
        BancoNovo();
        NaJanela(j =>
        {
            Clicar(j, "configuraçõesToolStripMenuItem");
            Clicar(j, "sobreToolStripMenuItem");
            Clicar(j, "versãoToolStripMenuItem");
            Clicar(j, "atualizacaoToolStripMenuItem");
            Clicar(j, "gerenciadorDeArquivosToolStripMenuItem");
            var abertos = Application.OpenForms.Cast<Form>().ToList();
            foreach (var nome in new[] { "frmConfiguracao", "frmSobre", "frmVersao", "frmAtualizacao", "frmGerenciadorDeArquivos" })
                Assert.Contains(abertos, f => f.GetType().Name == nome);

            var config = abertos.OfType<frmConfiguracao>().Single();
            // A fresh database has one Parametro row, so the configuration grid shows one row.
            Assert.Equal(1, Campo<DataGridView>(config, "Grid").Rows.Count);
            var versao = abertos.OfType<frmVersao>().Single();
            Assert.Contains("Estrutura do banco de dados: 14", Campo<Label>(versao, "lblVersao").Text);
            var arquivos = abertos.OfType<frmGerenciadorDeArquivos>().Single();
            Assert.Contains(Campo<ComboBox>(arquivos, "cmbPasta").Items.Cast<string>(), p => p.EndsWith("\\Danfe\\"));
            // The other forms are closed here, since NaJanela disposes only the main window.
            foreach (var f in abertos.Where(f => f != j)) f.Close();
        });
    }

    [Fact]
    public void Configuracoes_GravarEscreveOValorDigitado()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            Clicar(Application.OpenForms.OfType<frmInicial>().Single(), "configuraçõesToolStripMenuItem");
            var config = Application.OpenForms.OfType<frmConfiguracao>().Single();
            var grid = Campo<DataGridView>(config, "Grid");
            // The value is typed into the cell's editing control so Gravar saves it as if entered
            // by hand.
            grid.CurrentCell = grid.Rows[0].Cells["DiasValidadeCancelamento"];
            grid.BeginEdit(true);
            grid.EditingControl.Text = "9";
            Campo<Button>(config, "btnGravar").PerformClick();
            Assert.Equal("Configurações gravadas.", Mensagens.Single());
            Assert.Equal("9", Valor("SELECT DiasValidadeCancelamento FROM Parametro WHERE Empresa=@p0", 1));
            config.Close();
        });
    }

    [Fact]
    public void Atualizacao_DaVersaoGravadaParaUmaNova()
    {
        BancoNovo();
        NoEmissor(e =>
        {
            Clicar(Application.OpenForms.OfType<frmInicial>().Single(), "atualizacaoToolStripMenuItem");
            var tela = Application.OpenForms.OfType<frmAtualizacao>().Single();
            // The current version is read from the database; after Atualizar, VesaoSistema for
            // company 1 holds the new one.
            Assert.Equal("2.0.4.8", Campo<TextBox>(tela, "txtVersaoAtual").Text);
            Campo<TextBox>(tela, "txtVersaoNova").Text = "2.0.4.9";
            Campo<Button>(tela, "btnAtualizar").PerformClick();
            Assert.Equal("Atualização concluída: ok", Mensagens.Single());
            Assert.Equal("2.0.4.9", Valor("SELECT VesaoSistema FROM Empresa WHERE Empresa=@p0", 1));
            tela.Close();
        });
    }

    [Fact]
    public void Sair_FechaJanela()
    {
        BancoNovo();
        NaJanela(j =>
        {
            Clicar(j, "sairToolStripMenuItem");
            // Either outcome counts: the window may be disposed or only hidden.
            Assert.True(j.IsDisposed || !j.Visible);
        });
    }

    [Fact]
    public void Bandeja_AbrirRestauraJanela()
    {
        BancoNovo();
        NaJanela(j =>
        {
            // The tray icon is read from Program.Notificacao by reflection; minimizing and hiding
            // stand for the window going to the tray, and "Abrir" must show it again in Normal
            // state.
            var bandeja = (NotifyIcon)typeof(frmInicial).Assembly.GetType("BrateNia.Program").GetProperty("Notificacao").GetValue(null);
            Assert.True(bandeja.Visible);
            j.WindowState = FormWindowState.Minimized;
            j.Hide();
            Esperar(() => false, 300);
            bandeja.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Abrir").PerformClick();
            Esperar(() => false, 300);
            Assert.True(j.Visible);
            Assert.Equal(FormWindowState.Normal, j.WindowState);
        });
    }
}
