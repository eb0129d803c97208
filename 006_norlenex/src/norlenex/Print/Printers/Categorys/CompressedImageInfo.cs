using System.Collections.Generic;

namespace norlenex.Print.Printers.Categorys
{
    /// <summary>
    /// A raster image with its blank rows counted at the top and the bottom, which the GarviMex
    /// printers feed as paper instead of sending (GarviMexPrinter.GetCompressedImageInfo).
    /// </summary>
    public class CompressedImageInfo
    {
        public int EmptyRowCountInHeader { get; set; }
        public int EmptyRowCountInTail { get; set; }
        public List<byte[]> ImageData { get; set; }
    }
}
