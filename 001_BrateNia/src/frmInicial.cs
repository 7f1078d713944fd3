/*
 * Brings the database schema up to date and then opens the main working screen. On load, the form
 * reads a schema version from the Parametro table, adding that column first if it is missing. It
 * then passes that number to ModificaEstruturas, which runs every numbered change from that
 * version onward. Only after that does it dock an emitter form into dockPanel. The constructor
 * also hands the tray icon to Program.Notificacao so that other code can reach it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BrateNia
{
	public partial class frmInicial : Form
	{
		public frmInicial()
		{
			// InitializeComponent must run first because it creates notifyIcon1.
			// Program.Notificacao would be null without it.
			InitializeComponent();
			Program.Notificacao = notifyIcon1;

			// Reuses the form's own icon, so the tray shows the same image as the window.
			Program.Notificacao.Icon = Icon;
			Program.Notificacao.Visible = true;
			Program.Notificacao.BalloonTipTitle = "Gerenciador NF-e";
            Program.Notificacao.Text = "Nimbo Emissor NF-e";
		}

		private void frmInicial_Load(object sender, EventArgs e)
		{
			// Stays 0 if the read fails or Parametro has no rows. The migration then treats the
			// database as oldest and runs every step.
			int versao = 0;
            using (var cdb = Conexao.getInstancia().AbreConexao())
            {
				try
				{
					cdb.Open();
                    
					// A database that predates versioning gets the column and is marked as version
					// 1. The first migration step then applies to it.
					if (!Conexao.ExisteColuna("Parametro","Versao",cdb))
					{
						Conexao.Executa("ALTER TABLE Parametro ADD Versao LONG NULL",cdb);
						Conexao.Executa("UPDATE Parametro SET Versao = 1",cdb);
					}

					var reader = Conexao.Busca("SELECT Versao FROM Parametro",cdb);
					// Only the first Parametro row is read. A NULL Versao gives an empty string,
					// which Convert.ToInt32 rejects; the catch below then leaves versao at 0.
					if (reader.HasRows && reader.Read())
					{
						versao = Convert.ToInt32(reader["Versao"].ToString());
					}
				}
                catch (Exception ex)
                {
					MessageBox.Show(ex.ToString());
                }
                finally
                {
					cdb.Close();
                }
            }

            // The migration opens its own connection, because the one above has already been
            // closed.
            ModificaEstruturas(versao);

			// The emitter is opened and docked after the schema changes, so it sees the upgraded
			// tables.
			frmEmissor emissor = new frmEmissor();
			Comum.ChamaForm(emissor,dockPanel);
			emissor.SelecionaEmpresaPadrao();
		}
		
		private void planoDeContasToolStripMenuItem_Click(object sender, EventArgs e)
		{		
		}
		
		private void históricoToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		private void empresaToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void razãoAnalíticoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			
		}
		
		private void lançamentosToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		private void backupToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		private void balanceteToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		private void sairToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The tray icon is disposed before closing, so it disappears from the notification
			// area.
			Program.Notificacao.Dispose();
			Close();
		}

		private void emissorNFeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frmEmissor emissor = new frmEmissor();
			Comum.ChamaForm(emissor,dockPanel);
		}

		private void frmInicial_FormClosing(object sender, FormClosingEventArgs e)
		{
		}

		private void frmInicial_Resize(object sender, EventArgs e)
		{
		}

		private void ToolStripMenuItemAbrir_Click(object sender, EventArgs e)
		{
			// Shows the form again from the tray menu and restores it from a minimized or
			// maximized state.
			Show();
			WindowState = FormWindowState.Normal;
		}

		private void configuraçõesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frmConfiguracao cfrm = new frmConfiguracao();
			cfrm.Show();
		}
		
		private void atualizacaoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frmAtualizacao atualizacao = new frmAtualizacao();
			atualizacao.Show();
		}
		
		private void inutilizaçãoDeNFeToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		private void sobreToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frmSobre sobre = new frmSobre();
			sobre.Show();
		}
		
		private void gerenciadorDeArquivosToolStripMenuItem_Click(object sender, EventArgs e)
		{
        	frmGerenciadorDeArquivos gerenciador = new frmGerenciadorDeArquivos();
        	gerenciador.Show();
		}
		
		private void versãoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frmVersao ver = new frmVersao();
			ver.Show();
		}

		/// <summary>
		/// Each block is a plain if with no else, so a database at version N runs every block from
		/// N upward, in order. For example, versao 5 runs the blocks for 5 through 13 and ends with
		/// Versao=14. Each block writes its new version only after its own changes. Any exception
		/// jumps to the catch, and the later blocks are skipped; the stored Versao then shows the
		/// last block that finished, and the next load starts from there.
		/// </summary>
		void ModificaEstruturas(int versao)
		{
			using (var cdb = Conexao.getInstancia().AbreConexao())
			{
				try
				{
					cdb.Open();

					#region ProcessamentoNFe/Envio de email - CCe
					
					if (versao <= 1)
                    {
						Conexao.Executa("ALTER TABLE ProcessamentoNFe ADD DataEnvioEmailCCe DATETIME NULL",cdb);
						// Only rows that already had an email sent and that match a RegistroEvento
						// by company, invoice and issue date get the fixed date. Every other row
						// keeps NULL. The #...# literal is Access date syntax.
						Conexao.Executa("UPDATE ProcessamentoNFe INNER JOIN RegistroEvento ON RegistroEvento.Empresa=ProcessamentoNFe.Empresa AND RegistroEvento.NotaFiscal=ProcessamentoNFe.NotaFiscal AND RegistroEvento.Emissao=ProcessamentoNFe.Emissao SET DataEnvioEmailCCe=#01/01/1970# WHERE ProcessamentoNFe.DataEnvioEmail IS NOT NULL",cdb);

						Conexao.Executa("UPDATE Parametro SET Versao=2",cdb);
                    }

					#endregion
					
					#region String de conexão com o sistema de gestão

					if (versao <= 2)
					{
						// Starting from version 2 or below, this column is added here and dropped
						// again by the next block in the same run.
						Conexao.Executa("ALTER TABLE Parametro ADD StringConexaoSIGDelta TEXT(100) NULL", cdb);

						Conexao.Executa("UPDATE Parametro SET Versao=3", cdb);
					}

					#endregion

					#region Remove String de conexão com o sistema de gestão

					if (versao <= 3)
					{
						Conexao.Executa("ALTER TABLE Parametro DROP StringConexaoSIGDelta", cdb);

						Conexao.Executa("UPDATE Parametro SET Versao=4", cdb);
					}

					#endregion

					#region Criando o diretório para os modelos de NFe

					if (versao <= 4)
					{
						Conexao.Executa("ALTER TABLE Parametro ADD DiretorioNFeModelos TEXT(255) NULL", cdb);

                        // Every company row in Parametro gets its own models folder, derived from
                        // its Danfe folder.
                        var leitor = Conexao.Busca("SELECT Empresa,DiretorioNFeDanfe FROM Parametro",cdb);
						if (leitor.HasRows)
                        {
							while(leitor.Read())
                            {
								// Every "Danfe" in the path becomes "Modelos", e.g. C:\NFe\Danfe
								// gives C:\NFe\Modelos. The folder is created if it does not
								// exist and a Danfe folder is set.
								var endDanfe = leitor["DiretorioNFeDanfe"].ToString().Replace("Danfe","Modelos");
								// Doubling single quotes keeps a path containing an apostrophe
								// from ending the SQL string literal. Empresa is written into the
								// statement unquoted, as a number.
								Conexao.Executa("UPDATE Parametro SET DiretorioNFeModelos='" + endDanfe.Replace("'", "''") + "' WHERE Empresa=" + leitor["Empresa"].ToString(), cdb);

								if (endDanfe != "" && !Directory.Exists(endDanfe))
                                {
									Directory.CreateDirectory(endDanfe);
                                }
							}
                        }
						// The reader is closed before the version update that follows.
						leitor.Close();

						Conexao.Executa("UPDATE Parametro SET Versao=5", cdb);
					}

					#endregion

					#region Dias para cancelar NFe sem corrigir dados

					if (versao <= 5)
					{
						Conexao.Executa("ALTER TABLE Parametro ADD DiasValidadeCancelamento INTEGER NULL", cdb);
						// Every existing Parametro row gets 7 days, not just rows that were NULL.
						Conexao.Executa("UPDATE Parametro SET DiasValidadeCancelamento=7", cdb);
						Conexao.Executa("UPDATE Parametro SET Versao=6", cdb);
					}

					#endregion

					#region Envio de email automático

					if (versao <= 6)
					{
						Conexao.Executa("ALTER TABLE Empresa ADD EnviaEmailAutomatico TEXT(1) NULL", cdb);
						Conexao.Executa("UPDATE Parametro SET Versao=7", cdb);
					}

					#endregion

					#region Email usuario

					if (versao <= 7)
					{
						Conexao.Executa("ALTER TABLE Empresa ADD EmailUsuario TEXT(50) NULL", cdb);
						Conexao.Executa("UPDATE Parametro SET Versao=8", cdb);
					}

					#endregion

					#region Enviar email automaticamente

					if (versao <= 8)
					{
						// Turns the flag on for a single company row only. All other companies
						// keep NULL.
						Conexao.Executa("UPDATE Empresa SET EnviaEmailAutomatico='S' WHERE Empresa=87", cdb);

						Conexao.Executa("UPDATE Parametro SET Versao=9", cdb);
					}

					#endregion

					#region Parametro Versão para 10

					if (versao <= 9)
					{
						// This block changes no structure; it only moves the version forward.
						Conexao.Executa("UPDATE Parametro SET Versao=10", cdb);
					}

					#endregion

					#region Preservar xml com data de 90 dias atrás

					if (versao <= 10)
					{
						// The column types depend on the database backend. SQL Server uses INT and
						// XML; Access uses INTEGER and MEMO. If neither check is true, no table is
						// created, yet the version still moves to 11.
						if (Conexao.MSS())
						{
							Conexao.Executa("CREATE TABLE XmlAutorizacao ( " +
											"Empresa       INT     NOT NULL," +
											"NotaFiscal    INT     NOT NULL," +
											"Emissao       DATE    NOT NULL," +
											"Evento        INT     NOT NULL," +
											"Sequencial    INT     NOT NULL," +
											"DocumentoXml  XML     NOT NULL," +
											"CONSTRAINT PK_XmlAutorizacao PRIMARY KEY(Empresa,NotaFiscal,Emissao,Evento,Sequencial))", cdb);
						}
						else if (Conexao.ACC())
						{
							Conexao.Executa("CREATE TABLE XmlAutorizacao ( " +
											"Empresa       INTEGER NOT NULL," +
											"NotaFiscal    INTEGER NOT NULL," +
											"Emissao       DATE    NOT NULL," +
											"Evento        INTEGER NOT NULL," +
											"Sequencial    INTEGER NOT NULL," +
											"DocumentoXml  MEMO    NOT NULL," +
											"CONSTRAINT PK_XmlAutorizacao PRIMARY KEY(Empresa,NotaFiscal,Emissao,Evento,Sequencial))", cdb);
						}

						Conexao.Executa("UPDATE Parametro SET Versao=11", cdb);
					}

					#endregion

					#region Mensagem para fazer CCe automaticamente

					if (versao <= 11)
					{
						// Both forms give the key an auto-numbered value: IDENTITY on SQL Server
						// and AUTOINCREMENT on Access.
						if (Conexao.MSS())
						{
							Conexao.Executa("CREATE TABLE MensagemFazerCCe ( " +
											"MensagemFazerCCe INT NOT NULL IDENTITY," +
											"Empresa INT NOT NULL," +
											"NotaFiscal INT NOT NULL," +
											"Emissao DATE NOT NULL," +
											"Correcao VARCHAR(255) NOT NULL," +
											"DataMensagem DATETIME2(0) NOT NULL," +
											"DataProcessamento DATETIME2(0) NULL," +
											"CONSTRAINT PK_MensagemFazerCCe PRIMARY KEY (MensagemFazerCCe))", cdb);
						}
						else if (Conexao.ACC())
						{
							Conexao.Executa("CREATE TABLE MensagemFazerCCe ( " +
											"MensagemFazerCCe AUTOINCREMENT," +
											"Empresa LONG NOT NULL," +
											"NotaFiscal LONG NOT NULL," +
											"Emissao DATE NOT NULL," +
											"Correcao TEXT(255) NOT NULL," +
											"DataMensagem DATETIME NOT NULL," +
											"DataProcessamento DATETIME NULL," +
											"CONSTRAINT PK_MensagemFazerCCe PRIMARY KEY (MensagemFazerCCe))", cdb);
						}

						Conexao.Executa("UPDATE Parametro SET Versao=12", cdb);
					}

					#endregion

					#region Indices para Processamento NFe

					if (versao <= 12)
					{
						// The second index covers queries that filter by company and by generation
						// date together.
						Conexao.Executa("CREATE INDEX IND_ProcessamentoNFe_Empresa ON ProcessamentoNFe (Empresa)",cdb);
						Conexao.Executa("CREATE INDEX IND_ProcessamentoNFe_DataHoraGeracao ON ProcessamentoNFe (Empresa,DataHoraGeracao)",cdb);

						Conexao.Executa("UPDATE Parametro SET Versao=13", cdb);
					}

					#endregion

					#region Fantasia em Destinatario

					if (versao <= 13)
                    {
						// Here every backend other than SQL Server uses the Access TEXT type,
						// unlike the two blocks above, which test for Access explicitly.
						if (Conexao.MSS())
						{
							Conexao.Executa("ALTER TABLE Destinatario ADD Fantasia VARCHAR(50) NULL", cdb);
						}
						else
						{
							Conexao.Executa("ALTER TABLE Destinatario ADD Fantasia TEXT(50) NULL", cdb);
						}

						Conexao.Executa("UPDATE Parametro SET Versao=14", cdb);
					}

					#endregion
				}
				catch (Exception ex)
                {
					// Shows the full exception text. The version stored so far is left as it is.
					MessageBox.Show(ex.ToString());
                }
                finally
                {
					// Closing here keeps the connection from staying open on either path.
					cdb.Close();
                }
			}
        }
	}
}
