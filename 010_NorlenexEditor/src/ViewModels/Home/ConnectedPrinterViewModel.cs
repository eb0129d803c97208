/*
 * Drives the connected-printer panel. It mirrors three app-wide printer collections into one
 * sorted Printers list and routes selection to AppViewModel. It also connects to network printers
 * by IP, either from a list entry or from a typed address. Changing CommunicationMode switches the
 * list between USB and network sources, refreshes PrinterManger from AppViewModel and saves the
 * mode in Settings. Connection attempts run on background tasks while ShowLoading drives a spinner
 * and blur. A successful connection is added to NetTubeMarkingPrinters, whose change handler
 * inserts and selects it, and the attempt is recorded once per IP in HistorylineEndPoints.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using norlenex.Editor.Models;
using norlenex.Print;
using norlenex.Util;
using Icon = MsBox.Avalonia.Enums.Icon;
using Window = Avalonia.Controls.Window;

namespace norlenex.Editor.ViewModels.Home;


/// <summary>
/// 已连接打印机视图模型
/// </summary>
public class ConnectedPrinterViewModel : ObservableObject
{
    /// <summary>
    /// 当前设备管理类
    /// </summary>
    private IPrinterManager PrinterManger;

    /// <summary>
    /// Stays false while the constructor restores the saved mode, so the CommunicationMode setter's
    /// switch-refusal guards are skipped during that restore.
    /// </summary>
    private bool _isInitialized;

    private bool _isShowLoading;
    /// <summary>
    /// Blur radius applied behind the loading overlay: ShowLoading sets 5 while loading and 0
    /// otherwise.
    /// </summary>
    private int _blurValue;
    /// <summary>
    /// Holds the result of the latest connection attempt; the view shows it when
    /// IsDisplayConnectMsg is true.
    /// </summary>
    private UdpPrintInfo _currentPrintInfo;
    private bool _isDisplayConnectMsg;
    private bool _isDisplayDisconnect;

    /// <summary>
    /// 网口列表
    /// </summary>
    public ObservableCollection<UdpPrintInfo> OnlineEndPoints  { get; set; } = new ObservableCollection<UdpPrintInfo>();
    /// <summary>
    /// 历史连接列表
    /// </summary>
    public ObservableCollection<UdpPrintInfo> HistorylineEndPoints  { get; set; } = new ObservableCollection<UdpPrintInfo>();

    /// <summary>
    /// Backing field for IpAddressViewModel; ManualConnectTCP reads its AddressText, and SetAddress
    /// writes its four parts directly without raising this class's notifications.
    /// </summary>
    private IpAddressViewModel _IpAddressViewModel = new IpAddressViewModel();

    public ConnectedPrinterViewModel()
    {
        // Removing before adding keeps this instance's handler attached only once.
        AppViewModel.Instance.PropertyChanged -= AppViewModel_PropertyChanged;
        AppViewModel.Instance.PropertyChanged += AppViewModel_PropertyChanged;

        // Changes in any of the three app-wide collections are mirrored into Printers, and every
        // added printer also becomes the selection through OnAddPrinter.
        AppViewModel.Printers.CollectionChanged += Printers_CollectionChanged;
        AppViewModel.TubeMarkingPrinters.CollectionChanged += TubeMarkingPrinters_CollectionChanged;
        AppViewModel.NetTubeMarkingPrinters.CollectionChanged += NetTubeMarkingPrinters_CollectionChanged;
        // Runs before _isInitialized is set, so the restored mode is applied without the guards
        // that refuse a switch while a printer is selected.
        InitCommunicateMode();

        _isInitialized = true;
    }

    /// <summary>
    /// 初始化通信方式
    /// </summary>
    private void InitCommunicateMode()
    {
        //获取上一次打开保存的通信方式
        if (!string.IsNullOrEmpty(AppViewModel.Instance.Settings.CommunicateMode))
        {
            // When TryParse fails, the out argument is set to the enum's zero value, replacing the
            // USB initial value. An empty saved string skips this block entirely and leaves
            // _communicationMode at its default.
            CommunicationMode communication = CommunicationMode.USB;
            Enum.TryParse(AppViewModel.Instance.Settings.CommunicateMode, out communication);
            //启动时不恢复网口通信，直接改回usb通信
            if (communication == CommunicationMode.NetworkCable)
            {
                communication = CommunicationMode.USB;
            }

            // Goes through the setter, which only acts if the value differs from the current
            // field. When the restored mode equals the field's default, nothing is applied and
            // PrinterManger stays null until the mode changes later.
            CommunicationMode = communication;

        }
    }
    private void ConnectedPrinterViewModel_DeviceRemoved(object? sender, UdpPrintInfo printInfo)
    {

    }

    /// <summary>
    /// Adds a discovered printer to OnlineEndPoints on the UI thread, but only if no entry with the
    /// same IpAddress is already there. Repeated announcements from one address therefore produce a
    /// single entry.
    /// </summary>
    private void ConnectedPrinterViewModel_DeviceInserted(object? sender, UdpPrintInfo printInfo)
    {
        try
        {
            if (OnlineEndPoints == null)
            {
                OnlineEndPoints = new ObservableCollection<UdpPrintInfo>();
            }

            // 在UI线程上添加新的打印机到集合中
            Dispatcher.UIThread.InvokeAsync(()=>
            {
                // 检查按照ip检查是否重复，避免重复添加
                if (!OnlineEndPoints.ToList().Exists(x => x.IpAddress == printInfo.IpAddress))
                {
                    OnlineEndPoints.Add(printInfo);
                }

            });
        }
        catch (Exception e)
        {
            throw;
        }
    }

    /// <summary>
    /// SelectedPrinter, IsDriverPrinter and IsNorlenexPrinter read from AppViewModel, so changes
    /// there are re-raised here under this view model's property names. Any of the three selection
    /// properties maps to all three of these names.
    /// </summary>
    private void AppViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == "Printers" || e.PropertyName == "TubeMarkingPrinters")
            {
                OnPropertyChanged("Printers");
            }
            if (e.PropertyName == "SelectedPrinter" || e.PropertyName == "SelectedTubeMarkingPrinter"
                                                    || e.PropertyName == "SelectedTubeMarkingNetPrinter")
            {
                OnPropertyChanged("SelectedPrinter");
                OnPropertyChanged("IsDriverPrinter");
                OnPropertyChanged("IsNorlenexPrinter");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// TCP连接命令
    /// </summary>
    public virtual ICommand ConnectTcpCommand
    {
        // The command parameter is expected to be a UdpPrintInfo; any other value makes ConnectTCP
        // return without connecting.
        get { return new RelayCommand<object>(ConnectTCP); }
    }

    public virtual ICommand ManualConnectTCPCommand
    {
        get { return new RelayCommand(ManualConnectTCP); }
    }

    /// <summary>
    /// 断开EQI打印机命令
    /// </summary>
    public virtual ICommand DisConnectTCPCommand
    {
        get { return new RelayCommand<object>(DisConnectTcpExecute); }
    }

    /// <summary>
    /// 断开USB TF980设备命令
    /// </summary>
    public virtual ICommand DisConnectCommand
    {
        get { return new RelayCommand(DisConnecExecute); }
    }

    /// <summary>
    /// Acts only when the getter reports a printer. The SelectedPrinter setter clears whichever
    /// property matches the current series. SelectedTubeMarkingNetPrinter is then cleared directly,
    /// so the network selection is emptied in every series.
    /// </summary>
    private void DisConnecExecute()
    {
        if(SelectedPrinter != null)
        {
            SelectedPrinter = null;
            AppViewModel.Instance.SelectedTubeMarkingNetPrinter = null;
        }
    }

    /// <summary>
    /// 刷新命令
    /// </summary>
    public virtual ICommand RefreshCommand
    {
        get { return new RelayCommand(RefreshCommandExecute); }
    }
    private void RefreshCommandExecute()
    {
    }

    /// <summary>
    /// 删除命令
    /// </summary>
    public virtual ICommand DeleteConnectTCPCommand
    {
        get { return new RelayCommand<object>(DeleteConnectTCP); }
    }

    /// <summary>
    /// 删除历史连接记录
    /// </summary>
    private void DeleteConnectTCP(object arg)
    {
        // Remove compares by reference, so only the same UdpPrintInfo instance that is held in the
        // history list is removed.
        var printInfo = arg as UdpPrintInfo;
        if (printInfo == null) return;
        HistorylineEndPoints.Remove(printInfo);
    }
    /// <summary>
    /// TCP连接
    /// </summary>
    private void ConnectTCP(object obj)
    {
            ShowLoading(true);
            bool isConnected = false;
            var printInfo = obj as UdpPrintInfo;
            if (printInfo == null) return;
            // The connection runs on a background task. The printer is added through
            // Dispatcher.UIThread.Invoke, which blocks this task until the add and its
            // CollectionChanged handler have run on the UI thread.
            Task.Factory.StartNew(() =>
            {
             try
             {
                     
                    
                 // 检查网络连接
                 if (PrinterManger != null)
                 {
                     var manager = PrinterManger;
                     // The network connection is made by a PrinterManager, either the manager
                     // itself or the UsbPrinterManager inside a MixPrintersManager. For any other
                     // manager type the chain yields null and the attempt is reported as failed.
                     var printer = (manager as PrinterManager ?? (manager as MixPrintersManager)?.UsbPrinterManager)?.ConnectNetPrinter(printInfo.IpAddress);
                     isConnected = printer != null;
                     // A fresh UdpPrintInfo carries the result rather than the passed entry, so
                     // the discovered-list item keeps its own state. This new object is the one
                     // stored in history when the IP is new.
                     CurrentPrintInfo = new UdpPrintInfo { PrinterName = printInfo.PrinterName, IpAddress = printInfo.IpAddress }; 
                     IsDisplayConnectMsg = true;
                     if (isConnected)
                     {
                         // The network printer joins the list and becomes the selection
                         // (NetTubeMarkingPrinters_CollectionChanged).
                         Dispatcher.UIThread.Invoke(() => AppViewModel.NetTubeMarkingPrinters.Add(printer));
                         // 连接成功
                         CurrentPrintInfo.NetPrinterState = PrinterState.OnLine;
                         CurrentPrintInfo.PrinterStateName =
                             ResourceUtil.GetString("ConnectedPrinterView.Connected");
                         
                         // 检查重复，并进行历史记录
                         if (!HistorylineEndPoints.ToList().Exists(x => x.IpAddress == printInfo.IpAddress))
                         {
                             // History holds one entry per IP. A new IP stores CurrentPrintInfo,
                             // while a known IP has its existing entry marked online in place, and
                             // that entry keeps its earlier PrinterName.
                             HistorylineEndPoints.Add(CurrentPrintInfo); 
                         }
                         else
                         {
                             UdpPrintInfo updatePrintInfo = HistorylineEndPoints.FirstOrDefault(x => x.IpAddress == printInfo.IpAddress);
                             updatePrintInfo.NetPrinterState = PrinterState.OnLine;
                             updatePrintInfo.PrinterStateName = ResourceUtil.GetString("ConnectedPrinterView.Connected");

                         }
                   
                     }
                     else
                     {
                         // 连接失败
                         CurrentPrintInfo.NetPrinterState = PrinterState.Error;
                         CurrentPrintInfo.PrinterStateName =
                             ResourceUtil.GetString("ConnectedPrinterView.ConnectionFailed");
                     }
                 }
             }
             catch (Exception ex)
             {
                     // 连接异常处理
                     if(CurrentPrintInfo == null)
                         CurrentPrintInfo = new UdpPrintInfo { PrinterName = printInfo.PrinterName, IpAddress = printInfo.IpAddress };
                     // Any exception becomes a failed state on CurrentPrintInfo. A new object for
                     // this IP is created only when CurrentPrintInfo is still null.
                     CurrentPrintInfo.NetPrinterState = PrinterState.Error;
                     CurrentPrintInfo.PrinterStateName = ResourceUtil.GetString("ConnectedPrinterView.ConnectionFailed");
             }
             finally
             {
                 // Hides the overlay on every path out of the task, including when PrinterManger
                 // is null and no attempt is made.
                 ShowLoading(false);
             }
         });


    }
    /// <summary>
    /// 断开网口电脑打印机
    /// </summary>
    /// <param name="arg"></param>
    private void DisConnectTcpExecute(object arg)
    {
        // Only marks the passed entry with the Error state and a fixed literal state name; it does
        // not touch the printer collections, the selection or any connection.
        var printInfo = arg as UdpPrintInfo;
        if (printInfo == null) return;

        if (PrinterManger != null)
        {
            var manager = PrinterManger;
            printInfo.NetPrinterState = PrinterState.Error;
            printInfo.PrinterStateName = "断开";
        }

    }
    /// <summary>
    /// 检查ip地址格式是否正确
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <returns></returns>
    private bool IsValidIPv4(string ipAddress)
    {
        // Accepts whatever IPAddress.TryParse accepts. For IPv4 it additionally requires exactly
        // four dot-separated parts, because TryParse also accepts shorthand forms with fewer
        // parts. IPv6 results are returned true as they are.
        IPAddress address;
        if (IPAddress.TryParse(ipAddress, out address))
        {
            // IPv6 地址不需要检查段数量
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return true;
            }
            return ipAddress.Split('.').Length == 4;
        }
        return false;
    }
    /// <summary>
    /// 手动输入IP地址连接,会覆盖前一次历史连接ip所在位置
    /// </summary>
    private void ManualConnectTCP()
    {
        ShowLoading(true);
        // Hides the previous result before validation, so an invalid address leaves no connection
        // message on screen.
        IsDisplayConnectMsg = false;
        var isConnected = false;
        var strIp = IpAddressViewModel.AddressText;
        //手动输入ip检查ip地址格式
        if (!IsValidIPv4(strIp))
        {
            // Invalid text hides the overlay and returns without setting any state or message.
            ShowLoading(false);
            return;
        }

        ShowLoading(true);
        // There is no catch block here. If the connection throws, finally still hides the overlay,
        // but the exception stays in the task and no result is written to CurrentPrintInfo.
        Task.Factory.StartNew(() =>
        {
            try
            {
                // 检查网络连接
                if (PrinterManger != null)
                {
                    var manager = PrinterManger;
                    // A manually entered address has no known name, so history entries created
                    // from this path have an empty PrinterName.
                    string strPrinterName = string.Empty;
                    var printer = (manager as PrinterManager ?? (manager as MixPrintersManager)?.UsbPrinterManager)?.ConnectNetPrinter(strIp);
                    isConnected = printer != null;
                    CurrentPrintInfo = new UdpPrintInfo { PrinterName = strPrinterName, IpAddress = strIp };
                    IsDisplayConnectMsg = true;
                    if (isConnected)
                    {
                        Dispatcher.UIThread.Invoke(() => AppViewModel.NetTubeMarkingPrinters.Add(printer));
                        // 连接成功
                        CurrentPrintInfo.NetPrinterState = PrinterState.OnLine;
                        CurrentPrintInfo.PrinterStateName =
                            ResourceUtil.GetString("ConnectedPrinterView.Connected");
                        if (!HistorylineEndPoints.ToList().Exists(x => x.IpAddress == strIp))
                        { 
                            HistorylineEndPoints.Add(CurrentPrintInfo);
                        }
                        else
                        {
                            // A known IP updates its existing history entry to online instead of
                            // adding a second one.
                            UdpPrintInfo updatePrintInfo = HistorylineEndPoints.FirstOrDefault(x => x.IpAddress == strIp);
                            updatePrintInfo.NetPrinterState = PrinterState.OnLine;
                            updatePrintInfo.PrinterStateName = ResourceUtil.GetString("ConnectedPrinterView.Connected");
                        }
                    }
                    else
                    {
                        // 连接失败
                        CurrentPrintInfo.NetPrinterState = PrinterState.Error;
                        CurrentPrintInfo.PrinterStateName =
                            ResourceUtil.GetString("ConnectedPrinterView.ConnectionFailed");
                    }
                }
            }
            finally
            {
                ShowLoading(false);
            }
        });
    }
    // IP地址视图模型属性
    public IpAddressViewModel IpAddressViewModel
    {
        get { return _IpAddressViewModel; }
        set
        {
            _IpAddressViewModel = value;
            OnPropertyChanged("IpAddressViewModel");
            OnPropertyChanged("CurrentIPAddress");
        }
    }
    /// <summary>
    /// true shows the overlay with blur 5; false hides it and resets blur to 0. With no argument it
    /// shows.
    /// </summary>
    private void ShowLoading(bool status = true)
    {

        if (status)
        {
            IsShowLoading = true;
            BlurValue = 5;
        }
        else
        {
            IsShowLoading = false;
            BlurValue = 0;
        }
    }

    /// <summary>
    /// 是否显示加载动画
    /// </summary>
    public bool IsShowLoading
    {
        get { return _isShowLoading; }
        set 
        {
            // This setter and the similar ones below raise PropertyChanged on every assignment,
            // even when the value is unchanged.
            _isShowLoading = value;
            OnPropertyChanged(nameof(IsShowLoading));
        }
    }

    /// <summary>
    /// 模糊效果值（0为无模糊）
    /// </summary>
    public int BlurValue
    {
        get { return _blurValue; }
        set 
        {
            _blurValue = value;
            OnPropertyChanged(nameof(BlurValue));
        }
    }

    /// <summary>
    /// 当前打印信息
    /// </summary>
    public UdpPrintInfo CurrentPrintInfo
    {
        get { return _currentPrintInfo; }
        set 
        {
            _currentPrintInfo = value;
            OnPropertyChanged(nameof(CurrentPrintInfo));
        }
    }

    /// <summary>
    /// 是否显示连接消息
    /// </summary>
    public bool IsDisplayConnectMsg
    {
        get { return _isDisplayConnectMsg; }
        set 
        {
            _isDisplayConnectMsg = value;
            OnPropertyChanged(nameof(IsDisplayConnectMsg));
        }
    }
    /// <summary>
    /// 是否显示断开连接
    /// </summary>
    public bool IsDisplayDisconnect
    {
        get { return _isDisplayDisconnect; }
        set 
        {
            _isDisplayDisconnect = value;
            OnPropertyChanged(nameof(IsDisplayDisconnect));
        }
    }

    /// <summary>
    /// Reads AddressText live. This class raises a change for it only when IpAddressViewModel
    /// itself is replaced, not when the typed text changes.
    /// </summary>
    public string CurrentIPAddress
    {
        get { return IpAddressViewModel.AddressText; }
    }
    // 设置IP地址
    private void SetAddress(string address)
    {
        // Empty or whitespace input clears all four parts. Otherwise the input must split on '.'
        // into at least four segments, or indexing throws. Each of the first four segments is
        // copied only if it parses as an int, so a non-numeric segment leaves that part's previous
        // value in place.
        if (string.IsNullOrWhiteSpace(address))
        {
            _IpAddressViewModel.Part1 = _IpAddressViewModel.Part2 = _IpAddressViewModel.Part3 = _IpAddressViewModel.Part4 = string.Empty;
            return;
        }

        var segments = address.Split('.');
        int resultIp;
        if (int.TryParse(segments[0], out resultIp))
            _IpAddressViewModel.Part1 = segments[0];
        if (int.TryParse(segments[1], out resultIp))
            _IpAddressViewModel.Part2 = segments[1];
        if (int.TryParse(segments[2], out resultIp))
            _IpAddressViewModel.Part3 = segments[2];
        if (int.TryParse(segments[3], out resultIp))
            _IpAddressViewModel.Part4 = segments[3];
    }
    /// <summary>
    /// 当前通讯模式
    /// </summary>
    private CommunicationMode _communicationMode;
    /// <summary>
    /// 当前通讯模式
    /// </summary>
    public CommunicationMode CommunicationMode
    {
        get => _communicationMode;
        set
        {
            // After construction, switching to NetworkCable is refused while any printer is
            // selected. Switching to USB is refused while a network printer is selected, which
            // also hides the disconnect control. A refused switch returns without changing the
            // field, AppViewModel or Settings.
            if (_communicationMode != value)
            {
                //网络通信模式下有打印机不允许二次切换
                if ((value == CommunicationMode.NetworkCable) && (_isInitialized == true) && (SelectedPrinter != null))
                {
                    return;
                }
                //串口通信模式 有网口打印机不允许二次切换
                if ((value == CommunicationMode.USB) && (_isInitialized == true) && (AppViewModel.Instance.SelectedTubeMarkingNetPrinter != null))
                {
                    IsDisplayDisconnect = false;
                    return;
                }
     
                _communicationMode = value;
                OnPropertyChanged("CommunicationMode");
                AppViewModel.Instance.CommunicationMode = value;
                // The only place PrinterManger is assigned; it is read back from AppViewModel
                // right after the new mode is pushed there.
                PrinterManger = AppViewModel.Instance.PrinterManger;
                //网口模式清空打印机列表
                if (value == CommunicationMode.NetworkCable)
                {
                    // Network mode starts with an empty Printers list and no selection. The list
                    // then fills as successful connections add to NetTubeMarkingPrinters.
                    AppViewModel.NetTubeMarkingPrinters.Clear();
                    _printers?.Clear();
                    SelectedPrinter = null;
                    IsDisplayConnectMsg = false;
                }
                else
                {
                    //重新加载USB打印机
                    var manager = PrinterManger;
                    // USB mode drops discovered endpoints and rebuilds the mirrored list, sorted,
                    // from the USB and tube-marking collections. If _printers has not been created
                    // yet, the lazy Printers getter builds it later from the current mode.
                    OnlineEndPoints.Clear();
                    if (_printers != null)
                    {
                        _printers.Clear();
                        List<IPrinter> printers = new List<IPrinter>();
                        printers.AddRange(AppViewModel.Printers);
                        printers.AddRange(AppViewModel.TubeMarkingPrinters);
                        printers.Sort(_printerComparison);
                        printers.ForEach(p => _printers.Add(p));
                    }
                    IsDisplayDisconnect = false;
                }
                OnPropertyChanged("Printers");

                // Saved as the enum name so InitCommunicateMode can parse it back on the next
                // construction.
                AppViewModel.Instance.Settings.CommunicateMode = value.ToString();
            }
        }
    }
    
    /// <summary>
    /// Removals are applied first, then each addition goes through OnAddPrinter, which also selects
    /// it. These handlers update Printers whatever the current CommunicationMode is.
    /// </summary>
    private void Printers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (IPrinter p in e.OldItems)
            {
                Printers.Remove(p);
            }
        }
        if (e.NewItems != null)
        {
            foreach (IPrinter p in e.NewItems)
            {
               OnAddPrinter(p);
            }
        }
    }
    private void TubeMarkingPrinters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (IPrinter p in e.OldItems)
            {
                Printers.Remove(p);
            }
        }
        if (e.NewItems != null)
        {
            foreach (IPrinter p in e.NewItems)
            {
               OnAddPrinter(p);
            }
        }
    }
    /// <summary>
    /// Same mirroring as the other handlers. In addition, any change with no new items, such as a
    /// removal, clears IsDisplayDisconnect.
    /// </summary>
    private void NetTubeMarkingPrinters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
        {
            foreach (IPrinter p in e.OldItems)
            {
                Printers.Remove(p);
            }
        }
        if (e.NewItems != null)
        {
            foreach (IPrinter p in e.NewItems)
            {
               OnAddPrinter(p);
            }
        }
        else
        {
            IsDisplayDisconnect = false;
        }
    }

    /// <summary>
    /// Stays null until Printers is first read, then is created by the getter.
    /// </summary>
    private ObservableCollection<IPrinter> _printers;
    /// <summary>
    /// 打印机列表
    /// </summary>
    public ObservableCollection<IPrinter> Printers
    {
        get
        {
            // Built once on first access from the current mode: USB takes both USB collections,
            // NetworkCable takes the network collection, and any other mode gives an empty list.
            if (_printers == null)
            {
                _printers = new ObservableCollection<IPrinter>();
                var printers = new List<IPrinter>();
                if (CommunicationMode == CommunicationMode.USB)
                {
                    printers.AddRange(AppViewModel.Printers);
                    printers.AddRange(AppViewModel.TubeMarkingPrinters);
                }
                else if (CommunicationMode.NetworkCable == CommunicationMode)
                {
                    printers.AddRange(AppViewModel.NetTubeMarkingPrinters);
                }
                printers.Sort(_printerComparison);
                printers.ForEach(p => _printers.Add(p));
            }
            return _printers;
        }
    }

    /// <summary>
    /// Printers with IsNorlenexPrinter set come first, then all are ordered by Name. For example,
    /// [Z, B*, A*] sorts to [A*, B*, Z], where * marks IsNorlenexPrinter.
    /// </summary>
    private static Comparison<IPrinter> _printerComparison = new Comparison<IPrinter>((p1, p2) =>
    {
        // Name ordering uses string.CompareTo, so p1.Name must not be null.
        if (p1.IsNorlenexPrinter && !p2.IsNorlenexPrinter)
        {
            return -1;
        }
        else if (!p1.IsNorlenexPrinter && p2.IsNorlenexPrinter)
        {
            return 1;
        }
        return p1.Name.CompareTo(p2.Name);
    });

    /// <summary>
    /// Sorts a copy that includes the new printer to find its index, then inserts into the live
    /// collection there, so the bound list stays sorted with a single Insert notification. For
    /// example, with [A*, Z] and a new B*, the sorted copy [A*, B*, Z] gives index 1.
    /// </summary>
    private void OnAddPrinter(IPrinter printer)
    {
        var printers = Printers.ToList();
        printers.Add(printer);
        printers.Sort(_printerComparison);
        int index = printers.IndexOf(printer);
        Printers.Insert(index, printer);
        SelectedPrinter = printer;
        // The setter above writes the series-specific selection. This line also sets
        // AppViewModel's general SelectedPrinter whatever the series is.
        AppViewModel.Instance.SelectedPrinter = printer;
        IsDisplayDisconnect = true;
 
    }

    private bool IsTubeSeries()
    {
        // Compares CurrentPrinterSeries as a string with the number's ToString form, so the
        // setting must hold exactly those digits; IsUsbNetTF980Series works the same way.
        return AppViewModel.Instance.CurrentPrinterSeries == 15.ToString();
    }

    private bool IsUsbNetTF980Series()
    {
        return AppViewModel.Instance.CurrentPrinterSeries == 34.ToString();
    }
    /// <summary>
    /// 选中打印机
    /// </summary>
    public IPrinter SelectedPrinter
    {
        // The tube series returns its tube-marking selection when one is set. IsUsbNetTF980Series
        // returns the network selection, or else the first item of Printers, so it can be non-null
        // with nothing stored. Every other case, including the tube series with no tube selection,
        // returns AppViewModel's SelectedPrinter.
        get
        {
            if (IsTubeSeries() && AppViewModel.Instance.SelectedTubeMarkingPrinter != null)
            {
                return AppViewModel.Instance.SelectedTubeMarkingPrinter;
            }
            else if (IsUsbNetTF980Series())
            {
                if (AppViewModel.Instance.SelectedTubeMarkingNetPrinter != null)
                {
                    return AppViewModel.Instance.SelectedTubeMarkingNetPrinter;
                }
                return Printers.FirstOrDefault();
            }
            else
            {
                return AppViewModel.Instance.SelectedPrinter;
            }
        }
        set
        {
            // The tube series writes only on change. IsUsbNetTF980Series always writes and always
            // counts as a change, which also shows the disconnect control. Other series write
            // SelectedPrinter only on change. The three notifications are raised only when a
            // change was counted.
            bool printerChanaged = false;
            if (IsTubeSeries())
            {
                IsDisplayDisconnect = false ;
                if (AppViewModel.Instance.SelectedTubeMarkingPrinter != value)
                {
                    AppViewModel.Instance.SelectedTubeMarkingPrinter = value;
                    printerChanaged = true;

                }
            }
            else if (IsUsbNetTF980Series())
            {
                AppViewModel.Instance.SelectedTubeMarkingNetPrinter = value;
                printerChanaged = true;
                IsDisplayDisconnect = true;
                if (AppViewModel.Instance.SelectedPrinter != null)
                {
                }
            }
            else if (!IsTubeSeries() && !IsUsbNetTF980Series())
            {
                IsDisplayDisconnect = false;
                if (AppViewModel.Instance.SelectedPrinter != value)
                {
                    AppViewModel.Instance.SelectedPrinter = value;
                    printerChanaged = true;
                }
            }
            if (printerChanaged)
            {
                OnPropertyChanged("SelectedPrinter");
                OnPropertyChanged("IsDriverPrinter");
                OnPropertyChanged("IsNorlenexPrinter");
            }
        }
    }

    public bool IsDriverPrinter
    {
        get
        {
            // True only for a selection whose PrintMode is Driver and whose runtime type is
            // PrinterDriver. The SelectedPrinter getter is evaluated again for each check.
            return SelectedPrinter != null && SelectedPrinter.PrintMode == PrintMode.Driver && SelectedPrinter is PrinterDriver;
        }
    }

    public bool IsNorlenexPrinter
    {
        get
        {
            return SelectedPrinter != null && SelectedPrinter.IsNorlenexPrinter;
        }
    }

    public ICommand DownloadDriverCommand => new RelayCommand(DownloadDriver);
    public void DownloadDriver()
    {
    }

}
