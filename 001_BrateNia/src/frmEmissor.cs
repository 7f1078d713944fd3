/*
 * Manages the electronic invoices (NF-e) of one selected company in a docked window: a paged grid
 * lists ProcessamentoNFe rows, and toolbar actions move each invoice along its CodigoSituacao by
 * signing and validating the XML, sending a batch to Sefaz and querying the result. Choosing a
 * company runs CarregaInformacoesEmpresa, which sets the folder, registry-key and version fields
 * that later signing, sending, printing and e-mail steps join into file paths, so it must run
 * first. Background workers run the status query and the e-mail pass, while timers poll for new
 * invoices. Cancellation and correction letters share one pattern: build the event, send it,
 * record the answer, store the returned XML.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Configuration;
using System.Data.OleDb;
using System.IO;
using System.Xml;
using System.ComponentModel;
using nfec;
using Microsoft.Win32;
using TalteRio;

namespace BrateNia
{
    public partial class frmEmissor : WeifenLuo.WinFormsUI.Docking.DockContent
    {
        #region declarações

        /// <summary>
        /// Code of the company whose invoices are shown; 0 means none is selected. It is read from
        /// the Empresa setting at load and replaced whenever the company combo changes, and nearly
        /// every query and insert in this form filters or writes with it.
        /// </summary>
        public int Empresa = 0;
        public string _recibo = "";
        /// <summary>
        /// Error list handed to the errors window; Erros replaces it with a new one-item list on
        /// every call, so it never accumulates entries across calls.
        /// </summary>
        private System.Collections.Generic.List<nfeErro> pListaErros;
        /// <summary>
        /// Loaded from Empresa.EnviaEmailAutomatico and true only for "S"; when set,
        /// ConsultaSituacao e-mails an invoice right after storing its authorisation.
        /// </summary>
        private Boolean EnviaEmailAutomatico;
        /// <summary>
        /// Folder of the unsigned invoice XML files, filled from the DiretorioArquivos column
        /// rather than DiretorioNFe. Like the other Diretorio fields, it is joined to file names by
        /// plain concatenation, so the stored value has to end with a path separator.
        /// </summary>
        public string DiretorioNFe = string.Empty;
        /// <summary>
        /// Signed XML folder: Validacao reads the -assinado.xml copy here, and the cancellation and
        /// CC-e batch files are expected here as well.
        /// </summary>
        public string DiretorioNFeAssinado = string.Empty;
        /// <summary>
        /// Folder of the authorised -procNFe.xml and -procEventoNfe.xml files used by printing,
        /// e-mail and the CC-e PDF; AtualizaXmlLocal recreates files here from the database when
        /// they are absent.
        /// </summary>
        public string DiretorioNFeProcessado = string.Empty;
        /// <summary>
        /// Folder where every DANFE and CC-e PDF is saved, named Danfe_{number}.pdf and
        /// CCe_{number}.pdf.
        /// </summary>
        public string DiretorioNFeDanfe = string.Empty;
        /// <summary>
        /// Folder from which Cancelamento and GerarCartaCorrecao read the library's -retEvento.xml
        /// answers.
        /// </summary>
        public string DiretorioNFeRetorno = string.Empty;
        /// <summary>
        /// Folder searched for Boleto_{number}.pdf when the company sends bank slips by e-mail.
        /// </summary>
        public string DiretorioNFeBoleto = string.Empty;
        public string DiretorioNFeModelos = string.Empty;
        /// <summary>
        /// Logo path read from the DanfeLogo registry value and set on every Danfe and CCe object
        /// before its PDF is generated.
        /// </summary>
        public string Logotipo = string.Empty;
        /// <summary>
        /// Empty string used only for value.GetType(), which makes AppSettingsReader.GetValue
        /// return each setting as a string.
        /// </summary>
        public string value = string.Empty;
        /// <summary>
        /// Layout version read from the verProc registry value; Validacao builds the schema name
        /// "nfe_v" + verProc + ".xsd" from it, so that name must match a schema the library can
        /// load.
        /// </summary>
        private string verProc;
        /// <summary>
        /// Name of a subkey under HKEY_CURRENT_USER holding the company's library settings; every
        /// nfecsharp instance is built with it. CarregaChaveDeRegistro sets it, or sets "nfe" when
        /// the company has no Empresa/Parametro row.
        /// </summary>
        public string ChaveDeRegistro = string.Empty;
        /// <summary>
        /// Local UTC offset in "zzz" form, for example "-03:00", passed to the cancellation and
        /// CC-e event builders.
        /// </summary>
        public string _fusoHorario = string.Empty;
        /// <summary>
        /// Set from the VerificaValidadeCertificado setting; false skips reading the certificate
        /// and all expiry warnings.
        /// </summary>
        public Boolean verificaValidadeCertificado = true;
        /// <summary>
        /// E-mail timeout in milliseconds, copied into each EmailEmitente; frmEmissor_Load replaces
        /// values below 30000 with 60000.
        /// </summary>
        public int EmailTimeOut = 120000;
        /// <summary>
        /// Days after authorisation during which cancellation is offered; loaded per company and
        /// compared in hours, as days times 24.
        /// </summary>
        public int DiasValidadeCancelamento = 7;
        /// <summary>
        /// Receives correction-letter requests from another application; its AoFazerCCe event is
        /// wired to FazerCceMsg in the constructor.
        /// </summary>
        private Mensageiro Mensageiro;
        public string EmpresaFantasia = string.Empty;

        /// <summary>
        /// Printer margins from the settings, falling back to 20 when either setting is absent or
        /// not an integer.
        /// </summary>
        private int ImpressoraMargemEsquerda = 20;
        private int ImpressoraMargemDireita = 20;
        /// <summary>
        /// One-based page currently shown. CarregaGrid changes it only when the requested page
        /// returns rows, and btnAvancar steps it back when no further page exists.
        /// </summary>
        private int Pagina = 1;
        /// <summary>
        /// Rows per page; CarregaGrid uses it both for the TOP clauses and for the page arithmetic.
        /// </summary>
        private const int LimiteResultadosPorPagina = 100;
        /// <summary>
        /// DataHoraGeracao of the newest row loaded, or null when the grid is empty. The refresh
        /// timer fetches only rows newer than this, and btnAvancar compares it before and after
        /// loading to detect the last page.
        /// </summary>
        private DateTime? UltimaDataHoraGeracao;

        #endregion declarações

        /// <summary>
        /// Builds the controls, adds the toolstrip layout handler and subscribes to
        /// correction-letter requests; settings and data are loaded later, in frmEmissor_Load and
        /// on company selection.
        /// </summary>
        public frmEmissor()
        {
            this.InitializeComponent();
            // Mono's ToolStripPanel stays one row short of the strips it lays out, and can leave a strip off
            // the row it put it in: keep each strip on its row and grow the panel to the lowest row.
            ToolStripPanel barras = this.toolStripContainer1.TopToolStripPanel;
            // The minimum height is only ever raised through Math.Max, so the top panel never
            // shrinks back after a strip moves up.
            EventHandler ajustaBarras = (s, e) =>
            {
                foreach (ToolStripPanelRow linha in barras.Rows)
                    foreach (Control barra in linha.Controls)
                    {
                        barra.Top = linha.Bounds.Top;
                        barras.MinimumSize = new Size(0, Math.Max(barras.MinimumSize.Height, linha.Bounds.Bottom));
                    }
            };
            // Only the strips already in the panel at this point get the handler; a strip added
            // later would not be kept on its row.
            foreach (Control barra in barras.Controls)
                barra.LocationChanged += ajustaBarras;
            this.Mensageiro = new Mensageiro("BrateNiaApp", "WeldeVioApp");
            this.Mensageiro.AoFazerCCe += this.FazerCceMsg;
        }

        /// <summary>
        /// Handles a correction-letter request arriving through Mensageiro: it finds the invoice's
        /// access key by company, number and emission date, then runs GerarCartaCorrecao on this
        /// same open connection with the request's text as the prefilled correction. The connection
        /// is opened and disposed here, so GerarCartaCorrecao must leave it open. An unknown
        /// invoice only produces a message.
        /// </summary>
        private void FazerCceMsg(Object sender, CCeEventData data)
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                bancoNFe.Open();

                OleDbDataReader rs;
                // Company, number and emission date together identify one invoice; every
                // ProcessamentoNFe update in this form keys on the same three values.
                rs = Conexao.Busca("SELECT ChaveAcessoNFe FROM ProcessamentoNFe WHERE Empresa=" + Conexao.Fn(data.Empresa)
                    + " AND NotaFiscal=" + Conexao.Fn(data.NotaFiscal) + " AND Emissao=" + Conexao.Fd(data.Emissao), bancoNFe);
                if (rs.Read())
                {
                    this.GerarCartaCorrecao(bancoNFe, rs["ChaveAcessoNFe"].ToString(), data.Correcao);
                }
                else
                {
                    MessageBox.Show("Nota fiscal " + data.NotaFiscal + " não encontrada.");
                }
            }
        }

        /// <summary>
        /// Fills both combos first, then reads settings. The Empresa setting read here only assigns
        /// the field; the grid and company data are loaded when the combo selection changes, for
        /// example through SelecionaEmpresaPadrao. Empresa, the certificate flag and the e-mail
        /// timeout are required: a missing key or non-numeric value throws out of this handler,
        /// while the margins are optional.
        /// </summary>
        private void frmEmissor_Load(object sender, EventArgs e)
        {
            CarregaEmpresas();
            CarregaSituacao();

            AppSettingsReader configurationAppSettings = new AppSettingsReader();
            Empresa = int.Parse(configurationAppSettings.GetValue("Empresa", value.GetType()).ToString());
            // Only the exact text "S" turns the check on; any other value, including lower-case
            // "s", turns it off.
            verificaValidadeCertificado = configurationAppSettings.GetValue("VerificaValidadeCertificado", value.GetType()).ToString() == "S" ? true : false;
            EmailTimeOut = int.Parse(configurationAppSettings.GetValue("EmailTimeOut", value.GetType()).ToString());
            try
            {
                ImpressoraMargemEsquerda = int.Parse(configurationAppSettings.GetValue("ImpressoraMargemEsquerda", value.GetType()).ToString());
                ImpressoraMargemDireita = int.Parse(configurationAppSettings.GetValue("ImpressoraMargemDireita", value.GetType()).ToString());
            }
            catch
            {
                ImpressoraMargemEsquerda = 20;
                ImpressoraMargemDireita = 20;
            }
            // Example: a setting of 10000 shows the warning with that value and continues with
            // 60000; exactly 30000 is accepted without warning.
            if (EmailTimeOut < 30000)
            {
                MessageBox.Show("Tempo de timeout para envio de email está muito curto: " + EmailTimeOut, "Atenção");
                EmailTimeOut = 60000;
            }
        }
        /// <summary>
        /// Reloads everything that depends on Empresa, in this order: page 1 of the grid, registry
        /// key, logo and layout version, certificate check, connection label and refresh timer, TLS
        /// choice, e-mail button and tab text, and finally the folder paths and e-mail flag from
        /// Parametro. It runs for company 0 too, in which case the grid is queried for company 0
        /// and the registry lookup falls back to "nfe".
        /// </summary>
        private void CarregaInformacoesEmpresa()
        {
            // Always restarts at page 1, discarding the page number used for the previous company.
            this.CarregaGrid(Empresa, 1);

            // -- Chave para trabalho com RS
            this.CarregaChaveDeRegistro(Empresa);

            // With the check disabled the certificate is not read at all, and the status bar says
            // so.
            if (verificaValidadeCertificado)
            {
                this.VerificaValidadeCertificado();
            }
            else
            {
                this.toolStripCertificado.Text = "Validade do certificado: Desabilitado";
            }
            // Conexao.ACC and Conexao.MSS here choose only the status-bar label; the next block
            // uses Conexao.ACC again for the refresh interval.
            if (Conexao.ACC())
            {
                toolStripTipoConexao.Text = "ACC";
            }
            else if (Conexao.MSS())
            {
                toolStripTipoConexao.Text = "MSS";
            }
            else
            {
                toolStripTipoConexao.Text = "Desconhecido";
            }
            // Starts the grid refresh: every 15 seconds when Conexao.ACC is true, otherwise every
            // 5 seconds. Switching companies does not stop it, only changes the interval.
            timerAtualizaGrid.Enabled = true;
            if (Conexao.ACC())
            {
                timerAtualizaGrid.Interval = 15000;
            }
            else
            {
                timerAtualizaGrid.Interval = 5000;
            }

            // Company codes 113 and 116 switch on the static Danfe.FaturamentoBoleto flag; this
            // method never sets it back to false, so it stays on after choosing another company.
            if (this.Empresa == 113 || this.Empresa == 116)
            {
                Danfe.FaturamentoBoleto = true;
            }

            // -- Versão do protocolo
            if (Empresa != 0 && ChaveDeRegistro != string.Empty)
            {
                RegistryKey regProc = Registry.CurrentUser.OpenSubKey(ChaveDeRegistro, true);
                object SSL3Value = regProc.GetValue("SSL3");
                object TLS12Value = regProc.GetValue("TLS12");
                object TLS11Value = regProc.GetValue("TLS11");
                object TLSValue = regProc.GetValue("TLS10");
                regProc.Close();
                // A flag counts as enabled only when its text is exactly "1"; absent values become
                // empty strings.
                string SSL3str = (SSL3Value != null) ? SSL3Value.ToString() : string.Empty;
                string TLS12str = (TLS12Value != null) ? TLS12Value.ToString() : string.Empty;
                string TLS11str = (TLS11Value != null) ? TLS11Value.ToString() : string.Empty;
                string TLSValuestr = (TLSValue != null) ? TLSValue.ToString() : string.Empty;
                // The first enabled flag, in the order SSL3, TLS12, TLS11, TLS10, replaces the
                // protocol set, and the TLS flags are then OR-ed in. Example: SSL3=1 and TLS12=1
                // give Ssl3|Tls12; TLS11=1 and TLS10=1 give Tls11|Tls. With no flag set to "1" the
                // protocol setting is left as it was.
                if (SSL3str == "1" || TLS12str == "1" || TLS11str == "1" || TLSValuestr == "1")
                {
                    if (SSL3str == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3;
                    }
                    else if (TLS12str == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    }
                    else if (TLS11str == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11;
                    }
                    else if (TLSValuestr == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
                    }
                    if (TLS12str == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                    }
                    if (TLS11str == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11;
                    }
                    if (TLSValuestr == "1")
                    {
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls;
                    }
                }
            }

            // Enables manual e-mail when the company row has EnviarEmailNFe='S'; this method only
            // ever enables the button and never disables it.
            if (EnvioEmail(Empresa) == true)
            {
                this.toolStripButtonEnviaEmail.Enabled = true;
            }

            if (Empresa != 0)
            {
                // The document tab shows the company's trade name, loaded by
                // CarregaChaveDeRegistro above.
                this.TabText = EmpresaFantasia.ToString();
                this.ToolTipText = "NF-e Gerenciamento - " + EmpresaFantasia.ToString();
            }

            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    // One Parametro row per company is expected; if several match, the loop below
                    // leaves the values of the last one read.
                    string sqlParametro = "SELECT PAR.Empresa, PAR.DiretorioArquivos, PAR.DiretorioNFe, PAR.DiretorioNFeAssinado, PAR.DiretorioNFeProcessado, PAR.DiretorioNFeDanfe, PAR.DiretorioNFeRetorno, PAR.DiretorioNFeBoleto, PAR.DiretorioNFeModelos, PAR.FusoHorario, PAR.DiasValidadeCancelamento, EMP.EnviaEmailAutomatico"
                        + " FROM (Parametro PAR"
                        + " INNER JOIN Empresa EMP ON EMP.Empresa=PAR.Empresa)"
                        + " WHERE PAR.Empresa=" + Empresa;
                    bancoNFe.Open();
                    OleDbCommand commandParametro = new OleDbCommand(sqlParametro, bancoNFe);
                    OleDbDataReader dataReaderParametro = commandParametro.ExecuteReader();
                    // Without a Parametro row, the folder fields and the e-mail flag keep the
                    // values of the previously selected company; only the warning is shown.
                    if (dataReaderParametro.HasRows == true)
                    {
                        while (dataReaderParametro.Read())
                        {
                            DiretorioNFe = dataReaderParametro["DiretorioArquivos"].ToString();
                            DiretorioNFeAssinado = dataReaderParametro["DiretorioNFeAssinado"].ToString();
                            DiretorioNFeProcessado = dataReaderParametro["DiretorioNFeProcessado"].ToString();
                            DiretorioNFeDanfe = dataReaderParametro["DiretorioNFeDanfe"].ToString();
                            DiretorioNFeRetorno = dataReaderParametro["DiretorioNFeRetorno"].ToString();
                            DiretorioNFeBoleto = dataReaderParametro["DiretorioNFeBoleto"].ToString();
                            DiretorioNFeModelos = dataReaderParametro["DiretorioNFeModelos"].ToString();
                            // The offset comes from the machine clock at this moment, not from the
                            // FusoHorario column, so it follows the local daylight-saving state.
                            _fusoHorario = System.DateTime.Now.ToString("zzz");
                            // int.Parse throws on a null or non-numeric column; the catch below
                            // then shows only the stack trace, and EnviaEmailAutomatico keeps its
                            // old value.
                            DiasValidadeCancelamento = int.Parse(dataReaderParametro["DiasValidadeCancelamento"].ToString());
                            EnviaEmailAutomatico = dataReaderParametro["EnviaEmailAutomatico"].ToString() == "S";
                        }
                    }
                    else
                    {
                        MessageBox.Show("Atenção!\r\nFavor configurar o armazenamento dos arquivos.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    dataReaderParametro.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.StackTrace.ToString());
                }//Fim catch
                finally
                {
                    bancoNFe.Close();
                }
            }//Fim using
        }//Fim

        /// <summary>
        /// Maps "1.2", "1.1" and "1.0" to the matching TLS flag; any other text, including null or
        /// empty, gives Tls12.
        /// </summary>
        private System.Net.SecurityProtocolType GetTlsProtocolType(string versao)
        {
            if (versao == "1.2")
            {
                return System.Net.SecurityProtocolType.Tls12;
            }
            else if (versao == "1.1")
            {
                return System.Net.SecurityProtocolType.Tls11;
            }
            else if (versao == "1.0")
            {
                return System.Net.SecurityProtocolType.Tls;
            }
            return System.Net.SecurityProtocolType.Tls12;
        }//Fim do método

        /// <summary>
        /// Reads the company's registry key name and trade name, then opens that key under
        /// HKEY_CURRENT_USER and reads verProc and DanfeLogo from it. A company with no
        /// Empresa/Parametro row gets the key "nfe" and keeps the previous trade name, version and
        /// logo. Any failure, such as an absent subkey or value, is caught and shown as a message,
        /// leaving the fields assigned before it.
        /// </summary>
        private void CarregaChaveDeRegistro(int empresa)
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    string sqlEmpresa = "SELECT Empresa.Empresa, Fantasia, ChaveDeRegistro FROM Empresa INNER JOIN Parametro ON Empresa.Empresa = Parametro.Empresa WHERE (((Empresa.Empresa)=" + empresa + "));";
                    OleDbCommand commandEmpresa = new OleDbCommand(sqlEmpresa, bancoNFe);
                    OleDbDataReader dataReaderEmpresa = commandEmpresa.ExecuteReader();
                    if (dataReaderEmpresa.HasRows == true)
                    {
                        while (dataReaderEmpresa.Read())
                        {
                            ChaveDeRegistro = dataReaderEmpresa["ChaveDeRegistro"].ToString();
                            EmpresaFantasia = dataReaderEmpresa["Fantasia"].ToString();

                            // GetValue(...).ToString() throws when a value is absent, so both
                            // verProc and DanfeLogo must exist in the key for either to be loaded.
                            RegistryKey regProducao = Registry.CurrentUser.OpenSubKey(ChaveDeRegistro, true);
                            verProc = regProducao.GetValue("verProc").ToString();
                            Logotipo = regProducao.GetValue("DanfeLogo").ToString();
                            regProducao.Close();
                        }
                    }
                    else
                    {
                        ChaveDeRegistro = "nfe";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }//Fim catch
                finally
                {
                    bancoNFe.Close();
                }
            }//Fim using
        }//Fim

        /// <summary>
        /// Asks the library for the certificate's expiry date, shows it in the status bar, and
        /// warns when the remaining days fall in one of the reminder windows. When Empresa is 0 the
        /// label asks for a company, but the certificate is still read.
        /// </summary>
        private void VerificaValidadeCertificado()
        {
            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
            DateTime dataCertificado = Convert.ToDateTime(_nfe.DataValidadeCertificado().ToString());
            if (this.Empresa == 0)
            {
                this.toolStripCertificado.Text = "Selecione uma empresa.";
            }
            else
            {
                this.toolStripCertificado.Text = "Validade do certificado: " + dataCertificado.ToString();
            }


            // The unreadable-certificate result is detected by comparing text, so the match
            // depends on the current culture formatting that date day first with exactly this
            // pattern.
            if (dataCertificado.ToString() != "01/01/1900 00:00:00")
            {
                // TimeSpan.Days truncates toward zero. Example: 30 days 10 hours left gives 30 and
                // the 28–32 warning; expiry 5 hours from now gives 0 and the last-day message;
                // expiry 5 hours ago also gives 0, so it shows the last-day message rather than
                // the expired one.
                int dias = (dataCertificado - System.DateTime.Now).Days;
                // Reminders fall at 58–62, 28–32 and 1–15 days; values between those windows, such
                // as 40 or 20, produce no message.
                if (dias >= 58 & dias <= 62)
                {
                    MessageBox.Show("Atenção!\n\rO certificado perderá a validade em " + dataCertificado.ToString("dd/MM/yyyy") + " (restam " + dias.ToString() + " dias).\n\rÉ necessário providenciar a renovação.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                if (dias >= 28 & dias <= 32)
                {
                    MessageBox.Show("Atenção!\n\rO certificado perderá a validade em " + dataCertificado.ToString("dd/MM/yyyy") + " (restam " + dias.ToString() + " dias).\n\rÉ necessário providenciar a renovação.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                if (dias >= 1 & dias <= 15)
                {
                    MessageBox.Show("Atenção!\n\rO certificado perderá a validade em " + dataCertificado.ToString("dd/MM/yyyy") + " (restam " + dias.ToString() + " dias).\n\rÉ necessário providenciar a renovação.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                if (dias == 0)
                {
                    MessageBox.Show("Atenção!\n\rHoje é o último dia de validade do seu certificado.\n\rÉ necessário providenciar a renovação.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                if (dias < 0)
                {
                    MessageBox.Show("Atenção!\n\rCertificado expirado, providencie a renovação.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }//Fim if
            else
            {
                MessageBox.Show("Não foi possível ler o certificado.\r\nVerifique se o certificado encontra-se instalado ou se a leitora esta conectada ao computador.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }//Fim do método

        /// <summary>
        /// Pushes Empresa into the company combo; when that changes the selection, the combo's
        /// SelectedIndexChanged handler loads the company's data. It also preselects printing to
        /// the printer.
        /// </summary>
        public void SelecionaEmpresaPadrao()
        {
            if (Empresa == 0)
            {
                MessageBox.Show("Selecione uma empresa.", "Gerenciador de NF-e");
            }
            this.toolStripComboBoxEmpresa.ComboBox.SelectedValue = Empresa;
            this.toolStripComboBoxDanfe.ComboBox.SelectedItem = "Impressora";
        }
        /// <summary>
        /// Binds the company combo to a list that starts with a placeholder row whose code is 0.
        /// The placeholder is produced once per Empresa row and UNION removes the duplicates, so it
        /// appears once, and not at all when Empresa is empty.
        /// </summary>
        private void CarregaEmpresas()
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    OleDbDataAdapter daEmpresas = new OleDbDataAdapter("SELECT 0 As Empresa, '-- Selecione --' As Fantasia FROM Empresa UNION SELECT Empresa, Fantasia FROM Empresa;", bancoNFe);
                    DataSet dsEmpresas = new DataSet("Empresa");
                    daEmpresas.Fill(dsEmpresas, "Empresas");

                    // DataSource is set before DisplayMember and ValueMember, so for a moment the
                    // items display as "System.Data.DataRowView"; the combo handler ignores
                    // selection changes with that text.
                    this.toolStripComboBoxEmpresa.ComboBox.DataSource = dsEmpresas.Tables["Empresas"];
                    this.toolStripComboBoxEmpresa.ComboBox.DisplayMember = dsEmpresas.Tables["Empresas"].Columns["Fantasia"].ToString();
                    this.toolStripComboBoxEmpresa.ComboBox.ValueMember = dsEmpresas.Tables["Empresas"].Columns["Empresa"].ToString();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao carregar as empresas.\r\nDetalhes: " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                }
            }//Fim using
        }

        /// <summary>
        /// Binds the status filter to the Situacao table plus a first entry "Todas" with code -1,
        /// the value CarregaGrid and the refresh timer treat as no filter. TOP 1 over Empresa
        /// yields that entry once, provided Empresa has at least one row, and the ORDER BY on the
        /// whole UNION ALL keeps -1 first.
        /// </summary>
        private void CarregaSituacao()
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    OleDbDataAdapter daSituacao = new OleDbDataAdapter("SELECT TOP 1 -1 AS CodigoSituacao, 'Todas' AS Descricao FROM Empresa " +
                                                                        " UNION ALL SELECT CodigoSituacao, Descricao FROM Situacao ORDER BY CodigoSituacao ASC", bancoNFe);
                    DataSet ds = new DataSet("Situacao");
                    daSituacao.Fill(ds, "Situacoes");

                    this.toolStripComboBoxSituacao.ComboBox.DataSource = ds.Tables["Situacoes"];
                    this.toolStripComboBoxSituacao.ComboBox.DisplayMember = ds.Tables["Situacoes"].Columns["Descricao"].ToString();
                    this.toolStripComboBoxSituacao.ComboBox.ValueMember = ds.Tables["Situacoes"].Columns["CodigoSituacao"].ToString();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao carregar as situações.\r\nDetalhes: " + ex.ToString());
                }
            }//Fim using
        }

        /// <summary>
        /// Signs and validates one invoice per call: the current company's status-0 invoice with
        /// the lowest number. Valid invoices move to status 1, ready for GerarLote; a schema
        /// failure sets status 5 and opens the error list docked at the bottom; when signing itself
        /// fails only a balloon is shown and the invoice stays at 0 to be tried again. The grid is
        /// reloaded in every case.
        /// </summary>
        private void Validacao()
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    OleDbCommand commandProcessamentoNFe = new OleDbCommand("SELECT TOP 1 Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe FROM ProcessamentoNFe WHERE (((CodigoSituacao)=0)) And Empresa=" + this.Empresa + " ORDER BY NotaFiscal;", bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                            string _arquivoXml = "NFe" + dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString() + ".xml";
                            // Signs the infNFe element of NFe{key}.xml in DiretorioNFe; the signed
                            // copy is then read from DiretorioNFeAssinado under the -assinado
                            // suffix.
                            string retornoAssinatura = _nfe.AssinarArquivoXML(DiretorioNFe.ToString() + _arquivoXml.ToString(), "infNFe");
                            // Success is recognised only by this exact library message; any other
                            // text counts as a signing error and is shown in the balloon.
                            if (retornoAssinatura == "Assinatura realizada com sucesso")
                            {
                                _arquivoXml = "NFe" + dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString() + "-assinado.xml";
                                System.Collections.Generic.List<nfeErro> _erro = new System.Collections.Generic.List<nfeErro>();
                                bool retornoValidacao = _nfe.ValidarArquivoXML(DiretorioNFeAssinado.ToString() + _arquivoXml.ToString(), "nfe_v" + verProc + ".xsd");
                                if (retornoValidacao == true)
                                {
                                    DateTime dataEmissao = new DateTime();
                                    dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());
                                    OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=1 WHERE Empresa=" + Conexao.Fn(dataReaderProcessamentoNFe["Empresa"])
                                        + " AND NotaFiscal=" + Conexao.Fn(dataReaderProcessamentoNFe["NotaFiscal"])
                                        + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                    commandProcessamentoNFeUpdate.ExecuteNonQuery();
                                }
                                else
                                {
                                    // The second validation call gathers the individual schema
                                    // errors for the error window, while the first only answers
                                    // valid or not.
                                    _erro = _nfe.ValidarArquivoXMLNew(DiretorioNFeAssinado.ToString() + _arquivoXml.ToString(), "nfe_v" + verProc + ".xsd", retornoValidacao);
                                    DateTime dataEmissao = new DateTime();
                                    dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());
                                    OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=5 WHERE Empresa=" + Conexao.Fn(dataReaderProcessamentoNFe["Empresa"])
                                        + " AND NotaFiscal=" + Conexao.Fn(dataReaderProcessamentoNFe["NotaFiscal"])
                                        + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                    commandProcessamentoNFeUpdate.ExecuteNonQuery();

                                    // A new errors window replaces Program.Erros each time; it is
                                    // shown before its Empresa and error list are set.
                                    Program.Erros = new frmErros();
                                    Program.Erros.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
                                    Program.Erros.Show(Program.FrmMain.dockPanel);
                                    Program.Erros.Empresa = Empresa;
                                    Program.Erros.CarregaErros(_erro);
                                    Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Atenção!\r\nOcorreram erros na validação da nota fiscal " + dataReaderProcessamentoNFe["NotaFiscal"].ToString() + ".\r\nVerifique os erros.", ToolTipIcon.Error);
                                }
                            }
                            else
                            {
                                Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Atenção!\r\nOcorreram erros na validação da nota fiscal " + dataReaderProcessamentoNFe["NotaFiscal"].ToString() + ".\r\n" + retornoAssinatura.ToString(), ToolTipIcon.Error);
                            }
                        }
                    }//Fim if
                    dataReaderProcessamentoNFe.Close();
                }//Fim try
                catch (Exception ex)
                {
                    MessageBox.Show("Erro de assinatura.\r\nDetalhes: " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                    this.CarregaGrid(Empresa, Pagina);
                }
            }//Fim using
        }//Fim do método

        /// <summary>
        /// Sends one signed invoice per call: the current company's status-1 invoice with the
        /// lowest number, using its NumeroLoteEnvio as batch number. When Sefaz accepts the batch,
        /// the receipt is stored with status 2, which ConsultaSituacao then polls; any other answer
        /// is shown and the invoice stays at 1.
        /// </summary>
        private void GerarLote()
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    OleDbCommand commandProcessamentoNFe = new OleDbCommand("SELECT TOP 1 Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroLoteEnvio FROM ProcessamentoNFe WHERE (((CodigoSituacao)=1)) And Empresa=" + Empresa + " ORDER BY NotaFiscal;", bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            // An invoice dated before today needs confirmation; answering No skips
                            // it, and since the query returns a single row the method then ends
                            // without sending anything.
                            if (Convert.ToDateTime(dataReaderProcessamentoNFe["Emissao"].ToString()) < System.DateTime.Today)
                            {
                                if (MessageBox.Show("A data de emissão da NFe é diferente da data de hoje. Deseja continuar?", "Atenção", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                {
                                    continue;
                                }
                            }

                            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                            string _arquivoXml = "NFe" + dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString() + "-assinado.xml";
                            string _lote = _nfe.GerarLote(DiretorioNFeAssinado.ToString() + _arquivoXml.ToString(), int.Parse(dataReaderProcessamentoNFe["NumeroLoteEnvio"].ToString()));
                            string retornoNfeRecepcao = _nfe.NfeRecepcao(_lote);
                            // The answer has the form message#receipt. Example: "Lote recebido com
                            // sucesso#123456789012345..." gives the receipt 123456789012345, the
                            // 15 characters after the first #. An answer without # makes Substring
                            // throw, which the catch reports as a batch error.
                            if (retornoNfeRecepcao.Substring(0, retornoNfeRecepcao.IndexOf("#")) == "Lote recebido com sucesso")
                            {
                                string _NumeroReciboNFe = retornoNfeRecepcao.Substring(retornoNfeRecepcao.IndexOf("#") + 1, 15);
                                DateTime dataEmissao = new DateTime();
                                dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());
                                OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=2, NumeroReciboNFe=" + Conexao.Fs(_NumeroReciboNFe)
                                    + " WHERE Empresa=" + Conexao.Fn(dataReaderProcessamentoNFe["Empresa"])
                                    + " AND NotaFiscal=" + Conexao.Fn(dataReaderProcessamentoNFe["NotaFiscal"])
                                    + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                commandProcessamentoNFeUpdate.ExecuteNonQuery();
                            }
                            else
                            {
                                MessageBox.Show("Atenção!\r\n" + retornoNfeRecepcao.ToString(), "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }//Fim if
                    dataReaderProcessamentoNFe.Close();
                }//Fim try
                catch (Exception ex)
                {
                    MessageBox.Show("Erro na geração do lote.\r\nDetalhes " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                    // Starts a status query at once, whether or not a batch was sent or an error
                    // occurred; the IsBusy check prevents a second run while one is active.
                    if (!backgroundWorkerConsultaSituacao.IsBusy)
                    {
                        backgroundWorkerConsultaSituacao.RunWorkerAsync();
                    }
                    this.CarregaGrid(Empresa, Pagina);
                }
            }//Fim using
        }//Fim do método

        /// <summary>
        /// Polls Sefaz for one sent batch: the current company's status-2 invoice with a receipt
        /// and the lowest number, joined to Parametro for the print and PDF flags. It runs on the
        /// background worker. A processed batch without rejection leads to an invoice query:
        /// authorised becomes status 3 with protocol, date, stored XML and optional DANFE, PDF and
        /// e-mail; denied becomes 7. A rejected batch becomes 4, is logged in ErroNFe and returns
        /// false. "Lote em processamento" changes nothing and is retried next run.
        /// </summary>
        private bool ConsultaSituacao()
        {
            bool retorno = true;
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                    Boolean _retornoProcEnvLoteOK = false;
                    string _ChaveAcessoNFe = "";
                    string _NumeroReciboNFe = "";
                    string _retornoProcEnvLote = "";
                    DateTime dataEmissao = new DateTime();
                    int NumeroEmpresa = 0;
                    int NumeroNotaFiscal = 0;
                    string tipoImpressaoDanfe = "";
                    string tipoGerarPdf = "";
                    OleDbCommand commandProcessamentoNFe;
                    commandProcessamentoNFe = new OleDbCommand("SELECT TOP 1 ProcessamentoNFe.Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroLoteEnvio, NumeroReciboNFe, Parametro.ImpressaoDanfe, Parametro.GerarArquivoPdf "
                                                            + "FROM ProcessamentoNFe "
                                                                + "INNER JOIN Parametro ON ProcessamentoNFe.Empresa = Parametro.Empresa "
                                                                + "WHERE (CodigoSituacao=2) And Not(NumeroReciboNFe Is Null) And ProcessamentoNFe.Empresa="+ Empresa + " ORDER BY NotaFiscal;", bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            _ChaveAcessoNFe = dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString();
                            _NumeroReciboNFe = dataReaderProcessamentoNFe["NumeroReciboNFe"].ToString();

                            NumeroEmpresa = int.Parse(dataReaderProcessamentoNFe["Empresa"].ToString());
                            NumeroNotaFiscal = int.Parse(dataReaderProcessamentoNFe["NotaFiscal"].ToString());
                            dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());

                            tipoImpressaoDanfe = dataReaderProcessamentoNFe["ImpressaoDanfe"].ToString();
                            tipoGerarPdf = dataReaderProcessamentoNFe["GerarArquivoPdf"].ToString();

                            _retornoProcEnvLote = _nfe.NfeRetRecepcao(_NumeroReciboNFe.ToString());
                            // OK means the first 15 characters read "Lote processado" and neither
                            // rejection spelling appears anywhere in the answer. An answer shorter
                            // than 15 characters makes Substring throw, and the catch reports it.
                            _retornoProcEnvLoteOK = ((_retornoProcEnvLote.Substring(0, 15) == "Lote processado") & (_retornoProcEnvLote.IndexOf("Rejeicao") < 0) & (_retornoProcEnvLote.IndexOf("Rejeição:") < 0));
                        }

                        if (_retornoProcEnvLoteOK == true)
                        {
                            retorno = true;
                            string _retornoNFeConsulta = _nfe.NfeConsulta(_ChaveAcessoNFe.ToString());
                            // The consult answer must start with the 24-character authorisation
                            // text; otherwise only the Denegado check follows, and any other
                            // answer leaves the invoice at status 2 with nothing recorded.
                            if (_retornoNFeConsulta.Substring(0, 24) == "Autorizado o uso da NF-e")
                            {
                                // DistribuicaoNFe returns the path of the -procNFe.xml it wrote;
                                // the IndexOf check wants "procNFe" after the first character, as
                                // in a full path, before loading the file.
                                string resposta = _nfe.DistribuicaoNFe(_ChaveAcessoNFe.ToString(), _NumeroReciboNFe.ToString());
                                if (resposta.IndexOf("procNFe") > 0)
                                {
                                    XmlDocument doc = new XmlDocument();
                                    doc.Load(resposta);

                                    // nProt and dhRecbto come from the first matching element in
                                    // the file; the update keys on company, number and emission
                                    // date from the invoice row.
                                    string _NumeroProtocoloNFe = doc.GetElementsByTagName("nProt").Item(0).InnerText.ToString();
                                    DateTime _DataAutorizacaoNFe = Convert.ToDateTime(doc.GetElementsByTagName("dhRecbto").Item(0).InnerText.ToString());
                                    OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=3, NumeroProtocoloNFe=" + Conexao.Fs(_NumeroProtocoloNFe)
                                        + ", DataAutorizacaoNFe=" + Conexao.Fdh(_DataAutorizacaoNFe)
                                        + " WHERE Empresa=" + Conexao.Fn(NumeroEmpresa)
                                        + " AND NotaFiscal=" + Conexao.Fn(NumeroNotaFiscal)
                                        + " AND Emissao= " + Conexao.Fd(dataEmissao), bancoNFe);
                                    commandProcessamentoNFeUpdate.ExecuteNonQuery();

                                    // - Grava o XML do evento
                                    var xmlEvento = resposta;
                                    if (System.IO.File.Exists(xmlEvento))
                                    {
                                        // The UTF-8 declaration is stripped before storing, and
                                        // AtualizaXmlLocal puts the same text back when recreating
                                        // the file, so both places must use the identical
                                        // declaration string. The copy is stored as Evento 0,
                                        // Sequencial 1.
                                        string xmlString = System.IO.File.ReadAllText(xmlEvento).Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", string.Empty);
                                        var comandoString = "INSERT INTO XmlAutorizacao (Empresa, NotaFiscal, Emissao, Evento, Sequencial, DocumentoXml) VALUES (" + Conexao.Fn(this.Empresa)
                                            + "," + Conexao.Fn(NumeroNotaFiscal)
                                            + "," + Conexao.Fd(dataEmissao)
                                            + "," + Conexao.Fn(0)
                                            + "," + Conexao.Fn(1)
                                            + "," + Conexao.Fs(xmlString)
                                            + ")";
                                        var cmd = new OleDbCommand(comandoString, bancoNFe);
                                        cmd.ExecuteNonQuery();
                                    }

                                    // - Impressão automática
                                    if (tipoImpressaoDanfe.ToString() == "S")
                                    {
                                        // - Gera e abre a Danfe
                                        Danfe _danfe = new Danfe(resposta);
                                        // With ImpressaoDanfe 'S' the DANFE is built from the
                                        // distributed file, saved as Danfe_{number}.pdf and opened
                                        // with the shell's default program for PDF files.
                                        _danfe.Logotipo = Logotipo;
                                        _danfe.GeraPdf();
                                        string _arquivoPdf = DiretorioNFeDanfe + "Danfe_" + NumeroNotaFiscal.ToString() + ".pdf";
                                        _danfe.Pdf.Save(_arquivoPdf);
                                        Process.Start(_arquivoPdf);
                                        Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Nota Fiscal " + NumeroNotaFiscal.ToString() + " autorizada.\r\nDanfe enviada para a impressora.", ToolTipIcon.Info);
                                    }
                                    else
                                    {
                                        Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Nota Fiscal " + NumeroNotaFiscal.ToString() + " autorizada.\r\nDanfe disponível para impressão no WeldeVio.", ToolTipIcon.Info);
                                    }
                                    // With GerarArquivoPdf 'S' the same Danfe_{number}.pdf is
                                    // rebuilt from the -procNFe.xml in DiretorioNFeProcessado
                                    // after a 500 ms pause, overwriting the file saved above when
                                    // both flags are on.
                                    if (tipoGerarPdf.ToString() == "S")
                                    {
                                        // - Gera PDF após aguardar 500ms
                                        System.Threading.Thread.Sleep(500);
                                        Danfe _danfe = new Danfe(DiretorioNFeProcessado.ToString() + _ChaveAcessoNFe.ToString() + "-procNFe.xml");
                                        _danfe.Logotipo = Logotipo;
                                        _danfe.GeraPdf();
                                        string _arquivoPdf = DiretorioNFeDanfe + "Danfe_" + NumeroNotaFiscal.ToString() + ".pdf";
                                        _danfe.Pdf.Save(_arquivoPdf);
                                    }
                                    // Mail failures are caught and shown, so they never undo the
                                    // status 3 update and the stored XML already written above.
                                    if (EnviaEmailAutomatico)
                                    {
                                        try
                                        {
                                            this.EnviaEmailNFe(_ChaveAcessoNFe);
                                        }
                                        catch (System.Net.Mail.SmtpException ex)
                                        {
                                            MessageBox.Show(ex.ToString(), "BrateNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.ToString(), "BrateNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }

                                    }
                                }
                            }
                            else if (_retornoNFeConsulta.IndexOf("Denegado") > 0)
                            {
                                // Denial is detected by "Denegado" appearing after the first
                                // character of the consult answer. The batch answer, not the
                                // consult answer, is stored as the error description.
                                string insereErroBanco = "INSERT INTO ErroNFe ( Empresa, NotaFiscal, Emissao, Codigo, Descricao, Data ) VALUES "
                                    + "(" + NumeroEmpresa + ", " + NumeroNotaFiscal + "," + Conexao.Fd(dataEmissao) + ",0," + Conexao.Fs(_retornoProcEnvLote.ToString()) + "," + Conexao.Fdh(System.DateTime.Now) + ")";
                                OleDbCommand insereErroBancoCmd = new OleDbCommand(insereErroBanco, bancoNFe);
                                insereErroBancoCmd.ExecuteNonQuery();

                                // The protocol is everything after the first #; with no # in the
                                // answer, IndexOf gives -1, the start becomes 0 and the whole
                                // answer is stored.
                                string _Numero = _retornoNFeConsulta.Substring(_retornoNFeConsulta.IndexOf("#") + 1);

                                OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=7, NumeroProtocoloNFe=" + Conexao.Fs(_Numero)
                                    + " WHERE Empresa=" + Conexao.Fn(NumeroEmpresa)
                                    + " AND NotaFiscal=" + Conexao.Fn(NumeroNotaFiscal)
                                    + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                commandProcessamentoNFeUpdate.ExecuteNonQuery();
                                Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Nota Fiscal " + NumeroNotaFiscal.ToString() + " DENEGADA.\r\nVerifique a situação fiscal do destinatário.", ToolTipIcon.Warning);
                            }
                        }
                        else if (_retornoProcEnvLote.IndexOf("Lote em processamento") < 0)
                        {
                            // Only this branch returns false; the completion handler then shows
                            // the newest ErroNFe entry.
                            retorno = false;
                            string insereErroBanco = "INSERT INTO ErroNFe ( Empresa, NotaFiscal, Emissao, Codigo, Descricao, Data ) VALUES "
                                + "(" + NumeroEmpresa + ", " + NumeroNotaFiscal + "," + Conexao.Fd(dataEmissao) + ",0," + Conexao.Fs(_retornoProcEnvLote) + "," + Conexao.Fdh(System.DateTime.Now) + ")";
                            OleDbCommand insereErroBancoCmd = new OleDbCommand(insereErroBanco, bancoNFe);
                            insereErroBancoCmd.ExecuteNonQuery();

                            OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=4 WHERE Empresa=" + Conexao.Fn(NumeroEmpresa)
                                + " AND NotaFiscal=" + Conexao.Fn(NumeroNotaFiscal)
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandProcessamentoNFeUpdate.ExecuteNonQuery();
                            Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Atenção!\r\nNota Fiscal " + NumeroNotaFiscal.ToString() + " não autorizada.\r\nVerifique os erros.", ToolTipIcon.Error);
                        }
                    }
                    dataReaderProcessamentoNFe.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro na consulta da situação.\r\nDetalhes: " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                }
            }//Fim using
            // true also covers the cases of no invoice waiting, a batch still processing, and an
            // exception already reported above.
            return retorno;
        }//Fim do método

        /// <summary>
        /// Opens a new errors window, docked at the bottom, holding a single entry built from the
        /// four texts. Each call creates its own window, so callers that loop over several errors
        /// open one window per error.
        /// </summary>
        private void Erros(string erroRejeicao, string posicao, string linha, string observacao)
        {
            pListaErros = new System.Collections.Generic.List<nfeErro>();
            pListaErros.Add(new nfeErro(erroRejeicao, posicao, linha, observacao));

            Program.Erros = new frmErros();
            Program.Erros.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            Program.Erros.Show(Program.FrmMain.dockPanel);
            Program.Erros.Empresa = Empresa;
            Program.Erros.CarregaErros(pListaErros);
        }

        /// <summary>
        /// Sends the cancellation event for an authorised invoice and returns "ok" on success,
        /// "Arquivo não encontrado" when the distributed event file is absent, the Sefaz answer
        /// when the event was not registered, or an empty string when an exception struck before
        /// the answer arrived. Status 6, the cancellation protocol, date and justification are
        /// written only after the registered-event answer with code 135.
        /// </summary>
        private string Cancelamento(string chaveNFe, string numeroProtocolo, string Justificativa, int numeroNFe, DateTime dataEmissao)
        {
            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
            string _retornoNfeRecepcaoEvento = "";
            int numeroLote = 0;
            int numeroSequencial = 0;
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    // The batch number is the highest NumeroLote in RegistroEvento plus one,
                    // across every company and event type. On an empty table MAX returns one row
                    // holding null, whose text is empty, which gives 1.
                    OleDbCommand commandRegistroEvento = new OleDbCommand("SELECT MAX(NumeroLote) As NumeroLote FROM RegistroEvento;", bancoNFe);
                    OleDbDataReader dataReaderRegistroEvento = commandRegistroEvento.ExecuteReader();
                    if (dataReaderRegistroEvento.HasRows == true)
                    {
                        while (dataReaderRegistroEvento.Read())
                        {
                            numeroLote = (dataReaderRegistroEvento[0].ToString() != "") ? int.Parse(dataReaderRegistroEvento[0].ToString()) + 1 : 1;
                        }
                    }
                    else
                    {
                        numeroLote = 1;
                    }
                    dataReaderRegistroEvento.Close();

                    // Cancellation always uses sequence 1.
                    numeroSequencial = 1;
                    _nfe.NfeCancelamentoEvento(chaveNFe, numeroLote, numeroSequencial, _fusoHorario, numeroProtocolo, Justificativa);
                    _nfe.GerarLoteEvento(chaveNFe, numeroLote, numeroSequencial, "110111");
                    // The batch file name is event code, access key, the sequence as two digits
                    // and the batch number as twelve digits. Example: sequence 1 and batch 57 give
                    // 110111-{key}01000000000057-EventoNfe-env-lot.xml in DiretorioNFeAssinado.
                    _retornoNfeRecepcaoEvento = _nfe.NfeRecepcaoEvento(DiretorioNFeAssinado.ToString() + "110111-" + chaveNFe + string.Format("{0:D2}", numeroSequencial) + string.Format("{0:D12}", numeroLote) + "-EventoNfe-env-lot.xml", "110111");
                    // An answer containing "Erro 94" or "Rejeicao" is logged in ErroNFe; an answer
                    // with neither and without the 135 text is not logged and is returned
                    // unchanged, so the caller shows it as an error.
                    if (!_retornoNfeRecepcaoEvento.Contains("Erro 94") && !_retornoNfeRecepcaoEvento.Contains("Rejeicao"))
                    {
                        if (_retornoNfeRecepcaoEvento.Contains("135#Evento registrado e vinculado a NF-e#"))
                        {
                            // The receipt is the 15 characters after the first "-e#", which ends
                            // the 135 text.
                            string numeroReciboEventoNfe = _retornoNfeRecepcaoEvento.Substring(_retornoNfeRecepcaoEvento.IndexOf("-e#") + 3, 15);
                            string insereRegistroEventoBanco = "INSERT INTO RegistroEvento ( CodigoEvento, Data, Empresa, NotaFiscal, Emissao, Texto, Protocolo, RetornoSefaz, NumeroLote, SequencialCCe, SequencialCancel ) VALUES"
                                + " ('110111'," + Conexao.Fdh(System.DateTime.Now) + "," + Empresa + "," + numeroNFe + "," + Conexao.Fd(Convert.ToDateTime(dataEmissao.ToString())) + "," + Conexao.Fs(Justificativa.ToString()) + "," + Conexao.Fs(numeroReciboEventoNfe.ToString()) + "," + Conexao.Fs(_retornoNfeRecepcaoEvento.ToString()) + "," + numeroLote.ToString() + ",0," + numeroSequencial.ToString() + ")";
                            OleDbCommand insereRegistroEventoBancoCmd = new OleDbCommand(insereRegistroEventoBanco, bancoNFe);
                            insereRegistroEventoBancoCmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        string insereErroBanco = "INSERT INTO ErroNFe ( Empresa, NotaFiscal, Emissao, Codigo, Descricao, Data ) VALUES "
                            + "(" + Empresa + ", " + numeroNFe + ", " + Conexao.Fd(Convert.ToDateTime(dataEmissao.ToString())) + ",0," + Conexao.Fs(_retornoNfeRecepcaoEvento.ToString()) + "," + Conexao.Fdh(System.DateTime.Now) + ")";
                        OleDbCommand insereErroBancoCmd = new OleDbCommand(insereErroBanco, bancoNFe);
                        insereErroBancoCmd.ExecuteNonQuery();
                    }
                    if (_retornoNfeRecepcaoEvento.Contains("135#Evento registrado e vinculado a NF-e#"))
                    {
                        XmlDocument doc = new XmlDocument();
                        // The protocol and registration time are read from the -retEvento.xml left
                        // in DiretorioNFeRetorno; the update matches the invoice by access key
                        // together with its authorisation protocol.
                        doc.Load(DiretorioNFeRetorno + "110111-" + chaveNFe + "-retEvento.xml");
                        string _NumeroProtocoloCancelamento = doc.GetElementsByTagName("nProt").Item(0).InnerText.ToString();
                        DateTime _DataCancelamento = Convert.ToDateTime(doc.GetElementsByTagName("dhRegEvento").Item(0).InnerText.ToString());
                        OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=6, NumeroProtocoloCancelamento=" + Conexao.Fs(_NumeroProtocoloCancelamento)
                            + ", DataCancelamento=" + Conexao.Fdh(_DataCancelamento)
                            + ", JustificativaCancelamento=" + Conexao.Fs(Justificativa)
                            + " WHERE ChaveAcessoNFe=" + Conexao.Fs(chaveNFe) + " And NumeroProtocoloNFe=" + Conexao.Fs(numeroProtocolo), bancoNFe);
                        commandProcessamentoNFeUpdate.ExecuteNonQuery();

                        // From here the variable holds the path of the distributed event file; it
                        // is stored in XmlAutorizacao as Evento 110111, Sequencial 1, and then
                        // turned into the result text.
                        _retornoNfeRecepcaoEvento = _nfe.DistribuicaoCancNFe(chaveNFe, numeroProtocolo);

                        // - Grava o XML do evento
                        var xmlEvento = _retornoNfeRecepcaoEvento;
                        if (System.IO.File.Exists(xmlEvento))
                        {
                            string xmlString = System.IO.File.ReadAllText(xmlEvento).Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", string.Empty);
                            var comandoString = "INSERT INTO XmlAutorizacao (Empresa, NotaFiscal, Emissao, Evento, Sequencial, DocumentoXml) VALUES (" + Conexao.Fn(this.Empresa)
                                + "," + Conexao.Fn(numeroNFe)
                                + "," + Conexao.Fd(Convert.ToDateTime(dataEmissao.ToString()))
                                + "," + Conexao.Fn(110111)
                                + "," + Conexao.Fn(1)
                                + "," + Conexao.Fs(xmlString)
                                + ")";
                            var cmd = new OleDbCommand(comandoString, bancoNFe);
                            cmd.ExecuteNonQuery();
                        }

                        _retornoNfeRecepcaoEvento = System.IO.File.Exists(_retornoNfeRecepcaoEvento) ? "ok" : "Arquivo não encontrado";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cancelamento não efetuado!\r\nDetalhes: " + ex.ToString(), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    bancoNFe.Close();
                    this.CarregaGrid(Empresa, Pagina);
                }
            }//Fim using
            return _retornoNfeRecepcaoEvento;
        }//Fim do método

        /// <summary>
        /// Builds the grid's SELECT with an optional TOP; callers append WHERE and ORDER BY. The
        /// parentheses around each join follow the Access/Jet syntax for several joins. The LEFT
        /// JOIN takes distinct 110110 events, so an invoice with several correction letters still
        /// yields one row, and CodigoEvento is null when it has none.
        /// </summary>
        private String SelectConsultaGrade(int top = 0)
        {
            return "SELECT"
                + (top > 0 ? " TOP " + top.ToString() : "")
                + " PNF.NotaFiscal, PNF.Emissao, PNF.DataAutorizacaoNFe, EMI.NomeFantasia, DES.RazaoSocial, DES.Fantasia, DES.NomeMunicipio, SIT.CodigoSituacao, SIT.Descricao, PNF.ChaveAcessoNFe, PNF.NumeroProtocoloNFe, PNF.DataEnvioEmail, SIT.PermiteExclusao, DES.Email, EVT.CodigoEvento, PNF.DataEnvioEmailCancelamento, PNF.DataEnvioEmailCCe, DES.CodigoCliente,PNF.DataHoraGeracao" +
                    " FROM ((((ProcessamentoNFe AS PNF" +
                        " INNER JOIN Emitente AS EMI ON EMI.Empresa=PNF.Empresa AND EMI.NotaFiscal=PNF.NotaFiscal AND EMI.Emissao=PNF.Emissao)" +
                        " INNER JOIN Destinatario AS DES ON DES.Empresa=PNF.Empresa AND DES.NotaFiscal=PNF.NotaFiscal AND DES.Emissao=PNF.Emissao)" +
                        " INNER JOIN Situacao AS SIT ON SIT.CodigoSituacao = PNF.CodigoSituacao)" +
                        " LEFT  JOIN (SELECT DISTINCT CodigoEvento,Emissao,NotaFiscal,Empresa FROM RegistroEvento WHERE CodigoEvento=110110) AS EVT ON PNF.Emissao = EVT.Emissao AND PNF.NotaFiscal = EVT.NotaFiscal AND PNF.Empresa = EVT.Empresa)";
        }

        /// <summary>
        /// Copies one reader row into grid row linha by cell index, in the designer's column order:
        /// 0 check box, 1 number, 2 emission, 3 authorisation date, 4 issuer, 5 recipient, 6 status
        /// text, 7 access key, 8 protocol, 9 e-mail, 10 PermiteExclusao, 11 status code, 12 event,
        /// 13 client code. Other handlers read the same indexes, so adding or reordering designer
        /// columns shifts them all; user column dragging does not, since it changes only
        /// DisplayIndex.
        /// </summary>
        private void AtualizaLinhaGrade(int linha, OleDbDataReader dados)
        {
            DataGridViewRow r = Grid.Rows[linha];
            // Every loaded or refreshed row starts unticked.
            r.Cells[0].Value = false;
            r.Cells[1].Value = dados["NotaFiscal"].ToString();
            // Keeps the first 10 characters of the date text, which assumes a culture whose date
            // part is exactly that long, such as dd/MM/yyyy; a shorter or empty value makes
            // Substring throw.
            r.Cells[2].Value = dados["Emissao"].ToString().Substring(0, 10);
            r.Cells[3].Value = dados["DataAutorizacaoNFe"].ToString();
            r.Cells[4].Value = dados["NomeFantasia"].ToString();
            string _NomeDestinatario = dados["RazaoSocial"].ToString();
            // DBNull reads as an empty string, so the length test is what decides. Example: name
            // "Alfa", trade name "Beta", city "Centro" give "Alfa - Beta - Centro"; an empty trade
            // name gives "Alfa - Centro".
            if (dados["Fantasia"].ToString() != null && dados["Fantasia"].ToString().Length > 0)
            {
                _NomeDestinatario = _NomeDestinatario + " - " + dados["Fantasia"].ToString();
            }
            if (dados["NomeMunicipio"].ToString() != null && dados["NomeMunicipio"].ToString().Length > 0)
            {
                _NomeDestinatario = _NomeDestinatario + " - " + dados["NomeMunicipio"].ToString();
            }

            r.Cells[5].Value = _NomeDestinatario;  
            r.Cells[6].Value = dados["Descricao"].ToString();
            r.Cells[7].Value = dados["ChaveAcessoNFe"].ToString();
            r.Cells[8].Value = dados["NumeroProtocoloNFe"].ToString();
            // The e-mail column shows the recipient address until a send date exists for the mail
            // that applies: authorised without CC-e uses DataEnvioEmail, authorised with CC-e uses
            // DataEnvioEmailCCe, cancelled uses DataEnvioEmailCancelamento.
            r.Cells[9].Value = dados["Email"].ToString();
            if ((dados["CodigoSituacao"].ToString() == "3") & (dados["CodigoEvento"].ToString() == string.Empty) & (dados["DataEnvioEmail"].ToString() != string.Empty))
            {
                r.Cells[9].Value = dados["DataEnvioEmail"].ToString();
            }
            else if ((dados["CodigoSituacao"].ToString() == "3") & (dados["CodigoEvento"].ToString() == "110110") & (dados["DataEnvioEmailCCe"].ToString() != string.Empty))
            {
                r.Cells[9].Value = dados["DataEnvioEmailCCe"].ToString();
            }
            else if ((dados["CodigoSituacao"].ToString() == "6") & (dados["DataEnvioEmailCancelamento"].ToString() != string.Empty))
            {
                r.Cells[9].Value = dados["DataEnvioEmailCancelamento"].ToString();
            }
            r.Cells[10].Value = dados["PermiteExclusao"].ToString();
            r.Cells[11].Value = dados["CodigoSituacao"].ToString();
            // A missing event becomes "0" so Grid_RowPrePaint can parse the cell as an integer.
            r.Cells[12].Value = dados["CodigoEvento"].ToString() == string.Empty ? "0" : dados["CodigoEvento"].ToString();
            r.Cells[13].Value = dados["CodigoCliente"].ToString();
        }

        /// <summary>
        /// Carrega a grade com as notas fiscais eletrônicas
        /// Cada página exibe "LimiteResultadosPorPagina" registros
        /// </summary>
        /// <param name="empresa">Código da empresa (NF-e) que será exibida</param>
        /// <param name="pagina">Página que está se exibindo</param>
        private void CarregaGrid(int empresa, int pagina)
        {
            // The status filter is read outside the try, so a null SelectedValue, as before the
            // status combo is bound, throws to the caller;
            // toolStripComboBoxSituacao_SelectedIndexChanged swallows that, other callers receive
            // it. The value -1 means no status filter.
            var codigoSituacao = (int)toolStripComboBoxSituacao.ComboBox.SelectedValue;
            using (var conn = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    conn.Open();
                    string sql;

                    // Page 1 is simply the newest LimiteResultadosPorPagina rows.
                    if (pagina == 1)
                    {
                        // -- Seleção normal
                        sql = SelectConsultaGrade(LimiteResultadosPorPagina) 
                            + " WHERE PNF.Empresa= " + empresa
                            + (codigoSituacao == -1 ? string.Empty : " AND PNF.CodigoSituacao=" + codigoSituacao)
                            + " ORDER BY PNF.DataHoraGeracao DESC";
                    }
                    else
                    {
                        // - Inverte a ordem
                        sql = SelectConsultaGrade(LimiteResultadosPorPagina * pagina) 
                            + " WHERE PNF.Empresa= " + empresa
                            + (codigoSituacao == -1 ? string.Empty : " AND PNF.CodigoSituacao=" + codigoSituacao);
                        // Later pages take the newest 100×n rows, keep the oldest 100 of those,
                        // and sort them back newest first. Example: page 3 takes 300 rows and
                        // shows rows 201–300. With only 250 rows, page 3 shows rows 151–250,
                        // overlapping page 2, and page 4 would return those same rows again, which
                        // is how btnAvancar detects the end.
                        sql += " ORDER BY PNF.DataHoraGeracao DESC";
                        // - seleciona os últimos "LimiteResultadosPorPagina" resultados
                        sql = "SELECT TOP " + LimiteResultadosPorPagina.ToString() + " * FROM (" + sql + ") AS SUB ORDER BY DataHoraGeracao ASC";
                        // - reordena os resultados da página
                        sql = "SELECT * FROM (" + sql + ") AS SUB2 ORDER BY DataHoraGeracao DESC";
                    }

                    // The grid and UltimaDataHoraGeracao are reset before the query, so a query
                    // returning nothing leaves an empty grid and a null marker while Pagina keeps
                    // its previous value.
                    Grid.Rows.Clear();
                    UltimaDataHoraGeracao = null;
                    OleDbCommand command = new OleDbCommand(sql, conn);
                    OleDbDataReader dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        // Pagina and the back button change only when the requested page has rows.
                        this.Pagina = pagina;
                        this.btnVoltar.Enabled = this.Pagina > 1;
                        // Rows must have DataHoraGeracao set: the first row, the newest, becomes
                        // the refresh timer's starting point, and a null value would make this
                        // cast throw.
                        UltimaDataHoraGeracao = (DateTime)dataReader["DataHoraGeracao"];
                        do
                        {
                            int indice = Grid.Rows.Add();
                            AtualizaLinhaGrade(indice, dataReader);
                        } while (dataReader.Read());
                    }
                    dataReader.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }//Fim catch
                finally
                {
                    conn.Close();
                }
            }//Fim using  
        }//Fim do método

        /// <summary>
        /// Adds invoices newly waiting at status 0 to the top of the grid without reloading it,
        /// raising a balloon for each. Rows added this way lengthen the current page, which can
        /// grow past 100 rows until the next reload.
        /// </summary>
        private void timerAtualizaGrid_Tick(object sender, EventArgs e)
        {
            try
            {
                // - Não atualiza NF-e que não estão na primeira página
                if (this.Pagina > 1) 
                {
                    return;
                }

                // SelectedValue is null while the status combo has no data source or no selection,
                // and the cast below would fail.
                if (toolStripComboBoxSituacao.ComboBox.SelectedValue == null)
                {
                    return;
                }

                // - Só atualiza a grid se a situação for "Todas" (-1) ou 0
                if ((int)toolStripComboBoxSituacao.ComboBox.SelectedValue > 0)
                {
                    return;
                }

                try
                {
                    using (OleDbConnection conexao = Conexao.getInstancia().AbreConexao())
                    {
                        conexao.Open();
                        // Only rows generated after UltimaDataHoraGeracao are fetched, oldest
                        // first, so each one inserted at index 0 lands above the one before. With
                        // no marker, as on an empty grid, every status-0 row of the company is
                        // fetched. The marker is the newest row of any status, so a status-0 row
                        // older than it is not added by the timer.
                        var comando = new OleDbCommand(this.SelectConsultaGrade()                                    // situação 0 Aguardando cálculos/validações/assinatura do arquivo da NF-e/Lote
                            + " WHERE PNF.CodigoSituacao=0 AND PNF.Empresa=" + Conexao.Fn(this.Empresa)
                            + (UltimaDataHoraGeracao.HasValue
                                ? " AND PNF.DataHoraGeracao > " + Conexao.Fdh(UltimaDataHoraGeracao.Value)
                                : "")
                            + " ORDER BY PNF.DataHoraGeracao ASC", conexao);
                        var dr = comando.ExecuteReader();
                        while (dr.Read())
                        {
                            this.Grid.Rows.Insert(0, 1);
                            this.AtualizaLinhaGrade(0, dr);
                            // Advancing the marker row by row means the next tick asks only for
                            // rows newer than the last one added.
                            UltimaDataHoraGeracao = (DateTime)dr["DataHoraGeracao"];
                            Program.Notificacao.ShowBalloonTip(20, "Gerenciador NF-e", "Nota Fiscal " + dr["NotaFiscal"].ToString() + " disponível para validação.", ToolTipIcon.Info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A query error is shown; anything else thrown in this handler is silently
                    // dropped by the outer catch, and the timer keeps ticking.
                    MessageBox.Show(ex.ToString());
                }//Fim catch
            }
            catch (Exception)
            {
            }//Fim catch geral            
        }//Fim do método

        /// <summary>
        /// Reloads from page 1, keeping the current status filter.
        /// </summary>
        private void toolStripButtonAtualizar_Click(object sender, EventArgs e)
        {
            this.CarregaGrid(Empresa, 1);
        }//Fim do método

        /// <summary>
        /// Runs ConsultaSituacao on the worker unless a run is active; its result arrives in
        /// backgroundWorkerConsultaSituacao_RunWorkerCompleted.
        /// </summary>
        private void toolStripButtonConsultarSituacao_Click(object sender, EventArgs e)
        {
            if (!backgroundWorkerConsultaSituacao.IsBusy)
            {
                backgroundWorkerConsultaSituacao.RunWorkerAsync();
            }
        }//Fim do método

        /// <summary>
        /// Makes sure an authorisation or event XML exists on disk. When the file is absent, the
        /// newest stored copy (highest Sequencial) for the current company, number, emission date
        /// and event is written back with the UTF-8 declaration stripped at storage. Returns true
        /// when the file existed or was written, false when no copy is stored or the lookup failed.
        /// Event 0 is the invoice itself and 110110 the correction letter, as stored by
        /// ConsultaSituacao and GerarCartaCorrecao.
        /// </summary>
        private bool AtualizaXmlLocal(string NomeArquivo, long NotaFiscal, DateTime Emissao, int Evento = 0)
        {
            if (!File.Exists(NomeArquivo))
            {
                using (var conn = Conexao.getInstancia().AbreConexao())
                {
                    try
                    {
                        conn.Open();
                        OleDbCommand command = new OleDbCommand(" SELECT "
                            + "   DocumentoXml"
                            + " FROM"
                            + "   XmlAutorizacao"
                            + " WHERE "
                            + "     Empresa=" + Conexao.Fn(this.Empresa)
                            + "   AND NotaFiscal=" + Conexao.Fn(NotaFiscal)
                            + "   AND Emissao=" + Conexao.Fd(Emissao)
                            + "   AND Evento=" + Conexao.Fn(Evento)
                            + " ORDER BY "
                            + "  Sequencial DESC", conn);
                        OleDbDataReader dataReader = command.ExecuteReader();
                        if (dataReader.HasRows && dataReader.Read())
                        {
                            // File.WriteAllText writes UTF-8 without a byte-order mark, which
                            // matches the declaration placed in front.
                            File.WriteAllText(NomeArquivo, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + dataReader["DocumentoXml"].ToString());
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }//Fim catch
                    finally
                    {
                        conn.Close();
                    }
                }//Fim using  
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the DANFE PDF from the XML only when the PDF is absent and the event is 0; for
        /// 110110 nothing is built, so callers such as MontaEmailNFeAutorizada create the CC-e PDF
        /// themselves. An existing PDF is never regenerated here.
        /// </summary>
        private void AtualizaPDFLocal(string NomeArquivoPDF, string NomeArquivoXml, int Evento = 0)
        {
            if (!File.Exists(NomeArquivoPDF))
            {
                // -- Somente a Danfe é gerada aqui
                if (Evento == 110110) //CC-e
                {
                    
                }
                else if (Evento == 0) //Danfe
                {
                    Danfe _danfe = new Danfe(NomeArquivoXml);
                    _danfe.Logotipo = Logotipo;
                    _danfe.GeraPdf();
                    _danfe.Pdf.Save(NomeArquivoPDF);
                }
            }
        }//Fim do método

        /// <summary>
        /// Prints the DANFE of every ticked row. Status text "Autorizada" uses the processed
        /// -procNFe.xml and, if present, the CC-e event file, both restored from the database when
        /// absent; "Gerada" uses the unsigned file in DiretorioNFe; any other status uses the
        /// gerados subfolder of DiretorioNFe. Both PDFs are saved in DiretorioNFeDanfe; "Tela" and
        /// "Impressora" both open them with the shell's default program, while "PDF" only saves
        /// them.
        /// </summary>
        private void toolStripButtonImpressao_Click(object sender, EventArgs e)
        {
            string arquivoXml = "";
            string NotaFiscal = string.Empty;
            string Emissao = string.Empty;
            string Evento = string.Empty;
            string Situacao = string.Empty;
            try
            {
                // With no print mode chosen, SelectedItem is null and ToString throws, so that
                // case lands in the catch below; the warning in the else branch appears only for
                // an item whose text is empty.
                if (toolStripComboBoxDanfe.SelectedItem.ToString() != string.Empty)
                {
                    foreach (DataGridViewRow linha in Grid.Rows)
                    {
                        // EditedFormattedValue reflects a tick not yet committed, so a box just
                        // clicked still counts.
                        if (linha.Cells[0].EditedFormattedValue.ToString() == "True")
                        {
                            string arquivoXmlCCe = string.Empty;
                            NotaFiscal = linha.Cells[1].Value.ToString();
                            Emissao = linha.Cells[2].Value.ToString();
                            Evento = linha.Cells[13].Value.ToString();
                            Situacao = linha.Cells[6].Value.ToString();
                            // The branch follows the description text from the Situacao table, not
                            // the status code, so renaming a description changes which file is
                            // printed.
                            if (Situacao == "Autorizada")
                            {
                                arquivoXml = DiretorioNFeProcessado.ToString() + linha.Cells[7].Value.ToString() + "-procNFe.xml";
                                arquivoXmlCCe = DiretorioNFeProcessado.ToString() + "110110-" + linha.Cells[7].Value.ToString() + "-procEventoNfe.xml";

                                AtualizaXmlLocal(arquivoXml, Convert.ToInt32(NotaFiscal), Convert.ToDateTime(Emissao), 0);
                                AtualizaXmlLocal(arquivoXmlCCe, Convert.ToInt32(NotaFiscal), Convert.ToDateTime(Emissao), 110110);
                            }
                            else if (Situacao == "Gerada")
                            {
                                arquivoXml = DiretorioNFe.ToString() + "NFe" + linha.Cells[7].Value.ToString() + ".xml";
                            }
                            else
                            {
                                // validada
                                arquivoXml = DiretorioNFe.ToString() + "gerados\\NFe" + linha.Cells[7].Value.ToString() + ".xml";
                            }

                            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                            Danfe _danfe = new Danfe(arquivoXml);
                            _danfe.Logotipo = Logotipo;
                            _danfe.GeraPdf();
                            CCe _CartaCorrecao = new CCe();

                            // For rows that are not "Autorizada" the CC-e path stays empty,
                            // File.Exists returns false, and no correction letter is drawn.
                            if (File.Exists(arquivoXmlCCe))
                            {
                                _CartaCorrecao.Logotipo = Logotipo;
                                _CartaCorrecao.GeraPdf(arquivoXml, arquivoXmlCCe);
                            }

                            string _arquivoPdf = DiretorioNFeDanfe.ToString() + "Danfe_" + linha.Cells[1].Value.ToString() + ".pdf";
                            string _arquivoTextoCorrecao = DiretorioNFeDanfe.ToString() + "CCe_" + linha.Cells[1].Value.ToString() + ".pdf";
                            _danfe.Pdf.Save(_arquivoPdf);
                            // The CC-e PDF is saved only when a correction letter was drawn above.
                            if (_CartaCorrecao.Pdf != null)
                            {
                                _CartaCorrecao.Pdf.Save(_arquivoTextoCorrecao);
                            }
                            
                            switch (toolStripComboBoxDanfe.SelectedItem.ToString())
                            {
                                case "Tela":
                                    #region VERDADEIRO TELA

                                    if (File.Exists(_arquivoPdf))
                                    {
                                        Process.Start(_arquivoPdf);
                                    }
                                    // Any CCe_{number}.pdf already in the folder is opened,
                                    // including one saved by an earlier run.
                                    if (File.Exists(_arquivoTextoCorrecao))
                                    {
                                        Process.Start(_arquivoTextoCorrecao);
                                    }
                                    break;

                                #endregion VERDADEIRO TELA

                                case "Impressora":
                                    #region VERDADEIRO IMPRESSORA

                                    if (File.Exists(_arquivoPdf))
                                    {
                                        Process.Start(_arquivoPdf);
                                    }
                                    if ((File.Exists(_arquivoTextoCorrecao)))
                                    {
                                        Process.Start(_arquivoTextoCorrecao);
                                    }
                                    break;
                                #endregion VERDADEIRO IMPRESSORA
                            }//Fim switch
                        }//Fim if
                    }//Fim foreach
                }//Fim if
                else
                {
                    MessageBox.Show("Selecione uma opção para impressão.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }//Fim try
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
        }//Fim do método

        /// <summary>
        /// Deletes each ticked invoice whose status allows it, PermiteExclusao "S" as loaded from
        /// the Situacao table, after a confirmation per invoice; other ticked invoices get a
        /// message naming their status.
        /// </summary>
        private void toolStripButtonExcluir_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < Grid.Rows.Count; i++)
                {
                    DataGridViewRow linha = Grid.Rows[i];
                    if (linha.Cells[0].EditedFormattedValue.ToString() == "True")
                    {
                        if (linha.Cells["PermiteExclusao"].Value.ToString() == "S")// PermiteExclusao por SituacaoNFe
                        {
                            if (MessageBox.Show("Deseja excluir a NF-e " + linha.Cells[1].Value.ToString() + "?", "Atenção!", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                this.ExcluirNFe(linha.Cells["ChaveAcessoNFe"].Value.ToString());
                            }
                        }
                        else
                        {
                            MessageBox.Show("Não é permitida a exclusão de NF-e com situação: " + linha.Cells["Situacao"].Value.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                    }//Fim if
                }//Fim foreach
            }//Fim try
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível excluir a nota fiscal, tente novamente. Detalhes:" + ex.ToString(), "Emissor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }//Fim do método

        /// <summary>
        /// Removes an invoice of the current company, found by access key, from Cobranca,
        /// Destinatario, Emitente, Produto, Total, Transporte, Observacao, ProcessamentoNFe and
        /// Identificacao, each with its own DELETE and no transaction, so an error part-way leaves
        /// the earlier tables already emptied. ErroNFe, RegistroEvento and XmlAutorizacao rows are
        /// not touched here. The grid is reloaded after the deletes.
        /// </summary>
        private void ExcluirNFe(string wChaveAcessoNFe)
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    DateTime dataEmissao = new DateTime(); ;
                    OleDbCommand commandProcessamentoNFe = new OleDbCommand("SELECT Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroLoteEnvio, NumeroReciboNFe FROM ProcessamentoNFe WHERE Empresa = " + Empresa + " AND ChaveAcessoNFe=" + Conexao.Fs(wChaveAcessoNFe), bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            // Every DELETE keys on company, number and emission date from this
                            // row, the three-part key shared by all these tables.
                            dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());

                            OleDbCommand commandCobranca = new OleDbCommand("DELETE FROM Cobranca WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandCobranca.ExecuteNonQuery();

                            OleDbCommand commandDestinatario = new OleDbCommand("DELETE FROM Destinatario WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandDestinatario.ExecuteNonQuery();

                            OleDbCommand commandEmitente = new OleDbCommand("DELETE FROM Emitente WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandEmitente.ExecuteNonQuery();

                            OleDbCommand commandProduto = new OleDbCommand("DELETE FROM Produto WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandProduto.ExecuteNonQuery();

                            OleDbCommand commandTotal = new OleDbCommand("DELETE FROM Total WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandTotal.ExecuteNonQuery();

                            OleDbCommand commandTransporte = new OleDbCommand("DELETE FROM Transporte WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandTransporte.ExecuteNonQuery();

                            OleDbCommand commandObservacao = new OleDbCommand("DELETE FROM Observacao WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandObservacao.ExecuteNonQuery();

                            OleDbCommand commandProcessamentoNFeDelete = new OleDbCommand("DELETE FROM ProcessamentoNFe WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandProcessamentoNFeDelete.ExecuteNonQuery();

                            OleDbCommand commandIdentificacao = new OleDbCommand("DELETE FROM Identificacao WHERE Empresa=" + dataReaderProcessamentoNFe["Empresa"]
                                + " AND NotaFiscal=" + dataReaderProcessamentoNFe["NotaFiscal"]
                                + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                            commandIdentificacao.ExecuteNonQuery();

                            CarregaGrid(Empresa, Pagina);
                        }//Fim while
                    }//Fim if
                    dataReaderProcessamentoNFe.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }//Fim catch
                finally
                {
                    bancoNFe.Close();
                }
            }//Fim using
        }//Fim do método

        /// <summary>
        /// Cancels each ticked invoice that has an access key and a protocol. It refuses when more
        /// than DiasValidadeCancelamento days have passed since authorisation, otherwise asks for
        /// confirmation and a justification, cleans the text and calls Cancelamento; its result
        /// decides between the success message, an error message, or nothing.
        /// </summary>
        private void toolStripButtonCancelarNFe_Click(object sender, EventArgs e)
        {
            string _retornoCancelamento = "";
            string _justificativa = "";
            for (int i = 0; i < Grid.Rows.Count; i++)
            {
                DataGridViewRow linha = Grid.Rows[i];
                if (linha.Cells[0].EditedFormattedValue.ToString() == "True")
                {
                    if (linha.Cells["ChaveAcessoNFe"].Value.ToString().Length > 0 && linha.Cells["Protocolo"].Value.ToString().Length > 0)
                    {
                        DateTime dataAutorizacao = Convert.ToDateTime(linha.Cells["DataAutorizacao"].Value.ToString());
                        TimeSpan intervaloTime = (DateTime.Now - dataAutorizacao);
                        // The window is measured in hours. Example: 7 days allow 168 hours; an
                        // invoice authorised 170 hours ago is refused, one authorised 160 hours
                        // ago is offered.
                        if (intervaloTime.TotalHours > this.DiasValidadeCancelamento * 24)
                        {
                            MessageBox.Show("Data de autorização da NF-e é superior a " + DiasValidadeCancelamento + " dias.\r\nConsulte a legislação estadual sobre a possibilidade de cancelamento.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        }
                        else
                        {
                            _retornoCancelamento = "";
                            if (MessageBox.Show("Deseja cancelar a NF-e " + linha.Cells["NotaFiscal"].Value.ToString() + "?", "Atenção!", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                _justificativa = InputBox.Show("Cancelamento NFe", "Informe a justificativa do cancelamento (no mínimo 15 caracteres)");
                                // Accents are replaced, characters outside the allowed XML set
                                // become spaces, and outer whitespace is trimmed, in that order,
                                // so an accented letter survives as its plain form instead of
                                // becoming a space.
                                _justificativa = this.TrimAllWhitespace(this.RemoveCaracteresInvalidosXml(this.RemoveAcentos(_justificativa)));
                                // A result of "cancel" is handled like an empty answer, and
                                // nothing is sent.
                                if (_justificativa != "" && _justificativa != "cancel")
                                {
                                    // The cleaned text needs 16 or more characters; exactly 15 is
                                    // rejected.
                                    if (_justificativa.Length > 15)
                                    {
                                        _retornoCancelamento = this.Cancelamento(linha.Cells[7].Value.ToString(), linha.Cells[8].Value.ToString(), _justificativa.ToString(), int.Parse(linha.Cells[1].Value.ToString()), Convert.ToDateTime(linha.Cells[2].Value.ToString()));
                                    }
                                    else
                                    {
                                        MessageBox.Show("A justificativa deve conter mais de 15 caracteres.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        _retornoCancelamento = "Erro na justificativa.";
                                    }
                                }
                            }
                            else
                            {
                                _justificativa = "cancel";
                            }
                            // An empty result means the user declined, gave no text, or
                            // Cancelamento hit an exception it already reported; none of these
                            // shows a second message.
                            if (_retornoCancelamento != "" && _retornoCancelamento != "ok")
                            {
                                MessageBox.Show("Erro no evento de cancelamento:\r\n" + _retornoCancelamento.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            }
                            else if (_retornoCancelamento == "ok")
                            {
                                MessageBox.Show("NF-e " + linha.Cells[1].Value.ToString() + " cancelada com sucesso.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Não é permitida o cancelamento de NF-e com situação: " + linha.Cells["Situacao"].Value.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    }
                }
            }//Fim foreach
        }//Fim do método

        private void toolStripButtonAssinarValidar_Click(object sender, EventArgs e)
        {
            Validacao();
        }//Fim do método

        private void toolStripButtonTransmitir_Click(object sender, EventArgs e)
        {
            GerarLote();
        }//Fim do método

        /// <summary>
        /// Reloads the current page with the new filter. Exceptions are ignored, which covers a
        /// call made while the combo is still being bound. The page number is kept, so a filter
        /// with fewer pages can give an empty grid.
        /// </summary>
        private void toolStripComboBoxSituacao_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                CarregaGrid(Empresa, Pagina);
            }
            catch (Exception)
            {
            }
        }//Fim do método

        /// <summary>
        /// Starts the status query on each tick unless a run is already active.
        /// </summary>
        private void timerIniciaThread_Tick(object sender, EventArgs e)
        {
            if (!backgroundWorkerConsultaSituacao.IsBusy)
            {
                backgroundWorkerConsultaSituacao.RunWorkerAsync();
            }
        }//Fim do método

        /// <summary>
        /// Colours a row by its status code in cell 11: red for 4, silver for 6, dark cyan for 7,
        /// and otherwise green when cell 12 holds the CC-e code 110110. Both cells are parsed as
        /// integers; AtualizaLinhaGrade writes "0" for a missing event so cell 12 always parses. A
        /// cancelled invoice with a correction letter stays silver.
        /// </summary>
        private void Grid_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;

            int _codigoSituacao = int.Parse(dgv.Rows[e.RowIndex].Cells[11].Value.ToString());
            if (_codigoSituacao == 4) //Não autorizada
            {
                dgv.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.Red;
            }
            else if (_codigoSituacao == 6) //Cancelada
            {
                dgv.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.Silver;
            }
            else if (_codigoSituacao == 7) //Denegada
            {
                dgv.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.DarkCyan;
            }
            else if (int.Parse(dgv.Rows[e.RowIndex].Cells[12].Value.ToString()) == 110110)
            {
                dgv.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.Green;
            }
        }

        //Thread que verifica situações (processando / autorizada)
        private void backgroundWorkerConsultaSituacao_DoWork(object sender, DoWorkEventArgs e)
        {
            // The short pause comes before the query; the boolean result reaches
            // RunWorkerCompleted through e.Result.
            System.Threading.Thread.Sleep(500);
            bool _RetornoThreadConsultaSituacao = ConsultaSituacao();
            e.Result = _RetornoThreadConsultaSituacao;
        }//Fim do método

        /// <summary>
        /// Runs on the UI thread after the query. When ConsultaSituacao returned false it shows the
        /// newest ErroNFe entry, taken across all companies, in an errors window and hides the mail
        /// icon; the grid is reloaded in every case.
        /// </summary>
        private void backgroundWorkerConsultaSituacao_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result holds the boolean set in DoWork; it is turned to text and parsed back.
            if (bool.Parse(e.Result.ToString()) == false)
            {
                using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
                {
                    try
                    {
                        bancoNFe.Open();
                        OleDbCommand commandErroNFe = new OleDbCommand("SELECT TOP 1 Data, Descricao, NotaFiscal, Emissao FROM ErroNFe ORDER BY ErroNFe.Data DESC;", bancoNFe);
                        OleDbDataReader dataReaderErroNFe = commandErroNFe.ExecuteReader();
                        if (dataReaderErroNFe.HasRows == true)
                        {
                            while (dataReaderErroNFe.Read())
                            {
                                string _retornoErroNFe = "Nota Fiscal: " + dataReaderErroNFe["NotaFiscal"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nEmissão: " + dataReaderErroNFe["Emissao"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nErro: " + dataReaderErroNFe["Descricao"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nData: " + dataReaderErroNFe["Data"].ToString();
                                this.Erros(_retornoErroNFe.ToString(), "", "", "");
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        bancoNFe.Close();
                        toolStripStatusSendMail.Visible = false;
                    }
                }//Fim using
            }
            this.CarregaGrid(Empresa, Pagina);
        }//Fim do método

        /// <summary>
        /// Shows details for the double-clicked row: for status 4 or 7, every ErroNFe entry of that
        /// invoice, newest first, each in its own errors window; for status 6, the cancellation
        /// data in a message box. Other statuses and the header row do nothing. The invoice is
        /// matched on the currently selected company.
        /// </summary>
        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                return;
            }
            int _codigoSituacao = int.Parse(Grid[11, e.RowIndex].Value.ToString());
            int _NumeroNotaFiscal = int.Parse(Grid[1, e.RowIndex].Value.ToString());
            int _EmpresaNF = Empresa;
            DateTime dataEmissao = Convert.ToDateTime(Grid[2, e.RowIndex].Value.ToString());
            if (_codigoSituacao == 4 || _codigoSituacao == 7) //Denegada, Não Autorizada
            {
                using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
                {
                    try
                    {
                        bancoNFe.Open();
                        OleDbCommand commandErroNFe = new OleDbCommand("SELECT Data, Descricao, NotaFiscal, Emissao FROM ErroNFe WHERE NotaFiscal=" + _NumeroNotaFiscal + " AND Emissao=" + Conexao.Fd(dataEmissao) + " AND Empresa=" + _EmpresaNF + " ORDER BY ErroNFe.Data DESC;", bancoNFe);
                        OleDbDataReader dataReaderErroNFe = commandErroNFe.ExecuteReader();
                        if (dataReaderErroNFe.HasRows == true)
                        {
                            while (dataReaderErroNFe.Read())
                            {
                                string _retornoErroNFe = "Nota Fiscal: " + dataReaderErroNFe["NotaFiscal"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nEmissão: " + dataReaderErroNFe["Emissao"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nErro: " + dataReaderErroNFe["Descricao"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nData: " + dataReaderErroNFe["Data"].ToString();
                                this.Erros(_retornoErroNFe.ToString(), "", "", "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Não foi possível carregar os dados da NF-e: " + _NumeroNotaFiscal.ToString() + "\r\nDetalhes: " + ex.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                    finally
                    {
                        bancoNFe.Close();
                    }
                }//Fim using

            }//Fim if
            else if (_codigoSituacao == 6)
            {
                using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
                {
                    try
                    {
                        bancoNFe.Open();
                        OleDbCommand commandErroNFe = new OleDbCommand("SELECT NotaFiscal, Emissao, NumeroProtocoloCancelamento, JustificativaCancelamento, DataCancelamento, DataEnvioEmailCancelamento FROM ProcessamentoNFe WHERE NotaFiscal=" + _NumeroNotaFiscal
                            + " AND Emissao=" + Conexao.Fd(dataEmissao)
                            + " AND Empresa=" + _EmpresaNF, bancoNFe);
                        OleDbDataReader dataReaderErroNFe = commandErroNFe.ExecuteReader();
                        if (dataReaderErroNFe.HasRows == true)
                        {
                            while (dataReaderErroNFe.Read())
                            {
                                string _retornoErroNFe = "Nota Fiscal: " + dataReaderErroNFe["NotaFiscal"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nEmissão: " + dataReaderErroNFe["Emissao"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\n\r\nJustificativa: " + dataReaderErroNFe["JustificativaCancelamento"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nProtocolo de cancelamento: " + dataReaderErroNFe["NumeroProtocoloCancelamento"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nData cancelamento: " + dataReaderErroNFe["DataCancelamento"].ToString();
                                _retornoErroNFe = _retornoErroNFe + "\r\nData de envio do e-mail de cancelamento: " + dataReaderErroNFe["DataEnvioEmailCancelamento"].ToString();
                                MessageBox.Show(_retornoErroNFe.ToString(), "Dados do cancelamento");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Não foi possível carregar os dados da NF-e: " + _NumeroNotaFiscal.ToString() + "\r\nDetalhes: " + ex.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                    finally
                    {
                        bancoNFe.Close();
                    }
                }//Fim using
            }//Fim else if
        }//Fim do método

        /// <summary>
        /// Returns true when the company row has EnviarEmailNFe='S'. Exceptions are not caught here
        /// and reach the caller.
        /// </summary>
        private bool EnvioEmail(int empresa)
        {
            bool retorno;
            OleDbConnection Conn = null;
            try
            {
                string selectSql;
                Conn = Conexao.getInstancia().AbreConexao();

                selectSql = "SELECT Empresa.EnviarEmailNFe";
                selectSql += " FROM Empresa";
                selectSql += " WHERE ( ((Empresa.Empresa)=" + empresa + ") AND ((EnviarEmailNFe)='S') );";

                Conn.Open();
                OleDbCommand command = new OleDbCommand(selectSql, Conn);
                OleDbDataReader dataReader = command.ExecuteReader();
                if (dataReader.HasRows == true)
                {
                    retorno = true;
                }
                else
                {
                    retorno = false;
                }
                dataReader.Close();
            }
            finally
            {
                Conn.Close();
            }
            return retorno;
        }//Fim do método

        /// <summary>
        /// The mail icon shown here is hidden again in
        /// backgroundWorkerEnviaEmail_RunWorkerCompleted.
        /// </summary>
        private void toolStripButtonEnviaEmail_Click(object sender, EventArgs e)
        {
            if (!backgroundWorkerEnviaEmail.IsBusy)
            {
                toolStripStatusSendMail.Visible = true;
                backgroundWorkerEnviaEmail.RunWorkerAsync();
            }
        }//Fim do método

        private void backgroundWorkerEnviaEmail_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            // EnviaEmail reads the grid's check boxes from within this worker call.
            EnviaEmail();
        }//Fim do método

        private void backgroundWorkerEnviaEmail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            toolStripStatusSendMail.Visible = false;
        }//Fim do método

        /// <summary>
        /// Builds a SQL fragment selecting the ticked invoices by number and emission date, ready
        /// to append to a WHERE clause. Example: numbers 10 and 12 ticked give " AND
        /// ((ProcessamentoNFe.NotaFiscal=10 AND ProcessamentoNFe.Emissao=…) OR
        /// (ProcessamentoNFe.NotaFiscal=12 AND …))"; with nothing ticked the result is empty and
        /// adds nothing.
        /// </summary>
        private string ListaNotasSelecionadas()
        {
            string retorno = string.Empty;
            foreach (DataGridViewRow linha in Grid.Rows)
            {
                if ((bool)((DataGridViewCheckBoxCell)linha.Cells[0]).EditedFormattedValue)
                {
                    if (retorno == string.Empty)
                    {
                        retorno = " AND (";
                    }
                    else
                    {
                        retorno += " OR "; ;
                    }
                    DateTime dataEmissao = new DateTime();
                    dataEmissao = DateTime.Parse(linha.Cells[2].Value.ToString());
                    retorno += "(ProcessamentoNFe.NotaFiscal=" + linha.Cells[1].Value.ToString() + " AND ProcessamentoNFe.Emissao=" + Conexao.Fd(dataEmissao) + ")";
                }
            }//Fim foreach
            if (retorno != string.Empty)
            {
                retorno += ")";
            }
            return retorno;
        }//Fim do método

        /// <summary>
        /// Sends mails either for the ticked rows or, when none is ticked, for every pending mail
        /// of the current company from the last month. Failures of single invoices are collected
        /// and shown together at the end, so one bad address does not stop the rest.
        /// </summary>
        private void EnviaEmail()
        {
            try
            {
                string arquivos = string.Empty;
                Boolean foiSelecionado = false;
                foreach (DataGridViewRow linha in Grid.Rows)
                {
                    if ((bool)((DataGridViewCheckBoxCell)linha.Cells[0]).EditedFormattedValue)
                    {
                        foiSelecionado = true;
                        try
                        {
                            string _ChaveAcessoNFe = linha.Cells[7].Value.ToString();
                            this.EnviaEmailNFe(_ChaveAcessoNFe);
                        }
                        catch (System.Net.Mail.SmtpException ex)
                        {
                            arquivos = arquivos + "N.fiscal " + linha.Cells[1].Value.ToString() + ", motivo " + ex.Message + Environment.NewLine + Environment.NewLine;
                        }
                        catch (Exception ex)
                        {
                            arquivos = arquivos + "N.fiscal " + linha.Cells[1].Value.ToString() + ", motivo " + ex.Message + Environment.NewLine + Environment.NewLine;
                        }
                    }
                }

                if (!foiSelecionado)
                {
                    using (var conn = Conexao.getInstancia().AbreConexao())
                    {
                        conn.Open();

                        // The window starts one month before the current moment.
                        DateTime DataMinimaEmissao = System.DateTime.Now.AddMonths(-1); //do último mês

                        // A mail is pending when its send date is null and the invoice was
                        // authorised within the month, or is authorised with a correction letter
                        // registered within the month, or was cancelled within the month. Rows
                        // whose recipient e-mail is null, "." or the invalid-address placeholder
                        // are left out, and DISTINCT collapses the extra rows the event join can
                        // produce.
                        string SelectSQL = "SELECT DISTINCT PNF.NotaFiscal,PNF.ChaveAcessoNFe,PNF.DataHoraGeracao FROM ((" +
                        "ProcessamentoNFe AS PNF " +
                        "INNER JOIN Destinatario AS DST ON DST.Empresa=PNF.Empresa AND DST.NotaFiscal=PNF.NotaFiscal AND DST.Emissao=PNF.Emissao) " +
                        "LEFT JOIN RegistroEvento AS EVT ON EVT.Empresa=PNF.Empresa AND EVT.NotaFiscal=PNF.NotaFiscal AND EVT.Emissao=PNF.Emissao) " +
                        "WHERE PNF.Empresa=" + Conexao.Fn(Empresa) + " AND ( " +
                        "(PNF.DataEnvioEmail IS NULL AND PNF.CodigoSituacao=3 AND PNF.DataAutorizacaoNFe>=" + Conexao.Fd(DataMinimaEmissao) + ") OR " +
                        "(PNF.DataEnvioEmailCCe IS NULL AND PNF.CodigoSituacao=3 AND EVT.CodigoEvento=110110 AND EVT.Data>=" + Conexao.Fd(DataMinimaEmissao) + ") OR " +
                        "(PNF.DataEnvioEmailCancelamento IS NULL AND PNF.CodigoSituacao=6 AND PNF.DataCancelamento>=" + Conexao.Fd(DataMinimaEmissao) + ") )" +
                        " AND NOT DST.Email IS NULL AND DST.Email<>'E-mail inválido ou não informado.'  AND DST.Email<>'.'"
                        + " ORDER BY PNF.DataHoraGeracao ASC";

                        var dr = Conexao.Busca(SelectSQL, conn);
                        while (dr.Read())
                        {
                            try
                            {
                                string _ChaveAcessoNFe = dr["ChaveAcessoNFe"].ToString();
                                this.EnviaEmailNFe(_ChaveAcessoNFe);
                            }
                            catch (System.Net.Mail.SmtpException ex)
                            {
                                arquivos = arquivos + "N.fiscal " + dr["NotaFiscal"].ToString() + ", motivo " + ex.Message + Environment.NewLine + Environment.NewLine;
                            }
                            catch (Exception ex)
                            {
                                arquivos = arquivos + "N.fiscal " + dr["NotaFiscal"].ToString() + ", motivo " + ex.Message + Environment.NewLine + Environment.NewLine;
                            }
                        }
                    }
                }

                if (arquivos.Length > 0)
                {
                    MessageBox.Show("Ocorreram erros no envio do(s) email(s)" + Environment.NewLine + arquivos, "BrateNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "BrateNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }//Fim do método

        /// <summary>
        /// Sends the mail that fits the invoice's status to the recipient addresses and, when the
        /// company enables them, the carrier's and the accountant's. Status 3 sends the
        /// authorisation mail and status 6 the cancellation mail; other statuses send nothing. Send
        /// dates are written only when EnviaMensagem reports success, which is what takes an
        /// invoice off EnviaEmail's pending list. SMTP and other errors are not caught here and
        /// reach the caller.
        /// </summary>
        private void EnviaEmailNFe(string chaveAcessoNFe)
        {
            char[] separador = new char[] { ',', ';' };

            using (var conn = Conexao.getInstancia().AbreConexao())
            {
                conn.Open();
                string QuerySQL = "SELECT PNF.Empresa,PNF.NotaFiscal,PNF.Emissao,PNF.CodigoSituacao,PNF.ChaveAcessoNFe,PNF.DataEnvioEmail,DST.Email AS EmailDestinatario,DST.RazaoSocial AS DestinatarioRazaoSocial,EMP.EnviarEmailNFe,EMP.RazaoSocial,EMP.HostSmtp,EMP.EmailRemetente,EMP.EmailSenha,EMP.EmailPorta,EMP.EmailAutenticacaoSSL,EMP.EnviarEmailContador,EMP.EmailContador,EMP.EnviarEmailTransportadora,EMP.EnviarEmailBoleto,EMP.ConfirmacaoLeitura,EMP.EmailUsuario,TRP.Email AS EmailTransportadora,TRP.RazaoSocial AS RazaoSocialTransportadora,EVT.CodigoEvento "
                    + " FROM ((((ProcessamentoNFe AS PNF "
                    + " INNER JOIN Destinatario AS DST ON DST.Empresa=PNF.Empresa AND DST.NotaFiscal=PNF.NotaFiscal AND DST.Emissao=PNF.Emissao)"
                    + " INNER JOIN Empresa AS EMP ON EMP.Empresa=PNF.Empresa)"
                    + " LEFT JOIN Transporte AS TRP ON TRP.Emissao=PNF.Emissao AND TRP.NotaFiscal=PNF.NotaFiscal AND TRP.Empresa=PNF.Empresa)"
                    + " LEFT JOIN RegistroEvento AS EVT ON EVT.Empresa=PNF.Empresa AND EVT.NotaFiscal=PNF.NotaFiscal AND EVT.Emissao=PNF.Emissao) "
                    + " WHERE PNF.ChaveAcessoNFe=" + Conexao.Fs(chaveAcessoNFe);
                var dr = Conexao.Busca(QuerySQL, conn);
                // Only the first row is read; with several events joined, CodigoEvento comes from
                // whichever row the database returns first.
                if (!dr.Read())
                {
                    throw new Exception("Nota fiscal inexistente");
                }
                long NotaFiscal = long.Parse(dr["NotaFiscal"].ToString());
                int CodigoSituacao = int.Parse(dr["CodigoSituacao"].ToString());
                DateTime Emissao = DateTime.Parse(dr["Emissao"].ToString());

                // A company without EnviarEmailNFe='S' returns quietly, so callers record neither
                // a failure nor a send date.
                if (dr["EnviarEmailNFe"].ToString() != "S")
                {
                    // Não configurado para envio de email
                    return;
                }

                // Emitente
                EmailEmitente emitente = new EmailEmitente();
                emitente.Email = dr["EmailRemetente"].ToString();
                emitente.Senha = dr["EmailSenha"].ToString();
                // EmailUsuario replaces the login name only when it is present and non-empty;
                // otherwise EmailEmitente keeps its own default.
                if (!dr.IsDBNull(dr.GetOrdinal("EmailUsuario")) && dr["EmailUsuario"].ToString() != string.Empty)
                {
                    emitente.Usuario = dr["EmailUsuario"].ToString();
                }
                emitente.Nome = dr["RazaoSocial"].ToString();
                emitente.HostSmtp = dr["HostSmtp"].ToString();
                // The port column is cast directly, so it must be an integer field and not null.
                emitente.Porta = (int)dr["EmailPorta"];
                // Boolean columns read as "True" or "False", hence the lower-case comparison.
                emitente.AutenticacaoSSL = (dr["EmailAutenticacaoSSL"].ToString().ToLower() == "true");
                emitente.TimeOut = EmailTimeOut;

                // Destinatários
                string[] emailsDestinatario = dr["EmailDestinatario"].ToString().Trim().Split(separador, StringSplitOptions.RemoveEmptyEntries);
                // Address lists may separate entries with commas or semicolons, and empty pieces
                // are dropped. Example: "x;y," yields two recipients, x and y.
                List<EmailDestinatario> destinatarios = new List<EmailDestinatario>();
                foreach (string email in emailsDestinatario)
                {
                    destinatarios.Add(new EmailDestinatario(email));
                }

                // - Empresa de Transportes
                if (dr["EnviarEmailTransportadora"].ToString() == "S")
                {
                    string[] emailsTransportadora = dr["EmailTransportadora"].ToString().Split(separador, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string email in emailsTransportadora)
                    {
                        destinatarios.Add(new EmailDestinatario(email));
                    }
                }

                // - Cópia para o contador
                if (dr["EnviarEmailContador"].ToString() == "S")
                {
                    string[] emailsContador = dr["EmailContador"].ToString().Split(separador, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string email in emailsContador)
                    {
                        destinatarios.Add(new EmailDestinatario(email));
                    }
                }

                // - Monta o email da NF-e
                if (CodigoSituacao == 3)
                {
                    // NF-e Autorizada
                    if (this.MontaEmailNFeAutorizada(dr).EnviaMensagem(emitente, destinatarios))
                    {
                        // Registra o envio bem sucedido
                        Conexao.Executa("UPDATE ProcessamentoNFe SET DataEnvioEmail=" + Conexao.Fdh(System.DateTime.Now) + " WHERE ChaveAcessoNFe=" + Conexao.Fs(chaveAcessoNFe), conn);
                        // A correction letter's mail goes out inside the authorisation mail, so
                        // both dates are set together.
                        if (dr["CodigoEvento"].ToString() == "110110") //CC-e
                        {
                            Conexao.Executa("UPDATE ProcessamentoNFe SET DataEnvioEmailCCe=" + Conexao.Fdh(System.DateTime.Now) + " WHERE ChaveAcessoNFe=" + Conexao.Fs(chaveAcessoNFe), conn);
                        }
                    }
                }
                else if (CodigoSituacao == 6) //CodigoSituacao=6 (Cancelada))
                {
                    // NF-e Cancelada
                    if (this.MontaEmailNFeCancelada(dr).EnviaMensagem(emitente, destinatarios))
                    {
                        // Registra o envio bem sucedido
                        Conexao.Executa("UPDATE ProcessamentoNFe SET DataEnvioEmailCancelamento=" + Conexao.Fdh(System.DateTime.Now) + " WHERE ChaveAcessoNFe=" + Conexao.Fs(chaveAcessoNFe), conn);
                    }
                }
            }
        }//Fim do método

        /// <summary>
        /// Assembles the authorisation mail: makes sure the -procNFe.xml and DANFE PDF exist,
        /// restoring the XML from the database and building the PDF when absent, and attaches both.
        /// When a correction letter exists it also restores its XML, builds CCe_{number}.pdf if
        /// absent and attaches both; with EnviarEmailBoleto='S' it attaches Boleto_{number}.pdf
        /// when that file exists. Subject and body carry issuer, number and access key.
        /// </summary>
        private EmailMensagem MontaEmailNFeAutorizada(System.Data.OleDb.OleDbDataReader rs)
        {
            EmailMensagem Mensagem = new EmailMensagem();
            Mensagem.ConfirmacaoLeitura = rs["ConfirmacaoLeitura"].ToString() == "S";

            long NotaFiscal = long.Parse(rs["NotaFiscal"].ToString());
            DateTime Emissao = DateTime.Parse(rs["Emissao"].ToString());
            string arquivoXml = DiretorioNFeProcessado.ToString() + rs["ChaveAcessoNFe"].ToString() + "-procNFe.xml";
            string arquivoPdf = DiretorioNFeDanfe.ToString() + "Danfe_" + rs["NotaFiscal"].ToString() + ".pdf";
            AtualizaXmlLocal(arquivoXml, NotaFiscal, Emissao, 0);
            AtualizaPDFLocal(arquivoPdf, arquivoXml, 0);

            Mensagem.Anexos.Add(arquivoXml);
            Mensagem.Anexos.Add(arquivoPdf);

            if (rs["CodigoEvento"].ToString() == "110110") //CC-e
            {
                string arquivoXmlCCe = DiretorioNFeProcessado.ToString() + "110110-" + rs["ChaveAcessoNFe"].ToString() + "-procEventoNfe.xml";
                string arquivoTextoCorrecao = DiretorioNFeDanfe.ToString() + "CCe_" + rs["NotaFiscal"].ToString() + ".pdf";
                AtualizaXmlLocal(arquivoXmlCCe, NotaFiscal, Emissao, 110110);
                if (!File.Exists(arquivoTextoCorrecao))
                {
                    CCe _CartaCorrecao = new CCe();
                    _CartaCorrecao.Logotipo = Logotipo;
                    _CartaCorrecao.GeraPdf(arquivoXml, arquivoXmlCCe);
                    _CartaCorrecao.Pdf.Save(arquivoTextoCorrecao);
                }
                Mensagem.Anexos.Add(arquivoXmlCCe);
                Mensagem.Anexos.Add(arquivoTextoCorrecao);
            }

            if (rs["EnviarEmailBoleto"].ToString() == "S")
            {
                // -- Envia o boleto bancário
                if (File.Exists(DiretorioNFeBoleto.ToString() + "Boleto_" + rs["NotaFiscal"].ToString() + ".pdf"))
                {
                    Mensagem.Anexos.Add(DiretorioNFeBoleto.ToString() + "Boleto_" + rs["NotaFiscal"].ToString() + ".pdf");
                }
            }
            Mensagem.Assunto = "NF-e nro " + rs["NotaFiscal"].ToString() + " de  " + rs["RazaoSocial"].ToString();

            // Texto do email
            var mensagemSb = new System.Text.StringBuilder();

            mensagemSb.Append("Emitente: " + rs["RazaoSocial"].ToString() + Environment.NewLine);
            mensagemSb.Append("NF-e: " + rs["NotaFiscal"].ToString() + Environment.NewLine);
            mensagemSb.Append("Chave: " + rs["ChaveAcessoNFe"].ToString() + Environment.NewLine);
            mensagemSb.Append("Link para consulta: http://www.sefaz.rs.gov.br/NFE/NFE-COM.aspx" + Environment.NewLine);
            mensagemSb.Append("E-mail: " + rs["EmailDestinatario"].ToString() + Environment.NewLine);

            mensagemSb.Append(Environment.NewLine);
            mensagemSb.Append(Environment.NewLine);
            mensagemSb.Append("Mensagem gerada automaticamente por WeldeVio - Fornecedor Exemplo - www.ralneria.com.br" + Environment.NewLine);
            Mensagem.Mensagem = mensagemSb.ToString();

            return Mensagem;
        }//Fim do método

        /// <summary>
        /// Assembles the cancellation mail with the same body lines and a marked subject, attaching
        /// 110111-{key}-procEventoNfe.xml from DiretorioNFeProcessado by path; unlike the
        /// authorisation mail, this file is not restored from XmlAutorizacao here.
        /// </summary>
        private EmailMensagem MontaEmailNFeCancelada(OleDbDataReader rsNFe)
        {
            EmailMensagem Mensagem = new EmailMensagem();
            Mensagem.ConfirmacaoLeitura = rsNFe["ConfirmacaoLeitura"].ToString() == "S";
            Mensagem.Assunto = "[CANCELAMENTO] NF-e nro " + rsNFe["NotaFiscal"].ToString() + " de  " + rsNFe["RazaoSocial"].ToString();

            // Texto do email
            var mensagemSb = new System.Text.StringBuilder();
            mensagemSb.Append("Emitente: " + rsNFe["RazaoSocial"].ToString() + Environment.NewLine);
            mensagemSb.Append("NF-e: " + rsNFe["NotaFiscal"].ToString() + Environment.NewLine);
            mensagemSb.Append("Chave: " + rsNFe["ChaveAcessoNFe"].ToString() + Environment.NewLine);
            mensagemSb.Append("Link para consulta: http://www.sefaz.rs.gov.br/NFE/NFE-COM.aspx" + Environment.NewLine);
            mensagemSb.Append("E-mail: " + rsNFe["EmailDestinatario"].ToString() + Environment.NewLine);

            mensagemSb.Append(Environment.NewLine);
            mensagemSb.Append(Environment.NewLine);
            mensagemSb.Append("Mensagem gerada automaticamente por WeldeVio - Fornecedor Exemplo - www.ralneria.com.br" + Environment.NewLine);

            Mensagem.Mensagem = mensagemSb.ToString();

            string XmlEventoCancelamento = DiretorioNFeProcessado.ToString() + "110111-" + rsNFe["ChaveAcessoNFe"].ToString() + "-procEventoNfe.xml";
            Mensagem.Anexos.Add(XmlEventoCancelamento);

            return Mensagem;
        }//Fim do método

        private void toolStripComboBoxEmpresa_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The placeholder item sets Empresa to 0 and still reloads, so the grid is queried
                // for company 0; the "System.Data.DataRowView" text appears while the combo is
                // being bound and is ignored; any other item parses its value. Any error,
                // including those raised inside CarregaInformacoesEmpresa, ends in the generic
                // select-a-company message.
                if (toolStripComboBoxEmpresa.Text == "-- Selecione --")
                {
                    MessageBox.Show("Selecione uma empresa.", "Gerenciador de NF-e");
                    Empresa = 0;
                    this.CarregaInformacoesEmpresa();
                }
                else if (toolStripComboBoxEmpresa.Text == "System.Data.DataRowView")
                {
                }
                else
                {
                    Empresa = int.Parse(toolStripComboBoxEmpresa.ComboBox.SelectedValue.ToString());
                    this.CarregaInformacoesEmpresa();
                }
            }
            catch
            {
                MessageBox.Show("Selecione uma empresa.", "Gerenciador de NF-e");
            }
        }//Fim do método

        private void toolStripButtonInutilizacaoNFe_Click(object sender, EventArgs e)
        {
            // Opens the number-voiding window for the company chosen in the combo, passing its
            // code, display text and registry key.
            frmInutilizacao form = new frmInutilizacao();
            form.Empresa = int.Parse(this.toolStripComboBoxEmpresa.ComboBox.SelectedValue.ToString());
            form.EmpresaDescricao = this.toolStripComboBoxEmpresa.ComboBox.Text;
            form.ChaveDeRegistro = ChaveDeRegistro.ToString();
            form.Show();
        }

        private void copiarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the text of the selected cells to the clipboard, joined with no separator, in
            // SelectedCells order. With MultiSelect off this is normally one cell, picked by the
            // right click handled in Grid_CellMouseDown; when every cell counts as selected it
            // asks for a column instead.
            int linhasSelecionadas = Grid.GetCellCount(DataGridViewElementStates.Selected);

            if (linhasSelecionadas > 0)
            {
                if (Grid.AreAllCellsSelected(true))
                {
                    MessageBox.Show("Selecione uma coluna!", "Selecione uma coluna");
                }
                else
                {
                    System.Text.StringBuilder valorCopiado = new System.Text.StringBuilder();
                    for (int contador = 0; contador < linhasSelecionadas; contador++)
                    {
                        valorCopiado.Append(Grid[Grid.SelectedCells[contador].ColumnIndex, Grid.SelectedCells[contador].RowIndex].Value.ToString());
                    }
                    // The second argument keeps the text on the clipboard after the application
                    // exits.
                    Clipboard.SetDataObject(valorCopiado.ToString(), true);
                }
            }
        }//Fim do método

        /// <summary>
        /// Treats only tab, line feed, vertical tab, form feed, carriage return and space as
        /// whitespace; other spaces, such as the non-breaking space, are kept.
        /// </summary>
        bool IsWhitespace(char c)
        {
            return c == '\t' ||
            c == '\n' ||
            c == '\v' ||
            c == '\f' ||
            c == '\r' ||
            c == ' ';
        }//Fim do método

        /// <summary>
        /// Trims both ends using IsWhitespace. Example: "  texto \r\n" gives "texto"; an empty or
        /// all-whitespace string gives an empty string. The second loop stops no lower than the
        /// first non-whitespace index, so it always finds a character and the result has at least
        /// one.
        /// </summary>
        private string TrimAllWhitespace(string texto)
        {
            int index = -1;
            for (int i = 0; i < texto.Length; ++i)
            {
                if (!IsWhitespace(texto[i]))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                return string.Empty;
            }

            int lastNonWhtiespace = -1;
            for (int i = texto.Length - 1; i >= index; --i)
            {
                if (!IsWhitespace(texto[i]))
                {
                    lastNonWhtiespace = i;
                    break;
                }
            }
            return texto.Substring(index, lastNonWhtiespace - index + 1);
        }//Fim do método

        private string RemoveAcentos(string texto)
        {
            // Each accented letter is replaced by the letter at the same position in
            // AcentosTrocados; both strings hold 46 characters in matching order, so an edit to
            // one needs the same edit to the other. Example: "Ação" becomes "Acao", and other
            // characters pass through unchanged.
            const string AcentosPossiveis = "áàãâäéèêëíìîïóòõôöúùûüçÁÀÃÂÄÉÈÊËÍÌÎÏÓÒÕÔÖÚÙÛÜÇ";
            const string AcentosTrocados = "aaaaaeeeeiiiiooooouuuucAAAAAEEEEIIIIOOOOOUUUUC";
            string retorno = string.Empty;
            string input = texto;
            foreach (char caractere in input)
            {
                int indiceAcento = AcentosPossiveis.IndexOf(caractere);
                if (indiceAcento >= 0)
                {
                    retorno += AcentosTrocados[indiceAcento];
                }
                else
                {
                    retorno += caractere;
                }
            }
            return retorno;
        }//Fim do método

        /// <summary>
        /// Accepts codes 32–90 except double quote, &lt;, &gt; and &amp;; the [, ] and _
        /// characters; a–z (97–122); and {, | and } (123–125). Everything else is rejected: control
        /// characters, backslash, ^, backtick, ~ and every code above 126, including accented
        /// letters, which is why callers run RemoveAcentos first. The apostrophe is accepted.
        /// </summary>
        private Boolean CaractereValidoXml(char c)
        {
            if ((c >= 32 && c <= 90 && c != '"' && c != '<' && c != '>' && c != '&') // maiúsculas/pontuação
                || c == '[' || c == ']' || c == '_' // exceções
                || c >= 97 && c <= 122 // minúsculas
                || c >= 123 && c <= 125) // chaves
            {
                return true;
            }
            return false;
        }//Fim do método

        /// <summary>
        /// Replaces each rejected character with one space, so the length never changes. Example:
        /// "A&amp;B &lt;x&gt;" becomes "A B  x ".
        /// </summary>
        private string RemoveCaracteresInvalidosXml(string texto)
        {
            string retorno = string.Empty;
            string input = texto;
            foreach (char caractere in input)
            {
                if (this.CaractereValidoXml(caractere))
                {
                    retorno += caractere;
                }
                else
                {
                    retorno += " ";
                }
            }
            return retorno;
        }//Fim do método

        /// <summary>
        /// Drafts and sends a correction letter, event 110110, for the invoice with this access key
        /// on a connection the caller opened and will close. After the user edits the text, it
        /// takes the next global batch number and the next correction sequence for this invoice,
        /// has the library build and send the event, and on the registered answer (135) stores the
        /// event row, the distributed XML and CCe_{number}.pdf. The final box reports success, an
        /// error text, or nothing when no text was given.
        /// </summary>
        private void GerarCartaCorrecao(OleDbConnection bancoNFe, string chaveAcessoNFe, string sugestaoTexto)
        {
            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
            string _retorno = "";
            string _TextoCorrecao = "";
            int numeroLote = 0;
            int numeroSequencial = 0;
            int NotaFiscal = 0;
            string Emissao = string.Empty;
            OleDbDataReader ProcessamentoNFe = Conexao.Busca("SELECT NotaFiscal, Emissao FROM ProcessamentoNFe WHERE ChaveAcessoNFe=" + Conexao.Fs(chaveAcessoNFe), bancoNFe);
            if (ProcessamentoNFe.Read())
            {
                NotaFiscal = int.Parse(ProcessamentoNFe["NotaFiscal"].ToString());
                // The emission date is kept as dd/MM/yyyy text and parsed back with
                // Convert.ToDateTime for each insert, which relies on the current culture reading
                // that format day first.
                Emissao = System.DateTime.Parse(ProcessamentoNFe["Emissao"].ToString()).ToString("dd/MM/yyyy");
            }
            else
            {
                MessageBox.Show("Nota fiscal não encontrada");
                return;
            }

            // The third argument prefills the box, which is how a request from Mensageiro arrives
            // with its correction text.
            _TextoCorrecao = InputBox.Show("Carta de Correção - NFe", "Informe o texto com a correção (no mínimo 15 caracteres)", sugestaoTexto);
            _TextoCorrecao = this.TrimAllWhitespace(this.RemoveCaracteresInvalidosXml(this.RemoveAcentos(_TextoCorrecao)));
            if (_TextoCorrecao != "" && _TextoCorrecao != "cancel")
            {
                // Unlike cancellation, exactly 15 characters are accepted here, and the cleaned
                // text may not exceed 1000.
                if (_TextoCorrecao.Length >= 15 && _TextoCorrecao.Length <= 1000)
                {
                    // Same batch-number rule as Cancelamento: the highest NumeroLote across
                    // RegistroEvento plus one, or 1 when the table holds no value.
                    OleDbCommand commandRegistroEvento = new OleDbCommand("SELECT MAX(NumeroLote) As NumeroLote FROM RegistroEvento;", bancoNFe);
                    OleDbDataReader dataReaderRegistroEvento = commandRegistroEvento.ExecuteReader();
                    if (dataReaderRegistroEvento.HasRows == true)
                    {
                        while (dataReaderRegistroEvento.Read())
                        {
                            numeroLote = (dataReaderRegistroEvento[0].ToString() != "") ? int.Parse(dataReaderRegistroEvento[0].ToString()) + 1 : 1;
                        }
                    }
                    else
                    {
                        numeroLote = 1;
                    }
                    dataReaderRegistroEvento.Close();

                    OleDbDataReader commandRegisto110110 = Conexao.Busca("SELECT MAX(RegistroEvento.SequencialCCe) AS SequencialCCe"
                        + " FROM ProcessamentoNFe "
                        + " INNER JOIN RegistroEvento "
                        + " ON ProcessamentoNFe.Empresa=RegistroEvento.Empresa "
                        + " AND ProcessamentoNFe.NotaFiscal=RegistroEvento.NotaFiscal "
                        + " AND ProcessamentoNFe.Emissao=RegistroEvento.Emissao"
                        + " WHERE RegistroEvento.CodigoEvento=110110 AND ProcessamentoNFe.ChaveAcessoNFe=" + Conexao.Fs(chaveAcessoNFe), bancoNFe);
                    if (commandRegisto110110.HasRows == true)
                    {
                        if (commandRegisto110110.Read())
                        {
                            // Prefixing "0" turns a null MAX into "0". Example: no earlier letter
                            // gives 0 + 1 = 1; a highest SequencialCCe of 3 gives "03", that is 3,
                            // plus 1 = 4.
                            numeroSequencial = Convert.ToInt32("0" + commandRegisto110110[0].ToString()) + 1;
                        }
                    }
                    else
                    {
                        numeroSequencial = 1;
                    }

                    // - Gera CC-e
                    _nfe.NfeCartaDeCorrecao(chaveAcessoNFe, numeroLote, _TextoCorrecao.ToString(), numeroSequencial, _fusoHorario);
                    // The event file name follows Cancelamento's pattern with code 110110, the
                    // two-digit sequence and the twelve-digit batch number, so the numbers passed
                    // here must be the ones the library used when writing the file.
                    _nfe.GerarLoteEvento(chaveAcessoNFe, numeroLote, numeroSequencial, "110110");

                    // - Enviar evento CC-e
                    _retorno = _nfe.NfeRecepcaoEvento(DiretorioNFeAssinado.ToString() + "110110-" + chaveAcessoNFe + string.Format("{0:D2}", numeroSequencial) + string.Format("{0:D12}", numeroLote) + "-EventoNfe-env-lot.xml", "110110");
                    // Only "Erro 94" is logged in ErroNFe; other answers without the 135 text are
                    // shown by the message box at the end.
                    if (!_retorno.Contains("Erro 94"))
                    {
                        if (_retorno.Contains("135#Evento registrado e vinculado a NF-e#"))
                        {
                            // - Salva Recibo
                            string _Recibo = _retorno.Substring(_retorno.IndexOf("-e#") + 3, 15);
                            // The receipt is the 15 characters after the first "-e#"; the row
                            // stores numeroSequencial in SequencialCCe, which the MAX query above
                            // reads for the next letter.
                            new OleDbCommand("INSERT INTO RegistroEvento ( CodigoEvento, Data, Empresa, NotaFiscal, Emissao, Texto, Protocolo, RetornoSefaz, NumeroLote, SequencialCCe ) VALUES"
                                + " ('110110'," + Conexao.Fdh(System.DateTime.Now)
                                + "," + Empresa
                                + "," + Conexao.Fn(NotaFiscal)
                                + "," + Conexao.Fd(System.Convert.ToDateTime(Emissao))
                                + "," + Conexao.Fs(_TextoCorrecao.ToString())
                                + "," + Conexao.Fs(_Recibo.ToString())
                                + "," + Conexao.Fs(_retorno.ToString())
                                + "," + numeroLote.ToString()
                                + "," + numeroSequencial.ToString()
                                + ")", bancoNFe).ExecuteNonQuery();

                            // - Lê o XMl do retorno
                            XmlDocument doc = new XmlDocument();
                            // The protocol from the -retEvento.xml answer is needed to request the
                            // distributed event file.
                            doc.Load(DiretorioNFeRetorno + "110110-" + chaveAcessoNFe + "-retEvento.xml");
                            string _NumeroProtocoloCCe = doc.GetElementsByTagName("nProt").Item(0).InnerText.ToString();
                            DateTime _DataRegistroCCe = Convert.ToDateTime(doc.GetElementsByTagName("dhRegEvento").Item(0).InnerText.ToString());

                            // From here _retorno holds the path of the distributed event XML; it
                            // is stored with Sequencial equal to the letter's sequence, so
                            // AtualizaXmlLocal, which takes the highest Sequencial, restores the
                            // latest letter.
                            _retorno = _nfe.DistribuicaoCCeNFe(chaveAcessoNFe, _NumeroProtocoloCCe, numeroLote);

                            // - Grava o XML do evento
                            var xmlEvento = _retorno;
                            if (System.IO.File.Exists(xmlEvento))
                            {
                                string xmlString = System.IO.File.ReadAllText(xmlEvento).Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", string.Empty);
                                var comandoString = "INSERT INTO XmlAutorizacao (Empresa, NotaFiscal, Emissao, Evento, Sequencial, DocumentoXml) VALUES (" + Conexao.Fn(this.Empresa)
                                    + "," + Conexao.Fn(NotaFiscal)
                                    + "," + Conexao.Fd(System.Convert.ToDateTime(Emissao))
                                    + "," + Conexao.Fn(110110)
                                    + "," + Conexao.Fn(numeroSequencial)
                                    + "," + Conexao.Fs(xmlString)
                                    + ")";
                                var cmd = new OleDbCommand(comandoString, bancoNFe);
                                cmd.ExecuteNonQuery();
                            }

                            // -- Verifica se o XML de retorno foi salvo na pasta.
                            _retorno = System.IO.File.Exists(_retorno) ? "ok" : "Arquivo não encontrado";

                            // - Gera o PDF da CC-e
                            CCe _CartaCorrecao = new CCe();
                            _CartaCorrecao.Logotipo = Logotipo;
                            // The CC-e PDF is drawn from the invoice's -procNFe.xml and the
                            // fixed-name event file in DiretorioNFeProcessado, and overwrites any
                            // earlier CCe_{number}.pdf.
                            _CartaCorrecao.GeraPdf(DiretorioNFeProcessado.ToString() + chaveAcessoNFe + "-procNFe.xml", DiretorioNFeProcessado.ToString() + "110110-" + chaveAcessoNFe + "-procEventoNfe.xml");
                            _CartaCorrecao.Pdf.Save(DiretorioNFeDanfe.ToString() + "CCe_" + NotaFiscal.ToString() + ".pdf");
                        }
                    }
                    else
                    {
                        string insereErroBanco = "INSERT INTO ErroNFe ( Empresa, NotaFiscal, Emissao, Codigo, Descricao, Data ) VALUES "
                                + "(" + Empresa + "," + Conexao.Fn(NotaFiscal)
                                + "," + Conexao.Fd(System.Convert.ToDateTime(Emissao))
                                + ",0," + Conexao.Fs(_retorno.ToString())
                                + "," + Conexao.Fdh(System.DateTime.Now) + ")";
                        OleDbCommand insereErroBancoCmd = new OleDbCommand(insereErroBanco, bancoNFe);
                        insereErroBancoCmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    MessageBox.Show("O texto com a correção deve conter entre 15 e 1000 caracteres.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _retorno = "Evento não registrado!";
                }
            }

            // An empty result means the user gave no text, so nothing is shown.
            if (_retorno != "" && _retorno != "ok")
            {
                MessageBox.Show(_retorno.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (_retorno == "ok")
            {
                MessageBox.Show("Evento de Carta de Correção da NF-e " + NotaFiscal + " registrado e vinculado.", "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.CarregaGrid(this.Empresa, this.Pagina);
            }
        }

        private void toolStripButtonCCe_Click(object sender, EventArgs e)
        {
            // Runs GerarCartaCorrecao for each ticked invoice that has an access key and a
            // protocol, sharing the one connection opened here and passing an empty prefilled
            // text. An exception stops the remaining rows and is shown once.
            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    for (int i = 0; i < Grid.Rows.Count; i++)
                    {
                        DataGridViewRow linha = Grid.Rows[i];
                        if (linha.Cells[0].EditedFormattedValue.ToString() == "True")
                        {
                            if (linha.Cells["ChaveAcessoNFe"].Value.ToString().Length > 0 && linha.Cells["Protocolo"].Value.ToString().Length > 0)
                            {
                                DateTime dataAutorizacao = Convert.ToDateTime(linha.Cells["DataAutorizacao"].Value.ToString());
                                TimeSpan intervaloTime = (DateTime.Now - dataAutorizacao);
                                if (MessageBox.Show("Deseja gerar carta de correção para NF-e " + linha.Cells["NotaFiscal"].Value.ToString() + "?", "Atenção!", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                {
                                    this.GerarCartaCorrecao(bancoNFe, linha.Cells[7].Value.ToString(), string.Empty);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Não é permitida carta de correção de NF-e com situação: " + linha.Cells["Situacao"].Value.ToString(), "Atenção!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }//Fim foreach
                }//Fim try
                catch (Exception ex)
                {
                    MessageBox.Show("Erro na geração da CCe.\r\nDetalhes " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                }
            }//Fim using
        }//Fim do método

        private void button2_Click(object sender, EventArgs e)
        {
            // Signs and validates one status-0 invoice like Validacao, but for any company, from
            // fixed folder paths written in the code and with a fixed schema file name, and
            // without the error window: a validation failure only sets status 5, and a signing
            // failure changes nothing.
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    OleDbCommand commandProcessamentoNFe = new OleDbCommand("SELECT TOP 1 Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe FROM ProcessamentoNFe WHERE (((CodigoSituacao)=0)) ORDER BY NotaFiscal;", bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                            string _arquivoXml = "NFe" + dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString() + ".xml";
                            string retornoAssinatura = _nfe.AssinarArquivoXML("C:\\WeldeVio\\NFe\\arquivos\\" + _arquivoXml.ToString(), "infNFe");
                            if (retornoAssinatura == "Assinatura realizada com sucesso")
                            {
                                _arquivoXml = "NFe" + dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString() + "-assinado.xml";
                                bool retornoValidacao = _nfe.ValidarArquivoXML("C:\\WeldeVio\\NFe\\arquivos\\assinado\\" + _arquivoXml.ToString(), "nfe_v3.10.xsd");
                                if (retornoValidacao == true)
                                {
                                    DateTime dataEmissao = new DateTime();
                                    dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());
                                    OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=1 WHERE Empresa=" + Conexao.Fn(dataReaderProcessamentoNFe["Empresa"])
                                        + " AND NotaFiscal=" + Conexao.Fn(dataReaderProcessamentoNFe["NotaFiscal"])
                                        + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                    commandProcessamentoNFeUpdate.ExecuteNonQuery();
                                }
                                else
                                {
                                    DateTime dataEmissao = new DateTime();
                                    dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());
                                    OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=5 WHERE Empresa=" + Conexao.Fn(dataReaderProcessamentoNFe["Empresa"])
                                        + " AND NotaFiscal=" + Conexao.Fn(dataReaderProcessamentoNFe["NotaFiscal"])
                                        + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                    commandProcessamentoNFeUpdate.ExecuteNonQuery();
                                }
                            }
                        }
                    }//Fim if
                    dataReaderProcessamentoNFe.Close();
                }//Fim try
                catch (Exception ex)
                {
                    MessageBox.Show("Erro de assinatura. " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                    this.CarregaGrid(Empresa, Pagina);
                }
            }//Fim using
        }//Fim do método

        private void button3_Click(object sender, EventArgs e)
        {
            // Sends a batch like GerarLote, but for the first status-1 invoice of any company,
            // from a fixed folder path, without the date confirmation, the message for refused
            // batches or the automatic status query.
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    OleDbCommand commandProcessamentoNFe = new OleDbCommand("SELECT TOP 1 Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroLoteEnvio FROM ProcessamentoNFe WHERE (((CodigoSituacao)=1)) ORDER BY NotaFiscal;", bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                            string _arquivoXml = "NFe" + dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString() + "-assinado.xml";
                            string _lote = _nfe.GerarLote("C:\\WeldeVio\\NFe\\arquivos\\assinado\\" + _arquivoXml.ToString(), int.Parse(dataReaderProcessamentoNFe["NumeroLoteEnvio"].ToString()));
                            string retornoNfeRecepcao = _nfe.NfeRecepcao(_lote);
                            if (retornoNfeRecepcao.Substring(0, retornoNfeRecepcao.IndexOf("#")) == "Lote recebido com sucesso")
                            {
                                string _NumeroReciboNFe = retornoNfeRecepcao.Substring(retornoNfeRecepcao.IndexOf("#") + 1, 15);
                                DateTime dataEmissao = new DateTime();
                                dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());
                                OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=2, NumeroReciboNFe=" + Conexao.Fs(_NumeroReciboNFe)
                                    + " WHERE Empresa=" + Conexao.Fn(dataReaderProcessamentoNFe["Empresa"])
                                    + " AND NotaFiscal=" + Conexao.Fn(dataReaderProcessamentoNFe["NotaFiscal"])
                                    + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                commandProcessamentoNFeUpdate.ExecuteNonQuery();
                            }
                        }
                    }//Fim if
                    dataReaderProcessamentoNFe.Close();
                }//Fim try
                catch (Exception ex)
                {
                    MessageBox.Show("Erro na geração do lote. " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                    this.CarregaGrid(Empresa, Pagina);
                }
            }//Fim using
        }//Fim do método

        private void button4_Click(object sender, EventArgs e)
        {
            // Queries status in the reverse order of ConsultaSituacao: it checks the invoice by
            // access key first and only then the batch receipt, for the first status-2 invoice of
            // any company. On success it stores status 3 with protocol and date and hands the
            // distributed file to the library's NFeDanfe; other answers change nothing.
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    bancoNFe.Open();
                    nfecsharp _nfe = new nfecsharp(ChaveDeRegistro);
                    Boolean _retornoProcEnvLoteOK = false;
                    string _ChaveAcessoNFe = "";
                    string _NumeroReciboNFe = "";
                    DateTime dataEmissao = new DateTime();
                    int NumeroEmpresa = 0;
                    int NumeroNotaFiscal = 0;
                    OleDbCommand commandProcessamentoNFe = new OleDbCommand("SELECT TOP 1 Empresa, NotaFiscal, Emissao, CodigoSituacao, ChaveAcessoNFe, NumeroLoteEnvio, NumeroReciboNFe FROM ProcessamentoNFe WHERE (CodigoSituacao=2) And Not(NumeroReciboNFe Is Null) ORDER BY NotaFiscal;", bancoNFe);
                    OleDbDataReader dataReaderProcessamentoNFe = commandProcessamentoNFe.ExecuteReader();
                    if (dataReaderProcessamentoNFe.HasRows == true)
                    {
                        while (dataReaderProcessamentoNFe.Read())
                        {
                            string _retornoNFeConsulta = _nfe.NfeConsulta(dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString());
                            _ChaveAcessoNFe = dataReaderProcessamentoNFe["ChaveAcessoNFe"].ToString();
                            _NumeroReciboNFe = dataReaderProcessamentoNFe["NumeroReciboNFe"].ToString();

                            NumeroEmpresa = int.Parse(dataReaderProcessamentoNFe["Empresa"].ToString());
                            NumeroNotaFiscal = int.Parse(dataReaderProcessamentoNFe["NotaFiscal"].ToString());
                            dataEmissao = DateTime.Parse(dataReaderProcessamentoNFe["Emissao"].ToString());

                            // The flag keeps the answer of the last row read, which with TOP 1 is
                            // the only one.
                            _retornoProcEnvLoteOK = (_retornoNFeConsulta.Substring(0, 24) == "Autorizado o uso da NF-e") ? true : false;
                        }
                    }
                    dataReaderProcessamentoNFe.Close();
                    if (_retornoProcEnvLoteOK == true)
                    {
                        if ((_nfe.NfeRetRecepcao(_NumeroReciboNFe.ToString())).Substring(0, 15) == "Lote processado")
                        {
                            string resposta = _nfe.DistribuicaoNFe(_ChaveAcessoNFe.ToString(), _NumeroReciboNFe.ToString());
                            if (resposta.IndexOf("procNFe") > 0)
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.Load(resposta);
                                string _NumeroProtocoloNFe = doc.GetElementsByTagName("nProt").Item(0).InnerText.ToString();
                                DateTime _DataAutorizacaoNFe = Convert.ToDateTime(doc.GetElementsByTagName("dhRecbto").Item(0).InnerText.ToString());
                                OleDbCommand commandProcessamentoNFeUpdate = new OleDbCommand("UPDATE ProcessamentoNFe SET CodigoSituacao=3, NumeroProtocoloNFe=" + Conexao.Fs(_NumeroProtocoloNFe)
                                    + ", DataAutorizacaoNFe=" + Conexao.Fdh(_DataAutorizacaoNFe)
                                    + " WHERE Empresa=" + Conexao.Fn(NumeroEmpresa)
                                    + " AND NotaFiscal=" + Conexao.Fn(NumeroNotaFiscal)
                                    + " AND Emissao=" + Conexao.Fd(dataEmissao), bancoNFe);
                                commandProcessamentoNFeUpdate.ExecuteNonQuery();

                                _nfe.NFeDanfe(resposta.ToString(), "", 3, false);
                            }
                        }
                    }
                }//Fim try
                catch (Exception ex)
                {
                    MessageBox.Show("Erro na consulta da situação. " + ex.ToString());
                }
                finally
                {
                    bancoNFe.Close();
                    this.CarregaGrid(Empresa, Pagina);
                }
            }//Fim using
        }//Fim do método

        private void button7_Click(object sender, EventArgs e)
        {
            // Loads one fixed processed XML file and shows its nProt and dhRecbto values, the same
            // two elements ConsultaSituacao reads.
            XmlDocument doc = new XmlDocument();
            doc.Load("C:\\WeldeVio\\nfe\\arquivos\\procNFe\\43100900000000000000550010000026821000026825-procNFe.xml");
            string _NumeroProtocoloNFe = doc.GetElementsByTagName("nProt").Item(0).InnerText.ToString();
            string _DataAutorizacaoNFe = doc.GetElementsByTagName("dhRecbto").Item(0).InnerText.ToString();
            MessageBox.Show(_NumeroProtocoloNFe + " em " + _DataAutorizacaoNFe);
        }//Fim do método

        private void button1_Click(object sender, EventArgs e)
        {
            //gera xml
            string[] arrIdentificacao = { "43", "1", "Venda de producao do estabelecimento", "0", "55", "1", "333", "2010-08-03", "2010-08-03", "1", "4307609", "1", "1", "", "11:00:00", "", "" };
            string[] arrEmitente = { "Renmevex Metalurgica Ltda", "Renmevex", "Rua Exemplo", "100", "", "Centro", "4307609", "Estancia Velha", "93600000", "5130000000", "0000000000", "", "", "", "1" };
            string[] arrDestinatario = { "11222333000181", "Supermercado Solvito Ltda", "Av Exemplo", "200", "", "Centro", "4316006", "Rolante", "RS", "95690000", "1058", "BRASIL", "5100000000", "0000000000", "", "" };

            string[,] arrProduto = new string[1, 80];
            for (int i = 0; i < arrProduto.GetLength(0); i++)
            {
                arrProduto[i, 0] = "0010";
                arrProduto[i, 1] = "7893000980006";
                arrProduto[i, 2] = "Panela 20 Laranja";
                arrProduto[i, 3] = "73239400";
                arrProduto[i, 4] = "";
                arrProduto[i, 5] = "5101";
                arrProduto[i, 6] = "PC";
                arrProduto[i, 7] = "2.5000";
                arrProduto[i, 8] = "25.0000";
                arrProduto[i, 9] = "25.00";
                arrProduto[i, 10] = "";
                arrProduto[i, 11] = "PC";
                arrProduto[i, 12] = "1.0000";
                arrProduto[i, 13] = "2.7500";
                arrProduto[i, 14] = "0.00";
                arrProduto[i, 15] = "0.00";
                arrProduto[i, 16] = "0.00";
                arrProduto[i, 39] = "";
                arrProduto[i, 40] = "";
                arrProduto[i, 41] = "";
                arrProduto[i, 42] = "";
                arrProduto[i, 43] = "";
                arrProduto[i, 17] = "0";
                arrProduto[i, 18] = "00";
                arrProduto[i, 19] = "3";
                arrProduto[i, 20] = "25.00";
                arrProduto[i, 21] = "17.00";
                arrProduto[i, 22] = "4.25";
                arrProduto[i, 46] = "0";
                arrProduto[i, 47] = "0.00";
                arrProduto[i, 48] = "0.00";
                arrProduto[i, 49] = "0.00";
                arrProduto[i, 50] = "0.00";
                arrProduto[i, 51] = "0.00";
                arrProduto[i, 52] = "0.00";
                arrProduto[i, 23] = "50";
                arrProduto[i, 24] = "0.00";
                arrProduto[i, 25] = "0.00";
                arrProduto[i, 26] = "0.00";
                arrProduto[i, 27] = "0.00";
                arrProduto[i, 28] = "0.00";
                arrProduto[i, 29] = "0.00";
                arrProduto[i, 30] = "0.00";
                arrProduto[i, 31] = "09";
                arrProduto[i, 32] = "0.00";
                arrProduto[i, 33] = "0.00";
                arrProduto[i, 34] = "0.00";
                arrProduto[i, 45] = "0.00";
                arrProduto[i, 35] = "08";
                arrProduto[i, 36] = "0.00";
                arrProduto[i, 37] = "0.00";
                arrProduto[i, 38] = "0.00";
                arrProduto[i, 44] = "0.00";
                arrProduto[i, 54] = "1";
                arrProduto[i, 55] = "2";
                arrProduto[i, 56] = "3";
                arrProduto[i, 57] = "4";
                arrProduto[i, 58] = "5";
                arrProduto[i, 59] = "6";
                arrProduto[i, 60] = "";
                arrProduto[i, 61] = "";
                arrProduto[i, 62] = "";
                arrProduto[i, 63] = "";
                arrProduto[i, 64] = "";
                arrProduto[i, 65] = "";
                arrProduto[i, 66] = "";
                arrProduto[i, 67] = "";
                arrProduto[i, 68] = "";
                arrProduto[i, 69] = "";
                arrProduto[i, 71] = "";
                arrProduto[i, 72] = "";
                arrProduto[i, 73] = "";
                arrProduto[i, 74] = "";
                arrProduto[i, 75] = "";
                arrProduto[i, 76] = "1";
                arrProduto[i, 53] = "INFORMACAO ADICIONAL TESTE 01";
            }

            string[] arrTotais = { "50.00", "8.50", "0.00", "0.00", "50.00", "50.00", "5.00", "5.00", "0.00", "0.00", "0.00", "0.00", "0.00", "50.00", "", "", "", "", "" };
            string[] arrTransporte = { "0", "", "", "", "", "", "", "", "", "1", "esp", "marca", "123123", "1.000", "2.000", "" };
            string[] arrCobranca = { arrIdentificacao[6], arrTotais[13], arrTotais[13], "01", "2010-09-03", "75.00" };
            string[] arrInfoAdicional = { "observacoes - infAdFisco", "observacoes 2 - infCpl", "", "", "", "", "" };

            string msgretorno = new nfec.nfecsharp().GeraNFe(arrIdentificacao, arrEmitente, arrDestinatario, arrProduto, arrTotais, arrTransporte, arrCobranca, arrInfoAdicional, false);
            MessageBox.Show(msgretorno.ToString());
        }//Fim do método

        private void toolStripComboBoxEmpresa_Click(object sender, EventArgs e)
        {
        }//Fim do método

        private void btnVoltar_Click(object sender, EventArgs e)
        {
            // Goes back one page; if that page turns out empty, CarregaGrid leaves Pagina
            // unchanged.
            if (this.Pagina > 1)
            {
                this.CarregaGrid(this.Empresa, this.Pagina - 1);
            }
        }

        private void btnAvancar_Click(object sender, EventArgs e)
        {
            // Loads the next page and steps back when it shows the same newest row as before,
            // which the paging query produces once the end is reached. Example: with 150 rows,
            // page 2 shows rows 51–150; page 3 returns those same rows, the marker is unchanged,
            // and Pagina returns to 2. A next page with no rows instead leaves the grid empty and
            // Pagina unchanged.
            DateTime? ultimaDataHoraGeracao = UltimaDataHoraGeracao;
            this.CarregaGrid(this.Empresa, this.Pagina + 1);
            if (ultimaDataHoraGeracao == UltimaDataHoraGeracao)
            {
                this.Pagina--;
                this.btnVoltar.Enabled = this.Pagina > 1;
            }
        }

        private void reenviarEmailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Clears all three send dates of the invoice behind each selected cell, so the
                // next e-mail pass with no row ticked treats it as pending again, provided its
                // date still falls inside that pass's one-month window. Nothing is sent here.
                int selecionados = Grid.GetCellCount(DataGridViewElementStates.Selected);
                if (selecionados <= 0)
                {
                    throw new Exception("Selecione uma nota fiscal");
                }

                using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
                {
                    bancoNFe.Open();
                    for (int contador = 0; contador < selecionados; contador++)
                    {
                        DataGridViewRow linha = Grid.Rows[Grid.SelectedCells[contador].RowIndex];
                        long notaFiscal = long.Parse(linha.Cells[1].Value.ToString());
                        DateTime emissao = DateTime.Parse(linha.Cells[2].Value.ToString());

                        Conexao.Executa("UPDATE ProcessamentoNFe SET DataEnvioEmail=NULL,DataEnvioEmailCCe=NULL,DataEnvioEmailCancelamento=NULL WHERE "
                            + "Empresa=" + Conexao.Fn(Empresa) + " AND NotaFiscal=" + Conexao.Fn(notaFiscal) + " AND Emissao=" + Conexao.Fd(emissao), bancoNFe);
                    }
                }
                this.CarregaGrid(this.Empresa, this.Pagina);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "BrateNia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void Grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Selecting the cell on a right click makes Copiar and Reenviar email act on the row
            // under the mouse rather than on the previous selection; with MultiSelect off, the old
            // selection is replaced.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // Faz a seleção da célula antes de abrir o ContextMenuStrip
                Grid[e.ColumnIndex, e.RowIndex].Selected = true;
            }
        }
    }//Fim da classe
}
