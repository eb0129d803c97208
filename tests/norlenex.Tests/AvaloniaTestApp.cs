using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(norlenex.Tests.AvaloniaTestApp))]
// One test at a time: the headless tests share one UI thread, and a test that runs the UI's jobs
// while it waits would run another test's body inside its own (the editor's state is the process's).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("norlenex.Tests.PrintViews.UsbStandInLast", "norlenex.Tests")]

namespace norlenex.Tests
{
    /// <summary>
    /// The Avalonia application [AvaloniaFact] tests run in: headless, drawing with Skia, so
    /// controls render to real pixels.
    /// </summary>
    public class AvaloniaTestApp : Application
    {
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<AvaloniaTestApp>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
