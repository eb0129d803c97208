/*
 * Edits a nullable double through the Value styled property and keeps Text and Value in step in
 * both directions. Edits go through OnTextChanged, which checks the text with IsValidText and
 * trims extra fraction digits in CheckDigitsCount. It rolls rejected text back through UpdateText,
 * using _oldText and _oldCaretIndex, and writes parsed in-range numbers into Value. Value changes
 * come back through OnValuePropertyChanged and SyncTextFromValue. Two flags stop the round trip:
 * _isValueChanged marks text written from Value so OnTextChanged ignores it, and _isTextChanged
 * marks a Value set from text so the change handler skips rewriting Text. Ctrl+V starts a custom
 * paste that only inserts clipboard text IsValidText accepts.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Threading;
using norlenex.Util;
using System;
using System.Threading.Tasks;

namespace norlenex.Editor.Controls
{
    public class NullableDecimalTextBox : TextBox
    {
        /// <summary>
        /// Presenter looked up by name when the template is applied; it is null before that or when
        /// the template has no such part, and OnPointerPressed checks it before use.
        /// </summary>
        private TextPresenter? _textBox;
        /// <summary>
        /// Raised while Text is written from Value, in SyncTextFromValue or the clear in
        /// OnValuePropertyChanged, so OnTextChanged returns at once instead of re-parsing its own
        /// output; both writers reset it in a finally block.
        /// </summary>
        private bool _isValueChanged = false;
        /// <summary>
        /// Raised just before OnTextChanged writes Value, then consumed by OnValuePropertyChanged
        /// so it does not rewrite the text being typed; without it, typing '1.50' would be
        /// reformatted to '1.5'.
        /// </summary>
        private bool _isTextChanged = false;

        #region Styleable

        /// <summary>The current value defined by the is <see cref="NullableDecimalTextBox"/>.</summary>
        public static readonly StyledProperty<double?> ValueProperty =
            AvaloniaProperty.Register<NullableDecimalTextBox, double?>(nameof(Value));

        /// <summary>The minimum value the current value of the <see cref="NullableDecimalTextBox"/>.</summary>
        public static StyledProperty<double?> MinValueProperty =
            AvaloniaProperty.Register<NullableDecimalTextBox, double?>(nameof(MinValue));

        /// <summary>The maximum value the current value of the <see cref="NullableDecimalTextBox"/>.</summary>
        public static StyledProperty<double?> MaxValueProperty =
            AvaloniaProperty.Register<NullableDecimalTextBox, double?>(nameof(MaxValue));

        /// <summary>The default value of the <see cref="NullableDecimalTextBox"/> when the text box is focus lose.</summary>
        public static StyledProperty<double?> DefaultValueProperty =
            AvaloniaProperty.Register<NullableDecimalTextBox, double?>(nameof(DefaultValue));

        /// <summary>The digits count of the <see cref="NullableDecimalTextBox"/>.</summary>
        public static StyledProperty<int> MaxDigitsCountProperty =
            AvaloniaProperty.Register<NullableDecimalTextBox, int>(nameof(MaxDigitsCount), 10);

        #endregion Styleable

        /// <summary>
        /// Last accepted text: OnTextChanged compares against it to skip repeats and restores it
        /// when new text is rejected.
        /// </summary>
        private string? _oldText;
        /// <summary>
        /// Caret position recorded before a key press or click; UpdateText puts the caret back here
        /// so a rolled-back edit does not move it.
        /// </summary>
        private int _oldCaretIndex;

        /// <summary>Indicates wheter to display or not, to display the error tip.</summary>
        public static StyledProperty<bool> ShowErrorTipProperty =
            AvaloniaProperty.Register<NullableDecimalTextBox, bool>(nameof(ShowErrorTip), true);

        /// <summary>
        /// One class handler makes every instance react to its own Value changes, whether they come
        /// from a binding, a style or the property setter.
        /// </summary>
        static NullableDecimalTextBox()
        {
            ValueProperty.Changed.AddClassHandler<NullableDecimalTextBox>(
                  (x, e) => x.OnValuePropertyChanged(e));
        }

        /// <inheritdoc/>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            // Text is filled from Value once the template exists, so a Value assigned before
            // templating is shown.
            base.OnApplyTemplate(e);
            _textBox = e.NameScope.Find<TextPresenter>("PART_TextPresenter");
            SyncTextFromValue();
        }

        /// <summary>
        /// Forwards to OnTextChanged; the check that skips text produced by a Value update is the
        /// _isValueChanged test at its start.
        /// </summary>
        private void NullableDecimalTextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // 如果是通过Value属性更新导致的文本变化，不要验证
            OnTextChanged();
        }

        protected override void OnGotFocus(GotFocusEventArgs e)
        {
            base.OnGotFocus(e);
            // Posting at Background priority places the caret only after the focus event and
            // pending work have finished: at the end of the text with nothing selected, or at 0
            // when the text is empty.
            Dispatcher.UIThread.Post(() =>
            {
                if (Text?.Length > 0  && _textBox != null)
                {
                    SelectionStart = Text.Length;
                    SelectionEnd = SelectionStart;
                    // The presenter's selection is set as well as the control's so the two agree.
                    _textBox.SelectionStart = SelectionStart;
                    _textBox.SelectionEnd = SelectionEnd;
                }
                else
                {
                    SelectionStart = 0;
                    SelectionEnd = 0;
                    _textBox.SelectionStart = SelectionStart;
                    _textBox.SelectionEnd = SelectionEnd;
                }
            }, DispatcherPriority.Background);
        }

        private void NullableDecimalTextBox_MouseLeftButtonDown(object sender,  RoutedEventArgs e)
        {
            // Caret goes after the last character, or to 0 for null text.
            CaretIndex = Text == null ? 0 : Text.Length;
        }
        private void NullableDecimalTextBox_Loaded(object sender,  RoutedEventArgs e)
        {
            SyncTextFromValue();
        }

        private void NullableDecimalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // With a DefaultValue, empty, whitespace-only or invalid text is replaced by the
            // default's ToString() when focus leaves.
            if (DefaultValue.HasValue)
            {
                if (!IsValidText(Text) || string.IsNullOrWhiteSpace(Text))
                {
                    Text = DefaultValue.Value.ToString();
                }
            }
            // A trailing point left from typing is dropped, e.g. '12.' becomes '12'.
            if (Text != null && Text.EndsWith("."))
            {
                Text = Text.Substring(0, Text.Length - 1);
            }
        }

        private void OnValuePropertyChanged(AvaloniaPropertyChangedEventArgs e)
        {
            try
            {
                // Recomputed on every Value change: true only when MinValue or MaxValue is set,
                // replacing any value set earlier.
                ShowErrorTip = MaxValue != null || MinValue != null;
                // A Value written from OnTextChanged already matches the typed text; clearing the
                // flag here lets the next outside change resync normally.
                if (_isTextChanged)
                {
                    _isTextChanged = false;
                    return;
                }

                // Going from a number to null clears the text, which SyncTextFromValue cannot do
                // because it returns early on null; _oldText is cleared too so the next edit is
                // compared against empty.
                if (e.NewValue == null && e.OldValue != null)
                {
                    _isValueChanged = true;
                    try
                    {
                        Text = string.Empty;
                        _oldText = string.Empty;
                    }
                    finally
                    {
                        _isValueChanged = false;
                    }
                    return;
                }
                SyncTextFromValue();
            }
            catch(Exception exception)
            {
                // Exceptions are logged instead of propagating out of the property-change
                // notification.
                Log.Error($"Error:{exception}");
            }
        }

        /// <summary>
        /// Writes the argument, or Value when the argument is null, into Text; when both are null
        /// the text is left unchanged. Double formatting can give exponent notation, e.g. 0.00001
        /// prints as '1E-05'; in that case the value is formatted through decimal instead, giving
        /// '0.00001'.
        /// </summary>
        private void SyncTextFromValue(double? value = null)
        {
            if (value is null) value = Value;
            if (value is null) return;

            string newText = value.Value.ToString();
            if (newText.Contains("E"))
            {
                newText = ((decimal)value.Value).ToString();
            }

            // Equal text is skipped so no text change is raised and the caret stays where it is.
            if (Text == newText) return;

            // The flag brackets the write so OnTextChanged ignores it; finally clears it even if
            // setting Text throws.
            _isValueChanged = true;
            try
            {
                Text = newText;
                _oldText = newText;
            }
            finally
            {
                _isValueChanged = false;
            }
        }

        private static bool CheckValue(object? value)
        {
            // Null, values whose ToString() is empty, and anything whose ToString() parses as a
            // double are accepted.
            if (value == null || string.IsNullOrEmpty(value.ToString())) return true;

            if (double.TryParse(value.ToString(), out _)) return true;

            return false;
        }

        /// <summary>
        /// Gets or sets the value of the <see cref="NullableDecimalTextBox"/>.
        /// </summary>
        public double? Value
        {
            get { return GetValue(ValueProperty); }
            // SetCurrentValue changes the value without removing a binding on the property, so a
            // two-way binding stays attached; the other property setters using it behave the same.
            set { SetCurrentValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum allowed digits of the decimal part in the value.
        /// Used to truncate the value if the user types more digits. 
        /// </summary>
        public int MaxDigitsCount
        {
            get { return GetValue(MaxDigitsCountProperty); }
            set { SetCurrentValue(MaxDigitsCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default value of the <see cref="NullableDecimalTextBox"/> 
        /// when the user clear the text box or introduce a invalid value.
        /// </summary>
        public double? DefaultValue
        {
            get { return GetValue(DefaultValueProperty); }
            set { SetCurrentValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// Gets or set minimum value for the value.
        /// </summary>
        public double? MinValue
        {
            get { return GetValue(MinValueProperty); }
            set { SetCurrentValue(MinValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum value for the value.
        /// </summary>
        public double? MaxValue
        {
            get { return GetValue(MaxValueProperty); }
            set { SetCurrentValue(MaxValueProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Ctrl+V is marked handled and the async paste is started without being awaited.
            if (e.Key == Key.V && e.KeyModifiers.HasFlag(KeyModifiers.Control))
            {
                e.Handled = true;
                _ = HandleCustomPasteAsync();
            }
            // Space is marked handled; any other key, Ctrl+V included, records the caret before
            // the base applies the key, so a rejected edit can return the caret to where it was.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else
            {
                _oldCaretIndex = CaretIndex;
            }
            
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Reads clipboard text and, if IsValidText accepts the pasted fragment on its own,
        /// replaces the selection with it. Min/Max order the ends because SelectionStart exceeds
        /// SelectionEnd after a backward selection. Example: text '12.5', selection 1..3, paste '9'
        /// removes '2.' to give '15', inserts to give '195', caret at 2.
        /// </summary>
        private async Task HandleCustomPasteAsync()
        {
            try
            {
                var topLevel = TopLevel.GetTopLevel(this);
                var clipboard = topLevel?.Clipboard;
                if (clipboard is null)
                {
                    return;
                }

                var formats = await clipboard.GetDataFormatsAsync();
                var text = await clipboard.TryGetTextAsync();
                if (!string.IsNullOrEmpty(text))
                {
                    if (!IsValidText((text)))
                        return;

                    var originalText = Text ?? string.Empty;
                    var selectionStart = Math.Min(SelectionStart, SelectionEnd);
                    var selectionEnd = Math.Max(SelectionStart, SelectionEnd);

                    // 替换选中文本
                    var newText = originalText
                        .Remove(selectionStart, selectionEnd - selectionStart)
                        .Insert(selectionStart, text);

                    // 手动设置
                    Text = newText;
                    CaretIndex = selectionStart + text.Length;
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the console and swallowed, because OnKeyDown does not
                // await this task.
                Console.WriteLine("粘贴失败: " + ex.Message);
            }
        }
        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // A left click moves the caret to the end of the text and records that as the rollback
            // position before the base handles the press.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                CaretIndex = Text == null ? 0 : Text.Length;
                _oldCaretIndex = CaretIndex;
            }

            base.OnPointerPressed(e);

        
            // After the base runs, the presenter's caret is set to match the control's and the
            // presenter takes focus.
            if (_textBox != null)
            {
                _textBox.CaretIndex = CaretIndex; // 强制同步（如果 CaretIndex 未自动同步）
                _ = _textBox.Focus(); // 确保焦点正确
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the control shows a error tip or not.
        /// When the value is not valid for this control.
        /// </summary>
        public bool ShowErrorTip
        {
            get { return GetValue(ShowErrorTipProperty); }
            set { SetCurrentValue(ShowErrorTipProperty, value); }
        }

        /// <summary>
        /// Range check applied before writing Value; a null bound means no limit on that side.
        /// Example: MinValue 0 and MaxValue 10 accept 10 but reject 10.5 and -1.
        /// </summary>
        private bool ValidValue(double value)
        {
            if (MinValue != null && value < MinValue) return false;

            if (MaxValue != null && value > MaxValue) return false;

            return true;
        }

        /// <summary>
        /// Handles each text change: it returns for text written from Value or equal to _oldText,
        /// restores _oldText for invalid text, and records text within the digit limit as the new
        /// _oldText. It then strips a redundant leading zero and writes a parsed in-range number
        /// into Value, or null when the text is empty.
        /// </summary>
        protected void OnTextChanged()
        {
            try
            {
                if (_isValueChanged) return;

                // 获取当前编辑框的文本
                var newText = Text;
                if (newText == null || newText == _oldText) return;

                if (!IsValidText(newText))
                {
                    UpdateText(_oldText!);
                }
                else if (CheckDigitsCount(newText))
                {
                    _oldText = newText;
                    _oldCaretIndex = CaretIndex;
                }

                // Text ending in '.' such as '3.' is still being typed, so Value is left as it is
                // until a digit follows.
                if (Text != null && Text.EndsWith("."))
                {
                    // 输入的点号时不修改
                    return;
                }

                // 去掉开头多余的0
                if (newText.StartsWith("0") && newText.Length >= 2 && newText[1] != '.')
                {
                    newText = newText.Substring(1);
                    UpdateText(newText);
                    return;
                }


                // 引发value绑定内容更新
                double parsedValue = 0;
                // 未输入完内容不做刷新  
                if (double.TryParse(Text, out parsedValue))
                {
                    if (ValidValue(parsedValue))
                    {
                        // Writing only a different value guarantees a change notification, and
                        // that notification is what consumes _isTextChanged; writing an equal
                        // value would leave the flag raised and swallow the next outside change.
                        if (Value != parsedValue)
                        {

                            if (double.IsNaN(parsedValue))
                            {
                                parsedValue = MinValue.Value;
                            }

                            _isTextChanged = true;
                            Value = parsedValue;
                        }
                    }
                }
                else if (string.IsNullOrEmpty(Text))
                {
                    // The flag is raised only when Value is non-null, because assigning null over
                    // null raises no change and would leave the flag set.
                    _isTextChanged = Value != null;
                    Value = null;
                }

            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
            }

        }

        private void UpdateText(string newText)
        {
            // The saved index is read before Text is assigned, because the assignment can move the
            // caret.
            var caretIndex = _oldCaretIndex;

            Text = newText;
            _oldText = newText;
            CaretIndex = caretIndex;
            _oldCaretIndex = caretIndex;
        }

        /// <summary>
        /// Returns false after truncating the fraction to MaxDigitsCount digits, true when nothing
        /// was cut. Example with MaxDigitsCount 2: '3.14159' has pointIndex 1 and five fraction
        /// digits, so it becomes Substring(0, 1 + 2 + 1) = '3.14'. With MaxDigitsCount 0, '3.1'
        /// becomes '3'. pointIndex &gt; 0 skips text without a point; a leading point never reaches
        /// here because IsValidText rejects it.
        /// </summary>
        private bool CheckDigitsCount(string text)
        {
            if (text == null) return true;

            // 处理小数点后位数
            var pointIndex = text.IndexOf(".");
            // 小数点后位数超过允许的值则裁断,小数点后没有值则整数
            if (pointIndex > 0)
            {
                if (MaxDigitsCount <= 0)
                {
                    // 小数点整体去掉
                    var newText = text.Substring(0, pointIndex);
                    UpdateText(newText);
                    return false;
                }
                else if (text.Length - pointIndex - 1 > MaxDigitsCount)
                {
                    // 裁剪到小数点后MaxDigitsCount位
                    var newText = text.Substring(0, pointIndex + MaxDigitsCount + 1);
                    UpdateText(newText);
                    return false;
                }
            }
            return true;
        }

        private bool IsValidText(string? text)
        {
            // Empty text is valid, so the user can clear the box.
            if (string.IsNullOrEmpty(text)) return true;

            if (text.StartsWith(" ") || text.StartsWith("00") || text.StartsWith(".")) return false;

            // Text must parse either as it is or with '0' appended, so partial input such as '-'
            // (as '-0') or '1e' (as '1e0') is allowed while typing. The bound checks use
            // parsedText, which stays 0 when only the appended form parsed.
            var textWithZero = text + "0";

            double parsedValue = 0;
            double parsedText = 0;
            if (!(double.TryParse(text, out parsedText) || double.TryParse(textWithZero, out parsedValue))) return false;

            if (MaxValue != null && parsedText > MaxValue) return false;
            // A positive MinValue only rejects negatives, because a smaller prefix must be allowed
            // while typing, e.g. '1' on the way to '15' with MinValue 10; ValidValue keeps such
            // in-between numbers out of Value.
            if (MinValue != null && MinValue > 0 && parsedText < 0) return false;
            if (MinValue != null && MinValue < 0 && parsedText < MinValue) return false;
            if (MinValue != null && MinValue == 0 && parsedText < 0) return false;
            // With MinValue at 0 or above, any text starting with '-' is rejected, including a
            // lone '-'.
            if (MinValue != null && MinValue >= 0 && text.StartsWith("-")) return false;

            return true;
        }

        /// <summary>
        /// Defines the CornerRadius property
        /// which determines the rounded corners of the background border.
        /// </summary>
        public static readonly StyledProperty<CornerRadius> CornerRadiusProperty = 
            AvaloniaProperty.Register<NullableDecimalTextBox, CornerRadius>(nameof(CornerRadius));

        public CornerRadius CornerRadius
        {
            get => GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }


        public static readonly StyledProperty<bool> IsClickSelectAllProperty = 
            AvaloniaProperty.Register<NullableDecimalTextBox, bool>(nameof(IsClickSelectAll),true);

        public bool IsClickSelectAll
        {
            get => GetValue(IsClickSelectAllProperty);
            set => SetValue(IsClickSelectAllProperty, value);
        }

    }
}
