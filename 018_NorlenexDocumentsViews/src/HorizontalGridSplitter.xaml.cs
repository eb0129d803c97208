/*
 * A GridSplitter that, every time its size changes, sets its bottom margin to minus half its
 * actual height, so the margin follows the splitter's height; errors are logged rather than
 * thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Norlenex.Documents.Views.Helpers;
using Utils;

namespace Norlenex.Documents.Views
{
    public partial class HorizontalGridSplitter : GridSplitter
    {
        public HorizontalGridSplitter()
        {
            InitializeComponent();

            this.SizeChanged += new SizeChangedEventHandler(HorizontalGridSplitter_SizeChanged);    
        }

        private void HorizontalGridSplitter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (double.IsNaN(this.ActualHeight)) return;

                // Example: an ActualHeight of 6 gives Thickness(0, 0, 0, -3).
                this.Margin = new Thickness(0, 0, 0, -this.ActualHeight / 2);
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }
    }
}
