/*
 * Contract for fetching bound external values by page and column name.
 */
using Norlenex.Documents.Elements;

namespace Norlenex.Documents
{
	public interface IDataSource
	{
		object GetExternalDataBindingValue(int pageIndex, string columnName);

		object GetExternalDataBindingClumValues(string columnName);
	}
}
