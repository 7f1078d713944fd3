/*
 * Adds XGraphics overloads that draw text over a filled background box, and rectangles with an
 * optional title label.
 */
using PdfSharp.Drawing;

namespace BrateNia {
    internal static class PdfSharpExtension {
        public static void DrawString(this XGraphics gfx, string str, XFont font, XBrush fontBrush, XBrush backgroundBrush, XPoint point) {
            XSize sizeStr = gfx.MeasureString(str, font);
            // The box spans the measured text width and is centred vertically on point.Y.
            gfx.DrawRectangle(backgroundBrush, new XRect(point.X, point.Y - sizeStr.Height / 2, sizeStr.Width, sizeStr.Height));
            gfx.DrawString(str, font, fontBrush, new XPoint(point.X, point.Y));
        }
        public static void DrawRectangle(this XGraphics gfx, XPen pen, XRect rect, XFont font, string title = null) {
            gfx.DrawRectangle(pen, rect);
            if (title != null) {
                XSize sizeStr = gfx.MeasureString(title, font);
                XPoint point = new XPoint(rect.X + 10, rect.Y + 4);
                // Padded with spaces, the label's white background hides the border beneath it.
                gfx.DrawString(" " + title + " ", font, XBrushes.Black, XBrushes.White, point);
            }
        }
    }
}
