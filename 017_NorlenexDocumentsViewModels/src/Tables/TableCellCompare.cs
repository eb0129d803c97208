/*
 * Orders table cells row by row, and by column within a row, by subtracting their indexes.
 */
namespace Norlenex.Documents.ViewModels.Tables
{
	using System.Collections.Generic;

	/// <summary>
	/// 表格单元格比较器
	/// </summary>
	public class TableCellCompare : IComparer<TableCellViewModel>
	{
		#region IComparer<TableCellViewModel> 成员

		/// <summary>
		/// 比较x和y的大小
		/// </summary>
		/// <param name="x">带比较的单元格1</param>
		/// <param name="y">带比较的单元格2</param>
		/// <returns>0:相等，1：x大于y；-1：x小于y</returns>
		public int Compare(TableCellViewModel x, TableCellViewModel y)
		{
			if (x.Row == y.Row)
			{
				// Returns a signed difference, not just -1, 0 or 1: cells at row 2, columns 5 and
				// 3 give 2.
				return x.Column - y.Column;
			}
			else
			{
				return x.Row - y.Row;
			}
		}

		#endregion
	}
}
