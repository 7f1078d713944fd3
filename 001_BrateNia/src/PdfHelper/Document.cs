/*
 * Wraps a PdfSharp PdfDocument and hands out Page frames: each AddPage call appends a PDF page and
 * gives the new Page the document's current Margin, Spacing and Font as its defaults.
 */
using PdfSharp.Pdf;
using PdfSharp.Drawing;

namespace BrateNia.PdfHelper
{
    class Document
    {
        public PdfDocument SharpDocument { get; private set; }
        public XRect Margin { get; set; }
        public XSize Spacing { get; set; }
        public XFont Font { get; set; }
        public int PageCount { get; private set; }

        public static readonly XFont DefaultFont = new XFont("Tahoma", 8);

        public Document()
        {
            SharpDocument = new PdfDocument();
            Margin = new XRect(0, 0, 0, 0);
            Spacing = new XSize(0, 0);
            Font = DefaultFont;
            PageCount = 0;
        }

        /// <summary>
        /// Adiciona uma nova página ao documento.
        /// </summary>
        /// <returns>Retorna a página criada.</returns>
        public Page AddPage()
        {
            PdfPage pdfPage = SharpDocument.AddPage();
            // Pre-increment numbers pages from 1. The settings are copied when the page is made,
            // so a later change to the document's Margin or Spacing leaves existing pages
            // unchanged.
            Page page = new Page(pdfPage, ++PageCount)
            {
                Margin = Margin,
                Spacing = Spacing,
                Font = Font
            };
            return page;
        }
    }
}
