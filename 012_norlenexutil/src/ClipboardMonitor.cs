/*
 * Watches the system clipboard by running an external command-line tool. Whenever that tool writes
 * a line to standard output, it raises ContentChanged with freshly read clipboard data. The
 * constructor picks the tool from XDG_SESSION_TYPE (wl-paste on Wayland, xclip otherwise) and
 * starts it at once. The clipboard used for the actual read is captured once, and only on Linux.
 * Dispose kills the tool's process tree.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace norlenex.util
{
    public sealed class ClipboardMonitor : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and never replaced; while it is null (any non-Linux OS, or
        /// no main window yet), every output line from the watcher is ignored.
        /// </summary>
        private readonly IClipboard? _clipboard;
        private readonly bool _isWayland;
        private readonly Process? _watchProc;
        private bool _disposed;

        public event Action<Avalonia.Input.IAsyncDataTransfer?>? ContentChanged;

        public ClipboardMonitor()
        {
            // Linux 上通过 Avalonia 的 Clipboard 仅作为兜底
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _clipboard = GetClipboard();
            }

            // A null variable or any value other than "wayland" (case-insensitive), e.g. "x11",
            // selects the X11 path.
            _isWayland = Environment.GetEnvironmentVariable("XDG_SESSION_TYPE")
                              ?.Equals("wayland", StringComparison.OrdinalIgnoreCase) == true;

            // The watcher is started regardless of OS; Process.Start throws if the tool's
            // executable cannot be found, so construction fails in that case.
            _watchProc = _isWayland ? StartWaylandWatcher()
                                    : StartX11Watcher();
        }

        private IClipboard? GetClipboard()
        {
            // Returns null unless the app uses the classic desktop lifetime and already has a main
            // window.
            if (global::Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
                return null;

            return lifetime.MainWindow?.Clipboard;
        }

        // ---------- Wayland: wl-paste --watch ----------
        private Process StartWaylandWatcher()
        {
            var psi = new ProcessStartInfo
            {
                FileName = "wl-paste",          // 确保已安装 wl-clipboard
                Arguments = "--watch --list",   // 变动时输出目标类型列表
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            var p = new Process { StartInfo = psi, EnableRaisingEvents = true };

            // Any non-empty line counts as a change signal; its content is not parsed. The
            // clipboard read is dispatched to the UI thread through InvokeAsync and its result
            // awaited. Exceptions are caught here because this async lambda returns void, so
            // nothing else would observe them.
            p.OutputDataReceived += async (_, e) =>
            {
                if (string.IsNullOrEmpty(e.Data) || _clipboard == null) return;
                try
                {
                    var data = await Dispatcher.UIThread.InvokeAsync(() => _clipboard.TryGetDataAsync());
                    ContentChanged?.Invoke(data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[wl-paste] {ex.Message}");
                }
            };
            p.ErrorDataReceived += (_, e) => Console.WriteLine($"[wl-paste] {e.Data}");


            p.Start();
            // Starts asynchronous line reading of standard output, which is what fires
            // OutputDataReceived.
            p.BeginOutputReadLine();
            return p;
        }

        // ---------- X11: xclip -i -selection clipboard -t TARGETS ----------
        private Process StartX11Watcher()
        {
            var psi = new ProcessStartInfo
            {
                FileName = "xclip",   // 需要安装 xclip
                Arguments = "-in -selection clipboard -t TARGETS",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            var p = new Process { StartInfo = psi, EnableRaisingEvents = true };

            // Same handling as the Wayland watcher: any non-empty line triggers a UI-thread
            // clipboard read followed by ContentChanged.
            p.OutputDataReceived += async (_, e) =>
            {
                if (string.IsNullOrEmpty(e.Data) || _clipboard == null) return;
                try
                {
                    var data = await Dispatcher.UIThread.InvokeAsync(() => _clipboard.TryGetDataAsync());
                    ContentChanged?.Invoke(data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[xclip] {ex.Message}");
                }
            };
            p.ErrorDataReceived += (_, e) => Console.WriteLine($"[xclip] {e.Data}");
            p.Start();
            p.BeginOutputReadLine();
            return p;
        }


        public void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops; Kill(true) ends the whole process
            // tree before the Process object is released.
            if (_disposed) return;
            _disposed = true;
            _watchProc?.Kill(true);
            _watchProc?.Dispose();
        }
    }
}
