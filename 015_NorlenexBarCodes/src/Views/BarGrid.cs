/*
 * WPF grid that draws a bool[] pattern as bars. Each array entry becomes one equal-width column,
 * and each run of consecutive true entries becomes one Rectangle spanning that run. Assigning Bars
 * triggers a rebuild that removes only the rectangles this grid added before, so other children
 * stay.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class BarGrid : Grid
    {
        public bool[] Bars
        {
            get { return (bool[]) GetValue(BarsProperty); }
            set { SetCurrentValue(BarsProperty, value); }
        }

        /// <summary>
        /// Null by default; the callback fires only when a different array is assigned, so changing
        /// entries of the same array in place does not redraw.
        /// </summary>
        public static readonly DependencyProperty BarsProperty =
            DependencyProperty.Register("Bars", typeof (bool[]), typeof (BarGrid), new PropertyMetadata(null, OnBarsChanged));

        private static void OnBarsChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            BarGrid grid = sender as BarGrid;
            grid.OnBarsChanged();
        }

        /// <summary>
        /// Rectangles from the last rebuild, kept so they can be removed without touching other
        /// children.
        /// </summary>
        private List<Rectangle> _barBorders = new List<Rectangle>();

        protected virtual void OnBarsChanged()
        {
            // The list is cleared after removal, so only rectangles from the previous change are
            // removed.
            foreach (Rectangle r in _barBorders)
            {
                Children.Remove(r);
            }
            _barBorders.Clear();

            if (Bars == null)
                return;

            // Columns are recreated only when the count differs, so patterns of the same length
            // reuse the existing definitions.
            if (ColumnDefinitions.Count != Bars.Length)
            {
                ColumnDefinitions.Clear();
                for (int i = 0; i < Bars.Length; i++)
                {
                    ColumnDefinitions.Add(new ColumnDefinition());
                }
            }

            // Example: {true, true, false, true} gives a rectangle at column 0 spanning 2 columns
            // and one at column 3 spanning 1 column.
            Rectangle currentBar = null;
            int barWidth = 1;
            int column = 0;
            foreach (var bar in Bars)
            {
                if (bar)
                {
                    if (currentBar == null)
                    {
                        currentBar = new Rectangle();
                        // Aliased edge mode turns off antialiasing, so adjacent bars and gaps keep
                        // hard edges.
                        RenderOptions.SetEdgeMode(currentBar, EdgeMode.Aliased);
                        SetColumn(currentBar, column);
                        barWidth = 1;
                        _barBorders.Add(currentBar);
                        Children.Add(currentBar);
                    }
                    else
                    {
                        barWidth++;
                        SetColumnSpan(currentBar, barWidth);
                    }
                }
                else
                {
                    // A false entry ends the run, so the next true entry starts a new rectangle.
                    currentBar = null;
                }
                column++;
            }
        }
    }
}
