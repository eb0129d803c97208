/*
 * Builds a binary ESC job from a print item's bitmap. It sends settings commands for line height,
 * density, speed and paper gap type, then the image in bands of 24 rows, each band column by
 * column, and ends with a 0x0C byte. GetPaperType supplies the gap byte for the settings.
 * Initalize sends PrintCmdBytes.ESCBackCmd with a count byte derived from the print count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using norlenex.Util;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print
{
  /// <summary>
  /// 条码打印机
  /// </summary>
  public class ESCPrinter2 : USBPrinter
  {
    public ESCPrinter2(string vid, string pid)
      : base(vid, pid)
    {

    }

    protected override void InitializeDefaultProperty()
    {
      base.InitializeDefaultProperty();
      PrintCmdMode = PrintCmdMode.ESC;
    }

    /// <summary>
    /// Any enum value without its own case falls to 0x2, the same byte that Gap produces.
    /// </summary>
    private byte GetPaperType(PaperGapType paperGapType)
    {
      switch (paperGapType)
      {
        case PaperGapType.None:
          return 0x0;
        case PaperGapType.Black:
          return 0x1;
        case PaperGapType.Gap:
          return 0x2;
        case PaperGapType.Hole:
          return 0x3;
        default:
          return 0x2;
      }
    }

    public override byte[] GetPrintData(PrintItem printItem)
    {
      IImage bmp = GetActualPrintBitmap(printItem);
      return ImageToPrintContent(bmp,printItem.Density, printItem.Speed,printItem.PagerGapType);
    }

    protected byte[] ImageToPrintContent(IImage bmp, int density,int speed,PaperGapType paperGapType)
    {
      int[] arry = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

      List<byte> bts = new List<byte>();
      int width = bmp.Width;
      int height = bmp.Height;
      // widthH holds the low byte and widthL the high byte. They are written to TIANSHU[3] and
      // TIANSHU[4] in that order. A width of 384 gives 128 and then 1.
      byte widthH = (byte)(width % 256);
      byte widthL = (byte)(width / 256);
      byte paperType = GetPaperType(paperGapType);
      // 标签纸类型选择
      byte[] headmode = new byte[] { 0x1d, 0x28, 0x4b, 0x03, 0x00, 0x51, 0x48, paperType };
      byte[] begin = new byte[] { 0x1b, 0x24, 0x00, 0x00 };
      byte[] end = new byte[] { 0x1d, 0x50, 0x14, 0xff };
      byte[] lineHeight = new byte[] { 0x1b, 0x33, 0x00 };
      byte[] printDensity = new byte[] { 0x1d, 0x28, 0x4b, 0x03, 0x00, 0x30, 0x30, (byte)density };
      byte[] printSpeed = new byte[] { 0x1d, 0x28, 0x4b, 0x03, 0x00, 0x31, 0x30, (byte)speed };
      byte[] TIANSHU = new byte[] { 0x1b, 0x2a, 0x00, 0x00, 0x00 };
      TIANSHU[2] = 33;
      TIANSHU[3] = widthH;
      TIANSHU[4] = widthL;
      bts.AddRange(lineHeight);
      bts.AddRange(printDensity);//打印密度
      bts.AddRange(printSpeed);//打印速度
      bts.AddRange(headmode);//进纸模式
      // Only whole 24-row bands are sent. A height of 100 gives 4 bands (96 rows), and the last 4
      // rows are dropped.
      int line = (int)Math.Floor((double)(height / 24));
      for (int j = 0; j < line; j++)
      {
        bts.AddRange(TIANSHU);//t
        for (int i = 0; i < width; i++)//列
        {
          for (int k = 0; k < 3; k++)//行
          {
            int intValue = 0;
            for (int s = 0; s < 8; s++)
            {
              // For each column, k selects one of three stacked 8-row groups, and the top pixel of
              // each group sets bit 0x80. For band j=1, k=2, s=0, the row read is 24+16+0 = 40.
              Color c = bmp.GetColor(i, (j * 24) + (k * 8) + s);
              if (c.R < 150 && c.A > 0)
              {
                int arryValue = arry[s];
                intValue += arryValue;
              }
            }
            bts.Add((byte)intValue);
          }
        }
        // 0x0D ends each band's column data. The single 0x0C after the loop ends the whole image.
        bts.Add(0x0d);
      }
      bts.Add(0x0c);
      return bts.ToArray();
    }

    protected override void Initalize(int printCount)
    {
      // The count sent is printCount minus one, clamped to 1..255. A printCount of 1 or 2 sends 1,
      // and a printCount of 300 sends 255.
      int tempCount = printCount - 1;
      if (tempCount < 1)
      {
        tempCount = 1;
      }
      if (tempCount > 255)
      {
        tempCount = 255;
      }

      byte[] setting = PrintCmdBytes.ESCBackCmd;
      // Index 7 of the command returned by ESCBackCmd is overwritten with the count before the
      // command is sent.
      setting[7] = (byte)tempCount;

      Send(setting);
    }
  }
}
