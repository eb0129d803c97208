/*
 * Converts a print item's bitmap into an ESC-style byte stream for a USB printer. Line spacing,
 * density, speed and paper type commands come first. The image is then sent in 24-dot bands, each
 * a bit-image command followed by three bytes per column and a carriage return. A form feed ends
 * the stream, and Initalize separately sends a count-bearing command before printing.
 */
using System.Collections.Generic;
using Print;
using Print.Printers.Categorys;
using Print.Manager;
using Print.Series;
using Utils;

namespace Print.Printers.Categorys
{
	public class ESCPrinter2 : USBPrinter
	{
		public ESCPrinter2(string vPath) : base(vPath)
		{
		}

		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			PrintCmdMode = PrintCmdMode.ESC;
		}

		/// <summary>
		/// Unlisted enum values fall back to 0x02, the same byte as Gap.
		/// </summary>
		private byte GetPaperType(PaperGapType paperGapType)
		{
			switch (paperGapType)
			{
				case PaperGapType.None:
					return 0x00;
				case PaperGapType.Black:
					return 0x01;
				case PaperGapType.Gap:
					return 0x02;
				case PaperGapType.Hole:
					return 0x03;
				default:
					return 0x02;
			}
		}

		public override byte[] GetPrintData(PrintItem printItem)
		{
			var bmp = GetActualPrintBitmap(printItem);
			return this.ImageToPrintContent(bmp, printItem.Density, printItem.Speed, printItem.PagerGapType);
		}

		protected byte[] ImageToPrintContent(IImage bmp, int density, int speed, PaperGapType paperGapType)
		{
			int[] dacimal = { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };
			var lst = new List<byte>();

			int width = bmp.Width;
			int height = bmp.Height;
			// Width split into low and high bytes for the column count, e.g. 576 gives nL 64 and
			// nH 2.
			var nL = (byte)(width % 256);
			var nH = (byte)(width / 256);

			byte pType = GetPaperType(paperGapType);

			// Each GS ( K setting declares a parameter length of 3 (0x03, 0x00) followed by three
			// bytes; density and speed use the same form.
			byte[] PType = new byte[] { 0x1d, 0x28, 0x4b, 0x03, 0x00, 0x51, 0x48, pType }; //设置纸张类型

			// Zero line spacing makes the bands stack with no gap between them.
			byte[] LineSpacing = new byte[] { 0x1b, 0x33, 0x00 };//设置行间距
			// The cast keeps only the low 8 bits of the value.
			byte b1 = (byte)density;
			byte[] Density = new byte[] { 0x1d, 0x28, 0x4b, 0x03, 0x00, 0x30, 0x30, b1 };//设置加热温度密度
			byte b2 = (byte)speed;//设置打印速度
			byte[] Speed = new byte[] { 0x1d, 0x28, 0x4b, 0x03, 0x00, 0x31, 0x30, b2 };//设置打印速度

			byte[] Barcode = new byte[] { 0x1B, 0x2A, 0x00, 0x00, 0 };

			// Mode 33 with nL/nH columns; the loop below writes exactly three bytes for each
			// column, matching this mode.
			Barcode[2] = 33;
			Barcode[3] = nL;
			Barcode[4] = nH;

			lst.AddRange(LineSpacing);
			lst.AddRange(Density);
			lst.AddRange(Speed);
			lst.AddRange(PType);

			// Number of full 24-row bands, e.g. height 100 gives 4 bands covering 96 rows; the
			// remaining rows are not sent.
			var n = (int) System.Math.Floor((double) (height / 24));
			for (int m = 0; m < n; m++)
			{
				lst.AddRange(Barcode);
				for (int w = 0; w < width; w++)
				{
					// Three stacked bytes per column, top to bottom, each holding 8 vertical dots
					// with the top dot in the most significant bit.
					for (int l = 0; l < 3; l++)
					{
						int k = 0;
						for (int h = 0; h < 8; h++)
						{
							var color = bmp.GetColor(w, m * 24 + l * 8 + h);
							if (color.R < 150 && color.A > 0)
							{
								int n1 = dacimal[h];
								k = k + n1;
							}
						}

						lst.Add((byte)k);
					}
				}
				lst.Add(0x0d);
			}
			// Form feed after the last band ends the page.
			lst.Add(0x0c);
			return lst.ToArray();
		}

        protected override void Initalize(int printCount)
        {
            // Sends one less than printCount, kept within 1..255 to fit a byte: 1 becomes 1, 5
            // becomes 4, 300 becomes 255.
            int validCount = printCount - 1;
            if (validCount < 1) validCount = 1;
            if (validCount > 255)
            {
                validCount = 255;
            }
            byte[] cmd = Print.Series.PrintCmdBytes.ESCBackCmd;
            cmd[7] = (byte)validCount;
            Send(cmd);
        }
	}

}
