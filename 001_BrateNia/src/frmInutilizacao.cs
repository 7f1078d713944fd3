using System;
using System.Windows.Forms;
using nfec;

namespace BrateNia
{
    /// <summary>
    /// Voids a range of unused NF-e numbers of a company at SEFAZ: year, first and last number and the
    /// justification; the SEFAZ reply is shown below.
    /// </summary>
    public class frmInutilizacao : Form
    {
        public int Empresa;
        public string EmpresaDescricao = string.Empty;
        public string ChaveDeRegistro = string.Empty;

        private TextBox txtAno = new TextBox();
        private TextBox txtNumeroInicial = new TextBox();
        private TextBox txtNumeroFinal = new TextBox();
        private TextBox txtJustificativa = new TextBox();
        private TextBox txtRetorno = new TextBox();
        private Button btnInutilizar = new Button();

        public frmInutilizacao()
        {
            Text = "Inutilização de NF-e";
            ClientSize = new System.Drawing.Size(460, 300);
            StartPosition = FormStartPosition.CenterParent;
            txtAno.Text = DateTime.Now.ToString("yy");
            txtJustificativa.Multiline = true;
            txtRetorno.Multiline = true;
            txtRetorno.ReadOnly = true;
            Campo("Ano", txtAno, 10, 60);
            Campo("Número inicial", txtNumeroInicial, 40, 100);
            Campo("Número final", txtNumeroFinal, 70, 100);
            Campo("Justificativa", txtJustificativa, 100, 320);
            txtJustificativa.Height = 60;
            btnInutilizar.Text = "Inutilizar";
            btnInutilizar.SetBounds(120, 170, 100, 25);
            btnInutilizar.Click += btnInutilizar_Click;
            Controls.Add(btnInutilizar);
            Campo("Retorno", txtRetorno, 205, 320);
            txtRetorno.Height = 80;
            Load += (s, e) => Text = "Inutilização de NF-e - " + EmpresaDescricao;
        }

        private void Campo(string rotulo, TextBox caixa, int y, int largura)
        {
            var label = new Label { Text = rotulo, AutoSize = true };
            label.Location = new System.Drawing.Point(10, y + 3);
            caixa.SetBounds(120, y, largura, 22);
            Controls.Add(label);
            Controls.Add(caixa);
        }

        private void btnInutilizar_Click(object sender, EventArgs e)
        {
            nfecsharp nfe = new nfecsharp(ChaveDeRegistro);
            txtRetorno.Text = nfe.NfeInutilizacao(txtAno.Text, txtNumeroInicial.Text, txtNumeroFinal.Text, txtJustificativa.Text);
        }
    }
}
