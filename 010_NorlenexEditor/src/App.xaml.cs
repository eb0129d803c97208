/*
 * Starts the desktop editor: it builds and starts a hosted dependency-injection container, shows a
 * splash window, and then, on the UI thread, resolves the app view model and main window to
 * replace the splash. Label file paths come from the command line or are forwarded from a second
 * launch through SingleInstance. They are filtered into the shared static PendingOpenFiles list
 * and later drained by ProcessPendingOpenFiles, which opens each one through
 * AppViewModel.Instance. At startup, paths are queued before the main window exists and drained
 * after it is shown. Second-instance activation retries until a main window exists. Unhandled
 * exceptions on the UI thread and other threads are logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using norlenex.Editor.Common;
using norlenex.Editor.Services;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Options;
using norlenex.Editor.Views;
using System.Threading.Tasks;
using norlenex.Editor.Converters;
using norlenex.Util;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Created and started in OnFrameworkInitializationCompleted; its Services become the static
    /// ServiceProvider.
    /// </summary>
    private IHost? _host;
    /// <summary>关联的文件扩展名（不含点），用于双击打开标签文件 / Associated file extension (without dot) for opening label files</summary>
    public static readonly string FileClass = "pl";


    /// <summary>启动时记录的 args 队列，UIThread 就绪后处理 / Queued open-file paths collected from CLI args, consumed once UIThread is ready</summary>
    public static readonly List<string> PendingOpenFiles = new();

    /// <summary>全局服务提供者 / Global service provider</summary>
    public static IServiceProvider? ServiceProvider { get; private set; }

    /// <summary>单实例管理器引用，用于退出时释放资源 / SingleInstanceManager reference, used for cleanup on exit</summary>
    public static SingleInstanceManager? SingleInstance { get; set; }

    public override void Initialize()
    {
        // Loads this application's XAML before the element templates and the Fluent theme are
        // added on top of it.
        AvaloniaXamlLoader.Load(this);
        // The document element views the App files build (App.ElementTemplateRegistration).
        AddElementTemplates();

        // 确保应用程序使用现代主题
        Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // 应用启动入口：初始化全局异常处理器与依赖注入容器
        PopupDeactivationCloseFix.Initialize();
        // UI-thread exceptions can be marked handled so the dispatcher keeps running, while the
        // AppDomain hook below can only log.
        Avalonia.Threading.Dispatcher.UIThread.UnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // 构建并启动依赖注入容器（Microsoft.Extensions.Hosting）
        _host = CreateHostBuilder().Build();
        // Blocks until the host's services have started, so that ServiceProvider is usable by
        // everything after this point.
        _host.StartAsync().GetAwaiter().GetResult();

        // 保存服务提供者以供全局访问
        ServiceProvider = _host.Services;

        // Only the classic desktop lifetime gets a main window; under any other lifetime only the
        // host is started.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The host's console lifetime takes SIGTERM and Ctrl+C from the runtime and only asks
            // the application to stop: the main window is closed then, as by its close button.
            ServiceProvider.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(() =>
                Avalonia.Threading.Dispatcher.UIThread.Post(() => desktop.MainWindow?.Close()));

            // 收集启动参数中的文件路径并保存，等 UIThread 就绪后再处理打开逻辑
            CollectPendingOpenFiles(desktop.Args);

            // When no single-instance manager was assigned, paths from later launches never reach
            // this process.
            if (SingleInstance != null)
            {
                SingleInstance.SecondInstanceActivated += OnSecondInstanceActivated;
                // Unsubscribes on exit so the manager no longer calls into the app while it shuts
                // down.
                desktop.Exit += (_, _) =>
                {
                    if (SingleInstance != null) // re-check at event time, not closure creation
                        SingleInstance.SecondInstanceActivated -= OnSecondInstanceActivated;
                };
            }

            // 创建并显示启动画面
            var splash = new SplashWindow();
            splash.Show();

            // 在后台线程执行耗时的资源加载与初始化，保持 UI 响应
            _ = Task.Run(async () =>
            {
                try
                {
                    // Window work must run on the UI thread, so the background task hands it
                    // straight back through InvokeAsync; the queued work runs after this method
                    // returns, which lets the splash appear first.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        try
                        {
                            DisableAvaloniaDataAnnotationValidation();
                            Log.Debug("Resolving AppViewModel...");
                            var vm = ServiceProvider.GetRequiredService<AppViewModel>();
                            
                            // 使用 ViewModel 中的逻辑进行初始化
                            AppViewModel.Initialize(FileClass);

                            Log.Debug("Creating MainWindow...");
                            // MainWindow is a container singleton, so this is the same instance
                            // that the later Current.ApplicationLifetime lookups return.
                            desktop.MainWindow = ServiceProvider.GetRequiredService<MainWindow>();
                            desktop.MainWindow.DataContext = vm;
                            Log.Debug("Showing MainWindow...");
                            desktop.MainWindow.Show();
                            desktop.MainWindow.Activate();
                            Log.Debug("MainWindow shown.");

                            // Files queued from the launch arguments are opened only once the main
                            // window is shown.
                            SchedulePendingOpenFiles(desktop.MainWindow);
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Startup failed while opening MainWindow: {ex}");
                            // Rethrowing lets the awaited InvokeAsync fault, so the outer catch
                            // logs the failure after the finally block has closed the splash.
                            throw;
                        }
                        finally
                        {
                            try { splash.Close(); }
                            catch (Exception ex) { Log.Error($"Failed to close splash: {ex}"); }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error($"Startup Task.Run failed: {ex}");
                    // Closes the splash again in case the failure happened outside the inner
                    // block; the empty catch absorbs an error from closing it twice.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        try { splash.Close(); }
                        catch { }
                    });
                }
            });
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static void OnSecondInstanceActivated(string[] args)
    {
        try
        {
            Log.Debug("OnSecondInstanceActivated args=" + string.Join(" | ", args ?? Array.Empty<string>()));
            CollectPendingOpenFiles(args);
            // Thirty retries spaced 100 ms apart give the main window about three seconds to
            // appear; after that the files stay queued for the startup scheduling to drain.
            ActivateAndOpenPendingFiles(retryCount: 30);
        }
        catch (Exception ex)
        {
            Log.Error($"OnSecondInstanceActivated failed: {ex}");
        }
    }

    /// <summary>第二实例激活时，提示主实例打开文件；MainWindow 可能仍在加载，因此延后重试。</summary>
    private static void ActivateAndOpenPendingFiles(int retryCount)
    {
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                if (mainWindow is null)
                {
                    if (retryCount > 0)
                    {
                        // The delay's continuation runs on the thread pool, but the recursive call
                        // posts back to the UI thread, so the MainWindow lookup stays there; the
                        // count goes 30, 29, and so on down to 0, then stops.
                        _ = Task.Delay(100).ContinueWith(_ => ActivateAndOpenPendingFiles(retryCount - 1));
                    }
                    return;
                }

                RaiseMainWindow(mainWindow);
                ProcessPendingOpenFiles();
            }
            catch (Exception ex)
            {
                Log.Error($"ActivateAndOpenPendingFiles failed: {ex}");
            }
        });
    }

    private static void RaiseMainWindow(Avalonia.Controls.Window mainWindow)
    {
        // Show brings back a hidden window before its minimized state is restored.
        mainWindow.Show();
        if (mainWindow.WindowState == Avalonia.Controls.WindowState.Minimized)
        {
            mainWindow.WindowState = Avalonia.Controls.WindowState.Normal;
        }

        // Setting Topmost to true and then false pushes the window in front of other applications
        // for the activation and then returns it to normal stacking.
        mainWindow.Topmost = true;
        mainWindow.Activate();
        mainWindow.Focus();
        mainWindow.Topmost = false;
    }

    private static void SchedulePendingOpenFiles(Avalonia.Controls.Window mainWindow)
    {
        // With nothing queued the method returns early, so the window is not maximized on that
        // path.
        if (mainWindow is null || PendingOpenFiles.Count == 0)
        {
            return;
        }

        // The two nested posts, first at Loaded and then at Background priority, delay opening
        // until the new window has loaded and higher-priority work has drained.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    ProcessPendingOpenFiles();

                    if (mainWindow.WindowState == Avalonia.Controls.WindowState.Minimized)
                    {
                        mainWindow.WindowState = Avalonia.Controls.WindowState.Normal;
                    }

                    mainWindow.Activate();

                    // 再次通过窗口状态切换重新应用前台提升，避免首个窗口已显示时焦点被系统/代理抢走。
                    mainWindow.WindowState = Avalonia.Controls.WindowState.Maximized;
                }
                catch (Exception ex)
                {
                    Log.Error($"SchedulePendingOpenFiles failed: {ex}");
                }
            }, Avalonia.Threading.DispatcherPriority.Background);
        }, Avalonia.Threading.DispatcherPriority.Loaded);
    }

    private static void CollectPendingOpenFiles(string[] args)
    {
        // Forwarded arguments from a second instance may be null.
        if (args is null || args.Length == 0)
        {
            return;
        }

        var expectedExtension = "." + FileClass;
        foreach (var raw in args)
        {
            // Arguments starting with '-' are treated as options and skipped.
            if (string.IsNullOrWhiteSpace(raw) || raw.StartsWith('-'))
            {
                continue;
            }

            try
            {
                // Strips surrounding whitespace, a leading U+FEFF byte-order mark and enclosing
                // quotes, so "\"C:\\a\\b.pl\"" becomes C:\a\b.pl.
                var candidate = raw.Trim().TrimStart('\uFEFF').Trim('"');
                if (candidate.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    candidate = new Uri(candidate).LocalPath;
                }

                // Relative paths resolve against this process's current directory, including paths
                // forwarded from another instance.
                candidate = Path.GetFullPath(candidate);

                if (!File.Exists(candidate))
                {
                    Log.Debug("Pending open file does not exist: " + candidate);
                    continue;
                }

                // The extension match ignores case, so B.PL is accepted, while b.pl.bak is
                // rejected because GetExtension returns ".bak".
                if (!string.Equals(Path.GetExtension(candidate), expectedExtension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The duplicate check ignores case, so a file given twice, in any casing, is
                // queued once.
                if (!PendingOpenFiles.Contains(candidate, StringComparer.OrdinalIgnoreCase))
                {
                    PendingOpenFiles.Add(candidate);
                    Log.Debug("Queued pending open file: " + candidate);
                }
            }
            catch (Exception ex)
            {
                // A malformed URI or an invalid path drops only that argument; the loop continues
                // with the rest.
                Log.Error($"Failed to collect pending open file '{raw}': {ex}");
            }
        }
    }

    private static void ProcessPendingOpenFiles()
    {
        if (PendingOpenFiles.Count == 0)
        {
            return;
        }

        // Copying and then clearing before opening means a file that fails to open is not retried,
        // and any entries added during the loop wait for the next drain.
        var files = PendingOpenFiles.ToList();
        PendingOpenFiles.Clear();
        foreach (var file in files)
        {
            try
            {
                Log.Debug("Opening pending label file: " + file);

                AppViewModel.Instance.OpenLabel(file, false);
                Log.Debug("Opened pending label file: " + file);
            }
            catch (Exception ex)
            {
                // A failure on one file is logged and the remaining files are still opened.
                Log.Error($"Failed to open pending label file '{file}': {ex}");
            }
        }
    }
    void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // 记录非 UI 线程发生的未处理异常 / Record unhandled exceptions on non-UI threads
        var ex = e.ExceptionObject as Exception;
        // ExceptionObject may not be an Exception; ex is then null and only the suffix text is
        // logged.
        Log.Error($"{ex}, 应用程序出现未处理异常");
    }

    private void OnDispatcherUnhandledException(object? sender, Avalonia.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // 捕获 UI 线程未处理异常并记录 / Capture and log unhandled UI thread exceptions
        Log.Error($"{e.Exception}, 应用程序出现未，处理异常");

        // 仅在状态安全时标记为已处理，避免吞异常导致未知状态
        if (IsAppStateSafe())
        {
            // Marking the exception handled keeps the dispatcher running instead of letting it
            // propagate.
            e.Handled = true;
        }
    }

    /// <summary>
    /// 检查应用程序状态是否安全，可以继续运行
    /// </summary>
    private bool IsAppStateSafe()
    {
        try
        {
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void DisableAvaloniaDataAnnotationValidation()
    {
    }

    /// <summary>
    /// 构建并返回主托管（DI 容器）主机。
    /// </summary>
    static IHostBuilder CreateHostBuilder() =>
        Host.CreateDefaultBuilder()
            .ConfigureServices((context, services) =>
            {
                // 注册服务到依赖注入容器 / Register services into DI container
                services.AddSingleton<IFileDialogService, FileDialogService>();
                // These view models are registered as singletons, so every resolution shares one
                // instance for the host's lifetime.
                services.AddSingleton<LocalFilesManagerViewModel>();
                services.AddSingleton<CloudFilesViewModel>();

                // 行业模板对话框视图模型
                services.AddSingleton<IndustryTemplatDialogViewModel>();
                // 视图模型和视图
                services.AddSingleton<AppViewModel>();
                services.AddSingleton<MainWindow>();
            });
}
