/*
 * Reports the Windows version from Environment.OSVersion and the display DPI of WPF visuals.
 */
using Utils.PInvoke;
using System;
using System.Windows;
using System.Windows.Media;

namespace Utils
{

    public static class SystemUtil
    {
        public static bool IsNoLowerThanWindow10()
        {
            var os = Environment.OSVersion.Version;
            // True for version 6.2 and above, so any later major version also passes.
            if (os.Major > 6 || (os.Major == 6 && os.Minor >= 2))
            {
                return true;
            }

            return false;
        }

        public static bool IsXp()
        {
            return Environment.OSVersion.Version.Major < 6;
        }

        public static Point GetDpiFromVisual(Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);

            double dpiX = 96;
            double dpiY = 96;
            if (source != null && source.CompositionTarget != null)
            {
                // TransformToDevice scales device-independent units to pixels; at 150% scaling M11
                // is 1.5, giving 144 DPI. A visual with no presentation source keeps 96.
                dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
                dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;
            }

            return new Point(dpiX, dpiY);
        }

        public static Point GetDpiFromMainWindow()
        {
            var dpi = new Point(96, 96);
            // The result depends on UIAction.Run executing the lambda before it returns; if it
            // does not, the initial 96,96 is returned.
            UIAction.Run(()=> {
                dpi = GetDpiFromVisual(Application.Current.MainWindow);
            });
            return dpi;
        }



    
    }
}
