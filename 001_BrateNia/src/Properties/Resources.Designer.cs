using System.Drawing;
using System.Globalization;
using System.Resources;

namespace BrateNia.Properties
{
    /// <summary>
    /// The images of Properties/Resources.resx (blank placeholders) as the designer code reads them.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BrateNia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap atualizar2
        {
            get { return (Bitmap)ResourceManager.GetObject("atualizar2", resourceCulture); }
        }

        internal static Bitmap cancelar
        {
            get { return (Bitmap)ResourceManager.GetObject("cancelar", resourceCulture); }
        }

        internal static Bitmap delete_16x16
        {
            get { return (Bitmap)ResourceManager.GetObject("delete_16x16", resourceCulture); }
        }

        internal static Bitmap Print
        {
            get { return (Bitmap)ResourceManager.GetObject("Print", resourceCulture); }
        }

        internal static Bitmap inutilizacao
        {
            get { return (Bitmap)ResourceManager.GetObject("inutilizacao", resourceCulture); }
        }

        internal static Bitmap sendmail
        {
            get { return (Bitmap)ResourceManager.GetObject("sendmail", resourceCulture); }
        }

        internal static Bitmap cce2
        {
            get { return (Bitmap)ResourceManager.GetObject("cce2", resourceCulture); }
        }
    }
}
