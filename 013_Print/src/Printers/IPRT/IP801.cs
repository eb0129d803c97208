/*
 * Sets default properties for a TSPL printer: width, speed and density ranges, zero margins, name,
 * icon, a gap-only paper type list and the series. WaitForPrinterReady polls the printer's status
 * before printing. It sends READSTA, maps known keywords in the reply to LastError and false, and
 * loops only while the reply contains BUSY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using norlenex.Util;
using norlenex.Print.Series;

namespace norlenex.Print.Printers.IPRT
{
  /// <summary>
  /// 图章打印机
  /// </summary>
  public class IP801 : TSPLPrinter
  {
    public IP801(string vid, string pid)
      : base(vid, pid)
    {

    }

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
      Name = "PT801";
      IconPath = "pack://application:,,,/Print;component/Images/PT801.png";
      PaperTypes = new List<PaperGapType>();
      PaperTypes.Add(PaperGapType.Gap);
      SeriesType = PrinterSeriesType.PT801Series;
    }

    private static readonly string GetStateCommand = "READSTA \r\n";

    public override bool WaitForPrinterReady(int timeOut = 60000)
    {            
      DateTime start = DateTime.Now;
      double ms = 0;
      while (ms < timeOut)
      {
        // Each poll writes the status command and reads the reply with a 2000 ms timeout.
        byte[] contents = this.UsbDevice.WriteAndRead(Encoding.ASCII.GetBytes(GetStateCommand), 2000);
        if (contents != null && contents.Length != 0)
        {
          string strContents = Encoding.ASCII.GetString(contents).ToUpper();
          // The reply is upper-cased and checked in order, and the first match wins. NOPAPER,
          // PAPEREND and PAPERERR all map to OutOfPaper.
          if (strContents.Contains("LIBOPEN"))
          {
            this.LastError = PrinterError.LidOpened;
            return false;
          }
          
          if (strContents.Contains("NOPAPER"))
          {
            LastError = PrinterError.OutOfPaper;
            return false;
          }

          if (strContents.Contains("PAPEREND"))
          {
            LastError = PrinterError.OutOfPaper;
            return false;
          }

          if (strContents.Contains("PAPERERR"))
          {
            LastError = PrinterError.OutOfPaper;
            return false;
          }

          if (strContents.Contains("OVERHEAT"))
          {
            LastError = PrinterError.Overheated;
            return false;
          }

          // The elapsed time is recalculated only on the BUSY path. The wait therefore ends by
          // timeout only after repeated BUSY replies.
          if (strContents.Contains("BUSY"))
          {
            Thread.Sleep(100);

            ms = (DateTime.Now - start).TotalMilliseconds;

            continue;
          }
          // A non-empty reply with none of the listed keywords counts as ready.
          return true;
        }
        // A null or empty reply also ends the wait with true.
        return true;
      }
      // This line is reached when BUSY persists past timeOut, and it still returns true.
      return true;
    }
  }
}
