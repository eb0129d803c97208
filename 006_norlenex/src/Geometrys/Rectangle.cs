/*
 * Copies the position and size of an Avalonia Rect into read-only properties; later changes to
 * that Rect do not reach it.
 */
using Avalonia;
using System.Runtime.CompilerServices;

namespace Geometrys
{
    /// <summary>
    /// 长方形
    /// </summary>
    public class Rectangle
    {
        public Rectangle(Rect rect)
        {
            this.Left = rect.Left;
            this.Top = rect.Top;
            this.Width = rect.Width;
            this.Height = rect.Height;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }
}
