/*
 * Starts the desktop editor. It registers code-page encodings, rewrites file arguments into
 * absolute paths and moves the working directory to the application folder. A single-instance
 * manager then decides the path: a later launch forwards its arguments to the running instance and
 * exits, while the first instance passes the manager to App, starts its server and runs Avalonia.
 * Managed file dialogs are set up so their windows center over their owner. The manager is
 * disposed however Main ends.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Dialogs;
using Avalonia.Logging;
using Avalonia.ReactiveUI;
using norlenex.Editor.Services;
using norlenex.Util;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace norlenex.Editor;

sealed class Program
{
    /// <summary>
    /// Kept static so the finally block can dispose it; it is set to null after every dispose so it
    /// is never disposed twice.
    /// </summary>
    static SingleInstanceManager? _singleInstance;

    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            // Makes legacy code-page encodings available through Encoding.GetEncoding, since .NET
            // Core ships only a few encodings built in.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Runs before the instance check, so forwarded paths are absolute and do not depend on
            // this process's working directory.
            NormalizeOpenFileArgs(args);
            // Must follow normalization, because relative arguments have to resolve against the
            // launch directory, not the application folder.
            FixCurrentDirectory();

            _singleInstance = new SingleInstanceManager();
            if (!_singleInstance.IsFirstInstance)
            {
                Console.WriteLine(
                    SingleInstanceManager.TryNotifyRunningInstance(args)
                        ? "Another instance is running; forwarded args and exiting."
                        : "Another instance is running; failed to forward args."
                );
                // Disposed and nulled here, so the finally block has nothing left to release.
                _singleInstance.Dispose();
                _singleInstance = null;
                return;
            }

            App.SingleInstance = _singleInstance;
            _singleInstance.StartServer();

            // Blocks until the application exits; the finally block then releases the manager.
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        catch (Exception e)
        {
            // Startup errors are logged rather than rethrown, so the process ends without an
            // unhandled exception.
            Log.Error("Error: " + e.Message);
            Log.Error(e.StackTrace);
        }
        finally
        {
            _singleInstance?.Dispose();
            _singleInstance = null;
        }
    }

    /// <summary>
    /// Normalize CLI file arguments to absolute paths.
    /// </summary>
    private static void NormalizeOpenFileArgs(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            return;
        }

        for (var i = 0; i < args.Length; i++)
        {
            var raw = args[i];
            // Blank arguments and arguments starting with '-' are treated as non-paths and left
            // unchanged.
            if (string.IsNullOrWhiteSpace(raw) || raw.StartsWith('-'))
            {
                continue;
            }

            try
            {
                var candidate = raw;
                if (candidate.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    candidate = new Uri(candidate).LocalPath;
                }

                // Relative paths resolve against the directory the program was launched from; for
                // example, notes.txt launched in /work becomes /work/notes.txt.
                args[i] = Path.GetFullPath(candidate);
            }
            catch (Exception e)
            {
                // On failure, the argument keeps its original text.
                Console.WriteLine("Failed to normalize open-file arg '" + args[i] + "': " + e.Message);
            }
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .UseManagedSystemDialogs()
            .AfterSetup(_ => RegisterCenteredManagedFileDialogOptions())
            .WithInterFont()
            .UseReactiveUI()
            .LogToTrace();

    /// <summary>
    /// Binds a constant ManagedFileDialogOptions in Avalonia's locator unless one is already
    /// registered. Any step that cannot find its type, property or method returns quietly, which
    /// leaves the default dialog options in place.
    /// </summary>
    private static void RegisterCenteredManagedFileDialogOptions()
    {
        // The Avalonia service locator is not public, so the options are registered via reflection.
        var locatorType = AppDomain.CurrentDomain
            .GetAssemblies()
            .Select(a => a.GetType("Avalonia.AvaloniaLocator"))
            .FirstOrDefault(t => t != null);

        if (locatorType == null)
        {
            return;
        }

        // The read-only locator is checked first, so options registered elsewhere are not
        // overwritten.
        var currentLocator = locatorType.GetProperty("Current", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
        if (currentLocator != null)
        {
            var getServiceMi = currentLocator.GetType().GetMethod("GetService", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Type) }, null);
            var existing = getServiceMi?.Invoke(currentLocator, new object[] { typeof(ManagedFileDialogOptions) });
            if (existing != null)
            {
                return;
            }
        }

        var mutableLocator = locatorType.GetProperty("CurrentMutable", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
        if (mutableLocator == null)
        {
            return;
        }

        var bindMiGeneric = locatorType.GetMethod("Bind", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (bindMiGeneric == null)
        {
            return;
        }

        // Bind is closed over the options type and invoked on the mutable locator; the builder it
        // returns completes the registration.
        var bindMi = bindMiGeneric.MakeGenericMethod(typeof(ManagedFileDialogOptions));
        var builder = bindMi.Invoke(mutableLocator, null);
        if (builder == null)
        {
            return;
        }

        // The factory supplies the window that hosts the dialog; CenterOwner places that window
        // over the window that opened it.
        var managedOptions = new ManagedFileDialogOptions
        {
            ContentRootFactory = () => new Window { WindowStartupLocation = WindowStartupLocation.CenterOwner },
        };

        // Builder type is BindingBuilder<ManagedFileDialogOptions>; call ToConstant<ManagedFileDialogOptions>(...).
        var toConstant = builder.GetType()
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == "ToConstant" && m.IsGenericMethodDefinition);

        // If no generic ToConstant is found, nothing is registered.
        toConstant?.MakeGenericMethod(typeof(ManagedFileDialogOptions)).Invoke(builder, new object[] { managedOptions });
    }

    /// <summary>
    /// Fix the current directory to the base directory of the application.
    /// </summary>
    static void FixCurrentDirectory()
    {
        try
        {
            // Set current directory to the application's base directory
            var baseDir = AppContext.BaseDirectory;
            // The base directory is used only when it is set and exists on disk.
            if (!string.IsNullOrEmpty(baseDir) && Directory.Exists(baseDir))
            {
                Directory.SetCurrentDirectory(baseDir);
            }

            // Fall back to the temp directory if the current directory does not exist
            var currentDir = Environment.CurrentDirectory;
            Console.WriteLine($"Current directory: {currentDir}");

            // Whatever the outcome above, a current directory that does not exist is replaced by
            // the temp directory.
            if (!Directory.Exists(currentDir))
            {
                var tempDir = Path.GetTempPath();
                Directory.SetCurrentDirectory(tempDir);
                Console.WriteLine($"Set current directory to: {tempDir}");
            }
        }
        catch (Exception e)
        {
            // Failures here are only logged, and startup continues in whatever directory is
            // current.
            Console.WriteLine($"Failed to set current directory: {e.Message}");
            Log.Error("Error: " + e.Message);
        }
    }
}
