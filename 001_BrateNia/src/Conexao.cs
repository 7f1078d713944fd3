/*
 * Selects Access or SQL Server once, from the TipoConexao app setting, and holds that choice in
 * static flags. The static helpers use those flags to build SQL literals. AbreConexao hands out
 * new OleDbConnections that callers open and dispose. The flags are set by the private constructor
 * during static initialization, and the runtime completes that before any static field such as
 * gMSS is read.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Configuration;
using System.Data.Odbc;

namespace BrateNia
{
    public class Conexao
    {
        private static readonly Conexao instanciaAccess = new Conexao();

        static bool gACC;
        static bool gMSS;

        private Conexao()
        {
            gACC = false;
            gMSS = false;
            try
            {
                AppSettingsReader appSettingsReader = new AppSettingsReader();
                string wstring = string.Empty;

                // The value is upper-cased, so "acc" or "mss" also match. Any other value selects
                // Access. A missing key makes GetValue throw, and the catch below also falls back
                // to Access.
                string wTipoConexao = appSettingsReader.GetValue("TipoConexao", wstring.GetType()).ToString().ToUpper();
                if (wTipoConexao == "ACC")
                {
                    gACC = true;
                }
                else if (wTipoConexao == "MSS")
                {
                    gMSS = true;
                }
                else
                {
                    gACC = true;
                }

            }
            catch (Exception)
            {
                gACC = true;
                gMSS = false;
            }
        }

        public static Conexao getInstancia()
        {
            return instanciaAccess;
        }

        public OleDbConnection AbreConexao()
        {
            AppSettingsReader appSettingsReader = new AppSettingsReader();
            string wstring = string.Empty;

            // Returns a new, unopened connection on each call. Callers open it and own its
            // disposal, as AtualizaVersaoSistema does with a using block.
            return new OleDbConnection((string)appSettingsReader.GetValue("StringConexao", wstring.GetType()));

        }

        public static string BuscaConfiguracao(string wString)
        {
            try
            {
                AppSettingsReader appSettingsReader = new AppSettingsReader();
                string wstring = string.Empty;
                // On a missing key or another failure, the error is shown in a message box and an
                // empty string is returned instead of throwing.
                return (string)appSettingsReader.GetValue(wString, wstring.GetType());
            }
            catch (Exception erro)
            {
                System.Windows.Forms.MessageBox.Show(erro.ToString());
                return string.Empty;
            }
        }

        public static OleDbDataReader Busca(string query, OleDbConnection conexao)
        {
            OleDbCommand command = new OleDbCommand(query, conexao);
            // The connection must already be open. The caller reads and closes the returned
            // reader.
            return command.ExecuteReader();
        }

        public static int Executa(string query, OleDbConnection conexao)
        {
            OleDbCommand command = new OleDbCommand(query, conexao);
            return command.ExecuteNonQuery();
        }

        public static bool ExisteColuna(string tabela, string coluna, OleDbConnection conexao)
        {
            // GetSchema("COLUMNS") lists every column in the database. The table and column names
            // are placed inside a DataTable filter expression, and any match means the column
            // exists.
            System.Data.DataRow [] rows = conexao.GetSchema("COLUMNS").Select("TABLE_NAME='" + tabela + "' AND COLUMN_NAME='" + coluna + "'");
            if (rows.Length == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// formata Data para o Banco
        /// </summary>
        public static string Fd(DateTime d)
        {
            // SQL Server gets a quoted yyyyMMdd string (read the same whatever the server's
            // language), Access a #-delimited month-first literal; for 5 March 2024 that is
            // '20240305' or #03/05/2024#.
            if (gMSS)
            {
                return "'" + d.ToString("yyyyMMdd") + "'";
            }
            else
            {
                return "#" + d.ToString("MM/dd/yyyy") + "#";
            }
        }

        public static string Fd(string d)
        {
            return Fd(Convert.ToDateTime(d));
        }

        /// <summary>
        /// formata DataHora para o Banco
        /// </summary>
        public static string Fdh(DateTime d)
        {
            if (gMSS)
            {
                // The "s" pattern gives a sortable yyyy-MM-ddTHH:mm:ss value, for example
                // "2000-01-31T13:05:00".
                return "'" + d.ToString("s") + "'";
            }
            else
            {
                return "#" + d.ToString("MM/dd/yyyy HH:mm:ss") + "#";
            }
        }

        public static string Fdh(string d)
        {
            return Fdh(Convert.ToDateTime(d));
        }

        public static string Fs(string s)
        {
            // Doubles embedded single quotes before quoting, so d'agua becomes 'd''agua'.
            return "'" + s.Replace("'","''") + "'";
        }

        public static string Fs(Object s)
        {
            return Fs(s.ToString());
        }

        public static string Fn(int i)
        {
            // Numbers are returned unquoted, so they go straight into SQL text.
            return i.ToString();            
        }

        public static string Fn(String i)
        {
            return i.ToString();
        }

        public static string Fn(Object i)
        {
            return Fn(i.ToString());
        }

        public static bool ACC()
        {
            return gACC;
        }

        public static bool MSS()
        {
            return gMSS;
        }
    }
}
