using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace BrateNia
{
    /// <summary>
    /// The start-up settings of each company (its Parametro row: folders, registry key, DANFE printing,
    /// days to cancel), edited in a grid and written back with Gravar.
    /// </summary>
    public class frmConfiguracao : Form
    {
        private DataGridView Grid = new DataGridView();
        private Button btnGravar = new Button();
        private DataTable Parametros = new DataTable("Parametro");

        public frmConfiguracao()
        {
            Text = "Configurações";
            ClientSize = new System.Drawing.Size(760, 300);
            Grid.Dock = DockStyle.Fill;
            Grid.AllowUserToAddRows = false;
            Grid.AllowUserToDeleteRows = false;
            btnGravar.Text = "Gravar";
            btnGravar.Dock = DockStyle.Bottom;
            btnGravar.Click += btnGravar_Click;
            Controls.Add(Grid);
            Controls.Add(btnGravar);
            Load += frmConfiguracao_Load;
        }

        private void frmConfiguracao_Load(object sender, EventArgs e)
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                bancoNFe.Open();
                DataSet ds = new DataSet();
                new OleDbDataAdapter("SELECT * FROM Parametro ORDER BY Empresa", bancoNFe).Fill(ds, "Parametro");
                Parametros = ds.Tables["Parametro"];
            }
            Grid.DataSource = Parametros;
            Grid.Columns["Empresa"].ReadOnly = true;
        }

        /// <summary>Writes each changed value of each row with its own UPDATE.</summary>
        private void btnGravar_Click(object sender, EventArgs e)
        {
            Grid.EndEdit();
            BindingContext[Parametros].EndCurrentEdit();
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                bancoNFe.Open();
                foreach (DataRow linha in Parametros.Rows)
                {
                    if (linha.RowState != DataRowState.Modified) continue;
                    foreach (DataColumn coluna in Parametros.Columns)
                    {
                        if (Equals(linha[coluna, DataRowVersion.Original], linha[coluna, DataRowVersion.Current])) continue;
                        OleDbCommand cmd = new OleDbCommand("UPDATE Parametro SET " + coluna.ColumnName + "=? WHERE Empresa=?", bancoNFe);
                        cmd.Parameters.AddWithValue("@" + coluna.ColumnName, linha[coluna]);
                        cmd.Parameters.AddWithValue("@Empresa", linha["Empresa"]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            Parametros.AcceptChanges();
            MessageBox.Show("Configurações gravadas.", "Gerenciador de NF-e");
        }
    }
}
