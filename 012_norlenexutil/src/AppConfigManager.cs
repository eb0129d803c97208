/*
 * Defines three built-in app variant presets and resolves one of them once as the process-wide
 * current configuration. Each preset property builds a fresh AppCfgInfo on every read, and
 * AppInfos lists new copies of all three. On the first read of CurrentAppInfo, the lazy loader
 * runs LoadAppInfoFromExeConfig, which looks up a preset by Code in AppInfos. If that lookup gives
 * null, the loader falls back to the LabelEditor preset. The chosen instance is then cached and
 * shared by every later caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Newtonsoft.Json;
using norlenex.Print.Series;

namespace norlenex.Util
{
    public class AppConfigManager
    {
        public const string AppCodeConfigKey = "AppCode";
        /// <summary>
        /// Holds the chosen preset; it is resolved on the first read of CurrentAppInfo and kept for
        /// the life of the process.
        /// </summary>
        private static readonly Lazy<AppCfgInfo> _currentAppInfoLoader;

        static AppConfigManager()
        {
            // The default Lazy constructor with a factory is thread-safe, so concurrent first
            // reads run the factory once and all see the same instance.
            _currentAppInfoLoader = new Lazy<AppCfgInfo>(() =>
            {
                var info = LoadAppInfoFromExeConfig();
                // A null result means either that no preset's Code matched or that the lookup
                // threw and was logged; both cases fall back to LabelEditor.
                if (info == null) info = LabelEditorAppInfo;
                return info;
            });
        }

        /// <summary>
        /// Each read builds a new instance with identical values, so a caller may change the
        /// returned object without affecting other readers or the cached CurrentAppInfo.
        /// </summary>
        public static AppCfgInfo NorlenexEditorAppInfo =>
            new()
            {
                Code = "NorlenexEditor",
                Name = "NorlenexPrint 3.0",
                ProcessName = "NorlenexEditor.exe",
                IsPutys = true,
                ServerUrl = "https://app.vendor.example:8088/",
                RemoteAppInfoDirectory = "http://app.vendor.example:9123/AppVersions/NorlenexEditor/",
                IsUpdateEnabled = true,
                IsBannerOnlineRefreshEnabled = false,
                LocalBannerItemsCount = 3,
                IsLoginEnabled = true,
                RequireLoginWhenPrinting = false,
                PrinterSeries =
                [
                    "PT50Series"
                    , "PT66Series"
                    , "T20Series"
                    , "PT80Series"
                    , "WidePrinterSeries"
                    , "PT801Series"
                    , "Q20Series"
                    , "PT29EUSeries"
                    , "PT3100Series"
                    , "PT36EUSeries"
                    , "TubeMarkingSeries"
                    , "TF980SSeries"
                    , "BarcodeSeries"
                ],
                PrintMode = "Mix",
                ShowOtherPrintersWhenCreatingLabel = true,
                IsVirtualDeviceEnabled = false
                , IsPrintImageOnlineRefreshEnabled = true
                , IsShowPrintSeriesImage = true
                , IsShowPrintImage = true
            };

        /// <summary>
        /// Besides being a selectable preset, this is the fallback used when the lookup yields
        /// nothing; its PrinterSeries comes from nameof, so it always matches an existing
        /// PrinterSeriesType member name.
        /// </summary>
        public static AppCfgInfo LabelEditorAppInfo =>
            new()
            {
                Code = "LabelEditor",
                Name = "Label Print",
                ProcessName = "NorlenexEditor.exe",
                IsPutys = false,
                ServerUrl = "https://app.vendor.example:8088/",
                RemoteAppInfoDirectory = "http://app.vendor.example:9123/AppVersions/LabelEditor/",
                IsUpdateEnabled = true,
                IsBannerOnlineRefreshEnabled = false,
                LocalBannerItemsCount = 3,
                IsLoginEnabled = false,
                RequireLoginWhenPrinting = false,
                PrinterSeries = [nameof(PrinterSeriesType.WidePrinterSeries)],
                PrintMode = "Mix",
                ShowOtherPrintersWhenCreatingLabel = false,
                IsVirtualDeviceEnabled = false
                , IsPrintImageOnlineRefreshEnabled = true
                , IsShowPrintSeriesImage = false
                , IsShowPrintImage = false
            };

        public static AppCfgInfo SaYingEditorAppInfo =>
            new()
            {
                Code = "SaYingEditor",
                Name = "速打",
                ProcessName = "NorlenexEditor.exe",
                IsPutys = false,
                ServerUrl = "https://app.vendor.example:8088/",
                RemoteAppInfoDirectory = "http://app.vendor.example:9124/AppVersions/SaYingEditor/",
                IsUpdateEnabled = true,
                IsBannerOnlineRefreshEnabled = false,
                LocalBannerItemsCount = 1,
                IsLoginEnabled = false,
                RequireLoginWhenPrinting = false,
                PrinterSeries = [nameof(PrinterSeriesType.WidePrinterSeries)],
                PrintMode = "Mix",
                ShowOtherPrintersWhenCreatingLabel = false,
                IsVirtualDeviceEnabled = false
                ,IsPrintImageOnlineRefreshEnabled = false
                ,IsShowPrintSeriesImage = true
                ,IsShowPrintImage = true
            };

        /// <summary>
        /// A new list with three new objects is built on every read, so adding to or editing it
        /// changes nothing stored; the order decides which preset FirstOrDefault returns if two
        /// codes ever compare equal.
        /// </summary>
        public static List<AppCfgInfo> AppInfos =>
            [NorlenexEditorAppInfo, LabelEditorAppInfo, SaYingEditorAppInfo];

        /// <summary>
        /// Unlike the preset properties, this returns the same cached object each time, so any
        /// change made to it is seen by every caller, including the path helpers in AppResHelper.
        /// </summary>
        public static AppCfgInfo CurrentAppInfo => _currentAppInfoLoader.Value;

        /// <summary>
        /// Returns the first preset whose Code matches, or null when none matches or an exception
        /// occurs.
        /// </summary>
        public static AppCfgInfo LoadAppInfoFromExeConfig()
        {
            try
            {
                // The code to look for is fixed here, so this lookup always selects the
                // NorlenexEditor variant.
                var exeCfgAppCode = "NorlenexEditor";
                // Presets with a blank Code are skipped before Equals is called, so a null Code
                // cannot throw; the comparison is ordinal and ignores case, so "norlenexeditor"
                // would also match.
                return AppInfos.FirstOrDefault(i => !string.IsNullOrWhiteSpace(i.Code)
                                                    && i.Code.Equals(exeCfgAppCode,
                                                        StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                // Returning null instead of rethrowing lets the lazy factory fall back to
                // LabelEditor rather than caching a failure.
                return null;
            }
        }
    }

    /// <summary>
    /// A plain settings bag for one app variant. It has no validation or defaults beyond those of
    /// the CLR, so a PrinterSeries that is never set stays null.
    /// </summary>
    public class AppCfgInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ProcessName { get; set; }
        public bool IsPutys { get; set; }
        public string ServerUrl { get; set; }
        public string RemoteAppInfoDirectory { get; set; }
        public bool IsUpdateEnabled { get; set; }
        public bool IsBannerOnlineRefreshEnabled { get; set; }
        public int LocalBannerItemsCount { get; set; }
        public bool IsLoginEnabled { get; set; }
        public bool RequireLoginWhenPrinting { get; set; }
        /// <summary>
        /// Series are held as name strings; the NorlenexEditor preset writes them as literals, so
        /// those entries are not checked against PrinterSeriesType at compile time.
        /// </summary>
        public List<string> PrinterSeries { get; set; }
        public string PrintMode { get; set; }
        public bool ShowOtherPrintersWhenCreatingLabel { get; set; }
        public bool IsVirtualDeviceEnabled { get; set; }
        public bool IsPrintImageOnlineRefreshEnabled { get; set; }
        public bool IsShowPrintSeriesImage { get; set; }
        public bool IsShowPrintImage { get; set; }
    }
}
