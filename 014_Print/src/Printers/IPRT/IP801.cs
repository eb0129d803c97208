/*
 * Describes a TSPL label printer by setting its display name, icon, speed and density ranges, zero
 * margins and a single gap paper type. It also polls the printer's status over USB with a text
 * query and maps keyword replies to printer errors.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Print;
using Print.Series;

namespace Print.Printers.IPRT
{
	public class IP801 : TSPLPrinter
	{
		public IP801(string vPath)
			: base(vPath)
		{ }
		protected override void InitializeDefaultProperty()
		{
			base.InitializeDefaultProperty();
			MaxPrintWidth = 76;
			MinSpeed = 1;
			MaxSpeed = 5;
			MinDensity = 1;
			MaxDensity = 15;
			PrintCmdMode = PrintCmdMode.TSPL;

			DefaultMarginLeft = 0;
			DefaultMarginTop = 0;
			DefaultMarginRight = 0;

			this.Name = "PT801";
			this.IconPath = "pack://application:,,,/Print;component/Images/PT801.png";

			this.PaperTypes = new List<PaperGapType>()
			{
				 PaperGapType.Gap,
			};
			this.SeriesType = PrinterSeriesType.PT801Series;
		}
		/// <summary>
		/// Sent as ASCII text ending in CRLF.
		/// </summary>
		private static readonly string GetStateCommand = "READSTA \r\n";
		/// <summary>
		/// Repeats the query with a 2000 ms read timeout, and elapsed time is only updated in the
		/// BUSY branch. An error keyword sets LastError and returns false, while an empty reply or
		/// any other text returns true.
		/// </summary>
		public override bool WaitForPrinterReady(int timeOut = 60 * 1000)
		{
			var start = DateTime.Now;
			var elapsed = 0.0;
			while (elapsed < timeOut)
			{
				var bytes = this.UsbDevice.WriteAndRead(System.Text.Encoding.ASCII.GetBytes(GetStateCommand), 2000);
				if (bytes != null && bytes.Length > 0)
				{
					var responseState = System.Text.Encoding.ASCII.GetString(bytes).ToUpper();
					// Keywords are tested in this order and the first match wins, so a reply
					// containing both NOPAPER and BUSY reports OutOfPaper.
					if (responseState.Contains("LIBOPEN"))
					{
						this.LastError = Print.PrinterError.LidOpened;
						return false;
					}
					else if (responseState.Contains("NOPAPER"))
					{
						this.LastError = Print.PrinterError.OutOfPaper;
						return false;
					}
					else if (responseState.Contains("PAPEREND"))
					{
						this.LastError = Print.PrinterError.OutOfPaper;
						return false;
					}
					else if (responseState.Contains("PAPERERR"))
					{
						this.LastError = Print.PrinterError.OutOfPaper;
						return false;
					}
					else if (responseState.Contains("OVERHEAT"))
					{
						this.LastError = Print.PrinterError.Overheated;
						return false;
					}
					else if (responseState.Contains("BUSY"))
					{
						Thread.Sleep(100);
						elapsed = (DateTime.Now - start).TotalMilliseconds;
					}
					else
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
			// Reached only after BUSY replies outlast the timeout, and it still returns true.
			return true;
		}
	}
}
