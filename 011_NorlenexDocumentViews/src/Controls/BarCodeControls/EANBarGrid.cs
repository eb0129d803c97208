/*
 * Draws a bar pattern as black rectangles in grid columns, one column per entry in Bars, and
 * merges each run of consecutive true entries into a single rectangle spanning that run.
 * TextPosition chooses the rows each rectangle covers, and IsTextArea, overridden for each
 * symbology, marks the columns that lie under or over the digits so that guard bars can reach past
 * them. Every rectangle created here is tracked in _barBorders, so a rebuild removes only those
 * rectangles and leaves the grid's other children in place. This class triggers a rebuild when
 * TextPosition changes and when the grid joins the visual tree with no rectangles yet.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Norlenex.Document.Views.Models.BarCodes;
using System.Collections.Generic;
using Norlenex.BarCodes;

namespace Norlenex.Document.Views.Controls.BarCodeControls
{
    public class EANBarGrid : BarGrid
    {
        /// <summary>
        /// Hides the base grid's property of the same name; OnBarsChanged reads only this one.
        /// </summary>
        public static readonly new StyledProperty<TextPosition> TextPositionProperty =
            AvaloniaProperty.Register<EANBarGrid, TextPosition>(nameof(TextPosition), TextPosition.Bottom);

        /// <summary>
        /// Rectangles added by the last rebuild; each one is removed from Children at the start of
        /// the next rebuild.
        /// </summary>
        private List<Rectangle> _barBorders = new List<Rectangle>();

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == TextPositionProperty)
            {
                OnBarsChanged();
            }
        }

        public new TextPosition TextPosition
        {
            get { return GetValue(TextPositionProperty); }
            set
            {
                // A changed value has already triggered a rebuild through OnPropertyChanged, so
                // setting through this property rebuilds twice.
                SetCurrentValue(TextPositionProperty, value);
                OnBarsChanged();
            }
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);

            // Draws bars that were assigned before attachment; the Count check skips the rebuild
            // when rectangles already exist.
            if (Bars != null && Bars.Length > 0 && _barBorders.Count == 0)
            {
                OnBarsChanged();
            }
        }

        protected override void OnBarsChanged()
        {
            foreach (var bar in _barBorders)
            {
                Children.Remove(bar);
            }
            _barBorders.Clear();

            // Null Bars leaves the grid with no rectangles, since the old ones were removed above,
            // but keeps the existing columns.
            if (Bars == null)
                return;
            // Columns are recreated only when the count differs. Each new ColumnDefinition has the
            // default star width, so every module gets an equal share of the width.
            if (ColumnDefinitions.Count != Bars.Length)
            {
                ColumnDefinitions.Clear();
                for (int i = 0; i < Bars.Length; i++)
                {
                    ColumnDefinitions.Add(new ColumnDefinition());
                }
            }

            // bar1 holds the rectangle for the current run and is null between runs. Example: Bars
            // true, true, false, true gives one rectangle at column 0 spanning 2 and another at
            // column 3 spanning 1.
            Rectangle? bar1 = null;
            int span = 1;
            int column = 0;
            var textPostion = TextPosition;
            foreach (var bar in Bars)
            {
                if (bar)
                {
                    if (bar1 == null)
                    {
                        bar1 = CreateBar();

                        // Bottom gives every bar rows 0 to 2. Top gives text-area bars row 2 only
                        // and other bars rows 1 to 2. Any other position gives text-area bars row
                        // 0 only and other bars rows 0 to 1.
                        if (textPostion == TextPosition.Bottom)
                        {
                            Grid.SetRow(bar1, 0);Grid.SetRowSpan(bar1, 3);
                        }
                        else if (textPostion == TextPosition.Top)
                        {
                            // Only the run's first column is tested, so a run that crosses a
                            // text-area boundary takes the rows chosen for its start.
                            if (IsTextArea(column))
                            {
                                Grid.SetRow(bar1, 2);Grid.SetRowSpan(bar1, 1);
                            }
                            else
                            {
                                Grid.SetRow(bar1, 1);Grid.SetRowSpan(bar1, 2);
                            }
                        }
                        else
                        {
                            if (IsTextArea(column))
                            {
                                Grid.SetRow(bar1, 0);Grid.SetRowSpan(bar1, 1);
                            }
                            else
                            {
                                Grid.SetRow(bar1, 0);Grid.SetRowSpan(bar1, 2);
                            }
                        }
                        Grid.SetColumn(bar1, column);
                        span = 1;
                        _barBorders.Add(bar1);
                        Children.Add(bar1);
                    }
                    else
                    {
                        span++;
                        Grid.SetColumnSpan(bar1, span);
                    }
                }
                else
                {
                    bar1 = null;
                }
                // Advances for every entry, true or false, so column always equals the index of
                // the current entry in Bars.
                column++;
            }
        }

        /// <summary>
        /// One bar: a black rectangle drawn with aliased edges, as the base grid draws its bars.
        /// </summary>
        private static Rectangle CreateBar()
        {
            var bar = new Rectangle { Fill = Avalonia.Media.Brushes.Black };
            Avalonia.Media.RenderOptions.SetEdgeMode(bar, Avalonia.Media.EdgeMode.Aliased);
            return bar;
        }

        /// <summary>
        /// By default every column counts as text area, so no bar gets extra height unless a
        /// subclass narrows the range; under Bottom the result is not used.
        /// </summary>
        protected virtual bool IsTextArea(int column)
        {
            return true;
        }
    }
}
