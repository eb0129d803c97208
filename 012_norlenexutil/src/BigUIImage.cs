/*
 * Captures an Avalonia control as a bitmap and serves pixel colours from it. The constructor sizes
 * the image from the control's bounds divided by Scale and fills a one-cell FastBitmap grid. To
 * capture, the control is moved into an off-screen, fully transparent window, laid out and
 * rendered into a RenderTargetBitmap. Capturing always happens on the UI thread: calls from other
 * threads are marshalled there and block until done. Dispose releases the fragment bitmaps, after
 * which colour reads return the default colour.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using Avalonia;
using Avalonia.Threading;
using norlenex.util;

namespace norlenex.Util
{
    public class BigUIImage : ImageBase
    {
        /// <summary>
        /// Grid of captured bitmaps indexed [column, row]; the constructor creates it as 1x1, so
        /// the whole image sits in [0, 0].
        /// </summary>
        private FastBitmap[,] _fragmentsMatrix;

        public BigUIImage(Control element, double scale = 1)
        {
            Scale = scale;
            // Example: Bounds width 300.4 at Scale 2 gives Ceiling(150.2) = 151 pixels, so a
            // partial pixel is rounded up rather than cut off.
            var widthD = Math.Ceiling(element.Bounds.Width / Scale);
            var heightD = Math.Ceiling(element.Bounds.Height / Scale);
            Element = element;
            FragmentSize = 1024;
            OriginalWidth = (int)widthD;
            OriginalHeight = (int)heightD;

            

            int fragmentsCountX = 1; 
            int fragmentsCountY = 1; 
            _fragmentsMatrix = new FastBitmap[fragmentsCountX, fragmentsCountY];
            BuildFragments();
        }

        

        public double Scale { get; protected set; }


        protected void BuildFragments()
        {
            int width = OriginalWidth;
            int height = OriginalHeight;
            var bmp = GetImage(0, 0, width, height);
            _fragmentsMatrix[0, 0] = new FastBitmap(bmp);
        }

        Avalonia.Media.Imaging.Bitmap GetImage(int x, int y, int width, int height)
        {
            var offsetX = x * Scale;
            var offsetY = y * Scale;
            
            // Off the UI thread, this re-enters itself on the dispatcher and blocks the calling
            // thread until the capture finishes.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                return Dispatcher.UIThread.InvokeAsync(() =>
                {
                    return GetImage(x, y, width, height);
                }).GetAwaiter().GetResult();
            }

            // 隐藏窗口, 但是也不能让窗口完全不出现. 
            var window = new Avalonia.Controls.Window()
            {
                Width = width,
                Height = height,
                Opacity = 0,
                ShowInTaskbar = false, //hide the window
                WindowState = WindowState.Normal, //not set Minimized, set Normal for correct rendering
                Position = new Avalonia.PixelPoint(-100000, -100000), //move window far away from visible area
            };

            // A control can have only one visual parent, so it is taken out of its parent before
            // being moved into the temporary one. It is not put back here.
            var originParent = Element.Parent as Avalonia.Controls.Panel;
            // A control may have one visual parent only, so each supported parent kind (Panel,
            // ContentControl, Decorator) is cleared before the control is added to the canvas.
            originParent?.Children.Remove(Element);
            if (Element.Parent is Avalonia.Controls.ContentControl contentParent) contentParent.Content = null;
            if (Element.Parent is Avalonia.Controls.Decorator decoratorParent) decoratorParent.Child = null;

            var canvas = new Avalonia.Controls.Canvas()
            {
                Width = width,
                Height = height
            };

            // Offsets are x and y times Scale, negated so the requested region starts at the
            // canvas origin; with the (0, 0) used by BuildFragments there is no shift.
            Avalonia.Controls.Canvas.SetLeft(Element, -offsetX);
            Avalonia.Controls.Canvas.SetTop(Element, -offsetY);
            canvas.Children.Add(Element);
            window.Content = canvas;
            // The window is shown, laid out and the dispatcher is run up to Render priority so the
            // element has been measured and arranged before it is rendered.
            window.Show();
            window.UpdateLayout();
            Element.UpdateLayout();
            Dispatcher.UIThread.RunJobs(DispatcherPriority.Render);
            
            // DPI is 96 / Scale, e.g. 48 at Scale 2, so each pixel covers two layout units and 151
            // pixels span about 302 units, the full width of the control.
            var rendertarget = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize(width, height), new Vector(96, 96) / Scale);
            rendertarget.Render(Element);
            
            // Removing the element again leaves it without a parent, so it can be attached
            // somewhere else after the temporary window is closed.
            canvas.Children.Remove(Element);
            window.Close();
            window.Content = null; 
            return rendertarget;
        }

        protected virtual Avalonia.Media.Imaging.Bitmap GetImage2(int x, int y, int width, int height)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                return Dispatcher.UIThread.InvokeAsync(() =>
                {
                    return GetImage(x, y, width, height);
                }).Result;
            }

            // Lays the element out in place at its natural size, without a host window, before
            // rendering it.
            Element.Measure(Avalonia.Size.Infinity);
            Element.Arrange(new Avalonia.Rect(Element.DesiredSize));
            var rendertarget = new Avalonia.Media.Imaging.RenderTargetBitmap(new PixelSize(width, height), new Vector(96, 96) / Scale);
            rendertarget.Render(Element);
            return rendertarget;
        }

        public int FragmentSize { get; protected set; }
        public Control Element { get; protected set; }
        /// <summary>
        /// Reads from the single fragment at (x, y) directly; after Dispose, when the grid is null,
        /// it returns the default colour.
        /// </summary>
        public override Avalonia.Media.Color GetOriginalColor(int x, int y)
        {
            int j = 0;
            int k = 0;

            if (this._fragmentsMatrix == null)
                return default;
            return this._fragmentsMatrix[j, k].GetOriginalColor(x, y);
        }

        /// <summary>
        /// Base cleanup runs first; nulling the grid afterwards makes a second Dispose return early
        /// and makes later colour reads return the default.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_fragmentsMatrix == null)
            {
                return;
            }
            var width = _fragmentsMatrix.GetLength(0);
            var height = _fragmentsMatrix.GetLength(1);
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    _fragmentsMatrix[i, j].Dispose();
                }
            }
            _fragmentsMatrix = null;
        }
    }
}
