/*
 * Provides the USB transport for printers and a driver for a wide, ampersand-command printer.
 * USBPrinter gets its IUsbDevice lazily from a process-wide dictionary guarded by a static lock.
 * Static helpers add, evict and close entries in that shared cache, so printer objects with the
 * same key share one device. Send writes a whole buffer and turns a failed write into Offlined.
 * WidePrinter rotates and offsets the image, packs each row into bits, and shrinks rows with
 * repeat counts and run-length encoding. It then wraps the rows in a header that carries copies,
 * size, gap type, density and speed. The empty virtual On... methods are hooks for subclasses.
 */
using Norlenex.WebApi.Model;
using norlenex.Information;
using norlenex.Util;
using norlenex.USB;
using Norlenex.SocketCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Print
{
    public abstract class USBPrinter : Printer
    {
        public delegate void OnPrintStatusChangedEventHandler(PrinterError? newPrinterError);

        public event OnPrintStatusChangedEventHandler OnPrintStatusChangedEvent;
        /// <summary>
        /// Single lock shared by every static cache helper, so lookups, inserts and removals never
        /// interleave across threads.
        /// </summary>
        private static object _objectForLock = new object();

        /// <summary>
        /// GetUsbDevice and AddCache(vid, pid) key entries by PID alone, and the path-based
        /// overloads use the same dictionary. Two printers with equal PIDs but different VIDs
        /// therefore get the same device.
        /// </summary>
        static Dictionary<string, IUsbDevice> _devicesCache = new Dictionary<string, IUsbDevice>();

        private IUsbDevice _usbDevice;

        public USBPrinter(string vid, string pid) : base(vid, pid)
        {
            // The printer is marked online at construction, before any device is opened or
            // queried.
            IsOnline = true;
        }

        protected virtual void OnPrintStatusChanged(PrinterError? printerError)
        {
            OnPrintStatusChangedEvent?.Invoke(printerError);
        }

        public IUsbDevice UsbDevice
        {
            get
            {
                // The device is created on first access only. A device assigned through the setter
                // is kept until it is set back to null.
                if (_usbDevice == null)
                {
                    _usbDevice = CreateUsbDevice();
                }
                return _usbDevice;
            }
            set
            {
                _usbDevice = value;
            }
        }

        /// <summary>
        /// A printer connected by address (PrinterManager.ConnectNetPrinter: its device a network
        /// client) prints over the network.
        /// </summary>
        public override PrintMode PrintMode => _usbDevice is INetworkPrintDevice ? PrintMode.NetWork : base.PrintMode;

        protected virtual void OnDataReceive(byte[] data)
        {

        }

        public object DataContext { get; set; }
        public string RFIDNum { get; protected set; }

        protected virtual IUsbDevice CreateUsbDevice()
        {
            // By default the device comes from the shared cache, so it is shared rather than owned
            // by this printer.
            return GetUsbDevice(VId, PId);
        }

        public virtual void OnPrinterDeviceListenStart()
        {

        }

        public virtual void OnPrinterDeviceListenStop(bool isAppExit = false)
        {

        }

        public virtual void OnDeviceRemoved(string deviceID)
        {

        }

        public virtual void OnDeviceInserted(string deviceID)
        {

        }

        public virtual void OnPrintInit()
        {

        }

        public virtual void OnPrintTaskStateChanged(PrintTask printTask)
        {

        }

        public static IUsbDevice GetUsbDevice(string Vid, string Pid)
        {
            lock (_objectForLock)
            {
                // Once a PID is cached, later calls return that device and the Vid argument has no
                // effect.
                if (_devicesCache.ContainsKey(Pid) == false)
                {
                    _devicesCache[Pid] = new SyncUsbDevice(Vid, Pid);
                }
                return _devicesCache[Pid];
            }
        }

        public static void RemoveCache(string path)
        {
            lock (_objectForLock)
            {
                // Only drops the entry; the device itself is not closed here.
                _devicesCache.Remove(path);
            }
        }

        /// <summary>
        /// 打印失败等情况时：按 PID 及设备实例移除缓存，避免后续仍用半失败状态的设备。
        /// </summary>
        public static void EvictCachedDevice(string pid, IUsbDevice device = null)
        {
            // Removes the entry under the PID, then every other key that maps to the same device
            // instance, since AddCache(path, device) can store one device under several keys. Keys
            // are collected first because removing entries while enumerating the dictionary throws
            // an InvalidOperationException. Evicted devices are not closed.
            lock (_objectForLock)
            {
                if (!string.IsNullOrEmpty(pid))
                {
                    _devicesCache.Remove(pid);
                }
                if (device == null)
                {
                    return;
                }
                var keysToRemove = new List<string>();
                foreach (var kv in _devicesCache)
                {
                    if (ReferenceEquals(kv.Value, device))
                    {
                        keysToRemove.Add(kv.Key);
                    }
                }

                foreach (var k in keysToRemove)
                {
                    _devicesCache.Remove(k);
                }
            }
        }

        public static void AddCache(string vid, string pid)
        {
            lock (_objectForLock)
            {
                // Always replaces any existing entry with a new SyncUsbDevice; the old one is not
                // closed.
                _devicesCache[pid] = new SyncUsbDevice(vid, pid);
            }
        }

        public static void AddCache(string path, IUsbDevice usbDevice)
        {
            lock (_objectForLock)
            {
                // Stores the given instance as-is, replacing any entry already under that key.
                _devicesCache[path] = usbDevice;
            }
        }

        public static void RemoveAllDeviceCache()
        {
            lock (_objectForLock)
            {
                // Each cached device is closed before the dictionary is cleared. The null checks
                // allow null entries stored through AddCache(path, device).
                foreach (var item in _devicesCache.Keys)
                {
                    var device = _devicesCache[item];
                    device?.Close(true, true);
                    device?.CloseSomething();
                }

                _devicesCache.Clear();
            }
        }

        protected override void OnPrintTaskBegin(PrintTask printTask)
        {
            base.OnPrintTaskBegin(printTask);
        }

        protected override PrinterError Send(byte[] data)
        {
            // A write must finish within 20000 ms. On failure, the log records the data length,
            // which is 0 for a null buffer.
            if (UsbDevice.Write(data, 20000))
            {
                return PrinterError.NoError;
            }
            else
            {
                Log.Error($"{PrintUsbLog.Send} USBPrinter.Send 返回离线（原因见上方 [PrinterUsb] 分类日志） Name={Name} VID={VId} PID={PId} dataLen={(data != null ? data.Length : 0)}");
                return PrinterError.Offlined;
            }
        }
    }

    /// <summary>
    /// 非连续纸打印机基类
    /// </summary>
    public class WidePrinter : USBPrinter
    {
        /// <summary>
        /// 0 selects the "&amp;YH{gap}&amp;" paper command in GetPrintCmd; any other value selects
        /// "&amp;WH{gap}&amp;".
        /// </summary>
        protected int LabelType = 1;
        /// <summary>
        /// 显示打印出线条与无线条
        /// </summary>
        public int[] valueArr = { 0x80, 0x40, 0x20, 0x10, 0x8, 0x4, 0x2, 0x1 };

        /// <summary>
        /// 小于此颜色值均认定为黑色，反之则认定为白色
        /// </summary>
        protected int PrintColorFlag = 150;

        public WidePrinter(string vid, string pid) : base(vid, pid)
        {
        }

        protected override void InitializeDefaultProperty()
        {
            base.InitializeDefaultProperty();
            // Replaces any paper list set by the base with exactly three choices: none, black mark
            // and hole.
            PaperTypes = new List<PaperGapType>();
            PaperTypes.Add(PaperGapType.None);
            PaperTypes.Add(PaperGapType.Black);
            PaperTypes.Add(PaperGapType.Hole);
        }

        public override PrintItem GetActualPrintItem(PrintItem printItem)
        {
            // Normal direction returns the base result unchanged. Any other direction wraps the
            // base image in a TransformImage rotated and sized to the result's Width and Height in
            // dots.
            var result = base.GetActualPrintItem(printItem);
            if (printItem.Direction == PrintDirection.Normal)
            {
                return result;
            }
            var _tBitmap = new TransformImage(result.Image);
            switch (printItem.Direction)
            {
                case PrintDirection.Rotate90:
                    _tBitmap.Direction = ImageDirection.Rotate90;
                    break;
                case PrintDirection.Rotate180:
                    _tBitmap.Direction = ImageDirection.Rotate180;
                    break;
                case PrintDirection.Rotate270:
                    _tBitmap.Direction = ImageDirection.Rotate270;
                    break;
            }

            var width = (int)Math.Ceiling(result.Width * PixelCountPerMM);
            var height = (int)Math.Ceiling(result.Height * PixelCountPerMM);
            _tBitmap.Width = width;
            _tBitmap.Height = height;
            result.Image = _tBitmap;
            return result;
        }

        protected override IImage GetActualPrintBitmap(PrintItem printItem)
        {
            // Applies the rotation first, then wraps the image again to add the offsets. The image
            // is grown by the offsets, so the blank margin becomes part of the raster: at 8 dots
            // per mm, 50 mm wide with a 2 mm X offset gives 16 + 400 = 416 dots.
            printItem = GetActualPrintItem(printItem);
            var _tBitmap = new TransformImage(printItem.Image);
            var width = (int)Math.Ceiling(printItem.Width * PixelCountPerMM);
            var height = (int)Math.Ceiling(printItem.Height * PixelCountPerMM);
            var xPix = (int)(printItem.OffsetX * PixelCountPerMM);
            // X is truncated to whole dots while Y is rounded up.
            var yPix = (int)Math.Ceiling(printItem.OffsetY * PixelCountPerMM);
            _tBitmap.OffsetX = xPix;
            _tBitmap.OffsetY = yPix;
            _tBitmap.Width = xPix + width;
            _tBitmap.Height = yPix + height;
            return _tBitmap;
        }

        protected override PrinterError Send(byte[] data)
        {
            // Same failure handling as the base, but with a 60000 ms write timeout.
            if (UsbDevice.Write(data, 60000))
            {
                return PrinterError.NoError;
            }
            else
            {
                Log.Error($"{PrintUsbLog.Send} WidePrinter.Send 返回离线（原因见上方 [PrinterUsb] 分类日志） Name={Name} VID={VId} PID={PId} dataLen={(data != null ? data.Length : 0)}");
                return PrinterError.Offlined;
            }
        }

        public override byte[] GetPrintData(PrintItem printItem)
        {
            var image = GetActualPrintBitmap(printItem);
            var imageData = GetImageData(image);

            var height = image.Height;
            var width = image.Width;
            // A single copy; GetPrintDataWithCopy is the same path with a caller-chosen copy
            // count.
            return GetPrintCmd(height, width, imageData, printItem.Density, printItem.Speed, 1, printItem.PagerGapType);
        }

        public override byte[] GetPrintDataWithCopy(PrintItem printItem, int copy)
        {
            var image = GetActualPrintBitmap(printItem);
            var imageData = GetImageData(image);

            var height = image.Height;
            var width = image.Width;
            return GetPrintCmd(height, width, imageData, printItem.Density, printItem.Speed, copy, printItem.PagerGapType);
        }

        protected byte[] GetPrintCmd(int height, int width, byte[] imageData, int density, int speed, int copy, PaperGapType paperType)
        {
            // For an int-based enum, GetHashCode yields its underlying value, so the gap type is
            // sent as its numeric code.
            int gapValue = paperType.GetHashCode();
            var data = new List<byte>(0);
            int h = height;
            int w = width;
            // The width is rounded down to a multiple of 8 (415 becomes 408), which matches the
            // floor(width / 8) bytes per row that GetImageData produces.
            int k = (int)(w - (w % 8.0));
            data.AddRange(GetAscIIBytesByString("&WK&"));
            // The copy count is clamped to 1..1015, so 0 sends 1 and 2000 sends 1015.
            data.AddRange(GetAscIIBytesByString($"&DY&{Math.Min(1015, Math.Max(1, copy))}"));
            data.AddRange(GetAscIIBytesByString($"&G{h}K{k}&"));
            data.AddRange(GetAscIIBytesByString(LabelType == 0 ? $"&YH{gapValue}&" : $"&WH{gapValue}&"));
            data.AddRange(GetAscIIBytesByString($"&H{density}&"));
            data.AddRange(GetAscIIBytesByString($"&S{speed}&"));
            data.AddRange(GetAscIIBytesByString("&YK&"));
            data.AddRange(GetAscIIBytesByString("&KW&0&"));
            data.AddRange(imageData);
            data.AddRange(GetAscIIBytesByString("&YJ&"));
            data.AddRange(GetAscIIBytesByString("&WJ&"));
            return data.ToArray();
        }

        protected byte[] GetAscIIBytesByString(string strContent)
        {
            // Every command built here is plain ASCII; any other character would be encoded as
            // '?'.
            return System.Text.Encoding.ASCII.GetBytes(strContent);
        }

        /// <summary>
        /// 获取图片数据
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        protected byte[] GetImageData(IImage bmp)
        {
            var data = new List<byte>();
            int width = bmp.Width;
            int height = bmp.Height;
            // Bytes per row; the last width % 8 columns are never read.
            int a = (int)Math.Floor(width / 8.0);

            int g = 400;
            //设定图片按每400的高度生成打印值
            int ForNum = (int)Math.Floor(height / (double)g);
            var lastF = height % g;
            ForNum++;

            byte[] previousData = new byte[a];
            byte[] currentData = new byte[a];
            //存储上一行是否重复的值
            uint repCount = 0;
            for (var d = 0; d < ForNum; d++)
            {
                int maxF = 0;
                if (ForNum - 1 == d)
                {
                    if (lastF <= 0)
                    {
                        break;
                    }
                    maxF = lastF;
                }
                else
                {
                    maxF = g;
                }
                for (var e = 0; e < maxF; e++)
                {
                    var h = d * g + e;
                    // Each row starts from a fresh zeroed buffer. previousData is a separate array
                    // that is only updated by copying.
                    currentData = new byte[a];
                    var j = 0;
                    for (int k = 0; k < a; k++)
                    {
                        var val = 0;
                        // j walks the pixel columns across the whole row while n picks the bit
                        // within the current byte.
                        for (var n = 0; n < 8 && j < width; j++, n++)
                        {
                            var color = bmp.GetColor(j, h);
                            if (IsBlack(color))
                            {
                                var value = valueArr[n];
                                val += value;
                            }
                        }
                        currentData[k] = (byte)val;
                    }

                    // A row equal to the last emitted row is only counted, except for the first
                    // and last rows of a chunk, which are always sent. Because every chunk's last
                    // row takes the else branch, a pending repeat count is always written before
                    // the method returns.
                    bool curExecute = currentData.SequenceEqual(previousData);
                    if (curExecute && e > 0 && e != maxF - 1)
                    {
                        repCount += 1;
                    }
                    else
                    {
                        if (repCount > 0)
                        {
                            // The pending repeat count is written before the next row, so the
                            // printer repeats the previous row that many times.
                            data.AddRange(GetAscIIBytesByString($"&KH&0&    {repCount}&"));
                            repCount = 0;
                        }

                        var rleData = ToRleRowDataArray(currentData);
                        // RLE is used only when it is strictly shorter; otherwise the raw bytes
                        // are sent. Either way, a "&HA&{length}&" header comes first.
                        if (rleData.Length >= currentData.Length)
                        {
                            data.AddRange(GetAscIIBytesByString($"&HA&{currentData.Length}&"));
                            data.AddRange(currentData);
                        }
                        else
                        {
                            data.AddRange(GetAscIIBytesByString($"&HA&{rleData.Length}&"));
                            data.AddRange(rleData);
                        }
                        currentData.CopyTo(previousData, 0);
                    }
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// @方法名:IsBlack
        /// @描述: 判断是否是插图上的黑
        /// @参数: color 待判断点的颜色
        /// @return: 是否插图上的黑点
        /// </summary>
        protected virtual bool IsBlack(Avalonia.Media.Color color)
        {
            bool flag = false;
            if (color.A > 0)
            {
                // Colours are scaled back to full opacity by 255 / A: with A = 128 and R = 70, 70
                // * 1.99 is about 139, which is below 150, so the pixel prints black. Fully
                // transparent pixels print white.
                double scale = 255.0 / color.A;
                flag = (color.R * scale) < PrintColorFlag || (color.G * scale) < PrintColorFlag || (color.B * scale) < PrintColorFlag;
            }
            return flag;
        }

        /// <summary>
        /// 使用rle编码原始8bit灰度航数据
        /// 返回rle编码后的字节数据
        /// </summary>
        /// <returns></returns>
        public static byte[] ToRleRowDataArray(byte[] srcData)
        {
            List<byte> rltBlocks = new List<byte>();
            uint sameCount = 1;//重复次数
            // srcData must not be empty, because its first byte is read before the loop.
            byte previosData = srcData[0];//前个字节
            for (int i = 1; i < srcData.Length; i++)
            {
                // Runs are capped at 63 so the count byte 192 + 63 stays within 255. Tracing
                // [0,0,0,5,200] gives [195,0,5,0xC1,200].
                if (previosData == srcData[i] && sameCount < 0x3f)
                {//叠加同样数据
                    sameCount++;
                }
                else
                { //取出之前数据进行保
                    if (sameCount == 1)//单个数据
                    {//小于192直接存储，否则存储两个字节
                        // A single byte above 192 gets a 0xC1 prefix (a run of one) so the decoder
                        // cannot read it as a count byte.
                        if (previosData > 192)
                        {
                            rltBlocks.Add(0xc1);
                        }
                    }
                    else
                    {
                        // A run of 3 becomes 195 followed by the repeated value.
                        byte tmp = (byte)(sameCount + 192); //编码重复字节
                        rltBlocks.Add(tmp);
                    }

                    rltBlocks.Add(previosData);

                    //记录当前数据,对比下个数据进行编码
                    previosData = srcData[i];
                    sameCount = 1;
                }
                //判断行尾: a run is added after the loop, a single last byte here
                if (i == srcData.Length - 1)
                {
                    // A final single byte is written here, because the loop ends before another
                    // byte could flush it.
                    if (sameCount == 1)//单个数据
                    {//小于192直接存储，否则存储两个字节
                        if (previosData > 192)
                        {
                            rltBlocks.Add(0xc1);
                        }
                        rltBlocks.Add(previosData);
                    }
                }
            }
            //行完成数据存储
            if (sameCount > 1)
            {
                // A run still open at the end of the row, for example [7,7,7], is flushed here as
                // 195, 7.
                byte tmp = (byte)(sameCount + 192); //编码重复字节
                rltBlocks.Add(tmp);
                rltBlocks.Add(previosData);
            }
            return rltBlocks.ToArray();
        }
    }
}
