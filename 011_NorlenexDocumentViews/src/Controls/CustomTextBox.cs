/*
 * Replaces the text box's built-in caret with a themed Border placed on a canvas in the template,
 * and blinks it from a background thread. OnApplyTemplate finds the caret part, hides the native
 * caret by making its brush transparent and applies CaretStyle. Gaining focus jumps to the end of
 * the text, shows the caret and starts a thread whose ticks run on the UI thread to toggle
 * visibility and reposition the caret at CaretIndex. Losing focus clears the shared _showCaret
 * flag, which ends that loop, and hides the caret.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System;
using System.Threading;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Metadata;
using Avalonia.Input;
using norlenex.Util;
using norlenex.util;
using Avalonia.Media;
using Avalonia.Threading;
using TextBox = Avalonia.Controls.TextBox;
using TextAlignment = Avalonia.Media.TextAlignment;
using FocusChangedEventArgs = Avalonia.Input.GotFocusEventArgs;

namespace Norlenex.Document.Views.Controls
{
    [TemplatePart("CustomCaret", typeof(Control))]
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Run flag for the UpdateCaret loop, read from the background thread on every tick;
        /// clearing it lets the loop exit on its next check.
        /// </summary>
        private bool _showCaret = false;
        private Thread _caretThread;
        private Control? _customCaret;
        private TextPresenter? _textPresenter;
        private ScrollViewer? _scrollViewer;

        /// <summary>
        /// The coerce callback acts as a change hook: it pushes the theme onto the caret Border if
        /// the template is already applied and returns the value unchanged, while OnApplyTemplate
        /// applies it otherwise.
        /// </summary>
        public static readonly StyledProperty<ControlTheme> CaretStyleProperty =
            AvaloniaProperty.Register<CustomTextBox, ControlTheme>(nameof(CaretStyle), null,
                coerce: OnCaretStyleChanged);

        public ControlTheme CaretStyle
        {
            get => GetValue(CaretStyleProperty);
            set => SetCurrentValue(CaretStyleProperty, value);
        }

        private static ControlTheme OnCaretStyleChanged(AvaloniaObject sender, ControlTheme theme)
        {
            CustomTextBox textBox = sender as CustomTextBox;
            if (textBox._customCaret != null)
            {
                textBox._customCaret.Theme = theme;
            }

            return theme;
        }

        public CustomTextBox()
        {
            GotFocus += CustomTextBox_GotFocus;
            LostFocus += CustomTextBox_LostFocus;
        }

        private void CustomTextBox_LostFocus(object? sender, RoutedEventArgs e)
        {
            if (_customCaret != null)
            {
                try
                {
                    // Only the flag stops the blink thread; nulling the field below does not end
                    // it.
                    _showCaret = false;
                    _customCaret.IsVisible = false;
                    if (_caretThread != null)
                    {
                        _caretThread = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error: {ex}");
                }
            }
        }

        private void CustomTextBox_GotFocus(object? sender, FocusChangedEventArgs e)
        {
            // Each focus moves the caret to the end of the text, so the custom caret first appears
            // after the last character.
            if (Text != null)
            {
                CaretIndex = Text.Length;
            }

            if (_customCaret != null)
            {
                _customCaret.Width = 0.1;
                _customCaret.IsVisible = true;
                _showCaret = true;
                MoveCustomCaret();
                // A new background thread is started on every focus and runs UpdateCaret until
                // _showCaret is cleared.
                _caretThread = new Thread(UpdateCaret);
                _caretThread.IsBackground = true;
                _caretThread.Start();
            }
        }

        private void UpdateCaret()
        {
            // i counts 100 ms ticks. Starting at 1, the first toggle comes on the fifth tick,
            // about 400 ms in, and later toggles every fifth tick, 500 ms apart, which gives the
            // blink.
            int i = 1;
            while (_showCaret)
            {
                // Invoke waits for the UI work to finish, so the counter shared by the lambda and
                // the loop is never changed by both at once, and all control access stays on the
                // UI thread.
                Dispatcher.UIThread.Invoke(() =>
                {
                    try
                    {
                        if (i >= 5)
                        {
                            i = 0;
                            if (_customCaret.IsVisible)
                            {
                                _customCaret.IsVisible = false;
                            }
                            else
                            {
                                _customCaret.IsVisible = true;
                            }
                        }

                        // While visible the caret is repositioned on every tick, so it follows
                        // typing and caret moves within about 100 ms.
                        if (_customCaret.IsVisible)
                        {
                            MoveCustomCaret();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error: {ex}");
                    }
                });
                Thread.Sleep(100);
                ++i;
            }
        }
        private void MoveCustomCaret()
        {
            // Position comes from the character rectangle at CaretIndex and is set as Canvas
            // offsets, so the caret Border must sit in a Canvas; an infinite coordinate is skipped
            // and the previous offset kept.
            Rect rect = this.GetRectFromCharacterIndex(CaretIndex);
            Point caretPoint = new Point(rect.Left, rect.Top);
            if (!double.IsInfinity(caretPoint.X))
            {
                Canvas.SetLeft(_customCaret, caretPoint.X);
            }
            if (!double.IsInfinity(caretPoint.Y))
            {
                Canvas.SetTop(_customCaret, caretPoint.Y);
            }
            double height = rect.Height;
            if (!double.IsInfinity(height))
            {
                // A zero-height rectangle gets 0.1 so the caret keeps a nonzero size.
                _customCaret.Height = (height == 0) ? 0.1 : height;
            }
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            _customCaret = e.NameScope.Find<Border>("PART_CustomCaret");
            _textPresenter = e.NameScope.Find<TextPresenter>("PART_TextPresenter");
            _scrollViewer = e.NameScope.Find<ScrollViewer>("PART_ContentHost");
            if (_textPresenter != null)
            {
                // With the native caret transparent, the custom Border is the only caret shown.
                _textPresenter.CaretBrush = Brushes.Transparent;
            }

            // When the template scope lacks the caret part, it is looked up through the caret
            // canvas instead.
            if (_customCaret == null)
            {
                var canvas = e.NameScope.Find<Canvas>("PART_CaretCanvas");
                _customCaret = canvas?.FindControl<Border>("PART_CustomCaret");
            }

            // A found caret is styled, shown and focus is requested; the blink thread itself is
            // started only by GotFocus.
            if (_customCaret != null)
            {
                _customCaret.Theme = CaretStyle;
                _customCaret.Width = 0.1;
                _customCaret.IsVisible = true;
                _showCaret = true;
                Focus();
            }
        }
    }
}
