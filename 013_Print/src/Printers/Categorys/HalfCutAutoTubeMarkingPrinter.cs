/*
 * Drives a tube-marking printer that does half cuts. OnPrintTaskBegin sends density, half-cut
 * mode, half-cut depth and material, then resets the task's row counter and half-cut queue.
 * GetPrintData builds one packet per page: a label-parameter header (page length, material width
 * in mm, sheet total and sheet index in batches of 255), a four-byte data length, and one
 * PrintLine command per image row, optionally surrounded by lines from InsertLine.
 * GetActualPrintImage rotates the image by 90 degrees, widens it by a back margin that depends on
 * the material, and applies offsets. OnPrintTaskEnd sends the go-to-full-cut command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlenex.Print.TubeMarking;
using System.Diagnostics;
using Avalonia.Media;
using Norlenex.WebApi.Model;
using norlenex.Util;
using Utils;
using IImage = norlenex.Util.IImage;

namespace norlenex.Print.Printers.Categorys
{
  /// <summary>
  /// 管路自动打印机_半切
  /// </summary>
  public class HalfCutAutoTubeMarkingPrinter : TubeMarkingPrinter
  {
    public HalfCutAutoTubeMarkingPrinter(string vid, string pid)
      : base(vid, pid)
    {
    }

    protected override void InitializeDefaultProperty()
    {
      base.InitializeDefaultProperty();
    }

    /// <summary>
    /// A negative depth is stored as its two's-complement byte, so -3 becomes 253, and this byte
    /// replaces the last byte of the SetHalfCutDepth command.
    /// </summary>
    protected override void SetHalfCutDepth(int halfCutDepth)
    {
      byte tempby = 0x0;
      if (halfCutDepth < 0)
      {
        tempby = (byte)(256 + halfCutDepth);
      }
      else
      {
        tempby = (byte)halfCutDepth;
      }
      //1D 78 53 02 01 1B 37 13 xx 1A 7A
      byte[] cmdBytes = CustomCommandBytes.SetHalfCutDepth;
      cmdBytes[cmdBytes.Length - 1] = tempby;

      // The write uses a 10000 ms timeout.
      UsbDevice.Write(cmdBytes, 10000);
    }

    /// <summary>
    /// The device settings come from the task's PrintItem, and the row counter and half-cut queue
    /// are reset on CurrentPrintTask. This makes PrintRowIndex count rows from zero for every page
    /// of the task.
    /// </summary>
    protected override void OnPrintTaskBegin(PrintTask printTask)
    {
      SetPrintDensity(printTask.PrintItem.Density);
      SetHalfCutMode(printTask.PrintItem.HalfCutMode);
      SetHalfCutDepth(printTask.PrintItem.HalfCutDepth);
      SetMatarial(printTask.PrintItem.Material);
      CurrentPrintTask.PrintRowIndex = 0;
      CurrentPrintTask.HalfCutPositions = new Queue<int>();
    }

    /// <summary>
    /// When the task ends, only the GoToFullCutPosition command is written, with the same 10000 ms
    /// timeout.
    /// </summary>
    protected override void OnPrintTaskEnd(PrintTask printTask)
    {
      // go to full cut position
      LogUtil.Debug("PrintTaskEnd");
      List<byte> bytes = new List<byte>();
      bytes.AddRange(CustomCommandBytes.GoToFullCutPosition);
      UsbDevice.Write(bytes.ToArray(), 10000);
    }

    public override byte[] GetPrintData(PrintItem printItem)
    {
      PrintItem actualItem = GetActualPrintItem(printItem);
      IImage bmp = actualItem.Image;
      // The width is rounded up to whole bytes. A width of 100 pixels gives 13 bytes, and the last
      // byte carries 4 pixels in its high bits.
      int widthbyteCount = (int)Math.Ceiling(bmp.Width / 8.0);
      int height = bmp.Height;
      List<byte> body = new List<byte>();
      byte sheets = 0x1;
      byte division = 0x1;
      //分批
      int all = TotalPageCount;
      int current = CurrentPageIndex;
      int tempall = all;
      int tempcurrent = current;
      // Jobs of more than 255 pages are reported in batches of 255. For all=600, the full batches
      // end at 600-90=510. Page 300 reports total 255 and division 300%255+1 = 46. Page 520
      // reports total 90 and division 11. When all is an exact multiple of 255, every page reports
      // 255.
      if (all > 255)
      {
        if (current < all - all % 255)
        {
          tempall = 255;
        }
        else
        {
          tempall = all % 255;
        }
        tempcurrent = current % 255;
      }
      current++;

      sheets = (byte)tempall;
      division = (byte)(tempcurrent + 1);


      byte sheetStatus = 0x0;

      // The page length in pixel rows is split into bytes and sent low byte first. For example,
      // 600 gives lowL=88 and lowH=2.
      int pagelen = height;
      int lowH = pagelen / 256;
      int lowL = pagelen % 256;
      // The start label is fixed at 0, so its two bytes are always zero.
      int startLabel = 0;
      int startl = startLabel % 256;
      int starth = startLabel / 256;
      // The material width in millimetres is the pixel width divided by PixelCountPerMM and
      // rounded up. For example, 96 px at 8 px/mm gives 12.
      int materiawidthmm = (int)Math.Ceiling(bmp.Width / PixelCountPerMM);//耗材宽度
      // Header byte order: page length low and high, start label low and high, material width,
      // sheet status, sheet total, then sheet index.
      body.AddRange(CustomCommandBytes.SetLabelParameters);
      body.Add((byte)lowL);
      body.Add((byte)lowH);
      body.Add((byte)startl);
      body.Add((byte)starth);
      body.Add((byte)materiawidthmm);
      body.Add(sheetStatus);
      body.Add(sheets);
      body.Add(division);

      //print data;
      List<byte> iba = new List<byte>();
      int[] arry = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
      // When this returns true, the rows from InsertLine follow every image. When the item is also
      // at the start, they precede it as well.
      bool need = NeedSendPrintLineAboutData();
      if (need)
      {
        //打印
        //正 259 齐line  259-2*6-4
        //负 223 齐line  223-2*6-4
        if (printItem.IsAtTheStart)
        {
          InsertLine(printItem, actualItem, iba, arry);
        }
        for (int i = 0; i < bmp.Height; i++)
        {
          // Each image row is a PrintLine command, then the byte count, then the packed pixels
          // with the leftmost pixel in bit 0x80.
          iba.AddRange(CustomCommandBytes.PrintLine);
          iba.Add((byte)widthbyteCount);
          int k = 0; int x = 0;
          for (int w = 0; w < widthbyteCount; w++)
          {
            int intValue = 0;
            for (int g = 0; g < 8 && x < bmp.Width; g++)
            {
              Color c = bmp.GetColor(x, i);
              if (IsBlack(c))
              {
                int arryValue = arry[g];
                intValue += arryValue;
              }
              k += 3;
              x++;
            }
            iba.Add((byte)intValue);
          }
          // PrintRowIndex counts every image row sent since OnPrintTaskBegin reset it. Rows added
          // by InsertLine are not counted here.
          CurrentPrintTask.PrintRowIndex++;
        }
        InsertLine(printItem, actualItem, iba, arry);
      }
      else
      {
        //打印
        for (int i = 0; i < bmp.Height; i++)
        {
          // This branch sends the same row encoding without any InsertLine rows.
          iba.AddRange(CustomCommandBytes.PrintLine);
          iba.Add((byte)widthbyteCount);
          int k = 0; int x = 0;
          for (int w = 0; w < widthbyteCount; w++)
          {
            int intValue = 0;
            for (int g = 0; g < 8 && x < bmp.Width; g++)
            {
              Color c = bmp.GetColor(x, i);
              if (IsBlack(c))
              {
                int arryValue = arry[g];
                intValue += arryValue;
              }
              k += 3;
              x++;
            }
            iba.Add((byte)intValue);
          }
          CurrentPrintTask.PrintRowIndex++;
        }
      }
      // 强制垃圾回收
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();

      //图像数据长度
      int a1 = iba.Count / (256 * 256 * 256);
      // The image-data length is split into four base-256 digits. For 70000 bytes, a1=0, a2=1,
      // a3=17 and a4=112.
      int a2 = (iba.Count - (a1 * 256 * 256 * 256)) / (256 * 256);
      int a3 = (iba.Count - (a1 * 256 * 256 * 256) - (a2 * 256 * 256)) / 256;
      int a4 = (iba.Count) % (256);

      // The length is written least significant byte first, just before the image data.
      body.Add((byte)a4);
      body.Add((byte)a3);
      body.Add((byte)a2);
      body.Add((byte)a1);
      body.AddRange(iba);

      return body.ToArray();
    }

    /// <summary>
    /// 图像头边距修正_单位毫米
    /// </summary>
    /// <param name="material"></param>
    /// <returns></returns>
    protected override double GetImageTopFix(NorlenexTubeConsumablesSpec material)
    {
      // The result is in millimetres and is read by matching
      // CurrentPrintTask.PrintItem.Material.id, not the parameter. GetActualPrintImage adds it to
      // printItem.OffsetX to form the Y pixel offset.
      double fix = 0;
      
      if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
      {
      }
      else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
      {
      }
      else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
      {
      }
      else if ((CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) ||
       (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id))
      {
      }
      else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
      {
      }

      return fix;
    }

    /// <summary>
    /// 图像左边距修正_单位毫米
    /// </summary>
    /// <param name="spec"></param>
    /// <returns></returns>
    protected override double GetImageLeftFix(NorlenexTubeConsumablesSpec material)
    {
      // The left correction in millimetres comes from one of two tables, chosen by
      // NeedSendPrintLineAboutData. Materials that are not matched give 0. For example, 6q gives 1
      // when lines are inserted and 0 otherwise, and 4d gives 0.6 versus -0.7.
      double fix = 0;
      bool need = NeedSendPrintLineAboutData();
      if (need)
      {
        if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
        {
          fix = -0.2;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
        {
          fix = 0.3;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
        {
          fix = 0.3;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
        {
          fix = -0.6;
        }
        else if ((CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) ||
         (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id))
        {
        }
        else if ((CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id) ||
         (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id))
        {
          fix = 1;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
        {
          fix = 0;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
        {
          fix = 0.6;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
        {
          fix = 0.6;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id)
        {
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
        {
        }
      }
      else
      {
        if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
        {
          fix = -0.2;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id)
        {
          fix = 0.3;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id)
        {
          fix = 0.3;
        }
        else if ((CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id) ||
         (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec2q.id) ||
         (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id) ||
         (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec8q.id))
        {
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
        {
          fix = 1;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
        {
          fix = 0.3;
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
        {
          fix = -0.7;
        }
        else if ((CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id) ||
         (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec8d.id))
        {
        }
        else if (CurrentPrintTask.PrintItem.Material.id == TubeConsumablesManager.DefDesignationStripSpec4mm.id)
        {
        }
      }
      return fix;
    }

    /// <summary>
    /// 获取实际待打印图像
    /// 管景计算代打印图像长度、旋转角度
    /// 图像后边距预留刀标宽度及切刀行程
    /// </summary>
    /// <param name="printItem"></param>
    /// <returns></returns>
    public override IImage GetActualPrintImage(PrintItem printItem)
    {
      // The rotated image swaps width and height, so the source height becomes the print width.
      TransformImage image = new TransformImage(printItem.Image);
      image.Width = printItem.Image.Height;
      image.Height = printItem.Image.Width;
      image.Direction = ImageDirection.Rotate90;
      double offsetLeftMM = 0;
      double backMarginMM = 0;
      double reservedPxWidth = 0;
      // Each material gets a back margin in millimetres, converted to pixels. The 2q, 8q, 8d and
      // designation-strip materials, and any other material without a listed case, fall to the
      // final else and get 12 mm. For example, 1q at 8 px/mm reserves 41.6 px.
      if (printItem.Material.id == TubeConsumablesManager.DefLabelSpec6mm.id)
      {
        backMarginMM = 0.8;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if ((printItem.Material.id == TubeConsumablesManager.DefLabelSpec9mm.id) ||
        (printItem.Material.id == TubeConsumablesManager.DefLabelSpec12mm.id))
      {
        backMarginMM = 0;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec1q.id)
      {
        backMarginMM = 5.2;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec4q.id)
      {
        backMarginMM = 3.2;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if (printItem.Material.id == TubeConsumablesManager.DefTubeSpec6q.id)
      {
        backMarginMM = 1.2;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec2d.id)
      {
        backMarginMM = 6.2;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec4d.id)
      {
        backMarginMM = 4.7;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else if (printItem.Material.id == TubeConsumablesManager.DefHeatShrinkTubeSpec6d.id)
      {
        backMarginMM = 2.3;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      else
      {
        backMarginMM = 12;
        reservedPxWidth = backMarginMM * this.PixelCountPerMM;
      }
      // The reserved pixels are added to the rotated width and rounded up. A width of 300 plus
      // 41.6 gives 342.
      double actualWidthPx = image.Width + offsetLeftMM + reservedPxWidth;
      image.Width = (Int32)Math.Ceiling(actualWidthPx);
      image.OffsetX = (int)Math.Round(offsetLeftMM, 0, MidpointRounding.AwayFromZero);

      double leftFix = GetImageLeftFix(printItem.Material);
      double topFix = GetImageTopFix(printItem.Material);
      // When all four adjustments are zero, the image keeps OffsetX 0 and OffsetY 0.
      if ((printItem.OffsetY == 0) && (printItem.OffsetX == 0) && (leftFix == 0) && (topFix == 0))
      {
        return image;
      }
      else
      {
        int offsetX = 0;
        // Because of the rotation, the item's OffsetY and the left fix, both negated, drive the X
        // offset. Rounding is away from zero. OffsetY 1 mm plus a leftFix of 0.3 at 8 px/mm gives
        // -10.4, which rounds to -10.
        int fixoffsetX = (int)Math.Round(offsetX + ((-printItem.OffsetY + -leftFix) * this.PixelCountPerMM), 0, MidpointRounding.AwayFromZero);
        image.OffsetX += fixoffsetX;

        int offsetY = 0;
        // The item's OffsetX plus the top fix drives the Y offset. OffsetX 2 mm at 8 px/mm adds 16
        // px.
        int fixoffsetY = (int)Math.Round(offsetY + ((printItem.OffsetX + topFix) * this.PixelCountPerMM), 0, MidpointRounding.AwayFromZero);
        image.OffsetY += fixoffsetY;
        return image;
      }
    }
  }
}
