/*
 * Drives a USB printer that prints in one or several colour passes and can carve paths with a
 * blade after printing. Print opens the device, sends setup and mode flags, then prints a single
 * pass, a multi-colour sequence with ribbon-change waits, or a blank feed, and finally carves when
 * the item has paths. Print data is built as a list of byte arrays whose last element is the
 * finish command, so callers send all but the last and then pair the last with a read of the
 * reply. Carving turns clamped, reordered paths into an ASCII command string, announces its byte
 * length with the switch-to-carving command, and then waits for the carve-finished reply. The
 * multi-colour loops share CurrentPrintTask with other code: they set its IsPaused and State flags
 * and poll them, so a change made elsewhere can end a wait.
 */
using Carving;
using norlenex.Print.Carving.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using norlenex.Util;
using Print;
using IImage = norlenex.Util.IImage;
using Avalonia.Media;
using norlenex.Print.MutilColorPrint;
using System.Threading;
using Utils;
using norlenex.Print.Carving;

namespace norlenex.Print.Printers.Categorys
{
    /// <summary>
    /// 美颂雕刻打印机  
    /// </summary>
    public class GarviMexCarvingPrinter : GarviMexPrinter, ICarvingDevice, IMutilColorPrinter
    {
        /// <summary>
        /// 切换到雕刻模式命令
        /// </summary>
        protected static byte[] SwitchToCarvingModeCmd
        {
            get
            {
                // Each read builds a new array, so a caller that changes the returned bytes does
                // not alter later commands.
                return new byte[] { 0x00, 0x00, 0x1A, 0x3C, 0x4D, 0x5E, 0x6F };
            }
        }
        /// <summary>
        /// 雕刻完成命令
        /// </summary>
        protected static byte[] CarveFinishedCmd
        {
            get
            {
                // Carve compares replies against this with IsEquals; a fresh array is returned on
                // each read.
                return new byte[] { 0x1D, 0x67, 0x53, 0x00 };
            }
        }

        /// <summary>
        /// 打印头相对刀片的X偏移量
        /// </summary>
        public double CarvingOffsetX { get; protected set; }
        /// <summary>
        /// 打印头相对刀片的Y偏移量
        /// </summary>
        public double CarvingOffsetY { get; protected set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vPath"></param>
        public GarviMexCarvingPrinter(string vid, string pid)
            : base(vid, pid)
        {
            // Sets the speed used by the Carve overload that takes no speed, and turns on the
            // carving and multi-colour flags kept by the base class.
            DefaultCarvingSpeed = 7000;
            IsCarvingEnabled = true;
            IsMutilColrEnabled = true;
        }

        /// <summary>
        /// Copies the item's settings into a new PrintItem, maps density and speed to device
        /// values, applies the rotation to the image wrapper and crops it through CutNoPrintArea. A
        /// rotation of 90 or 270 swaps Width and Height; 180 keeps them.
        /// </summary>
        public virtual PrintItem GetMultiColorPrintItem(PrintItem printItem)
        {
            PrintItem newPrintItem = new PrintItem();
            newPrintItem.ColorInfos = printItem.ColorInfos;
            newPrintItem.CarvingInfo = printItem.CarvingInfo;
            TransformImage tImage = new TransformImage(printItem.Image);
            newPrintItem.Density = printItem.Density;
            newPrintItem.Speed = printItem.Speed;
            newPrintItem.PagerGapType = printItem.PagerGapType;
            newPrintItem.Width = printItem.Width;
            newPrintItem.OffsetX = printItem.OffsetX;
            newPrintItem.OffsetY = printItem.OffsetY;
            newPrintItem.Height = printItem.Height;

            // Replaces the density and speed copied above with the values from GetActualDensity
            // and GetActualSpeed.
            newPrintItem.Density = GetActualDensity(printItem.Density);
            newPrintItem.Speed = GetActualSpeed(printItem.Speed);
            
            //图片旋转
            if (printItem.Direction == PrintDirection.Rotate270)
            {
                tImage.Direction = ImageDirection.Rotate270;
                newPrintItem.Width = printItem.Height;
                newPrintItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate90)
            {
                tImage.Direction = ImageDirection.Rotate90;
                newPrintItem.Width = printItem.Height;
                newPrintItem.Height = printItem.Width;
            }
            else if (printItem.Direction == PrintDirection.Rotate180)
            {
                tImage.Direction = ImageDirection.Rotate180;
            }
            //图片旋转位置
            int posOffset = 0;
            // With right alignment and an item narrower than the head, the image is moved right by
            // the unused width. With MaxPrintWidth 100 and a 60 mm wide item, posOffset is ceil(40
            // * PixelCountPerMM) pixels. The width used here is the one after rotation.
            if (PrintPosition == PrintPosition.Right && newPrintItem.Width < MaxPrintWidth)
            {
                posOffset = (int)Math.Ceiling((MaxPrintWidth - newPrintItem.Width) * PixelCountPerMM);
            }
            // Millimetres become pixels. The left edge is truncated and the others are rounded up.
            // tImage.Width and Height then receive the right and bottom pixel edges, not the span.
            int leftPx = (int)(posOffset + newPrintItem.OffsetX * PixelCountPerMM);
            int topPx = (int)Math.Ceiling(newPrintItem.OffsetY * PixelCountPerMM);
            int rightPx = leftPx + (int)Math.Ceiling(newPrintItem.Width * PixelCountPerMM);
            int bottomPx = topPx + (int)Math.Ceiling(newPrintItem.Height * PixelCountPerMM);
            //裁剪图片
            tImage.Width = rightPx;
            tImage.Height = bottomPx;
            tImage.OffsetX = leftPx;
            tImage.OffsetY = topPx;
            // Cropping gets the unrotated printItem.Width and the item's gap type.
            newPrintItem.Image = CutNoPrintArea(tImage, printItem.PagerGapType, printItem.Width);
            return newPrintItem;
        }

        /// <summary>
        /// Prints one pass for each colour handed out by CurrentPrintTask.GetPrintColorHandler. It
        /// stops when the handler returns null or after ColorInfos.Count passes. Before each pass
        /// it waits for the right ribbon, then sends the image data for that colour, reports the
        /// pass with OnColorPrinted and sends the head back to the origin. Cancelling during a wait
        /// returns PrintCanceled, and any exception is logged and returned as UnknowError.
        /// </summary>
        protected virtual PrinterError MutilColorPrint(PrintItem printItem, bool isCut)
        {
            try
            {
                PrintItem newPrintItem = GetMultiColorPrintItem(printItem);

                int printCount = newPrintItem.ColorInfos.Count;
                int printedCount = 0;
                Color? colorNeedPrint = CurrentPrintTask.GetPrintColorHandler();
                while (colorNeedPrint != null)
                {
                    // IsPaused is set before every ribbon check. The waits below end when it is
                    // cleared again, either in this method or by other code holding the task.
                    CurrentPrintTask.IsPaused = true;
                    Color? currentPrinterRibbonColor = GetPrinterRibbonColor();
                    if (CurrentPrintTask.State == PrintTaskState.Canceled) return PrinterError.PrintCanceled;                  
                    if (currentPrinterRibbonColor != null)
                    {
                        while (CurrentPrintTask.State != PrintTaskState.Canceled)
                        {
                            // When the ribbon matches, the pause ends and the lid is polled once a
                            // second until it is closed, a null state comes back, or the task is
                            // cancelled.
                            if (currentPrinterRibbonColor != null && currentPrinterRibbonColor.Value == colorNeedPrint.Value)
                            {
                                CurrentPrintTask.IsPaused = false;
                                var state=GetPrinterState();
                                while (state != null && CurrentPrintTask.State != PrintTaskState.Canceled)
                                {
                                    if (state.IsLidOpened)
                                    {
                                        Thread.Sleep(1000);
                                        state = GetPrinterState();
                                    }
                                    else
                                    {
                                        CurrentPrintTask.State = PrintTaskState.Printing;
                                        break;
                                    }
                                }

                                break;
                            }
                            else //颜色墨带不一致
                            {
                                if (CurrentPrintTask.State == PrintTaskState.Canceled)
                                {
                                    return PrinterError.PrintCanceled;
                                }
                                // The reported state separates a wrong ribbon at the first pass
                                // (printedCount 0) from a ribbon change needed between passes.
                                if (CurrentPrintTask.IsPaused)
                                {
                                    if (printedCount == 0)
                                    {
                                        CurrentPrintTask.State = PrintTaskState.WrongColorRibbon;
                                    }
                                    else
                                    {
                                        CurrentPrintTask.State = PrintTaskState.NeedChangeRibbon;
                                    }
                                }                               
                                // If other code clears IsPaused, this wait ends without a matching
                                // ribbon, and the pass is then sent with the ribbon that is
                                // loaded.
                                if (!CurrentPrintTask.IsPaused)
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                                currentPrinterRibbonColor = GetPrinterRibbonColor();
                            }


                        }
                    }
                    else
                    {
                        // When the ribbon colour cannot be read, a lid opening followed by a
                        // closing is taken as the ribbon change. The state is polled every 50 ms
                        // until then, or until the task is cancelled.
                        bool isPausedBefore = false;
                        CurrentPrintTask.IsPaused = true;
                        var state = GetPrinterState();                                            
                        while (state != null && CurrentPrintTask.IsPaused && CurrentPrintTask.State != PrintTaskState.Canceled)
                        {
                            if (!isPausedBefore)
                            {
                                if (state.IsLidOpened)
                                {
                                    isPausedBefore = true;
                                }
                                else
                                {
                                    CurrentPrintTask.State = PrintTaskState.NeedChangeRibbon;
                                    Thread.Sleep(50);
                                    state = GetPrinterState();
                                }
                            }
                            else
                            {
                                if (!state.IsLidOpened)
                                {
                                    CurrentPrintTask.IsPaused = false;
                                    CurrentPrintTask.State = PrintTaskState.Printing;
                                    break;
                                }
                                else
                                {
                                    CurrentPrintTask.State = PrintTaskState.LidNotClosedAfterChangedRibbon;
                                    Thread.Sleep(50);
                                    state = GetPrinterState();
                                }
                            }
                        }
                    }

                    // However the wait ended, cancellation is checked once more before any data is
                    // sent.
                    if (CurrentPrintTask.State == PrintTaskState.Canceled) return PrinterError.PrintCanceled;                     
                    CurrentPrintTask.IsPaused = false;
                    CurrentPrintTask.State = PrintTaskState.Printing;

                    // The cut type command goes out only before the last pass. With 3 colours,
                    // printedCount 2 equals printCount - 1, so only the third pass is preceded by
                    // the print-and-cut command.
                    if (isCut && printedCount == printCount - 1)
                    {
                        byte[] cutCmd = GetPrintTypeCmd(true, false, true);
                        UsbDevice.WriteAndRead(cutCmd, 2000);
                    }

                    var sendData = GetPrintCmdBytes(newPrintItem.Image, newPrintItem.Density, newPrintItem.Speed, printItem.PagerGapType, colorNeedPrint.Value);
                    // The finish command goes last in one WriteAndRead, which waits up to 40 s for
                    // the printer's reply to the pass (a separate Read dropped a reply that a read
                    // left running by an unanswered command had taken).
                    PrinterError err = Send(sendData.GetRange(0, sendData.Count - 1));
                    if (err == PrinterError.NoError)
                    {
                        UsbDevice.WriteAndRead(sendData[sendData.Count - 1], 40000);
                    }
                    CurrentPrintTask.OnColorPrinted((Color)colorNeedPrint);
                    // printedCount limits the loop even if the handler still has colours: once it
                    // reaches ColorInfos.Count, the loop breaks without asking the handler again.
                    printedCount++;

                    if (printedCount < printCount)
                    {
                        colorNeedPrint = CurrentPrintTask.GetPrintColorHandler();
                        if (colorNeedPrint != null)
                        {
                            // The return to origin is sent only when another colour follows.
                            UsbDevice.WriteAndRead(GarviMexPrinter.BackToOriganPoint, 5000);
                        }
                    }
                    else 
                    {
                        break;
                    }
                }

                return PrinterError.NoError;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
                return PrinterError.UnknowError;
            }
        }
                

        /// <summary>
        /// Reads the state up to three times, and the first non-null reading decides the result.
        /// Lid open, no paper, overheating or a head error set LastError and return false.
        /// Otherwise it waits while the printer reports busy, polling once a second for at most 300
        /// s, and stops early on cancel or on a null reading. It returns true with NoError, also
        /// when all three readings are null.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)          
        {

            for (int i = 0; i < 3; i++)
            {
                PrinterStateInfo stateInfo = GetPrinterState();
                if (stateInfo != null)                
                {
                    if (stateInfo.IsLidOpened)
                    {
                        LastError = PrinterError.LidOpened;
                        return false;
                    }
                    if (stateInfo.IsOutOfPaper)
                    {
                        LastError = PrinterError.OutOfPaper;
                        return false;
                    }
                    if (stateInfo.IsOverHeat)
                    {
                        LastError = PrinterError.Overheated;
                        return false;
                    }
                    if (stateInfo.IsPrintHeaderError)
                    {
                        LastError = PrinterError.PrintHeaderError;
                        return false;
                    }
                    if (stateInfo.IsOverHeat)
                    {
                        LastError = PrinterError.Overheated;
                        return false;
                    }  
                    int dt=0;
                    int wt = 300 * 1000;
                    // dt counts the milliseconds slept, so after 300 sleeps of 1000 ms it reaches
                    // wt and the wait ends even if the printer is still busy.
                    while (stateInfo.IsBusy && CurrentPrintTask.State != PrintTaskState.Canceled && dt < wt)
                    {
                        Thread.Sleep(1000);
                        dt += 1000;
                        stateInfo = GetPrinterState();
                        if (stateInfo == null)
                        {
                            break;
                        }
                    }
                    
                    LastError = PrinterError.NoError;
                    return true;
                }
            }
            LastError = PrinterError.NoError;
            return true;
        }      
        /// <summary>
        /// The device sees this order: open, initialise, mode flags, the marks centre (only when
        /// carving paths exist), image or blank feed, carving when there are paths, close.
        /// </summary>
        protected override PrinterError Print(PrintItem printItem)
        {
            UsbDevice.Open();
            UsbDevice.Write(GetInitailzeCmd(), 10000);
            UsbDevice.Write(GetPrintTypeCmd(printItem), 10000);

            bool isContainSamePointPath = printItem.CarvingInfo != null
                        && printItem.CarvingInfo.PathList != null && printItem.CarvingInfo.PathList.Count > 0;

            if (isContainSamePointPath)
            {
                UsbDevice.Write(GetMarksCenterXCmd(printItem), 10000);
            }

            if (printItem.Image != null)
            {
                if (printItem.ColorInfos != null && printItem.ColorInfos.Count > 0)
                {
                    // When carving follows, auto-cut is not passed to the colour passes, so the
                    // cut flag reaches the device only through the mode command sent above.
                    bool isAutoCut = !isContainSamePointPath && printItem.IsAutoCut;
                    var err = MutilColorPrint(printItem, isAutoCut);
                    if (err != PrinterError.NoError) return err;
                }
                else
                {
                    // The finish command goes last in one WriteAndRead, as in MutilColorPrint (a
                    // separate Read dropped a reply that a read left running had taken).
                    List<byte[]> cmds = GetPrintCmdBytes(printItem);
                    var err = Send(cmds.GetRange(0, cmds.Count - 1));
                    if (err != PrinterError.NoError) return err;
                    // Waits up to 20 s for the reply to the finish command; the reply bytes are
                    // not checked.
                    byte[] rcmd = UsbDevice.WriteAndRead(cmds[cmds.Count - 1], 20000);
                }
            }
            else
            {//自动升降纸空打
                // The blank block is sized from the item. Width is pixels divided by 8 and rounded
                // up; height is in pixels; each is sent low byte then high byte. For example, if
                // PixelCountPerMM were 8, a 50 × 75 mm item gives width 50, sent as 50, 0, and
                // height 600, sent as 88, 2 (600 / 256 = 2.34, truncated by the cast).
                List<byte> cmds = new List<byte> { 0x1A, 0x22 };
                int width = (int)Math.Ceiling(printItem.Width * PixelCountPerMM / 8);
                int wBLen = width % 256;
                int wHLen = width / 256;
                double height = printItem.Height * PixelCountPerMM;
                double hBLen = height % 256;
                double hHLen = height / 256;

                cmds.Add((byte)wBLen);
                cmds.Add((byte)wHLen);
                cmds.Add((byte)hBLen);
                cmds.Add((byte)hHLen);
                cmds.AddRange(new byte[] { 0x1B, 0x5B, 0x6C, 0x86 });
                UsbDevice.Write(cmds.ToArray(), 10000);

            }
            // Carving runs after printing on the same open device, using DefaultCarvingSpeed.
            if (isContainSamePointPath)
            {
                this.Carve(printItem.CarvingInfo, printItem);
            }

            UsbDevice.Close();
            return PrinterError.NoError;


        }
        /// <summary>
        /// Converts the item with GetActualPrintItem and builds the same command list as a colour
        /// pass, but with no target colour.
        /// </summary>
        public virtual List<byte[]> GetPrintCmdBytes(PrintItem printItem)
        {
            printItem = GetActualPrintItem(printItem);
            return GetPrintCmdBytes(printItem.Image, printItem.Density, printItem.Speed, printItem.PagerGapType);
        }
       
        /// <summary>
        /// Returns a new CarvingInfo whose points are clamped: X into 0..MaxPrintWidth and Y to at
        /// least 0, with no upper bound on Y. With MaxPrintWidth 100, (-3, 12) becomes (0, 12) and
        /// (120, -1) becomes (100, 0). Clamped values are written into cp.Copy(), not into the
        /// caller's points. PathList must not be null.
        /// </summary>
        protected virtual CarvingInfo GetActualCarvingInfo(CarvingInfo carvingInfo)
        {
            CarvingInfo reInfo = new CarvingInfo
            {
                Width = carvingInfo.Width,
                Height = carvingInfo.Height,
                RotateAngle = carvingInfo.RotateAngle,
                OffsetX = carvingInfo.OffsetX,
                OffsetY = carvingInfo.OffsetY,
                PathList = carvingInfo.PathList
            };
            // Replaces the list set in the initializer, so the caller's PathList object is not
            // added to.
            reInfo.PathList = new List<List<CarvingPoint>>();
            foreach (var path in carvingInfo.PathList)
            {
                List<CarvingPoint> cps = new List<CarvingPoint>();
                foreach (var cp in path)
                {
                    CarvingPoint tmpCp = cp.Copy();
                    double x = cp.X;
                    double y = cp.Y;
                    if (x < 0) x = 0;
                    if (x > MaxPrintWidth) x = MaxPrintWidth;
                    if (y < 0) y = 0;
                    tmpCp.X = x;
                    tmpCp.Y = y;
                    cps.Add(tmpCp);
                }
                reInfo.PathList.Add(cps);
            }
            return reInfo;
        }

        /// <summary>
        /// The first array holds nine 0x1A settings commands, carrying speed, density and
        /// GetDefaultOffset. Next comes the image data from GetImageData, and the last array is
        /// FinishCmd, which callers split off to read its reply. density and speed are cast to
        /// byte, so values over 255 wrap around. targetColor selects the colour for a multi-colour
        /// pass.
        /// </summary>
        protected List<byte[]> GetPrintCmdBytes(IImage bmp, int density, int speed, PaperGapType paperGapType, Color? targetColor = null)          
        {                   
            List<byte[]> datas = new List<byte[]>();          
            List<byte> datas2 = new List<byte>();
            byte paperHeadType = (byte)density;
            byte printSpeed = (byte)speed;
            byte autoCut = 1; //是否自动切纸     
            datas2.AddRange(new byte[] { 0x1A, 0x33, printSpeed });
            datas2.AddRange(new byte[] { 0x1A, 0x34, 0x0A });
            datas2.AddRange(new byte[] { 0x1A, 0x35, paperHeadType });
            datas2.AddRange(new byte[] { 0x1A, 0x36, 0x00 });
            datas2.AddRange(new byte[] { 0x1A, 0x37, GetDefaultOffset() });
            datas2.AddRange(new byte[] { 0x1A, 0x38, autoCut });
            datas2.AddRange(new byte[] { 0x1A, 0x39, 0x00 });
            datas2.AddRange(new byte[] { 0x1A, 0x3A, 0x01 });
            datas2.AddRange(new byte[] { 0x1A, 0x3B, 0x00 });
            datas.Add(datas2.ToArray());

            var cmds = GetImageData(bmp, targetColor);

            datas.AddRange(cmds);
            datas.Add(GarviMexPrinter.FinishCmd);
            return datas;
        }

        /// <summary>
        /// BitArray.CopyTo fills the third byte with the flags, bit 0 lowest: bit 0 is always set,
        /// bit 2 is carve, bit 3 is print and bit 4 is cut. Print and cut without carving gives 1 +
        /// 8 + 16 = 25 (0x19).
        /// </summary>
        public byte[] GetPrintTypeCmd(bool isPrint, bool isCarve, bool isCut)
        {
            BitArray bitArray = new BitArray(new bool[]
                {
                    true,
                    false,
                    isCarve,
                    isPrint,
                    isCut,
                    false,
                    false,
                    false
            });

            var c = new byte[] { 0x1A, 0x23, 0x00 };
            bitArray.CopyTo(c, 2);
            return c;
        }

        public byte[] GetPrintTypeCmd(PrintItem printItem)
        {
            bool isPrint = printItem.Image != null;
            bool isCarve = (printItem.CarvingInfo != null
                               && printItem.CarvingInfo.PathList != null && printItem.CarvingInfo.PathList.Count > 0);
            bool isCut = printItem.IsAutoCut;
            // With more than one colour and no carving, cut is cleared here; MutilColorPrint then
            // sends the cut flag itself before the last pass.
            if ((printItem.ColorInfos != null && printItem.ColorInfos.Count > 1) && isCut)
            {
                if (!isCarve) isCut = false;
            }
            BitArray bitArray = new BitArray(new bool[] { true, false, isCarve, isPrint, isCut, false, false, false });

            var c = new byte[] { 0x1A, 0x23, 0x00 };
            bitArray.CopyTo(c, 2);
            return c;
        }
        protected override byte GetDefaultOffset()
        {
            return 0x00;
        }


        #region ICarvingDevice

        /// <summary>
        /// Used when Carve is called without a speed; the constructor sets it to 7000.
        /// </summary>
        public int DefaultCarvingSpeed { get; protected set; }

        public void Carve(CarvingInfo carvingInfo, PrintItem printItem = null)
        {
            Carve(carvingInfo, DefaultCarvingSpeed, printItem);
        }      
        /// <summary>
        /// 获取刻线矩形测试线粗细
        /// </summary>
        /// <returns></returns>
        public double GetMarkThickness()
        {
            // Together with the margin of 5, this value shifts every carving coordinate by margin
            // plus half thickness, 5.25, before it is scaled by 40.
            return 0.5;
        }

        /// <summary>
        /// 获取刻线矩形测试线边距
        /// </summary>
        /// <returns></returns>
        public double GetMarkMargin()
        {
            return 5;
        }
        /// <summary>
        /// 获取刻线矩形测试线宽(mm)
        /// </summary>
        /// <param name="printItem"></param>
        /// <returns></returns>
        public double GetMarksWidth(PrintItem printItem)
        {
            // For 90 or 270 rotation the width comes from Height. An 80 × 50 item rotated 90 gives
            // 50 - 2 * 5 = 40.
            double val = 0;
            if (printItem.Direction == PrintDirection.Rotate90 ||
                printItem.Direction == PrintDirection.Rotate270)
                val = (printItem.Height - GetMarkMargin() * 2);
            else
                val = (printItem.Width - GetMarkMargin() * 2);
            return val;
        }
        /// <summary>
        /// 获取刻线矩形测试线高(mm)
        /// </summary>
        /// <param name="printItem"></param>
        /// <returns></returns>
        public double GetMarksHeight(PrintItem printItem)
        {
            // Mirrors GetMarksWidth: for 90 or 270 rotation the height comes from Width.
            double val = 0;
            if (printItem.Direction == PrintDirection.Rotate90 ||
                printItem.Direction == PrintDirection.Rotate270)
                val = (printItem.Width - GetMarkMargin() * 2);
            else
                val = (printItem.Height - GetMarkMargin() * 2);
            return val;
        }

        public byte[] GetMarksCenterXCmd(PrintItem printItem)
        {
            // Half of the marks width less the thickness, times 40, rounded half away from zero,
            // and sent low byte first. A 100 mm wide unrotated item gives (90 - 0.5) / 2 * 40 =
            // 1790 = 0x06FE, sent as bytes 0xFE, 0x06. Values above 65535 lose their high bits.
            int pos = (int)Math.Round((GetMarksWidth(printItem) - GetMarkThickness()) / 2 * 40, 0, MidpointRounding.AwayFromZero);
            int b1 = pos & 0xff;
            int b2 = (pos >> 8) & 0xff;
            return new byte[] { 0x1A, 0x27, (byte)b1, (byte)b2 };
        }

        /// <summary>
        /// Builds ASCII text: a header with the marks height and width times 40, then, for each
        /// path with at least two points, a U command for its first point and a D command for each
        /// later plain point. The text ends with U0,0 and two "@;" terminators. The points are
        /// clamped by GetActualCarvingInfo first, and CarvingPathOptimizer reorders them from start
        /// point (0,0).
        /// </summary>
        public string GetCarvingCmd(CarvingInfo carvingInfo, int speed, PrintItem printItem)
        {
            carvingInfo = GetActualCarvingInfo(carvingInfo);
            CarvingPathOptimizer opter = new CarvingPathOptimizer();
            var newPathList = opter.Optimize(carvingInfo.PathList, new Avalonia.Point(0, 0));
            StringBuilder carvingCmdStr = new StringBuilder();
            // The header puts height before width, which matches the swapped axes in the point
            // commands below.
            carvingCmdStr.Append(string.Format("IN;TB26,{0},{1};CT1;", ((GetMarksHeight(printItem) - this.GetMarkThickness()) * 40).ToString("0"), ((GetMarksWidth(printItem) - this.GetMarkThickness()) * 40).ToString("0")));

            foreach (var carvingList in newPathList)
            {
                if (carvingList.Count < 2)
                {
                    continue; //一个点构不成线段
                }
                //xy转换:使用x正坐标轴推到y正坐标轴的变换矩阵
                var startP = carvingList.First();
                // Each pair is written Y first, then X, shifted by margin plus half thickness,
                // scaled by 40 and formatted with no decimals. A point at X 15, Y 25 gives (25 -
                // 5.25) * 40 = 790 and (15 - 5.25) * 40 = 390, written as "U790,390;". Points
                // inside the margin give negative values.
                carvingCmdStr.Append(string.Format("U{0},{1};", ((startP.Y - this.GetMarkMargin() - GetMarkThickness() / 2) * 40).ToString("0"), ((startP.X - this.GetMarkMargin() - GetMarkThickness() / 2) * 40).ToString("0")));
                for (int i = 1; i < carvingList.Count; ++i)
                {
                    var c = carvingList[i];
                    // No command is written for circle or arc points, so only plain points produce
                    // D commands.
                    if (c is CircleCarvingPoint) //圆圈
                    {
                        continue; //暂时不支持圆
                    }
                    if (c is ArcCarvingPoint) //圆弧
                    {
                        continue;
                    }
                    var x1 = c.X;
                    var y1 = c.Y;
                    carvingCmdStr.Append(string.Format("D{0},{1};", ((y1 - this.GetMarkMargin() - GetMarkThickness() / 2) * 40).ToString("0"), ((x1 - this.GetMarkMargin() - GetMarkThickness() / 2) * 40).ToString("0")));
                }
            }
            carvingCmdStr.Append(string.Format("U{0},{1};", ((0).ToString("0")), ((0).ToString("0")))); //工作区右下角
            carvingCmdStr.Append("@;@;");
            var cmd = carvingCmdStr.ToString();
            LogUtil.Debug("雕刻指令:" + cmd);
            return cmd;
        }
        public void Carve(CarvingInfo carvingInfo, int speed, PrintItem printItem)
        {
            // Returns without touching the device when there are no paths, or when printItem is
            // null, since the marks size comes from it.
            if (carvingInfo.PathList == null || carvingInfo.PathList.Count == 0) return;
            if (printItem == null) return;

            #region "发送雕刻指令"

            string cmd = GetCarvingCmd(carvingInfo, speed, printItem);
            // The two NUL characters are part of the encoded data, so the length sent in the
            // switch command counts them.
            cmd += "\0\0";
            var carvingCmdData = Encoding.ASCII.GetBytes(cmd);

            // The switch command carries the data length; the data follows after a 500 ms pause.
            var switchCmd = GetSwitchToCarvingModeCmd(carvingCmdData.Length).ToArray();
            UsbDevice.Write(switchCmd, 10000);
            Thread.Sleep(500);
            // The path data and the first read of the finish reply go in one WriteAndRead, so a
            // read left running cannot take the reply before it is read.
            byte[] finishCmd = UsbDevice.WriteAndRead(carvingCmdData, 60000);

            #endregion

            #region "读取雕刻完成指令"

            int readCount = 5;
            int i = 0;
            // If the first reply is not CarveFinishedCmd, up to five more reads of 60 s each
            // follow. The method returns afterwards whether or not the reply came.
            while (i < readCount && (finishCmd == null || !IsEquals(finishCmd, CarveFinishedCmd)))
            {
                finishCmd = UsbDevice.Read(60000);
                i++;
            }
            #endregion

        }
        /// <summary>
        /// Appends the length as four bytes, low byte first, computed by division and then checked
        /// by reassembling. For 300: b4 0, b3 0, b2 1 (300 / 256 = 1.17, truncated), b1 44; 44 +
        /// 256 = 300 passes the check. A mismatch is logged and throws.
        /// </summary>
        protected List<byte> GetSwitchToCarvingModeCmd(int carvingDataLength)
        {
            List<byte> switchCmd = new List<byte>();
            switchCmd.AddRange(GarviMexCarvingPrinter.SwitchToCarvingModeCmd);
            byte b4 = (byte)(carvingDataLength / 256.0 / 256.0 / 256.0);
            byte b3 = (byte)((carvingDataLength - b4 * 256 * 256 * 256) / 256.0 / 256.0);
            byte b2 = (byte)((carvingDataLength - b4 * 256 * 256 * 256 - b3 * 256 * 256) / 256.0);
            byte b1 = (byte)(carvingDataLength % 256);

            var dataLen = b1 + b2 * 256 + b3 * 256 * 256 + b4 * 256 * 256 * 256;
            if (dataLen != carvingDataLength)
            {
                LogUtil.Debug("长度计算错误");
                throw new Exception("长度计算错误");
            }
            switchCmd.Add(b1);
            switchCmd.Add(b2);
            switchCmd.Add(b3);
            switchCmd.Add(b4);
            return switchCmd;
        }

        /// <summary>
        /// True only when both arrays are non-null with equal length and equal bytes; two nulls
        /// give false.
        /// </summary>
        static bool IsEquals(byte[] array1, byte[] array2)
        {
            if (array1 != null && array2 != null)
            {
                if (array1.Length == array2.Length)
                {
                    for (int i = 0; i < array1.Length; i++)
                    {
                        if (array1[i] != array2[i]) return false;
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
