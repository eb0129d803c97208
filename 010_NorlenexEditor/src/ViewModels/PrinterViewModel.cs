/*
 * Wraps a printer for display with an icon and a name that marks USB connections. At construction
 * the icon comes from the printer model, and any stored setting for the printer name is loaded
 * into the model. When online refresh is enabled, the icon is replaced by the setting's cloud
 * image, read from a local copy or downloaded on a background task. A null icon falls back to a
 * shared default image loaded from the app assets.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Print;
using Norlenex.Templates;
using norlenex.util;
using norlenex.Util;
using Norlenex.WebApi;
using System;
using System.Threading.Tasks;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// 打印机
    /// </summary>
    public class PrinterViewModel : ObservableObject
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="printer"></param>
        public PrinterViewModel(IPrinter printer)
        {
            this.Model = printer;
            this.InitializeIcon();
            // Settings are looked up by printer name. Without a stored setting the model keeps its
            // defaults and the model icon stays.
            var printerSetting = AppViewModel.Instance.GetPrinterSetting(this.Model.Name);
            if(printerSetting != null)
            {
                this.Model.LoadSetting(printerSetting);
                if (AppViewModel.Instance.AppInfo.IsPrintImageOnlineRefreshEnabled)
                {
                    this.SyncPrinterIcon(printerSetting);
                }
            }
        }

        private void SyncPrinterIcon(PrinterSetting printerSetting)
        {
            try
            {
                // A blank icon reference leaves the current icon. A local copy is used at once;
                // otherwise Sync runs on a task and the icon is set through UIAction.Run.
                if (!string.IsNullOrWhiteSpace(printerSetting.Icon))
                {
                    var image = new CloudImage(printerSetting.Icon, Norlenex.Templates.Cloud.DataOwner.Public);
                    if (image.IsFileExists(image.LocalPath))
                    {
                        this.Icon = ImageUtil.GetImageSource(image.LocalPath);
                    }
                    else
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                image.Sync();
                                if (image.IsFileExists(image.LocalPath))
                                {
                                    UIAction.Run(() =>
                                    {
                                        this.Icon = ImageUtil.GetImageSource(image.LocalPath);
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors inside the task are logged here, because nothing awaits
                                // the task.
                                Log.Error($"Error:{ex}");
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private void InitializeIcon()
        {
            try
            {
                // A failure reading IconSource is logged and leaves the icon null, so the getter
                // returns the default image.
                this.Icon = this.Model.IconSource;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        private Bitmap? _icon;
        /// <summary>
        /// 图标
        /// </summary>
        public Bitmap Icon
        {
            // Null falls back to the shared default icon, so bindings always receive an image.
            get { if (this._icon == null) return _defaultPrinterIcon; return this._icon; }
            set
            {
                if (this._icon != value)
                {
                    this._icon = value;
                    this.OnPropertyChanged(nameof(Icon));
                }
            }
        }
        /// <summary>
        /// 设备对象
        /// </summary>
        public IPrinter Model { get; protected set; }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                // USB printers get a (usb) suffix, so a printer named P1 shows as P1(usb).
                if(this.Model.PrintMode == PrintMode.Usb)
                {
                    return this.Model.Name + "(usb)";
                }
                return this.Model.Name;
            }
        }

        /// <summary>
        /// Static field: loaded from the application assets and shared by every instance.
        /// </summary>
        private static Bitmap _defaultPrinterIcon = new Bitmap(Avalonia.Platform.AssetLoader.Open(new Uri($"avares://norlenex.Editor/Images/norlenex.png")));
    }
}
