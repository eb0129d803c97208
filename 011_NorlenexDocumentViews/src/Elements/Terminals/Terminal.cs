/*
 * Table cell type that terminal panels create as their new cells.
 */
using Norlenex.Document.Views.DataBindings;
using Norlenex.Document.Views.Elements.Tables;

namespace Norlenex.Document.Views.Elements.Terminals;

public class Terminal : TableCell
{
    public Terminal()
    {
    }
}
