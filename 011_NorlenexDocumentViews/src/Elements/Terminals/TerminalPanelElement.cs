/*
 * Table variant for terminal panels, with a thinner 0.3 border, a default terminal size of 5 by 5,
 * a terminal direction and an outer-frame flag.
 */
using Avalonia.Media;

using Norlenex.Document.Views.DataBindings;
using norlenex.Util;
using Norlenex.Document.Views.Elements.Tables;
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.Elements.Terminals;

namespace Norlenex.Document.Views.Elements.Terminals;

public class TerminalPanelElement : TableElement
{
    public TerminalPanelElement()
    {
        BorderThickness = 0.3;
        TerminalWidth = 5;
        TerminalHeight = 5;
    }

    public double TerminalWidth { get; set; }
    public double TerminalHeight { get; set; }
    public TerminalDirection TerminalDirection { get; set; }

    public bool ShowOuterFrame
    {
        get;
        set;
    }
    /// <summary>
    /// Replaces the base factory, so each cell obtained through NewCell is a Terminal with centered
    /// text rather than a plain TableCell.
    /// </summary>
    public override TableCell NewCell()
    {
        foreach (TableCell cell in Cells)
        {
            if(cell.DataBinding is ExternalDataBinding)
            {
                cell.Text = "oi";
            }
        }
        return new Terminal
        {
            TextAlignment = TextAlignment.Center
        };
    }
}
