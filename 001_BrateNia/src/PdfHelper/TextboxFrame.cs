/*
 * Padded text frame made only through the AddToParent overloads, which let the parent place it.
 * Font and alignment default to the parent's font and CenterLeft, so single-line text sits
 * vertically centred.
 */
namespace BrateNia.PdfHelper
{
    class TextboxFrame : StringFrame
    {
        public static TextboxFrame AddToParent(Frame parent, double width, double height)
        {
            TextboxFrame frame = new TextboxFrame(width, height, parent.Font, PdfAlignments.CenterLeft);
            parent.AddFrame(frame);
            return frame;
        }

        public static TextboxFrame AddToParent(Frame parent, double width, double height, PdfSharp.Drawing.XFont font)
        {
            TextboxFrame frame = new TextboxFrame(width, height, font, PdfAlignments.CenterLeft);
            parent.AddFrame(frame);
            return frame;
        }

        public static TextboxFrame AddToParent(Frame parent, double width, double height, PdfSharp.Drawing.XFont font, PdfAlignments alignment)
        {
            TextboxFrame frame = new TextboxFrame(width, height, font, alignment);
            parent.AddFrame(frame);
            return frame;
        }

        public static TextboxFrame AddToParent(Frame parent, double width, double height, PdfAlignments alignment)
        {
            TextboxFrame frame = new TextboxFrame(width, height, parent.Font, alignment);
            parent.AddFrame(frame);
            return frame;
        }

        private TextboxFrame(double width, double height, PdfSharp.Drawing.XFont font, PdfAlignments alignment)
            : base(width, height)
        {
            // ContentRect reads these as left, top, right and bottom insets: 5, 5, 5 and 2. For
            // example, a 100×20 frame leaves a 90×13 text area.
            Padding = new PdfSharp.Drawing.XRect(5, 5, 5, 2);
            Font = font;
            Alignment = alignment;
        }
    }
}
