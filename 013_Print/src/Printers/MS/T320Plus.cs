/*
 * Defines a label-printer model on GarviMexPrinter by overriding its default properties after the
 * base defaults are set. It uses 8 pixels per mm, a maximum print width of 256, centered print
 * position and the wide-printer series.
 */
using Norlenex.WebApi.Model;
using Print.Series;
using Utils;
using System.IO;
using Print.TubeMarking;
using PaperSpecification = Print.Spec.PaperSpecification;

namespace Print.Printers.MS
{
  /// <summary>
  /// 不干胶打印机
  /// </summary>
  public class T320Plus : GarviMexPrinter
  {
    /// <summary>
    /// Label Printer
    /// </summary>
    /// <param name="vPath">Usb Path</param>
    public T320Plus(string vPath)
      : base(vPath)
    {

    }

    protected override void InitializeDefaultProperty()
    {
      // The base defaults run first, so the assignments below override them.
      base.InitializeDefaultProperty();
      Name = "T320Plus";
      PixelCountPerMM = 8;
      //打印的最大宽度 
      MaxPrintWidth = 256;
      PrintPosition = PrintPosition.Center;
      SeriesType = PrinterSeriesType.WidePrinterSeries;
    }
  }
}
