/*
 * Drives the PT-3100P over USB with PT3100DataPackage frames. A print job clears the printer
 * buffer and sends a settings packet. It then turns the image into 8-row bands, with one
 * WriteBuffer packet per run of ink, and appends a StartPrint packet; all of these go out in one
 * write, and the single reply decides success. Paper size, state, model and version queries each
 * send one packet and decode one reply through SendCommand, giving null or false when the reply is
 * missing or of another kind. Every call shares UsbDevice, and most clear its read channel before
 * sending.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using System.Linq;
using System.Text;
using norlenex.USB;
using norlenex.Util;
using Utils;
using norlenex.Print.Printers.Categorys;
using norlenex.Print.Series;

namespace norlenex.Print.Printers
{
    public class PT3100P : USBPrinter, IGetPaperSizeEnabledPrinter
    {
        /// <summary>
        /// Channel threshold for IsBlack: a pixel counts as ink when any alpha-corrected channel is
        /// below this value, so raising it turns more light grey into ink.
        /// </summary>
        public int PrintColorFlag = 150;

        public PT3100P(string vid, string pid) : base(vid, pid)
        {
        }
        protected override IUsbDevice CreateUsbDevice()
        {
            // The device the other printers use (USBManager gives no VPath on Linux).
            return GetUsbDevice(VId, PId);
        }
        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            DefaultName = "PT-3100P";
            PrintPosition = PrintPosition.Center;
            SeriesType = PrinterSeriesType.PT3100Series;
            IconPath = "pack://application:,,,/Print;component/Images/PT3100P.png";
            // Millimetre offsets are multiplied by this to get pixels; 0.5 mm gives (int)3.54 = 3
            // pixels.
            PixelCountPerMM = 7.086614173228347;
            DefaultDensity = 0;
            DefaultSpeed = 0;
        }

        /// <summary>
        /// Maps the first reply parameter 0–5 to 6, 9, 12, 18, 24 or -1; any other value, a missing
        /// reply or a reply of another command type gives null.
        /// </summary>
        public double? GetPaperSize()
        {
            UsbDevice.ClearReadChannel();
            PT3100DataPackage package = new PT3100DataPackage(PT3100PCommandType.GetPaperSize);

            var response = SendCommand(package);
            if (response != null && response.CommandType == PT3100PCommandType.GetPaperSize && response.Parameters != null && response.Parameters.Count >= 1)
            {
                byte paperSizeValue = response.Parameters[0];
                switch (paperSizeValue)
                {
                    case 0: return 6;
                    case 1: return 9;
                    case 2: return 12;
                    case 3: return 18;
                    case 4: return 24;
                    case 5: return -1;
                }
            }

            return null;
        }

        protected override PrinterError Print(PrintItem printItem)
        {
            // The buffer is cleared before anything else; if that fails, the job stops as offline
            // before any settings or image data are sent.
            if (!ClearPrinterBuffer())
            {
                LogUtil.Error("清空打印机缓存失败");
                return PrinterError.Offlined;
            }

            int density = printItem.Density;
            PT3100PDensity pT3100PDensity = printItem.PT3100PDensity;

            // Settings go out in their own exchange before the image, with the margin cast to int.
            UpdatePrinterSetting((int)printItem.Margin, density, printItem.IsAutoCut, printItem.IsMirrorPrint, pT3100PDensity);
            var image = GetActualPrintBitmap(printItem);
            var list = GetImageData(image);
            PT3100DataPackage package = new PT3100DataPackage(PT3100PCommandType.StartPrint);
            // StartPrint carries 0, 1 and the image width in pixels, low byte first: a 340-pixel
            // image gives 84, 1.
            int widthValue = image.Width;
            int widthValueLow = widthValue % 0x100;
            int widthValueHigh = widthValue / 0x100;
            package.Parameters = new List<byte>() { 0, 1, (byte)widthValueLow, (byte)widthValueHigh };
            // Added last, so it follows every WriteBuffer packet in the combined write.
            list.Add(package);

            // Only the one reply to the whole batch is checked; a missing reply or any status
            // other than Normal is reported as Offlined.
            var response = SendCommands(list);
            if (response == null || response.Status != PT3100PCommandStatus.Normal)
                return PrinterError.Offlined;
            else return PrinterError.NoError;
        }

        protected override norlenex.Util.IImage GetActualPrintBitmap(PrintItem printItem)
        {
            norlenex.Util.IImage image = printItem.Image;
            // For items of height 6 the image is shifted down 0.5 mm, which is 3 pixels at 7.0866
            // pixels per mm, and grown by the same amount to keep its bottom rows.
            if (printItem.Height == 6) //6mm纸张偏0.5mm处理  
            {
                norlenex.Util.TransformImage transImage = new norlenex.Util.TransformImage(printItem.Image);
                transImage.OffsetY = (int)(0.5 * PixelCountPerMM);
                transImage.Height = printItem.Image.Height + transImage.OffsetY;
                image = transImage;
            }
            // Item offsets in mm are added on top of any such shift, each growing the canvas by
            // the shifted amount; e.g. OffsetX 2 adds (int)14.17 = 14 pixels on the left.
            if (printItem.OffsetY != 0 || printItem.OffsetX != 0)
            {
                norlenex.Util.TransformImage transImage = new norlenex.Util.TransformImage(image);
                transImage.OffsetY = (int)(printItem.OffsetY * PixelCountPerMM);
                transImage.Height = image.Height + transImage.OffsetY;
                transImage.OffsetX = (int)(printItem.OffsetX * PixelCountPerMM);
                transImage.Width = image.Width + transImage.OffsetX;
                image = transImage;
            }
            return image;
        }

        /// <summary>
        /// Each band of 8 rows becomes column bytes in which the top row is bit 0 and the bottom
        /// row bit 7; rows below the image leave their bits clear. E.g. ink only in rows 0 and 2 of
        /// a column gives 1 + 4 = 5.
        /// </summary>
        private List<PT3100DataPackage> GetImageData(norlenex.Util.IImage image)
        {
            List<PT3100DataPackage> packages = new List<PT3100DataPackage>();
            int[] weights = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };

            // Limit on the bytes collected for one packet; when it is reached the run is flushed,
            // and a new run starts at the next inked column.
            int rowDataMaxCount = 506;
            for (int imageY = 0; imageY < image.Height; imageY += 8)
            {

                List<byte> datas = new List<byte>();
                int rowDataBeginIndex = 0;
                int rowDataEndIndex = 0;
                bool needPrint = false;
                int dataCount = 0;
                for (int imageX = 0; imageX < image.Width; imageX++)
                {
                    int v = 0;
                    for (int r = 0; r < 8; r++)
                    {
                        if (imageY + r >= image.Height)
                            break;
                        var color = image.GetColor(imageX, imageY + r);
                        if (IsBlack(color))
                        {
                            int w = weights[7 - r];
                            v += w;
                        }
                    }

                    // A run starts at the first non-zero column; blank columns inside a run are
                    // kept, and rowDataEndIndex tracks the last inked one.
                    if (!needPrint && v != 0)
                    {
                        needPrint = true;
                        dataCount = 0;
                        rowDataBeginIndex = imageX;
                        rowDataEndIndex = imageX;
                    }
                    if (needPrint)
                    {
                        datas.Add((byte)v);
                        dataCount++;
                        if (v != 0)
                            rowDataEndIndex = imageX;
                    }
                    // A run is flushed at the byte limit or at the last column, and only columns
                    // up to the last inked one are sent, so trailing blanks are trimmed. E.g. ink
                    // in columns 10–12 of a 100-wide band collects 90 bytes but sends 3.
                    if (dataCount >= rowDataMaxCount || imageX >= image.Width - 1)
                    {
                        if (dataCount != 0)
                        {
                            int valueBeginX = rowDataBeginIndex % 256;
                            int valueBeginXH = rowDataBeginIndex / 256;
                            int valueBeginY = imageY % 256;
                            int valueBeginYH = imageY / 256;

                            int valueXTimes = rowDataEndIndex - rowDataBeginIndex + 1;
                            int valueX = valueXTimes % 256;
                            int valueXH = valueXTimes / 256;

                            // The parameters are start X, band Y and column count, each as low
                            // byte then high byte, followed by the column bytes.
                            PT3100DataPackage package = new PT3100DataPackage(PT3100PCommandType.WriteBuffer, new List<byte>() { (byte)valueBeginX, (byte)valueBeginXH, (byte)valueBeginY, (byte)valueBeginYH, (byte)valueX, (byte)valueXH });
                            byte[] dataArray = new byte[valueXTimes];
                            datas.CopyTo(0, dataArray, 0, valueXTimes);
                            package.Parameters.AddRange(dataArray);
                            packages.Add(package);
                            needPrint = false;
                            dataCount = 0;
                            datas = new List<byte>();
                        }
                    }
                }
            }

            return packages;
        }

        /// <summary>
        /// Divides each channel by alpha before comparing it to PrintColorFlag; fully transparent
        /// pixels are never ink. E.g. with A = 128, a red of 70 scales to about 139, below 150, so
        /// it prints.
        /// </summary>
        private bool IsBlack(Color color)
        {
            if (color.A > 0)
            {
                double alphaDouble = 255.0 / color.A;
                return color.R * alphaDouble < PrintColorFlag || color.G * alphaDouble < PrintColorFlag || color.B * alphaDouble < PrintColorFlag;
            }
            return false;
        }

        /// <summary>
        /// Polls the printer state until a ready, error or out-of-paper answer arrives, or until
        /// timeOut milliseconds have passed since the first poll. Busy states sleep 0.5 or 1 s
        /// between polls; a missing, non-Normal or too-short reply is retried at once.
        /// </summary>
        public override bool WaitForPrinterReady(int timeOut = 60000)
        {
            UsbDevice.ClearReadChannel();

            DateTime times = DateTime.Now;
            double milSecond = 0;
            while (milSecond < timeOut)
            {
                var response = SendCommand(new PT3100DataPackage(PT3100PCommandType.GetPrinterState));
                if (response != null && response.Status == PT3100PCommandStatus.Normal && response.Parameters != null && response.Parameters.Count >= 2)
                {
                    byte value1 = response.Parameters[0];
                    switch (value1)
                    {
                        case 0: return true;
                        case 1: System.Threading.Thread.Sleep(1000); break; //超量打印繁忙
                        case 2: System.Threading.Thread.Sleep(500); break;//第一阶段进纸中
                        case 3: System.Threading.Thread.Sleep(500); break;//打印中
                        case 4: System.Threading.Thread.Sleep(500); break;//打印结束后出纸
                        case 5: LastError = PrinterError.CutFailed; return false;//切纸失败
                        case 6: LastError = PrinterError.LockedRotor; return false;//堵转
                        // For any other state the second parameter decides: 5 sets OutOfPaper and
                        // returns false, and every other value counts as ready.
                        default:
                            byte value2 = response.Parameters[1];
                            if (value2 == 5)
                            {
                                LastError = PrinterError.OutOfPaper;
                                return false;//缺纸
                            }
                            return true;
                    }
                }
                // Elapsed time is checked only after each poll, so one exchange can run past
                // timeOut.
                milSecond = (DateTime.Now - times).TotalMilliseconds;
            }
            return false;
        }

        private bool ClearPrinterBuffer()
        {
            UsbDevice.ClearReadChannel();
            var package = new PT3100DataPackage(PT3100PCommandType.ClearBuffer);
            var response = SendCommand(package);
            return response != null && response.Status == PT3100PCommandStatus.Normal;
        }

        /// <summary>
        /// Sends margin, density, cut and mirror as one byte each; Strong density becomes 1, Light
        /// becomes 255 and any other value 0. The margin is cast to byte, so only its low 8 bits go
        /// out, e.g. 300 becomes 44.
        /// </summary>
        private bool UpdatePrinterSetting(int margin, int density, bool isCut, bool isMirrorPrint, PT3100PDensity pt3100PDensity)
        {
            var package = new PT3100DataPackage(PT3100PCommandType.UpdateSetting);
            byte densityValue = 0;
            if (PT3100PDensity.Strong == pt3100PDensity)
                densityValue = 1;
            else if (PT3100PDensity.Light == pt3100PDensity)
                densityValue = 255;

            byte cutFlag = 1;
            if (!isCut)
                cutFlag = 0;
            byte mirrorPrint = 0;
            if (isMirrorPrint)
                mirrorPrint = 1;
            package.Parameters = new List<byte>() { (byte)margin, densityValue, cutFlag, mirrorPrint };
            var response = SendCommand(package);
            return response != null && response.Status == PT3100PCommandStatus.Normal;
        }

        public override List<int> GetSelectableDensitys()
        {
            return new List<int>() { 0, 1, -1 };
        }

        public override List<int> GetSelectableSpeeds()
        {
            return new List<int>() { 0 };
        }

        /// <summary>
        /// Decodes every reply parameter as ASCII text; null when no GetPrinterModel reply arrives.
        /// </summary>
        public string GetPrinterModel()
        {
            UsbDevice.ClearReadChannel();
            PT3100DataPackage package = new PT3100DataPackage(PT3100PCommandType.GetPrinterModel);

            var response = SendCommand(package);
            if (response != null && response.CommandType == PT3100PCommandType.GetPrinterModel && response.Parameters != null)
            {
                return Encoding.ASCII.GetString(response.Parameters.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Returns the reply parameters as raw bytes with no interpretation; null when no
        /// GetPrinterVersion reply arrives.
        /// </summary>
        public byte[] GetPrinterVersion()
        {
            UsbDevice.ClearReadChannel();
            PT3100DataPackage package = new PT3100DataPackage(PT3100PCommandType.GetPrinterVersion);

            var response = SendCommand(package);
            if (response != null && response.CommandType == PT3100PCommandType.GetPrinterVersion && response.Parameters != null)
            {
                return response.Parameters.ToArray();
            }
            return null;
        }

        protected PT3100DataPackage SendCommand(PT3100DataPackage command)
        {
            // Commands built in this class leave SequenceNo at its default of 0.
            var data = command.GetCommandData();
            // Written and read in one WriteAndRead (the write waits up to 10 s, the reply up to
            // 2 s): a separate Read drops a reply that the read ClearReadChannel leaves running
            // has taken. Null when no reply decodes.
            return PT3100DataPackage.GetResponse(UsbDevice.WriteAndRead(data, 2000));
        }

        /// <summary>
        /// All packets are joined into one buffer and written as one command (up to 10 s); the
        /// single reply read gets the full timeout.
        /// </summary>
        protected PT3100DataPackage SendCommands(List<PT3100DataPackage> commands, int timeOut = 60000)
        {
            // Frames are joined in list order, each already escaped and delimited, so the printer
            // receives them as separate packets in the order Print built them.
            List<byte> totalData = new List<byte>();
            foreach (var command in commands)
            {
                totalData.AddRange(command.GetCommandData());
            }
            return PT3100DataPackage.GetResponse(UsbDevice.WriteAndRead(totalData.ToArray(), timeOut));
        }
    }
}
