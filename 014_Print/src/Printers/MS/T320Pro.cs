/*
 * Sets defaults for a wide-series printer at 11.8 pixels per millimetre, about 300 dpi. It builds
 * the print job as a list of byte chunks: a settings chunk, the image chunks from GetImageData,
 * and the finish command.
 */
using System.Collections.Generic;
using norlenex.Print;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;
using norlenex.Util;

namespace norlenex.Print.Printers.MS
{
	public class T320Pro : GarviMexPrinter
	{
		public T320Pro(string vid, string pid) : base(vid, pid)
		{
		}

		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			Name = "T320Pro";
			MaxPrintWidth = 303;
			PixelCountPerMM = 11.8;
			PrintPosition = PrintPosition.Center;
			SeriesType = PrinterSeriesType.WidePrinterSeries;
		}

		protected override List<byte[]> ImageToPrintContent(IImage bmp, int density, int speed, PaperGapType paperGapType)
		{
			var cmdList = new List<byte[]>();
			var lst = new List<byte>();

			// Both casts keep only the low 8 bits of density and speed.
			byte b1 = (byte)density;
			byte b2 = (byte)speed;

			byte pageType = 1;

			// The first chunk starts with the initialize command, followed by six three-byte 0x1A
			// settings: speed, density, a fixed 150, page type 1 and two zeros.
			lst.AddRange(InitailizeCmd);

			lst.AddRange(new byte[] { 0x1A, 0x33, b2 });
			lst.AddRange(new byte[] { 0x1A, 0x35, b1 });
			lst.AddRange(new byte[] { 0x1A, 0x37, 150 });
			lst.AddRange(new byte[] { 0x1A, 0x38, pageType });
			lst.AddRange(new byte[] { 0x1A, 0x39, 0 });
			lst.AddRange(new byte[] { 0x1A, 0x3A, 0 });
			// The settings go out as their own chunk, ahead of the image data.
			cmdList.Add(lst.ToArray());

			cmdList.AddRange(GetImageData(bmp));
			cmdList.Add(FinishCmd);

			return cmdList;
		}
	}
}
