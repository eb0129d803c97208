/*
 * Turns drags of a WPF thumb into a new width value, stored in Value, scaled by the target's view
 * model zoom and kept within optional bounds. Each DragDelta goes to ChangeWidth when IsWidth is
 * true. ChangeHeight has no body, so a thumb with IsWidth false changes nothing. The starting size
 * is Value, else the view model's Width or the Target's Width, replaced by DefaultValue when that
 * is NaN or infinite. The property callbacks decide whether a null or empty Value is accepted.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Utils;
using Norlenex.Documents.ViewModels;

namespace Norlenex.Documents.Views.Edit
{
    public class LabelResizeThumb : Thumb
    {
        /// <summary>
        /// Element whose DataContext supplies the DocumentViewModel used for scale and fallback
        /// width; its own Width is read only when Value is null and that DataContext is not a
        /// DocumentViewModel.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(FrameworkElement), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsWidthProperty =
            DependencyProperty.Register("IsWidth", typeof(bool), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Chooses which drag axis feeds the change: HorizontalChange when true, VerticalChange
        /// when false, independently of IsWidth.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalProperty =
           DependencyProperty.Register("IsHorizontal", typeof(bool), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Read only inside the coerce callback, so toggling it later does not re-coerce a Value
        /// that is already set.
        /// </summary>
        public static readonly DependencyProperty AllowNullValueProperty =
          DependencyProperty.Register("AllowNullValue", typeof(bool), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Validation accepts null, empty text and anything whose ToString parses as a double.
        /// Coercion then turns null or empty into UnsetValue unless AllowNullValue is true, and the
        /// property system treats that as a rejected change and keeps the previous value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(double?), typeof(LabelResizeThumb), 
          new FrameworkPropertyMetadata(null, ValueCoerceValueCallback), ValueValidateValueCallback);

        /// <summary>
        /// Fallback start size used when the current width is NaN or infinite, for example an
        /// element whose Width was never set.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty =
           DependencyProperty.Register("DefaultValue", typeof(double?), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// MinValue and MaxValue are inclusive bounds checked by ValidValue; a null bound leaves
        /// that side open.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
          DependencyProperty.Register("MinValue", typeof(double?), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MaxValueProperty =
           DependencyProperty.Register("MaxValue", typeof(double?), typeof(LabelResizeThumb), new FrameworkPropertyMetadata(null));

        public FrameworkElement Target
        {
            get { return (FrameworkElement)GetValue(TargetProperty); }
            set { SetCurrentValue(TargetProperty, value); }
        }

        public bool IsWidth
        {
            get { return (bool)GetValue(IsWidthProperty); }
            set { SetValue(IsWidthProperty, value); }
        }

        public bool IsHorizontal
        {
            get { return (bool)GetValue(IsHorizontalProperty); }
            set { SetValue(IsHorizontalProperty, value); }
        }

        public bool AllowNullValue
        {
            get { return (bool)GetValue(AllowNullValueProperty); }
            set { SetValue(AllowNullValueProperty, value); }
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double? DefaultValue
        {
            get { return (double?)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public double? MinValue
        {
            get { return (double?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double? MaxValue
        {
            get { return (double?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        private static bool ValueValidateValueCallback(object value)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return true;
            }
            double result;
            if (double.TryParse(value.ToString(), out result))
            {
                return true;
            }
            return false;
        }

        private static object ValueCoerceValueCallback(DependencyObject d, Object baseValue)
        {
            var control = d as LabelResizeThumb;
            if (control == null)
            {
                return baseValue;
            }
            if (baseValue == null || string.IsNullOrEmpty(baseValue.ToString()))
            {
                if (!control.AllowNullValue)
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            return baseValue;
        }


        public LabelResizeThumb()
        {
            // Each handler is detached before it is attached, so it is registered once per
            // instance.
            this.DragStarted -= new DragStartedEventHandler(LabelWidthResizeThumb_DragStarted);
            this.DragStarted += new DragStartedEventHandler(LabelWidthResizeThumb_DragStarted);

            this.DragDelta -= new DragDeltaEventHandler(LabelWidthResizeThumb_DragDelta);
            this.DragDelta += new DragDeltaEventHandler(LabelWidthResizeThumb_DragDelta);

            this.DragCompleted -= new DragCompletedEventHandler(LabelWidthResizeThumb_DragCompleted);
            this.DragCompleted += new DragCompletedEventHandler(LabelWidthResizeThumb_DragCompleted);
        }

        /// <summary>
        /// Empty handler; only DragDelta changes any state.
        /// </summary>
        private void LabelWidthResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void LabelWidthResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // An exception in one drag step is logged and swallowed, so the drag keeps running and
            // only that step's change is lost.
            try
            {
                if (this.IsWidth)
                {
                    ChangeWidth(sender, e);
                }
                else
                {
                    ChangeHeight(sender, e);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        private void LabelWidthResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// A value outside the bounds is rejected rather than clamped, so a fast drag past MaxValue
        /// leaves Value at its last accepted size instead of at the bound.
        /// </summary>
        private bool ValidValue(double value)
        {
            if (MinValue != null)
            {
                if (value < MinValue && MinValue != null)
                {
                    return false;
                }
            }

            if (MaxValue != null)
            {
                if (value > MaxValue && MaxValue != null)
                {
                    return false;
                }
            }

            return true;
        }

        private void ChangeWidth(object sender, DragDeltaEventArgs e)
        {
            DocumentViewModel viewModel = null;
            if (Target != null)
            {
                viewModel = Target.DataContext as DocumentViewModel;
            }
            
            var deltaChange = e.HorizontalChange;
            if (!IsHorizontal)
            {
                deltaChange = e.VerticalChange;
            }

            if (viewModel != null)
            {
                // The drag delta is in screen pixels, and dividing by ActualScale converts it to
                // document units: a 10-pixel drag at scale 2 adds 5.
                deltaChange = deltaChange / viewModel.ActualScale;
            }
            
            double value = 0;
            if (Value != null)
            {
                value = Value.Value;
            }
            else
            {
                if (viewModel != null)
                {
                    value = viewModel.Width;
                }
                else
                {
                    value = Target.Width;
                }
            }

            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                if (DefaultValue != null)
                {
                    value = DefaultValue.Value;
                }
            }

            // Trace: Value 100, scale 2 and HorizontalChange 10 give 105, which is written only if
            // it lies within MinValue and MaxValue. If the start size is still NaN or infinite
            // here because DefaultValue is null, nothing is written.
            if (!double.IsNaN(value) && !double.IsInfinity(value))
            {
                value = value + deltaChange;

                if (ValidValue(value))
                {
                    // Assigned through SetValue, so it passes through the validate and coerce
                    // callbacks above.
                    Value = value;
                }
            }
        }

        private void ChangeHeight(object sender, DragDeltaEventArgs e)
        {
        }
 
    }
}
