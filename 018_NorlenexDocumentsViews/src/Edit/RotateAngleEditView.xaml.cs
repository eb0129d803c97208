/*
 * Lets the user pick a rotation angle from a drop-down list and exposes the choice as the double
 * Value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// RotateAngleEditView.xaml 的交互逻辑
    /// </summary>
    public partial class RotateAngleEditView : UserControl
    {
        public RotateAngleEditView()
        {
            InitializeComponent();
        }

        public static DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(double), typeof(RotateAngleEditView), new PropertyMetadata(0.0));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetCurrentValue(ValueProperty, value); }
        }

        /// <summary>
        /// Clearing the selection before opening lets the same angle be picked again, because
        /// re-selecting an already selected item raises no SelectionChanged.
        /// </summary>
        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            this.RotateAngleListView.SelectedItem = null;
            this.DropDownPopup.IsOpen = true;
        }

        private void RotateAngleListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the change raised by that clearing; list items must be boxed doubles for the
            // cast below.
            if (this.RotateAngleListView.SelectedItem == null)
                return;

            this.DropDownPopup.IsOpen = false;
            this.Value = (double)this.RotateAngleListView.SelectedItem;
        }
    }
}
