using System.IO;
using PdfSharp.Fonts;

namespace BrateNia
{
    /// <summary>
    /// Gives PDFsharp the font files of the two families the DANFE and CC-e use: Tahoma from Debian's
    /// fonts-wine and, for Courier New, its metric twin Liberation Mono from fonts-liberation.
    /// </summary>
    class ResolvedorFontes : IFontResolver
    {
        private const string DirWine = "/usr/share/wine/fonts/";
        private const string DirLiberation = "/usr/share/fonts/truetype/liberation/";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName == "Courier New")
            {
                return new FontResolverInfo(DirLiberation + (isBold ? "LiberationMono-Bold.ttf" : "LiberationMono-Regular.ttf"));
            }
            // Tahoma has no italic face: PDFsharp slants the upright one.
            return new FontResolverInfo(DirWine + (isBold ? "tahomabd.ttf" : "tahoma.ttf"), false, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}
