/*
 * A Shape that draws the Geometry held in Data and can clip itself to that same geometry. WPF
 * centres a stroke on the outline, so clipping to the geometry cuts off the outer half of the
 * stroke. To keep the shown width, the two property callbacks set StrokeThickness to twice
 * DisplayStrokeThickness when IsClipToSelf is on, and to the same value when it is off. Changing
 * Data triggers new measure and render passes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Utils.Convert;

namespace WPF.Controls
{
    public class CustomPath : Shape
    {
        public CustomPath()
        {
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }

        /// <summary>
        /// An explicit Clip wins over IsClipToSelf; with neither set, null means no layout clip.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (Clip != null)
                return Clip;
            if (this.IsClipToSelf)
                return this.Data;
            return null;
        }

        #region Dependency property

        #region Data

        /// <summary>
        /// The default of false means no self-clipping and no doubling of the stroke.
        /// </summary>
        public static readonly DependencyProperty IsClipToSelfProperty =
            DependencyProperty.Register ("IsClipToSelf", typeof(bool),typeof(CustomPath),
                new PropertyMetadata(false, OnIsClipToSeftChanged));

        public static readonly DependencyProperty DataProperty =
                DependencyProperty.Register(
                "Data",
                typeof(Geometry),
                typeof(CustomPath),
                new System.Windows.PropertyMetadata(null,OnDataChanged));

        public Geometry Data
        {
            get
            {
                return (Geometry)GetValue(DataProperty);
            }
            set
            {
                // SetCurrentValue changes the value without removing a binding or style setter on
                // the property.
                SetCurrentValue(DataProperty, value);
            }
        }

        public bool IsClipToSelf
        {
            get
            {
                return (bool)GetValue(IsClipToSelfProperty);
            }
            set
            {
                this.SetCurrentValue(IsClipToSelfProperty, value);
            }
        }

        public double? DisplayStrokeThickness
        {
            get
            {
                return (double?)GetValue(DisplayStrokeThicknessProperty);
            }
            set
            {
                SetCurrentValue(DisplayStrokeThicknessProperty, value);
            }
        }

        /// <summary>
        /// With the default of null, StrokeThickness is left as it is until a value is given.
        /// </summary>
        public static readonly DependencyProperty DisplayStrokeThicknessProperty =
            DependencyProperty.Register("DisplayStrokeThickness",typeof(double?),typeof(CustomPath),
                new PropertyMetadata(null, OnDisplayStrokeThicknessChanged));

        private static void OnDisplayStrokeThicknessChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            CustomPath _this = sender as CustomPath;

            // Example: a DisplayStrokeThickness of 1.5 with clipping on gives a StrokeThickness of
            // 3, and 1.5 of it stays visible inside the clip.
            if (_this.IsClipToSelf) // 如果裁剪到自己 则让显示的Thikness 为预设值的两倍
            {
                if (_this.DisplayStrokeThickness.HasValue)
                {
                    _this.StrokeThickness = _this.DisplayStrokeThickness.Value * 2;
                }
            }
            else if (_this.DisplayStrokeThickness.HasValue) // 否则 显示的Thikness与设置的一样
            {
                _this.StrokeThickness = _this.DisplayStrokeThickness.Value;
            }
            
        }

        /// <summary>
        /// Applies the same rule when clipping is toggled, so it does not matter which of the two
        /// properties is set first.
        /// </summary>
        private static void OnIsClipToSeftChanged(object sender, DependencyPropertyChangedEventArgs args)
        {

            CustomPath _this = sender as CustomPath;

            if (_this.DisplayStrokeThickness.HasValue)
            {
                if (_this.IsClipToSelf) // 如果裁剪到自己 则让显示的Thikness 为预设值的两倍
                {
                    _this.StrokeThickness = _this.DisplayStrokeThickness.Value * 2;
                }
                else // 否则 显示的Thikness与设置的一样
                {
                    _this.StrokeThickness = _this.DisplayStrokeThickness.Value;
                }
            }
            // Runs even when DisplayStrokeThickness is null, because the clip itself has changed.
            _this.InvalidateVisual();
        }

        /// <summary>
        /// Geometry bounds affect the shape's size, so measure is invalidated as well as rendering.
        /// </summary>
        private static void OnDataChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as CustomPath).InvalidateMeasure();
            (sender as CustomPath).InvalidateVisual();
        }

        #endregion

        #endregion

        protected override Geometry DefiningGeometry
        {
            get
            {
                // An empty PathGeometry stands in for null Data, so the Shape base class still
                // gets a geometry to measure and render.
                if (Data == null)
                    return new PathGeometry();
                return Data;
            }
        }
    }
}
