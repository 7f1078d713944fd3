extern alias dps;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PainelBase = dps::WeifenLuo.WinFormsUI.Docking.DockPanel;

namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>
    /// The plainest theme DockPanel needs to show its contents: tabs and captions painted with the panel's
    /// BackTab* colours, the package's own splitters, auto-hide window and drag indicators.
    /// </summary>
    public class TemaDockPanel : ThemeBase
    {
        public TemaDockPanel()
        {
            var fabrica = new Fabrica();
            Extender.AutoHideStripFactory = fabrica;
            Extender.AutoHideWindowFactory = fabrica;
            Extender.DockPaneCaptionFactory = fabrica;
            Extender.DockPaneStripFactory = fabrica;
            Extender.DockPaneSplitterControlFactory = fabrica;
            Extender.DockWindowFactory = fabrica;
            Extender.WindowSplitterControlFactory = fabrica;
            Extender.DockIndicatorFactory = fabrica;
            Extender.DockOutlineFactory = fabrica;
            Extender.PaneIndicatorFactory = fabrica;
            Extender.PanelIndicatorFactory = fabrica;
        }

        private class Fabrica : DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory,
            DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
            DockPanelExtender.IDockPaneSplitterControlFactory, DockPanelExtender.IDockWindowFactory,
            DockPanelExtender.IWindowSplitterControlFactory, DockPanelExtender.IDockIndicatorFactory,
            DockPanelExtender.IDockOutlineFactory, DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory
        {
            public AutoHideStripBase CreateAutoHideStrip(PainelBase panel) { return new FaixaAutoHide(panel); }
            public PainelBase.AutoHideWindowControl CreateAutoHideWindow(PainelBase panel) { return new PainelBase.AutoHideWindowControl(panel); }
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new Titulo(pane); }
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new FaixaAbas(pane); }
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new DockPane.SplitterControlBase(pane); }
            public DockWindow CreateDockWindow(PainelBase dockPanel, DockState dockState) { return new JanelaDock(dockPanel, dockState); }
            public SplitterBase CreateSplitterControl(ISplitterHost host) { return new SplitterBase(); }
            public PainelBase.DockDragHandler.DockIndicator CreateDockIndicator(PainelBase.DockDragHandler handler) { return new PainelBase.DockDragHandler.DockIndicator(handler); }
            public DockOutlineBase CreateDockOutline() { return new Contorno(); }
            // Dragging a window to another dock position is not offered: no drop targets are shown.
            public PainelBase.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return null; }
            public PainelBase.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return null; }
        }

        private class JanelaDock : DockWindow
        {
            public JanelaDock(PainelBase dockPanel, DockState dockState) : base(dockPanel, dockState) { }
        }

        private class Contorno : DockOutlineBase
        {
            protected override void OnShow() { }
            protected override void OnClose() { }
        }

        internal static DockPanel Painel(DockPane pane)
        {
            return pane.DockPanel as DockPanel ?? new DockPanel();
        }

        internal static void Gradiente(Graphics g, Rectangle r, Color ini, Color fin)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            using (var pincel = new LinearGradientBrush(r, ini, fin, LinearGradientMode.Vertical))
            {
                g.FillRectangle(pincel, r);
            }
        }

        /// <summary>
        /// Tabs side by side: the active one with BackTabDocumentActiveIni/Fin and the PenDocumentTabActiveBorder
        /// border, the others with BackTabDocumentInactiveIni/Fin, over BackTabIni/Fin. A tool window with a
        /// single content shows no tabs (its caption names it).
        /// </summary>
        private class FaixaAbas : DockPaneStripBase
        {
            public FaixaAbas(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            }

            protected override int MeasureHeight()
            {
                if (Appearance == DockPane.AppearanceStyle.ToolWindow && Tabs.Count <= 1) return 0;
                return Font.Height + 8;
            }

            protected override void EnsureTabVisible(IDockContent content) { }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                int x = 2;
                foreach (Tab t in Tabs)
                {
                    int largura = TextRenderer.MeasureText(t.Content.DockHandler.TabText ?? "", Font).Width + 16;
                    if (t == tab) return new Rectangle(x, 2, largura, Height - 2);
                    x += largura + 2;
                }
                return Rectangle.Empty;
            }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                {
                    if (GetTabBounds(Tabs[i]).Contains(point)) return i;
                }
                return -1;
            }

            public override GraphicsPath GetOutline(int index)
            {
                var caminho = new GraphicsPath();
                caminho.AddRectangle(RectangleToScreen(GetTabBounds(Tabs[index])));
                return caminho;
            }

            protected override void OnRefreshChanges()
            {
                base.OnRefreshChanges();
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var painel = Painel(DockPane);
                Gradiente(e.Graphics, ClientRectangle, painel.BackTabIni, painel.BackTabFin);
                foreach (Tab t in Tabs)
                {
                    Rectangle r = GetTabBounds(t);
                    bool ativa = t.Content == DockPane.ActiveContent;
                    Gradiente(e.Graphics, r, ativa ? painel.BackTabDocumentActiveIni : painel.BackTabDocumentInactiveIni,
                        ativa ? painel.BackTabDocumentActiveFin : painel.BackTabDocumentInactiveFin);
                    if (ativa)
                    {
                        using (var caneta = new Pen(painel.PenDocumentTabActiveBorder))
                        {
                            e.Graphics.DrawRectangle(caneta, r.X, r.Y, r.Width - 1, r.Height - 1);
                        }
                    }
                    TextRenderer.DrawText(e.Graphics, t.Content.DockHandler.TabText, Font, r, ForeColor,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }

        /// <summary>Caption of a docked tool window: its title over BackTabIni/Fin, framed with BorderdockWindow.</summary>
        private class Titulo : DockPaneCaptionBase
        {
            public Titulo(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            }

            protected override int MeasureHeight()
            {
                return Font.Height + 6;
            }

            protected override void OnRefreshChanges()
            {
                base.OnRefreshChanges();
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                var painel = Painel(DockPane);
                Gradiente(e.Graphics, ClientRectangle, painel.BackTabDocumentActiveIni, painel.BackTabDocumentActiveFin);
                using (var caneta = new Pen(painel.BorderdockWindow))
                {
                    e.Graphics.DrawRectangle(caneta, 0, 0, Width - 1, Height - 1);
                }
                string texto = DockPane.CaptionText;
                TextRenderer.DrawText(e.Graphics, texto, Font, new Rectangle(4, 0, Width - 4, Height), ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// Strip of auto-hidden windows: none is auto-hidden here, so it takes no room. (The package sizes it to
        /// the whole panel and clips it with a region, which Mono ignores: it would cover the docked windows.)
        /// </summary>
        private class FaixaAutoHide : AutoHideStripBase
        {
            public FaixaAutoHide(PainelBase painel) : base(painel) { }
            protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
            {
                base.SetBoundsCore(x, y, 0, 0, specified);
            }
            protected override int MeasureHeight() { return 0; }
            protected override Rectangle GetTabBounds(Tab tab) { return Rectangle.Empty; }
            protected override IDockContent HitTest(Point point) { return null; }
        }
    }
}
