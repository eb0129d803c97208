/*
 * Keeps the splitter's right margin at minus half its actual width, recomputed on every size
 * change; for example, width 6 gives a right margin of -3.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// VerticalGridSplitter.xaml 的交互逻辑
    /// </summary>
    public partial class VerticalGridSplitter : GridSplitter
    {
        public VerticalGridSplitter()
        {
            InitializeComponent();
            this.SizeChanged += VerticalGridSplitter_SizeChanged;
        }

        private void VerticalGridSplitter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (double.IsNaN(this.ActualWidth)) return;
                this.Margin = new Thickness(0, 0, -(this.ActualWidth / 2.0), 0);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so a failed resize does not break layout.
                Utils.LogUtil.Log(ex, "");
            }
        }
    }
}
