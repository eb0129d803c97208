/*
 * Finds the printers installed on the system and wraps each one as a PrinterDriver. On Linux it
 * parses the output of `lpstat -v`; elsewhere it reads PrinterSettings.InstalledPrinters.
 * GetPrinters drops blank and duplicate names and passes the rest to GetPrintersByNames, which
 * skips PT-3100P models and sorts the result with SortComparison. The class also holds model tests
 * based on printer names, Windows printer dialogs launched through rundll32 and printui.dll, and a
 * lookup for a system printer icon.
 */
using System;
using System.Collections.Generic;
using norlenex.Print.Series;
using System.Runtime.InteropServices;
using Avalonia.Media.Imaging;
using Avalonia.Controls;
using norlenex.Util;
using System.Text.RegularExpressions;

using System.Drawing.Printing;
using System.Linq;

namespace norlenex.Print
{
    /// <summary>
    /// 打印机驱动管理
    /// </summary>
    public class PrinterDriverManager : PrinterManagerBase
    {
        const int DM_PROMPT = 4;
        const int DM_OUT_BUFFER = 2;
        const int DM_IN_BUFFER = 8;

        public PrinterDriverManager()
        {
        }
        /// <summary>
        /// 获取 Norlenex 内置的打印机驱动名称列表（可以增添打印机驱动列表）
        /// </summary>
        /// <returns>打印机驱动名称列表</returns>
        public static List<string> GetNorlenexPrinterDriverNames()
        {
            // Drops blank entries, then duplicates as judged by StringIgnoreCaseComparer. The
            // result is a new list on every call.
            return new List<string> { "DR-810", "DP808", "C51DC", "C52DC", "C56DC", "PT-112DC", "PT-50DC", "PT-51DC", "PT-66DC", "PT-68DC",
                 "PT-80DC", "PT-82DC", "PT20", "Q20", "PT26", "PT801" , "T-168","T3280"}.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(new StringIgnoreCaseComparer()).ToList();
        }

        /// <summary>
        /// 获取系统已安装的打印机驱动名称列表
        /// </summary>
        /// <returns>已安装的打印机驱动名称列表</returns>
        public static List<string> GetInstalledPrinterDriverNames()
        {
            // Every failure is logged rather than thrown, so callers get whatever names were
            // collected before the error, possibly an empty list.
            var names = new List<string>();
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // Linux 实现：通过 lpstat 命令获取已安装打印机
                    using (var process = new System.Diagnostics.Process())
                    {
                        process.StartInfo = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "lpstat",
                            Arguments = "-v",
                            RedirectStandardOutput = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };

                        process.Start();
                        var output = process.StandardOutput.ReadToEnd();
                        // The output has already been read to the end, so this wait only bounds
                        // how long to wait for lpstat to exit. The exit code is not checked, and
                        // any lines read are parsed.
                        process.WaitForExit(5000);
                        // Splits on newlines only, dropping empty lines. A trailing carriage
                        // return would stay on a line, but the name is taken from before the first
                        // colon.
                        var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var line in lines)
                        {
                            // Only lines that start with "device for " are used. The name ends at
                            // the first colon (the device URI after it has its own); it is trimmed
                            // before it is added.
                            var match = Regex.Match(line, @"^device for (.+?):");
                            if (match.Success)
                            {
                                names.Add(match.Groups[1].Value.Trim());
                            }
                        }

                    }
                }
                else
                {
                    // Windows 实现：使用 System.Drawing.Printing
                    foreach (string printerName in PrinterSettings.InstalledPrinters)
                    {
                        // Blank names from the system list are skipped; other names are kept
                        // exactly as given, without trimming.
                        if (!string.IsNullOrWhiteSpace(printerName))
                        {
                            names.Add(printerName);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error: {ex}");
            }

            return names;
        }
        /// <summary>
        /// The driver series gets a PrinterDriverSeries built with false as its second argument;
        /// every other series type goes to the base manager.
        /// </summary>
        public override PrinterSeries GetPrinterSeries(PrinterSeriesType printerSeriesType, string printerName)
        {
            if (printerSeriesType == PrinterSeriesType.DriverSeries)
            {
                return new PrinterDriverSeries(printerName, false);
            }
            else
                return base.GetPrinterSeries(printerSeriesType, printerName);
        }

        /// <summary>
        /// 获取打印机驱动 
        /// </summary>
        /// <returns></returns>
        public override List<IPrinter> GetPrinters()
        {
            // The count is only logged here; an empty result still goes on to produce an empty
            // printer list.
            var lstInstalledPrinters = GetInstalledPrinterDriverNames();
            if (lstInstalledPrinters == null || lstInstalledPrinters.Count == 0)
            {
                Log.Debug(message: "未获取到打印机驱动列表");
            }
            else
            {
                Log.Debug(message: "获取到的打印机驱动数量：" + lstInstalledPrinters.Count);
            }

            List<string> allPrinters = new List<string>();
            if (lstInstalledPrinters != null)
            {
                allPrinters.AddRange(lstInstalledPrinters);
            }


            // Names differing only in case collapse to the first one seen, compared with
            // StringIgnoreCaseComparer.
            allPrinters = allPrinters.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(new StringIgnoreCaseComparer()).ToList();

            // GetPrintersByNames returns null only for null input, which cannot happen here. The
            // null check keeps the contract that GetPrinters never returns null.
            var list = GetPrintersByNames(allPrinters);
            if (list == null)
            {
                list = new List<IPrinter>();
            }
            return list;
        }

        /// <summary>
        /// 获取打印机驱动 
        /// </summary>
        /// <returns></returns>
        public static List<IPrinter> GetPrintersByNames(List<string> printerNames)
        {
            // A null list gives null, not an empty list; GetPrinters turns that null into an empty
            // list.
            if (printerNames == null)
            {
                return null;
            }

            List<IPrinter> list = new List<IPrinter>();
            foreach (string name in printerNames)
            {
                // Names starting with "pt-3100p", in any case, are left out of the result
                // entirely.
                if (IsPT_3100P(name))//去掉PT-3100P
                {
                    continue;
                }
                PrinterDriver printer = null;
                // Every name becomes a plain PrinterDriver, whose IsNorlenexPrinter is false. Here
                // the sort therefore orders only by prefix and name.
                printer = new PrinterDriver(name);
                list.Add(printer);
            }
            list.Sort(SortComparison);
            return list;
        }

        /// <summary>
        /// 打印机的排序规则
        /// Norlenex 打印机在前面，其他的打印机在后面
        /// 相同时如果以 Pt 开头的打印机在前面，否则按照字母的顺序排列
        /// </summary>
        public static Comparison<IPrinter> SortComparison
        {
            get
            {
                // Norlenex printers come first, then names starting with "pt" in any case, then
                // the rest. Within each group names are ordered by string.CompareTo, which uses
                // the current culture. For example, Zebra, pt20 and Alpha sort as pt20, Alpha,
                // Zebra.
                return (p1, p2) =>
                {
                    if (p1.IsNorlenexPrinter && !p2.IsNorlenexPrinter)
                    {
                        return -1;
                    }
                    if (!p1.IsNorlenexPrinter && p2.IsNorlenexPrinter)
                    {
                        return 1;
                    }
                    if (p1.Name.ToLower().StartsWith("pt") && !p2.Name.ToLower().StartsWith("pt"))
                    {
                        return -1;
                    }
                    if (!p1.Name.ToLower().StartsWith("pt") && p2.Name.ToLower().StartsWith("pt"))
                    {
                        return 1;
                    }
                    return p1.Name.CompareTo(p2.Name);
                };

            }
        }
        /// <summary>
        /// Like most tests below, this lowercases the name and checks a prefix, so "PT20DC" and
        /// "Q20-x" both match. A null name throws.
        /// </summary>
        public static bool IsPT20DC(string name)
        {
            return name.ToLower().StartsWith("pt20") || name.ToLower().StartsWith("q20");
        }

        public static bool IsPT26DC(string name)
        {
            return name.ToLower().StartsWith("pt26");
        }

        public static bool IsPT_66DC(string name)
        {
            return name.ToLower().StartsWith("pt-66dc");
        }

        public static bool IsPT_3100P(string name)
        {
            return name.ToLower().StartsWith("pt-3100p");
        }

        public static bool IsBarcodeSeries(string name)
        {
            return name.ToLower().Contains("norlenex ts600") ||
                name.ToLower().Contains("norlenex tr600") ||
                name.ToLower().Contains("norlenex tr602");
        }

        /// <summary>
        /// Spaces and hyphens are removed first, so "PT-86 A" becomes "PT86A" and then matches
        /// "pt86". The first check is case-sensitive and matches only that exact uppercase text.
        /// </summary>
        public static bool IsPt86(string name)
        {
            name = name.Replace(" ", "").Replace("-", "");

            return name.Contains("4BARCODE4B2034PA") || name.ToLower().Contains("pt86");
        }

        public static bool IsPT_80DC(string name)
        {
            return name.ToLower().StartsWith("pt-80dc");
        }
        public static bool IsPT_68DC(string name)
        {
            return name.ToLower().StartsWith("pt-68dc");
        }

        public static bool IsPT_82DC(string name)
        {
            return name.ToLower().StartsWith("pt-82dc");
        }
        public static bool IsPT_112DC(string name)
        {
            return name.ToLower().StartsWith("pt-112dc");
        }
        public static bool IsPT801(string name)
        {
            return name.ToLower().StartsWith("pt801");
        }
        public static bool IsC51DC(string name)
        {
            return name.ToLower().StartsWith("c51dc");
        }

        public static bool IsC52DC(string name)
        {
            return name.ToLower().StartsWith("c52dc");
        }
        public static bool IsC56DC(string name)
        {
            return name.ToLower().StartsWith("c56dc");
        }
        public static bool IsPT_51DC(string name)
        {
            return name.ToLower().StartsWith("pt-51dc");
        }

        public static bool IsPT_50DC(string name)
        {
            return name.ToLower().StartsWith("pt-50dc");
        }
        public static bool IsT168(string name)
        {
            return name.ToLower().StartsWith("t-168") || name.ToLower().StartsWith("t168");
        }

        public static bool IsDP808(string name)
        {
            return name.ToLower().StartsWith("dp-808") || name.ToLower().StartsWith("dp808");
        }

        /// <summary>
        /// True when the lowercased name contains any one of the listed substrings. Matching
        /// anywhere in the name also covers the prefix case.
        /// </summary>
        public static bool IsTR600C(string name)
        {
            return name.ToLower().Contains("tr600c") ||
                  name.ToLower().StartsWith("tr600c") ||
                   name.ToLower().Contains("tr602") ||
                   name.ToLower().Contains("norlenex ts600") ||
                   name.ToLower().Contains("norlenex tr600");

        }
        public static bool IsT3280(string name)
        {
            return name.ToLower().StartsWith("t-3280") || name.ToLower().StartsWith("t3280");
        }

        /// <summary>
        /// 运行 printui.dll 命令
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="argument">参数</param>
        /// <returns>运行结果</returns>
        static bool RunPrintUI(string printerName, string argument)
        {
            // The printer name is wrapped in double quotes on the rundll32 command line, so a name
            // containing a quote is refused before anything is started.
            if (printerName.Contains("\""))
            {
                return false;
            }
            try
            {
                using (var printUIProcess = new System.Diagnostics.Process())
                {

                    // The command becomes `printui.dll,PrintUIEntry /n "name" ` followed by the
                    // caller's switch, such as /e or /p.
                    argument = "printui.dll,PrintUIEntry /n \"" + printerName + "\" " + argument;
                    printUIProcess.StartInfo = new System.Diagnostics.ProcessStartInfo("rundll32.exe", argument);
                    if (!printUIProcess.Start())
                    {
                        return false;
                    }
                    // Returns whether the launched process reached an idle input state within 60
                    // seconds. Exceptions from starting or waiting are logged and give false.
                    return printUIProcess.WaitForInputIdle(60000);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return false;
            }
        }

        /// <summary>
        /// 显示打印机设置对话框
        /// </summary>
        /// <param name="printerSettings">打印机设置</param>
        /// <param name="parentWindow">打印机窗口</param>
        /// <returns>是否改变了打印机驱动属性</returns>
        public static bool EditPrinterSettings(Window parentWindow, PrinterSettings printerSettings)
        {
            return true;
        }

        /// <summary>
        /// 加载打印设置
        /// </summary>
        /// <param name="printerSettings">打印机设置</param>
        public static void LoadSettings(PrinterSettings printerSettings)
        {
        }

        /// <summary>
        /// 显示打印机设置对话框
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <returns>设置打印机设置对话框是否成功创建</returns>
        public static bool ShowPrinterSettingDalog(string printerName)
        {
            // A null or empty name returns false without starting anything. Otherwise printui is
            // run with the /e switch.
            if (string.IsNullOrEmpty(printerName))
            {
                return false;
            }
            return RunPrintUI(printerName, "/e");
        }

        /// <summary>
        /// 显示标准的高级打印机设置页面。此页面由打印机驱动程序提供，特定于在调用时为驱动程序选择的设置。 该命令要求将打印机连接到计算机
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <returns>PrinterProperties 对话框是否成功创建</returns>
        public static bool PrinterProperties(string printerName)
        {
            // Same guard as ShowPrinterSettingDalog, but with the /p switch.
            if (string.IsNullOrEmpty(printerName))
            {
                return false;
            }
            return RunPrintUI(printerName, "/p");
        }

        /// <summary>
        /// 获取打印机图标
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <returns>目标打印机驱动图标</returns>
        public static Bitmap GetPrinterIcon(string printerName)
        {
            // printerName is not used. Fixed icon-theme paths are tried in order and the first
            // existing file is loaded; otherwise the bundled default is used. Any exception gives
            // null, which makes PrinterDriver.GetIconSource fall back to its own bundled image.
            try
            {

                var iconPaths = new[] {
            "/usr/share/icons/gnome/48x48/devices/printer.png",
            "/usr/share/icons/Adwaita/48x48/devices/printer.png",
            "/usr/share/icons/hicolor/48x48/devices/printer.png",
             "/usr/share/icons/breeze/devices/48/printer.png"
      
            };
                foreach (var iconPath in iconPaths)
                {
                    if (System.IO.File.Exists(iconPath))
                    {
                        return new Avalonia.Media.Imaging.Bitmap(iconPath);
                    }
                }

                return GetDefaultPrinterIcon();
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static Bitmap GetDefaultPrinterIcon()
        {

            // The using declaration disposes the asset stream when the method returns, after the
            // bitmap has been built from it.
            using var stream = Avalonia.Platform.AssetLoader.Open(
                                       new Uri("avares://YourAssembly/Assets/default-printer.png"));
            return new Avalonia.Media.Imaging.Bitmap(stream);

        }
    }
}
