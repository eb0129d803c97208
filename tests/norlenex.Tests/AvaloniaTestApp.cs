using Avalonia;
using Avalonia.Headless;
using Avalonia.Media;
using Avalonia.Platform;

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

        /// <summary>
        /// Each test application gets a font manager of its own, which the headless session
        /// disposes after its test. The editor's worker threads look resources up and lay text out
        /// between two tests too: a font manager made then was the session's, and every later test
        /// used it after the first of them had disposed it ("fonts:SystemFonts" not found, so
        /// nothing was measured or laid out again). The services' locator is internal.
        /// </summary>
        public override void RegisterServices()
        {
            base.RegisterServices();
            var locator = typeof(AvaloniaObject).Assembly.GetType("Avalonia.AvaloniaLocator")!;
            var services = locator.GetProperty("CurrentMutable")!.GetValue(null)!;
            var fonts = new FontManager((IFontManagerImpl)services.GetType().GetMethod("GetService")!.Invoke(services, new object[] { typeof(IFontManagerImpl) })!);
            var binding = services.GetType().GetMethod("Bind")!.MakeGenericMethod(typeof(FontManager)).Invoke(services, null)!;
            binding.GetType().GetMethod("ToConstant")!.MakeGenericMethod(typeof(FontManager)).Invoke(binding, new object[] { fonts });
        }
    }
}
