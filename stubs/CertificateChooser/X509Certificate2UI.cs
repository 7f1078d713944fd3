// Stands in for: System.Security.Cryptography.X509Certificates.X509Certificate2UI (System.Security),
// which throws NotImplementedException on Mono. Only the members the parts call: SelectFromCollection
// (with and without the owner window handle). A small WinForms dialog listing the certificates;
// the first one is selected and OK is the default button. Cancel gives an empty collection.
// Compiled as source into the callers (CertificateChooser.props); this type wins over System.Security's (CS0436).
// Internal, so parts that reference each other (002 <- 005, 007; 004 <- 007) don't export clashing copies.
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    /// <summary>
    /// Internal in this stub, while the .NET Framework class is public.
    /// </summary>
    internal static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            return SelectFromCollection(certificates, title, message, selectionFlag, IntPtr.Zero);
        }

        /// <summary>
        /// Any selectionFlag other than MultiSelection gives a single-select list here, with no
        /// range check; the .NET Framework class throws ArgumentException for a selectionFlag value
        /// outside the enum.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            if (certificates == null) throw new ArgumentNullException("certificates");
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form form = new Form())
            {
                form.Text = title;
                form.Size = new Size(640, 360);
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                Label label = new Label { Text = message, Dock = DockStyle.Top, Height = 30, Padding = new Padding(6) };
                ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false,
                    MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection };
                list.Columns.Add("Emitido para", 220);
                list.Columns.Add("Emitido por", 160);
                list.Columns.Add("Validade", 90);
                list.Columns.Add("Número de série", 140);
                foreach (X509Certificate2 c in certificates)
                {
                    list.Items.Add(new ListViewItem(new[] { c.GetNameInfo(X509NameType.SimpleName, false), c.GetNameInfo(X509NameType.SimpleName, true),
                        c.NotAfter.ToShortDateString(), c.SerialNumber }) { Tag = c });
                }
                if (list.Items.Count > 0) list.Items[0].Selected = true;
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                Button cancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                list.DoubleClick += (s, e) => { if (list.SelectedItems.Count > 0) form.DialogResult = DialogResult.OK; };
                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Controls.Add(buttons);
                IWin32Window owner = hwndParent == IntPtr.Zero ? null : new Owner(hwndParent);
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems) selected.Add((X509Certificate2)item.Tag);
                }
            }
            return selected;
        }

        private sealed class Owner : IWin32Window
        {
            public Owner(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; private set; }
        }
    }
}
