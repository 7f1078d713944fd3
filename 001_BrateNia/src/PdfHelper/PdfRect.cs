namespace BrateNia.PdfHelper
{
    /// <summary>
    /// Classe que representa um poligono com tamanho e medidas
    /// </summary>
    class PdfRect
    {
        /// <summary>
        /// Same layout as XRect, as plain doubles with no validation; width and height may be
        /// negative.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
