/*
 * A Thumb that turns drag distance along one axis into a new numeric Value, usually a width, with
 * optional bounds and a fallback for non-finite numbers. The constructor wires the drag events.
 * When IsWidth is true, each DragDelta goes to ChangeWidth. ChangeWidth scales the pointer offset
 * by the Target's DocumentViewModel, adds it to the current value and writes it back only if it
 * stays within MinValue and MaxValue. The Value coerce callback swaps NaN or infinity for
 * DefaultValue. LayoutTransform is copied into RenderTransform and also widens the measured size
 * to the transformed bounds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using norlenex;
using Norlenex.Document.Views.ViewModels;
using System;
using Util = norlenex.Util;

namespace Norlenex.Document.Views.Edit
{
    public class LabelResizeThumb : Avalonia.Controls.Primitives.Thumb
    {
        /// <summary>
        /// The control whose DataContext supplies the DocumentViewModel for scale and starting
        /// width. When Value and the view model are both null, ChangeWidth reads Target.Width
        /// directly, so Target must then be set.
        /// </summary>
        public static readonly Avalonia.StyledProperty<Control?> TargetProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, Avalonia.Controls.Control?>(nameof(Target),defaultBindingMode:Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Chooses which handler DragDelta calls: ChangeWidth when true (the default), ChangeHeight
        /// otherwise.
        /// </summary>
        public static readonly Avalonia.StyledProperty<bool> IsWidthProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, bool>(nameof(IsWidth),true,defaultBindingMode:Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// A change to this property reaches OnLayoutTransformChanged through the class handler
        /// registered in the static constructor.
        /// </summary>
        public static readonly Avalonia.StyledProperty<Transform> LayoutTransformProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, global::Avalonia.Media.Transform>(nameof(LayoutTransform),defaultBindingMode:Avalonia.Data.BindingMode.OneWay);
        /// <summary>
        /// Selects the drag axis that feeds the offset: X when true, Y when false.
        /// </summary>
        public static readonly Avalonia.StyledProperty<bool> IsHorizontalProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, bool>(nameof(IsHorizontal), true, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly Avalonia.StyledProperty<bool> AllowNullValueProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, bool>(nameof(AllowNullValue), false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        /// <summary>
        /// Registered with validate and coerce callbacks, so every set, including the one from
        /// ChangeWidth, passes through ValueCoerceValueCallback.
        /// </summary>
        public static readonly Avalonia.StyledProperty<double?> ValueProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, double?>(nameof(Value), null, false, Avalonia.Data.BindingMode.OneWay, new Func<double?, bool>(LabelResizeThumb.ValueValidateValueCallback), new Func<Avalonia.AvaloniaObject, double?, double?>(LabelResizeThumb.ValueCoerceValueCallback));
        /// <summary>
        /// Used both by the coerce callback and by ChangeWidth to replace a NaN or infinite value.
        /// </summary>
        public static readonly Avalonia.StyledProperty<double?> DefaultValueProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, double?>(nameof(DefaultValue), null, false, Avalonia.Data.BindingMode.OneWay, null, null);

        /// <summary>
        /// A null bound means no limit on that side. The bounds are checked only by ValidValue
        /// during a drag, not when Value is set directly.
        /// </summary>
        public static readonly Avalonia.StyledProperty<double?> MinValueProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, double?>(nameof(MinValue), null, false, Avalonia.Data.BindingMode.OneWay, null, null);
        public static readonly Avalonia.StyledProperty<double?> MaxValueProperty = Avalonia.AvaloniaProperty.Register<LabelResizeThumb, double?>(nameof(MaxValue), null, false, Avalonia.Data.BindingMode.OneWay, null, null);

        public LabelResizeThumb():base()
        {
            // Removing each handler before adding it keeps it subscribed exactly once.
            this.DragStarted -= LabelWidthResizeThumb_DragStarted;
            this.DragStarted += LabelWidthResizeThumb_DragStarted;
            this.DragDelta -= LabelWidthResizeThumb_DragDelta;
            this.DragDelta += LabelWidthResizeThumb_DragDelta;

            this.DragCompleted -= LabelWidthResizeThumb_DragCompleted;
            this.DragCompleted += LabelWidthResizeThumb_DragCompleted;
        }
        public Control? Target
        {
            get { return GetValue(TargetProperty); }
            // SetCurrentValue changes the value without replacing a binding set on the property.
            set { SetCurrentValue(TargetProperty, value); }
        }

        public bool IsWidth
        {
            get
            { return GetValue(IsWidthProperty); }
            set
            { SetValue(IsWidthProperty, value); }
        }
        public Avalonia.Media.Transform? LayoutTransform
        {
            get => GetValue(LayoutTransformProperty);
            set => SetValue(LayoutTransformProperty, value);
        }

        static LabelResizeThumb()
        {
            // A class handler runs for every LabelResizeThumb instance without a per-instance
            // subscription.
            LayoutTransformProperty .Changed.AddClassHandler<LabelResizeThumb>((control, e) =>
            {
                control.OnLayoutTransformChanged(e);
            });
        }

        private void OnLayoutTransformChanged(Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            //在变换更新时，需要刷新布局
            RenderTransform = LayoutTransform;
            // Centering the origin makes the transform rotate or scale around the middle of the
            // thumb rather than its top-left corner.
            RenderTransformOrigin = new Avalonia.RelativePoint(0.5, 0.5, Avalonia.RelativeUnit.Relative);
            // Invalidating measure makes MeasureOverride recompute the size for the new transform.
            InvalidateMeasure();
            InvalidateArrange();
        }

        protected override Avalonia.Size MeasureOverride(Avalonia.Size availableSize)
        {

            Avalonia.Size finalSize = base.MeasureOverride(availableSize);
            if (LayoutTransform != null)
            {
                var rect = new Rect(0, 0, finalSize.Width, finalSize.Height);
                var matrix = LayoutTransform.Value;
                // Takes the axis-aligned box around the transformed rectangle. For example, a
                // 20x100 thumb rotated by 90 degrees measures as 100x20.
                var newRect = rect.TransformToAABB(matrix);
                return newRect.Size;
            }

            return finalSize;
        }


        public bool IsHorizontal
        {
            get
            { return GetValue(IsHorizontalProperty); }
            set
            { SetValue(IsHorizontalProperty, value); }
        }

        /// <summary>
        /// 允许输入空值
        /// </summary>
        public bool AllowNullValue
        {
            get
            { return GetValue(AllowNullValueProperty); }
            set
            { SetValue(AllowNullValueProperty, value); }
        }

        /// <summary>
        /// 输入值
        /// </summary>
        public double? Value
        {
            get
            { return GetValue(ValueProperty); }
            set
            { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// 当值无效(NaN或无穷)时,应用此值
        /// </summary>
        public double? DefaultValue
        {
            get
            { return GetValue(DefaultValueProperty); }
            set
            { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// 最小值
        /// </summary>
        public double? MinValue
        {
            get
            { return GetValue(MinValueProperty); }
            set
            { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public double? MaxValue
        {
            get
            { return GetValue(MaxValueProperty); }
            set
            { SetValue(MaxValueProperty, value); }
        }

        static bool ValueValidateValueCallback(double? value)
        {
            // A null value always passes validation.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return true;

            double num;
            return double.TryParse(value.ToString(), out num);
        }
        static double? ValueCoerceValueCallback(Avalonia.AvaloniaObject d, double? baseValue)
        {
            LabelResizeThumb? view = d as LabelResizeThumb;
            if (view == null)
                return baseValue;

            if (baseValue != null)
            {
                // For example, NaN with DefaultValue 80 becomes 80. With no DefaultValue, the
                // current Value is kept, so the non-finite assignment has no effect.
                if (Double.IsNaN(baseValue.Value) || Double.IsInfinity(baseValue.Value))
                {
                    if (view.DefaultValue != null)
                        return view.DefaultValue;
                    else
                        return view.Value;
                }
            }

            return baseValue;
        }

        private void LabelWidthResizeThumb_DragStarted(object? sender, Avalonia.Input.VectorEventArgs e)
        {

        }

        private void LabelWidthResizeThumb_DragDelta(object? sender, Avalonia.Input.VectorEventArgs e)
        {
            try
            {
                // Exceptions from either resize path are logged here and do not leave the drag
                // event.
                if (this.IsWidth == true)
                {
                    this.ChangeWidth(sender, e);
                }
                else
                {
                    this.ChangeHeight(sender, e);
                }
            }
            catch (Exception ex)
            {
                Util.Log.Error($"Error:{ex}");
            }
        }

        private void LabelWidthResizeThumb_DragCompleted(object? sender, Avalonia.Input.VectorEventArgs e)
        {
        }

        /// <summary>
        /// 判断值是否有效
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ValidValue(double value)
        {
            // Both bounds are inclusive: a value equal to MinValue or MaxValue is accepted.
            if (this.MinValue != null)
            {
                if (value < this.MinValue)
                    return false;
            }
            if (this.MaxValue != null)
            {
                if (value > this.MaxValue)
                    return false;
            }
            return true;
        }

        private void ChangeWidth(object? sender, Avalonia.Input.VectorEventArgs e)
        {
            DocumentViewModel? documentViewModel = null;
            if (this.Target != null)
            {
                documentViewModel = this.Target!.DataContext as DocumentViewModel;
            }
            // The raw drag offset in screen units along the chosen axis.
            double offset = e.Vector.X;
            if (this.IsHorizontal == false)
                offset = e.Vector.Y;

            if (documentViewModel != null)
            {
                // Dividing by the scale turns screen distance into document units. For example, a
                // 30 px drag at ActualScale 1.5 adds 20.
                offset = offset / documentViewModel.ActualScale;
            }

            // The starting value is taken from Value first, then from the view model's Width, then
            // from Target.Width.
            double val = 0;
            if (this.Value != null)
                val = this.Value.Value;
            else if (documentViewModel != null)
                val = documentViewModel.Width;
            else
                val = this.Target!.Width;
            if (double.IsNaN(val) || double.IsInfinity(val))
            {
                if (this.DefaultValue != null)
                    val = this.DefaultValue.Value;
            }

            // If the value is still non-finite because no DefaultValue was set, this drag step is
            // ignored.
            if (!double.IsNaN(val) && !double.IsInfinity(val))
            {
                // An out-of-range result is dropped, not clamped. For example, Value 100 plus
                // offset 20 with MaxValue 110 gives 120, which is rejected, so Value stays at 100.
                val += offset;
                if (this.ValidValue(val))
                    this.Value = val;
            }
        }

        private void ChangeHeight(object? sender, Avalonia.Input.VectorEventArgs e)
        {

        }
    }
}
