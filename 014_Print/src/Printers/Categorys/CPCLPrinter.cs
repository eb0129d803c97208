/*
 * Converts a print item's bitmap into one CPCL text job and returns it as bytes. The job has a
 * header carrying the label height and copy count, then an EG graphic whose rows are packed eight
 * pixels per byte and written as hex digits, then FORM and PRINT.
 */
using Print;
using Print.Printers.Categorys;
using Print.Series;
using Utils;

namespace Print.Printers.Categorys
{
	/// <summary>
	/// 支持CPCL指令的打印机
	/// </summary>
	public class CPCLPrinter : USBPrinter
	{
		/// <summary>
		/// Written into the CPCL header as the quantity field; it is 1 unless a subclass changes
		/// it.
		/// </summary>
		protected int Copies = 1;
		public CPCLPrinter(string vPath) : base(vPath)
		{
		}

		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			// Set after the base call so the base defaults cannot overwrite the CPCL mode.
			PrintCmdMode = PrintCmdMode.CPCL;
		}

		public override byte[] GetPrintData(PrintItem printItem)
		{
			var bmp = GetActualPrintBitmap(printItem);
			return this.ImageToPrintContent(bmp);
		}

		protected byte[] ImageToPrintContent(IImage bmp)
		{
			// Bit mask per pixel position in a group of eight: the leftmost pixel sets the most
			// significant bit.
			int[] dacimal = { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };

			int width = bmp.Width;
			// Bytes per row; the integer division already drops the remainder, so width 203 gives
			// 25 bytes covering 200 pixels.
			int paddingLeft = (int) System.Math.Floor((double) (width / 8));
			int height = bmp.Height;

			var enter = "\r\n";
			var strBuilder = new System.Text.StringBuilder();
			// The EG command takes the row width in bytes, the height in dots, and places the
			// graphic at origin 0,0.
			strBuilder.Append(string.Format("! 0 200 200 {0} {1}" + enter + "EG {2} {3} 0 0" + enter, height, Copies, paddingLeft, height));



			for (int y = 0; y < height; y++)
			{
				// Pixel x position across the row, reset for each row and advanced once per pixel
				// read.
				int count = 0;
				for (int i = 0; i < paddingLeft; i++)
				{
					int k = 0;
					for (int j = 0; count < bmp.Width && j < 8; j++)
					{
						var color = bmp.GetColor(count, y);
						// A pixel is black when it is not fully transparent and its red channel is
						// below 150; green and blue are not checked.
						var isBlack = (color.A > 0 && color.R < 150);
						if (isBlack)
						{
							int mod = dacimal[j];
							k += mod;
						}
						count++;
					}
					// Each byte becomes two uppercase hex digits, e.g. pixels 1,0,1,0,0,0,0,0 give
					// 0xA0, written as "A0".
					strBuilder.Append(k.ToString("X2"));
				}
			}
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			strBuilder.Append(enter + "FORM" + enter + "PRINT" + enter);
			// The command text holds only ASCII characters, so UTF-8 yields one byte per
			// character.
			var lastBytes = System.Text.Encoding.UTF8.GetBytes(strBuilder.ToString());
			return lastBytes;
		}

	}
}
