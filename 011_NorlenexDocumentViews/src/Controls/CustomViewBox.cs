/*
 * Hosts content in a Canvas as a scalable, draggable viewbox whose explicit Width and Height are
 * the child's explicit size times Scale times BaseScale, rounded. It stays transparent and parked
 * off-canvas until it can be centered in its parent, and recenters whenever the parent resizes. A
 * DataContext change rebinds the child, recomputes the size and tries to center again. Scale
 * changes resize the box and raise ScaleChanged; Ctrl plus mouse wheel zooms within fixed limits
 * while keeping the point under the pointer in place. Dragging is delegated to a helper created
 * with the box.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using System;
using System.Linq;
using Avalonia.Interactivity;
using norlenex.util;
using norlenex.Util;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using Avalonia.Styling;

namespace Norlenex.Document.Views.Controls
{
    public class CustomViewBox : Viewbox
    {
        /// <summary>
        /// Parking offset far outside the visible canvas, used with zero opacity while the box
        /// cannot yet be centered.
        /// </summary>
        private const double HiddenCanvasOffset = -100000;
        private ViewBoxDragMoveHelper _viewBoxDragMoveHelper;
        public static readonly StyledProperty<double> ScaleProperty =
            AvaloniaProperty.Register<CustomViewBox, double>(nameof(Scale), defaultValue: 1.0);

        public static readonly StyledProperty<double> BaseScaleProperty =
            AvaloniaProperty.Register<CustomViewBox, double>(nameof(BaseScale), defaultValue: 1.0);
        /// <summary>
        /// Mouse-wheel zoom limits for Scale: 1/16 up to 24 times.
        /// </summary>
        private static double _minScale = 0.0625, _maxScale = 24;
        public CustomViewBox()
        {
            Opacity = 0;
            Canvas.SetLeft(this, HiddenCanvasOffset);
            Canvas.SetTop(this, HiddenCanvasOffset);
            Loaded += CustomViewBox_Loaded;
            _viewBoxDragMoveHelper = new ViewBoxDragMoveHelper(this);
        }

        /// <summary>
        /// Clearing and restoring the child's DataContext with a layout pass after each step makes
        /// the child rebuild against the new data before its size is read back into Width and
        /// Height and centering is tried.
        /// </summary>
        private void CustomViewBox_DataContextChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            Control? child = Child;
            if (child == null)
            {
                return;
            }

            HideUntilCentered();
            child.DataContext = null;
            Child.UpdateLayout();
            child.DataContext = DataContext;
            Child.UpdateLayout();
            OnChildDesiredSizeChanged(Child);
            UpdateLayout();
            TryMoveToParentCenter();
        }

        private void RevealCentered()
        {
            if (TryMoveToParentCenter())
            {
                Opacity = 1;
            }
        }

        public void HideUntilCentered()
        {
            Opacity = 0;
            Canvas.SetLeft(this, HiddenCanvasOffset);
            Canvas.SetTop(this, HiddenCanvasOffset);
        }

        private void CustomViewBox_Loaded(object sender, RoutedEventArgs e)
        {
            Control? parentControl = Parent as Control;
            // Removing before adding keeps a single subscription if Loaded fires more than once.
            parentControl.SizeChanged -= Parent_SizeChanged;
            parentControl.SizeChanged += Parent_SizeChanged;
            TryMoveToParentCenter();
            // If centering fails now because the parent or the box has no usable size yet, a
            // second try after 500 ms reveals the box only when centering then succeeds; otherwise
            // it stays hidden.
            UIAction.DelayRun(() =>
            {
                if (Opacity < 1)
                {
                    RevealCentered();
                }
            }, 500);

            PropertyChanged += CustomViewBox_PropertyChanged;
        }

        private void CustomViewBox_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            // An explicit Width or Height change recomputes both from the child, keeping them tied
            // to child size times ActualScale.
            if (e.Property.Name == "Width" || e.Property.Name == "Height")
            {
                UpdateSize();
            }
        }

        static CustomViewBox()
        {
            // Content is not clipped to the box's bounds unless a style sets otherwise.
            Visual.ClipToBoundsProperty.OverrideDefaultValue<CustomViewBox>(false);
            DataContextProperty.Changed.AddClassHandler<CustomViewBox>
                ((control, e) => control.CustomViewBox_DataContextChanged(control, e));
            ScaleProperty.Changed.AddClassHandler<CustomViewBox>((control, e) => OnScaleChanged(control, e));
        }

        private void Parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MoveToParentCenter();
        }
        public void MoveToParentCenter()
        {
            TryMoveToParentCenter();
        }

        public bool TryMoveToParentCenter()
        {
            Control? parentControl = Parent as Control;
            if (parentControl == null)
            {
                return false;
            }

            double parentWidth = parentControl.Bounds.Width;
            double parentHeight = parentControl.Bounds.Height;
            // Centering needs a laid-out parent and positive, non-NaN explicit Width and Height,
            // which UpdateSize provides.
            if (parentWidth <= 0 || parentHeight <= 0 || Width <= 0 || Height <= 0 || double.IsNaN(Width) || double.IsNaN(Height))
            {
                return false;
            }

            // Example: parent 1000 by 800 and box 600 by 400 give left 200 and top 200; a box
            // larger than its parent gets negative offsets.
            double x = (parentWidth - Width) / 2;
            double y = (parentHeight - Height) / 2;
            Canvas.SetLeft(this, x);
            Canvas.SetTop(this, y);
            return true;
        }
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetCurrentValue(ScaleProperty, value);
        }

        public event EventHandler ScaleChanged;

        public double BaseScale
        {
            get => (double)GetValue(BaseScaleProperty);
            set => SetCurrentValue(BaseScaleProperty, value);
        }

        private static void OnScaleChanged(object sender, AvaloniaPropertyChangedEventArgs args)
        {
            CustomViewBox viewBox = sender as CustomViewBox;
            viewBox.UpdateSize();
            if (viewBox.ScaleChanged != null)
            {
                viewBox.ScaleChanged(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Example: Scale 1.1 and BaseScale 2 give 2.2, so a child 500 wide makes the box 1100
        /// wide.
        /// </summary>
        public double ActualScale => Scale * BaseScale;

        private void UpdateSize()
        {
            if (Child != null)
            {
                Control child = Child;
                if (child != null)
                {
                    // A child without explicit Width and Height yields no size, and the box keeps
                    // its current size.
                    if (double.IsNaN(child.Width) || double.IsNaN(child.Height))
                    {
                        return;
                    }
                    Width = Math.Round(child.Width * ActualScale);
                    Height = Math.Round(child.Height * ActualScale);
                }
            }
        }
        /// <summary>
        /// Same computation as UpdateSize, applied to the child passed in.
        /// </summary>
        protected void OnChildDesiredSizeChanged(Control child)
        {
            if (child != null)
            {

                Control element = child;
                if (element != null)
                {
                    if (double.IsNaN(element.Width) || double.IsNaN(element.Height))
                    {
                        return;
                    }
                    Width = Math.Round(element.Width * ActualScale);
                    Height = Math.Round(element.Height * ActualScale);
                }
            }
        }
        public void StartDragMove(PointerPressedEventArgs e)
        {
            _viewBoxDragMoveHelper.StartDragMove(e);
        }
        /// <summary>
        /// Walks up logical parents and returns the nearest ancestor CustomViewBox, not element
        /// itself, or null at the top of the tree.
        /// </summary>
        public static CustomViewBox? FindViewBox(Control element)
        {
            while (element != null)
            {
                if (element.Parent != null && element.Parent is CustomViewBox viewBox)
                {
                    return element.Parent as CustomViewBox;
                }
                element = element.Parent as Control;
            }
            return null;
        }
        public void UpdateScaleOnMouseWheel(PointerWheelEventArgs e)
        {
            if ((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) //按下CTRL
            {
                double num1 = Scale;
                double width = Width;
                double height = Height;
                // The pointer is read both inside the box and in the parent; the parent point is
                // the spot on the canvas to keep fixed.
                Point relativePoint = e.GetPosition(this);
                Point hyperlinkPoint = e.GetPosition(Parent as Visual);
                double num2 = num1;
                // Each wheel step multiplies or divides by 1.1; a zero vertical delta keeps the
                // scale.
                if (e.Delta.Y > 0)
                {
                    num2 = num1 * 1.1;
                }
                else if (e.Delta.Y < 0)
                {
                    num2 = num1 / 1.1;
                }
                else
                {
                    num2 = num1;
                }

                if (num2 < _minScale)
                {
                    num2 = _minScale;
                }

                if (num2 > _maxScale)
                {
                    num2 = _maxScale;
                }

                // Setting Scale runs OnScaleChanged, which updates Width and Height at once, so
                // the Width and Height read below are already the new size.
                Scale = num2;
                if (num1 != num2)
                {
                    Rect rect = new Rect(0.0, 0.0, width, height);
                    // The pointer's fractional position in the old size is mapped into the new
                    // size and the box shifted so that point stays under the pointer. Example: old
                    // width 200 with the pointer at 50 gives 0.25; new width 220 gives 55; with
                    // the pointer at 300 in the parent, left becomes 245.
                    if (rect.Contains(relativePoint))
                    {
                        double num3 = relativePoint.X / width;
                        double num4 = relativePoint.Y / height;
                        double num5 = Width * num3;
                        double num6 = Height * num4;
                        var left = hyperlinkPoint.X - num5;
                        var top = hyperlinkPoint.Y - num6;
                        Canvas.SetLeft(this, Math.Round(left));
                        Canvas.SetTop(this, Math.Round(top));
                    }
                }
            }
        }
    }
}
