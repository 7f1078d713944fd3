namespace BrateNia
{
    partial class frmEmissor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEmissor));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonAtualizar = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCancelar = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonExcluir = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripComboBoxDanfe = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonImpressao = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxEmpresa = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonInutilizacao = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStriptextPesquisa = new System.Windows.Forms.ToolStripTextBox();
            this.timerAtualizaGrid = new System.Windows.Forms.Timer(this.components);
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusSendMail = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripCertificado = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripTipoConexao = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.btnVoltar = new System.Windows.Forms.Button();
            this.btnAvancar = new System.Windows.Forms.Button();
            this.Grid = new System.Windows.Forms.DataGridView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copiarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reenviarEmailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.button7 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonAssinarValidar = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonTransmitir = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonConsultarSituacao = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonEnviaEmail = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonCancelarNFe = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonInutilizacaoNFe = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCCe = new System.Windows.Forms.ToolStripButton();
            this.toolStripSituacao = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxSituacao = new System.Windows.Forms.ToolStripComboBox();
            this.timerIniciaThread = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorkerConsultaSituacao = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerGerarLote = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorkerEnviaEmail = new System.ComponentModel.BackgroundWorker();
            this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
            this.NFe = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.NotaFiscal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Emissao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataAutorizacao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Emitente = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Destinatario = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Situacao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ChaveAcessoNFe = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Protocolo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataEmail = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PermiteExclusao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CodigoSituacao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Evento = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CodigoCliente = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStrip1.SuspendLayout();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.toolStripSituacao.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonAtualizar,
            this.toolStripButtonCancelar,
            this.toolStripButtonExcluir,
            this.toolStripSeparator3,
            this.toolStripComboBoxDanfe,
            this.toolStripButtonImpressao,
            this.toolStripSeparator2,
            this.toolStripLabel3,
            this.toolStripComboBoxEmpresa,
            this.toolStripButtonInutilizacao});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip1.Size = new System.Drawing.Size(1056, 25);
            this.toolStrip1.Stretch = true;
            this.toolStrip1.TabIndex = 8;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonAtualizar
            // 
            this.toolStripButtonAtualizar.Image = global::BrateNia.Properties.Resources.atualizar2;
            this.toolStripButtonAtualizar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAtualizar.Name = "toolStripButtonAtualizar";
            this.toolStripButtonAtualizar.Size = new System.Drawing.Size(73, 22);
            this.toolStripButtonAtualizar.Text = "Atualizar";
            this.toolStripButtonAtualizar.ToolTipText = "Atualizar Grid";
            this.toolStripButtonAtualizar.Click += new System.EventHandler(this.toolStripButtonAtualizar_Click);
            // 
            // toolStripButtonCancelar
            // 
            this.toolStripButtonCancelar.Image = global::BrateNia.Properties.Resources.cancelar;
            this.toolStripButtonCancelar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCancelar.Name = "toolStripButtonCancelar";
            this.toolStripButtonCancelar.Size = new System.Drawing.Size(73, 22);
            this.toolStripButtonCancelar.Text = "Cancelar";
            this.toolStripButtonCancelar.ToolTipText = "Cancelar NF-e";
            this.toolStripButtonCancelar.Visible = false;
            // 
            // toolStripButtonExcluir
            // 
            this.toolStripButtonExcluir.Image = global::BrateNia.Properties.Resources.delete_16x16;
            this.toolStripButtonExcluir.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExcluir.Name = "toolStripButtonExcluir";
            this.toolStripButtonExcluir.Size = new System.Drawing.Size(62, 22);
            this.toolStripButtonExcluir.Text = "Excluir";
            this.toolStripButtonExcluir.ToolTipText = "Excluir NF-e";
            this.toolStripButtonExcluir.Click += new System.EventHandler(this.toolStripButtonExcluir_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripComboBoxDanfe
            // 
            this.toolStripComboBoxDanfe.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxDanfe.Items.AddRange(new object[] {
            "Impressora",
            "Tela",
            "PDF"});
            this.toolStripComboBoxDanfe.MergeIndex = 0;
            this.toolStripComboBoxDanfe.Name = "toolStripComboBoxDanfe";
            this.toolStripComboBoxDanfe.Size = new System.Drawing.Size(100, 25);
            this.toolStripComboBoxDanfe.ToolTipText = "Modo de impressão";
            // 
            // toolStripButtonImpressao
            // 
            this.toolStripButtonImpressao.Image = global::BrateNia.Properties.Resources.Print;
            this.toolStripButtonImpressao.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonImpressao.Name = "toolStripButtonImpressao";
            this.toolStripButtonImpressao.Size = new System.Drawing.Size(58, 22);
            this.toolStripButtonImpressao.Text = "Danfe";
            this.toolStripButtonImpressao.ToolTipText = "Imprimir Danfe";
            this.toolStripButtonImpressao.Click += new System.EventHandler(this.toolStripButtonImpressao_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(55, 22);
            this.toolStripLabel3.Text = "Empresa:";
            // 
            // toolStripComboBoxEmpresa
            // 
            this.toolStripComboBoxEmpresa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxEmpresa.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripComboBoxEmpresa.Name = "toolStripComboBoxEmpresa";
            this.toolStripComboBoxEmpresa.Size = new System.Drawing.Size(230, 25);
            this.toolStripComboBoxEmpresa.ToolTipText = "Empresa";
            this.toolStripComboBoxEmpresa.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxEmpresa_SelectedIndexChanged);
            this.toolStripComboBoxEmpresa.Click += new System.EventHandler(this.toolStripComboBoxEmpresa_Click);
            // 
            // toolStripButtonInutilizacao
            // 
            this.toolStripButtonInutilizacao.Image = global::BrateNia.Properties.Resources.inutilizacao;
            this.toolStripButtonInutilizacao.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonInutilizacao.Name = "toolStripButtonInutilizacao";
            this.toolStripButtonInutilizacao.Size = new System.Drawing.Size(87, 22);
            this.toolStripButtonInutilizacao.Text = "Inutilização";
            this.toolStripButtonInutilizacao.ToolTipText = "Inutilização de NFe";
            this.toolStripButtonInutilizacao.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStriptextPesquisa
            // 
            this.toolStriptextPesquisa.Name = "toolStriptextPesquisa";
            this.toolStriptextPesquisa.Size = new System.Drawing.Size(100, 25);
            // 
            // timerAtualizaGrid
            // 
            this.timerAtualizaGrid.Interval = 5000;
            this.timerAtualizaGrid.Tick += new System.EventHandler(this.timerAtualizaGrid_Tick);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.AutoScroll = true;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer2);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1056, 512);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(1056, 609);
            this.toolStripContainer1.TabIndex = 9;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip2);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip3);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripSituacao);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusSendMail,
            this.toolStripStatusLabel1,
            this.toolStripCertificado,
            this.toolStripTipoConexao});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1056, 22);
            this.statusStrip1.TabIndex = 11;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusSendMail
            // 
            this.toolStripStatusSendMail.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusSendMail.Image = global::BrateNia.Properties.Resources.sendmail;
            this.toolStripStatusSendMail.Name = "toolStripStatusSendMail";
            this.toolStripStatusSendMail.Size = new System.Drawing.Size(16, 17);
            this.toolStripStatusSendMail.Text = "toolStripStatusLabel2";
            this.toolStripStatusSendMail.ToolTipText = "Enviando e-mail";
            this.toolStripStatusSendMail.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(340, 17);
            this.toolStripStatusLabel1.Text = "Copyright © 2011-2012 Fornecedor Exemplo Ltda   - ";
            // 
            // toolStripCertificado
            // 
            this.toolStripCertificado.Name = "toolStripCertificado";
            this.toolStripCertificado.Size = new System.Drawing.Size(132, 17);
            this.toolStripCertificado.Text = "Selecione uma empresa";
            // 
            // toolStripTipoConexao
            // 
            this.toolStripTipoConexao.Name = "toolStripTipoConexao";
            this.toolStripTipoConexao.Size = new System.Drawing.Size(54, 17);
            this.toolStripTipoConexao.Text = "Conexão";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer1);
            this.splitContainer2.Panel1.Controls.Add(this.Grid);
            this.splitContainer2.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.button7);
            this.splitContainer2.Panel2.Controls.Add(this.button4);
            this.splitContainer2.Panel2.Controls.Add(this.button3);
            this.splitContainer2.Panel2.Controls.Add(this.button2);
            this.splitContainer2.Panel2.Controls.Add(this.button1);
            this.splitContainer2.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainer2.Panel2Collapsed = true;
            this.splitContainer2.Size = new System.Drawing.Size(1056, 512);
            this.splitContainer2.SplitterDistance = 350;
            this.splitContainer2.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 484);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.btnVoltar);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.btnAvancar);
            this.splitContainer1.Size = new System.Drawing.Size(1053, 25);
            this.splitContainer1.SplitterDistance = 525;
            this.splitContainer1.TabIndex = 10;
            // 
            // btnVoltar
            // 
            this.btnVoltar.BackColor = System.Drawing.Color.Gainsboro;
            this.btnVoltar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnVoltar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnVoltar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnVoltar.Image = ((System.Drawing.Image)(resources.GetObject("btnVoltar.Image")));
            this.btnVoltar.Location = new System.Drawing.Point(0, 0);
            this.btnVoltar.Margin = new System.Windows.Forms.Padding(0);
            this.btnVoltar.Name = "btnVoltar";
            this.btnVoltar.Size = new System.Drawing.Size(525, 25);
            this.btnVoltar.TabIndex = 0;
            this.btnVoltar.UseVisualStyleBackColor = false;
            this.btnVoltar.Click += new System.EventHandler(this.btnVoltar_Click);
            // 
            // btnAvancar
            // 
            this.btnAvancar.BackColor = System.Drawing.Color.Gainsboro;
            this.btnAvancar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnAvancar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnAvancar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAvancar.Image = ((System.Drawing.Image)(resources.GetObject("btnAvancar.Image")));
            this.btnAvancar.Location = new System.Drawing.Point(0, 0);
            this.btnAvancar.Name = "btnAvancar";
            this.btnAvancar.Size = new System.Drawing.Size(524, 25);
            this.btnAvancar.TabIndex = 0;
            this.btnAvancar.UseVisualStyleBackColor = false;
            this.btnAvancar.Click += new System.EventHandler(this.btnAvancar_Click);
            // 
            // Grid
            // 
            this.Grid.AllowUserToAddRows = false;
            this.Grid.AllowUserToDeleteRows = false;
            this.Grid.AllowUserToOrderColumns = true;
            this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Grid.BackgroundColor = System.Drawing.Color.White;
            this.Grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NFe,
            this.NotaFiscal,
            this.Emissao,
            this.DataAutorizacao,
            this.Emitente,
            this.Destinatario,
            this.Situacao,
            this.ChaveAcessoNFe,
            this.Protocolo,
            this.DataEmail,
            this.PermiteExclusao,
            this.CodigoSituacao,
            this.Evento,
            this.CodigoCliente});
            this.Grid.ContextMenuStrip = this.contextMenuStrip1;
            this.Grid.Location = new System.Drawing.Point(-3, 3);
            this.Grid.MultiSelect = false;
            this.Grid.Name = "Grid";
            this.Grid.Size = new System.Drawing.Size(1056, 481);
            this.Grid.TabIndex = 9;
            this.Grid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.Grid_CellDoubleClick);
            this.Grid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.Grid_CellMouseDown);
            this.Grid.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.Grid_RowPrePaint);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copiarToolStripMenuItem,
            this.reenviarEmailToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(152, 48);
            // 
            // copiarToolStripMenuItem
            // 
            this.copiarToolStripMenuItem.Name = "copiarToolStripMenuItem";
            this.copiarToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.copiarToolStripMenuItem.Text = "Copiar";
            this.copiarToolStripMenuItem.Click += new System.EventHandler(this.copiarToolStripMenuItem_Click);
            // 
            // reenviarEmailToolStripMenuItem
            // 
            this.reenviarEmailToolStripMenuItem.Name = "reenviarEmailToolStripMenuItem";
            this.reenviarEmailToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.reenviarEmailToolStripMenuItem.Text = "Reenviar email";
            this.reenviarEmailToolStripMenuItem.Click += new System.EventHandler(this.reenviarEmailToolStripMenuItem_Click);
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(632, 20);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(140, 53);
            this.button7.TabIndex = 17;
            this.button7.Text = "teste";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Visible = false;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(486, 20);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(140, 53);
            this.button4.TabIndex = 16;
            this.button4.Text = "Consulta situação";
            this.button4.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(340, 20);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(140, 53);
            this.button3.TabIndex = 15;
            this.button3.Text = "Gerar Lote >>";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(194, 20);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(140, 53);
            this.button2.TabIndex = 14;
            this.button2.Text = "Assinar/validar >>";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Enabled = false;
            this.button1.Location = new System.Drawing.Point(48, 20);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(140, 53);
            this.button1.TabIndex = 13;
            this.button1.Text = "Gera xml";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonAssinarValidar,
            this.toolStripButtonTransmitir,
            this.toolStripButtonConsultarSituacao,
            this.toolStripButtonEnviaEmail,
            this.toolStripSeparator5});
            this.toolStrip2.Location = new System.Drawing.Point(3, 25);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip2.Size = new System.Drawing.Size(439, 25);
            this.toolStrip2.TabIndex = 0;
            // 
            // toolStripButtonAssinarValidar
            // 
            this.toolStripButtonAssinarValidar.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonAssinarValidar.Image")));
            this.toolStripButtonAssinarValidar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAssinarValidar.Name = "toolStripButtonAssinarValidar";
            this.toolStripButtonAssinarValidar.Size = new System.Drawing.Size(91, 22);
            this.toolStripButtonAssinarValidar.Text = "Validar NF-e";
            this.toolStripButtonAssinarValidar.ToolTipText = "Validar e assinar NFe";
            this.toolStripButtonAssinarValidar.Click += new System.EventHandler(this.toolStripButtonAssinarValidar_Click);
            // 
            // toolStripButtonTransmitir
            // 
            this.toolStripButtonTransmitir.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonTransmitir.Image")));
            this.toolStripButtonTransmitir.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonTransmitir.Name = "toolStripButtonTransmitir";
            this.toolStripButtonTransmitir.Size = new System.Drawing.Size(108, 22);
            this.toolStripButtonTransmitir.Text = "Transmitir NF-e";
            this.toolStripButtonTransmitir.ToolTipText = "Transmitir para a Sefaz";
            this.toolStripButtonTransmitir.Click += new System.EventHandler(this.toolStripButtonTransmitir_Click);
            // 
            // toolStripButtonConsultarSituacao
            // 
            this.toolStripButtonConsultarSituacao.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonConsultarSituacao.Image")));
            this.toolStripButtonConsultarSituacao.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonConsultarSituacao.Name = "toolStripButtonConsultarSituacao";
            this.toolStripButtonConsultarSituacao.Size = new System.Drawing.Size(126, 22);
            this.toolStripButtonConsultarSituacao.Text = "Consultar Situação";
            this.toolStripButtonConsultarSituacao.ToolTipText = "Consultar situação da NF-e";
            this.toolStripButtonConsultarSituacao.Click += new System.EventHandler(this.toolStripButtonConsultarSituacao_Click);
            // 
            // toolStripButtonEnviaEmail
            // 
            this.toolStripButtonEnviaEmail.Enabled = false;
            this.toolStripButtonEnviaEmail.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonEnviaEmail.Image")));
            this.toolStripButtonEnviaEmail.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEnviaEmail.Name = "toolStripButtonEnviaEmail";
            this.toolStripButtonEnviaEmail.Size = new System.Drawing.Size(96, 22);
            this.toolStripButtonEnviaEmail.Text = "Enviar e-mail";
            this.toolStripButtonEnviaEmail.ToolTipText = "Enviar e-mail da Danfe";
            this.toolStripButtonEnviaEmail.Click += new System.EventHandler(this.toolStripButtonEnviaEmail_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStrip3
            // 
            this.toolStrip3.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonCancelarNFe,
            this.toolStripSeparator4,
            this.toolStripButtonInutilizacaoNFe,
            this.toolStripButtonCCe});
            this.toolStrip3.Location = new System.Drawing.Point(222, 50);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(212, 25);
            this.toolStrip3.TabIndex = 11;
            // 
            // toolStripButtonCancelarNFe
            // 
            this.toolStripButtonCancelarNFe.Image = global::BrateNia.Properties.Resources.cancelar;
            this.toolStripButtonCancelarNFe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCancelarNFe.Name = "toolStripButtonCancelarNFe";
            this.toolStripButtonCancelarNFe.Size = new System.Drawing.Size(73, 22);
            this.toolStripButtonCancelarNFe.Text = "Cancelar";
            this.toolStripButtonCancelarNFe.ToolTipText = "Cancelar NF-e";
            this.toolStripButtonCancelarNFe.Click += new System.EventHandler(this.toolStripButtonCancelarNFe_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonInutilizacaoNFe
            // 
            this.toolStripButtonInutilizacaoNFe.Image = global::BrateNia.Properties.Resources.inutilizacao;
            this.toolStripButtonInutilizacaoNFe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonInutilizacaoNFe.Name = "toolStripButtonInutilizacaoNFe";
            this.toolStripButtonInutilizacaoNFe.Size = new System.Drawing.Size(72, 22);
            this.toolStripButtonInutilizacaoNFe.Text = "Inutilizar";
            this.toolStripButtonInutilizacaoNFe.ToolTipText = "Inutilizar NFe";
            this.toolStripButtonInutilizacaoNFe.Click += new System.EventHandler(this.toolStripButtonInutilizacaoNFe_Click);
            // 
            // toolStripButtonCCe
            // 
            this.toolStripButtonCCe.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCCe.Image")));
            this.toolStripButtonCCe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCCe.Name = "toolStripButtonCCe";
            this.toolStripButtonCCe.Size = new System.Drawing.Size(49, 22);
            this.toolStripButtonCCe.Text = "CCe";
            this.toolStripButtonCCe.ToolTipText = "Carta de Correção Eletrônica";
            this.toolStripButtonCCe.Click += new System.EventHandler(this.toolStripButtonCCe_Click);
            // 
            // toolStripSituacao
            // 
            this.toolStripSituacao.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripSituacao.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.toolStripComboBoxSituacao});
            this.toolStripSituacao.Location = new System.Drawing.Point(3, 50);
            this.toolStripSituacao.Name = "toolStripSituacao";
            this.toolStripSituacao.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStripSituacao.Size = new System.Drawing.Size(219, 25);
            this.toolStripSituacao.TabIndex = 10;
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(55, 22);
            this.toolStripLabel2.Text = "Situação:";
            // 
            // toolStripComboBoxSituacao
            // 
            this.toolStripComboBoxSituacao.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxSituacao.Name = "toolStripComboBoxSituacao";
            this.toolStripComboBoxSituacao.Size = new System.Drawing.Size(150, 25);
            this.toolStripComboBoxSituacao.SelectedIndexChanged += new System.EventHandler(this.toolStripComboBoxSituacao_SelectedIndexChanged);
            // 
            // timerIniciaThread
            // 
            this.timerIniciaThread.Interval = 60000;
            this.timerIniciaThread.Tick += new System.EventHandler(this.timerIniciaThread_Tick);
            // 
            // backgroundWorkerConsultaSituacao
            // 
            this.backgroundWorkerConsultaSituacao.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerConsultaSituacao_DoWork);
            this.backgroundWorkerConsultaSituacao.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerConsultaSituacao_RunWorkerCompleted);
            // 
            // backgroundWorkerEnviaEmail
            // 
            this.backgroundWorkerEnviaEmail.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerEnviaEmail_DoWork);
            this.backgroundWorkerEnviaEmail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerEnviaEmail_RunWorkerCompleted);
            // 
            // dataGridViewImageColumn1
            // 
            this.dataGridViewImageColumn1.HeaderText = "CCe";
            this.dataGridViewImageColumn1.Image = global::BrateNia.Properties.Resources.cce2;
            this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            this.dataGridViewImageColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewImageColumn1.ToolTipText = "Sefaz RS";
            this.dataGridViewImageColumn1.Visible = false;
            // 
            // NFe
            // 
            this.NFe.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.NFe.FalseValue = "0";
            this.NFe.HeaderText = "";
            this.NFe.Name = "NFe";
            this.NFe.TrueValue = "1";
            this.NFe.Width = 5;
            // 
            // NotaFiscal
            // 
            this.NotaFiscal.HeaderText = "Nota Fiscal";
            this.NotaFiscal.Name = "NotaFiscal";
            this.NotaFiscal.ReadOnly = true;
            this.NotaFiscal.ToolTipText = "Número da nota fiscal";
            this.NotaFiscal.Width = 85;
            // 
            // Emissao
            // 
            dataGridViewCellStyle1.Format = "d";
            dataGridViewCellStyle1.NullValue = null;
            this.Emissao.DefaultCellStyle = dataGridViewCellStyle1;
            this.Emissao.HeaderText = "Emissão";
            this.Emissao.Name = "Emissao";
            this.Emissao.ReadOnly = true;
            this.Emissao.ToolTipText = "Data de emissão da nota fiscal";
            this.Emissao.Width = 80;
            // 
            // DataAutorizacao
            // 
            dataGridViewCellStyle2.Format = "G";
            dataGridViewCellStyle2.NullValue = null;
            this.DataAutorizacao.DefaultCellStyle = dataGridViewCellStyle2;
            this.DataAutorizacao.HeaderText = "Data Autorização";
            this.DataAutorizacao.Name = "DataAutorizacao";
            this.DataAutorizacao.ReadOnly = true;
            this.DataAutorizacao.ToolTipText = "Data de autorização na Sefaz";
            this.DataAutorizacao.Width = 120;
            // 
            // Emitente
            // 
            this.Emitente.HeaderText = "Emitente";
            this.Emitente.Name = "Emitente";
            this.Emitente.ReadOnly = true;
            this.Emitente.ToolTipText = "Emitente da nota fiscal";
            this.Emitente.Visible = false;
            // 
            // Destinatario
            // 
            this.Destinatario.HeaderText = "Destinatário";
            this.Destinatario.Name = "Destinatario";
            this.Destinatario.ReadOnly = true;
            this.Destinatario.ToolTipText = "Destinatário da nota fiscal";
            this.Destinatario.Width = 320;
            // 
            // Situacao
            // 
            this.Situacao.HeaderText = "Situação";
            this.Situacao.Name = "Situacao";
            this.Situacao.ReadOnly = true;
            this.Situacao.ToolTipText = "Situação da nota fiscal";
            // 
            // ChaveAcessoNFe
            // 
            this.ChaveAcessoNFe.HeaderText = "Chave de Acesso";
            this.ChaveAcessoNFe.Name = "ChaveAcessoNFe";
            this.ChaveAcessoNFe.ReadOnly = true;
            this.ChaveAcessoNFe.ToolTipText = "Chave de acesso da nota fiscal";
            this.ChaveAcessoNFe.Width = 290;
            // 
            // Protocolo
            // 
            this.Protocolo.HeaderText = "Protocolo";
            this.Protocolo.Name = "Protocolo";
            this.Protocolo.ToolTipText = "Protocolo de autorização";
            // 
            // DataEmail
            // 
            dataGridViewCellStyle3.Format = "G";
            dataGridViewCellStyle3.NullValue = null;
            this.DataEmail.DefaultCellStyle = dataGridViewCellStyle3;
            this.DataEmail.HeaderText = "Data Envio e-mail";
            this.DataEmail.Name = "DataEmail";
            this.DataEmail.ReadOnly = true;
            this.DataEmail.ToolTipText = "Data do envio do e-mail para o destinatário";
            this.DataEmail.Width = 150;
            // 
            // PermiteExclusao
            // 
            this.PermiteExclusao.HeaderText = "PermiteExclusao";
            this.PermiteExclusao.Name = "PermiteExclusao";
            this.PermiteExclusao.Visible = false;
            this.PermiteExclusao.Width = 80;
            // 
            // CodigoSituacao
            // 
            this.CodigoSituacao.HeaderText = "CodigoSituacao";
            this.CodigoSituacao.Name = "CodigoSituacao";
            this.CodigoSituacao.Visible = false;
            // 
            // Evento
            // 
            this.Evento.HeaderText = "Evento";
            this.Evento.Name = "Evento";
            this.Evento.Visible = false;
            // 
            // CodigoCliente
            // 
            this.CodigoCliente.HeaderText = "CodigoCliente";
            this.CodigoCliente.Name = "CodigoCliente";
            this.CodigoCliente.Visible = false;
            // 
            // frmEmissor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1056, 609);
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "frmEmissor";
            this.TabText = "NF-e Gerenciamento";
            this.Text = "NF-e Gerenciamento";
            this.Load += new System.EventHandler(this.frmEmissor_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.toolStripSituacao.ResumeLayout(false);
            this.toolStripSituacao.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonExcluir;
        private System.Windows.Forms.ToolStripButton toolStripButtonCancelar;
        private System.Windows.Forms.ToolStripTextBox toolStriptextPesquisa;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Timer timerAtualizaGrid;
        private System.Windows.Forms.ToolStripButton toolStripButtonAtualizar;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.DataGridView Grid;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;        
        private System.Windows.Forms.ToolStripButton toolStripButtonImpressao;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxDanfe;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton toolStripButtonAssinarValidar;
        private System.Windows.Forms.ToolStripButton toolStripButtonTransmitir;
        private System.Windows.Forms.ToolStrip toolStripSituacao;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxSituacao;
        private System.Windows.Forms.Timer timerIniciaThread;
        private System.Windows.Forms.ToolStripButton toolStripButtonConsultarSituacao;
        private System.ComponentModel.BackgroundWorker backgroundWorkerConsultaSituacao;
        private System.ComponentModel.BackgroundWorker backgroundWorkerGerarLote;
        private System.Windows.Forms.ToolStripButton toolStripButtonEnviaEmail;
        private System.ComponentModel.BackgroundWorker backgroundWorkerEnviaEmail;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel toolStripLabel3;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxEmpresa;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripCertificado;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripButton toolStripButtonInutilizacao;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton toolStripButtonCancelarNFe;
        private System.Windows.Forms.ToolStripButton toolStripButtonInutilizacaoNFe;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem copiarToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusSendMail;
        private System.Windows.Forms.ToolStripButton toolStripButtonCCe;
        private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripTipoConexao;
        private System.Windows.Forms.DataGridViewCheckBoxColumn NFe;
        private System.Windows.Forms.DataGridViewTextBoxColumn NotaFiscal;
        private System.Windows.Forms.DataGridViewTextBoxColumn Emissao;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataAutorizacao;
        private System.Windows.Forms.DataGridViewTextBoxColumn Emitente;
        private System.Windows.Forms.DataGridViewTextBoxColumn Destinatario;
        private System.Windows.Forms.DataGridViewTextBoxColumn Situacao;
        private System.Windows.Forms.DataGridViewTextBoxColumn ChaveAcessoNFe;
        private System.Windows.Forms.DataGridViewTextBoxColumn Protocolo;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataEmail;
        private System.Windows.Forms.DataGridViewTextBoxColumn PermiteExclusao;
        private System.Windows.Forms.DataGridViewTextBoxColumn CodigoSituacao;
        private System.Windows.Forms.DataGridViewTextBoxColumn Evento;
        private System.Windows.Forms.DataGridViewTextBoxColumn CodigoCliente;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button btnVoltar;
        private System.Windows.Forms.Button btnAvancar;
        private System.Windows.Forms.ToolStripMenuItem reenviarEmailToolStripMenuItem;
    }
}
