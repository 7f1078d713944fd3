extern alias dps;
using System.Drawing;

namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>
    /// The DockPanel the designer creates: the package's panel plus the tab colours and the side-window size
    /// setting the designer sets; it paints with TemaDockPanel.
    /// </summary>
    public class DockPanel : dps::WeifenLuo.WinFormsUI.Docking.DockPanel
    {
        public enum TamanhoJanelasLaterais
        {
            Nenhum
        }

        public Color BackTabDocumentActiveIni { get; set; } = Color.PowderBlue;
        public Color BackTabDocumentActiveFin { get; set; } = Color.GhostWhite;
        public Color BackTabDocumentInactiveIni { get; set; } = Color.NavajoWhite;
        public Color BackTabDocumentInactiveFin { get; set; } = Color.Snow;
        public Color BackTabIni { get; set; } = Color.WhiteSmoke;
        public Color BackTabFin { get; set; } = Color.WhiteSmoke;
        public Color BorderdockWindow { get; set; } = Color.Transparent;
        public Color PenDocumentTabActiveBorder { get; set; } = Color.WhiteSmoke;

        /// <summary>
        /// Nenhum: the side windows keep the portions set on the panel (DockLeftPortion/DockRightPortion).
        /// </summary>
        public TamanhoJanelasLaterais TamanhoDockLaterais { get; set; } = TamanhoJanelasLaterais.Nenhum;

        public DockPanel()
        {
            Theme = new TemaDockPanel();
        }
    }
}
