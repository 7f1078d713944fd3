using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BrateNia
{
    /// <summary>
    /// Lists the files of a company's NF-e folders (Parametro: XML, signed, processed, DANFE, returns,
    /// boletos, models); a double-click opens the file.
    /// </summary>
    public class frmGerenciadorDeArquivos : Form
    {
        private ComboBox cmbPasta = new ComboBox();
        private ListView lstArquivos = new ListView();
        private static readonly string[] Pastas = { "DiretorioArquivos", "DiretorioNFeAssinado", "DiretorioNFeProcessado",
            "DiretorioNFeDanfe", "DiretorioNFeRetorno", "DiretorioNFeBoleto", "DiretorioNFeModelos" };

        public frmGerenciadorDeArquivos()
        {
            Text = "Gerenciador de arquivos";
            ClientSize = new System.Drawing.Size(700, 400);
            cmbPasta.Dock = DockStyle.Top;
            cmbPasta.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPasta.SelectedIndexChanged += (s, e) => CarregaArquivos();
            lstArquivos.Dock = DockStyle.Fill;
            lstArquivos.View = View.Details;
            lstArquivos.FullRowSelect = true;
            lstArquivos.Columns.Add("Arquivo", 380);
            lstArquivos.Columns.Add("Data", 140);
            lstArquivos.Columns.Add("Tamanho", 100);
            lstArquivos.DoubleClick += lstArquivos_DoubleClick;
            Controls.Add(lstArquivos);
            Controls.Add(cmbPasta);
            Load += frmGerenciadorDeArquivos_Load;
        }

        private void frmGerenciadorDeArquivos_Load(object sender, EventArgs e)
        {
            using (OleDbConnection bancoNFe = Conexao.getInstancia().AbreConexao())
            {
                bancoNFe.Open();
                OleDbDataReader dr = Conexao.Busca("SELECT * FROM Parametro ORDER BY Empresa", bancoNFe);
                while (dr.Read())
                {
                    foreach (string pasta in Pastas)
                    {
                        string caminho = dr[pasta].ToString();
                        if (caminho != string.Empty)
                        {
                            cmbPasta.Items.Add(caminho);
                        }
                    }
                }
                dr.Close();
            }
            if (cmbPasta.Items.Count > 0)
            {
                cmbPasta.SelectedIndex = 0;
            }
        }

        private void CarregaArquivos()
        {
            lstArquivos.Items.Clear();
            string pasta = cmbPasta.SelectedItem.ToString();
            if (!Directory.Exists(pasta)) return;
            foreach (string arquivo in Directory.GetFiles(pasta))
            {
                FileInfo info = new FileInfo(arquivo);
                ListViewItem item = new ListViewItem(info.Name);
                item.SubItems.Add(info.LastWriteTime.ToString(Comum.gPdh));
                item.SubItems.Add(info.Length.ToString());
                item.Tag = info.FullName;
                lstArquivos.Items.Add(item);
            }
        }

        private void lstArquivos_DoubleClick(object sender, EventArgs e)
        {
            if (lstArquivos.SelectedItems.Count == 0) return;
            try
            {
                Process.Start(lstArquivos.SelectedItems[0].Tag.ToString());
            }
            catch (Exception erro)
            {
                MessageBox.Show(erro.Message, "Gerenciador de arquivos");
            }
        }
    }
}
