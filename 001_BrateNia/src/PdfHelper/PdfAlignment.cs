/*
 * Maps the library's own PdfAlignments values onto PdfSharp's predefined XStringFormats, so frames
 * can keep an alignment as an enum and convert it only when drawing. StringFrame calls GetFormat
 * for every alignment except TopLeft.
 */
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BrateNia.PdfHelper
{
    /// <summary>
    /// Enum para representar possíveis alignment padrão para textos no PDF.
    /// </summary>
    enum PdfAlignments
    {
        TopLeft,
        TopRight,
        TopCenter,
        CenterLeft,
        CenterRight,
        Center,
        BottomLeft,
        BottomRight,
        BottomCenter,
        /// <summary>
        /// The BaseLine variants set the line alignment to the text baseline rather than the top,
        /// centre or bottom of the text.
        /// </summary>
        BaseLineLeft,
        BaseLineRight,
        BaseLineCenter
    }


    static class PdfAlignment
    {
        /// <summary>
        /// One case per enum member, each returning the XStringFormats entry of the same name.
        /// </summary>
        public static XStringFormat GetFormat(PdfAlignments alignment)
        {
            switch (alignment)
            {
                case PdfAlignments.TopLeft:
                    return XStringFormats.TopLeft;
                case PdfAlignments.TopRight:
                    return XStringFormats.TopRight;
                case PdfAlignments.TopCenter:
                    return XStringFormats.TopCenter;
                case PdfAlignments.CenterLeft:
                    return XStringFormats.CenterLeft;
                case PdfAlignments.CenterRight:
                    return XStringFormats.CenterRight;
                case PdfAlignments.Center:
                    return XStringFormats.Center;
                case PdfAlignments.BottomLeft:
                    return XStringFormats.BottomLeft;
                case PdfAlignments.BottomRight:
                    return XStringFormats.BottomRight;
                case PdfAlignments.BottomCenter:
                    return XStringFormats.BottomCenter;
                case PdfAlignments.BaseLineLeft:
                    return XStringFormats.BaseLineLeft;
                case PdfAlignments.BaseLineRight:
                    return XStringFormats.BaseLineRight;
                case PdfAlignments.BaseLineCenter:
                    return XStringFormats.BaseLineCenter;
                // Reached only by a value outside the enum, such as (PdfAlignments)99, which falls
                // back to TopLeft instead of throwing.
                default:
                    return XStringFormats.TopLeft;
            }
        }
    }
}
