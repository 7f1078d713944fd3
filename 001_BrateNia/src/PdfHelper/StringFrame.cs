using PdfSharp.Drawing;
using PdfSharp.Pdf;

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
    }
}
