/*
 * Extends the bar grid with a TextPosition that decides which of three rows each bar occupies.
 * Bars that start in a column IsTextArea reports as a text area get a shorter span. Subclasses
 * override IsTextArea with their own column ranges, and the default treats every column as a text
 * area. Changing TextPosition reruns the same rebuild as changing Bars.
 */
namespace Norlenex.BarCodes.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class EANBarGrid : BarGrid
    {
        /// <summary>
        /// Separate from BarGrid's private list, because this override replaces the base rebuild
        /// entirely and the base list is never filled for this type.
        /// </summary>
        private List<Rectangle> _barBorders = new List<Rectangle>();

        public TextPosition TextPosition
        {
            get { return (TextPosition) GetValue(TextPositionProperty); }
            set { SetCurrentValue(TextPositionProperty, value); }
        }

        public static readonly DependencyProperty TextPositionProperty =
            DependencyProperty.Register("TextPosition", typeof (TextPosition), typeof (EANBarGrid),
                                        new PropertyMetadata(TextPosition.Bottom, OnTextPositionChanged));

        /// <summary>
        /// Rebuilds all rectangles instead of moving the existing ones, so every bar gets rows for
        /// the new position.
        /// </summary>
        private static void OnTextPositionChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            EANBarGrid control = sender as EANBarGrid;
            control.OnBarsChanged();
        }

        protected override void OnBarsChanged()
        {
            foreach (Rectangle r in _barBorders)
            {
                Children.Remove(r);
            }
            _barBorders.Clear();

            if (Bars == null)
                return;

            if (ColumnDefinitions.Count != Bars.Length)
            {
                ColumnDefinitions.Clear();
                for (int i = 0; i < Bars.Length; i++)
                {
                    ColumnDefinitions.Add(new ColumnDefinition());
                }
            }

            Rectangle currentBar = null;
            int barWidth = 1;
            int column = 0;
            // Read once, so every bar in one rebuild uses the same position.
            TextPosition textPosition = TextPosition;
            foreach (var bar in Bars)
            {
                if (bar)
                {
                    if (currentBar == null)
                    {
                        currentBar = new Rectangle();
                        RenderOptions.SetEdgeMode(currentBar, EdgeMode.Aliased);

                        // None spans rows 0–2. Top puts text-area bars in row 2 and others in rows
                        // 1–2. Any other value puts text-area bars in row 0 and others in rows
                        // 0–1.
                        if (textPosition == TextPosition.None)
                        {
                            SetRow(currentBar, 0);
                            SetRowSpan(currentBar, 3);
                        }
                        else
                        {
                            if (textPosition == TextPosition.Top)
                            {
                                // Only the column where a bar starts is tested; a bar that runs
                                // into or out of a text area keeps the rows chosen here.
                                if (IsTextArea(column))
                                {
                                    SetRow(currentBar, 2);
                                    SetRowSpan(currentBar, 1);
                                }
                                else
                                {
                                    SetRow(currentBar, 1);
                                    SetRowSpan(currentBar, 2);
                                }
                            }
                            else
                            {
                                // Bottom or any value other than None and Top: text-area bars skip
                                // row 1, leaving it empty below them.
                                if (IsTextArea(column))
                                {
                                    SetRow(currentBar, 0);
                                    SetRowSpan(currentBar, 1);
                                }
                                else
                                {
                                    SetRow(currentBar, 0);
                                    SetRowSpan(currentBar, 2);
                                }
                            }
                        }

                        SetColumn(currentBar, column);
                        barWidth = 1;
                        _barBorders.Add(currentBar);
                        Children.Add(currentBar);
                    }
                    else
                    {
                        barWidth++;
                        // Widening the span keeps the row choice made for the bar's first column.
                        SetColumnSpan(currentBar, barWidth);
                    }
                }
                else
                {
                    currentBar = null;
                }
                column++;
            }
        }

        /// <summary>
        /// Marks every column, so with text shown every bar takes the shorter span unless a
        /// subclass narrows the range.
        /// </summary>
        protected virtual bool IsTextArea(int column)
        {
            return true;
        }
    }
}
