using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(norlenex.Tests.AvaloniaTestApp))]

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
