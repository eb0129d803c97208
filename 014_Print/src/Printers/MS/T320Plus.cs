/*
 * Sets defaults for a wide-series printer: 8 pixels per millimetre (about 203 dpi), a maximum
 * print width of 256 and centred output.
 */
using norlenex.Print;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;
using norlenex.Util;

namespace norlenex.Print.Printers.MS
{
	public class T320Plus : GarviMexPrinter
	{
		public T320Plus(string vid, string pid) : base(vid, pid)
		{
		}

		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			Name = "T320Plus";
			PixelCountPerMM = 8;
			MaxPrintWidth = 256;
			PrintPosition = PrintPosition.Center;
			SeriesType = PrinterSeriesType.WidePrinterSeries;
		}
	}
}
