/*
 * Static helpers that the forms share: numeric and date format patterns, ways to show a
 * DockContent form in the main DockPanel, row selection in a DataGridView by code, text formatting
 * for Brazilian identifiers (CNPJ, CPF, CEP, phone, access key), and an in-place database schema
 * upgrade. The upgrade opens its own connection through Conexao, runs versioned DDL and data steps
 * in ascending threshold order, and then writes the new version into the Empresa table. The
 * formatting methods first strip separators, then left-pad with zeros, then rebuild the mask, so
 * formatted and raw input give the same output.
 */
using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Linq;
using System.Data.OleDb;
using System.Data;


namespace BrateNia
{
    public class Comum
    {

        /// <summary>
        /// Custom .NET numeric patterns: the commas request thousands grouping and the trailing
        /// zeros fix the decimal places, so 1234.5 with gPv2 gives "1,234.50" (separators follow
        /// the current culture); gPv6c keeps six decimals but drops grouping.
        /// </summary>
        public const string gPv2 = "###,##0.00";
        public const string gPv3 = "###,##0.000";
        public const string gPv4 = "###,##0.0000";
        public const string gPv6 = "###,##0.000000";
        public const string gPv6c = "#####0.000000";
        /// <summary>
        /// DateTime.ToString patterns with the day first; the "8" variants use a two-digit year and
        /// the "h" variants append 24-hour time.
        /// </summary>
        public const string gPd = "dd/MM/yyyy";
        public const string gPd8 = "dd/MM/yy";
        public const string gPdh = "dd/MM/yyyy HH:mm:ss";
        public const string gPd8h = "dd/MM/yy HH:mm:ss";
        public const string gPh = "HH:mm:ss";

        /// <summary>
		/// O metodo Chama Form abre o formulario como documento na janela principal
		/// </summary>
		public static void ChamaForm(DockContent pForm, DockPanel pPainel)
        {
            // Setting DockAreas before Show limits the form to the tabbed document area, so the
            // panel opens it there and the user cannot drag it into a side dock.
            pForm.DockAreas = DockAreas.Document;
            pForm.Show(pPainel);
        }

        public static void ChamaFormBottom(DockContent pForm, DockPanel pPainel)
        {
            // Same as ChamaForm, but the form is limited to the bottom dock strip.
            pForm.DockAreas = DockAreas.DockBottom;
            pForm.Show(pPainel);
        }

        /// <summary>
        /// Each row's Coluna cell is parsed as an int and compared with Codigo. Single throws if no
        /// row matches or more than one does, and int.Parse throws on a non-numeric cell.
        /// </summary>
        public static void SelecionaLinhaGrid(DataGridView Grid, int Codigo, string Coluna)
        {
            Grid.ClearSelection();
            Grid.Rows[(from a in Grid.Rows.Cast<DataGridViewRow>()
                       where int.Parse(a.Cells[Coluna].Value.ToString())==Codigo
                       select a).Single().Index].Selected = true;
            // Scrolls the grid so the row just selected is the first one visible.
            Grid.FirstDisplayedScrollingRowIndex = Grid.SelectedRows[0].Index;
        }

        public static void Mensagem(string strMensagem)
        {
            MessageBox.Show(strMensagem.ToString());
        }

        public static bool ValidaEnderecoEmail(string enderecoEmail)
        {
            try
            {
                // Carrega Endereco de Email
                string wEndEmail = enderecoEmail;
                // Aplica regext para verificar email valido
                System.Text.RegularExpressions.Regex sEmailValido = new System.Text.RegularExpressions.Regex(@"^[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z_+])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9}$");
                // Verifica email valido
                if (sEmailValido.IsMatch(wEndEmail))
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Parts are appended only when non-empty: ("Rua A","10","apto 2") gives "Rua A, 10 apto
        /// 2". An empty logradouro with numero "10" gives ", 10". A null argument throws on Length.
        /// </summary>
        public static string MontaEndereco(string logradouro, string numero, string complemento)
        {
            string record = string.Empty;
            if (logradouro.Length > 0)
            {
                record = logradouro;
            }
            if (numero.Length > 0)
            {
                record = record + ", " + numero;
            }
            if (complemento.Length > 0)
            {
                record = record + " " + complemento;
            }
            return record;
        }

        /// <summary>
        /// Right-pads with zeros to 44 characters, then emits groups of four. For 44 characters
        /// there are 11 groups, and the space is skipped after the group that starts at index 40,
        /// so no space trails.
        /// </summary>
        public static string FormataChaveAcesso(string chave)
        {
            string retorno = string.Empty;
            if (chave.Length < 44)
            {
                chave = chave + new string('0', 44 - chave.Length);
            }
            for (int i = 0; i < chave.Length; i += 4)
            {
                retorno += chave.Substring(i, 4);
                if (i < 40)
                {
                    retorno += " ";
                }
            }
            return retorno;
        }

        public static string FormataCnpj(string cnpj)
        {
            // Zeros are padded on the left, so "1234567000199" becomes "01.234.567/0001-99". An
            // already formatted CNPJ gives the same result.
            string CNPJ = cnpj.Replace(".", "").Replace("/", "").Replace("-", "");
            if (CNPJ.Length < 14)
            {
                CNPJ = new String('0', 14 - CNPJ.Length) + CNPJ;
            }
            // Splits the 14 digits as 2.3.3/4-2.
            return CNPJ.Substring(0, 2) + "." + CNPJ.Substring(2, 3) + "." + CNPJ.Substring(5, 3) + "/" + CNPJ.Substring(8, 4) + "-" + CNPJ.Substring(12, 2);
        }

        /// <summary>
        /// Strips dots and dashes, then left-pads to 11 digits: "1234567890" becomes "01234567890"
        /// and then "012.345.678-90".
        /// </summary>
        public static string FormataCpf(string cpf)
        {
            string CPF = cpf.Replace(".", "").Replace("-", "");
            if (CPF.Length < 11)
            {
                CPF = new String('0', 11 - CPF.Length) + CPF;
            }
            return CPF.Substring(0, 3) + "." + CPF.Substring(3, 3) + "." + CPF.Substring(6, 3) + "-" + CPF.Substring(9, 2);
        }

        /// <summary>
        /// "12345" is padded to "00012345" and returned as "00012-345".
        /// </summary>
        public static string FormataCep(string cep)
        {
            string CEP = cep.Replace("-", "");
            if (CEP.Length < 8)
            {
                CEP = new String('0', 8 - CEP.Length) + CEP;
            }
            return CEP.Substring(0, 5) + "-" + CEP.Substring(5, 3);
        }

        /// <summary>
        /// After separators are stripped, 8 or 9 digits are treated as a local number and 10 or 11
        /// as two area-code digits plus the number: "11987654321" gives "(11) 98765-4321". Any
        /// other length returns the input exactly as received, separators included.
        /// </summary>
        public static string FormataTelefone(string fone)
        {

            string FONE = fone.Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "").Replace(".", "");
            if (FONE.Length == 8)
            {
                return FONE.Substring(0, 4) + "-" + FONE.Substring(4, 4);
            }
            if (FONE.Length == 9)
            {
                return FONE.Substring(0, 5) + "-" + FONE.Substring(5, 4);
            }
            if (FONE.Length == 10)
            {
                return "(" + FONE.Substring(0, 2) + ") " + FONE.Substring(2, 4) + "-" + FONE.Substring(6, 4);
            }
            if (FONE.Length == 11)
            {
                return "(" + FONE.Substring(0, 2) + ") " + FONE.Substring(2, 5) + "-" + FONE.Substring(7, 4);
            }
            return fone;
        }

        public static string AtualizaVersaoSistema(string versaoAtual, string versaoNova)
        {
            using (OleDbConnection conexao = Conexao.getInstancia().AbreConexao())
            {
                try
                {
                    conexao.Open();

                    // Atualiza Estruturas de Dados
                    int wVersaoAtual = int.Parse(versaoAtual.Replace(".", ""));
                    int wVersaoNova = int.Parse(versaoNova.Replace(".", ""));

                    if (wVersaoAtual <= 201)
                    {
                        OleDbCommand wCmd = new OleDbCommand("ALTER TABLE ProcessamentoNFe ADD DataEnvioEmailCancelamento DATETIME NULL", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();

                        // Backfills the column just added, but only for rows whose CodigoSituacao
                        // is 6.
                        wCmd = new OleDbCommand("UPDATE ProcessamentoNFe SET DataEnvioEmailCancelamento=#01/01/1900 00:00:01# WHERE CodigoSituacao=6", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();
                    }

                    if (wVersaoAtual <= 2041)
                    {
                        new OleDbCommand("INSERT INTO Situacao ( CodigoSituacao, Descricao, PermiteExclusao ) VALUES (7, 'Denegada','N')", conexao).ExecuteNonQuery();
                    }

                    if (wVersaoAtual < 2044)
                    {
                        OleDbCommand wCmd;

                        // Evento is created first because the foreign key added below makes
                        // RegistroEvento.CodigoEvento reference it.
                        wCmd = new OleDbCommand ("CREATE TABLE Evento (CodigoEvento LONG NOT NULL"+
                                                  ", Descricao TEXT(60) NULL"+
                                                  ", CONSTRAINT PK_CodigoEvento PRIMARY KEY(CodigoEvento))", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();

                        wCmd = new OleDbCommand("CREATE TABLE RegistroEvento ("+
                                                 "IdRegistroEvento AUTOINCREMENT NOT NULL"+
                                                ",CodigoEvento LONG NOT NULL"+
                                                ",Data DATETIME NOT NULL"+
                                                ",Empresa LONG NOT NULL"+
                                                ",NotaFiscal DOUBLE NOT NULL"+
                                                ",Emissao DATE NOT NULL"+
                                                ",Texto MEMO NOT NULL"+
                                                ",Protocolo TEXT(50) NULL"+
                                                ",RetornoSefaz TEXT(255) NULL"+
                                                ",NumeroLote LONG NULL"+
                                                ",SequencialCCe LONG NULL"+
                                                ",CONSTRAINT PK_IdRegistroEvento PRIMARY KEY(IdRegistroEvento))", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();

                        wCmd = new OleDbCommand("ALTER TABLE RegistroEvento ADD CONSTRAINT EventoRegistroEvento"+
                                             " FOREIGN KEY (CodigoEvento) REFERENCES Evento (CodigoEvento)", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();
                        
                        // Seeds the Evento row that RegistroEvento entries for this code need in
                        // order to satisfy the foreign key.
                        new OleDbCommand("INSERT INTO Evento ( CodigoEvento, Descricao ) VALUES (110110, 'Carta de Correção Eletrônica')", conexao).ExecuteNonQuery();

                    }

                    if (wVersaoAtual < 2045)
                    {
                        OleDbCommand wCmd = new OleDbCommand("ALTER TABLE Destinatario ALTER COLUMN Email TEXT(255) NULL", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();
                    }

                    if (wVersaoAtual < 2047)
                    {
                        OleDbCommand wCmd;

                        wCmd = new OleDbCommand("ALTER TABLE RegistroEvento ADD COLUMN SequencialCancel INTEGER NULL", conexao);
                        wCmd.ExecuteNonQuery();
                        wCmd.Dispose();

                        new OleDbCommand("INSERT INTO Evento ( CodigoEvento, Descricao ) VALUES (110111, 'Cancelamento')", conexao).ExecuteNonQuery();
                    }

                    if (wVersaoAtual < 2048)
                    {
                        Conexao.Executa("ALTER TABLE ProcessamentoNFe ADD DataEnvioEmailCCe DATETIME NULL", conexao);
                        // This uses Access join-update syntax. It stamps DataEnvioEmailCCe only on
                        // notes that have a RegistroEvento with the same Empresa, NotaFiscal and
                        // Emissao and whose DataEnvioEmail is already set.
                        Conexao.Executa("UPDATE ProcessamentoNFe INNER JOIN RegistroEvento ON RegistroEvento.Empresa=ProcessamentoNFe.Empresa AND RegistroEvento.NotaFiscal="+
                         "ProcessamentoNFe.NotaFiscal AND RegistroEvento.Emissao=ProcessamentoNFe.Emissao SET DataEnvioEmailCCe=#01/01/1970#"+
                         " WHERE ProcessamentoNFe.DataEnvioEmail IS NOT NULL",conexao);
                    }


                    // OleDb binds ? markers by position, not by name. The dotted versaoNova string
                    // is written to every Empresa row, because the statement has no WHERE clause.
                    OleDbCommand cmd = new OleDbCommand("UPDATE Empresa Set VesaoSistema=?",conexao);
                    cmd.Parameters.AddWithValue("@VesaoSistema", versaoNova);
	                cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    return "ok";
                }
                catch (Exception exm)
                { throw new Exception(exm.Message); }
                finally { conexao.Close(); }
            }
        }
    }
}
