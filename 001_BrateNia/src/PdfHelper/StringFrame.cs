using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Drawing.Layout;

namespace BrateNia.PdfHelper
{
    /// <summary>
    /// Base for text-bearing frames; it only stores the chosen alignment for the caller to use when
    /// drawing.
    /// </summary>
    class StringFrame : Frame
    {
        public PdfAlignments Alignment { get; set; }

        public StringFrame(double width, double height)
            : base(width, height)
        {
        }

        /// <summary>
        /// Draws the text in the content area with the frame's font and alignment. Top-left text is wrapped
        /// to the frame's width (the PDFsharp text formatter only lays out top-left); the other alignments
        /// place one line.
        /// </summary>
        public void DrawString(XGraphics gfx, string text)
        {
            if (Alignment == PdfAlignments.TopLeft)
            {
                new XTextFormatter(gfx).DrawString(text, Font, XBrushes.Black, ContentRect(), XStringFormats.TopLeft);
            }
            else
            {
                DrawText(gfx, text, Font, PdfAlignment.GetFormat(Alignment));
            }
        }
    }
}
