using System.Collections.Generic;
using System.Windows.Forms;
using nfec;
using WeifenLuo.WinFormsUI.Docking;

namespace BrateNia
{
    /// <summary>
    /// Error pane docked at the bottom of the main window: one row per validation error or SEFAZ rejection.
    /// </summary>
    public class frmErros : DockContent
    {
        public int Empresa;
        private DataGridView Grid = new DataGridView();

        public frmErros()
        {
            Text = "Erros";
            Grid.Dock = DockStyle.Fill;
            Grid.ReadOnly = true;
            Grid.AllowUserToAddRows = false;
            Grid.RowHeadersVisible = false;
            Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Grid.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            Grid.Columns.Add("Erro", "Erro");
            Grid.Columns.Add("Posicao", "Posição");
            Grid.Columns.Add("Linha", "Linha");
            Grid.Columns.Add("Observacao", "Observação");
            Grid.Columns["Erro"].FillWeight = 300;
            Controls.Add(Grid);
        }

        /// <summary>
        /// Lists the errors; a null list (no validation result file) leaves the pane empty.
        /// </summary>
        public void CarregaErros(List<nfeErro> erros)
        {
            Grid.Rows.Clear();
            if (erros == null) return;
            foreach (nfeErro erro in erros)
            {
                int linha = Grid.Rows.Add(erro.Erro, erro.Posicao, erro.Linha, erro.Observacao);
                // The row as tall as the error's whole text, wrapped to its column (on Mono the automatic row
                // sizing leaves the last line out).
                Grid.Rows[linha].Height = TextRenderer.MeasureText(erro.Erro ?? "", Grid.Font,
                    new System.Drawing.Size(Grid.Columns["Erro"].Width, 0), TextFormatFlags.WordBreak).Height + 8;
            }
        }
    }
}
