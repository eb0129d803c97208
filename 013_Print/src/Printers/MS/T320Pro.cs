using System.Collections.Generic;
using System.Linq;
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
  public class T320Pro : GarviMexPrinter
  {
    /// <summary>
    /// Label Printer
    /// </summary>
    /// <param name="vPath">Usb Path</param>
    public T320Pro(string vPath)
      : base(vPath)
    {

    }

    protected override void InitializeDefaultProperty()
    {
      base.InitializeDefaultProperty();
      Name = "T320Pro";
      //打印的最大宽度 
      MaxPrintWidth = 303;
      PixelCountPerMM = 11.8;
      PrintPosition = PrintPosition.Center;
      SeriesType = PrinterSeriesType.WidePrinterSeries;
    }

    /// <summary>
    /// Returns the job as ordered chunks: a settings header, then the image chunks from
    /// GetImageData, then FinishCmd. In a debug build the same chunks are also written in that
    /// order to a file in the application base directory, replacing that file on each call.
    /// </summary>
    protected override List<byte[]> ImageToPrintContent(IImage bmp, int density, int speed, PaperGapType paperGapType)
    {
      List<byte[]> items = new List<byte[]>();
      List<byte> currentItemBytes = new List<byte>();
      // Density and speed are narrowed to one byte each, so values above 255 wrap around.
      byte tempdensity = (byte)density;
      byte tempspeed = (byte)speed;
      byte tempsheet = (byte)1;
      //第一项指令
      currentItemBytes.AddRange(InitailizeCmd);
      currentItemBytes.AddRange(new byte[] { 0X1A, 0X33, tempspeed });
      currentItemBytes.AddRange(new byte[] { 0X1A, 0X35, tempdensity });
      currentItemBytes.AddRange(new byte[] { 0X1A, 0X37, 150 });
      currentItemBytes.AddRange(new byte[] { 0X1A, 0X38, tempsheet });
      currentItemBytes.AddRange(new byte[] { 0X1A, 0X39, 0X0 });
      currentItemBytes.AddRange(new byte[] { 0X1A, 0X3A, 0X0 });
      items.Add(currentItemBytes.ToArray());
      items.AddRange(GetImageData(bmp));
      items.Add(FinishCmd);
#if DEBUG
      string filename = Path.Combine(EnvironmentUtil.GetAppBaseDir(), "T320ProTest.bytes");
      using (FileStream fs = File.Create(filename))
      {
        foreach (byte[] item in items)
        {
          fs.Write(item, 0, item.Length);
          fs.Flush();
        }
      }
#endif
      return items;
    }
  }
}
