/*
 * A terminal panel is a table whose new cells are Terminal objects. It overrides NewCell to hand
 * out centred terminals, and adds a terminal size, a direction and an outer-frame switch. Its
 * defaults are a 0.3 border and terminals of 5 by 5.
 */
using Norlenex.Documents.Elements.Tables;
using System.Windows;

namespace Norlenex.Documents.Elements.Terminals
{
    public class Terminal : TableCell
    {
        public Terminal()
        {
        }
    }

    public class TerminalPanelElement : TableElement
    {
        public TerminalPanelElement()
        {
            // This border is thinner than TableElement's default of 1.
            BorderThickness = 0.3;
            TerminalWidth = 5;
            TerminalHeight = 5;
        }

        public double TerminalWidth
        {
            get;
            set;
        }

        public double TerminalHeight
        {
            get;
            set;
        }

        /// <summary>
        /// 接线端子放向
        /// </summary>
        public TerminalDirection TerminalDirection
        {
            get;
            set;
        }

        /// <summary>
        /// 显示外框
        /// </summary>
        public bool ShowOuterFrame { get; set; }

        public override TableCell NewCell()
        {
            foreach (var item in Cells)
            {
                if (item.DataBinding is DataBindings.ExternalDataBinding)
                {
                    var binding = item.DataBinding as DataBindings.ExternalDataBinding;
                    item.Text = "oi";
                }
            }

           // The returned terminal has centred text and is not placed in Cells by this method.
           return new Terminal() { TextAlignment = TextAlignment.Center };
        }
    }
}
