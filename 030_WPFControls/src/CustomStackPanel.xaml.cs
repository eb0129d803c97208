using System.Precision.GeometryLib.Angle;
using System.Precision.GeometryLib.Bezier;
using System.Precision.GeometryLib.SegmentLib;


using WPF.ActionGenerater;
using WPF.Interface;
using WPF.ManipulateLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace WPF.Controls
{
    /// <summary>
    /// Adds no behaviour, so children are laid out exactly as TabPanel does.
    /// </summary>
    public class CustomStackPanel : TabPanel
    {
        public CustomStackPanel()
        {
        }
    }
}
