/*
 * Frame that draws an image scaled to fit its content rect, keeping the aspect ratio and centring
 * it. Each image source, whether a file, a stream or a System.Drawing image, is turned into an
 * XImage and passed to the XImage overload, which does the fitting.
 */
using PdfSharp.Drawing;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace BrateNia.PdfHelper
{
    class ImageFrame : Frame
    {
        public static ImageFrame AddToParent(Frame parent, double width, double height)
        {
            ImageFrame frame = new ImageFrame(width, height);
            parent.AddFrame(frame);
            return frame;
        }

        /// <summary>
        /// The constructor is private, so an ImageFrame is made only through AddToParent and is
        /// placed by its parent's layout. The padding of 1 on each side keeps the image inside the
        /// frame's box.
        /// </summary>
        private ImageFrame(double width, double height)
            : base(width, height)
        {
            this.Padding = new XRect(1, 1, 1, 1);
        }

        public void DrawImage(XGraphics gfx, string filename)
        {
            XImage image = XImage.FromFile(filename);
            DrawImage(gfx, image);
            image.Dispose();
        }

        public void DrawImage(XGraphics gfx, Stream stream)
        {

            XImage image = XImage.FromStream(stream);
            DrawImage(gfx, image);
        }

        public void DrawImage(XGraphics gfx, Image img, ImageFormat format)
        {
            MemoryStream stream = new MemoryStream();
            img.Save(stream, format);
            DrawImage(gfx, stream);
        }

        public void DrawImage(XGraphics gfx, XImage img)
        {
            var target = this.ContentRect();
            var imgRect = this.ContentRect();
            // Starts at the full content height and derives the width from the aspect ratio. For
            // example, a 100×50 image in a 60×40 area comes out 80 wide, which is too wide, so it
            // is refitted to 60×30 and then moved 5 down to centre it.
            imgRect.Width = imgRect.Height * (img.PointWidth / img.PointHeight);

            if (imgRect.Width > target.Width)
            {
                imgRect.Width = target.Width;
                imgRect.Height = target.Width * (img.PointHeight / img.PointWidth);
            }
            if (imgRect.Width < target.Width)
            {
                imgRect.X += (target.Width - imgRect.Width) / 2;
            }
            if (imgRect.Height < target.Height)
            {
                imgRect.Y += (target.Height - imgRect.Height) / 2;
            }

            gfx.DrawImage(img, imgRect);
        }
    }
}
