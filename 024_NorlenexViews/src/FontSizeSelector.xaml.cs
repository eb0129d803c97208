/*
 * Implements a font-size picker that shows a label until the user clicks into it, then switches to
 * a text box in the same spot, with a popup list of preset sizes. Value, Text and DisplayText are
 * kept in step by property-changed callbacks: a parsed Text updates Value, and a new Value
 * rewrites Text and picks DisplayText, which is a resource lookup for some preset sizes. The mode
 * switch is driven by a preview mouse hook on the host window and by the text box losing focus.
 */
using Norlenex.Documents;
using Norlenex.Documents.Converters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPF.Controls;

namespace Norlenex.Views
{
    /// <summary>
    /// FontSizeSelector .xaml 的交互逻辑
    /// </summary>
    public partial class FontSizeSelector : UserControl
    {
        /// <summary>
        /// Defaults of 12, "12" and "12" match each other, so the three properties agree before any
        /// callback runs.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double),
          typeof(FontSizeSelector), new PropertyMetadata(12d, OnValueChanged));

        public static DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
          typeof(FontSizeSelector), new PropertyMetadata("12", OnTextChanged));

        public static DependencyProperty DisplayTextProperty = DependencyProperty.Register(nameof(DisplayText), typeof(string),
          typeof(FontSizeSelector), new PropertyMetadata("12"));

        public FontSizeSelector()
        {
            this.InitializeComponent();
            EditTextBox.LostKeyboardFocus += EditTextBox_LostKeyboardFocus;
            this.Loaded += FontSizeSelector_Loaded;
        }

        private void FontSizeSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // The host window is only known once the control is in the visual tree, so the hook is
            // attached on Loaded rather than in the constructor.
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                w.PreviewMouseDown += ParentWindow_PreviewMouseDown;
            }
        }

        private void ParentWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview runs for clicks anywhere in the window, and the point is taken in the text
            // box's own coordinates so a simple bounds check tells inside from outside; Hidden
            // keeps the box's layout size, so the check still works while it is not shown.
            Point p = e.GetPosition(EditTextBox);
            if (p.X >= 0 && p.Y >= 0 && p.X <= EditTextBox.ActualWidth && p.Y <= EditTextBox.ActualHeight)
            {
                this.ShowEditMode();
            }
            else
            {
                this.ShowDisplayMode();
            }
        }

        /// <summary>
        /// Both elements use Hidden rather than Collapsed, so swapping them never changes the
        /// control's size.
        /// </summary>
        private void ShowEditMode()
        {
            DisplayTextPanel.Visibility = Visibility.Hidden;
            EditTextBox.Visibility = Visibility.Visible;
        }

        private void ShowDisplayMode()
        {
            DisplayTextPanel.Visibility = Visibility.Visible;
            EditTextBox.Visibility = Visibility.Hidden;
        }

        private void EditTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.ShowDisplayMode();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetCurrentValue(ValueProperty, value); }
        }

        private static void OnValueChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue == null)
            {
                return;
            }

            double newValue = (double)args.NewValue;
            FontSizeSelector fontSizeSelector = sender as FontSizeSelector;

            // Text is rewritten from the number; OnTextChanged then parses the same value and
            // finds it equal to Value, which stops the round trip. For example, Text "14.0" gives
            // Value 14, then Text "14", which parses back to 14 and sets nothing.
            fontSizeSelector.Text = newValue.ToString();
            if (FontSizeValues.Contains(newValue))
            {
                FontSizes fontSize = FontSizeConverter.GetFontSize(newValue);
                // Preset sizes whose enum name begins with "C" take their label from a resource
                // keyed by that name, through a dynamic reference that follows later resource
                // changes; other presets and free values show the plain number.
                if (fontSize.ToString().StartsWith("C"))
                {
                    fontSizeSelector.SetResourceReference(DisplayTextProperty, "DataTemplate.FontSizes." + fontSize.ToString());
                }
                else
                {
                    fontSizeSelector.DisplayText = newValue.ToString();
                }
            }
            else
            {
                fontSizeSelector.DisplayText = newValue.ToString();
            }
        }

        private static List<double> _fontSizeValues;
        /// <summary>
        /// Built lazily on first use from every FontSizes member through the converter, then cached
        /// for all instances.
        /// </summary>
        private static List<double> FontSizeValues
        {
            get
            {
                if (_fontSizeValues == null)
                {
                    _fontSizeValues = new List<double>();
                    foreach (FontSizes f in Enum.GetValues(typeof(FontSizes)))
                    {
                        _fontSizeValues.Add(FontSizeConverter.GetValue(f));
                    }
                }
                return _fontSizeValues;
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetCurrentValue(TextProperty, value); }
        }

        private static void OnTextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue == null)
            {
                return;
            }

            string str = args.NewValue.ToString();
            double newValue = 12d;
            // Text that does not parse leaves Value unchanged.
            if (double.TryParse(str, out newValue))
            {
                FontSizeSelector fontSizeSelector = sender as FontSizeSelector;
                if (fontSizeSelector.Value != newValue)
                {
                    fontSizeSelector.Value = newValue;
                }
            }
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetCurrentValue(DisplayTextProperty, value); }
        }

        private void FontSizeListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list items are FontSizes members, converted to a point size before being stored.
            double fontSize = FontSizeConverter.GetValue((FontSizes)this.FontSizeListView.SelectedItem);
            this.Value = fontSize;
            this.DropDownPopup.IsOpen = false;
        }

        private void DisplayTextPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowEditMode();
        }

        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ShowDisplayMode();
        }

        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            this.DropDownPopup.IsOpen = true;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each preset row's data context is the size itself as a double, so it is unboxed
            // directly.
            double fontSize = (double)(sender as FrameworkElement).DataContext;
            this.Value = fontSize;
            this.DropDownPopup.IsOpen = false;
        }
    }
}
