using Print;
using Print.Printers.Categorys;
using Print.Series;
using Utils;

namespace Print.Printers.MS
{
	public class T320Plus : GarviMexPrinter
	{
		public T320Plus(string vPath) : base(vPath)
		{
		}

		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			Name = "T320Plus";
			// A whole 8 pixels per millimetre, so millimetre sizes convert without rounding.
			PixelCountPerMM = 8;
			MaxPrintWidth = 256;
			PrintPosition = PrintPosition.Center;
			SeriesType = PrinterSeriesType.WidePrinterSeries;
		}
	}
}
