// Stands in for BarcodeLib (the barcode library the DANFE and CC-e printouts call, not served on NuGet):
// only Barcode.DoEncode and TYPE, handing the encoding on to ZXing.Net (NuGet ZXing.Net 0.16.11).
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public enum TYPE
    {
        CODE128
    }

    public class Barcode
    {
        /// <summary>
        /// Encodes data as a barcode image of width x height pixels, with the text under the bars when
        /// includeLabel is true.
        /// </summary>
        public static Image DoEncode(TYPE type, string data, bool includeLabel, int width, int height)
        {
            var escritor = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 0, PureBarcode = !includeLabel }
            };
            return escritor.Write(data);
        }
    }
}
