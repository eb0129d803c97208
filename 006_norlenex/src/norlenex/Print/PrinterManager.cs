/*
 * Tracks USB printers as devices come and go. The constructor registers recognizers in priority
 * order, hands their combined PID-to-VID list to a USBManager and subscribes to its insert and
 * remove events. An insert tears down any printer already cached under that device name and then
 * recognizes the device on a background task, where the first recognizer that returns a printer
 * wins; that printer is cached by device name and PrinterInserted is raised. A removal cancels
 * pending name lookups, marks the printer offline, closes its device, drops it from the cache and
 * raises PrinterRemoved. The cache and the base class's series table are static, so all instances
 * share them.
 */
using norlenex.Print;
using norlenex.Print.MutilColorPrint;
using norlenex.Print.Printers;
using norlenex.Print.Recognizers;
using norlenex.Print.Series;
using norlenex.USB;
using norlenex.USB.Driver.Basic;
using norlenex.Util;
using System.Threading.Channels;
using RFID;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norlenex.SocketCommunication;
using Utils;

namespace norlenex.Print
{
    public class PrinterManager : PrinterManagerBase
    {
        private USBManager _usbPrinterManager;
        /// <summary>
        /// Order matters: Recognize and AddSupportedPrinter stop at the first recognizer that
        /// succeeds, and GetSurportedDevices keeps the first VID listed for a PID.
        /// </summary>
        List<IUsbPrinterRecognizer> _recognizers = new List<IUsbPrinterRecognizer>();
        /// <summary>
        /// Keyed by USB device name and shared by every instance and by the static AddUsbDevice and
        /// RemoveUsbDevice. It is concurrent because Recognize writes from a background task while
        /// the event handlers read and remove entries.
        /// </summary>
        private static ConcurrentDictionary<string, USBPrinter> _usbPrintersCache = new ConcurrentDictionary<string, USBPrinter>();
        /// <summary>
        /// Holds short aliases and full names side by side (such as "50DC" and "PT-50DC"), each
        /// mapped to an equal record; several keys can share one VID/PID.
        /// </summary>
        Dictionary<string, UsbPrinterID> _basePrinterTypes = new Dictionary<string, UsbPrinterID>();

        readonly string UsbPrintService = "usbprint";
        /// <summary>
        /// The base constructor has already filled the series table. Recognizers must be added
        /// before the supported-device list is built, and the events are attached only after the
        /// USBManager exists.
        /// </summary>
        public PrinterManager()
        {
            InitializeBasePrinterTypes();
            AddRecoognizer(new EscPrinterRecognizer());
            AddRecoognizer(new DefaultUsbPrinterRecognizer());
            AddRecoognizer(new TubePrinterRecognizer());
            // The base types T320PLUS/T320PRO/PTM_300HC (VID 0519, PID 2013, by MsType) are
            // recognized by this one alone.
            AddRecoognizer(new GarviMexPrinterRecognizer());
            
            //USB设备初始化
            var surportedDevices = GetSurportedDevices();
            _usbPrinterManager = new USBManager(UsbPrintService, surportedDevices);
            _usbPrinterManager.DeviceInserted += _usbManager_DeviceInserted;
            _usbPrinterManager.DeviceRemoved += _usbManager_DeviceRemoved;
        }

        /// <summary>
        /// Builds a PID-to-VID map that skips a PID already present, so if two recognizers list the
        /// same PID with different VIDs, only the first VID reaches the USBManager.
        /// </summary>
        Dictionary<string, string> GetSurportedDevices()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (IUsbPrinterRecognizer item in _recognizers)
            {
                foreach (var itemDevice in item.GetSurportedDevices())
                {
                    if (!result.Keys.Contains(itemDevice.PID))
                    {
                        result.Add(itemDevice.PID, itemDevice.VID);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The supported-device list is built once in the constructor, so a recognizer added later
        /// still takes part in recognition but adds nothing to that list.
        /// </summary>
        public void AddRecoognizer(IUsbPrinterRecognizer recognizer)
        {
            _recognizers.Add(recognizer);
        }

        void StartInitialize()
        {
            Task.Factory.StartNew(() =>
            {
                Initialize();
            });
        }

        void Initialize()
        {
        }

        /// <summary>
        /// 设置基础打印机类型
        /// </summary>
        protected virtual void InitializeBasePrinterTypes()
        {
            // Reached through a virtual call from the constructor, so an override runs before the
            // body of a derived constructor. Records sharing a VID and PID differ only by Name or
            // MsType.
            _basePrinterTypes["50DC"] = new UsbPrinterID() { Name = "PT-50DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-50DC"] = new UsbPrinterID() { Name = "PT-50DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-51DC"] = new UsbPrinterID() { Name = "PT-51DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["C51DC"] = new UsbPrinterID() { Name = "C51DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["66DC"] = new UsbPrinterID() { Name = "PT-66DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-66DC"] = new UsbPrinterID() { Name = "PT-66DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["C-60DC"] = new UsbPrinterID() { Name = "C-60DC", VID = "0483", PID = "5720" };

            _basePrinterTypes["T20"] = new UsbPrinterID() { Name = "T20", VID = "0483", PID = "5740" };
            _basePrinterTypes["60DC"] = new UsbPrinterID() { Name = "PT-60DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-60DC"] = new UsbPrinterID() { Name = "PT-60DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["C-69DC"] = new UsbPrinterID() { Name = "C-60DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["CM-50"] = new UsbPrinterID() { Name = "CM-50", VID = "0483", PID = "5720" };
            _basePrinterTypes["68DC"] = new UsbPrinterID() { Name = "PT-68DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-68DC"] = new UsbPrinterID() { Name = "PT-68DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["80DC"] = new UsbPrinterID() { Name = "PT-80DC", VID = "0483", PID = "5A19" };
            _basePrinterTypes["PT-80DC"] = new UsbPrinterID() { Name = "PT-80DC", VID = "0483", PID = "5A19" };
            _basePrinterTypes["82DC"] = new UsbPrinterID() { Name = "PT-82DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-82DC"] = new UsbPrinterID() { Name = "PT-82DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["112DC"] = new UsbPrinterID() { Name = "PT-112DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-112DC"] = new UsbPrinterID() { Name = "PT-112DC", VID = "0483", PID = "5720" };
            _basePrinterTypes["100EU"] = new UsbPrinterID() { Name = "T-100EU", VID = "0483", PID = "5721" };
            _basePrinterTypes["T-100EU"] = new UsbPrinterID() { Name = "T-100EU", VID = "0483", PID = "5721" };
            _basePrinterTypes["QR"] = new UsbPrinterID() { Name = "PT801", VID = "09C5", PID = "0588" };
            _basePrinterTypes["PT801"] = new UsbPrinterID() { Name = "PT801", VID = "09C5", PID = "0588" };


            _basePrinterTypes["T320PLUS"] = new UsbPrinterID() { Name = "T320Plus", VID = "0519", PID = "2013",MsType=6 };
            _basePrinterTypes["T320PRO"]= new UsbPrinterID() { Name = "T320Pro", VID = "0519", PID = "2013", MsType = 20 };

            _basePrinterTypes["PT20"] = new UsbPrinterID() { Name = "PT20", VID = "0483", PID = "5720" };
            _basePrinterTypes["Q20"] = new UsbPrinterID() { Name = "Q20", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT26"] = new UsbPrinterID() { Name = "PT26", VID = "0483", PID = "5720" };
            // T3200 and LB3900 share PID 0001 while T3210 and T3280 share PID 0002, and three of
            // these keys map to the one T32Series name.
            _basePrinterTypes["T3200"] = new UsbPrinterID() { Name = "T32Series", VID = "195F", PID = "0001" };
            _basePrinterTypes["LB3900"] = new UsbPrinterID() { Name = "LB3900", VID = "195F", PID = "0001" };
            _basePrinterTypes["T3210"] = new UsbPrinterID() { Name = "T32Series", VID = "195F", PID = "0002" };
            _basePrinterTypes["T3280"] = new UsbPrinterID() { Name = "T32Series", VID = "195F", PID = "0002" };
            _basePrinterTypes["PTM_300HC"] = new UsbPrinterID() { Name = "PTM_300HC", VID = "0519", PID = "2013",MsType=19 };
            _basePrinterTypes["29EU"] = new UsbPrinterID() { Name = "PT-29EU", VID = "0483", PID = "5720" };
            _basePrinterTypes["PT-29EU"] = new UsbPrinterID() { Name = "PT-29EU", VID = "0483", PID = "5720" };

            _basePrinterTypes["P800"] = new UsbPrinterID() { Name = "P800", VID = "0483", PID = "5720" };
            _basePrinterTypes["P900"] = new UsbPrinterID() { Name = "P900", VID = "0483", PID = "5720" };
        }

        /// <summary>
        /// 根据SubVid/SubPid/基础打印机名称来获取对应的打印机类型
        /// </summary>
        /// <param name="printerID"></param>
        /// <param name="basePrinterName"></param>
        /// <returns></returns>
        public UsbPrinterID GetBasePrinterID(UsbPrinterID printerID, string basePrinterName)
        {
            // A PID of 5741 paired with PT-66DC gets a fresh record carrying that PID, since every
            // PT-66DC entry in the table carries 5720.
            if (printerID?.PID == "5741" && basePrinterName == "PT-66DC")
            {
                return new UsbPrinterID()
                {
                    Name = "PT-66DC",
                    VID = "0483",
                    PID = "5741",
                };
            }

            //优先根据vid+pid+name匹配
            if (printerID != null
                    && !string.IsNullOrWhiteSpace(printerID.VID)
                    && !string.IsNullOrWhiteSpace(printerID.PID)
                    && !string.IsNullOrWhiteSpace(basePrinterName))
            {
                // Both sides go through TubePrinterRecognizer.GetPrinterInfoKey, and the table
                // side uses each record's Name, not its dictionary key. So "PT-50DC" can match
                // here, while the alias "50DC" only matches through the key lookup below.
                var printerKey = TubePrinterRecognizer.GetPrinterInfoKey(printerID.VID, printerID.PID, basePrinterName);
                var exactBase = _basePrinterTypes.Values
                    .ToList()
                    .FirstOrDefault(d => TubePrinterRecognizer.GetPrinterInfoKey(d.VID, d.PID, d.Name) == printerKey);
                if (exactBase != null)
                {
                    return exactBase;
                }
            }

            //再根据基础打印机名称，查看打印机类型是否已经存在
            if (_basePrinterTypes.ContainsKey(basePrinterName))
            {
                return _basePrinterTypes[basePrinterName];
            }
            //如果没有找到,并且存在名称包含关系时也符合
            foreach (var item in _basePrinterTypes)
            {
                // Substring match in either direction, taking the first hit in enumeration order:
                // "PT-50DC-X" contains both "50DC" and "PT-50DC", which map to the same record. An
                // empty name matches the first entry, since every string contains the empty
                // string, and a null name has already thrown ArgumentNullException at the
                // ContainsKey lookup.
                if (item.Key.Contains(basePrinterName) || basePrinterName.Contains(item.Key))
                {
                    return item.Value;
                }
            }
            // Null only when no key relates to the name at all; AddSupportedPrinter then gives up
            // silently.
            return null;
        }

        /// <summary>
        /// 把不支持的打印机添加到已知打印机类型中
        /// </summary>
        /// <param name="printerID"></param>
        public void AddSupportedPrinter(UsbPrinterID printerID, string basePrinterName)
        {
            // Iterates a copy so a recognizer added meanwhile cannot break the enumeration. The
            // first pass returns early when some recognizer already resolves a type for this exact
            // ID, so a known printer is not registered again here.
            List<IUsbPrinterRecognizer> recognizers = new List<IUsbPrinterRecognizer>(_recognizers);
            //判断打印机是否可以识别，如果已知载器中有
            foreach (var item in recognizers)
            {
                if (item.CanRecognize(printerID))
                {
                    //如果找得到,那就直接退出
                    if (item.GetPrinterType(printerID) != null)
                    {
                        return;
                    }
                }
            }
            //根据VID、PID、Name来查找基础打印机类型
            var printerTypeInfo = GetBasePrinterID(printerID, basePrinterName);
            //没有找到该类型，则退出,给用户提示
            if (printerTypeInfo == null)
            {
                return;
            }
            //查找存在的识别器，这里不会是默认的识别器
            foreach (var item in recognizers)
            {
                if (item.CanRecognize(printerTypeInfo))
                {
                    var type = item.GetPrinterType(printerTypeInfo);
                    //如果存在，则添加打印机
                    if (type != null)
                    {
                        // Registers the unknown ID with the type of its base model in the first
                        // recognizer that knows that base, then stops.
                        item.AddSupportedPrinter(printerID, type);
                        return;
                    }
                }
            }
        }

        void Recognize(UsbDeviceInfo device,bool isNewInserted=false)
        {
            // Runs on a background task so the device handlers return at once, and any exception
            // is logged, not rethrown. The probe ID carries only VID and PID.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    UsbPrinterID printerID = new UsbPrinterID() { VID = device.VendorId, PID = device.ProductId };
                    foreach (IUsbPrinterRecognizer recognizer in new List<IUsbPrinterRecognizer>(_recognizers))
                    {
                        if (recognizer.CanRecognize(printerID))
                        {
                            USBPrinter p = recognizer.GetPrinter(printerID);
                            if (p != null)
                            {
                                // Picks the log tag by whether PrinterUsbTrace saw a kernel detach
                                // of the same VID/PID within the window of 8000 passed to it,
                                // telling a quick re-enumeration from a fresh one.
                                string tag = PrinterUsbTrace.IsRecentKernelDetach(printerID.VID, printerID.PID, 8000)
                                    ? "[PrinterUsb][假拔插]"
                                    : "[PrinterUsb][枚举成功]";
                                Log.Info(
                                    $"{tag} 识别为 {p.GetType().Name} Name={p.Name} DisplayName={p.DisplayName} VID={printerID.VID} PID={printerID.PID} DeviceName={device.Name} isNewInserted={isNewInserted}");

                                // A newly inserted device is handed its device name; otherwise the
                                // printer only runs its print initialization.
                                if (isNewInserted)
                                {
                                    p.OnDeviceInserted(device.Name);
                                }
                                else
                                {
                                    p.OnPrintInit();
                                }

                                // Cached before PrinterInserted is raised so handlers calling
                                // GetPrinters already see it; the break leaves the remaining
                                // recognizers untried.
                                _usbPrintersCache[device.Name] = p;
                                OnPrinterInserted(p);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            });
        }

        private void _usbManager_DeviceRemoved(object? sender, UsbDeviceInfo device)
        {
            try
            {
                // Devices that were never recognized are not in the cache and are ignored.
                if (_usbPrintersCache.ContainsKey(device.Name))
                {
                    // Every recognizer's pending name lookup is cancelled, not just the one that
                    // built this printer.
                    _recognizers.ForEach(c => c.CancelGetPrintName());
                    var printer = _usbPrintersCache[device.Name];
                    printer.OnDeviceRemoved(device.Name);
                    printer.State = PrinterState.Offline;
                    var removeTag = PrinterUsbTrace.RemovalTag(printer.VId, printer.PId);
                    Log.Error($"{removeTag} Name={printer.Name} DisplayName={printer.DisplayName} Type={printer.GetType().Name} DeviceName={device.Name} VID={printer.VId} PID={printer.PId} State=Offline");
                    Log.Error($"设备{device.Name}移除");
                    // The order keeps PrinterRemoved last, so handlers see a printer that is
                    // already offline, evicted from USBPrinter's device cache, gone from this
                    // cache and closed.
                    USBPrinter.EvictCachedDevice(printer.PId, printer.UsbDevice);
                    _usbPrintersCache.TryRemove(device.Name, out _);
                    Log.Error($"设备移除");
                    printer.UsbDevice.Close(true, false);
                    OnPrinterRemoved(printer);

                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void _usbManager_DeviceInserted(object? sender, UsbDeviceInfo device)
        {
            try
            {
                // A device name still cached means no removal came before this insert. The old
                // object is torn down much as a removal would do it, but it is not marked offline
                // and name lookups are not cancelled.
                if (_usbPrintersCache.ContainsKey(device.Name))
                {
                    var printer = _usbPrintersCache[device.Name];
                    var removeTag = PrinterUsbTrace.RemovalTag(device.VendorId, device.ProductId);
                    Log.Error($"{removeTag} 重新插入，移除旧对象 DeviceName={device.Name} VID={device.VendorId} PID={device.ProductId} OldName={printer.Name}");
                    Log.Error($"重新插入，移除旧对象");
                    try
                    {
                        USBPrinter.EvictCachedDevice(printer.PId, printer.UsbDevice);
                        printer.UsbDevice?.Close(true, false);
                        printer.OnDeviceRemoved(device.Name);
                        _usbPrintersCache.TryRemove(device.Name, out _);
                        OnPrinterRemoved(printer);
                    }
                    catch
                    {
                    }
                }
                // Teardown errors are swallowed so recognition still runs for the new device.
                Recognize(device,true);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

        }

        public override List<IPrinter> GetPrinters()
        {
            // Names are made unique per call: three printers named "P900" get CurrentNameID values
            // "P900", "P900(1)" and "P900(2)" in cache order. The dictionary only detects
            // collisions, the returned list is the cache snapshot, and CurrentNameID is recomputed
            // on every call.
            var usbPrinters = GetUsbPrinters();
            //防止重复名称，这里处理打印机名称重复时
            Dictionary<string, IPrinter> cache = new();
            foreach (var item in usbPrinters)
            {
                string name = item.Name;
                string tempName = name;
                int i = 0;
                while (cache.ContainsKey(tempName))
                {
                    i++;
                    tempName = $"{name}({i})";
                }
                item.CurrentNameID = tempName;
                cache.Add(item.CurrentNameID, item);
            }
            return usbPrinters;
        }

        /// <summary>
        /// Connects the network tube printer at ip (TF980S on the network: P900's commands and
        /// ids, as its TF980S_Net record gives) on the port of the NetPrinterPort setting. Its TCP
        /// client stands where a USB printer's device does; null when the connection fails.
        /// </summary>
        public USBPrinter ConnectNetPrinter(string ip)
        {
            // int.Parse throws when the NetPrinterPort setting is not a valid integer. The
            // returned printer is not cached and raises no PrinterInserted, so GetPrinters does
            // not list it.
            string port = ConfigUtil.GetAppSettingValue("NetPrinterPort");
            var device = new SimpleTcpClient(ip, port);
            if (!device.ConnectToServer(ip, int.Parse(port)))
            {
                return null;
            }
            return new P900("0483", "5720") { UsbDevice = device };
        }

        List<IPrinter> GetUsbPrinters()
        {
            try
            {
                // Values gives a snapshot; on any exception the error is logged and an empty list
                // is returned.
                return _usbPrintersCache.Values.Cast<IPrinter>().ToList();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
            return new List<IPrinter>();
        }

        public static void RemoveUsbDevice(string deviceID)
        { 
            // Drops only the cache entry: the device is not closed and PrinterRemoved is not
            // raised.
            if (_usbPrintersCache.ContainsKey(deviceID))
            {
                _usbPrintersCache.TryRemove(deviceID, out _);
            }
        }

        public static void AddUsbDevice(string deviceID,USBPrinter uSBPrinter)
        {
            // Replaces any printer under the same ID without closing it, calling its insert hooks
            // or raising PrinterInserted.
            _usbPrintersCache[deviceID] = uSBPrinter;
        }
    }

    /// <summary>
    /// Its constructor runs before PrinterManager's, so the series table is filled before
    /// recognizers exist. Insert and remove notifications go through the two protected raisers.
    /// </summary>
    public abstract class PrinterManagerBase : IPrinterManager
    {
        /// <summary>
        /// Static, so every new manager overwrites the first two entries for all instances.
        /// </summary>
        protected static Dictionary<PrinterSeriesType, PrinterSeries> _printerSeriesCahced = new Dictionary<PrinterSeriesType, PrinterSeries>();

        public abstract List<IPrinter> GetPrinters();

        public PrinterManagerBase()
        {
            _printerSeriesCahced[PrinterSeriesType.PT66Series] = new PT66Series();
            _printerSeriesCahced[PrinterSeriesType.WidePrinterSeries] = new WidePrinterSeries();
            // The other series, each under its own type and kept once (the tube printers' one is
            // TubeMarkingPrinter's SeriesType): a label finds its series in the editor's series list
            // (nothing created them, so every printer of these series was unknown).
            foreach (PrinterSeries series in new PrinterSeries[] { new PT50Series(), new PT80Series(), new PT68Series(), new PT210Series(), new PT801Series(), new CarvingSeries(), new Q20Series(),
                new PT29EUSeries(), new PT3100Series(), new TubeMarkingSeries(), new PT36EUSeries(), new T20Series(), new TF980SSeries(), new BarcodeSeries() })
            {
                // TryAdd leaves an existing entry in place, so these series keep the instance of
                // the first manager built; if two array entries shared a type, the earlier one
                // would stay.
                _printerSeriesCahced.TryAdd(series.PrinterSeriesType, series);
            }
        }

        public event PrinterInsertedEventHandler? PrinterInserted;

        public event PrinterRemovedEventHandler? PrinterRemoved;

        protected void OnPrinterInserted(IPrinter printer)
        {
            // Handlers run synchronously on the calling thread, which for inserts is the
            // background task started in Recognize, not necessarily the UI thread.
            if (PrinterInserted != null)
            {
                PrinterInserted(this, printer);
            }
        }

        protected void OnPrinterRemoved(IPrinter printer)
        {
            // Raised on the thread that delivers the USB remove or insert event.
            if (PrinterRemoved != null)
            {
                PrinterRemoved(this, printer);
            }
        }

        public virtual PrinterSeries GetPrinterSeries(PrinterSeriesType printerSeriesType,string printerName)
        {
            // An unknown type gets a new UnKnowSeries named after the printer on each call; it is
            // not stored in the table.
            if (_printerSeriesCahced.ContainsKey(printerSeriesType))
            {
                return _printerSeriesCahced[printerSeriesType];
            }
            return new UnKnowSeries() { Name= printerName };
        }
    }

    public class PrinterSeriesSetting
    {
        /// <summary>
        /// Plain data holder for a series' paper gap types, icon, and width and height bounds.
        /// </summary>
        public List<PaperGapType> PaperGapTypes { get; set; }

        public string Icon { get; set; }

        public double MaxWidth { get; set; }

        public double MinWidth { get; set; }

        public double MaxHeight { get; set; }

        public double MinHeight { get; set; }
    }

    public class PrinterSetting
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Nullable, so a setting can leave the print width unset.
        /// </summary>
        public double? MaxPrintWidth { get; set; }
        public List<PaperGapType> PaperGapTypes { get; set; }
    }

    public class PrintItem
    {
        /// <summary>
        /// Carries one print job: the rendered image plus color, carving, page range, RFID,
        /// cutting, paper, speed, density, size, offset and tube marking options.
        /// </summary>
        public IImage Image { get; set; }

        public List<ColorInfo> ColorInfos { get; set; }

        public CarvingInfo CarvingInfo { get; set; }

        /// <summary>
        /// Both page bounds are nullable, so either end of the range can be left unset.
        /// </summary>
        public int? StartPageNumber { get; set; }

        public int? EndPageNumber
        {
            get;
            set;
        }



        public RFIDType RFIDType { get; set; }

        public RFIDPosition RFIDPosition { get; set; }

        /// <summary>
        /// Raw bytes for the RFID tag, alongside the RFIDType, RFIDPosition and WriteRFID settings.
        /// </summary>
        public byte[] RFIDData { get; set; }

        public bool WriteRFID { get; set; }


        public bool IsAutoCut { get; set; }

        public PrintDirection Direction { get; set; }

        public PaperGapType PagerGapType { get; set; }

        public int Speed { get; set; }
        public int Density { get; set; }
        public PT3100PDensity PT3100PDensity { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }
        public double Margin { get; set; }

        public bool IsMirrorPrint { get; set; }
        /// <summary>
        /// HalfCutMode, HalfCutDepth, Material and the paragraph list hold this job's tube marking
        /// options.
        /// </summary>
        public Print.TubeMarking.HalfCutMode HalfCutMode { get; set; }
        public int HalfCutDepth { get; set; }
        public Norlenex.WebApi.Model.NorlenexTubeConsumablesSpec Material { get; set; }

        /// <summary>
        /// 是否位于线缆层面的起始位置
        /// </summary>
        public bool IsAtTheStart { get; set; }
        /// <summary>
        /// 是否位于线缆层面的结束位置
        /// </summary>
        public bool IsAtTheEnd { get; set; }

        /// <summary>
        /// 方便切割
        /// </summary>
        public List<Print.TubeMarking.ParagraphInfo> Paragraphs { get; set; }
    }
}
