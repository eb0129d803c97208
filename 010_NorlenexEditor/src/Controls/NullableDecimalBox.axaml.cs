/*
 * Provides a numeric entry control that keeps a nullable double Value and its display Text in step
 * with each other. Text typed into the templated PART_TextBox is parsed with the current culture
 * and checked against MinValue and MaxValue, which sets IsValidValue. A change to Value from
 * outside is formatted back into Text with at most MaxDigitsCount decimals. The _isUpdating flag
 * stops each change handler from reacting to the write made by the other. On focus loss, empty or
 * invalid text falls back to DefaultValue or the last Value, and IncreaseCommand steps Value by
 * Increment with clamping and rounding.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using norlenex.Util;
using System;
using System.Globalization;
using System.Windows.Input;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// The template must name a NullableDecimalTextBox PART_TextBox; OnApplyTemplate looks it up
    /// with that type, so a plain TextBox part would leave _textBox null.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class NullableDecimalBox : TemplatedControl
    {
        /// <summary>
        /// Set only around a SetCurrentValue on Value or Text, and always cleared in a finally
        /// block, so an exception in a change handler cannot leave it stuck on.
        /// </summary>
        private bool _isUpdating;  // 防止循环更新的标志
        /// <summary>
        /// Found in OnApplyTemplate and possibly null when the template lacks the part; every use
        /// checks for null first.
        /// </summary>
        private NullableDecimalTextBox _textBox;

        // ==================== 依赖属性定义 ====================
        public static readonly StyledProperty<bool> AllowNullValueProperty =
            AvaloniaProperty.Register<NullableDecimalBox, bool>(nameof(AllowNullValue), defaultValue: false);

        /// <summary>
        /// Each of these styled properties is only stored here; they are read by the control
        /// template, not by this class.
        /// </summary>
        public static readonly StyledProperty<bool> ShowNullValueTipProperty =
            AvaloniaProperty.Register<NullableDecimalBox, bool>(nameof(ShowNullValueTip), defaultValue: false);
        public static readonly StyledProperty<string> NullValueTipProperty =
            AvaloniaProperty.Register<NullableDecimalBox, string>(nameof(NullValueTip), defaultValue: string.Empty); public static readonly StyledProperty<string> TextTipProperty =
            AvaloniaProperty.Register<NullableDecimalBox, string>(nameof(TextTip), defaultValue: null);

        public static readonly StyledProperty<CornerRadius> CornerRadiusProperty =
            AvaloniaProperty.Register<NullableDecimalBox, CornerRadius>(
                nameof(CornerRadius), new CornerRadius(0));
        /// <summary>
        /// 单位名称
        /// </summary>
        public static readonly StyledProperty<string> UnitNameProperty =
            AvaloniaProperty.Register<NullableDecimalBox, string>(nameof(UnitName), defaultValue: null);

        /// <summary>
        /// Defaults to true, but OnValuePropertyChanged overwrites it on every Value change.
        /// </summary>
        public static readonly StyledProperty<bool> ShowErrorTipProperty =
            AvaloniaProperty.Register<NullableDecimalBox, bool>(nameof(ShowErrorTip), defaultValue: true);
        /// <summary>
        /// Stored only; the template or the inner text box decides what a click does with it.
        /// </summary>
        public static readonly StyledProperty<bool> IsClickSelectAllProperty =
       AvaloniaProperty.Register<NullableDecimalBox, bool>(
           nameof(IsClickSelectAll), defaultValue: true);
        public static readonly StyledProperty<bool> IsShowToastProperty =
               AvaloniaProperty.Register<NullableDecimalBox, bool>(
                   nameof(IsShowToast), defaultValue: false);

        /// <summary>
        /// 当前数值
        /// </summary>
        [Avalonia.Metadata.Content]
        public double? Value
        {
            get => GetValue(ValueProperty);
            // A NaN assigned through this setter is dropped and Value keeps its old value. A NaN
            // written straight to ValueProperty, such as by a binding, is turned into null by
            // CoerceValue instead.
            set
            {
                // 验证值是否有效（包括NaN检查）
                if (value.HasValue && double.IsNaN(value.Value))
                {
                    return; // 忽略无效值
                }
                SetCurrentValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Two-way by default, so a value accepted from typed text flows back to the bound source.
        /// </summary>
        public static readonly StyledProperty<double?> ValueProperty =
            AvaloniaProperty.Register<NullableDecimalBox, double?>(
                nameof(Value),
                defaultValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.TwoWay, coerce: CoerceValue);

        /// <summary>
        /// Used only when Value is null and AllowNullValue is false: in SyncTextFromValue, on focus
        /// loss and as the starting point for Increase.
        /// </summary>
        public static readonly StyledProperty<double?> DefaultValueProperty =
            AvaloniaProperty.Register<NullableDecimalBox, double?>(
                nameof(DefaultValue),
                defaultValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Null means no lower bound; ValidValue and Increase skip any bound that is null.
        /// </summary>
        public static readonly StyledProperty<double?> MinValueProperty =
            AvaloniaProperty.Register<NullableDecimalBox, double?>(
                nameof(MinValue),
                defaultValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        public static readonly StyledProperty<double?> MaxValueProperty =
            AvaloniaProperty.Register<NullableDecimalBox, double?>(
                nameof(MaxValue),
                defaultValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Step used by Increase. It is converted to decimal there, so a step like 0.1 adds exactly
        /// 0.1 and not its binary approximation.
        /// </summary>
        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetCurrentValue(IncrementProperty, value); }
        }

        /// <summary>
        /// 经济量增量
        /// </summary>
        public static readonly StyledProperty<double> IncrementProperty =
                AvaloniaProperty.Register<NullableDecimalBox, double>(
                    nameof(Increment), defaultValue: 1, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// 控件状态是否可用
        /// </summary>
        public static readonly StyledProperty<bool> IsValidValueProperty =
                         AvaloniaProperty.Register<NullableDecimalBox, bool>(
                             nameof(IsValidValue), defaultValue: true, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
        /// <summary>
        /// Written by both change handlers. Increase uses Value only while this is true, and focus
        /// loss treats false like empty text.
        /// </summary>
        public bool IsValidValue
        {
            get { return GetValue(IsValidValueProperty); }
            set
            {
                SetCurrentValue(IsValidValueProperty, value);
            }
        }
        /// <summary>
        /// 最大长度
        /// </summary>
        public static readonly StyledProperty<int> MaxLengthProperty =
                                      AvaloniaProperty.Register<NullableDecimalBox, int>(
                                          nameof(MaxLength), defaultValue: 20);

        /// <summary>
        /// 最大长度
        /// </summary>
        public int MaxLength
        {
            get => GetValue(MaxLengthProperty);
            set
            {
                SetCurrentValue(MaxLengthProperty, value);

            }
        }

        /// <summary>
        /// One-way by default because the control writes Text itself. Writes made while _isUpdating
        /// is set are not parsed back.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<NullableDecimalBox, string>(
                nameof(Text),
                defaultValue: null,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Default of 10 decimals; FormatValue and Increase treat a negative count as 0. A change
        /// reformats the current Value at once.
        /// </summary>
        public static readonly StyledProperty<int> MaxDigitsCountProperty =
            AvaloniaProperty.Register<NullableDecimalBox, int>(
                nameof(MaxDigitsCount),
                10);

        /// <summary>
        /// Created lazily by IncreaseCommand on first access and reused afterwards.
        /// </summary>
        private ICommand _increaseCommand;
        // ==================== 属性Getter/Setter ====================
        public bool AllowNullValue
        {
            get => GetValue(AllowNullValueProperty);
            set => SetCurrentValue(AllowNullValueProperty, value);
        }
        public bool ShowNullValueTip
        {
            get => GetValue(ShowNullValueTipProperty);
            set => SetCurrentValue(ShowNullValueTipProperty, value);
        }
        public string NullValueTip
        {
            get => GetValue(NullValueTipProperty);
            set => SetCurrentValue(NullValueTipProperty, value);
        }

        public string TextTip
        {
            get => GetValue(TextTipProperty);
            set => SetCurrentValue(TextTipProperty, value);
        }
        /// <summary>
        /// 单位名称
        /// </summary>
        public string UnitName
        {
            get => GetValue(UnitNameProperty);
            set => SetCurrentValue(UnitNameProperty, value);
        }

        /// <summary>
        /// 是否显示错误提示
        /// </summary>
        public bool ShowErrorTip
        {
            get => GetValue(ShowErrorTipProperty);
            set => SetCurrentValue(ShowErrorTipProperty, value);
        }

        /// <summary>
        /// 最大小数位数（0-10）
        /// </summary>
        public int MaxDigitsCount
        {
            get => GetValue(MaxDigitsCountProperty);
            set => SetCurrentValue(MaxDigitsCountProperty, value);
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        public string Text
        {
            get => GetValue(TextProperty);
            set => SetCurrentValue(TextProperty, value);
        }       
        /// <summary>
        /// 默认值（为空时使用）
        /// </summary>
        public double? DefaultValue
        {
            get => GetValue(DefaultValueProperty);
            set => SetCurrentValue(DefaultValueProperty, value);
        }
        /// <summary>
        /// 最小值
        /// </summary>
        public double? MinValue
        {
            get => GetValue(MinValueProperty);
            set => SetCurrentValue(MinValueProperty, value);
        }
        /// <summary>
        /// 最大值
        /// </summary>
        public double? MaxValue
        {
            get => GetValue(MaxValueProperty);
            set => SetCurrentValue(MaxValueProperty, value);
        }
        // ==================== 事件 ====================
        public event EventHandler ValueChanged;

        // ==================== 构造函数 ====================
        static NullableDecimalBox()
        {
            // 注册属性变更监听
            TextProperty.Changed.AddClassHandler<NullableDecimalBox>((x, e) => x.OnTextPropertyChanged(e));
            // Text and Value each get a class handler that converts one into the other;
            // MaxDigitsCount only triggers a reformat.
            ValueProperty.Changed.AddClassHandler<NullableDecimalBox>((x, e) => x.OnValuePropertyChanged(e));
            MaxDigitsCountProperty.Changed.AddClassHandler<NullableDecimalBox>((x, _) => x.SyncTextFromValue());
        }

        /// <summary>
        /// The handler attached here runs for the control's own LostFocus as well.
        /// </summary>
        public NullableDecimalBox()
        {
            // The inner text box's LostFocus bubbles here: out-of-range or empty text is replaced.
            LostFocus += NullableDecimalBox_LostFocus;
        }
        /// <summary>
        /// 文本改变事件
        /// </summary>
        private void OnTextPropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            // Both values are strings; a null Text is ignored below, and only an empty string
            // counts as cleared input.
            var oldItem = e.OldValue as string;
            var newItem = e.NewValue as string;
            // 如果新旧值相同（引用相同或内容相同），不触发事件
            if (oldItem == newItem) return;

            if (_isUpdating) return;  // 如果正在更新，忽略（防止循环）
            if (newItem != null)
            {
                // NumberStyles.Float takes a sign, decimals and an exponent but no group
                // separators. For example, "1e3" parses to 1000, while "1,000" with an
                // invariant-style culture fails and marks the input invalid.
                var success = double.TryParse(newItem, NumberStyles.Float, CultureInfo.CurrentCulture, out double d);
                if (success)
                {
                    // A culture's NaN symbol can parse successfully. It is ignored, so both Value
                    // and IsValidValue keep their previous state.
                    if (double.IsNaN(d)) return;

                    // Out-of-range text only clears IsValidValue. Value keeps its last accepted
                    // number and the text stays as typed.
                    IsValidValue = ValidValue(d);
                    if (IsValidValue)
                    {
                        // The guard stops OnValuePropertyChanged from reformatting text the user
                        // is still typing. For example, "1." would otherwise be rewritten to "1"
                        // at once; with the guard set, only ValueChanged is raised.
                        _isUpdating = true;
                        try
                        {
                            SetCurrentValue(ValueProperty, d);
                        }
                        finally
                        {
                            _isUpdating = false;
                        }
                    }
                }
                else
                {
                    // Empty text is treated as valid. Whether it clears Value or later restores
                    // the text is decided by NullableDecimalValueSync from AllowNullValue and
                    // whether Value is set.
                    if (string.IsNullOrEmpty(newItem))
                    {
                        IsValidValue = true;
                        if (NullableDecimalValueSync.ShouldClearValueOnEmptyText(AllowNullValue))
                        {
                            _isUpdating = true;
                            try
                            {
                                SetCurrentValue(ValueProperty, null);
                            }
                            finally
                            {
                                _isUpdating = false;
                            }
                        }
                        else if (NullableDecimalValueSync.ShouldRestoreTextFromValueOnEmpty(
                                     AllowNullValue, Value.HasValue) &&
                                 (_textBox == null || !_textBox.IsKeyboardFocusWithin))
                        {
                            // Posted at Loaded priority so the text is rewritten after the current
                            // Text change has finished, not from inside its own change
                            // notification.
                            Dispatcher.UIThread.Post(() => { SyncTextFromValue(); }, DispatcherPriority.Loaded);
                        }
                    }
                    else
                    {
                        // Text that does not parse, such as "abc", marks the value invalid but
                        // leaves Value unchanged.
                        IsValidValue = false;
                    }
                }
            }
        }

        private void OnValuePropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            // ShowErrorTip is recomputed on every Value change: it is true exactly when a minimum
            // or maximum exists, whatever was set before.
            ShowErrorTip = MaxValue != null || MinValue != null;

            // The change came from parsed text, so Text must not be reformatted. Listeners are
            // still notified.
            if (_isUpdating) { ValueChanged?.Invoke(this, EventArgs.Empty); return; }  // 如果正在更新，忽略（防止循环）

            // newValue 在 Coerce 之后已经是 null 或有效值
            var newValue = e.NewValue as double?;

            if (newValue.HasValue)
            {
                // A value from a binding that lies outside the range is still shown, but it is
                // flagged as invalid.
                IsValidValue = ValidValue(newValue.Value);
                SyncTextFromValue(newValue);
            }
            else
            {
                IsValidValue = true;
                SyncTextFromValue(null);
            }

            // 触发ValueChanged事件（无论什么原因，只要Value改变了都应该触发）
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// UI同步
        /// </summary>
        /// <param name="value"></param>
        private void SyncTextFromValue(double? value = null)
        {
            // A null argument falls back to the current Value. With no value, a box that allows none
            // shows its DefaultValue, the value it takes on leaving (the new-label window's width and
            // height boxes were empty while the label was made at the series default); else it is empty.
            value = value ?? Value ?? (AllowNullValue ? null : DefaultValue);

            // An empty string here means no value to show. When nothing changes, the early return
            // below avoids raising a Text change at all.
            string newText = value.HasValue
                ? FormatValue(value.Value)
                : string.Empty;

            if (Text == newText) return;

            // The guard stops OnTextPropertyChanged from parsing the formatted text back into
            // Value, which could otherwise change Value through rounding.
            _isUpdating = true;
            try
            {
                SetCurrentValue(TextProperty, newText);
            }
            finally
            {
                _isUpdating = false;
            }
        }
        /// <summary>
        /// 数据更改
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FormatValue(double value)
        {
            // Zero decimals truncates toward zero, so 2.9 shows as "2" and -2.9 as "-2". Other
            // counts round midpoints away from zero: with 2 decimals, 2.345 rounds to 2.35.
            int _digitsCount = Math.Max(0, MaxDigitsCount);
            double rounded = _digitsCount == 0
                ? Math.Truncate(value)
                : Math.Round(value, _digitsCount, MidpointRounding.AwayFromZero);

            if (_digitsCount == 0)
            {
                // The (long) cast drops any "-0" and any decimal point from the truncated value.
                return ((long)rounded).ToString(CultureInfo.CurrentCulture);
            }

            // The "#" placeholders drop trailing zeros. With 3 decimals, 2.5 shows as "2.5" and
            // 3.14159 as "3.142".
            return rounded.ToString("0." + new string('#', _digitsCount), CultureInfo.CurrentCulture);
        }
        public CornerRadius CornerRadius
        {
            get => GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        public bool IsClickSelectAll
        {
            get => GetValue(IsClickSelectAllProperty);
            set => SetValue(IsClickSelectAllProperty, value);
        }
        public bool IsShowToast
        {
            get => GetValue(IsShowToastProperty);
            set => SetValue(IsShowToastProperty, value);
        }
        /// <summary>
        /// Finds the part by name if the template lookup has not run, then moves the caret to the
        /// end of the current text.
        /// </summary>
        private void NullableDecimalBox_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (_textBox == null)
                _textBox = this.FindControl<NullableDecimalTextBox>("PART_TextBox");
            if (_textBox != null)
            {
                // 将光标设置到文本末尾 可以结合实际情况控制
                _textBox.CaretIndex = Text?.Length ?? 0;
            }
        }
        /// <summary>
        /// Re-formats from the current Value, or from DefaultValue when Value is null and null
        /// values are not allowed.
        /// </summary>
        private void RefreshTextFromValue()
        {
            SyncTextFromValue();
        }
        /// <summary>
        /// 验证输入值：范围校验
        /// </summary>
        private bool ValidValue(double value)
        {
            // The bounds are inclusive, and a null bound is skipped. For example, with MinValue 0
            // and MaxValue 10, both 0 and 10 pass and 10.01 fails.
            if (MinValue != null && value < MinValue) return false;
            if (MaxValue != null && value > MaxValue) return false;
            return true;
        }
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            // _textBox is set here before the first sync, so the empty-text restore check can see
            // the inner box's focus.
            _textBox = e.NameScope.Find<NullableDecimalTextBox>("PART_TextBox");
            SyncTextFromValue();
            // The text is synced once now and again at Loaded priority, so it shows Value as it
            // stands once pending load work has run.
            Dispatcher.UIThread.Post(() => { SyncTextFromValue(); }, DispatcherPriority.Loaded);
        }
        protected override void OnGotFocus(GotFocusEventArgs e)
        {
            base.OnGotFocus(e);
            // Forwards focus to the inner text box, so focusing the control lands the caret in the
            // editable text.
            _textBox?.Focus();
        }
        private void NullableDecimalBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // For empty or invalid text, DefaultValue replaces Value only when null values are not
            // allowed and a default exists. Otherwise Value keeps its last accepted number.
            if (!IsValidValue || string.IsNullOrEmpty(Text))
            {
                if (DefaultValue != null && !AllowNullValue)
                {
                    // 注意：赋值到已有SetCurrentValue的地方
                    Value = DefaultValue;
                }
            }
            // This turns leftover text back into the accepted value. For example, typing "abc"
            // while Value is 5 with no default shows "5" again.
            SyncTextFromValue();           // 始终从 Value 重新格式化
        }
        /// <summary>
        /// Runs on every write to ValueProperty, including bindings that bypass the CLR setter.
        /// </summary>
        private static double? CoerceValue(AvaloniaObject sender, double? value)
        {
            // 处理NaN - 转换为null
            if (value.HasValue && double.IsNaN(value.Value))
            {
                return null;  // NaN 非法，自动转为 null
            }

            return value;
        }
        /// <summary>
        /// 操作值
        /// </summary>
        /// <param name="type"></param>
        private void Increase(string type)
        {
            // Works in decimal so that repeated steps do not drift. With Value 1.25, Increment
            // 0.1, MaxValue 1.3 and 2 decimals: 1.25 + 0.1 = 1.35, clamped to 1.3, rounded to
            // 1.30, and stored as 1.3.
            int _digitsCount = Math.Max(0, MaxDigitsCount);

            decimal currentValue;

            // 优先使用 Value（如果当前有有效值）
            if (Value.HasValue && IsValidValue && Math.Abs(Value.Value) < (double)decimal.MaxValue)
            {
                currentValue = (decimal)Value.Value;
            }
            // 否则尝试解析 Text（适用于 Text 有效但 Value 尚未更新的场景）
            else if (!string.IsNullOrWhiteSpace(Text) &&
                     decimal.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var parsed))
            {
                currentValue = parsed;
            }
            // 最后兜底：使用默认值或 0
            else
            {
                // With no usable Value or parsable Text, stepping starts from DefaultValue, or
                // from 0 when there is none.
                currentValue = DefaultValue != null ? (decimal)DefaultValue.Value : 0m;
            }

            // 执行增减
            if (type == "-")
                currentValue -= (decimal)Increment;
            else
                currentValue += (decimal)Increment;

            // 范围钳位
            if (MaxValue != null && currentValue > (decimal)MaxValue)
                currentValue = (decimal)MaxValue.Value;
            // Clamping runs before rounding, so with 0 decimals a MaxValue of 2.7 becomes 2 after
            // truncation.
            if (MinValue != null && currentValue < (decimal)MinValue)
                currentValue = (decimal)MinValue.Value;

            // 四舍五入
            if (_digitsCount == 0)
                currentValue = Math.Truncate(currentValue);
            else
                currentValue = Math.Round(currentValue, _digitsCount, MidpointRounding.AwayFromZero);

            // Goes through the Value setter, so OnValuePropertyChanged reformats Text and raises
            // ValueChanged.
            Value = (double)currentValue;
        }
        /// <summary>
        /// The command parameter "-" decrements; any other string, including null, increments.
        /// </summary>
        public ICommand IncreaseCommand => _increaseCommand ??= new RelayCommand<string>(Increase);
    }
}
