/*
 * Four ways rows and columns may relate; SameRowsAndColumns is zero.
 */
namespace Norlenex.Documents
{
    public enum RowColumnCombination
	{
		SameRowsAndColumns,
        DifferentRowsAndColumns,
		SameRows,
		SameColumns
	}
}
