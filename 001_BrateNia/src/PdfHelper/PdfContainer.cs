/*
 * Frame subclass with no members of its own; it behaves exactly as Frame does.
 */
namespace BrateNia.PdfHelper
{
    class PdfContainer : Frame
    {
        public PdfContainer()
        {

        }
    }
}
