/*
 * Draws the geometry in Data as a Shape outline with a 4-on, 2-off dash pattern and makes the
 * dashes crawl along it. A single static DispatcherTimer, created once for the type, ticks every
 * 0.2 seconds. On each tick it advances the dash offset of every registered instance that is
 * loaded and visible. Instances join the shared list on Loaded and leave it on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 带有移动箭头的虚线
    /// </summary>
    public class AnimatedDashedPath : Shape
    {
        /// <summary>
        /// Shared by all instances; which instances are in it follows their Loaded and Unloaded
        /// events.
        /// </summary>
        static readonly List<AnimatedDashedPath> _cached = new List<AnimatedDashedPath>();

        /// <summary>
        /// Data的依赖属性
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(AnimatedDashedPath),
            new PropertyMetadata(null, new PropertyChangedCallback(OnDataChanged)));
        bool _flag;

        static DispatcherTimer _timer;

        static AnimatedDashedPath()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(0.2);
            _timer.Start();
            _timer.Tick += _timer_Tick;
        }

        static void _timer_Tick(object sender, EventArgs e)
        {
            // Iterates over a copy, so changes to the shared list do not affect the enumeration in
            // progress.
            foreach (var item in _cached.ToList())
            {
                if (item.IsLoaded && item.IsVisible)
                {
                    item.UpdateStrokeDashOffset();
                }
            }
        }

        public AnimatedDashedPath()
        {
            // Dash and gap lengths are multiples of StrokeThickness, so one full dash-plus-gap
            // period is 6 units.
            this.StrokeDashArray = new DoubleCollection() { 4, 2 };
            Loaded += AnimatedDashedPath_Loaded;
            Unloaded += AnimatedDashedPath_Unloaded;
        }

        void AnimatedDashedPath_Unloaded(object sender, RoutedEventArgs e)
        {
            _cached.Remove(this);
        }

        void AnimatedDashedPath_Loaded(object sender, RoutedEventArgs e)
        {
            _cached.Add(this);
        }

        double offset;
        private void UpdateStrokeDashOffset()
        {
            // The offset steps 1, 2, 3, 4, 5, 0 and repeats, matching the 6-unit dash period. At
            // 0.2 s per tick the pattern moves one full period every 1.2 seconds, and the wrap
            // from 5 to 0 looks the same as a step to 6.
            offset++;
            offset %= 6;
            this.StrokeDashOffset = offset;
            _flag = !_flag;
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Null means no layout clip, so strokes that extend past the layout slot stay visible.
            return null;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// 获取或设置<see cref="Data"/>的值。
        /// </summary>
        public Geometry Data
        {
            get { return (Geometry)GetValue(DataProperty); }
            set { SetCurrentValue(DataProperty, value); }
        }

        protected static void OnDataChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as AnimatedDashedPath).InvalidateVisual();
        }

        /// <summary>
        /// 给子类提供参考标准
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // A null Data yields an empty geometry instead of null, so the Shape renders
                // nothing.
                if (Data == null)
                {
                    return new PathGeometry();
                }
                return Data;
            }
        }
    }
}
