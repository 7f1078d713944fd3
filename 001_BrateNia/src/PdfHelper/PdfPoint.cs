namespace BrateNia.PdfHelper
{
    /// <summary>
    /// Classe que representa um ponto no plano;
    /// </summary>
    class PdfPoint
    {
        /// <summary>
        /// Plain coordinate pair with no behaviour attached.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
    }
}
