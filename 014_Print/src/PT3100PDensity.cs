using System.Windows;
using USB;
using Utils;
using Print.Recognizers;
using System.Windows.Media;
using Res = System.Drawing.Image;
namespace Print
{
    /// <summary>
    /// Offsets around Normal: Strong is +1, Light is -1.
    /// </summary>
    public enum PT3100PDensity
    {
        Normal = 0,
        Strong = 1,
        Light = -1
    }
}
