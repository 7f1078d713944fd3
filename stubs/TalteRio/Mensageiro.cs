// Stands in for TalteRio, the ERP's messenger library (outside code, not served): Mensageiro delivers the
// correction-letter (CC-e) requests the ERP leaves in the MensagemFazerCCe table as AoFazerCCe events,
// raised on the thread that created it (the UI thread). Compiled as source into 001_BrateNia.
using System;
using System.Configuration;
using System.Data.OleDb;
using System.Windows.Forms;

namespace TalteRio
{
    /// <summary>A correction the ERP asks for: the invoice (company, number, issue date) and the text.</summary>
    public class CCeEventData : EventArgs
    {
        public int Empresa { get; set; }
        public int NotaFiscal { get; set; }
        public DateTime Emissao { get; set; }
        public string Correcao { get; set; }
    }

    /// <summary>
    /// Receives the messages sent by the peer application to this one. Every few seconds it takes the oldest
    /// unprocessed MensagemFazerCCe row, claims it by setting DataProcessamento (only one receiver wins a row,
    /// even with several open) and raises AoFazerCCe with it.
    /// </summary>
    public class Mensageiro
    {
        public event EventHandler<CCeEventData> AoFazerCCe;

        public string Aplicacao { get; private set; }
        public string Remetente { get; private set; }

        private readonly Timer timer = new Timer();

        public Mensageiro(string aplicacao, string remetente)
        {
            Aplicacao = aplicacao;
            Remetente = remetente;
            timer.Interval = 5000;
            timer.Tick += (s, e) => Recebe();
            timer.Start();
        }

        /// <summary>Takes and delivers at most one pending request; returns whether one was delivered.</summary>
        public bool Recebe()
        {
            if (AoFazerCCe == null) return false;
            CCeEventData dados = null;
            timer.Stop();
            try
            {
                using (var conexao = new OleDbConnection(ConfigurationManager.AppSettings["StringConexao"]))
                {
                    conexao.Open();
                    int id = 0;
                    var leitor = new OleDbCommand("SELECT TOP 1 MensagemFazerCCe, Empresa, NotaFiscal, Emissao, Correcao FROM MensagemFazerCCe" +
                        " WHERE DataProcessamento IS NULL ORDER BY MensagemFazerCCe", conexao).ExecuteReader();
                    if (leitor.Read())
                    {
                        id = Convert.ToInt32(leitor["MensagemFazerCCe"]);
                        dados = new CCeEventData
                        {
                            Empresa = Convert.ToInt32(leitor["Empresa"]),
                            NotaFiscal = Convert.ToInt32(leitor["NotaFiscal"]),
                            Emissao = Convert.ToDateTime(leitor["Emissao"]),
                            Correcao = leitor["Correcao"].ToString()
                        };
                    }
                    leitor.Close();
                    if (dados != null)
                    {
                        var claim = new OleDbCommand("UPDATE MensagemFazerCCe SET DataProcessamento=? WHERE MensagemFazerCCe=? AND DataProcessamento IS NULL", conexao);
                        claim.Parameters.AddWithValue("@DataProcessamento", DateTime.Now);
                        claim.Parameters.AddWithValue("@MensagemFazerCCe", id);
                        if (claim.ExecuteNonQuery() != 1) dados = null;
                    }
                }
            }
            catch (Exception erro)
            {
                System.Diagnostics.Trace.WriteLine("Mensageiro: " + erro.Message);
                dados = null;
            }
            try
            {
                if (dados != null) AoFazerCCe(this, dados);
            }
            finally
            {
                timer.Start();
            }
            return dados != null;
        }
    }
}
