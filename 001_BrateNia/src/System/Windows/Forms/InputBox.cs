namespace System.Windows.Forms
{
    using System.Drawing;

    /// <summary>
    /// Diálogo para receber uma string do usuário.
    /// </summary>
    internal sealed class _InputBox : Form
    {
        #region Private Fields

        /// <summary>
        /// Caixa de texto,
        /// </summary>
        internal TextBox txtInput;

        /// <summary>
        /// Botão Ok.
        /// </summary>
        private Button cmdOK;

        /// <summary>
        /// Botão cancelar.
        /// </summary>
        private Button cmdCancel;

        /// <summary>
        /// Label com informações para o usuário.
        /// </summary>
        internal Label lblUserInfo;

        /// <summary>
        /// Container de componentes para Design do formulário.
        /// </summary>
        private System.ComponentModel.Container components;

        #endregion Private Fields

        #region Internal Fields

        /// <summary>
        /// Handler repassado ao evento KeyPress da caixa de texto.
        /// </summary>
        internal KeyPressEventHandler keyPress;

        #endregion Internal Fields

        #region Public Constructors

        /// <summary>
        /// Construtor de formulario.
        /// </summary>
        public _InputBox()
        {
            // The designer placeholder text is cleared so an unset prompt shows nothing; Show
            // overwrites both values anyway.
            this.InitializeComponent();
            this.lblUserInfo.Text = string.Empty;
            this.txtInput.Text = string.Empty;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Limpa recusos desalocados.
        /// </summary>
        /// <param name="disposing">Indica se gerenciador deve ser liberado agora.</param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this guard is what keeps
            // Dispose from throwing on null.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Código gerenciado pelo designer de formulário.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtInput = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.lblUserInfo = new Label();
            this.SuspendLayout();

            this.txtInput.BorderStyle = BorderStyle.FixedSingle;
            this.txtInput.Location = new System.Drawing.Point(16, 16);
            this.txtInput.Multiline = true;
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(307, 87);
            this.txtInput.TabIndex = 0;
            this.txtInput.KeyDown += new KeyEventHandler(this.txtInput_KeyDown);
            this.txtInput.KeyPress += new KeyPressEventHandler(this.txtInput_KeyPress);

            this.cmdOK.Anchor = AnchorStyles.Bottom;
            this.cmdOK.Location = new System.Drawing.Point(175, 106);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(71, 26);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "Ok";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);

            this.cmdCancel.Anchor = AnchorStyles.Bottom;
            this.cmdCancel.Location = new System.Drawing.Point(252, 106);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(71, 26);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancelar";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);

            this.lblUserInfo.AutoSize = true;
            this.lblUserInfo.Location = new System.Drawing.Point(16, 0);
            this.lblUserInfo.MaximumSize = new System.Drawing.Size(256, 0);
            this.lblUserInfo.Name = "lblUserInfo";
            this.lblUserInfo.Size = new System.Drawing.Size(140, 13);
            this.lblUserInfo.TabIndex = 3;
            this.lblUserInfo.Text = "XXXXXXXXXXXXXXXXXXX";

            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(337, 133);
            this.ControlBox = false;
            this.Controls.Add(this.lblUserInfo);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.txtInput);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "_InputBox";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "InputBox";
            this.TopMost = true;
            this.Shown += new EventHandler(this._InputBox_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Executa ações do botão cancelar.
        /// </summary>
        /// <param name="sender">Objeto de chamada</param>
        /// <param name="e">Argumentos do evento.</param>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Cancel is reported to the caller by returning the literal text "cancel", so a user
            // who types exactly that word cannot be told apart from a cancelled dialog.
            this.txtInput.Text = "cancel";
            this.Close();
        }

        /// <summary>
        /// Executa ações do botão Ok.
        /// </summary>
        /// <param name="sender">Objeto de chamada.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            // Closing without setting DialogResult means Show returns whatever is in the text box,
            // including an empty string.
            this.Close();
        }

        /// <summary>
        /// Executa ações do evento Shown do diálogo.
        /// </summary>
        /// <param name="sender">Objeto de chamada.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void _InputBox_Shown(object sender, EventArgs e)
        {
            // The label auto-sizes with a 256 pixel maximum width, so its final height is only
            // known once the form is shown; the text box is moved 5 pixels below it.
            this.txtInput.Top = this.lblUserInfo.Top + this.lblUserInfo.Height + 5;
            // Form height adds 60 pixels under the text box to leave room for the bottom-anchored
            // buttons and the caption bar; e.g. label height 13 gives a text box top of 18 and a
            // form height of 18 + 87 + 60 = 165.
            this.Height = this.txtInput.Top + this.txtInput.Height + 60;
        }

        /// <summary>
        /// Executa ações no evento KeyPress da caixa de Texto.
        /// </summary>
        /// <param name="sender">Objeto de chamada.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void txtInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            // keyPress is optional; callers use it to filter or reject characters typed into the
            // box.
            if (this.keyPress != null)
            {
                this.keyPress(sender, e);
            }
        }

        /// <summary>
        /// Executa ações no evento KeyDown da caixa de Texto.
        /// </summary>
        /// <param name="sender">Objeto de chamada.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // The text box is multiline, so Return would otherwise insert a new line; here it
            // confirms the dialog instead.
            if (e.KeyCode == Keys.Return)
            {
                this.cmdOK.PerformClick();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.cmdCancel.PerformClick();
            }
        }

        /// <summary>
        /// Executa ações no evento Show. Exibe diálogo.
        /// </summary>
        public string Show()
        {
            // The DialogResult is ignored; the text box content is the only result, with "cancel"
            // marking a cancelled dialog.
            this.ShowDialog();
            return this.txtInput.Text;
        }

        #endregion Private Methods
    }

    /// <summary>
    /// Cria um prompt para ler dados do teclado.
    /// </summary>
    public static class InputBox
    {
        public static string Show()
        {
            // Every overload forwards to the four-argument Show, with empty strings for missing
            // texts and null for no key handler.
            return InputBox.Show(string.Empty, string.Empty, string.Empty, null);
        }

        public static string Show(string Title, KeyPressEventHandler keyHandler)
        {
            return InputBox.Show(Title, string.Empty, string.Empty, keyHandler);
        }

        public static string Show(KeyPressEventHandler keyHandler)
        {
            return InputBox.Show(string.Empty, string.Empty, string.Empty, keyHandler);
        }

        public static string Show(KeyPressEventHandler keyHandler, string initalValue)
        {
            return InputBox.Show(string.Empty, string.Empty, initalValue, keyHandler);
        }

        public static string Show(string userInfo, string initalValue, KeyPressEventHandler keyHandler)
        {
            return InputBox.Show(string.Empty, userInfo, initalValue, keyHandler);
        }

        public static string Show(KeyPressEventHandler keyHandler, string Title, string userInfo)
        {
            return InputBox.Show(Title, userInfo, string.Empty, keyHandler);
        }

        public static string Show(string Title, string userInfo, string initalValue)
        {
            return InputBox.Show(Title, userInfo, initalValue, null);
        }

        public static string Show(string Title, string userInfo)
        {
            return InputBox.Show(Title, userInfo, string.Empty, null);
        }
        /// <summary>
        /// Cria instância de form InputBox e exibe em ShowDialog.
        /// </summary>
        /// <param name="Title">Título do diálogo.</param>
        /// <param name="userInfo">Informação para o usuário.</param>
        /// <param name="initalValue">Valor inicial do texto.</param>
        /// <param name="keyHandler">Handler do evento KeyPress da caixa de texto.</param>
        /// <returns>Dado entrado pelo usuário.</returns>
        public static string Show(string Title, string userInfo, string initalValue, KeyPressEventHandler keyHandler)
        {
            using (_InputBox input = new _InputBox())
            {
                // An empty or null title falls back to a fixed prompt so the caption bar is never
                // blank.
                input.Text = string.IsNullOrEmpty(Title) ? "Infome um valor..." : Title;
                input.lblUserInfo.Text = userInfo;
                input.txtInput.Text = initalValue;

                // A null handler leaves keyPress unset, so typed characters are accepted
                // unfiltered.
                if (keyHandler != null)
                {
                    input.keyPress = keyHandler;
                }

                // The using block disposes the form after ShowDialog returns, so the text must be
                // read before leaving it, as Show does.
                return input.Show();
            }
        }
    }
}
