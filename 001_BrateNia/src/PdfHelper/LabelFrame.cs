/*
 * Text frame made only through the AddToParent overloads, which build it, place it with the
 * parent's AddFrame layout and set its font and alignment. When no font is given it takes the
 * parent's font. When no alignment is given it uses TopLeft, which StringFrame draws with
 * wrapping.
 */
using PdfSharp.Drawing;

namespace BrateNia.PdfHelper
{
    class LabelFrame : StringFrame
    {
        public static LabelFrame AddToParent(Frame parent, double width, double height)
        {
            LabelFrame frame = new LabelFrame(width, height, parent.Font, PdfAlignments.TopLeft);
            parent.AddFrame(frame);
            return frame;
        }

        public static LabelFrame AddToParent(Frame parent, double width, double height, XFont font)
        {
            LabelFrame frame = new LabelFrame(width, height, font, PdfAlignments.TopLeft);
            parent.AddFrame(frame);
            return frame;
        }

        public static LabelFrame AddToParent(Frame parent, double width, double height, XFont font, PdfAlignments align)
        {
            LabelFrame frame = new LabelFrame(width, height, font, align);
            parent.AddFrame(frame);
            return frame;
        }

        public static LabelFrame AddToParent(Frame parent, double width, double height, PdfAlignments align)
        {
            LabelFrame frame = new LabelFrame(width, height, parent.Font, align);
            parent.AddFrame(frame);
            return frame;
        }

        /// <summary>
        /// Unlike TextboxFrame, no padding is set, so the text area starts right at the frame's
        /// edge.
        /// </summary>
        private LabelFrame(double width, double height, XFont font, PdfAlignments alignment)
            : base(width, height)
        {
            Font = font;
            Alignment = alignment;
        }
    }
}
