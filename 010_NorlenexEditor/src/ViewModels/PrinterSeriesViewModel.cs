/*
 * Wraps a printer series model for display, exposing a localized name and an observable list of
 * printer model names. The list is filled on the UI thread at construction and again whenever the
 * app's series info is refreshed. Server model names for the series are preferred, with the
 * series' own printers as the fallback, and only two listed names are kept. HasPrinters is
 * re-announced on every list change and Name on every language change, and the finalizer detaches
 * the app-level handlers.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Util;
using System.Collections.ObjectModel;
using norlenex.Print.Series;
using Avalonia.Controls;
using Norlenex.Templates;
using System;
using System.Linq;

namespace norlenex.Editor.ViewModels
{
    /// <summary>
    /// 打印机系列
    /// </summary>
    public class PrinterSeriesViewModel : ObservableObject
    {

        /// <summary>
        /// 设备对象
        /// </summary>
        public PrinterSeries Model { get; private set; }

        /// <summary>
        /// 系列名称
        /// </summary>
        public string Name
        {
            get 
            {
                // With no model the name is empty, and custom series use their own name. Other
                // series look up a resource keyed by the enum name, so a type named X maps to key
                // PrinterSeriesType.X. The result is null when there is no application or no
                // matching string resource.
                if (this.Model == null)
                    return "";
                if (this.Model.PrinterSeriesType == PrinterSeriesType.Custom)
                    return this.Model.Name;
                return Application.Current?.FindResource("PrinterSeriesType." + Enum.GetName(typeof(PrinterSeriesType), this.Model.PrinterSeriesType)) as string; 
            }
        }

        private ObservableCollection<string>? _printers;

        /// <summary>
        /// 打印机名称
        /// </summary>
        public ObservableCollection<string> Printers
        {
            get 
            {
                // Created lazily with the change handler attached, so the getter never returns
                // null.
                if(this._printers == null)
                {
                    this._printers = new ObservableCollection<string>();
                    this._printers.CollectionChanged += _printers_CollectionChanged;
                }
                return this._printers; 
            }
            set 
            {
                if (this._printers == value)
                    return;

                if(this._printers != null)
                {
                    this._printers.CollectionChanged -= _printers_CollectionChanged;
                }
                this._printers = value;
                // Removing before adding keeps the handler attached exactly once, even if the new
                // collection already had it.
                this._printers.CollectionChanged -= _printers_CollectionChanged;
                this._printers.CollectionChanged += _printers_CollectionChanged;
                this.OnPropertyChanged(nameof(Printers));
                this.OnPropertyChanged(nameof(HasPrinters));
            }
        }

        /// <summary>
        /// 有打印机
        /// </summary>
        public bool HasPrinters
        {
            get
            {
                if (this.Printers == null || this.Printers.Count == 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="series"></param>
        public PrinterSeriesViewModel(PrinterSeries series)
        {
#pragma warning disable CS8625
            try
            {
                this.Model = series;
                this.ReloadPrinters();
                // Both handlers sit on the app singleton. The language handler is removed before
                // it is added, so it cannot be attached twice.
                AppViewModel.Instance.PrinterSeriesInfos.Refreshed += PrinterSeriesInfos_Refreshed;
                AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
                AppViewModel.Instance.LanguageChanged += Instance_LanguageChanged;
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
#pragma warning restore CS8625
        }

        /// <summary>
        /// The finalizer detaches both app-level handlers that the constructor attached.
        /// </summary>
        ~PrinterSeriesViewModel()
        {
#pragma warning disable CS8625
            AppViewModel.Instance.PrinterSeriesInfos.Refreshed -= PrinterSeriesInfos_Refreshed;
            AppViewModel.Instance.LanguageChanged -= Instance_LanguageChanged;
#pragma warning restore CS8625
        }

        /// <summary>
        /// 当语言更换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_LanguageChanged(object? sender, EventArgs e)
        {
            try
            {
                // Name is read from resources on each access, so a language change only needs the
                // notification.
                this.OnPropertyChanged(nameof(Name));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 当打印机集合有变化时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _printers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                OnPropertyChanged(nameof(HasPrinters));
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }


        /// <summary>
        /// Serializes ReloadPrinters calls coming from the constructor and from refresh events.
        /// </summary>
        private object _reloadPrintersLock = new object();

        /// <summary>
        /// 打印机列表有变化时
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        private void PrinterSeriesInfos_Refreshed(object? arg1, PrinterSeriesList arg2)
        {
            try
            {
                ReloadPrinters();
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        /// <summary>
        /// 重新加载打印机列表
        /// </summary>
        private void ReloadPrinters()
        {
            lock (_reloadPrintersLock)
            {
                try
                {
                    UIAction.Run(() =>
                    {
                        if (Model != null)
                        {
                            // The list is rebuilt from scratch. Non-blank server model names for
                            // the series are used, unless there are none or the series is None or
                            // Custom, in which case the model's own printers are used. Only
                            // entries equal to PT2600 or 66DC are added.
                            Printers.Clear();
                            var serverPrinters = AppViewModel.Instance.GetSeriesPrinters(((int)Model.PrinterSeriesType).ToString());
                            var printers = Model.GetPrinters();
                            var newPrinters = serverPrinters?.Where(s => !string.IsNullOrWhiteSpace(s.mModel)).Select(s => s.mModel).ToList();
                            if (newPrinters == null || Model.PrinterSeriesType == PrinterSeriesType.None || Model.PrinterSeriesType == PrinterSeriesType.Custom)
                            {
                                newPrinters = printers;
                            }
                            newPrinters?.ForEach(printer =>
                            {
                                if (printer == "PT2600" || printer == "66DC")
                                {
                                    Printers.Add(printer);
                                }
                            });
                        }
                    });
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error($"Error:{ex}");
                }
            }
        }
    }
}
