/*
 * Sets defaults for a carving-series printer: a 300 dpi pixel density, a wide maximum print width,
 * centred output, a single None paper type, and white/black reversal turned off.
 */
using norlenex.Print;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers.MS
{
	public class PTM_300HC : GarviMexCarvingPrinter
	{
		public PTM_300HC(string vid, string pid)
			: base(vid, pid)
		{
		}

		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			Name = "PTM_300HC";
			DefaultMarginLeft = 0;
			DefaultMarginTop = 0;
			DefaultMarginRight = 0;

			var dpi = 300;
			// 300 / 25.4 gives about 11.81 pixels per millimetre.
			PixelCountPerMM = dpi / 25.4;
			MaxPrintWidth = 220;

			PrintPosition = PrintPosition.Center;
			PaperTypes = new System.Collections.Generic.List<PaperGapType>()
			{
				PaperGapType.None,
			};
			SeriesType = PrinterSeriesType.CarvingSeries;

			IsReverseWhiteBlackEnabled = false;
		}
	}
}
