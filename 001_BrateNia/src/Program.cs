/*
 * Starts the WinForms application. Main enables visual styles, installs ResolvedorFontes as
 * PdfSharp's global font resolver, then runs frmInicial as the main form. Static properties expose
 * that form, a NotifyIcon and the frmErros instance to the rest of the program.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

using WeifenLuo.WinFormsUI.Docking;

namespace BrateNia
{
    internal static class Program
    {
        private static frmInicial _FrmMain;
        private static frmErros _erros;
        public static frmInicial FrmMain
        {
            get { return _FrmMain; }
            set { _FrmMain = value; }
        }

        private static System.Windows.Forms.NotifyIcon _Notificacao = new System.Windows.Forms.NotifyIcon();
        public static NotifyIcon Notificacao
        {
            get { return _Notificacao; }
            set { _Notificacao = value; }
        }

        public static frmErros Erros
        {
            get { return _erros; }
            set { _erros = value; }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Set before any form runs, so fonts created afterwards, such as the static
            // Document.DefaultFont, are resolved through it.
            PdfSharp.Fonts.GlobalFontSettings.FontResolver = new ResolvedorFontes();

            _FrmMain = new frmInicial();

            Application.Run(_FrmMain);
        }
    }
}
