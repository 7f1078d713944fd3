/*
 * Root frame for one PDF page, sized to the page and carrying the XGraphics that its child frames
 * draw with.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BrateNia.PdfHelper
{
    class Page : Frame
    {
        public PdfPage SharpPage { get; private set; }
        public XGraphics Graphics { get; private set; }
        public int PageNum { get; private set; }

        public Page(PdfPage pdfPage, int pageNum)
            : base() 
        {
            SharpPage = pdfPage;
            Graphics = XGraphics.FromPdfPage(pdfPage);
            PageNum = pageNum;
            Size = new XSize(pdfPage.Width, pdfPage.Height);
        }
    }
}
