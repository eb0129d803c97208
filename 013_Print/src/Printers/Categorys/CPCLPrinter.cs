/*
 * Turns a print item's bitmap into a CPCL text job and returns it as UTF-8 bytes. The job has a
 * header line carrying the image height and the Copies value, then an EG graphics command whose
 * hex string packs each row's pixels eight to a byte, then FORM and PRINT. PrintCmdMode is set to
 * CPCL when default properties are initialized.
 */
using System;
using System.Linq;
using System.Text;
using Avalonia.Media;
using norlenex.Util;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print
{
  public class CPCLPrinter : USBPrinter
  {
    public CPCLPrinter(string vid, string pid)
      : base(vid, pid)
    {

    }

    protected int Copies = 1;

    protected override void InitializeDefaultProperty()
    {
      base.InitializeDefaultProperty();
      PrintCmdMode = PrintCmdMode.CPCL;
    }

    public override byte[] GetPrintData(PrintItem printItem)
    {
      IImage bmp = GetActualPrintBitmap(printItem);
      return ImageToPrintContent(bmp);
    }

    protected byte[] ImageToPrintContent(IImage bmp)
    {
      int[] arry = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

      int x = bmp.Width;
      // x / 8 is already integer division, so each row sends only whole groups of eight pixels.
      // For example, a width of 203 gives 25 bytes, and columns 200 to 202 are never read.
      int n = (int)Math.Floor((double)(x / 8));
      int m = bmp.Height;
      string newLine = "\r\n";
      StringBuilder sbu = new StringBuilder();
      sbu.Append(string.Format("! 0 200 200 {0} {1}" + newLine + "EG {2} {3} 0 0" + newLine,
          m, this.Copies, n, m));
      for (int i = 0; i < m; i++)
      {
        int currentX = 0;
        for (int j = 0; j < n; j++)
        {
          int intValue = 0;
          for (int k = 0; k < 8 && currentX < bmp.Width; k++)
          {
            Color c = bmp.GetColor(currentX, i);
            // A pixel prints when it is not fully transparent and its red channel is below 150.
            // The leftmost pixel of a group sets bit 0x80. Dark pixels at k=0 and k=2 give
            // 0x80+0x20 = 0xA0, which is appended as "A0".
            if (c.A > 0 && c.R < 150)
            {
              int arryValue = arry[k];
              intValue += arryValue;
            }
            currentX++;
          }
          sbu.Append(intValue.ToString("X2"));
        }
      }
      //  强制垃圾回收
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
      sbu.Append(newLine + "FORM" + newLine + "PRINT" + newLine);
      return Encoding.UTF8.GetBytes(sbu.ToString());
    }
  }
}
