/*
 * Lets the user pick a display scale from a drop-down list of preset factors. Value holds the
 * factor, and its change callback updates the percentage text and the list selection. Clicking a
 * list entry either sets Value or, for the null entry, raises AutoScaleRequest without changing
 * Value. The popup closes after each pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 选择显示比例
    /// </summary>
    public partial class ScaleSelector : UserControl
    {
        #region Property
        public static DependencyProperty ValueProperty = DependencyProperty.Register(
        "Value",
        typeof(double),
        typeof(ScaleSelector),
        new PropertyMetadata(1.0, OnValueChanged));

        #endregion

        /// <summary>
        /// The null entry stands for automatic scaling; the other entries are factors where 1.0
        /// shows as 100%.
        /// </summary>
        List<object> _scaleValues = new List<object>() { null, 0.2, 0.3, 0.5, 0.75, 1.0, 1.25, 1.5, 2.0, 2.5, 3.5, 5.5 };
        public ScaleSelector()
        {
            InitializeComponent();
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetCurrentValue(ValueProperty, value); }
        }


        private static void OnValueChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as ScaleSelector).OnValueChanged();
        }

        private void OnValueChanged()
        {
            // The cast truncates toward zero, so 0.755 shows as 75% and 1.259 as 125%.
            DisplayTextBlock.Text = ((int)(Value * 100)).ToString() + "%";

            // Contains compares the boxed double with Equals, so only an exact preset selects an
            // entry; a value such as 0.8 clears the selection.
            if (_scaleValues.Contains(Value))
            {
                ScaleValuesListView.SelectedItem = Value;
            }
            else
            {
                ScaleValuesListView.SelectedItem = null;
            }
        }

        public List<object> ScaleValues
        {
            get { return _scaleValues; }
        }
        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            DropDownPopup.IsOpen = true;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border = sender as FrameworkElement;
            if (border.DataContext != null)
            {
                // The clicked element's DataContext is its list entry, unboxed here as the chosen
                // factor.
                double value = (double)(border.DataContext);
                this.Value = value;
            }
            else
            {
                if (this.AutoScaleRequest != null)
                {
                    this.AutoScaleRequest(this, new EventArgs());
                }
            }

            this.DropDownPopup.IsOpen = false;
        }



        public event EventHandler AutoScaleRequest;

    }
}
