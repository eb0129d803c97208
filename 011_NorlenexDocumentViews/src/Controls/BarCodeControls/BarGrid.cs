using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    /// <summary>
    /// Grid with one column per module (Avalonia port of 015's WPF BarGrid). Each run of
    /// consecutive true modules becomes a single Rectangle spanning that run.
    /// </summary>
    public class BarGrid : Grid
    {
        public static readonly StyledProperty<bool[]> BarsProperty =
            AvaloniaProperty.Register<BarGrid, bool[]>(nameof(Bars));

        public bool[] Bars
        {
            get { return GetValue(BarsProperty); }
            // SetCurrentValue changes the value without replacing a binding or style already set
            // on Bars.
            set { SetCurrentValue(BarsProperty, value); }
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == BarsProperty)
            {
                OnBarsChanged();
            }
        }

        /// <summary>
        /// Tracks only the rectangles this grid added, so that other children survive a redraw.
        /// </summary>
        private List<Rectangle> _barBorders = new List<Rectangle>();

        protected virtual void OnBarsChanged()
        {
            // Only rectangles from the previous pass are removed, so other children of the grid
            // stay.
            foreach (Rectangle r in _barBorders)
            {
                Children.Remove(r);
            }
            _barBorders.Clear();

            if (Bars == null)
                return;

            // Columns are rebuilt only when the module count changes. Each default column is one
            // star wide, so every module gets an equal share of the width. An empty array leaves
            // no columns and no rectangles.
            if (ColumnDefinitions.Count != Bars.Length)
            {
                ColumnDefinitions.Clear();
                for (int i = 0; i < Bars.Length; i++)
                {
                    ColumnDefinitions.Add(new ColumnDefinition());
                }
            }

            // Example: [true, true, false, true] gives one rectangle at column 0 spanning 2 and
            // one at column 3 spanning 1.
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
                    // A false module ends the run, so the next true module starts a new rectangle.
                    currentBar = null;
                }
                column++;
            }
        }
    }
}
