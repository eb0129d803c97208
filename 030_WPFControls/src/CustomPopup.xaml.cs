/*
 * A Popup that places the given element in the ContentPanel declared in its XAML and sizes itself
 * around it.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WPF.Controls
{
    [TemplatePart(Name = "cornerBorder", Type = typeof(ClippedBorder))]
    public partial class CustomPopup : Popup
    {
        public CustomPopup(FrameworkElement content)
        {
            InitializeComponent();
            SetContent(content);
        }

        public void SetContent(FrameworkElement content)
        {
            this.ContentPanel.Child = content;
            // Only explicit sizes are copied, each with 20 extra, e.g. width 200 gives 220; an
            // auto (NaN) size leaves the popup's own value.
            if (!double.IsNaN( content.Width))
            {
                this.Width = content.Width + 20;
            }
            if (!double.IsNaN(content.Height))
            {
                this.Height = content.Height + 20;
            }
        }
    }
}
