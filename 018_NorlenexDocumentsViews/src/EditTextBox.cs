/*
 * A text box that requests keyboard focus for itself whenever it becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using WPF.Controls;
using Utils;

namespace Norlenex.Documents.Views
{
    public class EditTextBox : CustomTextBox
    {
        public EditTextBox()
            : base()
        {
            this.IsVisibleChanged += EditTextBox_IsVisibleChanged;
        }

        private void EditTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.IsVisible)
                {
                    // Runs only on the change to visible; Focus is passed to
                    // UIAction.DelayRunFunction with 100 instead of being called at once, and
                    // errors are logged.
                    UIAction.DelayRunFunction(this.Focus, 100);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }
    }
}
